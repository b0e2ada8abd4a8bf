/*
 * Models a trajectory that belongs to the global repository rather than to a production. Its name
 * comes from the source file name, its folder is measured from the repository's KRC folder, and
 * its module path sits under the global working-paths folder of the RAM folder.
 */
using BelneVel.WopCore.Common.Production.Contracts;
using BelneVel.WopCore.Common.Utils;
using System.IO;

namespace BelneVel.WopCore.Common.Production
{
    public class GlobalTrajectory : TrajectoryBase
    {
        public GlobalTrajectory(IGlobalRepository repository, string srcfilepath) : base(repository.DataBase)
        {
            Name = Path.GetFileNameWithoutExtension(srcfilepath);
            RepositoryParent = repository;
            RelativeFolder = GetRelativeFolder(srcfilepath, repository.KrcFolderPath);
        }

        public IGlobalRepository RepositoryParent { get; }

        public override string KrcModulPath => Path.Combine(DataBase.RamFolder, ProductionAccess.GlobalTrajectoriesKrcFolder, RelativeFolder, Name);
    }

}
