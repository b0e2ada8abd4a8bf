/*
 * Builds a throwaway data folder holding one trajectory template, Weld, and a user-params
 * template, then loads a DataProduction over it. Tests create productions with Prod and read or
 * overwrite their KRL files with Read and Write. Reload gives a second DataProduction that sees
 * only what reached disk. The class is also the global repository passed to Initialize: it lists
 * no global trajectories, and its Load and Export do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.Common.Production.Contracts;

namespace BelneVel.Tests.Part002
{
    /// <summary>A temporary data folder with one template "Weld", loaded into a DataProduction.</summary>
    public sealed class Part002Data : IDisposable, IGlobalRepository
    {
        /// <summary>
        /// A GUID-named folder under the temp directory keeps each test's data apart. Dispose
        /// deletes it recursively.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "p002_" + Guid.NewGuid().ToString("N"));
        public DataProduction Db;

        public Part002Data()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "TrajectoriesTemplates"));
            File.WriteAllText(Path.Combine(Folder, "TrajectoriesTemplates", "Weld.src"), "&ACCESS RVP\nDEF Weld( )\nPTP HOME\nEND\n");
            File.WriteAllText(Path.Combine(Folder, "TrajectoriesTemplates", "Weld.dat"), "&ACCESS RVP\nDEFDAT Weld\nENDDAT\n");
            File.WriteAllText(Path.Combine(Folder, "WopUserParamsTemplate\\WopUserParams.dat"), "DEFDAT WopUserParams PUBLIC\nENDDAT\n");
            Db = Reload();
        }

        /// <summary>A new DataProduction over the same folder, loaded from disk.</summary>
        public DataProduction Reload()
        {
            // The ram subfolder is the second path handed in, and KrcFolderPath below also points
            // inside it.
            var db = new DataProduction(Folder, Path.Combine(Folder, "ram"), Dispatcher.CurrentDispatcher);
            db.Initialize(this);
            db.Load();
            return db;
        }

        public Production Prod(string name = "Door", int code = 5) => Db.ProductionRepository.CreateNewProduction(name, code);

        public string Read(Production p, string file) => File.ReadAllText(Path.Combine(p.SourceFolder, file));

        public void Write(Production p, string file, string text) => File.WriteAllText(Path.Combine(p.SourceFolder, file), text);

        public void Dispose() => Directory.Delete(Folder, true);

        DataProduction IGlobalRepository.DataBase => Db;
        string IGlobalRepository.KrcFolderPath => Path.Combine(Folder, "ram", ProductionAccess.GlobalTrajectoriesKrcFolder);
        IEnumerable<GlobalTrajectory> IGlobalRepository.Trajectories => new GlobalTrajectory[0];
        void IGlobalRepository.Load(DataProduction dataBase) { }
        void IGlobalRepository.Export(string folderPath) { }
    }
}
