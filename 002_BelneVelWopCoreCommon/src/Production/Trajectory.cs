/*
 * Represents a trajectory module stored inside a production's working-paths source folder. Each
 * trajectory holds its owning production and derives its source and KRC paths from that
 * production's folder and its own RelativeFolder and Name. The template is resolved from the
 * module's attributes in the .src file. Renaming moves the files on disk first, then updates the
 * name and asks the owner to re-check assignments and save.
 */
using BelneVel.WopCore.Common.Utils;
using System.IO;

namespace BelneVel.WopCore.Common.Production
{
    public class Trajectory : TrajectoryBase
    {
        internal
        Trajectory(string srcfilepath, Production productionParent) : this(productionParent)
        {
            Name = Path.GetFileNameWithoutExtension(srcfilepath);
            // RelativeFolder is measured from the production's working-paths folder, which lets
            // SourceFilePath rebuild the same location later.
            RelativeFolder = GetRelativeFolder(srcfilepath, Path.Combine(productionParent.SourceFolder, ProductionAccess.TrajectoriesOfProdSourceFolder));
            // Reads the template attribute from SourceFilePath with ".src" appended, so Name and
            // RelativeFolder must be set before this call.
            RefreshTemplate();

        }

        internal Trajectory(Production productionParent) : base(productionParent.DataBase)
        {
            ProductionOwner = productionParent;
            Name = "";
            RelativeFolder = "";
        }
        public Production ProductionOwner { get; }

        /// <summary>
        /// The path has no extension. With RelativeFolder "Sub" and Name "Weld" it ends in "Working
        /// Paths\Sub\Weld", and callers append ".src" or ".dat".
        /// </summary>
        public string SourceFilePath => Path.Combine(ProductionOwner.SourceFolder, ProductionAccess.TrajectoriesOfProdSourceFolder, RelativeFolder, Name);

        public override string KrcModulPath => Path.Combine(DataBase.RamFolder, ProductionAccess.TrajectoriesKrcFolder, RelativeFolder, Name);

        public static Trajectory LoadExistingTrajectory(string srcfilepath, Production production)
        {
            var traj = new Trajectory(srcfilepath, production);

            // The constructor has already set a template from the rebuilt path. This second read
            // uses the caller's path and overwrites it, firing another Template notification.
            if (TryGetAttributes(srcfilepath, out var templateParam))
            {
                traj.Template = production.DataBase.TrajectoryTemplateRepository.GetTrajectoryTemplate(templateParam);
            }
            else
            {
                traj.Template = production.DataBase.TrajectoryTemplateRepository.DefaultTemplate;
            }
            return traj;
        }

        public void Delete()
        {
            ProductionOwner.Delete(this, true);
        }

        public void RefreshTemplate()
        {
            if (TryGetAttributes(SourceFilePath + ".src", out var templateParam))
            {
                Template = DataBase.TrajectoryTemplateRepository.GetTrajectoryTemplate(templateParam);
            }
            else
            {
                Template = DataBase.TrajectoryTemplateRepository.DefaultTemplate;
            }
        }

        public void Rename(string newName)
        {
            string folderName = Path.GetDirectoryName(SourceFilePath + ".src");
            string oldName = Name;
            string fullPathOldFile = Path.Combine(folderName, oldName + ".src");
            string fullPathNewFile = Path.Combine(folderName, newName + ".src");
            string fullPathOldFileDat = Path.ChangeExtension(fullPathOldFile, ".dat");
            string fullPathNewFileDat = Path.ChangeExtension(fullPathNewFile, ".dat");



            // If the .src file is missing, no files are touched and only the in-memory name
            // changes. The .dat file is moved only when the .src file existed. After each move,
            // the module name inside the file is rewritten. If File.Move throws, for example
            // because the target exists, Name stays unchanged.
            if (File.Exists(fullPathOldFile) == true)
            {
                File.Move(fullPathOldFile, fullPathNewFile);
                File.WriteAllText(fullPathNewFile, KrlHelpers.RenameModuleSrc(File.ReadAllText(fullPathNewFile), newName));

                if (File.Exists(fullPathOldFileDat) == true)
                {
                    File.Move(fullPathOldFileDat, fullPathNewFileDat);
                    File.WriteAllText(fullPathNewFileDat, KrlHelpers.RenameModuleDat(File.ReadAllText(fullPathNewFileDat), newName));
                }

            }
            Name = newName;
            ProductionOwner.UpdateLostAffectation();
            ProductionOwner.Save();
        }

        /// <summary>
        /// Any exception while reading or parsing the file is swallowed and reported as false with
        /// an empty templateParam. An attribute that is present but empty also returns false.
        /// </summary>
        public static bool TryGetAttributes(string srcfilepath, out string templateParam)
        {
            string content;

            try
            {
                content = File.ReadAllText(srcfilepath);
                templateParam = KrlHelpers.GetParamAttributes(content, ProductionAccess.AttributeTemplateNameKey);
                return !string.IsNullOrEmpty(templateParam);

            }
            catch (System.Exception)
            {
            }
            templateParam = "";
            return false;
        }

    }
}
