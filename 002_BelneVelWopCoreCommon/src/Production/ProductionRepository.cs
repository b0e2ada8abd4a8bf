using BelneVel.WopCore.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace BelneVel.WopCore.Common.Production
{
    public class ProductionRepository : NotifyPropertyChanged
    {
		#region Fields
		private ObservableCollection<Production> productions;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ProductionRepository"/> class.
		/// </summary>
		/// <param name="dataBase">The data base.</param>
		internal ProductionRepository(DataProduction dataBase)
        {
            this.DataBase = dataBase;
            this.productions = new ObservableCollection<Production>();
            // The public view wraps the same collection, so callers see adds and removals but
            // cannot change it.
            this.Productions = new ReadOnlyCollection<Production>(productions);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the data base.
        /// </summary>
        /// <value>
        /// The data base.
        /// </value>
        protected DataProduction DataBase { get; }

        /// <summary>
        /// Gets the productions.
        /// </summary>
        /// <value>
        /// The productions.
        /// </value>
        public ReadOnlyCollection<Production> Productions { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether [is unique name] [the specified name].
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if [is unique name] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUniqueName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            string nameReal = name.Trim();
            if (string.IsNullOrEmpty(nameReal))
            {
                return false;
            }
            if (this.productions != null && this.productions.Count > 0)
            {
                // Names compare case-insensitively after trimming the candidate only, so "door "
                // clashes with "Door".
                return !this.productions.Any(p => p.Name.Equals(nameReal, StringComparison.InvariantCultureIgnoreCase));
            }
            return true;
        }

        /// <summary>
        /// Gets the unique name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public string GetUniqueName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = string.Empty;
            }
            if (string.IsNullOrEmpty(name.Trim()))
            {
                name = string.Empty;
            }
            // The first try keeps the name untrimmed, while later tries trim it.
            string nameReal = name;
            int countTry = 1;
            // Appends 1, 2, 3 to the trimmed name until free, e.g. "Door" with "Door" and "Door1"
            // taken gives "Door2". An empty or blank name is never unique, so it yields "1" or
            // higher.
            while (!this.IsUniqueName(nameReal))
            {
                nameReal = name.Trim() + countTry.ToString();
                countTry++;
            }
            return nameReal;
        }

        /// <summary>
        /// Determines whether [is unique code] [the specified code].
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>
        ///   <c>true</c> if [is unique code] [the specified code]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUniqueCode(int code)
        {
            // Productions with code 0 are never counted as holders, so several productions may
            // share "no code".
            return Production.IsValidCode(code) && !this.productions.Any(p => p.CodePLC > 0 && p.CodePLC == code);
        }

        /// <summary>
        /// Gets the unique plc code.
        /// </summary>
        /// <param name="plcCode">The plc code.</param>
        /// <returns></returns>
        public int GetUniquePlcCode(int plcCode = 0)
        {
            int plcCodeReal = plcCode;
            if (plcCodeReal < 0)
            {
                plcCodeReal = 0;
            }
            // Counts up from the requested value (negative requests start at 0); 0 itself is
            // always accepted, since it is valid and never counted as held.
            while (!this.IsUniqueCode(plcCodeReal))
            {
                plcCodeReal++;
            }
            return plcCodeReal;
        }

		/// <summary>
		/// Gets the production.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public Production GetProduction(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            return this.productions.FirstOrDefault(prod => prod.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

		/// <summary>
		/// Gets the production.
		/// </summary>
		/// <param name="plcCode">The plc code.</param>
		/// <returns></returns>
		public Production GetProduction(int plcCode)
		{
			return this.productions.FirstOrDefault(prod => prod.CodePLC > 0 && prod.CodePLC == plcCode);
		}

		/// <summary>
		/// Creates the new production.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="code">The code.</param>
		/// <returns></returns>
		public Production CreateNewProduction(string name, int code = 0)
        {
            Production production = new Production(this.DataBase);
            production.Name = this.GetUniqueName(name);

            // A code of zero or less means no PLC code; otherwise the requested code is bumped
            // upward until unused, e.g. 5 with 5 and 6 taken gives 7.
            production.CodePLC = code <= 0 ? 0 : this.GetUniquePlcCode(code);

            var prodDir = new DirectoryInfo(production.SourceFolder);
            if (!prodDir.Exists)
            {
                prodDir.Create();
            }
            var workPathDir = new DirectoryInfo(Path.Combine(production.SourceFolder, "Working Paths"));
            if (!workPathDir.Exists)
            {
                workPathDir.Create();
            }

			var txtInitWopUserCycleEquationKrl = KrlHelpers.GetWopUserCycleEquationKrl();
			File.WriteAllText(Path.Combine(production.SourceFolder, "WopUserCycleEquation.sub"), txtInitWopUserCycleEquationKrl);

			var txtInitWopUserWorkPathKrl = KrlHelpers.GetWopUserWorkPathKrl();
			File.WriteAllText(Path.Combine(production.SourceFolder, "WopUserWorkPath.src"), txtInitWopUserWorkPathKrl);

			var txtInitWopUserParamsKrl = KrlHelpers.GetWopUserParamsKrl(this.DataBase);
			txtInitWopUserParamsKrl = KrlHelpers.AddOrChangeCodePLCWopUserParamsKrl(txtInitWopUserParamsKrl, production.CodePLC);
			File.WriteAllText(Path.Combine(production.SourceFolder, "WopUserParams.dat"), txtInitWopUserParamsKrl);

			// The collection is bound to the UI, so the add goes through the dispatcher; the
			// folder and files above are written first so the new entry already has its source on
			// disk.
			this.DataBase.Invoke(() => productions.Add(production));

            return production;
        }

		/// <summary>
		/// Duplicate the specified production
		/// </summary>
		/// <param name="newName">New name of the production</param>
		/// <param name="newCode">New code PLC of the production</param>
		/// <param name="options">The options</param>
		/// <returns>A copy of the production</returns>
		public Production Duplicate(string newName, int newCode, OptionProductionCopy options)
		{
			Production prodCopy = CreateNewProduction(newName, newCode);

			Dictionary<string, Trajectory> relationOldAndNewTrajectory = new Dictionary<string, Trajectory>();

			if (options.WithConditions || options.WithTrajectories)
			{				
				if (options.WithTrajectories)
				{					
					foreach (var trajSource in options.ProductionSource.Trajectories)
					{
						Trajectory newTraj = prodCopy.Import(trajSource);
						relationOldAndNewTrajectory.Add(trajSource.Name, newTraj);
					}
				}

				foreach (var callSource in options.ProductionSource.Calls)
				{
					Call newCall = prodCopy.AddExistingCall(callSource.CycleCode);

					if (options.WithConditions)
					{
						newCall.Equation = callSource.Equation;
					}
					if (options.WithTrajectories)
					{
						newCall.CallParameters = callSource.CallParameters;
						if (callSource.Trajectory != null)
						{
							if (callSource.Trajectory is Trajectory)
							{
								// Only trajectories of the source were imported above, so this
								// lookup by name assumes source trajectory names are unique; a
								// duplicate name would already have thrown in the Add.
								newCall.Trajectory = relationOldAndNewTrajectory[callSource.Trajectory.Name];
							}
							else if(callSource.Trajectory is GlobalTrajectory)
							{
								// Global trajectories are shared, not copied, so the same instance
								// is referenced by both productions.
								newCall.Trajectory = callSource.Trajectory;
							}
						}
					}
				}
			}			

			// Rewrites the params file created by CreateNewProduction with the source's
			// parameters, then forces the copy's own PLC code back in.
			var txtInitWopUserParamsKrl = KrlHelpers.GetWopUserParamsKrl(this.DataBase, options.ProductionSource);
			txtInitWopUserParamsKrl = KrlHelpers.AddOrChangeCodePLCWopUserParamsKrl(txtInitWopUserParamsKrl, prodCopy.CodePLC);
			File.WriteAllText(Path.Combine(prodCopy.SourceFolder, "WopUserParams.dat"), txtInitWopUserParamsKrl);

			prodCopy.Save();

			return prodCopy;
		}

		/// <summary>
		/// Deletes the specified production.
		/// </summary>
		/// <param name="production">The production.</param>
		public void Delete(Production production)
		{
			var prodDir = new DirectoryInfo(production.SourceFolder);
			// The entry is removed only when its folder still exists; with no folder the
			// production stays in the list.
			if (this.Productions.Any() && prodDir.Exists)
			{
				prodDir.Delete(true);
				this.productions.Remove(production);
			}
		}

		/// <summary>
		/// Loads the productions.
		/// </summary>
		public void Load()
		{
			this.LoadFromFolder(Path.Combine(this.DataBase.DataFolder, "Productions"));
		}

		private void LoadFromFolder(string folder)
		{
			// Known productions are keyed by source folder path, compared case-insensitively
			// against the folders found on disk.
			List<string> currentProductions = productions.Select(prod => prod.SourceFolder).ToList();
			List<Production> newProductionLoad = new List<Production>();

			if (Directory.Exists(folder))
			{
				// Liste des dossiers productions
				var prodFolders = Directory.GetDirectories(folder, @"*", SearchOption.TopDirectoryOnly).Where(prodFolder => this.IsValidLoadProductionFolder(prodFolder)).ToArray();
				// Liste des nouveaux productions à charger
				var prodFoldersToLoad = prodFolders.Except(currentProductions, StringComparer.InvariantCultureIgnoreCase).ToList();
				// Liste des productions à supprimer
				var prodFoldersToRemove = currentProductions.Except(prodFolders, StringComparer.InvariantCultureIgnoreCase).ToList();

				// Importation des nouveaux modèles à partir des nouveaux dossiers productions:
				if (prodFoldersToLoad != null && prodFoldersToLoad.Any())
				{
					foreach (var dirPath in prodFoldersToLoad)
					{
						try
						{
							Production prod = Production.Load(dirPath, this.DataBase);
							if (prod != null)
							{
								this.productions.Add(prod);
								newProductionLoad.Add(prod);
							}
						}
						catch (Exception)
						{ }
					}
				}
				// Suppression des modèles correspondant aux productions n'existant plus
				if (prodFoldersToRemove != null && prodFoldersToRemove.Any())
				{
					foreach (var dirPath in prodFoldersToRemove)
					{
						// SingleOrDefault throws if two productions share a source folder.
						var prod = this.productions.SingleOrDefault(pp => pp.SourceFolder.Equals(dirPath, StringComparison.InvariantCultureIgnoreCase));
						if (prod != null)
						{
							this.productions.Remove(prod);
						}
					}
				}
			}
			else
			{
				// A missing productions folder empties the list.
				this.productions.Clear();
			}
			
			// Productions just loaded are already fresh; only those kept from before are reloaded
			// from their source.
			foreach (var prod in this.productions)
			{
				if (!newProductionLoad.Contains(prod))
				{
					prod.RefreshFromSource();
				}
			}
		}

		/// <summary>
		/// Determines whether [is valid load production folder] [the specified production folder].
		/// </summary>
		/// <param name="prodFolder">The production folder.</param>
		/// <returns>
		///   <c>true</c> if [is valid load production folder] [the specified production folder]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsValidLoadProductionFolder(string prodFolder)
		{
			// Must match the three files written by CreateNewProduction, or a new production would
			// vanish on the next reload.
			if (Directory.Exists(prodFolder))
			{
				if (File.Exists(Path.Combine(prodFolder, "WopUserParams.dat")))
				{
					if (File.Exists(Path.Combine(prodFolder, "WopUserCycleEquation.sub")))
					{
						if (File.Exists(Path.Combine(prodFolder, "WopUserWorkPath.src")))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		#endregion
	}
}
