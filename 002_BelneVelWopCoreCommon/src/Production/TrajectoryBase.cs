/*
 * Holds the state shared by global and production trajectories: a change-notifying name, relative
 * folder and template, plus the database they belong to. Subclasses supply the constructor logic
 * that fills these values and define where the compiled module lives through KrcModulPath.
 */
using BelneVel.WopCore.Common.Production.Contracts;
using System.IO;
using BelneVel.WopCore.Common.Utils;

namespace BelneVel.WopCore.Common.Production
{
    public abstract class TrajectoryBase : NotifyPropertyChanged
    {
        private string name = "";
        private string relativeFolder = "";
        private TrajectoryTemplate template;

        protected TrajectoryBase(DataProduction dataBase)
        {
            DataBase = dataBase;
        }

        public abstract string KrcModulPath { get; }

        protected DataProduction DataBase { get; }

        public string Name
        {
            get => name;
            set
            {
                // The comparison is ordinal, so a case-only rename such as "Weld" to "weld" still
                // raises the notification, while assigning an identical string does not.
                if (name != value)
                {
                    name = value;
                    FirePropertyChanged(nameof(Name));
                }
            }
        }

        public string RelativeFolder
        {
            get => relativeFolder;
            set
            {
                if (relativeFolder != value)
                {
                    relativeFolder = value;
                    FirePropertyChanged(nameof(RelativeFolder));
                }
            }
        }

        /// <summary>
        /// Raises "Template" on every set, even when the value is unchanged.
        /// </summary>
        public TrajectoryTemplate Template
        {
            get => template;
            set
            {
                template = value;
                FirePropertyChanged(nameof(Template));
            }
        }

        /// <summary>
        /// Takes the directory of the file, then calls the GetRelativePath extension on root with
        /// that directory. Both GlobalTrajectory and Trajectory build RelativeFolder through this
        /// method.
        /// </summary>
        public static string GetRelativeFolder(string fileNamePath, string root)
        {
            var folder = Path.GetDirectoryName(fileNamePath);
            var res = root.GetRelativePath(folder);
            return res;
        }
    }
}
