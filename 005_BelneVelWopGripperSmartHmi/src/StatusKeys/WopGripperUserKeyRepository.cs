/*
 * Presents a four-key user key bar for a robot gripper: three action keys and one key that cycles
 * through the configured grippers. The bar is built on first access to UserkeyBarCollection.
 * Building it selects gripper 1 on the controller, then reads that gripper's names, images and
 * criticality flags from controller variables and subscribes to bar changes. While this bar is
 * current, a one-second DispatcherTimer polls the controller and redraws labels, images, LEDs and
 * key enablement; it stops when another bar is shown. Images come from a user folder, cached in a
 * static dictionary and reloaded when a file's write time is newer.
 */
using Ade;
using Ade.Components;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.GlobalState;
using BelneVel.Common.ApplicationServices.Interfaces.Dialogs;
using BelneVel.Common.ApplicationServices.UserkeyBar;
using BelneVel.Common.ApplicationServices.UserkeyBar.Implementation;
using BelneVel.Common.ResourceAccess;
using BelneVel.CommonLegacy.Krc.ServiceLib;
using BelneVel.SmartHMI.LegacySupport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace BelneVel.WopGripper.SmartHmi.StatusKeys
{
	public class WopGripperUserKeyRepository : AdeComponent, IUserkeyBarRepository
	{

        #region Variables

        /// <summary>
        /// Set when the timer finds no gripper configured and has blanked all keys; while set, the
        /// first tick that sees a configured gripper again redraws every key once and resets it.
        /// </summary>
        private bool clearDone = false;
        private bool Action3Displayed = false;
        /// <summary>
        /// Keeps the blanking of the third key to one pass per stretch in which the gripper type
        /// disables it; cleared again whenever a tick sees the third action enabled.
        /// </summary>
        private bool Action3Cleared = false;
        /// <summary>
        /// Names last drawn by the timer, compared case-insensitively on each tick to spot a
        /// change. They start as " ", so the first tick that reads any other name redraws the key.
        /// A failed read returns null, and a string never equals null, so such a key is redrawn on
        /// every tick.
        /// </summary>
        private string memNameAction1 = " ";
        private string memNameAction2 = " ";
        private string memNameAction3 = " ";
        private string memImage1 = " ";
        private string memImage2 = " ";
        private string memImage3 = " ";
        private string memNameGrip = " ";
        /// <summary>
        /// Timer interval in milliseconds, so the bar polls the controller once a second while it
        /// is shown.
        /// </summary>
        private const double refreshTime = 1000.0;
        /// <summary>
        /// Controller variable holding the 1-based index of the selected gripper; the select key
        /// and the timer write it, and every per-gripper variable below is indexed by it.
        /// </summary>
        private const string SelectedGripper_KrlName = "SK_Num_Gripper";
        private const string CommandGripper_KrlName = "Sk_Order_Gripper";
        /// <summary>
        /// Used twice: as the group name given to the FrameworkResourceAccessor, and as the key of
        /// the dialog caption inside that group.
        /// </summary>
        private const string dial_CaptionKey = "WopGripper";
        private const string dial_ConfirmActionKey = "ConfirmAction";
        private const string Answ_ConfirmActionKey = "DialogKeyConfirmAction";
        private const string Answ_Cancel = "DialogKeyCancel";
        /// <summary>
        /// Serves both as the bar ID, which is compared in the bar-change handler, and as the
        /// resource key for the bar's displayed title.
        /// </summary>
        private const string BarName = "WopGripperBar";
        /// <summary>
        /// Each names a controller variable whose integer value is the command code written to the
        /// command variable when the matching action key is pressed; the codes are not held in this
        /// class.
        /// </summary>
        private const string Cmd_Action1_KrlName = "Ct_Action1_Grp";
        private const string Cmd_Action2_KrlName = "Ct_Action2_Grp";
        private const string Cmd_Action3_KrlName = "Ct_Action3_Grp";
        private IUserkeyBar WopGripperBar;
        private IUserkey Action1GripperKey;
        private IUserkey Action2GripperKey;
        private IUserkey Action3GripperKey;
        private IUserkey SelectGripperKey;
        private ILegacyKRCInterface legacyKRCInterface;
        private IDialogService dialogservice;
        private FrameworkResourceAccessor resourceAccessor;
        /// <summary>
        /// Stays null until the bar has been built; UserkeyBarCollection uses null as the signal to
        /// build it.
        /// </summary>
        private List<IUserkeyBar> userkeyBarCollection;
        /// <summary>
        /// Shared by all three action keys. The select key gets neither condition.
        /// </summary>
        private StateCondition modeOpManualCond;
        private StateCondition deadmanSwitchCond;
        private DispatcherTimer timer;
        private IUserkeyBarProvider userkeyBarProvider;
        /// <summary>
        /// Layout objects handed to CreateKey and edited afterwards to change a key's image, text
        /// and LED.
        /// </summary>
        private LayoutedArea Action1GripperKey_View = new LayoutedArea();
        private LayoutedArea Action2GripperKey_View = new LayoutedArea();
        private LayoutedArea Action3GripperKey_View = new LayoutedArea();
        private LayoutedArea SelectGripperKey_View = new LayoutedArea();
        #endregion 

        #region Component Override Methods

        /// <summary>
        /// Initializes the component.
        /// </summary>
        public override void Initialize()
        {
            // The base component is initialized before the timer is created.
            base.Initialize();

            // The timer is only created and wired here. It starts when this bar becomes current,
            // so Initialize must have run by then. As a DispatcherTimer it ticks on the dispatcher
            // thread that created it, which lets Timer_Tick change key views directly.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(refreshTime);
            timer.Tick += Timer_Tick;
        }
        #endregion         
        #region Services properties

        /// <summary>
        /// Looks up the service on first use and caches it; throws ServiceNotFoundException if the
        /// host does not provide it. The variable getters below wrap their calls in try/catch, so
        /// there a missing service turns into a null or false result instead of an exception.
        /// </summary>
        private ILegacyKRCInterface LegacyKRCInterface
        {
            get
            {
                if (legacyKRCInterface == null)
                {
                    legacyKRCInterface = GetService(typeof(ILegacyKRCInterface)) as ILegacyKRCInterface;
                    if (legacyKRCInterface == null)
                        throw new ServiceNotFoundException("ILegacyKRCInterface");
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
                    dialogservice = GetService(typeof(IDialogService)) as IDialogService;
                    if (dialogservice == null)
                        throw new ServiceNotFoundException("IDialogService");
                }
                return dialogservice;
            }
        }
        /// <summary>
        /// Created on first use for the resource group named by dial_CaptionKey and kept
        /// afterwards; the strings for the bar title, dialog caption, confirmation text and answers
        /// all come from it.
        /// </summary>
        private IIndexedResourceAccessor ResourceAccessor
        {
            get
            {
                if (resourceAccessor == null)
                {
                    resourceAccessor = new FrameworkResourceAccessor(dial_CaptionKey, true);
                }
                return resourceAccessor;
            }
        }
        /// <summary>
        /// Folder probed for user key images. A probe name is joined with each extension below to
        /// form a file name in this folder.
        /// </summary>
        private static string UserLibFolder = @"C:\KRC\USER\WopGripper\Images";
        /// <summary>
        /// Order of the probe: for a given name, the first of these extensions whose file exists is
        /// used.
        /// </summary>
        private static string[] AvailableExtensions = new string[] { ".ico", ".png", ".bmp" };
        /// <summary>
        /// Looked up and cached on first use like the other services; InitializeGripperBarState
        /// subscribes to its bar-change event.
        /// </summary>
        public IUserkeyBarProvider UserkeyBarProvider
        {
            get
            {
                if (userkeyBarProvider == null)
                {
                    userkeyBarProvider = GetService(typeof(IUserkeyBarProvider)) as IUserkeyBarProvider;

                    if (userkeyBarProvider == null)
                    {
                        throw new ServiceNotFoundException("IUserkeyBarProvider");
                    }
                }
                return userkeyBarProvider;
            }
        }
        #endregion
        #region UserKwyBarRepository Methods
        /// <summary>
        /// gets the entire collection of userkey bars for this mode of operation.
        /// </summary>
        public IEnumerable<IUserkeyBar> UserkeyBarCollection
        {
            get
            {
                // The first access builds the bar. That talks to the controller and subscribes to
                // events, and the list is assigned only at the end. If building throws, the field
                // stays null and the next access tries again.
                if (userkeyBarCollection == null)
                {
                    CreateGripperBars();
                }
                return userkeyBarCollection;
            }
        }

        /// <summary>
        /// Tries to get the userkey bar  with the specified number.
        /// </summary>
        /// <param name="barID">The bar ID.</param>
        /// <param name="userKeyBar">The userkey bar with the specified BarID</param>
        /// <returns><c>true</c> if bar is found. Otherwise the result will be <c>false</c></returns>
        public bool TryGetUserkeyBar(string barID, out IUserkeyBar userKeyBar)
        {
            // Building may happen here too. SingleOrDefault gives the bar with the matching ID or
            // null, and would throw if two bars shared an ID; the list built here holds only one
            // bar.
            userKeyBar = (from ukb in UserkeyBarCollection where (ukb.BarID == barID) select ukb).SingleOrDefault();
            return userKeyBar != null;
        }

        #endregion UserKwyBarRepository Methods
        #region Bars methods

        /// <summary>
        /// Callback passed to CreateBar that produces the confirmation text for an action key. The
        /// resource format gets the selected gripper's name and the action's name as its first two
        /// arguments. If formatting throws, for example on a format item beyond those two, the
        /// unformatted text is returned. The select key and unknown keys get an empty string.
        /// </summary>
        private string GetBarCriticalInfo(KeyEventArgs arg)
        {
            if (arg.Key == Action1GripperKey)
            {
                string confirmFormat = ResourceAccessor.Strings[dial_ConfirmActionKey];
                try
                {
                    return string.Format(confirmFormat, GripperName, ActionName(1));
                }
                catch (Exception)
                {
                    return confirmFormat;
                }
            }
            else if (arg.Key == Action2GripperKey)
            {

                string confirmFormat = ResourceAccessor.Strings[dial_ConfirmActionKey];
                try
                {
                    return string.Format(confirmFormat, GripperName, ActionName(2));
                }
                catch (Exception)
                {
                    return confirmFormat;
                }
            }
            else if (arg.Key == Action3GripperKey)
            {
                string confirmFormat = ResourceAccessor.Strings[dial_ConfirmActionKey];
                try
                {
                    return string.Format(confirmFormat, GripperName, ActionName(3));
                }
                catch (Exception)
                {
                    return confirmFormat;

                }
            }
            return "";
        }
        /// <summary>
        /// Callback passed to CreateBar for key events. The key is matched by reference to the
        /// stored keys and IsDown is passed on; each handler acts only on the press, so releases do
        /// nothing.
        /// </summary>
        private void OnBarKeyEvent(KeyEventArgs obj)
        {
            if (obj.Key == Action1GripperKey)
            {
                OnAction1ButtonKeyEvent(obj.IsDown);
            }
            if (obj.Key == Action2GripperKey)
            {
                OnAction2ButtonKeyEvent(obj.IsDown);
            }
            if (obj.Key == Action3GripperKey)
            {
                OnAction3ButtonKeyEvent(obj.IsDown);
            }
            if (obj.Key == SelectGripperKey)
            {
                OnSelectGripperKeyButtonKeyEvent(obj.IsDown);
            }
        }
        #endregion Bars methods
        #region Get / Set KRL variables methods

        /// <summary>
        /// Controller command variable. A failed read returns null; writing null is skipped, and
        /// write errors are swallowed, so a failed command leaves no trace here.
        /// </summary>
        private int? CommandGripper
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", CommandGripper_KrlName);
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                try
                {
                    if (value != null)
                    {
                        LegacyKRCInterface.Robot.KRLVariables.SetVar("", CommandGripper_KrlName, (int)value);
                    }
                }
                catch (Exception)
                {
                }

            }
        }
        /// <summary>
        /// The selected index lives on the controller, not in a field, so each read is a round
        /// trip. The lifted ++ operator reads, increments and writes; if the read fails the result
        /// is null, and the setter then writes nothing.
        /// </summary>
        private int? GripperSelected
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", SelectedGripper_KrlName);
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                try
                {
                    if (value != null)
                    {
                        LegacyKRCInterface.Robot.KRLVariables.SetVar("", SelectedGripper_KrlName, (int)value);
                    }
                }
                catch (Exception)
                {
                }

            }
        }
        /// <summary>
        /// This getter has no try/catch, so a failed read throws into Timer_Tick, the select
        /// handler or RefreshLeds. It reads through the cached field, which the LegacyKRCInterface
        /// property fills on first use, for example when CreateGripperBars sets GripperSelected.
        /// </summary>
        private int GripperNbrConfig
        {
            get
            {
                return legacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", "X_NberGripper_Config");
            }
        }
        /// <summary>
        /// Reads the selected gripper's full name and trims the surrounding double quotes; returns
        /// null if the read fails.
        /// </summary>
        private string GripperName
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", $"X_Gripper_Name[{GripperSelected}].FullName[]").Trim('"');
                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// Same pattern as GripperName for the action's label (1 to 3); null on failure, and
        /// callers then draw a key with an empty label.
        /// </summary>
        private string ActionName(int numAction)
        {
            try
            {
                return LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", $"X_Gripper_Name[{GripperSelected}].Action{numAction}[]").Trim('"');
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Reads the image base name configured for an action; the timer compares it with
        /// memImage1..3 to notice a changed image setting.
        /// </summary>
        private string ImageName(int numAction)
        {
            try
            {
                return LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", $"X_Gripper_Name[{GripperSelected}].Image{numAction}[]").Trim('"');
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Per-gripper user permission for the first action. A failed read gives false, so
        /// RefreshKeysEnable then forces the key inactive.
        /// </summary>
        private bool UserEnableAction1
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_UserAllow_Gripper[{GripperSelected}].Action1");
                }
                catch (Exception)
                {

                }
                return false;
            }
        }

        private bool UserEnableAction2
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_UserAllow_Gripper[{GripperSelected}].Action2");
                }
                catch (Exception)
                {

                }
                return false;
            }
        }

        private bool UserEnableAction3
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_UserAllow_Gripper[{GripperSelected}].Action3");
                }
                catch (Exception)
                {

                }
                return false;
            }
        }
        /// <summary>
        /// Whether the selected gripper's type has a third action. When false, the third key is
        /// drawn blank, its LED is left alone, it is forced inactive and its press handler does
        /// nothing.
        /// </summary>
        private bool Action3Enable
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_Gripper_Type[{GripperSelected}].Action3Enable");
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// The state text loses any leading '#' and is parsed case-insensitively, so
        /// "#ACTION1_INPROGRESS" becomes Action1_InProgress. A failed read, or text matching no
        /// enum member, gives Unknown, which turns all LEDs off.
        /// </summary>
        private GripperStateType GripperState
        {
            get
            {
                try
                {
                    string state = LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", $"X_Control_Gripper[{GripperSelected}].State").TrimStart('#');
                    return (GripperStateType)Enum.Parse(typeof(GripperStateType), state, true);
                }
                catch (Exception)
                {
                }
                return GripperStateType.Unknown;
            }
        }
        /// <summary>
        /// True when the selected index is at most the configured gripper count. With a null index,
        /// the lifted comparison gives false, and so does a failed read.
        /// </summary>
        private bool ActualGripperEnable
        {
            get
            {
                try
                {
                    return GripperSelected <= legacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", "X_NberGripper_Config");
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        /// <summary>
        /// Same test as ActualGripperEnable for a given gripper number instead of the selected one.
        /// </summary>
        private bool gripperEnable(int numGripper)
        {
            try
            {
                return numGripper <= legacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", "X_NberGripper_Config");
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion Get/Set krl methods
        #region CreateBars

        private void CreateGripperBars()
        {
            // Written first so that every per-gripper read below indexes gripper 1.
            GripperSelected = 1;

            // Creates the bar with its localized title, its ID and the two callbacks that handle
            // key events and supply confirmation text.
            WopGripperBar = UserkeybarManager.CreateBar(ResourceAccessor.Strings[BarName], BarName, OnBarKeyEvent, GetBarCriticalInfo);

            // Both conditions are added to each action key: the operating mode must match T1 or
            // T2, and the drive state must contain DeadmanSwitch.
            modeOpManualCond = new StateCondition();
            modeOpManualCond.State = "KrcState.ModeOp";
            modeOpManualCond.Result = "T1|T2";

            deadmanSwitchCond = new StateCondition();
            deadmanSwitchCond.State = "KrcState.DriveState";
            deadmanSwitchCond.Result = ".*(DeadmanSwitch)+.*";

            #region 1st Key Gripper

            // GetImage also makes sure the DefaultNone entry exists, so the lookup in the else
            // branch can rely on it. With an image, the label is blanked to " "; without one, the
            // transparent default image is shown with the action name as text. The second GetImage
            // call for the same name is answered from the cache unless the file changed.
            if (GetImage(1) != null)
            {
                Action1GripperKey_View.SetImage(LayoutPosition.Center, GetImage(1));
                Action1GripperKey_View.SetText(LayoutPosition.Center, " ");
            }
            else
            {
                Action1GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                Action1GripperKey_View.SetText(LayoutPosition.Center, ActionName(1));
            }
            Action1GripperKey_View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
            // Keys are placed at positions 0 to 3 in creation order.
            Action1GripperKey = UserkeybarManager.CreateKey("Action1GripperKey", false, 0, Action1GripperKey_View, WopGripperBar);
            Action1GripperKey.ActivationConditions.StateConditions.Add(modeOpManualCond);
            Action1GripperKey.ActivationConditions.StateConditions.Add(deadmanSwitchCond);
            // The criticality flag is read here for gripper 1 and read again in RefreshKeys after
            // each gripper change. This read has no try/catch, so a failure aborts the build.
            if (LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_Critical_Action[{GripperSelected}].Action1"))
            {
                Action1GripperKey.IsCritical = true;
            }
            else
            {
                Action1GripperKey.IsCritical = false;
            }
            #endregion
            #region 2nd Key Gripper 

            if (GetImage(2) != null)
            {
                Action2GripperKey_View.SetImage(LayoutPosition.Center, GetImage(2));
                Action2GripperKey_View.SetText(LayoutPosition.Center, " ");
            }
            else
            {
                Action2GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                Action2GripperKey_View.SetText(LayoutPosition.Center, ActionName(2));
            }
            Action2GripperKey_View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);

            Action2GripperKey = UserkeybarManager.CreateKey("Action2GripperKey", false, 1, Action2GripperKey_View, WopGripperBar);
            Action2GripperKey.ActivationConditions.StateConditions.Add(modeOpManualCond);
            Action2GripperKey.ActivationConditions.StateConditions.Add(deadmanSwitchCond);

            if (LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_Critical_Action[{GripperSelected}].Action2"))
            {
                Action2GripperKey.IsCritical = true;
            }
            else
            {
                Action2GripperKey.IsCritical = false;
            }

            #endregion
            #region 3rd  Key Gripper

            // The third key is created even when the gripper type has no third action, so position
            // 2 always exists; it is then just drawn blank with no LED.
            if (Action3Enable)
            {
                if (GetImage(3) != null)
                {
                    Action3GripperKey_View.SetImage(LayoutPosition.Center, GetImage(3));
                    Action3GripperKey_View.SetText(LayoutPosition.Center, " ");
                }
                else
                {
                    Action3GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                    Action3GripperKey_View.SetText(LayoutPosition.Center, ActionName(3));
                }
                Action3GripperKey_View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
            }
            else
            {
                Action3GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                Action3GripperKey_View.SetText(LayoutPosition.Center, " ");
            }

            Action3GripperKey = UserkeybarManager.CreateKey("Action3GripperKey", false, 2, Action3GripperKey_View, WopGripperBar);
            Action3GripperKey.ActivationConditions.StateConditions.Add(modeOpManualCond);
            Action3GripperKey.ActivationConditions.StateConditions.Add(deadmanSwitchCond);

            if (LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_Critical_Action[{GripperSelected}].Action3"))
            {
                Action3GripperKey.IsCritical = true;
            }
            else
            {
                Action3GripperKey.IsCritical = false;
            }
            #endregion
            #region 4th Key Gripper

            // The select key's image is looked up by the gripper's full name only. Without an
            // image, the key shows the name as text.
            if (GetImage(4) != null)
            {
                SelectGripperKey_View.SetImage(LayoutPosition.Center, GetImage(4));
                SelectGripperKey_View.SetText(LayoutPosition.Center, " ");
            }
            else
            {
                SelectGripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                SelectGripperKey_View.SetText(LayoutPosition.Center, GripperName);
            }
            // The select key gets no activation conditions and no LED, so it can be used to switch
            // grippers whatever the mode or drive state.
            SelectGripperKey = UserkeybarManager.CreateKey("SelectGripperKey", false, 3, SelectGripperKey_View, WopGripperBar);

            // Assigned only after all four keys exist, which keeps UserkeyBarCollection from
            // returning a half-built bar.
            userkeyBarCollection = new List<IUserkeyBar>();
            userkeyBarCollection.Add(WopGripperBar);

            #endregion
            InitializeGripperBarState();
        }

        /// <summary>
        /// Brings the new bar up to date for gripper 1 and hooks bar changes. The hook is added
        /// once for each build that gets this far.
        /// </summary>
        private void InitializeGripperBarState()
        {
            SelectGripperKey_View.SetText(LayoutPosition.Center, GripperName);

            RefreshLeds();
            RefreshKeysEnable();

            UserkeyBarProvider.CurrentUserkeyBarChanged += UserkeyBarProvider_CurrentUserkeyBarChanged;
        }
        private void UserkeyBarProvider_CurrentUserkeyBarChanged(object sender, CurrentUserkeyBarChangedEventArgs e)
        {
            // The display is refreshed at once rather than on the first tick, which comes one
            // interval later; the timer then keeps polling only while this bar is on screen.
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
        #endregion CreateBars
        #region Event methods

        private void OnAction1ButtonKeyEvent(bool isPushKey)
        {
            // Acts only on the press, and only while the selected gripper lies within the
            // configured count. The command code is read from its own controller variable and then
            // written to the command variable. A failed read of that code throws here, since it is
            // not inside a try.
            if (isPushKey && this.ActualGripperEnable)
            {
                CommandGripper = LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", Cmd_Action1_KrlName);
            }
        }

        private void OnAction2ButtonKeyEvent(bool isPushKey)
        {
            if (isPushKey && ActualGripperEnable)
            {
                CommandGripper = LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", Cmd_Action2_KrlName);
            }
        }

        private void OnAction3ButtonKeyEvent(bool isPushKey)
        {
            // The third action also needs the gripper type to enable it, so a press on a blank
            // third key does nothing.
            if (isPushKey && Action3Enable && ActualGripperEnable)
            {
                CommandGripper = LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", Cmd_Action3_KrlName);
            }
        }
      
        private void OnSelectGripperKeyButtonKeyEvent(bool isPushKey)
        {
            // Cycles forward and wraps. With 3 grippers configured, 1 goes to 2, 2 goes to 3, and
            // 3 goes back to 1. Nothing happens when no gripper is configured.
            if (isPushKey && GripperNbrConfig > 0)
            {
                if (GripperSelected >= GripperNbrConfig)
                {
                    GripperSelected = 1;
                }
                else
                {
                    GripperSelected++;
                }
                //Check the first gripper enable, if no, test the other
                int count = 1;
                // Runs only if the new selection still tests as not enabled, as after failed reads
                // that leave the index null. It tries again at most GripperNbrConfig times, then
                // falls back to gripper 1.
                while (!ActualGripperEnable)
                {
                    if (GripperSelected >= GripperNbrConfig)
                    {
                        GripperSelected = 1;
                    }
                    else
                    {
                        GripperSelected++;
                    }
                    if (count >= GripperNbrConfig)
                    {
                        GripperSelected = 1;
                        break;
                    }
                    count++;
                }
                // Keys are redrawn for the new gripper first, then LEDs and key enablement are set
                // from that gripper's state and permissions.
                RefreshKeys();
                RefreshLeds();
                RefreshKeysEnable();
            }
        }

        /// <summary>
        /// Shows a modal question box with a confirm answer and a cancel answer. The dialog service
        /// gets the selected index, the gripper name and the action name as arguments for the
        /// message. It returns true only for the confirm answer; cancel or any other key returns
        /// false.
        /// </summary>
        bool ConfirmAction(int numAction)
        {
            string head = ResourceAccessor.Strings[dial_CaptionKey];
            string message = ResourceAccessor.Strings[dial_ConfirmActionKey];
            string answ1 = ResourceAccessor.Strings[Answ_ConfirmActionKey];
            string answ2 = ResourceAccessor.Strings[Answ_Cancel];

            DialogAnswer[] buttonsMessageBoxArray = { new DialogAnswer("_Reponse1", answ1),
                                                      new DialogAnswer("_Reponse2", answ2) };

            DialogAnswer answer = DialogService.ModalMessageBox(ResourceAccessor, head, MessageBoxSymbol.Question, buttonsMessageBoxArray,
                                                                message, GripperSelected, GripperName, ActionName(numAction));

            switch (answer.Key)
            {
                case "_Reponse1":
                    {
                        return true;
                    }
                case "_Reponse2":
                    {
                        return false;
                    }
                default:
                    {
                        return false;
                    }
            }

        }
        #endregion
        #region Common
        /// <summary>
        /// Static image cache shared by every instance, keyed by probe name (a file base name
        /// without folder or extension). The DefaultNone entry holds the transparent image used for
        /// blank keys.
        /// </summary>
        static Dictionary<string, imageData> BdImages;
        private const string DefaultNone = "DefaultNone";

        /// <summary>
        /// LastLoading holds the file write time of the loaded image, which AddOrUpdate compares to
        /// decide on a reload. The DefaultNone entry uses DateTime.MaxValue, which no write time
        /// can exceed, so AddOrUpdate never reloads it.
        /// </summary>
        private class imageData
        {
            public BitmapImage Image { get; set; }
            public string FullPath { get; set; }
            public DateTime LastLoading { get; set; }
        }

        /// <summary>
        /// Tries up to three probe names in order and returns the first cached image found, or
        /// null. For an action key they are the configured image name, then gripper_action, then
        /// the action name. For gripper "G" with action "Open" and an empty image name, the probes
        /// are "", then "G_Open", then "Open". A disabled gripper gets the transparent image, which
        /// is not null, so callers blank the text as well.
        /// </summary>
        private static BitmapImage GetImage(string gripperName, string actionName, string imageAction, bool gripperEnable, int numAction)
        {
            string imageActionPath = " ";
            string imageActionPathSecondary = " ";
            string actionNamePath = " ";

            if (BdImages == null)
            {
                BdImages = new Dictionary<string, imageData>();
            }
            // Created on the first call of any kind, which is why the key-drawing code can use
            // BdImages[DefaultNone] right after calling GetImage.
            if (!BdImages.ContainsKey(DefaultNone))
            {
                imageData none = new imageData();
                none.FullPath = DefaultNone;
                none.Image = new BitmapImage(new Uri("pack://application:,,,/BelneVel.WopGripper.SmartHmi;component/Resources/Images/Transparent.png"));
                none.LastLoading = DateTime.MaxValue;
                BdImages.Add(DefaultNone, none);
            }
            if (!gripperEnable)
            {
                return BdImages[DefaultNone].Image;
            }
            // The select key has no action: its first and third probe names stay " ", so the
            // gripper's full name is effectively its only probe.
            if (numAction == 4)
            {
                // Null becomes "" because the name is used as a BdImages key, which cannot be null;
                // the file probe then builds a path from the extension alone.
                imageActionPathSecondary = gripperName ?? "";
                actionNamePath = " ";
            }
            else
            {
                imageActionPath = imageAction ?? "";
                imageActionPathSecondary = gripperName + "_" + actionName;
                actionNamePath = actionName ?? "";
            }

            if (CheckExistAndLoad(imageActionPath))
            {
                return BdImages[imageActionPath].Image;
            }

            if (CheckExistAndLoad(imageActionPathSecondary))
            {
                return BdImages[imageActionPathSecondary].Image;
            }

            if (CheckExistAndLoad(actionNamePath))
            {
                return BdImages[actionNamePath].Image;
            }

            return null;
        }
        /// <summary>
        /// Reads the selected gripper's names and passes them, with the selected gripper's enabled
        /// state, to the static lookup. These reads have no try/catch, so a failed read throws out
        /// of GetImage and aborts the redraw that called it.
        /// </summary>
        private BitmapImage GetImage(int numAction)
        {
            string imageName = " ";
            string actionName = " ";
            string gripperName = " ";
            if (numAction != 4)
            {
                imageName = LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", $"X_Gripper_Name[{GripperSelected}].Image{numAction}[]").Trim('"');
                actionName = LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", $"X_Gripper_Name[{GripperSelected}].Action{numAction}[]").Trim('"');
            }
            gripperName = LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>("", $"X_Gripper_Name[{GripperSelected}].FullName[]").Trim('"');

            // For key 4 only FullName is read; the action and image names stay " ".
            return GetImage(gripperName, actionName, imageName, ActualGripperEnable, numAction);
        }

        /// <summary>
        /// The probe paths are built lazily, and FirstOrDefault stops at the first file that
        /// exists, in the order .ico, .png, .bmp. A hit loads or refreshes the cache entry. A miss
        /// removes any cached entry for the name, so an image deleted from the folder disappears on
        /// the next lookup. The result says whether the name now has a cache entry.
        /// </summary>
        private static bool CheckExistAndLoad(string key)
        {
            bool ret = false;
            var paths = AvailableExtensions.Select(ext => Path.Combine(UserLibFolder, key + ext));
            string mainPath = paths.FirstOrDefault(path => File.Exists(path));

            if (mainPath != null)
            {
                AddOrUpdate(key, mainPath);
                ret = true;
            }
            else
            {
                if (BdImages.ContainsKey(key))
                {
                    BdImages.Remove(key);
                }
            }
            return ret;
        }
        /// <summary>
        /// A new name is loaded at once. A cached name is reloaded only if the file's write time is
        /// later than the stored one, so replacing an image file with a newer one is picked up on
        /// the next lookup.
        /// </summary>
        private static void AddOrUpdate(string key, string imagePath)
        {
            if (!BdImages.ContainsKey(key))
            {
                imageData item = new imageData();
                item.FullPath = imagePath;
                item.LastLoading = File.GetLastWriteTime(imagePath);
                item.Image = LoadAndInitBitmapImage(imagePath);
                BdImages.Add(key, item);
            }
            else
            {
                imageData item = BdImages[key];

                DateTime lastLoading = File.GetLastWriteTime(imagePath);
                if (item.LastLoading < lastLoading)
                {
                    BdImages[key].Image = LoadAndInitBitmapImage(imagePath);
                    BdImages[key].LastLoading = lastLoading;
                }
            }
        }
        /// <summary>
        /// With BitmapCacheOption.OnLoad the image is fully decoded during EndInit, so the stream
        /// can be closed by the using block and the file is not kept locked, which allows it to be
        /// replaced while the HMI runs.
        /// </summary>
        private static BitmapImage LoadAndInitBitmapImage(string imagePath)
        {
            BitmapImage image = new BitmapImage();
            using (var stream = File.OpenRead(imagePath))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            return image;
        }
        #endregion Common
        #region Timer statuskey
        private void Timer_Tick(object sender, EventArgs e)
        {
            // With no gripper configured (else branch below), the keys are cleared once.
            if (GripperNbrConfig > 0)
            {
                // The selected gripper is no longer within the configured count, for example after
                // the count was lowered. Same bounded search as the select key, then a full redraw
                // for the new selection.
                if (!(ActualGripperEnable))
                {
                    //Check the first gripper enable, if no, test the other
                    int count = 1;
                    while (!(ActualGripperEnable))
                    {
                        if (GripperSelected >= GripperNbrConfig)
                        {
                            GripperSelected = 1;
                        }
                        else { GripperSelected++; }
                        if (count >= GripperNbrConfig)
                        {
                            GripperSelected = 1;
                            break;
                        }
                        count++;

                    }
                    RefreshKeys();
                    RefreshLeds();
                    RefreshKeysEnable();
                }

                else
                {
                    // Coming back from the no-gripper state, the blanked keys are redrawn in full
                    // once before the normal change checks.
                    if (clearDone)
                    {
                        this.RefreshKeys();
                        clearDone = false;
                    }

                    // Redraws only when the action name or image name differs from what was last
                    // drawn. The memory is stored as "" for a null read so the next Equals call
                    // has a non-null instance.
                    if (!memNameAction1.Equals(ActionName(1), StringComparison.InvariantCultureIgnoreCase)
                    || !memImage1.Equals(ImageName(1), StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (GetImage(1) != null)
                        {
                            Action1GripperKey_View.SetImage(LayoutPosition.Center, GetImage(1));
                            Action1GripperKey_View.SetText(LayoutPosition.Center, " ");
                        }
                        else
                        {
                            Action1GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                            Action1GripperKey_View.SetText(LayoutPosition.Center, ActionName(1));
                        }
                        memNameAction1 = ActionName(1) ?? "";
                        memImage1 = ImageName(1) ?? "";
                    }

                    if (!memNameAction2.Equals(ActionName(2), StringComparison.InvariantCultureIgnoreCase)
                    || !memImage2.Equals(ImageName(2), StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (GetImage(2) != null)
                        {
                            Action2GripperKey_View.SetImage(LayoutPosition.Center, GetImage(2));
                            Action2GripperKey_View.SetText(LayoutPosition.Center, " ");
                        }
                        else
                        {
                            Action2GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                            Action2GripperKey_View.SetText(LayoutPosition.Center, ActionName(2));
                        }
                        memImage2 = ImageName(2) ?? "";
                        memNameAction2 = ActionName(2) ?? "";
                    }

                    // Resetting Action3Cleared here lets a later switch to a type without a third
                    // action blank that key again.
                    if (Action3Enable)
                    {
                        if (!memNameAction3.Equals(ActionName(3), StringComparison.InvariantCultureIgnoreCase)
                        || !memImage3.Equals(ImageName(3), StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (GetImage(3) != null)
                            {
                                Action3GripperKey_View.SetImage(LayoutPosition.Center, GetImage(3));
                                Action3GripperKey_View.SetText(LayoutPosition.Center, " ");
                            }
                            else
                            {
                                Action3GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                                Action3GripperKey_View.SetText(LayoutPosition.Center, ActionName(3));
                            }
                            memImage3 = ImageName(3) ?? "";
                            memNameAction3 = ActionName(3) ?? "";
                            Action3Displayed = true;
                        }
                        Action3Cleared = false;
                    }

                    // Blanks the third key once when its action is not available; later ticks skip
                    // this until the action has been enabled again.
                    if (!Action3Enable && !Action3Cleared)
                    {
                        Action3GripperKey.View.ClearAll();
                        Action3GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                        Action3GripperKey_View.SetText(LayoutPosition.Center, " ");
                        Action3Cleared = true;
                        Action3Displayed = false;
                    }

                    // The select key is compared by gripper name only, so a new image file for an
                    // unchanged name shows up only on a full redraw.
                    if (!memNameGrip.Equals(GripperName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (GetImage(4) != null)
                        {
                            SelectGripperKey_View.SetText(LayoutPosition.Center, " ");
                            SelectGripperKey_View.SetImage(LayoutPosition.Center, this.GetImage(4));
                        }
                        else
                        {
                            SelectGripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                            SelectGripperKey_View.SetText(LayoutPosition.Center, GripperName);
                        }
                        memNameGrip = GripperName ?? "";
                    }
                    // LEDs and key enablement are refreshed on every tick, whether or not any name
                    // changed.
                    RefreshLeds();
                    RefreshKeysEnable();
                }
            }
            else
            {
                if (!clearDone)
                {
                    clearDone = true;

                    this.Action1GripperKey.View.ClearAll();
                    this.Action2GripperKey.View.ClearAll();
                    this.Action3GripperKey.View.ClearAll();
                    this.SelectGripperKey.View.ClearAll();
                    // Resets the selection to gripper 1 so that counting starts at 1 once grippers
                    // are configured again; the select key shows "0" meanwhile.
                    GripperSelected = 1;

                    Action1GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                    Action1GripperKey_View.SetText(LayoutPosition.Center, " ");

                    Action2GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                    Action2GripperKey_View.SetText(LayoutPosition.Center, " ");

                    Action3GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                    Action3GripperKey_View.SetText(LayoutPosition.Center, " ");

                    SelectGripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                    SelectGripperKey_View.SetText(LayoutPosition.Center, "0");

                }
            }
        }
        /// <summary>
        /// Redraws all four keys for the current selection whether or not anything changed. It does
        /// not update the memName/memImage fields, so the next tick may draw keys whose names
        /// differ from that memory once more.
        /// </summary>
        private void RefreshKeys()
        {
            Action1GripperKey.View.ClearAll();
            Action2GripperKey.View.ClearAll();
            Action3GripperKey.View.ClearAll();
            Action1GripperKey.View.ClearAll();
            SelectGripperKey.View.ClearAll();

            if (GetImage(1) != null)
            {
                Action1GripperKey_View.SetImage(LayoutPosition.Center, GetImage(1));
                Action1GripperKey_View.SetText(LayoutPosition.Center, " ");
            }
            else
            {
                Action1GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                Action1GripperKey_View.SetText(LayoutPosition.Center, ActionName(1));
            }


            if (GetImage(2) != null)
            {
                Action2GripperKey_View.SetText(LayoutPosition.Center, " ");
                Action2GripperKey_View.SetImage(LayoutPosition.Center, GetImage(2));

            }
            else
            {
                Action2GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                Action2GripperKey_View.SetText(LayoutPosition.Center, ActionName(2));
            }
            if (Action3Enable)
            {
                if (GetImage(3) != null)
                {
                    Action3GripperKey_View.SetText(LayoutPosition.Center, " ");
                    Action3GripperKey_View.SetImage(LayoutPosition.Center, GetImage(3));

                }
                else
                {
                    Action3GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                    Action3GripperKey_View.SetText(LayoutPosition.Center, ActionName(3));
                }

            }
            else
            {
                Action3GripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                Action3GripperKey_View.SetText(LayoutPosition.Center, " ");
            }
            // When the selected gripper is outside the configured count, the select key shows "0"
            // as text.
            if (!(ActualGripperEnable))
            {
                SelectGripperKey_View.SetText(LayoutPosition.Center, "0");

            }
            else
            {
                if (GetImage(4) != null)
                {
                    SelectGripperKey_View.SetText(LayoutPosition.Center, " ");
                    SelectGripperKey_View.SetImage(LayoutPosition.Center, GetImage(4));
                }
                else
                {
                    SelectGripperKey_View.SetImage(LayoutPosition.Center, BdImages[DefaultNone].Image);
                    SelectGripperKey_View.SetText(LayoutPosition.Center, GripperName);
                }
            }
            // Criticality is re-read for the current selection, so a gripper switch also changes
            // which actions count as critical. These reads have no try/catch, so a failure aborts
            // the redraw.
            if (LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_Critical_Action[{GripperSelected}].Action1"))
            {
                Action1GripperKey.IsCritical = true;
            }
            else
            {
                Action1GripperKey.IsCritical = false;
            }
            if (LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_Critical_Action[{GripperSelected}].Action2"))
            {
                Action2GripperKey.IsCritical = true;
            }
            else
            {
                Action2GripperKey.IsCritical = false;
            }
            if (LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", $"X_Critical_Action[{GripperSelected}].Action3"))
            {
                Action3GripperKey.IsCritical = true;
            }
            else
            {
                Action3GripperKey.IsCritical = false;
            }
        }


        /// <summary>
        /// At most one action LED is lit (none for Unknown): green when done, in-progress while
        /// running, red on fault. Key 3's LED is touched only when the gripper type enables it.
        /// Nothing changes when no gripper is configured.
        /// </summary>
        private void RefreshLeds()
        {
            if (GripperNbrConfig > 0)
            {
                // The state is read once, so all three LEDs reflect the same value. A failed read
                // gives Unknown and every LED is switched off.
                GripperStateType gripState = GripperState;
                switch (gripState)
                {
                    case GripperStateType.Action1:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Success, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                        }
                        break;
                    case GripperStateType.Action2:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Success, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                        }
                        break;
                    case GripperStateType.Action3:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Success, LedSize.Normal);
                        }
                        break;
                    case GripperStateType.Action1_InProgress:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.InProgress, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);

                        }
                        break;
                    case GripperStateType.Action2_InProgress:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.InProgress, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                        }
                        break;
                    case GripperStateType.Action3_InProgress:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.InProgress, LedSize.Normal);
                        }
                        break;
                    case GripperStateType.Action1_InFault:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Error, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                        }
                        break;
                    case GripperStateType.Action2_InFault:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Error, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                        }
                        break;
                    case GripperStateType.Action3_InFault:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Error, LedSize.Normal);
                        }
                        break;
                    case GripperStateType.Unknown:
                        {
                            Action1GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            Action2GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                            if (Action3Enable) Action3GripperKey.View.SetLed(LayoutPosition.BottomRight, LedType.Off, LedSize.Normal);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// A null ActivationForced clears any forced value, and false forces the key inactive. Each
        /// action key is forced inactive when the user permission is missing or its read fails; the
        /// third key also needs the gripper type to enable it. The select key is never forced.
        /// </summary>
        private void RefreshKeysEnable()
        {
            if (this.UserEnableAction1)
            {
                Action1GripperKey.ActivationConditions.ActivationForced = null;
            }
            else
            {
                Action1GripperKey.ActivationConditions.ActivationForced = false;
            }

            if (UserEnableAction2)
            {
                Action2GripperKey.ActivationConditions.ActivationForced = null;
            }
            else
            {
                Action2GripperKey.ActivationConditions.ActivationForced = false;
            }

            if (UserEnableAction3 && Action3Enable)
            {
                Action3GripperKey.ActivationConditions.ActivationForced = null;
            }
            else
            {
                Action3GripperKey.ActivationConditions.ActivationForced = false;
            }
        }
    }
    #endregion Timer statuskey
}
