/*
 * Supplies one user-key bar whose two keys send tool-changer unclamp and clamp orders to the robot
 * controller through KRL variables. The bar and its keys are built the first time
 * UserkeyBarCollection is read. Building the bar also subscribes to the provider's current-bar
 * change event. While this bar is the current one, a one-second DispatcherTimer polls the
 * controller to set each key's LED from the changer state and to allow or block the unclamp key.
 * Services are fetched on first use and cached, and the state-reading properties return null,
 * false or Unknown instead of throwing when a read fails.
 */
using Ade.Components;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.GlobalState;
using BelneVel.Common.ApplicationServices.Interfaces.Dialogs;
using BelneVel.Common.ApplicationServices.UserkeyBar;
using BelneVel.Common.ApplicationServices.UserkeyBar.Implementation;
using BelneVel.Common.ResourceAccess;
using BelneVel.SmartHMI.LegacySupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace BelneVel.PelviRex.SmartHmi.StatusKeys
{
public class PelviRexUserKeyRepository : AdeComponent, IUserkeyBarRepository
{
  /// <summary>
  /// Poll period in milliseconds: the state is read once per second while the bar is current.
  /// </summary>
  private const double refreshTime = 1000d;

  /// <summary>
  /// KRL variable that receives the integer order code for the requested clamp or unclamp action.
  /// </summary>
  private const string CommandToolChanger_KrlName = "SK_Order_ToolChanger";

  private const string dial_CaptionKey = "PelviRex";

  /// <summary>
  /// Resource keys looked up in ResourceAccessor.Strings to build the unclamp confirmation dialog.
  /// </summary>
  private const string dial_ConfirmUnClampKey = "ConfirmUnClamp";
  private const string dial_AnswerConfirm = "Confirm";
  private const string dial_AnswerCancel = "Cancel";

  /// <summary>
  /// BarID given to the bar when it is created, and compared again in CurrentUserkeyBarChanged to
  /// start or stop polling.
  /// </summary>
  private const string BarName = "PelviRexBar";

  /// <summary>
  /// KRL variables holding the order codes; their values are read on each key press and copied into
  /// CommandToolChanger, so the codes are never hard-coded here.
  /// </summary>
  private const string Cmd_UnClamp_KrlName = "Ct_UnClamp";
  private const string Cmd_Clamp_KrlName = "Ct_Clamp";

  private IUserkeyBar PelviRexBar;

  private IUserkey UnClampToolChangerKey;
  private IUserkey ClampToolChangerKey;

  private ILegacyKRCInterface legacyKRCInterface;

  private IDialogService dialogservice;

  private FrameworkResourceAccessor resourceAccessor;

  private List<IUserkeyBar> userkeyBarCollection;

  /// <summary>
  /// Both keys get both conditions. The Result strings are written as patterns: T1 or T2 for the
  /// operating mode, and any drive state text containing DeadmanSwitch.
  /// </summary>
  private StateCondition modeOpManualCond;
  private StateCondition deadmanSwitchCond;
  /// <summary>
  /// Runs only while this repository's bar is the current one.
  /// </summary>
  private DispatcherTimer timer;

  private IUserkeyBarProvider userkeyBarProvider;



  /// <summary>
  /// Only creates and wires the timer. It is started later by the bar-change handler, and the bar
  /// itself is built on the first read of UserkeyBarCollection.
  /// </summary>
  public override void Initialize()
  {
    base.Initialize();

    this.timer = new DispatcherTimer();
    this.timer.Interval = TimeSpan.FromMilliseconds(PelviRexUserKeyRepository.refreshTime);
    this.timer.Tick += new EventHandler(this.Timer_Tick);
  }

  /// <summary>
  /// Looked up once and cached. Throws ServiceNotFoundException if the service is absent, but the
  /// state properties below catch that as an ordinary read failure.
  /// </summary>
  private ILegacyKRCInterface LegacyKRCInterface
  {
    get
    {
      if (legacyKRCInterface == null)
      {
        legacyKRCInterface = this.GetService(typeof(ILegacyKRCInterface)) as ILegacyKRCInterface;
        if (legacyKRCInterface == null) throw new ServiceNotFoundException("ILegacyKRCInterface");
      }

      return legacyKRCInterface;
    }
  }

  private IDialogService DialogService
  {
    get
    {
      if (dialogservice == null)
      {
        dialogservice = this.GetService(typeof(IDialogService)) as IDialogService;
        if (dialogservice == null) throw new ServiceNotFoundException("IDialogService");
      }

      return dialogservice;
    }
  }

  private IIndexedResourceAccessor ResourceAccessor
  {
    get
    {
      if (resourceAccessor == null)
      {
        // Strings are resolved under the PelviRex resource key, with shared resources included.
        resourceAccessor = new FrameworkResourceAccessor(PelviRexUserKeyRepository.dial_CaptionKey, withSharedResources: true);
      }

      return resourceAccessor;
    }
  }

  /// <summary>
  /// Needed when the bar is built to subscribe to bar changes, so a missing provider makes the
  /// first read of UserkeyBarCollection throw.
  /// </summary>
  public IUserkeyBarProvider UserkeyBarProvider
  {
    get
    {
      if (userkeyBarProvider == null)
      {
        userkeyBarProvider = this.GetService(typeof(IUserkeyBarProvider)) as IUserkeyBarProvider;

        if (userkeyBarProvider == null)
        {
          throw new ServiceNotFoundException(typeof(IUserkeyBarProvider).Name);
        }
      }

      return userkeyBarProvider;
    }
  }

  /// <summary>
  /// The first read builds the bar, so the collection always holds exactly the one PelviRex bar.
  /// </summary>
  public IEnumerable<IUserkeyBar> UserkeyBarCollection
  {
    get
    {
      if (this.userkeyBarCollection == null)
      {
        this.CreateToolChangerBars();
      }

      return this.userkeyBarCollection;
    }
  }

  public bool TryGetUserkeyBar(string barID, out IUserkeyBar userKeyBar)
  {
    // With a single bar in the list, SingleOrDefault yields that bar for a matching ID and null,
    // and so false, for any other ID.
    userKeyBar = this.UserkeyBarCollection.Where(ukb => ukb.BarID == barID).SingleOrDefault();
    return userKeyBar != null;
  }

  private string GetBarCriticalInfo(KeyEventArgs arg)
  {
    // Critical-info callback handed to CreateBar; it reports nothing for any key.
    return "";
  }

  /// <summary>
  /// Matches the event to a key by reference and forwards IsDown, so the handlers can act on the
  /// press and ignore the release.
  /// </summary>
  private void OnBarKeyEvent(KeyEventArgs obj)
  {
    if (obj.Key == this.UnClampToolChangerKey)
    {
      this.OnUnClampButtonKeyEvent(obj.IsDown);
    }
    if (obj.Key == this.ClampToolChangerKey)
    {
      this.OnClampButtonKeyEvent(obj.IsDown);
    }
  }

  private Int32? CommandToolChanger
  {
    get
    {
      try
      {
        // The empty first argument is passed as-is to ShowVar and SetVar. Any failure, including a
        // missing interface, reads as null.
        return this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<Int32>("", CommandToolChanger_KrlName);
      }
      catch (System.Exception ex)
      {
      }

      return null;
    }

    set
    {
      try
      {
        // Assigning null writes nothing, and write failures are swallowed, so a failed order gives
        // the operator no error.
        if (value.HasValue)
        {
          this.LegacyKRCInterface.Robot.KRLVariables.SetVar("", CommandToolChanger_KrlName, value.Value);
        }
      }
      catch (System.Exception ex)
      {
      }
    }
  }

  /// <summary>
  /// Retourne le marqueur signifiant que le bouton doit être activé.
  /// </summary>
  private bool UserEnableUnClamp
  {
    // Reads the controller flag X_Autor_Unclamp. Any failure reads as false, which keeps the
    // unclamp key forced off in RefreshKeysEnable.
    get
    {
      string s = "";
      try
      {
        return this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>(s, "X_Autor_Unclamp");
      }
      catch (System.Exception ex)
      {
      }
      return false;
    }
  }

  private ToolChangerStateType ToolChangerState
  {
    get
    {
      string s = "";
      try
      {
        // KRL enum values come back with a leading '#'. For example, "#CLAMPED" becomes "CLAMPED",
        // and the case-insensitive parse then gives Clamped. Text that does not parse ends in the
        // catch and yields Unknown.
        s = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>(s, "X_ToolChanger_State").TrimStart('#');

        ToolChangerStateType tcs = (ToolChangerStateType)Enum.Parse(typeof(ToolChangerStateType), s, true);
        return tcs;
      }
      catch (Exception ex)
      {
      }

      return ToolChangerStateType.Unknown;
    }
  }



  private void CreateToolChangerBars()
  {
    // Both keys must exist before InitializeToolChangerBarState runs, because RefreshLeds and
    // RefreshKeysEnable dereference them without null checks.
    this.PelviRexBar = UserkeybarManager.CreateBar(this.ResourceAccessor.Strings["PelviRexBar"], BarName, OnBarKeyEvent, GetBarCriticalInfo);

    this.modeOpManualCond = new StateCondition();
    this.modeOpManualCond.State = "KrcState.ModeOp";
    this.modeOpManualCond.Result = "T1|T2";

    this.deadmanSwitchCond = new StateCondition();
    this.deadmanSwitchCond.State = "KrcState.DriveState";
    this.deadmanSwitchCond.Result = ".*(DeadmanSwitch)+.*";

    var unClampKey = new LayoutedArea();
    unClampKey.SetImage(LayoutPosition.Left, new Uri("pack://application:,,,/BelneVel.PelviRex.SmartHmi;component/Resources/Images/UnClampTool.png"));
    unClampKey.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);

    // Starts with its LED off and needs manual mode plus the deadman switch. RefreshKeysEnable can
    // additionally force it off.
    this.UnClampToolChangerKey = UserkeybarManager.CreateKey("UnClampToolChangerKey", false, 0, unClampKey, this.PelviRexBar);
    this.UnClampToolChangerKey.ActivationConditions.StateConditions.Add(this.modeOpManualCond);
    this.UnClampToolChangerKey.ActivationConditions.StateConditions.Add(this.deadmanSwitchCond);

    var clampKey = new LayoutedArea();
    clampKey.SetImage(LayoutPosition.Left, new Uri("pack://application:,,,/BelneVel.PelviRex.SmartHmi;component/Resources/Images/ClampTool.png"));
    clampKey.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);

    // Uses the same conditions as the unclamp key, but nothing forces it off, so only manual mode
    // and the deadman switch decide.
    this.ClampToolChangerKey = UserkeybarManager.CreateKey("ClampToolChangerKey", false, 1, clampKey, this.PelviRexBar);
    this.ClampToolChangerKey.ActivationConditions.StateConditions.Add(this.modeOpManualCond);
    this.ClampToolChangerKey.ActivationConditions.StateConditions.Add(this.deadmanSwitchCond);

    this.userkeyBarCollection = new List<IUserkeyBar>();
    this.userkeyBarCollection.Add(this.PelviRexBar);

    InitializeToolChangerBarState();
  }

  /// <summary>
  /// Initialisation de la barre outil changer
  /// </summary>
  private void InitializeToolChangerBarState()
  {
    // Syncs the LEDs and enable state once at build time. The timer is not started here; polling
    // begins only when the bar becomes current.
    RefreshLeds();
    RefreshKeysEnable();

    this.UserkeyBarProvider.CurrentUserkeyBarChanged += UserkeyBarProvider_CurrentUserkeyBarChanged;
  }

  private void UserkeyBarProvider_CurrentUserkeyBarChanged(object sender, CurrentUserkeyBarChangedEventArgs e)
  {
    // Refreshes at once rather than waiting a full tick, then polls. Switching to any other bar
    // stops polling.
    if (e.Current.BarID == BarName)
    {
      RefreshLeds();
      RefreshKeysEnable();
      timer.Start();
    }
    else
    {
      timer.Stop();
    }
  }

  private void OnUnClampButtonKeyEvent(bool isPushKey)
  {
    if (isPushKey)
    {
      // Unclamping is sent only after the operator confirms, whereas clamping below is sent on
      // press without a dialog.
      if (ConfirmUnClamp())
      {
        this.CommandToolChanger = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", Cmd_UnClamp_KrlName);
      }
    }
  }

  private void OnClampButtonKeyEvent(bool isPushKey)
  {
    if (isPushKey)
    {
      // The order code is re-read from Ct_Clamp on each press and written to SK_Order_ToolChanger.
      this.CommandToolChanger = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", Cmd_Clamp_KrlName);
    }
  }

  /// <summary>
  /// Affiche le message de confirmation
  /// </summary>
  /// <returns>True si l'utilisateur confirme</returns>
  private Boolean ConfirmUnClamp()
  {
    String dialogCaption = this.ResourceAccessor.Strings[dial_CaptionKey];

    String confirmUnClampMessage = this.ResourceAccessor.Strings[dial_ConfirmUnClampKey];

    String answerConfirm = this.ResourceAccessor.Strings[dial_AnswerConfirm];
    String answerCancel = this.ResourceAccessor.Strings[dial_AnswerCancel];

    // The first answer maps to true and the second to false. Any other returned key also falls
    // through to false, so only an explicit confirmation unclamps.
    DialogAnswer[] dialogAnswers = new DialogAnswer[] {
            new DialogAnswer("_Reponse1", answerConfirm),
            new DialogAnswer("_Reponse2", answerCancel)
        };


    DialogAnswer reponse = this.DialogService.ModalMessageBox(this.ResourceAccessor, dialogCaption, MessageBoxSymbol.Warning, dialogAnswers, confirmUnClampMessage, null, null);
    switch (reponse.Key)
    {
      case "_Reponse1":
        return true;

      case "_Reponse2":
        return false;
    }
    return false;
  }

  private void Timer_Tick(object sender, EventArgs e)
  {
    // Runs on the dispatcher thread, so key views can be updated directly.
    this.RefreshLeds();
    this.RefreshKeysEnable();
  }

  private void RefreshLeds()
  {
    // Each state lights at most one LED: green when the position is reached, flashing while
    // moving, and red on a fault. Unknown turns both off, and a state value not listed leaves the
    // LEDs as they were.
    switch (ToolChangerState)
    {
      case ToolChangerStateType.Unclamped:
        this.UnClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Green, LedSize.Large);
        this.ClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);
        break;

      case ToolChangerStateType.Clamped:
        this.UnClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);
        this.ClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Green, LedSize.Large);
        break;

      case ToolChangerStateType.Unclamp_InProgress:
        this.UnClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Flashing, LedSize.Large);
        this.ClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);
        break;

      case ToolChangerStateType.Clamp_InProgress:
        this.UnClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);
        this.ClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Flashing, LedSize.Large);
        break;

      case ToolChangerStateType.Unclamp_InFault:
        this.UnClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Red, LedSize.Large);
        this.ClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);
        break;

      case ToolChangerStateType.Clamp_InFault:
        this.UnClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);
        this.ClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Red, LedSize.Large);
        break;


      case ToolChangerStateType.Unknown:
        this.UnClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);
        this.ClampToolChangerKey.View.SetLed(LayoutPosition.Right, LedType.Off, LedSize.Large);
        break;
    }
  }

  /// <summary>
  /// On met à jour l'état d'interdiction du boutons ouverture
  /// </summary>
  private void RefreshKeysEnable()
  {
    // Null removes the forcing so the key's state conditions decide on their own, while false
    // blocks the key whatever those conditions say. Only the unclamp key is affected.
    if(UserEnableUnClamp)
    {
      this.UnClampToolChangerKey.ActivationConditions.ActivationForced = null;
    }
    else
    {
      this.UnClampToolChangerKey.ActivationConditions.ActivationForced = false;
    }
  }

}
}
