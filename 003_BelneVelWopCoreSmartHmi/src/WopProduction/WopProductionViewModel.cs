/*
 * Once the framework reports that startup is complete, builds the data production, the global
 * repository, the submit handler and the PLC access, sets the current production from the
 * controller's memory, and starts a 500 ms timer for the PLC handshake. Commands and command
 * bindings mostly open a dialog, whose callbacks run through Busy. Busy sets isBusy, traces the
 * action, swallows exceptions and refreshes both trajectory lists. ChangeProduction saves the
 * memory's trajectory edits before a change and rewrites the memory afterwards for the current
 * production; ChangeGlobal recopies the current production's modules. GlobalGetIsBusy blocks
 * commands and PLC loads while a dialog is open or work is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Ade.Components.Design;
using BelneVel.Common.Configuration;
using BelneVel.Common.ViewModel;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.PlugIn.XEditor;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.SmartHMI.LegacySupport.Internal;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.Common.Production.Contracts;
using BelneVel.WopCore.SmartHmi.Services;
using BelneVel.WopCore.SmartHmi.Utils;
using BelneVel.WopCore.SmartHmi.WopProduction.Dialogs;
using BelneVel.WopCore.SmartHmi.WopProduction.Plc;

namespace BelneVel.WopCore.SmartHmi.WopProduction
{
    /// <summary>
    /// View model of the production screen. The productions live in the data folder; the current one
    /// is also copied into the controller's memory (RAM), where the robot runs its trajectories and
    /// the submit interpreter its call equations. Each operation opens its dialog as
    /// CurrentDialogViewModel; the dialog's callbacks do the work.
    /// </summary>
    [AdeComponentService(typeof(WopProductionViewModel))]
    public class WopProductionViewModel : ViewModelBase, IProductionManagment
    {
        /// <summary>
        /// The three production modules copied between a production's source folder and its folder
        /// in the controller's memory, in both directions: CopyModulesToRam writes them, and
        /// UpdateProductionFromRam reads them back.
        /// </summary>
        private static readonly string[] ProductionModules = { ProductionAccess.EquationModuleName, ProductionAccess.CallModuleName, ProductionAccess.DataModuleName };

        /// <summary>
        /// Receives the action name of each Busy call, every load result and every PLC request,
        /// along with any exceptions caught.
        /// </summary>
        internal readonly AdvancedPrettyTraceSource trace = new AdvancedPrettyTraceSource("Wop.Production");
        private ILegacyKRCInterface legacykrcinterface;
        private WopCoreService wopCoreService;
        private GlobalTrajectoriesRepository globalRepository;
        private ActiveSubmitsHandler submitsHandler;
        private DispatcherTimer plcTimer;
        /// <summary>
        /// The production whose copy is in the controller's memory. The setter is private and is
        /// called only from LoadProduction and Repare.
        /// </summary>
        private Production currentProduction;
        private object currentDialogViewModel;
        /// <summary>
        /// True only while the work of Busy runs; it is one of the three conditions of
        /// GlobalGetIsBusy.
        /// </summary>
        private bool isBusy;
        private RelayCommand commandRenameTrajectory;
        private RelayCommand commandDuplicateTrajectory;
        private RelayCommand commandDeleteTrajectory;
        private RelayCommand commandTransfertToGlobal;
        private RelayCommand commandRenameGlobalTrajectory;
        private RelayCommand commandDuplicateGlobalTrajectory;
        private RelayCommand commandDeleteGlobalTrajectory;
        private RelayCommand commandTransfertToLocal;

        public WopProductionViewModel() : base("WopCore", true)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Nothing is loaded in Initialize. DataBase stays null until the handler runs, and
            // GlobalGetIsBusy and PlcHandshake treat that as busy and not initialized.
            this.ComponentFramework.StartupCompleted += new EventHandler(this.ComponentFramework_StartupCompleted);
        }

        /// <summary>
        /// Loads the productions, finds which one the controller's memory holds (repairing it when
        /// none) and starts answering the PLC's load requests.
        /// </summary>
        private void ComponentFramework_StartupCompleted(object sender, EventArgs e)
        {
            // The productions lie in the package's folder, the current one also in the controller's memory (KRC:\).
            DataBase = new DataProduction(Path.Combine(ApplicationEnvironment.Current.TechPackageDirectory, ProductionAccess.WopProductionRootSourceFolder), ApplicationEnvironment.Current.KRCMirrorPath, Dispatcher.CurrentDispatcher);
            // The repository must exist before DataBase.Initialize receives it.
            globalRepository = new GlobalTrajectoriesRepository(this);
            DataBase.Initialize(globalRepository);
            // Stops and restarts the robot and submit interpreters around writes into memory.
            submitsHandler = new ActiveSubmitsHandler(GetService(typeof(IApplicationEnvironment)) as IApplicationEnvironment, LegacyKRCInterface.Robot, XEdit);
            Plc = new PlcVariablesAccess(LegacyKRCInterface.Robot.KRLVariables);
            DataBase.Load();
            globalRepository.EnsureGlobalFolder();
            globalRepository.EnsureCleanGlobalFolder();
            // DetermineCurrentProductionInRam looks up the memory's product id among the loaded
            // productions, so it must come after DataBase.Load. Repare then fixes
            // CurrentProduction before the timer starts.
            Repare(DetermineCurrentProductionInRam());
            KrlModel.Initialize();
            // The handshake is polled every 500 ms; the tick handler stops the timer while a step
            // runs.
            plcTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            plcTimer.Tick += PlcTimer_Tick;
            plcTimer.Start();
        }

        protected override void OnConnected()
        {
            ViewDisconnecting = false;
            base.OnConnected();
            // Edits made in the editor meanwhile are in the controller's memory only.
            UpdateProductionFromRam();
            // After the memory's edits are pulled into the current production, the productions are
            // reloaded, and both lists are re-raised so the view builds fresh models from them.
            DataBase.Load();
            FirePropertyChanged(nameof(Trajectories), nameof(GlobalTrajectories));
        }

        #region Properties

        public DataProduction DataBase { get; private set; }

        internal PlcVariablesAccess Plc { get; private set; }

        public ILegacyKRCInterface LegacyKRCInterface => legacykrcinterface ?? (legacykrcinterface = GetService(typeof(ILegacyKRCInterface)) as ILegacyKRCInterface);

        public WopCoreService WopCoreService => wopCoreService ?? (wopCoreService = GetService(typeof(WopCoreService)) as WopCoreService);

        /// <summary>
        /// Looked up on every use. It is null when there is no plug-in manager or no XEdit plug-in,
        /// and OpenEditTrajectory then does nothing.
        /// </summary>
        private IXEditor XEdit => ((GetService(typeof(ILegacyPlugInManager)) as ILegacyPlugInManager)?.GetPlugInForRole(LegacyPlugInRole.XEdit))?.PlugIn as IXEditor;

        /// <summary>
        /// Read from the controller on every access; a failed read counts as false (see ReadBool).
        /// </summary>
        public bool IsMultiProduction => ReadBool(ProductionAccess.EnableProductionVariableName);

        public bool IsGlobalTrajectoriesMode => ReadBool(ProductionAccess.EnableGlobalTrajVariableName);

        public bool ViewDisconnecting { get; set; }

        public int TestOptions { get; set; }

        public Production CurrentProduction
        {
            get { return currentProduction; }
            private set
            {
                if (currentProduction != value)
                {
                    currentProduction = value;
                    // Trajectories depends on the current production, so both property names are
                    // raised.
                    FirePropertyChanged(nameof(CurrentProduction), nameof(Trajectories));
                }
            }
        }

        /// <summary>
        /// The current production's trajectories and the global ones as the view lists them, made anew
        /// whenever they may have changed: another current production, each operation, each connection.
        /// </summary>
        public IEnumerable<TrajectoryModel> Trajectories => CurrentProduction?.Trajectories.Select(t => new TrajectoryModel(this, t)).ToList();

        /// <summary>
        /// Null until startup has created the repository.
        /// </summary>
        public IEnumerable<TrajectoryModel> GlobalTrajectories => globalRepository?.Trajectories.Select(t => new TrajectoryModel(this, t)).ToList();

        public object CurrentDialogViewModel
        {
            get { return currentDialogViewModel; }
            private set
            {
                if (currentDialogViewModel != value)
                {
                    currentDialogViewModel = value;
                    FirePropertyChanged(nameof(CurrentDialogViewModel));
                }
            }
        }

        /// <summary>
        /// Every dialog gets this as its close action. Clearing CurrentDialogViewModel makes
        /// GlobalGetIsBusy false again unless Busy work is running.
        /// </summary>
        private Action CloseDialogAction => () => CurrentDialogViewModel = null;

        public bool GlobalGetIsBusy()
        {
            // Busy while Busy work runs, while a dialog is open, or before startup has built
            // DataBase. The CanExecute of every command and the PLC handshake both check it.
            return isBusy || CurrentDialogViewModel != null || DataBase == null;
        }

        private bool ReadBool(string variable)
        {
            try
            {
                // Any exception while reading the variable gives false.
                return LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", variable);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string GetText(string key)
        {
            // Texts are looked up under the WopCore prefix; for example,
            // "WP-CaptionDeleteTrajectory" reads "WopCore#WP-CaptionDeleteTrajectory".
            return Resources.Strings["WopCore#" + key];
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first read. Its CanExecute also checks the parameter's type,
        /// so a global trajectory never reaches a handler for local ones and a local trajectory
        /// never reaches one for global ones.
        /// </summary>
        public ICommand CommandRenameTrajectory => commandRenameTrajectory ?? (commandRenameTrajectory = new RelayCommand(p => RenameTrajectory(p as Trajectory), p => p is Trajectory && !GlobalGetIsBusy()));

        public ICommand CommandDuplicateTrajectory => commandDuplicateTrajectory ?? (commandDuplicateTrajectory = new RelayCommand(p => DuplicateTrajectory(p as Trajectory), p => p is Trajectory && !GlobalGetIsBusy()));

        public ICommand CommandDeleteTrajectory => commandDeleteTrajectory ?? (commandDeleteTrajectory = new RelayCommand(p => RemoveTrajectory(new[] { p as Trajectory }), p => p is Trajectory && !GlobalGetIsBusy()));

        /// <summary>
        /// Transfers between local and global are allowed only while the controller's
        /// global-trajectories variable reads true.
        /// </summary>
        public ICommand CommandTransfertToGlobal => commandTransfertToGlobal ?? (commandTransfertToGlobal = new RelayCommand(p => TransfertToGlobal(p as Trajectory), p => p is Trajectory && IsGlobalTrajectoriesMode && !GlobalGetIsBusy()));

        public ICommand CommandRenameGlobalTrajectory => commandRenameGlobalTrajectory ?? (commandRenameGlobalTrajectory = new RelayCommand(p => RenameGlobalTrajectory(p as GlobalTrajectory), p => p is GlobalTrajectory && !GlobalGetIsBusy()));

        public ICommand CommandDuplicateGlobalTrajectory => commandDuplicateGlobalTrajectory ?? (commandDuplicateGlobalTrajectory = new RelayCommand(p => DuplicateGlobalTrajectory(p as GlobalTrajectory), p => p is GlobalTrajectory && !GlobalGetIsBusy()));

        public ICommand CommandDeleteGlobalTrajectory => commandDeleteGlobalTrajectory ?? (commandDeleteGlobalTrajectory = new RelayCommand(p => RemoveGlobalTrajectory(p as GlobalTrajectory), p => p is GlobalTrajectory && !GlobalGetIsBusy()));

        public ICommand CommandTransfertToLocal => commandTransfertToLocal ?? (commandTransfertToLocal = new RelayCommand(p => TransfertToLocal(p as GlobalTrajectory), p => p is GlobalTrajectory && IsGlobalTrajectoriesMode && !GlobalGetIsBusy()));

        /// <summary>
        /// The screen's routed commands (part 002's ProductionCommands), for the view to bind.
        /// </summary>
        public CommandBinding[] CommandBindings => new[]
        {
            Bind(ProductionCommands.SaveCommand, p => ChangeProduction(CurrentProduction, "Save", CurrentProduction.Save)),
            Bind(ProductionCommands.ReloadCommand, p => Busy("Reload", () => UpdateProductionFromRam())),
            Bind(ProductionCommands.ProductionAdd, p => AddNewProduction()),
            Bind(ProductionCommands.ProductionDelete, p => DeleteProduction(p is Production ? new[] { (Production)p } : p as IEnumerable<Production>)),
            Bind(ProductionCommands.ProductionRename, p => EditProduction(p as Production ?? CurrentProduction)),
            Bind(ProductionCommands.TrajectoryOpen, p => OpenEditTrajectory(p as TrajectoryBase)),
            Bind(ProductionCommands.TrajectoryOpenSelection, p => OpenSelectionTrajectory(p as TrajectoryBase)),
            Bind(ProductionCommands.TrajectoryAdd, p => { if (p is IGlobalRepository) AddNewGlobalTrajectory(); else AddNewTrajectory(p as Production ?? CurrentProduction); }),
            Bind(ProductionCommands.TrajectoryRename, p => { if (p is GlobalTrajectory) RenameGlobalTrajectory((GlobalTrajectory)p); else RenameTrajectory(p as Trajectory); }),
            Bind(ProductionCommands.TrajectoryCopy, p => { if (p is GlobalTrajectory) DuplicateGlobalTrajectory((GlobalTrajectory)p); else DuplicateTrajectory(p as Trajectory); }),
            Bind(ProductionCommands.TrajectoryDelete, p => { if (p is GlobalTrajectory) RemoveGlobalTrajectory((GlobalTrajectory)p); else RemoveTrajectory(p is Trajectory ? new[] { (Trajectory)p } : p as IEnumerable<Trajectory>); }),
            Bind(ProductionCommands.TrajectoryExport, p => ExportTrajectory(p is TrajectoryBase ? new[] { (TrajectoryBase)p } : p as IEnumerable<TrajectoryBase>)),
            Bind(ProductionCommands.TrajectoryImport, p => ImportTrajectory(CurrentProduction, p as IEnumerable<string>)),
            Bind(ProductionCommands.CallAdd, p => AddNewCall(CurrentProduction)),
            Bind(ProductionCommands.CallDelete, p => DeleteCall(p is Call ? new[] { (Call)p } : p as IEnumerable<Call>)),
            Bind(ProductionCommands.EditEquation, p => EditEquation(p as Call)),
        };

        /// <summary>
        /// Every routed command can execute only when nothing is busy. The command parameter is
        /// passed to the handler unchanged, and the handler chooses its target by the parameter's
        /// type.
        /// </summary>
        private CommandBinding Bind(RoutedCommand command, Action<object> execute)
        {
            return new CommandBinding(command, (s, e) => execute(e.Parameter), (s, e) => e.CanExecute = !GlobalGetIsBusy());
        }

        #endregion

        #region Productions

        public void AddNewProduction()
        {
            // Both callbacks run as Busy. Duplication first calls BackupRam on the source, so when
            // the source is the current production its trajectory edits in memory are included in
            // the copy.
            CurrentDialogViewModel = new NewProductionViewModel(this, ProductionDialogContext.Create)
            {
                CloseAction = CloseDialogAction,
                ValidCreationEmptyAction = (name, code) => Busy("Add Production " + name, () => DataBase.ProductionRepository.CreateNewProduction(name, code)),
                ValidDuplicationEmptyAction = (name, code, options) => Busy("Duplicate Production " + name, () =>
                {
                    BackupRam(options.ProductionSource);
                    DataBase.ProductionRepository.Duplicate(name, code, options);
                })
            };
        }

        public void EditProduction(Production production)
        {
            // ChangeAction renames and then recodes; each of the two returns at once when its
            // value has not changed.
            CurrentDialogViewModel = new EditProductionViewModel(this)
            {
                OriginalProductionName = production.Name,
                OriginalPlcCode = production.CodePLC,
                ProductionName = production.Name,
                ProductionCode = production.CodePLC,
                CloseAction = CloseDialogAction,
                ChangeAction = (name, code) => { RenameProduction(production, name); ReCodeProduction(production, code); },
                RemoveAction = () => DeleteProduction(new[] { production })
            };
        }

        /// <summary>
        /// Without productions given, asks which one to delete. The current production, held in the
        /// controller's memory, is never deleted.
        /// </summary>
        public void DeleteProduction(IEnumerable<Production> productions)
        {
            // With no productions given, a dialog asks for one production and calls this method
            // again with it.
            if (productions == null || !productions.Any())
            {
                CurrentDialogViewModel = new RemoveProductionViewModel(this) { CloseAction = CloseDialogAction, ValidAction = prod => DeleteProduction(new[] { prod }) };
                return;
            }
            // The current production is left out of the list without notice. If it was the only
            // one given, the confirmation lists no names and confirming deletes nothing.
            var deletable = productions.Where(prod => prod != CurrentProduction).ToList();
            CurrentDialogViewModel = new YesNoViewModel(this, GetText("WP-CaptionDeleteProduction"), string.Join(", ", deletable.Select(prod => prod.Name)))
            {
                CloseAction = CloseDialogAction,
                ActionOk = () => Busy("Delete Productions", () => deletable.ForEach(DataBase.ProductionRepository.Delete))
            };
        }

        public void RenameProduction(Production production, string newName)
        {
            // An unchanged name does nothing and writes no trace.
            if (production.Name == newName)
                return;
            Busy("Rename Production " + newName, () =>
            {
                production.Rename(newName);
                // The controller's memory names its production.
                if (production == CurrentProduction)
                {
                    // For the current production, the id file in memory and the PLC description
                    // take the new name, so that DetermineCurrentProductionInRam still reads an id
                    // that names this production.
                    KrlHelpers.SaveProductId(production, DataBase.RamFolder);
                    Plc.Description = production.Name;
                }
            });
        }

        public void ReCodeProduction(Production production, int newCode)
        {
            if (production.CodePLC == newCode)
                return;
            Busy("Recode Production " + newCode, () =>
            {
                // Recoding the current production rewrites its modules in memory with the submits
                // stopped, and then reports the new code to the PLC.
                production.Recode(newCode);
                if (production == CurrentProduction)
                {
                    WithSubmitsStopped(() => CopyModulesToRam(production));
                    Plc.ActualProdNumber = production.CodePLC;
                }
            });
        }

        public void SelectProduction()
        {
            // The chosen production is loaded inside Busy. On failure an OK dialog shows the
            // result and the PLC values are not touched.
            CurrentDialogViewModel = new SelectProductionViewModel(this) { CloseAction = CloseDialogAction, ValidAction = prod => Busy("Select Production " + prod.Name, () => SelectProductionAction(prod)) };
        }

        private void SelectProductionAction(Production production)
        {
            var result = LoadProduction(production);
            if (result != ProductionLoadedResult.LoadedSuccess)
            {
                // The result is a set of ProductionLoadedResult flags, for example Error with
                // SubmitInterpreter. The OK dialog replaces the selection dialog, and closing it
                // clears CurrentDialogViewModel.
                var ok = new OKViewModel(this, GetText("WP-ProductionLoadError") + " " + result);
                ok.OnClose += (s, e) => CloseDialogAction();
                CurrentDialogViewModel = ok;
                return;
            }
            Plc.ActualProdNumber = production.CodePLC;
            Plc.Description = production.Name;
        }

        /// <summary>
        /// Loads a production into the controller's memory: the robot program is cancelled and the
        /// submits stopped, the memory's edits are saved back into the production it held, then
        /// replaced by the new production; the submits that ran are restarted.
        /// </summary>
        internal ProductionLoadedResult LoadProduction(Production production)
        {
            var old = CurrentProduction;
            var result = ProductionLoadedResult.Loading;
            // The robot program is stopped before the submits. If either one cannot be stopped,
            // nothing is written, the result names which step failed, and the submits are not
            // restarted.
            if (!submitsHandler.StopRobot())
            {
                result = ProductionLoadedResult.Error | ProductionLoadedResult.RobotInterpreter;
            }
            else if (!submitsHandler.StopSubmits())
            {
                result = ProductionLoadedResult.Error | ProductionLoadedResult.SubmitInterpreter;
            }
            else
            {
                try
                {
                    // When a production is already current, its memory edits are saved first. If
                    // that fails the new production is not written, so the memory still holds the
                    // old one. On a first load (old is null) there is nothing to save.
                    if (old != null && !UpdateProductionFromRam())
                    {
                        result = ProductionLoadedResult.Error | ProductionLoadedResult.Backup;
                    }
                    else
                    {
                        WriteProductionToRam(production);
                        result = ProductionLoadedResult.LoadedSuccess;
                    }
                }
                catch (Exception ex)
                {
                    trace.WriteException(ex, "[LoadProduction] {0}", production.Name);
                    // Any exception during the save or the write gives Error with Clean, and the
                    // memory may then be partly written.
                    result = ProductionLoadedResult.Error | ProductionLoadedResult.Clean;
                }
                finally
                {
                    // The submits restart whether the write succeeded or threw.
                    submitsHandler.RestartSubmits();
                }
            }
            trace.WriteLine("Load Production '{0}': {1}", production.Name, result);
            // IsLoaded and CurrentProduction change only on success; after any error
            // CurrentProduction is still the old production.
            if (result == ProductionLoadedResult.LoadedSuccess)
            {
                if (old != null)
                    old.IsLoaded = false;
                production.IsLoaded = true;
                CurrentProduction = production;
            }
            return result;
        }

        /// <summary>
        /// The production whose name the controller's memory holds (ProductID.txt), or null.
        /// </summary>
        public Production DetermineCurrentProductionInRam()
        {
            string productId;
            // Null when the id cannot be read or names no known production.
            return KrlHelpers.ReadProductId(DataBase.RamFolder, out productId) ? DataBase.ProductionRepository.GetProduction(productId) : null;
        }

        /// <summary>
        /// Saves the controller memory's trajectories and production modules back into the current
        /// production and reloads it.
        /// </summary>
        public bool UpdateProductionFromRam()
        {
            var production = CurrentProduction;
            if (production == null)
                return false;
            try
            {
                // The trajectories are copied back first (BackupRam), then each module that exists
                // in memory. A module missing from memory keeps its source copy.
                BackupRam(production);
                foreach (var module in ProductionModules.Where(m => File.Exists(Path.Combine(production.KrcFolder, m))))
                {
                    File.Copy(Path.Combine(production.KrcFolder, module), Path.Combine(production.SourceFolder, module), true);
                }
                // The production reloads itself from the copied files. Any exception is traced and
                // returns false, which LoadProduction reports as a Backup error.
                production.RefreshFromSource();
                return true;
            }
            catch (Exception ex)
            {
                trace.WriteException(ex, "[UpdateProductionFromRam]");
                return false;
            }
        }

        /// <summary>
        /// A memory naming no known production is given one: on the first start (no production yet)
        /// its contents become the first production, otherwise the first production is loaded.
        /// </summary>
        private void Repare(Production production)
        {
            // Three cases. A known production in memory is simply taken. With no known one but
            // some productions present, the one with the lowest PLC code is loaded; for example,
            // codes 3 and 7 load the production with code 3. With no productions at all, mode
            // AssociationRam applies.
            var mode = production != null ? RepareMode.None : DataBase.ProductionRepository.Productions.Any() ? RepareMode.CorrectionRam : RepareMode.AssociationRam;
            trace.WriteLine("Repare '{0}'", mode);
            switch (mode)
            {
                case RepareMode.AssociationRam:
                    // The new production must be current before UpdateProductionFromRam, which
                    // does nothing without a current production; it then copies the memory's
                    // contents into it. Writing it back also stores its id in memory.
                    CurrentProduction = DataBase.ProductionRepository.CreateNewProduction("Production", 1);
                    UpdateProductionFromRam();
                    WithSubmitsStopped(() => WriteProductionToRam(CurrentProduction));
                    break;
                case RepareMode.CorrectionRam:
                    // No production is current yet, so LoadProduction skips the save step. If the
                    // load fails, CurrentProduction stays null.
                    LoadProduction(DataBase.ProductionRepository.Productions.OrderBy(prod => prod.CodePLC).First());
                    break;
                default:
                    CurrentProduction = production;
                    break;
            }
            if (CurrentProduction != null)
                CurrentProduction.IsLoaded = true;
        }

        #endregion

        #region PLC

        private void PlcTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer makes the next tick come 500 ms after this step ends, however
            // long a load takes.
            plcTimer.Stop();
            PlcHandshake();
            plcTimer.Start();
        }

        /// <summary>
        /// One step of the handshake with the PLC (X_HMILoadProduction_Ret): a raised RequestLoadProd
        /// asks for the production of RequestProdNumber; the answer is written to Result with the
        /// loaded production's code and name, and Result goes back to None once the PLC has dropped
        /// its request.
        /// </summary>
        public void PlcHandshake()
        {
            // The watchdog is served on every tick, whether or not a request is raised.
            Plc.WatchdogProcced();
            // Once the PLC drops its request, Status goes back to None, which ends the handshake
            // and makes the next request possible.
            if (!Plc.RequestLoadProd)
            {
                if (Plc.Status != PlcCodeResult.None)
                    Plc.Status = PlcCodeResult.None;
                return;
            }
            // While the request stays raised and a status has already been written, the step does
            // nothing, so one request loads at most once.
            if (Plc.Status != PlcCodeResult.None)
                return;

            int code = Plc.RequestProdNumber;
            var production = DataBase?.ProductionRepository.GetProduction(code);
            PlcCodeResult status;
            // The checks run in order and the first match decides. For example, a request for the
            // current production gives ProductionAlreadyLoaded without reloading, and code 0 gives
            // InvalidProductionCode only if the plug-in is initialized, in multi-production mode
            // and not busy.
            if (DataBase == null)
                status = PlcCodeResult.PlugginNotInitialized;
            else if (!IsMultiProduction)
                status = PlcCodeResult.NotMultiProductionMode;
            else if (GlobalGetIsBusy())
                status = PlcCodeResult.EditingByUser;
            else if (code <= 0)
                status = PlcCodeResult.InvalidProductionCode;
            else if (production == null)
                status = PlcCodeResult.ProductionNoAvailable;
            else if (production == CurrentProduction)
                status = PlcCodeResult.ProductionAlreadyLoaded;
            else
                status = LoadProduction(production) == ProductionLoadedResult.LoadedSuccess ? PlcCodeResult.LoadingFinish : PlcCodeResult.KRCLoadErrors;

            trace.WriteLine("PLC request production {0}: {1}", code, status);
            // Reports the code and name of whatever production is current after the step,
            // including after a failure; these are 0 and null when there is none. Status is
            // written last.
            Plc.ActualProdNumber = CurrentProduction?.CodePLC ?? 0;
            Plc.Description = CurrentProduction?.Name;
            Plc.Status = status;
        }

        #endregion

        #region Calls

        public void AddNewCall(Production targetProduction)
        {
            ChangeProduction(targetProduction, "Add Call", () => targetProduction.AddNewCall());
        }

        public void DeleteCall(IEnumerable<Call> calls)
        {
            var list = calls.ToList();
            // The first call's production is the one that ChangeProduction saves from and writes
            // to memory.
            ChangeProduction(list.First().ProductionOwner, "Delete Calls", () => list.ForEach(call => call.Delete()));
        }

        public void SelectTrajectoryToCall(Call targetCall)
        {
            CurrentDialogViewModel = new SelectTrajectoryViewModel(this)
            {
                CloseAction = CloseDialogAction,
                ValidAction = trajectory => ChangeProduction(targetCall.ProductionOwner, "Call " + trajectory.Name, () =>
                {
                    // The new trajectory is saved into the production's files before
                    // ChangeProduction writes the memory.
                    targetCall.Trajectory = trajectory;
                    targetCall.ProductionOwner.Save();
                })
            };
        }

        public void EditEquation(Call call)
        {
            CurrentDialogViewModel = new EditEquationViewModel(this, call)
            {
                CloseAction = CloseDialogAction,
                ValidAction = equation => ChangeProduction(call.ProductionOwner, "Edit Equation " + call.CycleCode, () =>
                {
                    call.Equation = equation;
                    call.ProductionOwner.Save();
                })
            };
        }

        #endregion

        #region Trajectories

        public void AddNewTrajectory(Production targetProduction)
        {
            // Either callback adds to the target production through ChangeProduction: one from a
            // template, the other as a copy of an existing trajectory made with ImportInto under
            // the new name.
            CurrentDialogViewModel = new NewTrajectoryViewModel(this, "WopCore#WP-CaptionNewTrajectory", true, TrajectoryNameValidationContext.Local)
            {
                CloseAction = CloseDialogAction,
                ValidTemplateAction = (name, template) => ChangeProduction(targetProduction, "Add Trajectory " + name, () => targetProduction.AddNewTrajectory(name, template)),
                ValidImportAction = (name, trajectory) => ChangeProduction(targetProduction, "Import Trajectory " + name, () => ImportInto(targetProduction, trajectory, name))
            };
        }

        public void RenameTrajectory(Trajectory trajectory)
        {
            CurrentDialogViewModel = new NewTrajectoryViewModel(this, "WopCore#WP-CaptionRenameTrajectory", false, TrajectoryNameValidationContext.Local)
            {
                InitialName = trajectory.Name,
                Text = trajectory.Name,
                CloseAction = CloseDialogAction,
                ValidRenameAction = name => ChangeProduction(trajectory.ProductionOwner, "Rename Trajectory " + name, () => trajectory.Rename(name))
            };
        }

        public void RemoveTrajectory(IEnumerable<Trajectory> trajectories)
        {
            var list = trajectories.ToList();
            // The confirmation lists the names joined by ", ". The deletion runs in the first
            // trajectory's production.
            CurrentDialogViewModel = new YesNoViewModel(this, GetText("WP-CaptionDeleteTrajectory"), string.Join(", ", list.Select(t => t.Name)))
            {
                CloseAction = CloseDialogAction,
                ActionOk = () => ChangeProduction(list.First().ProductionOwner, "Delete Trajectories", () => list.ForEach(t => t.Delete()))
            };
        }

        public void DuplicateTrajectory(Trajectory trajectory)
        {
            // The proposed name adds "Copy", so "Weld" becomes "WeldCopy". The copy is imported
            // into the same production.
            CurrentDialogViewModel = new NewTrajectoryViewModel(this, "WopCore#WP-CaptionDuplicateTrajectory", false, TrajectoryNameValidationContext.Local)
            {
                Text = trajectory.Name + "Copy",
                CloseAction = CloseDialogAction,
                ValidRenameAction = name => ChangeProduction(trajectory.ProductionOwner, "Duplicate Trajectory " + name, () => trajectory.ProductionOwner.Import(trajectory, name))
            };
        }

        /// <summary>
        /// Copies local trajectories into another production chosen by the user.
        /// </summary>
        public void ExportTrajectory(IEnumerable<TrajectoryBase> trajectories)
        {
            var list = trajectories.ToList();
            // Each trajectory keeps its own name in the chosen production. ImportInto copies local
            // ones through Production.Import and global ones from their modules.
            CurrentDialogViewModel = new SelectProductionViewModel(this)
            {
                CloseAction = CloseDialogAction,
                ValidAction = prod => ChangeProduction(prod, "Export Trajectories to " + prod.Name, () => list.ForEach(t => ImportInto(prod, t, t.Name)))
            };
        }

        public void ImportTrajectory(Production targetProduction, IEnumerable<string> sourcesFilePath)
        {
            ChangeProduction(targetProduction, "Import Trajectories", () =>
            {
                foreach (var path in sourcesFilePath)
                {
                    // The path without its extension is the module's base. For example, "Weld.src"
                    // brings Weld.src and, if present, Weld.dat under the name "Weld".
                    CopyModule(Path.ChangeExtension(path, null), targetProduction, Path.GetFileNameWithoutExtension(path));
                }
            });
        }

        public void OpenEditTrajectory(TrajectoryBase trajectory)
        {
            // Opens the module's .src in the editor. Edits land in the controller's memory, and
            // OnConnected or the Reload command brings them back into the production.
            XEdit?.OpenBuffer(trajectory.KrcModulPath + ".src", EditModes.Change);
        }

        public void OpenSelectionTrajectory(TrajectoryBase trajectory)
        {
            // A program is selected only while the robot interpreter is reset; otherwise nothing
            // happens.
            if (LegacyKRCInterface.Robot.Interpreters[InterpreterTypes.Robot].ProgramState == ProStates.Reset)
                LegacyKRCInterface.Robot.Interpreters.Select(trajectory.KrcModulPath + ".src", "", true);
        }

        /// <summary>
        /// Moves a local trajectory of the current production into the global ones; the production's
        /// calls follow it.
        /// </summary>
        public void TransfertToGlobal(Trajectory trajectory)
        {
            CurrentDialogViewModel = new NewTrajectoryViewModel(this, "WopCore#WP-CaptionTransfertToGlobal", false, TrajectoryNameValidationContext.TransfertToGlobal)
            {
                Text = trajectory.Name,
                CloseAction = CloseDialogAction,
                ValidRenameAction = name => ChangeProduction(trajectory.ProductionOwner, "Transfert To Global " + name, () =>
                {
                    var production = trajectory.ProductionOwner;
                    // The global copy is made first and found again by its new name. The
                    // production's calls then point to it before the local trajectory is deleted
                    // and the production saved.
                    globalRepository.Import(trajectory, name);
                    var global = globalRepository.Trajectories.First(t => t.Name == name);
                    production.Calls.Where(call => call.Trajectory == trajectory).ToList().ForEach(call => call.Trajectory = global);
                    production.Delete(trajectory, false);
                    production.Save();
                })
            };
        }

        /// <summary>
        /// Moves a global trajectory into the current production; it stays global while another
        /// production calls it.
        /// </summary>
        public void TransfertToLocal(GlobalTrajectory trajectory)
        {
            // The production is captured when the dialog opens, so the callback targets that
            // production even if another one becomes current in the meantime.
            var production = CurrentProduction;
            CurrentDialogViewModel = new NewTrajectoryViewModel(this, "WopCore#WP-CaptionTransfertToLocal", false, TrajectoryNameValidationContext.Local)
            {
                InitialName = trajectory.Name,
                Text = trajectory.Name,
                CloseAction = CloseDialogAction,
                ValidRenameAction = name => ChangeProduction(production, "Transfert To Local " + name, () =>
                {
                    var local = ImportInto(production, trajectory, name);
                    production.Calls.Where(call => call.Trajectory == trajectory).ToList().ForEach(call => call.Trajectory = local);
                    production.Save();
                    // This runs after this production's calls were switched to the local copy. The
                    // global trajectory is deleted only when no production calls it any more.
                    if (!DataBase.ProductionRepository.Productions.Any(prod => prod.IsCalledTrajectory(trajectory)))
                        globalRepository.Delete(trajectory);
                })
            };
        }

        public void AddNewGlobalTrajectory()
        {
            CurrentDialogViewModel = new NewTrajectoryViewModel(this, "WopCore#WP-CaptionNewGlobalTrajectory", true, TrajectoryNameValidationContext.Global)
            {
                CloseAction = CloseDialogAction,
                ValidTemplateAction = (name, template) => ChangeGlobal("Add Global Trajectory " + name, () => globalRepository.Add(name, template)),
                ValidImportAction = (name, trajectory) => ChangeGlobal("Import Global Trajectory " + name, () =>
                {
                    // The source may be a global trajectory, which is duplicated, or a local one,
                    // which is imported.
                    if (trajectory is GlobalTrajectory)
                        globalRepository.Duplicate((GlobalTrajectory)trajectory, name);
                    else
                        globalRepository.Import((Trajectory)trajectory, name);
                })
            };
        }

        public void DuplicateGlobalTrajectory(TrajectoryBase trajectory)
        {
            // The duplicate keeps the source's relative folder among the global trajectories.
            CurrentDialogViewModel = new NewTrajectoryViewModel(this, "WopCore#WP-CaptionDuplicateTrajectory", false, TrajectoryNameValidationContext.Global)
            {
                Text = trajectory.Name + "Copy",
                CloseAction = CloseDialogAction,
                ValidRenameAction = name => ChangeGlobal("Duplicate Global Trajectory " + name, () => globalRepository.Duplicate((GlobalTrajectory)trajectory, name, trajectory.RelativeFolder))
            };
        }

        public void RenameGlobalTrajectory(GlobalTrajectory trajectory)
        {
            CurrentDialogViewModel = new NewTrajectoryViewModel(this, "WopCore#WP-CaptionRenameTrajectory", false, TrajectoryNameValidationContext.Global)
            {
                InitialName = trajectory.Name,
                Text = trajectory.Name,
                CloseAction = CloseDialogAction,
                ValidRenameAction = name => ChangeGlobal("Rename Global Trajectory " + name, () => globalRepository.Rename(trajectory, name))
            };
        }

        public void RemoveGlobalTrajectory(GlobalTrajectory trajectory)
        {
            CurrentDialogViewModel = new YesNoViewModel(this, GetText("WP-CaptionDeleteTrajectory"), trajectory.Name)
            {
                CloseAction = CloseDialogAction,
                ActionOk = () => ChangeGlobal("Delete Global Trajectory " + trajectory.Name, () => globalRepository.Delete(trajectory))
            };
        }

        #endregion

        #region Controller memory

        /// <summary>
        /// The folder of the trajectories in the controller's memory. It needs DataBase, so it is
        /// usable only after startup.
        /// </summary>
        private string RamTrajectoriesFolder => Path.Combine(DataBase.RamFolder, ProductionAccess.TrajectoriesKrcFolder);

        private void Busy(string action, Action work)
        {
            try
            {
                isBusy = true;
                trace.WriteLine(action);
                work();
            }
            catch (Exception ex)
            {
                // The exception is traced and swallowed, so callers and dialogs never see the
                // failure.
                trace.WriteException(ex, "[{0}]", action);
            }
            finally
            {
                isBusy = false;
                // Runs even after a failure, so the view lists are rebuilt from whatever state the
                // work left behind.
                FirePropertyChanged(nameof(Trajectories), nameof(GlobalTrajectories));
            }
        }

        /// <summary>
        /// Changes a production; for the current one the memory's trajectory edits are kept first and
        /// the memory is rewritten afterwards, with the submits stopped.
        /// </summary>
        private void ChangeProduction(Production production, string action, Action change)
        {
            Busy(action, () =>
            {
                // The memory's trajectory edits are saved before the change, so rewriting memory
                // afterwards does not lose them. For productions that are not current, BackupRam
                // does nothing.
                BackupRam(production);
                change();
                if (production == CurrentProduction)
                    WithSubmitsStopped(() => WriteProductionToRam(production));
            });
        }

        /// <summary>
        /// The global trajectories lie in the controller's memory; the current production's calls may
        /// name them.
        /// </summary>
        private void ChangeGlobal(string action, Action change)
        {
            Busy(action, () =>
            {
                change();
                // Only the current production's modules are recopied here; other productions are
                // written when they are loaded.
                if (CurrentProduction != null)
                    WithSubmitsStopped(() => CopyModulesToRam(CurrentProduction));
            });
        }

        private void WithSubmitsStopped(Action action)
        {
            // The action and the restart run whatever StopSubmits returns; the restart is in
            // finally, so it also follows a failing action.
            submitsHandler.StopSubmits();
            try
            {
                action();
            }
            finally
            {
                submitsHandler.RestartSubmits();
            }
        }

        private void BackupRam(Production production)
        {
            // Only the current production's trajectories are in memory. Copying overwrites
            // same-named source files but keeps source files that memory does not have.
            if (production == CurrentProduction && Directory.Exists(RamTrajectoriesFolder))
                CopyFolder(RamTrajectoriesFolder, production.SourceTrajectoriesFolder);
        }

        private void WriteProductionToRam(Production production)
        {
            // The folder is deleted first, so no trajectory of the previous production remains.
            // Then the modules and the id that DetermineCurrentProductionInRam reads are written.
            if (Directory.Exists(RamTrajectoriesFolder))
                Directory.Delete(RamTrajectoriesFolder, true);
            CopyFolder(production.SourceTrajectoriesFolder, RamTrajectoriesFolder);
            CopyModulesToRam(production);
            KrlHelpers.SaveProductId(production, DataBase.RamFolder);
        }

        private static void CopyModulesToRam(Production production)
        {
            // Creates the production's folder in memory, then overwrites each module there; a
            // module missing from the source folder makes File.Copy throw.
            Directory.CreateDirectory(production.KrcFolder);
            foreach (var module in ProductionModules)
            {
                File.Copy(Path.Combine(production.SourceFolder, module), Path.Combine(production.KrcFolder, module), true);
            }
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // The relative path is what follows the source folder and its separator. For
                // example, source "C:\a" and file "C:\a\b\T.src" give target\b\T.src.
                string targetFile = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                File.Copy(file, targetFile, true);
            }
        }

        /// <summary>
        /// Copies a module (path without extension, .src and .dat when they exist) into a production's
        /// trajectories under the given name, and adds it.
        /// </summary>
        private static Trajectory CopyModule(string source, Production production, string name)
        {
            string target = Path.Combine(production.SourceTrajectoriesFolder, name);
            Directory.CreateDirectory(production.SourceTrajectoriesFolder);
            // The module name inside each file is changed to the new name; a missing .src or .dat
            // is skipped.
            if (File.Exists(source + ".src"))
                File.WriteAllText(target + ".src", KrlHelpers.RenameModuleSrc(File.ReadAllText(source + ".src"), name));
            if (File.Exists(source + ".dat"))
                File.WriteAllText(target + ".dat", KrlHelpers.RenameModuleDat(File.ReadAllText(source + ".dat"), name));
            // Loaded from the new .src and added to the production.
            var trajectory = Trajectory.LoadExistingTrajectory(target + ".src", production);
            production.Add(trajectory);
            return trajectory;
        }

        /// <summary>
        /// Copies a local or global trajectory into a production under a new name.
        /// </summary>
        private Trajectory ImportInto(Production production, TrajectoryBase trajectory, string name)
        {
            // A local trajectory goes through Production.Import. Any other trajectory is copied
            // from its module in memory (KrcModulPath) by CopyModule.
            return trajectory is Trajectory ? production.Import((Trajectory)trajectory, name) : CopyModule(trajectory.KrcModulPath, production, name);
        }

        #endregion
    }
}
