/*
 * Keeps an observable list of global trajectories in step with the .src modules under a fixed
 * subfolder of the database's RAM folder. Load stores the database and calls Update, which
 * compares the files on disk with the list. Add, Duplicate and Import copy or create a module and
 * then register it through AddExisting, which also resolves its template from the module's
 * WOPTEMPLATENAME attribute. Delete and Rename update the productions that reference the
 * trajectory. DataBase must be loaded before any path-based member is used, because KrcFolderPath
 * reads it.
 */
using BelneVel.KrcFileLib;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.Common.Production.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace BelneVel.WopCore.SmartHmi.WopProduction
{
	internal class GlobalTrajectoriesRepository : IGlobalRepository
	{
		/// <summary>
		/// Its IsGlobalTrajectoriesMode flag decides whether the global folder is created
		/// (EnsureGlobalFolder) or may be removed (EnsureCleanGlobalFolder).
		/// </summary>
		IProductionManagment productionManagment;

		public GlobalTrajectoriesRepository(IProductionManagment productionManagment)
		{
			this.productionManagment = productionManagment;
			trajectories = new ObservableCollection<GlobalTrajectory>();
			// The writable collection is wrapped once, so the read-only view shows every Add,
			// Remove and Clear made on the private list.
			Trajectories = new ReadOnlyObservableCollection<GlobalTrajectory>(trajectories);
		}

		public DataProduction DataBase { get; private set; }

		/// <summary>
		/// Recomputed on each access; it throws NullReferenceException while DataBase is still
		/// null, that is, before Load.
		/// </summary>
		public string KrcFolderPath => Path.Combine(DataBase.RamFolder, "R1\\Program\\Working Paths Global");

		public ReadOnlyObservableCollection<GlobalTrajectory> Trajectories { get; }

		IEnumerable<GlobalTrajectory> IGlobalRepository.Trajectories => Trajectories;

		/// <summary>
		/// Module paths carry no extension, and KRCFile works on them. Example: name "Weld1" and
		/// relativeFolder "A" give &lt;KrcFolderPath&gt;\A\Weld1, and krccomplete is
		/// ...\A\Weld1.src.
		/// </summary>
		public void Add(string name, TrajectoryTemplate template, string relativeFolder = "")
		{
			string folderPath = Path.Combine(KrcFolderPath, relativeFolder);
			string krcmodulpath = Path.Combine(folderPath, name);
			string krccomplete = krcmodulpath + ".src";

			// The folder is only created in global-trajectories mode.
			EnsureGlobalFolder();
			string path = template.GetTemplateSourceFilePath();
			// A template with a source file is copied, overwriting any module of that name;
			// otherwise an empty module with Dat and Src parts is created and its handle disposed
			// at once.
			if (!string.IsNullOrEmpty(path))
			{
				KRCFile.Copy(path, krcmodulpath, true);
			}
			else
			{
				using (KRCFile.CreateContent(krcmodulpath, ModuleParts.Dat | ModuleParts.Src, true))
				{

				}
			}

			KRCFileInfo src = new KRCFileInfo(krcmodulpath);
			// Storing the template name in the module lets RefreshTemplate map it back after a
			// reload.
			src.KRLUserAttributes.Add("WOPTEMPLATENAME", template.Name);

			AddExisting(krccomplete);
		}

		public void Duplicate(GlobalTrajectory trajectory, string name, string relativeFolder = "")
		{
			string folderPath = Path.Combine(KrcFolderPath, relativeFolder);
			string krcmodulpath = Path.Combine(folderPath, name);
			string krccomplete = krcmodulpath + ".src";

			EnsureGlobalFolder();
			// The copy overwrites any existing module with the target name.
			KRCFile.Copy(trajectory.KrcModulPath, krcmodulpath, true);


			AddExisting(krccomplete);
		}

		public void Import(Trajectory trajectory, string name, string relativeFolder = "")
		{
			string folderPath = Path.Combine(KrcFolderPath, relativeFolder);
			string krcmodulpath = Path.Combine(folderPath, name);
			string krccomplete = krcmodulpath + ".src";

			EnsureGlobalFolder();
			KRCFile.Copy(trajectory.SourceFilePath, krcmodulpath, true);

			AddExisting(krccomplete);
		}

		/// <summary>
		/// Calls referencing the trajectory are cleared before its module is deleted. Every
		/// production is saved, including those with no matching call.
		/// </summary>
		public void Delete(GlobalTrajectory trajectory)
		{
			foreach (var production in DataBase.ProductionRepository.Productions)
			{
				foreach (var call in production.Calls)
				{
					if (call.Trajectory == trajectory)
					{
						call.Trajectory = null;
					}
				}
				production.Save();
			}

			// The existence check lets the list entry be removed even when the module is already
			// gone from disk.
			if (KRCFile.Exists(trajectory.KrcModulPath))
			{
				KRCFile.Delete(trajectory.KrcModulPath);
			}

			trajectories.Remove(trajectory);
		}

		public void Rename(GlobalTrajectory trajectory, string newName)
		{
			string oldKrcModulpath = trajectory.KrcModulPath;

			// The module stays in its own relative folder; only the file name changes.
			string newKrcModulpath = Path.Combine(KrcFolderPath, trajectory.RelativeFolder, newName);

			if (KRCFile.Exists(oldKrcModulpath))
			{
				KRCFile.Move(oldKrcModulpath, newKrcModulpath);
			}

			// The name changes and the productions are saved only when a module exists at the new
			// path. If the old module was missing and nothing exists under the new name, the
			// trajectory is left as it was.
			if (KRCFile.Exists(newKrcModulpath))
			{
				trajectory.Name = newName;

				foreach (var production in DataBase.ProductionRepository.Productions)
				{
					// Only productions that call this trajectory are saved again.
					if (production.IsCalledTrajectory(trajectory))
						production.Save();
				}
			}
		}

		/// <summary>
		/// Add, Duplicate and Import pass a path ending in .src here; Update passes paths with the
		/// extension removed.
		/// </summary>
		public GlobalTrajectory AddExisting(string krcfilepath)
		{
			var trajectory = new GlobalTrajectory(this, krcfilepath);
			if (trajectory != null)
			{
				trajectories.Add(trajectory);
				RefreshTemplate(trajectory);
			}

			return trajectory;
		}

		/// <summary>
		/// Reads the attribute from &lt;KrcModulPath&gt;.src. A stored name selects that template,
		/// and otherwise the default template is used. Any exception leaves Template unchanged.
		/// </summary>
		void RefreshTemplate(GlobalTrajectory trajectory)
		{
			try
			{
				var src = new KRCFileInfo(trajectory.KrcModulPath + ".src");

				if (src.KRLUserAttributes.ContainsName("WOPTEMPLATENAME"))
				{
					var templateName = src.KRLUserAttributes["WOPTEMPLATENAME"];
					trajectory.Template = DataBase.TrajectoryTemplateRepository.GetTrajectoryTemplate(templateName);
				}
				else
				{
					trajectory.Template = DataBase.TrajectoryTemplateRepository.DefaultTemplate;
				}
			}
			catch (Exception)
			{
				// exception if try to create new primary

			}
		}

		public void Load(DataProduction dataBase)
		{
			DataBase = dataBase;

			// Update让UI刷新，不然UI上会没有任何内容
			Update();
		}

		/// <summary>
		/// Compares without regard to case: the .src files in the folder and its subfolders against
		/// each listed KrcModulPath + ".src". Example: disk holds A.src and B.src, the list holds B
		/// and C, so A is added without its extension and C is removed. A missing folder empties
		/// the list.
		/// </summary>
		public void Update()
		{
			var localfiles = trajectories.Select(t => t.KrcModulPath + ".src").ToList();

			var globalFolder = Path.Combine(DataBase.RamFolder, "R1\\Program\\Working Paths Global");
			if (KRCDirectory.Exists(globalFolder))
			{
				var globalfiles = KRCDirectory.GetFiles(globalFolder, "*.src", SearchOption.AllDirectories, PathMode.EnsureFullPath, true);

				var filesToAdd = globalfiles.Except(localfiles, StringComparer.InvariantCultureIgnoreCase).Select(rel => Path.ChangeExtension(rel, null)).ToList();
				var filesToRemove = localfiles.Except(globalfiles, StringComparer.InvariantCultureIgnoreCase).ToList();

				if (filesToAdd != null && filesToAdd.Any())
				{
					foreach (var file in filesToAdd)
					{
						AddExisting(file);
					}
				}

				if (filesToRemove != null && filesToRemove.Any())
				{
					foreach (var file in filesToRemove)
					{
						var removedModul = Path.ChangeExtension(file, null);
						// SingleOrDefault expects at most one entry per module path; two matching
						// entries would make it throw.
						var todel = trajectories.SingleOrDefault(t => t.KrcModulPath.Equals(removedModul, StringComparison.InvariantCultureIgnoreCase));
						if (todel != null)
							trajectories.Remove(todel);
					}
				}
			}
			else
			{
				trajectories.Clear();
			}

			// 更新模板
			foreach (var trajectory in trajectories)
			{
				RefreshTemplate(trajectory);
			}
		}

		/// <summary>
		/// Outside global-trajectories mode this does nothing, so a later copy into a missing
		/// folder depends on the folder already existing.
		/// </summary>
		internal void EnsureGlobalFolder()
		{
			if (productionManagment.IsGlobalTrajectoriesMode)
			{
				if (!KRCDirectory.Exists(KrcFolderPath))
				{
					KRCDirectory.CreateDirectory(KrcFolderPath);
				}
			}
		}
		ObservableCollection<GlobalTrajectory> trajectories;

		/// <summary>
		/// Outside global-trajectories mode, the global folder is deleted only when it holds no
		/// files and no subdirectories at any depth.
		/// </summary>
		internal void EnsureCleanGlobalFolder()
		{
			if (!productionManagment.IsGlobalTrajectoriesMode)
			{
				string globalFolder = Path.Combine(DataBase.RamFolder, "R1\\Program\\Working Paths Global");

				if (KRCDirectory.Exists(globalFolder))
				{
					string[] files = KRCDirectory.GetFiles(globalFolder, "*.*", SearchOption.AllDirectories, PathMode.EnsureFullPath, true);
					string[] directories = KRCDirectory.GetDirectories(globalFolder, "*.*", SearchOption.AllDirectories, PathMode.EnsureFullPath);

					if ((files == null || files.Length == 0) && (directories == null || directories.Length == 0))
					{
						KRCDirectory.Delete(globalFolder);
					}
				}
			}
		}

		public void Export(string folderPath)
		{

		}
	}
}
