using System.Collections.Generic;

namespace BelneVel.WopCore.Common.Production.Contracts
{
    /// <summary>
    /// Defines the contract for a service managing global trajectories repository.
    /// </summary>
    public interface IGlobalRepository
    {
        /// <summary>
        /// Gets the current <see cref="DataProduction"/> the trajectories belongs to.
        /// </summary>
        DataProduction DataBase { get; }

        /// <summary>
        /// Gets the path to the global repository containing the trajectories.
        /// </summary>
        string KrcFolderPath { get; }

        /// <summary>
        /// Gets the trajectories found in the global repository.
        /// </summary>
        IEnumerable<GlobalTrajectory> Trajectories { get; }

        /// <summary>
        /// Loads the repository contents for the given production data.
        /// </summary>
        void Load(DataProduction dataBase);

        /// <summary>
        /// Writes the repository contents into the given folder.
        /// </summary>
        void Export(string folderPath);
    }
}
