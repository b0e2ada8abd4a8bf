/*
 * Backs a service screen that lists the robot's service trajectories (.src programs below the
 * Service Paths folder) and the service calls that start them. On connect it reads the stored
 * configuration and builds the trajectory list. It adds one system service for each configured
 * service entry, plus five numbered user slots parsed from WopUserSps.sub and WopUserSrc.src, then
 * polls each call's expression every 200 ms. User edits are written back to those two files, as
 * X_UserService_Request lines and as a regenerated WopUserServicePath switch. Editing is gated by
 * operating mode, user level, program state and editor state, tracked both as AllowToEdit and as
 * composed lock conditions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Threading;
using Ade.Components;
using BelneVel.KrcFileLib;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.PlugIn.XEditor;
using BelneVel.Atoms.Atoms;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.ViewManager;
using BelneVel.Common.ComponentModel.Interfaces;
using BelneVel.Common.LockHandling;
using BelneVel.Common.Tracing;
using BelneVel.Common.ViewModel;
using BelneVel.Contracts.Spoc;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.SmartHMI.LegacySupport.Internal;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.Common.Production.Contracts;
using BelneVel.WopCore.SmartHmi.Services;
using BelneVel.WopCore.SmartHmi.UserService.Dialogs;
using BelneVel.WopCore.SmartHmi.WopProduction;
using Interpreter = BelneVel.KRCModel.Robot.Interpreter;
using KrcEditModes = BelneVel.KrcFileLib.EditModes;
using XEditModes = BelneVel.PlugIn.XEditor.EditModes;

namespace BelneVel.WopCore.SmartHmi.UserService
{
  public class UserServiceViewModel : ViewModelBase
  {
    /// <summary>
    /// Created in ComponentFramework_StartupCompleted, started in OnConnected and stopped in
    /// OnDisconnecting; OnConnected relies on it already existing.
    /// </summary>
    private DispatcherTimer refreshTimer;
    internal readonly PrettyTraceSource trace;
    internal Dispatcher Dispatcher;
    private ILegacyKRCInterface legacykrcinterface;
    private IAuthorizationService authorizationService;
    private IDialogService dialogService;
    private IViewManager viewManager;
    private ILegacyPlugInManager legacyPlugInManager;
    private IXEditor xEdit;
    private IProductionManagment productionManagment;
    private WopCoreService wopCoreService;
    private ISpocManager spocManager;
    /// <summary>
    /// Expressions whose evaluation threw, which RefreshState then skips. It is set to null on
    /// disconnect and recreated empty by the next tick, so a new connection evaluates them again.
    /// </summary>
    private List<string> disabledExpressions;
    /// <summary>
    /// Snapshot taken by WoV_BeginSession, mapping each file path in the folder to its last write
    /// time in UTC; WoV_EndSession compares against it and then clears it.
    /// </summary>
    private Dictionary<string, DateTime> WoV_TagSession;
    private Action closeCurrentPopupAction;
    private BaseDialogViewModel currentDialogViewModel;
    private bool allowtoedit = false;
    private ObservableCollection<Trajectory> trajectories;
    private ObservableCollection<TrajectoryServiceItem> services;
    private TrajectoryServiceItem selectedCall;
    /// <summary>
    /// The five user slots built by GetUserService. Unlike Services it also holds disabled slots,
    /// so AddNewCall and the write methods see every slot.
    /// </summary>
    private IEnumerable<UserServiceItemModel> UserServicesAvailable;
    /// <summary>
    /// Pairs WoV_BeginSession with WoV_EndSession so repeated state events start or end a session
    /// only once.
    /// </summary>
    private bool WovStarted = false;
    private RelayCommand commandNewCall;
    private RelayCommand commandDeleteCall;
    private RelayCommand commandAddTrajectory;
    private RelayCommand commandDuplicateTrajectory;
    private RelayCommand commandRenameTrajectory;
    private RelayCommand commandDeleteTrajectory;
    private RelayCommand commandOpenTrajectory;
    private RelayCommand commandSelectionTrajectory;
    private RelayCommand commandEditEquation;
    private RelayCommand commandTouchUpLoopPos;
    private RelayCommand commandGoToLoopPos;
    private RelayCommand commandTouchUpParking;
    private RelayCommand commandGoToParking;

    public UserServiceViewModel() : base("WopCore")
    {
      this.trace = TraceSourceFactory.GetSource("Wop.UserService");
    }

    /// <summary>
    /// Only hooks framework events; the timer and the data are set up later, in StartupCompleted
    /// and OnConnected.
    /// </summary>
    public override void Initialize()
    {
      base.Initialize();
      this.ComponentFramework.Terminating += new CancelEventHandler(this.ComponentFramework_Terminating);
      this.ComponentFramework.StartupCompleted += new EventHandler(this.ComponentFramework_StartupCompleted);
    }

    private void ComponentFramework_StartupCompleted(object sender, EventArgs e)
    {
      // The timer is only built here; OnConnected starts it.
      this.refreshTimer = new DispatcherTimer();
      this.refreshTimer.Interval = TimeSpan.FromMilliseconds(200.0);
      this.refreshTimer.Tick += new EventHandler(this.RefreshTimer_Tick);
    }

    protected override void OnConnected()
    {
      // Captured first so WoV_EndSession can post its work back to this thread.
      this.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
      // Lock conditions and their event hooks are set up before the first UpdateState computes
      // AllowToEdit.
      this.RegisteredSystemEventForView();
      this.UpdateState();
      base.OnConnected();
      // The writable collections stay private and views bind to read-only wrappers; both must
      // exist before UpdateGeneral fills them.
      this.trajectories = new ObservableCollection<Trajectory>();
      this.Trajectories = new ReadOnlyObservableCollection<Trajectory>(this.trajectories);
      this.services = new ObservableCollection<TrajectoryServiceItem>();
      this.Services = new ReadOnlyObservableCollection<TrajectoryServiceItem>(this.services);
      // Configurations are read before UpdateGeneral because it matches trajectories against them
      // by name.
      this.ReadConfigurations();
      this.UpdateGeneral();
      // Needs refreshTimer from ComponentFramework_StartupCompleted; the first tick then creates
      // disabledExpressions.
      this.refreshTimer.Start();
    }

    protected override void OnDisconnecting()
    {
      this.UnregisteredSystemEventForView();
      this.refreshTimer.Stop();
      // Cleared so the next connection retries expressions that failed before.
      this.disabledExpressions = (List<string>) null;
      try
      {
        // Asks the controller to run the RefreshDisplay procedure; an exception from it does not
        // keep base.OnDisconnecting from running.
        this.LegacyKRCInterface.KRCModel.Commands.Invoke((CommandIdentifyer) new ModulProcIdentifyer("FILEHANDLER", (short) 81, "RefreshDisplay"));
      }
      catch (Exception ex)
      {
      }
      base.OnDisconnecting();
    }

    private void ComponentFramework_Terminating(object sender, CancelEventArgs e)
    {
    }

    public ILegacyKRCInterface LegacyKRCInterface
    {
      get
      {
        // Resolved once through GetService and cached. When the service is missing the field stays
        // null and the lookup runs again on the next access; the other service properties below
        // follow the same pattern.
        if (this.legacykrcinterface == null)
          this.legacykrcinterface = this.GetService(typeof (ILegacyKRCInterface)) as ILegacyKRCInterface;
        return this.legacykrcinterface;
      }
    }

    private IAuthorizationService AuthorizationService
    {
      get
      {
        if (this.authorizationService == null)
          this.authorizationService = this.GetService(typeof (IAuthorizationService)) as IAuthorizationService;
        return this.authorizationService;
      }
    }

    private IDialogService DialogService
    {
      get
      {
        if (this.dialogService == null)
          this.dialogService = this.GetService(typeof (IDialogService)) as IDialogService;
        return this.dialogService;
      }
    }

    private IViewManager ViewManager
    {
      get
      {
        if (this.viewManager == null)
          this.viewManager = this.GetService(typeof (IViewManager)) as IViewManager;
        return this.viewManager;
      }
    }

    private ILegacyPlugInManager LegacyPlugInManager
    {
      get
      {
        if (this.legacyPlugInManager == null)
          this.legacyPlugInManager = this.GetService(typeof (ILegacyPlugInManager)) as ILegacyPlugInManager;
        return this.legacyPlugInManager;
      }
    }

    public IXEditor XEdit
    {
      get
      {
        if (this.xEdit == null)
        {
          // The editor comes from the plug-in registered for the XEdit role. Without one the
          // property returns null and caches nothing, so later accesses look again.
          LegacyPlugIn plugInForRole = this.LegacyPlugInManager.GetPlugInForRole(LegacyPlugInRole.XEdit);
          if (plugInForRole == null)
            return (IXEditor) null;
          this.xEdit = plugInForRole.PlugIn as IXEditor;
        }
        return this.xEdit;
      }
    }

    /// <summary>
    /// Looked up by the type WopProductionViewModel and cast to IProductionManagment; the result is
    /// null if that object does not implement it.
    /// </summary>
    internal IProductionManagment ProductionManagment => this.productionManagment ?? (productionManagment = this.GetService(typeof (WopProductionViewModel)) as IProductionManagment);
    internal WopCoreService WopCoreService => this.wopCoreService ?? (wopCoreService = this.GetService(typeof (WopCoreService)) as WopCoreService);

    public ISpocManager SpocManager
    {
      get
      {
        if (this.spocManager == null)
          this.spocManager = this.GetService(typeof (ISpocManager)) as ISpocManager;
        return this.spocManager;
      }
    }

    /// <summary>
    /// True only when UpdateState finds user mode at least 20, mode T1, interpreter 1 in Reset and
    /// the editor free. The change notification fires only when the value really changes.
    /// </summary>
    public bool AllowToEdit
    {
      get
      {
        return this.allowtoedit;
      }
      private set
      {
        if (this.allowtoedit == value)
          return;
        this.allowtoedit = value;
        this.FirePropertyChanged("AllowToEdit");
      }
    }

    /// <summary>
    /// True when there is no editor plug-in or the editor's mode is Free; used by UpdateState, the
    /// lock conditions and the open commands.
    /// </summary>
    public bool XEditFree => XEdit == null || XEdit.EditMode == XEditModes.Free;

    private void RefreshTimer_Tick(object sender, EventArgs e)
    {
      // Stopping first keeps a slow RefreshState from overlapping the next tick; the 200 ms
      // interval then counts from the restart.
      this.refreshTimer.Stop();
      if (this.disabledExpressions == null)
        this.disabledExpressions = new List<string>();
      this.RefreshState();
      // After a disconnect the timer is not restarted, so the polling loop ends on its own.
      if (base.IsConnected)
        this.refreshTimer.Start();
    }

    private void RefreshState()
    {
      // Each item refreshes itself, then its call expression is evaluated on the controller unless
      // it is empty or has failed before.
      foreach (TrajectoryServiceItem services in this.Services)
      {
        services.Refresh();
        string callExpression = services.CallExpression;
        if (!string.IsNullOrEmpty(callExpression) && !this.disabledExpressions.Contains(callExpression))
          services.StatusEquation = this.GetExpressionState(callExpression, this.LegacyKRCInterface.Robot.KRLVariables);
      }
    }

    /// <summary>
    /// Maps the controller's evaluation of an expression to a state, lowering the expression first.
    /// A result of "TRUE" gives True. The literal "false" or "(false)" gives False whatever the
    /// result. Any other expression whose result is "FALSE" gives Unknown, and everything else
    /// gives Error. For example "B_Ready" evaluating to "FALSE" yields Unknown, while an expression
    /// typed as "FALSE" yields False.
    /// </summary>
    private ExpressionState GetExpressionState(
      string expression,
      IKRLVariables KrlVariables)
    {
      try
      {
        string lower = expression.ToLower();
        string result = KrlVariables.ShowExpression(lower);
        if (result == "TRUE")
          return ExpressionState.True;
        if (lower == "false" || lower == "(false)")
          return ExpressionState.False;
        if (result == "FALSE")
          return ExpressionState.Unknown;
      }
      catch
      {
        // A throwing expression is traced and added to disabledExpressions, so RefreshState stops
        // asking for it until the next connection; the method then returns Error.
        this.trace.WriteLine(TraceEventType.Warning, "[CallExpression] Expression of Call Sate Error: '" + expression + "'");
        this.disabledExpressions.Add(expression);
      }
      return ExpressionState.Error;
    }

    private void RegisteredSystemEventForView()
    {
      if (this.XEdit != null)
        ;
      // The lock conditions attach their own requery handlers to the controller, editor and rights
      // events.
      this.RegisteredConditions();
      if (this.SpocManager == null)
        return;
      // Session tracking follows the spoc manager's state events only when that service is
      // present.
      this.SpocManager.SpocStateChanged += new EventHandler<SpocStateEventArgs>(this.SpocManager_SpocStateChanged);
    }

    private void UnregisteredSystemEventForView()
    {
      this.LegacyKRCInterface.Robot.ModeOperationChanged -= new ModeOperationChangedEventHandler(this.OnModeOperationChanged);
      this.LegacyKRCInterface.KRCModel.UserModeChanged -= new EventHandler(this.OnUserModeChanged);
      this.LegacyKRCInterface.Robot.Interpreters[Interpreter.InterpreterTypes.Interpreter1].ProgramStateChanged -= new ProgramStateChangedEventHandler(this.OnProgramStateChanged);
      if (this.XEdit != null)
        this.XEdit.EditModeChanged -= new EditModeChangedEventHandler(this.XEdit_EditModeChanged);
      // Disposes the lock conditions built by RegisteredConditions.
      this.UnregisteredConditions();
      if (this.SpocManager == null)
        return;
      this.SpocManager.SpocStateChanged -= new EventHandler<SpocStateEventArgs>(this.SpocManager_SpocStateChanged);
    }

    private void OnModeOperationChanged(object sender, ModeOperationChangedEventArgs e)
    {
      this.UpdateState();
    }

    private void OnUserModeChanged(object sender, EventArgs e)
    {
      this.UpdateState();
    }

    private void XEdit_EditModeChanged(object sender, EditModeChangedEventArgs ea)
    {
      this.UpdateState();
    }

    private void OnProgramStateChanged(object sender, ProgramStateChangedEventArgs e)
    {
      this.UpdateState();
    }

    private void UpdateState()
    {
      // Combines four live checks into one cached flag that the command CanExecute tests read. It
      // is recomputed whenever one of the watched events reaches UpdateState.
      this.AllowToEdit = this.LegacyKRCInterface.KRCModel.UserMode >= 20 && this.LegacyKRCInterface.Robot.ModeOperation == OperationModes.T1 && this.LegacyKRCInterface.Robot.Interpreters[Interpreter.InterpreterTypes.Interpreter1].ProgramState == ProStates.Reset && this.XEditFree;
      // Makes WPF query CanExecute again, since several commands depend on mode, rights and editor
      // state that change outside the UI.
      CommandManager.InvalidateRequerySuggested();
    }

    private void SpocManager_SpocStateChanged(object sender, SpocStateEventArgs e)
    {
      this.trace.WriteLine(string.Format("Wov SpocManager State='{0}'  Machine:'{1}'  User:'{2}'", (object) e.State, (object) e.Machine, (object) e.User));
      // MachineAtWork and UserAtWork both start a session, and switching between them keeps the
      // running one; only Nothing ends it. The sequence MachineAtWork, UserAtWork, Nothing begins
      // once and ends once.
      switch (e.State)
      {
        case SpocState.Nothing:
          if (this.WovStarted)
          {
            this.WoV_EndSession();
            this.WovStarted = false;
            break;
          }
          break;
        case SpocState.MachineAtWork:
          if (!this.WovStarted)
          {
            this.WoV_BeginSession();
            this.WovStarted = true;
            break;
          }
          break;
        case SpocState.UserAtWork:
          if (!this.WovStarted)
          {
            this.WoV_BeginSession();
            this.WovStarted = true;
            break;
          }
          break;
      }
    }

    private void WoV_BeginSession()
    {
      try
      {
        this.trace.WriteLine("WoV Begin Session");
        // Snapshot of every file directly in the folder, with no subfolders, keyed by full path
        // and holding the UTC last write time. On failure the exception is traced and the field
        // keeps whatever it held before.
        this.WoV_TagSession = ((IEnumerable<string>) Directory.GetFiles("c:\\KRC\\ROBOTER\\KRC\\R1\\Program\\Service Paths", "*.*", SearchOption.TopDirectoryOnly)).ToDictionary<string, string, DateTime>((Func<string, string>) (f => f), (Func<string, DateTime>) (f => File.GetLastWriteTimeUtc(f)));
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[WoV_BeginSession]");
      }
    }

    private void WoV_EndSession()
    {
      // The comparison and any rebuild run later on the dispatcher captured in OnConnected, so the
      // observable collections change on that thread.
      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate) new Action(() =>
      {
        try
        {
          Dictionary<string, DateTime> currentFiles = ((IEnumerable<string>) Directory.GetFiles("c:\\KRC\\ROBOTER\\KRC\\R1\\Program\\Service Paths", "*.*", SearchOption.TopDirectoryOnly)).ToDictionary<string, string, DateTime>((Func<string, string>) (f => f), (Func<string, DateTime>) (f => File.GetLastWriteTimeUtc(f)));
          List<string> changedFiles = new List<string>();
          // A file counts as changed if it disappeared or its time differs. The second loop adds
          // new files and, a second time, changed ones. For example, {A:10:00} against
          // {A:10:05, B:10:07} lists A, A and B. Only whether the list is empty is used.
          foreach (KeyValuePair<string, DateTime> keyValuePair in this.WoV_TagSession)
          {
            if (!currentFiles.ContainsKey(keyValuePair.Key) || currentFiles[keyValuePair.Key] != keyValuePair.Value)
              changedFiles.Add(keyValuePair.Key);
          }
          foreach (KeyValuePair<string, DateTime> keyValuePair in currentFiles)
          {
            if (!this.WoV_TagSession.ContainsKey(keyValuePair.Key) || this.WoV_TagSession[keyValuePair.Key] != keyValuePair.Value)
              changedFiles.Add(keyValuePair.Key);
          }
          // The snapshot is dropped before the check, so each begin pairs with at most one
          // comparison.
          this.WoV_TagSession = (Dictionary<string, DateTime>) null;
          // The lists are rebuilt only when something changed and the view is still connected.
          if (!changedFiles.Any<string>() || !this.IsConnected)
            return;
          this.UpdateGeneral();
        }
        catch (Exception ex)
        {
          this.trace.WriteException(ex, true, "[WoV_EndSession]");
        }
      }));
    }

    /// <summary>
    /// Builds four single checks and combines them into three AND conditions. AllowEditCondition
    /// uses all four, AllowJogTouchUpCondition leaves out the editor check and
    /// AllowJogGotoCondition leaves out the rights check.
    /// </summary>
    private void RegisteredConditions()
    {
      // Interpreter 1 must be in Reset, and its ProgramStateChanged event triggers a requery. The
      // adapter wraps the typed handler so the condition can attach a plain
      // EventHandler<EventArgs>.
      SimpleLockCondition condition1 = new SimpleLockCondition((Predicate<object>) (lc => this.LegacyKRCInterface.Robot.Interpreters[Interpreter.InterpreterTypes.Interpreter1].ProgramState == ProStates.Reset), this.Resources, "WopCore#WP-ProdEditProState1Authorization");
      ((LockCondition) condition1).RegisterRequeryEvent<ProgramStateChangedEventHandler, EventArgs>("ProState1ChangedEvent", (Func<EventHandler<EventArgs>, ProgramStateChangedEventHandler>) (eventHandler => (ProgramStateChangedEventHandler) ((evtSender, args) => eventHandler(evtSender, (EventArgs) args))), (Action<ProgramStateChangedEventHandler>) (eventHandler => this.LegacyKRCInterface.Robot.Interpreters[Interpreter.InterpreterTypes.Interpreter1].ProgramStateChanged += eventHandler), (Action<ProgramStateChangedEventHandler>) (eventHandler => this.LegacyKRCInterface.Robot.Interpreters[Interpreter.InterpreterTypes.Interpreter1].ProgramStateChanged -= eventHandler));
      // The editor must be free; the condition is requeried on the editor's EditModeChanged.
      SimpleLockCondition condition2 = new SimpleLockCondition((Predicate<object>) (lc => this.XEditFree), this.Resources, "WopCore#WP-XEditBusy");
      ((LockCondition) condition2).RegisterRequeryEvent<EditModeChangedEventHandler, EditModeChangedEventArgs>("XeditEditModeChangedEvent", (Func<EventHandler<EditModeChangedEventArgs>, EditModeChangedEventHandler>) (eventHandler => (EditModeChangedEventHandler) ((evtSender, args) => eventHandler(evtSender, args))), (Action<EditModeChangedEventHandler>) (eventHandler => this.XEdit.EditModeChanged += eventHandler), (Action<EditModeChangedEventHandler>) (eventHandler => this.XEdit.EditModeChanged -= eventHandler));
      // The operating mode must be T1; the condition is requeried on ModeOperationChanged.
      SimpleLockCondition condition3 = new SimpleLockCondition((Predicate<object>) (lc => this.LegacyKRCInterface.Robot.ModeOperation == OperationModes.T1), this.Resources, "WopCore#WP-ProdEditModeOpAuthorization");
      ((LockCondition) condition3).RegisterRequeryEvent<ModeOperationChangedEventHandler, EventArgs>("OPModeChangedEvent", (Func<EventHandler<EventArgs>, ModeOperationChangedEventHandler>) (eventHandler => (ModeOperationChangedEventHandler) ((evtSender, args) => eventHandler(evtSender, (EventArgs) args))), (Action<ModeOperationChangedEventHandler>) (eventHandler => this.LegacyKRCInterface.Robot.ModeOperationChanged += eventHandler), (Action<ModeOperationChangedEventHandler>) (eventHandler => this.LegacyKRCInterface.Robot.ModeOperationChanged -= eventHandler));
      // The user must hold the right UM20 from the authorization service; the condition is
      // requeried on RightsChanged.
      SimpleLockCondition condition4 = new SimpleLockCondition((Predicate<object>) (lc => this.AuthorizationService.HasRight("UM20")), this.Resources, "WopCore#WP-ProdEditUserModeAuthorization");
      ((LockCondition) condition4).RegisterRequeryEvent<EventArgs>("UserModeChangedEvent", (Action<EventHandler<EventArgs>>) (eventHandler => this.AuthorizationService.RightsChanged += eventHandler), (Action<EventHandler<EventArgs>>) (eventHandler => this.AuthorizationService.RightsChanged -= eventHandler));
      this.AllowEditCondition = (ILockCondition) new AndComposedLockCondition((IList<LockCondition>) new List<LockCondition>()
      {
        (LockCondition) condition3,
        (LockCondition) condition4,
        (LockCondition) condition1,
        (LockCondition) condition2
      });
      // Any requery of the full condition recomputes AllowToEdit, which tests UserMode >= 20 from
      // the KRC model rather than the UM20 right.
      this.AllowEditCondition.RequerySuggested += new EventHandler(this.AllowEditCondition_RequerySuggested);
      this.AllowJogTouchUpCondition = (ILockCondition) new AndComposedLockCondition((IList<LockCondition>) new List<LockCondition>()
      {
        (LockCondition) condition3,
        (LockCondition) condition4,
        (LockCondition) condition1
      });
      this.AllowJogGotoCondition = (ILockCondition) new AndComposedLockCondition((IList<LockCondition>) new List<LockCondition>()
      {
        (LockCondition) condition3,
        (LockCondition) condition1,
        (LockCondition) condition2
      });
      // Tells bindings that all three condition objects were replaced.
      this.FirePropertyChanged("AllowEditCondition", "AllowJogTouchUpCondition", "AllowJogGotoCondition");
    }

    private void AllowEditCondition_RequerySuggested(object sender, EventArgs e)
    {
      this.UpdateState();
    }

    /// <summary>
    /// Each composed condition is disposed through IDisposable and its property cleared, so a later
    /// RegisteredConditions starts from nothing.
    /// </summary>
    private void UnregisteredConditions()
    {
      if (this.AllowEditCondition != null)
      {
        (this.AllowEditCondition as IDisposable).Dispose();
        this.AllowEditCondition = (ILockCondition) null;
      }
      if (this.AllowJogTouchUpCondition != null)
      {
        (this.AllowJogTouchUpCondition as IDisposable).Dispose();
        this.AllowJogTouchUpCondition = (ILockCondition) null;
      }
      if (this.AllowJogGotoCondition == null)
        return;
      (this.AllowJogGotoCondition as IDisposable).Dispose();
      this.AllowJogGotoCondition = (ILockCondition) null;
    }

    public ILockCondition AllowEditCondition { get; private set; }

    public ILockCondition AllowJogTouchUpCondition { get; private set; }

    public ILockCondition AllowJogGotoCondition { get; private set; }

    public Action CloseCurrentPopupAction
    {
      get
      {
        // Created once and reused. Calling it clears CurrentDialogViewModel, which is how every
        // dialog built in this class is closed.
        if (this.closeCurrentPopupAction == null)
          this.closeCurrentPopupAction = (Action) (() => this.CurrentDialogViewModel = (BaseDialogViewModel) null);
        return this.closeCurrentPopupAction;
      }
    }

    public BaseDialogViewModel CurrentDialogViewModel
    {
      get
      {
        return this.currentDialogViewModel;
      }
      private set
      {
        // A change is raised only when a different dialog model is set.
        if (this.currentDialogViewModel == value)
          return;
        this.currentDialogViewModel = value;
        this.FirePropertyChanged(nameof (CurrentDialogViewModel));
      }
    }

    /// <summary>
    /// Filled by ReadConfigurations and never null after it; it is an empty array when no
    /// configuration is stored.
    /// </summary>
    private IEnumerable<TrajectoryServiceConfiguration> Configurations { get; set; }

    /// <summary>
    /// Read-only views over the private collections, created anew on each OnConnected.
    /// </summary>
    public ReadOnlyObservableCollection<Trajectory> Trajectories { get; private set; }

    public ReadOnlyObservableCollection<TrajectoryServiceItem> Services { get; private set; }

    /// <summary>
    /// Set by the view; CommandDeleteCall acts on it only when it is a user slot.
    /// </summary>
    public TrajectoryServiceItem SelectedCall
    {
      get
      {
        return this.selectedCall;
      }
      set
      {
        if (this.selectedCall == value)
          return;
        this.selectedCall = value;
        this.FirePropertyChanged("SelectedCall");
      }
    }

    private void ReadConfigurations()
    {
      // The stored value is used only if it is an array of TrajectoryServiceConfiguration;
      // anything else, including no value, gives an empty set.
      TrajectoryServiceConfiguration[] configuration = this.ConfigurationService.ReadConfiguration("BelneVel.WopCore.SmartHmi.UserServices") as TrajectoryServiceConfiguration[];
      if (configuration != null)
        this.Configurations = ((IEnumerable<TrajectoryServiceConfiguration>) configuration).ToArray<TrajectoryServiceConfiguration>();
      else
        this.Configurations = (IEnumerable<TrajectoryServiceConfiguration>) new TrajectoryServiceConfiguration[0];
    }

    /// <summary>
    /// Rebuilds everything from the controller files. Both collections are cleared first so a
    /// rebuild leaves no duplicates, and trajectories are listed before system and user services
    /// look them up by name.
    /// </summary>
    private void UpdateGeneral()
    {
      this.trace.WriteLine("UpdateGeneral");
      this.trajectories.Clear();
      this.services.Clear();
      this.ReadTrajectoryServicesAvailable();
      this.BuildSystemServices();
      this.BuildUserServices();
    }

    private void ReadTrajectoryServicesAvailable()
    {
      // Takes every .src file below the folder, subfolders included.
      foreach (string file in KRCDirectory.GetFiles("KRC:\\R1\\Program\\Service Paths", "*.src", SearchOption.AllDirectories, PathMode.AbsolutePath, true))
      {
        Trajectory trajectory = new Trajectory(file, this.Resources);
        // Name matching ignores case; two configuration entries for the same name make
        // SingleOrDefault throw.
        TrajectoryServiceConfiguration config = this.Configurations.SingleOrDefault<TrajectoryServiceConfiguration>((Func<TrajectoryServiceConfiguration, bool>) (configItem => trajectory.Name.Equals(configItem.Trajectory, StringComparison.InvariantCultureIgnoreCase)));
        // Masked configured trajectories are hidden. An unconfigured one gets IsSystem false,
        // which alone lets GetUserService assign it to a user slot. A configured one is system and
        // can be assigned only when its configuration sets CanBeAffectByUser.
        if (config == null || !config.Masked)
        {
          trajectory.IsSystem = config != null;
          trajectory.CanBeAffectByUser = config != null && config.CanBeAffectByUser;
          trajectory.CommentKey = config != null && !string.IsNullOrEmpty(config.DisplayComment) ? config.DisplayComment : string.Empty;
          this.trajectories.Add(trajectory);
          trajectory.Refresh();
        }
      }
    }

    private void BuildSystemServices()
    {
      foreach (TrajectoryServiceConfiguration configItem in this.Configurations)
      {
        // Only unmasked entries flagged as services, whose trajectory file was found, become
        // system services; each reads its expression from the location named in
        // UserPathExpression.
        if (!configItem.Masked && configItem.IsService)
        {
          Trajectory trajectory = this.Trajectories.SingleOrDefault<Trajectory>((Func<Trajectory, bool>) (t => t.Name.Equals(configItem.Trajectory, StringComparison.InvariantCultureIgnoreCase)));
          if (trajectory != null)
          {
            this.services.Add((TrajectoryServiceItem) new SystemServiceItemModel(this)
            {
              Configurations = configItem,
              Trajectory = trajectory,
              Expression = this.GetUserExpression(configItem.UserPathExpression)
            });
          }
        }
      }
    }

    private void BuildUserServices()
    {
      // All five slots are kept in UserServicesAvailable, but only enabled ones are listed in
      // Services.
      this.UserServicesAvailable = this.GetUserService();
      foreach (UserServiceItemModel serviceItemModel in this.UserServicesAvailable)
      {
        if (serviceItemModel.IsEnabled)
          this.services.Add((TrajectoryServiceItem) serviceItemModel);
      }
    }

    /// <summary>
    /// Builds slots 1 to 5 and fills them from two controller files: each slot's request expression
    /// comes from WopUserSps.sub and its trajectory from the WopUserServicePath switch in
    /// WopUserSrc.src. Both files are read and closed before parsing.
    /// </summary>
    private IEnumerable<UserServiceItemModel> GetUserService()
    {
      List<UserServiceItemModel> userServiceItemModelList = new List<UserServiceItemModel>();
      userServiceItemModelList.Add(new UserServiceItemModel(this, 1));
      userServiceItemModelList.Add(new UserServiceItemModel(this, 2));
      userServiceItemModelList.Add(new UserServiceItemModel(this, 3));
      userServiceItemModelList.Add(new UserServiceItemModel(this, 4));
      userServiceItemModelList.Add(new UserServiceItemModel(this, 5));

      KRCFileContent krcFileContent1 = KRCFile.OpenContent("KRC:\\R1\\TP\\WOPCore\\User\\WopUserSps.sub", OpenModes.ReadWrite, KrcEditModes.Deactivated);
      string[] lines1 = krcFileContent1.GetLines();
      krcFileContent1.Close(false);
      // Each line is cut at the first ';' and trimmed, which drops a trailing comment. Only lines
      // starting with X_UserService_Request are kept, together with their line index.
      IEnumerable<Tuple<string, int>> source1 = ((IEnumerable<string>) lines1).Select<string, Tuple<string, int>>((Func<string, int, Tuple<string, int>>) ((line, index) => new Tuple<string, int>(line.Split(new char[1]
      {
        ';'
      })[0].Trim(), index))).Where<Tuple<string, int>>((Func<Tuple<string, int>, bool>) (e => e.Item1.StartsWith("X_UserService_Request", StringComparison.InvariantCultureIgnoreCase)));
      // The index is a single digit, so [1] to [9] match but only 1 to 5 find a slot. For
      // "X_UserService_Request[3] = B_Ready", the text after the first '=' gives slot 3 the
      // expression "B_Ready".
      Regex regex = new Regex("X_UserService_Request\\[(?<num>[\\d])\\]", RegexOptions.IgnoreCase);
      foreach (Tuple<string, int> tuple in source1)
      {
        Match match = regex.Match(tuple.Item1);
        if (match.Success)
        {
          int num = int.Parse(match.Groups["num"].Value);
          UserServiceItemModel serviceItemModel = userServiceItemModelList.SingleOrDefault<UserServiceItemModel>((Func<UserServiceItemModel, bool>) (us => us.NumService == num));
          if (serviceItemModel != null)
          {
            string str = tuple.Item1.Split(new char[1]
            {
              '='
            }, 2)[1].Trim();
            serviceItemModel.Expression = str;
          }
        }
      }
      KRCFileContent krcFileContent2 = KRCFile.OpenContent("KRC:\\R1\\TP\\WOPCore\\User\\WopUserSrc.src", OpenModes.ReadWrite, KrcEditModes.Deactivated);
      string[] lines2 = krcFileContent2.GetLines();
      krcFileContent2.Close(false);
      // Lines are only trimmed here; comments are cut later, inside the procedure range.
      List<Tuple<string, int>> source2 = ((IEnumerable<string>) lines2).Select<string, Tuple<string, int>>((Func<string, int, Tuple<string, int>>) ((line, index) => new Tuple<string, int>(line.Trim(), index))).ToList<Tuple<string, int>>();
      // The pattern is not anchored, so it also matches "GLOBAL DEF WopUserServicePath ( )" as
      // written by GenerateUserServiceCall.
      Regex RegexDefDecl = new Regex("\\s*DEF\\s+WopUserServicePath\\s*\\(", RegexOptions.IgnoreCase);
      Regex caseRegex = new Regex("\\s*CASE\\s+C_UserCycle_Service(?<num>[\\d])", RegexOptions.IgnoreCase);
      Regex RegexEND = new Regex("^\\s*END\\b", RegexOptions.IgnoreCase);
      // These start values are overwritten by the lookups below, where null means the line was not
      // found.
      int? DefServicePath = new int?(-1);
      int? endServicePath = new int?(-1);
      // Index of the first line declaring the procedure, or null when there is none; in that case
      // no slot gets a trajectory from this file.
      DefServicePath = source2.FirstOrDefault<Tuple<string, int>>((Func<Tuple<string, int>, bool>) (a => RegexDefDecl.IsMatch(a.Item1)))?.Item2;
      if (DefServicePath.GetValueOrDefault(-1) > -1)
      {
        // Finds the first END line after the declaration. The lambda spells out the lifted
        // comparison a.Item2 > DefServicePath, which is false when DefServicePath is null.
        endServicePath = source2.FirstOrDefault<Tuple<string, int>>((Func<Tuple<string, int>, bool>) (a =>
        {
          int num = a.Item2;
          int? defIndex = DefServicePath;
          int valueOrDefault = defIndex.GetValueOrDefault();
          if (!(num > valueOrDefault & defIndex.HasValue))
            return false;
          return RegexEND.IsMatch(a.Item1);
        }))?.Item2;
        UserServiceItemModel serviceItemModel = (UserServiceItemModel) null;
        // Walks from the DEF line to the END line inclusive, with comments cut; parsing stops at
        // DEFAULT or ENDSWITCH.
        foreach (Tuple<string, int> tuple in source2.GetRange(DefServicePath.Value, endServicePath.Value - DefServicePath.Value + 1).Select<Tuple<string, int>, Tuple<string, int>>((Func<Tuple<string, int>, Tuple<string, int>>) (a => new Tuple<string, int>(a.Item1.Split(new char[1]
        {
          ';'
        })[0].Trim(), a.Item2))))
        {
          if (tuple.Item1.StartsWith("DEFAULT", StringComparison.InvariantCultureIgnoreCase) || tuple.Item1.StartsWith("ENDSWITCH", StringComparison.InvariantCultureIgnoreCase))
            break;
          // A CASE line selects the slot whose number follows C_UserCycle_Service. Lines before
          // the first CASE, such as the DEF and SWITCH lines, have no slot and are skipped.
          Match match = caseRegex.Match(tuple.Item1);
          if (match.Success)
          {
            int num = int.Parse(match.Groups["num"].Value);
            serviceItemModel = userServiceItemModelList.SingleOrDefault<UserServiceItemModel>((Func<UserServiceItemModel, bool>) (us => us.NumService == num));
          }
          else if (serviceItemModel != null && !string.IsNullOrEmpty(tuple.Item1))
          {
            // A call line must split on '(' into exactly two parts: "PathA()" gives "PathA" and
            // ")", while "Foo(Bar(1))" gives three parts and is ignored. The name must match a
            // user or user-assignable trajectory, and a later match for the same slot overwrites
            // an earlier one.
            string[] strArray = tuple.Item1.Split(new char[1]{   '('});
            if (strArray != null && strArray.Length == 2)
            {
              string modulename = strArray[0].Trim();
              Trajectory trajectory = this.trajectories.SingleOrDefault<Trajectory>((Func<Trajectory, bool>) (t => (!t.IsSystem || t.CanBeAffectByUser) && t.Name.Equals(modulename, StringComparison.InvariantCultureIgnoreCase)));
              if (trajectory != null)
                serviceItemModel.Trajectory = trajectory;
            }
          }
        }
      }
      // A slot counts as in use when it has a program or when its request expression is anything
      // other than "False" (any case). A slot that has no request line at all leaves Expression
      // null, and unless the slot has a program this check then throws.
      foreach (UserServiceItemModel serviceItemModel in userServiceItemModelList)
        serviceItemModel.IsEnabled = serviceItemModel.Trajectory != null || !serviceItemModel.Expression.Equals("False", StringComparison.InvariantCultureIgnoreCase);
      return (IEnumerable<UserServiceItemModel>) userServiceItemModelList;
    }

    /// <summary>
    /// Enabled while editing is allowed and fewer than five user slots are listed, so AddNewCall
    /// can find a free slot.
    /// </summary>
    public ICommand CommandNewCall
    {
      get
      {
        if (commandNewCall == null)
        {
          commandNewCall = new RelayCommand(p => this.AddNewCall(), p => this.AllowToEdit && (this.services.OfType<UserServiceItemModel>().Count<UserServiceItemModel>(us => us.IsEnabled) < 5));
        }
        return this.commandNewCall;
      }
    }

    public ICommand CommandDeleteCall
    {
      get
      {
        if (commandDeleteCall == null)
        {
          // Only user slots can be deleted; system services are never offered.
          this.commandDeleteCall = new RelayCommand((p => this.DeleteCall(this.SelectedCall as UserServiceItemModel)), p => (SelectedCall is UserServiceItemModel) && AllowToEdit);
        }
        return this.commandDeleteCall;
      }
    }

    public ICommand CommandAddTrajectory
    {
      get
      {
        if (commandAddTrajectory == null)
        {
          // Has no CanExecute, so the add dialog can open in any state, and AddNewTrajectoryAction
          // does not test AllowToEdit.
          commandAddTrajectory = new RelayCommand(p => this.AddNewTrajectory());
        }
        return this.commandAddTrajectory;
      }
    }

    public ICommand CommandDuplicateTrajectory
    {
      get
      {
        if (commandDuplicateTrajectory == null)
        {
          // System trajectories cannot be duplicated, renamed or deleted; the same test guards the
          // next two commands.
          commandDuplicateTrajectory = new RelayCommand(p => this.DuplicateTrajectory(p as Trajectory), p => p != null && p is Trajectory && !(p as Trajectory).IsSystem && this.AllowToEdit);
        }
        return commandDuplicateTrajectory;
      }
    }

    public ICommand CommandRenameTrajectory
    {
      get
      {
        if (commandRenameTrajectory == null)
        {
          commandRenameTrajectory = new RelayCommand(p => this.RenameTrajectory(p as Trajectory), p => p != null && p is Trajectory && !(p as Trajectory).IsSystem && this.AllowToEdit);
        }
        return commandRenameTrajectory;
      }
    }

    public ICommand CommandDeleteTrajectory
    {
      get
      {
        if (commandDeleteTrajectory == null)
        {
          commandDeleteTrajectory = new RelayCommand(p => this.RemoveTrajectory(p as Trajectory), p => p != null && p is Trajectory && !(p as Trajectory).IsSystem && this.AllowToEdit);
        }
        return commandDeleteTrajectory;
      }
    }

    public ICommand CommandOpenTrajectory
    {
      get
      {
        if (commandOpenTrajectory == null)
        {
          // Opening and selecting need only a free editor and T1, not AllowToEdit;
          // OpenSelectionTrajectory checks the program state itself.
          commandOpenTrajectory = new RelayCommand(p => this.OpenEditTrajectory(p as Trajectory), p => p != null && p is Trajectory && (this.XEditFree && this.LegacyKRCInterface.Robot.ModeOperation == OperationModes.T1));
        }
        return this.commandOpenTrajectory;
      }
    }

    public ICommand CommandSelectionTrajectory
    {
      get
      {
        if (commandSelectionTrajectory == null)
        {
          commandSelectionTrajectory = new RelayCommand(p => this.OpenSelectionTrajectory(p as Trajectory), p => p != null && p is Trajectory && this.XEditFree && this.LegacyKRCInterface.Robot.ModeOperation == OperationModes.T1);
        }
        return this.commandSelectionTrajectory;
      }
    }

    public ICommand CommandEditEquation
    {
      get
      {
        if (commandEditEquation == null)
        {
          // Only checks the parameter type; EditEquationAction tests AllowToEdit when the dialog
          // confirms.
          commandEditEquation = new RelayCommand(p => this.EditEquation(p as TrajectoryServiceItem), p => p is TrajectoryServiceItem);
        }
        return this.commandEditEquation;
      }
    }

    public ICommand CommandTouchUpLoopPos
    {
      get
      {
        if (commandTouchUpLoopPos == null)
        {
          // The touch-up and go-to commands have no CanExecute; the touch-up methods ask
          // WopCoreService.CanTouchUp instead.
          commandTouchUpLoopPos = new RelayCommand(p => this.TouchUpLoopPos());
        }
        return this.commandTouchUpLoopPos;
      }
    }

    public ICommand CommandGoToLoopPos
    {
      get
      {
        if (commandGoToLoopPos == null)
        {
          commandGoToLoopPos = new RelayCommand(p => this.GoToLoopPos());
        }
        return this.commandGoToLoopPos;
      }
    }

    public ICommand CommandTouchUpParking
    {
      get
      {
        if (commandTouchUpParking == null)
        {
          commandTouchUpParking = new RelayCommand(p => this.TouchUpParking());
        }
        return this.commandTouchUpParking;
      }
    }

    public ICommand CommandGoToParking
    {
      get
      {
        if (commandGoToParking == null)
        {
          commandGoToParking = new RelayCommand(p => this.GoToParking());
        }
        return this.commandGoToParking;
      }
    }

    private void OpenEditTrajectory(Trajectory trajectory)
    {
      try
      {
        // The service view is closed before the editor opens the module. KrcPath is used without
        // an extension, so ".src" is appended.
        this.ViewManager.CloseView("WopCoreUserService");
        if (this.XEdit == null)
          return;
        this.XEdit.OpenBuffer(trajectory.KrcPath + ".src", XEditModes.Change);
      }
      catch (Exception ex)
      {
      }
    }

    private void OpenSelectionTrajectory(Trajectory trajectory)
    {
      try
      {
        this.ViewManager.CloseView("WopCoreUserService");
        IInterpreter interpreter = this.LegacyKRCInterface.Robot.Interpreters[Interpreter.InterpreterTypes.Interpreter1];
        // Selection happens only with interpreter 1 in Reset and mode T1, checked after the view
        // has already been closed.
        if (interpreter.ProgramState != ProStates.Reset || this.LegacyKRCInterface.Robot.ModeOperation != OperationModes.T1)
          return;
        this.LegacyKRCInterface.Robot.Interpreters.Select(trajectory.KrcPath+".src", "", true);
      }
      catch (Exception ex)
      {
      }
    }

    private void AddNewCall()
    {
      this.trace.WriteLine("Add New Call");
      // Takes the lowest-numbered disabled slot, since UserServicesAvailable is in slot order.
      // Only the in-memory lists change; the files are written when the slot's equation or
      // trajectory is set.
      UserServiceItemModel serviceItemModel = this.UserServicesAvailable.FirstOrDefault<UserServiceItemModel>((Func<UserServiceItemModel, bool>) (us => !us.IsEnabled));
      serviceItemModel.IsEnabled = true;
      this.services.Add((TrajectoryServiceItem) serviceItemModel);
    }

    private void DeleteCall(UserServiceItemModel userService)
    {
      // Null when the selection is not a user slot.
      if (userService == null)
        return;
      this.trace.WriteLine(string.Format("Delete Call {0}", (object) userService.NumService));
      // The slot is reset to what GetUserService reads as disabled: no trajectory and an
      // expression equal to FALSE, so it stays off after a rebuild.
      userService.Trajectory = (Trajectory) null;
      userService.Expression = "FALSE";
      userService.IsEnabled = false;
      this.services.Remove((TrajectoryServiceItem) userService);
      try
      {
        // Both files are rewritten: the request lines, where this slot now reads FALSE, and the
        // switch, where its CASE loses its call.
        this.WriteServiceEquation((TrajectoryServiceItem) userService);
        this.WriteUserServiceCall();
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[DeleteCall]");
      }
    }

    private void AddNewTrajectory()
    {
      // The dialog calls ValidRenameAction with the accepted name, and CloseCurrentPopupAction
      // closes it.
      this.CurrentDialogViewModel = (BaseDialogViewModel) new NewTrajectoryServiceModel(this, "TS-CaptionNewTrajectory", true)
      {
        CloseAction = this.CloseCurrentPopupAction,
        ValidRenameAction = (Action<string>) (name => this.AddNewTrajectoryAction(name))
      };
    }

    private void DuplicateTrajectory(Trajectory trajectory)
    {
      this.CurrentDialogViewModel = (BaseDialogViewModel) new NewTrajectoryServiceModel(this, "TS-CaptionDuplicateTrajectory", false)
      {
        // The proposed name is the source name plus "Copy", so "PathA" becomes "PathACopy".
        Text = trajectory.Name + "Copy",
        CloseAction = this.CloseCurrentPopupAction,
        ValidRenameAction = (Action<string>) (name => this.DuplicateTrajectoryAction(name, trajectory))
      };
    }

    private void RenameTrajectory(Trajectory trajectory)
    {
      this.CurrentDialogViewModel = (BaseDialogViewModel) new NewTrajectoryServiceModel(this, "TS-CaptionRenameTrajectory", false)
      {
        InitialName = trajectory.Name,
        Text = trajectory.Name,
        CloseAction = this.CloseCurrentPopupAction,
        ValidRenameAction = (Action<string>) (name => this.RenameTrajectoryAction(trajectory, name))
      };
    }

    private void RemoveTrajectory(Trajectory trajectory)
    {
      // Deletes at once, with no confirmation dialog.
      this.RemoveTrajectoryAction(trajectory);
    }

    private void AddNewTrajectoryAction(string name)
    {
      try
      {
        // Every file action runs between BeginBusy and EndBusy. The finally block ends the busy
        // state even after an exception, which is only traced.
        this.DialogService.BeginBusy(true);
        this.trace.WriteLine("Add New Service Trajectory '" + name + "'");
        // The new module takes its name from the dialog and is copied from the template. The new
        // Trajectory keeps default flags, so it counts as a user trajectory.
        string path = Path.Combine("KRC:\\R1\\Program\\Service Paths", name);
        KRCFile.Copy("c:\\KRC\\ROBOTER\\TEMPLATE\\vorgabe", path);
        Trajectory trajectory = new Trajectory(path + ".src", this.Resources);
        this.trajectories.Add(trajectory);
        this.trace.WriteLine("New Service Trajectory '" + trajectory.KrcPath + "'");
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[AddNewTrajectoryAction]");
      }
      finally
      {
        this.DialogService.EndBusy();
      }
    }

    private void DuplicateTrajectoryAction(string name, Trajectory trajectory)
    {
      try
      {
        this.DialogService.BeginBusy(true);
        this.trace.WriteLine("Duplicate Service Trajectory From '" + trajectory.Name + "' to '" + name + "'");
        string path = Path.Combine("KRC:\\R1\\Program\\Service Paths", name);
        // Copies the source module to the new name in the Service Paths folder; the new Trajectory
        // does not take the source's flags.
        KRCFile.Copy(trajectory.KrcPath, path);
        Trajectory copy = new Trajectory(path + ".src", this.Resources);
        this.trajectories.Add(copy);
        this.trace.WriteLine("New Service Trajectory Duplicate '" + trajectory.KrcPath + "'");
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[DuplicateTrajectoryAction]");
      }
      finally
      {
        this.DialogService.EndBusy();
      }
    }

    private void RenameTrajectoryAction(Trajectory trajectory, string name)
    {
      // A change in letter case only, such as "patha" to "PathA", counts as no change, and nothing
      // is moved.
      if (trajectory.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
        return;
      try
      {
        this.DialogService.BeginBusy(true);
        this.trace.WriteLine("Rename Service Trajectory '" + trajectory.Name + "' to '" + name + "'");
        // The new name keeps the old folder, which may be a subfolder of Service Paths.
        string newPath = Path.Combine(Path.GetDirectoryName(trajectory.KrcPath), name);
        KRCFile.Move(trajectory.KrcPath, newPath);
        trajectory.Refresh(newPath + ".src");
        this.trace.WriteLine("Service Trajectory Rename '" + trajectory.KrcPath + "'");
        // The switch calls trajectories by name, so it is rewritten when any listed user slot uses
        // the renamed one; only user slots are checked.
        if (this.services.OfType<UserServiceItemModel>().Any<UserServiceItemModel>((Func<UserServiceItemModel, bool>) (us => us.Trajectory == trajectory)))
          this.WriteUserServiceCall();
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[RenameTrajectoryAction]");
      }
      finally
      {
        this.DialogService.EndBusy();
      }
    }

    private void RemoveTrajectoryAction(Trajectory trajectory)
    {
      try
      {
        this.DialogService.BeginBusy(true);
        this.trace.WriteLine("Remove Service Trajectory'" + trajectory.Name + "'");
        // The file is deleted first, so if that throws, the list and the services stay unchanged.
        KRCFile.Delete(trajectory.KrcPath);
        this.trajectories.Remove(trajectory);
        // This must be computed before the loop below clears the references, or it would always be
        // false.
        bool usedByUserCall = this.services.OfType<UserServiceItemModel>().Any<UserServiceItemModel>((Func<UserServiceItemModel, bool>) (us => us.Trajectory == trajectory));
        // Every service, system ones included, drops the removed trajectory.
        foreach (TrajectoryServiceItem service in this.services)
        {
          if (service.Trajectory == trajectory)
            service.Trajectory = (Trajectory) null;
        }
        if (!usedByUserCall)
          return;
        this.WriteUserServiceCall();
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[RemoveTrajectoryAction]");
      }
      finally
      {
        this.DialogService.EndBusy();
      }
    }

    private void EditEquation(TrajectoryServiceItem serviceItem)
    {
      this.CurrentDialogViewModel = (BaseDialogViewModel) new EditEquationViewModel(this, serviceItem)
      {
        CloseAction = this.CloseCurrentPopupAction,
        ValidAction = (Action<string>) (newEq => this.EditEquationAction(serviceItem, newEq))
      };
    }

    private void EditEquationAction(TrajectoryServiceItem serviceItem, string equation)
    {
      try
      {
        // Checked here because the edit command itself only tests the parameter type.
        if (!this.AllowToEdit)
          return;
        this.DialogService.BeginBusy(true);
        this.trace.WriteLine(string.Format("Edit Service Equation'{0}'", (object) serviceItem));
        // The in-memory expression is set before writing, because the write methods read it from
        // the item or from every slot.
        serviceItem.Expression = equation;
        this.WriteServiceEquation(serviceItem);
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[EditEquationAction]");
      }
      finally
      {
        this.DialogService.EndBusy();
      }
    }

    /// <summary>
    /// Assigns a trajectory to a user slot and regenerates the whole switch from all five slots.
    /// </summary>
    internal void SetTrajectory(UserServiceItemModel userServiceItem, Trajectory trajectory)
    {
      try
      {
        this.DialogService.BeginBusy(true);
        this.trace.WriteLine(string.Format("Affect Service Trajectory '{0}' to  {1}", (object) trajectory.Name, (object) userServiceItem));
        userServiceItem.Trajectory = trajectory;
        this.WriteUserServiceCall();
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[EditEquationAction]");
      }
      finally
      {
        this.DialogService.EndBusy();
      }
    }

    private string GetUserExpression(string userPathExpression)
    {
      if (string.IsNullOrEmpty(userPathExpression))
        return (string) null;
      if (string.IsNullOrEmpty(userPathExpression.Trim()))
        return (string) null;
      try
      {
        string directory = "";
        string variable = "";
        if (userPathExpression.Contains("\\"))
        {
          directory = Path.GetDirectoryName(userPathExpression);
          variable = Path.GetFileName(userPathExpression);
        }
        else
          variable = userPathExpression;
        if (!string.IsNullOrEmpty(directory))
        {
          if (!string.IsNullOrEmpty(variable))
          {
            KRCFileContent krcFileContent = KRCFile.OpenContent(directory, OpenModes.ReadWrite, KrcEditModes.Deactivated);
            string[] lines = krcFileContent.GetLines();
            krcFileContent.Close(false);
            IEnumerable<Tuple<string, int>> source = ((IEnumerable<string>) lines).Select<string, Tuple<string, int>>((Func<string, int, Tuple<string, int>>) ((line, index) => new Tuple<string, int>(line.Split(new char[1]
            {
              ';'
            })[0].Trim(), index))).Where<Tuple<string, int>>((Func<Tuple<string, int>, bool>) (e => e.Item1.StartsWith(variable, StringComparison.InvariantCultureIgnoreCase)));
            // The match is a prefix test on the comment-stripped line, so "VarA" also matches a
            // line for "VarAB"; any count other than one ends in the warning and null.
            if (source != null && source.Any<Tuple<string, int>>() && source.Count<Tuple<string, int>>() == 1)
              return source.First<Tuple<string, int>>().Item1.Split(new char[1]
              {
                '='
              }, 2)[1].Trim();
          }
        }
        this.trace.WriteLine(TraceEventType.Warning, "[GetUserExpression] Path not found: '" + userPathExpression + "'");
      }
      catch (Exception ex)
      {
        this.trace.WriteException(ex, true, "[GetUserExpression] Expression: '" + userPathExpression + "'");
      }
      return (string) null;
    }

    private void WriteServiceEquation(TrajectoryServiceItem serviceItem)
    {
      // User slots all share one block of request lines; a system service writes its own single
      // variable.
      if (serviceItem is UserServiceItemModel)
        this.WriteUserServiceEquation();
      else if (serviceItem is SystemServiceItemModel)
        this.WriteSystemUserEquation(serviceItem as SystemServiceItemModel);
    }

    private void WriteUserServiceEquation()
    {
      // Opened synchronized with editing continued, unlike the read in GetUserService, and closed
      // with true after ReplaceLines.
      KRCFileContent krcFileContent = KRCFile.OpenContent("KRC:\\R1\\TP\\WOPCore\\User\\WopUserSps.sub", OpenModes.ReadWrite | OpenModes.Synchronized, KrcEditModes.Continue);
      string[] lines = krcFileContent.GetLines();
      // Uses the same line filter as GetUserService: comment cut, line trimmed, prefix
      // X_UserService_Request.
      IEnumerable<Tuple<string, int>> requestLines = ((IEnumerable<string>) lines).Select<string, Tuple<string, int>>((Func<string, int, Tuple<string, int>>) ((line, index) => new Tuple<string, int>(line.Split(new char[1]
      {
        ';'
      })[0].Trim(), index))).Where<Tuple<string, int>>((Func<Tuple<string, int>, bool>) (e => e.Item1.StartsWith("X_UserService_Request", StringComparison.InvariantCultureIgnoreCase)));
      List<string> newRequestLines = new List<string>();
      // One line per slot in slot order. Disabled slots are written as FALSE, which GetUserService
      // reads back as disabled unless a trajectory is set.
      foreach (UserServiceItemModel userServiceItemModel in this.UserServicesAvailable.OrderBy<UserServiceItemModel, int>((Func<UserServiceItemModel, int>) (us => us.NumService)))
      {
        if (userServiceItemModel.IsEnabled)
          newRequestLines.Add(string.Format("X_UserService_Request[{0}] = {1}", (object) userServiceItemModel.NumService, (object) userServiceItemModel.Expression));
        else
          newRequestLines.Add(string.Format("X_UserService_Request[{0}] = FALSE", (object) userServiceItemModel.NumService));
      }
      // The matched lines are replaced as one block starting at the first match and counted by the
      // number of matches. Three lines at 40 to 42 become five lines at 40 to 44.
      krcFileContent.ReplaceLines(requestLines.First<Tuple<string, int>>().Item2, requestLines.Count<Tuple<string, int>>(), newRequestLines.ToArray());
      krcFileContent.Close(true);
    }

    private void WriteSystemUserEquation(SystemServiceItemModel serviceItem)
    {
      // Nothing is written when the configuration names no location.
      if (string.IsNullOrEmpty(serviceItem.Configurations.UserPathExpression) || string.IsNullOrEmpty(serviceItem.Configurations.UserPathExpression.Trim()))
        return;
      string directory = "";
      string variable = "";
      if (serviceItem.Configurations.UserPathExpression.Contains("\\"))
      {
        directory = Path.GetDirectoryName(serviceItem.Configurations.UserPathExpression);
        variable = Path.GetFileName(serviceItem.Configurations.UserPathExpression);
      }
      else
        variable = serviceItem.Configurations.UserPathExpression;
      // A value with no backslash has no file part, so nothing is written, matching
      // GetUserExpression.
      if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(variable))
        return;
      KRCFileContent krcFileContent = KRCFile.OpenContent(directory, OpenModes.ReadWrite | OpenModes.Synchronized, KrcEditModes.Continue);
      string[] lines = krcFileContent.GetLines();
      IEnumerable<Tuple<string, int>> source = ((IEnumerable<string>) lines).Select<string, Tuple<string, int>>((Func<string, int, Tuple<string, int>>) ((line, index) => new Tuple<string, int>(line.Split(new char[1]
      {
        ';'
      })[0].Trim(), index))).Where<Tuple<string, int>>((Func<Tuple<string, int>, bool>) (e => e.Item1.StartsWith(variable, StringComparison.InvariantCultureIgnoreCase)));
      // Exactly one line must start with the variable; it is replaced by "<variable> =
      // <expression>", which drops any trailing comment. With any other count the lines are left
      // as they are before closing.
      if (source != null && source.Any<Tuple<string, int>>() && source.Count<Tuple<string, int>>() == 1)
      {
        string newContent = variable + " = " + serviceItem.Expression;
        krcFileContent.ReplaceLines(source.First<Tuple<string, int>>().Item2, new string[1] { newContent });
      }
      krcFileContent.Close(true);
    }

    private void WriteUserServiceCall()
    {
      // Regenerates the WopUserServicePath procedure in place, using the same DEF and END search
      // as GetUserService.
      KRCFileContent krcFileContent = KRCFile.OpenContent("KRC:\\R1\\TP\\WOPCore\\User\\WopUserSrc.src", OpenModes.Get | OpenModes.Write, KrcEditModes.Continue);
      string[] lines = krcFileContent.GetLines();
      List<Tuple<string, int>> list = ((IEnumerable<string>) lines).Select<string, Tuple<string, int>>((Func<string, int, Tuple<string, int>>) ((line, index) => new Tuple<string, int>(line.Trim(), index))).ToList<Tuple<string, int>>();
      Regex RegexDefDecl = new Regex("\\s*DEF\\s+WopUserServicePath\\s*\\(", RegexOptions.IgnoreCase);
      Regex RegexEND = new Regex("^\\s*END\\b", RegexOptions.IgnoreCase);
      int? DefServicePath = new int?(-1);
      int? endServicePath = new int?(-1);
      DefServicePath = list.FirstOrDefault<Tuple<string, int>>((Func<Tuple<string, int>, bool>) (a => RegexDefDecl.IsMatch(a.Item1)))?.Item2;
      if (DefServicePath.GetValueOrDefault(-1) > -1)
      {
        endServicePath = list.FirstOrDefault<Tuple<string, int>>((Func<Tuple<string, int>, bool>) (a =>
        {
          int num = a.Item2;
          int? defIndex = DefServicePath;
          int valueOrDefault = defIndex.GetValueOrDefault();
          if (!(num > valueOrDefault & defIndex.HasValue))
            return false;
          return RegexEND.IsMatch(a.Item1);
        }))?.Item2;
        int firstLine = DefServicePath.Value;
        // The range grows back over ";FOLD" lines just above DEF and forward over ";ENDFOLD" lines
        // just after END. The two fold wrappers written by GenerateUserServiceCall thus replace
        // the old ones instead of nesting. With ";FOLD" lines at 10 and 11 and DEF at 12,
        // firstLine becomes 10.
        while (firstLine > 0 && list[firstLine - 1].Item1.StartsWith(";FOLD", StringComparison.InvariantCultureIgnoreCase))
          --firstLine;
        int count = list.Count;
        int lastLine = endServicePath.Value;
        while (lastLine + 1 < count && list[lastLine + 1].Item1.StartsWith(";ENDFOLD", StringComparison.InvariantCultureIgnoreCase))
          ++lastLine;
        // AppendLine ends lines with the environment newline, so the text is split on '\n' and any
        // remaining '\r' is trimmed from each line.
        string[] newLines = Array.ConvertAll<string, string>(this.GenerateUserServiceCall().Split(new char[1]{   '\n'},StringSplitOptions.None), (Converter<string, string>) (l => l.Trim(new char[1]
        {
          '\r'
        })));
        // The range is inclusive at both ends. For example, firstLine = 10 and lastLine = 25 replace 16
        // lines.
        int count1 = lastLine - firstLine + 1;
        krcFileContent.ReplaceLines(firstLine, count1, newLines);
      }
      krcFileContent.Close(true);
    }

    /// <summary>
    /// Writes the procedure in the form GetUserService reads back: one CASE per slot in slot order,
    /// disabled slots included, followed by the trajectory call when one is set. Slot 2 with PathA
    /// gives "  CASE C_UserCycle_Service2" and "    PathA()". The final Trim drops the trailing
    /// newline so no empty line follows the block.
    /// </summary>
    private string GenerateUserServiceCall()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.AppendLine(";FOLD --- User Service path selection ---");
      stringBuilder.AppendLine(";FOLD Automatically generated by Service screen");
      stringBuilder.AppendLine("GLOBAL DEF WopUserServicePath ( )");
      stringBuilder.AppendLine("");
      stringBuilder.AppendLine("SWITCH X_EcoCycleCode_Requested");
      foreach (UserServiceItemModel userServiceItemModel in this.UserServicesAvailable.OrderBy<UserServiceItemModel, int>((Func<UserServiceItemModel, int>) (us => us.NumService)))
      {
        stringBuilder.AppendLine(string.Format("  CASE C_UserCycle_Service{0}", (object) userServiceItemModel.NumService));
        if (userServiceItemModel.Trajectory != null)
          stringBuilder.AppendLine("    " + userServiceItemModel.Trajectory.Name + "()");
        stringBuilder.AppendLine("");
      }
      stringBuilder.AppendLine("  DEFAULT");
      stringBuilder.AppendLine("    M_UserServicePath_Known=FALSE");
      stringBuilder.AppendLine("ENDSWITCH");
      stringBuilder.AppendLine("END");
      stringBuilder.AppendLine(";ENDFOLD Automatically generated by Service screen");
      stringBuilder.AppendLine(";ENDFOLD --- User Service path selection ---");
      return stringBuilder.ToString().Trim();
    }

    private void TouchUpLoopPos()
    {
      // The current axis position is stored only when WopCoreService.CanTouchUp allows touching up
      // Xpt_LoopPos1.
      if (!this.WopCoreService.CanTouchUp("", "Xpt_LoopPos1"))
        return;
      // $AXIS_ACT is read in its string form and written unchanged into the variable.
      string axisAct = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", "$AXIS_ACT");
      this.LegacyKRCInterface.Robot.KRLVariables.SetVar("", "Xpt_LoopPos1", (object) axisAct);
    }

    private void GoToLoopPos()
    {
      string strPos = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", "Xpt_LoopPos1");
      // The stored position string goes to WopCoreService.GoTo, and the two -1 arguments are
      // passed as they stand.
      this.WopCoreService.GoTo(strPos, -1, -1);
    }

    private void TouchUpParking()
    {
      // Same steps as TouchUpLoopPos, applied to Xpt_ParkingPos1.
      if (!this.WopCoreService.CanTouchUp("", "Xpt_ParkingPos1"))
        return;
      string axisAct = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", "$AXIS_ACT");
      this.LegacyKRCInterface.Robot.KRLVariables.SetVar("", "Xpt_ParkingPos1", (object) axisAct);
    }

    private void GoToParking()
    {
      // Same steps as GoToLoopPos, reading Xpt_ParkingPos1.
      string strPos = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", "Xpt_ParkingPos1");
      this.WopCoreService.GoTo(strPos, -1, -1);
    }
  }
}
