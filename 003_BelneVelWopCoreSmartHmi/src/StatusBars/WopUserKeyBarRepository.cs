using System.Collections.Generic;
using System.Linq;
using BelneVel.Common.ApplicationServices.UserkeyBar;

using Ade.Components.Design;
using System;
using BelneVel.Common.ApplicationServices.UserkeyBar.Implementation;
using System.ComponentModel;
using BelneVel.Common.ApplicationServices.GlobalState;
using BelneVel.SmartHMI.LegacySupport;
using Ade.Components;
using BelneVel.WopCore.SmartHmi.Utils;
using Ade.ObjectStore;
using BelneVel.KRCModel.Robot;
using BelneVel.WopCore.SmartHmi.LicenseCore;

namespace BelneVel.WopCore.SmartHmi.StatusBars
{
    /// <summary>
    /// Repository for the userkey bar of the smartHMI.
    /// </summary>
    /// <remarks>
    /// The repository provides all available bars for the smartHMI system. Each bar can hold several keys.
    /// </remarks>
    /// <seealso cref="IUserkeyBarRepository"/>
    public class WopUserKeyBarRepository : AdeComponent, IUserkeyBarRepository
    {
        #region Variables
        /// <summary>
        ///     <see cref="IUserkeyBarProvider"/> instance
        /// </summary>
        private IUserkeyBarProvider userkeyBarProvider;
        /// <summary>
        /// <see cref="ILegacyKRCInterface"/> instance
        /// </summary>
        private ILegacyKRCInterface legacyKRCInterface;
        
        /// <summary>
        /// a collection of all Userkey-Bars provided by this repository
        /// </summary>
        private List<IUserkeyBar> userkeyBarCollection;
        #endregion
        #region WopBar



        /// <summary>
        /// KRL variable on the controller read for the general motion permission; the value shown
        /// by the key's orange or green LED.
        /// </summary>
        private const string GeneralMoveRobot_KrlName = "M_MoveRobot_Ok";
        /// <summary>
        /// KRL variable on the controller that the side key writes; true disables the motion stop
        /// function.
        /// </summary>
        private const string DisableMoveRobot_KrlName = "Sk_Disable_MoveRobot";
        private IUserkeyBar WopCoreBar;
        private IUserkey WopCore_MoveEnableKey;
        #endregion
        #region Implementation of Userkey Bars



        public WopUserKeyBarRepository()
        {
        }
               
        /// <summary>
        /// Initializes the <see cref="WopUserKeyBarRepository"/>
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The log book entries of the key bar (201/202) go to the controller model the host hands over.
            LogBuchHelper.Initialize(GetService(typeof(BelneVel.KRCModel.IKRCModel)) as BelneVel.KRCModel.IKRCModel);

            ComponentFramework.Terminating += ComponentFramework_Terminating;
            ComponentFramework.StartupCompleted += ComponentFramework_StartupCompleted;
        }

        private void ComponentFramework_StartupCompleted(object sender, EventArgs e)
        {
        }

        private void ComponentFramework_Terminating(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        ///     Gets the IUserkeyBarProvider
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

        /// <summary>
        ///     Gets the ILegacyKRCInterface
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

        private void OnWopCoreBarKeyEvent(KeyEventArgs args)
        {
            if (args.Key == WopCore_MoveEnableKey)
            {
                // The key state follows the press: true while the key is held down, false when it
                // is released.
                DisableWopCoreStopRobot = args.IsDown;
                SetMoveEnableKeyStatus();
            }
        }

        private string GetWopCoreBarCriticalInfo(KeyEventArgs args)
        {
            return "GetCriticalInfo";
        }
        // Operator switch for motion robot, prevent boot issue
        private bool? DisableWopCoreStopRobot
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", DisableMoveRobot_KrlName); 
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
                    // A null value writes nothing; write errors are swallowed, so the variable may
                    // keep its old value without any notice.
                    if (value.HasValue)
                    {
                        LegacyKRCInterface.Robot.KRLVariables.SetVar("", DisableMoveRobot_KrlName, value.Value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        // General move authorization 
        private bool? M_MoveRobot_Ok
        {
            get
            {
                try
                {
                    return LegacyKRCInterface.Robot.KRLVariables.ShowVar<bool>("", GeneralMoveRobot_KrlName);
                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        private void SetMoveEnableKeyStatus(bool silentMode = false)
        {
            // A variable that could not be read (the getters return null) counts as false.
            bool disableWop = DisableWopCoreStopRobot ?? false;
            bool mMoveRobot = M_MoveRobot_Ok ?? false;
            if (disableWop)
            {
                WopCore_MoveEnableKey.View.SetLed(LayoutPosition.CenterRight, LedType.Red);
                LogBuchHelper.ShowInfo("WopCore", 201, "StopMoveRobotFctDisabled"); 
                // While the stop function is disabled, the program override is capped at 10, which
                // is lower than the licence cap of 30.
                if (LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", "$OV_PRO") > 10)
                {
                    LegacyKRCInterface.Robot.KRLVariables.SetVar("", "$OV_PRO", 10);
                }
            }
            else
            {
                if (!disableWop && !mMoveRobot)
                    // Light orange !!
                    WopCore_MoveEnableKey.View.SetLed(LayoutPosition.CenterRight, LedType.Orange);
                if (!disableWop && mMoveRobot)
                {
                    WopCore_MoveEnableKey.View.SetLed(LayoutPosition.CenterRight, LedType.Green);
                    // Silent mode only suppresses the "enabled" logbook entry; the initial call
                    // from CreateBars uses it so startup does not log.
                    if (!silentMode)
                    {
                        LogBuchHelper.ShowInfo("WopCore", 202, "StopMoveRobotFctEnabled");
                    }
                }
            }
        }
        #endregion

        #region Implementation of IUserkeyBarRepository collection
        /// <summary>
        /// gets all bars which are configured for a productive environment
        /// </summary>
        public IEnumerable<IUserkeyBar> UserkeyBarCollection
        {
            get
            {
                if (userkeyBarCollection == null)
                {
                    CreateBars();
                }
                return userkeyBarCollection;
            }
        }
        #endregion

        #region Implementation of IUserkeyBarRepository
        /// <summary>
        /// Try to get a userkey bar.
        /// </summary>
        /// <param name="barID">The unique ID of the bar</param>
        /// <param name="userKeyBar">The bar with the given id or null if the id is unknown</param>
        /// <returns>true if the bar with the given id was found.</returns>
        public bool TryGetUserkeyBar(string barID, out IUserkeyBar userKeyBar)
        {
            // SingleOrDefault throws if two bars share an ID; this repository currently holds only
            // one bar.
            userKeyBar = this.UserkeyBarCollection.SingleOrDefault(ukb => ukb.BarID == barID);
            return userKeyBar != null;
        }
        #endregion
        #region private methods
        private void CreateBars()
        {
            WopCoreBar = UserkeybarManager.CreateBar("WopCore", "WopCoreBar", OnWopCoreBarKeyEvent, GetWopCoreBarCriticalInfo);

            var upperMiddle1Area = new LayoutedArea();
            upperMiddle1Area.SetImage(LayoutPosition.Left, new Uri("pack://application:,,,/BelneVel.WopCore.SmartHmi;component/Resources/MoveEnable.png"));
            upperMiddle1Area.SetLed(LayoutPosition.CenterRight, LedType.Green);
            // The LED starts green; SetMoveEnableKeyStatus then sets it from the live controller
            // values.
            WopCore_MoveEnableKey = UserkeybarManager.CreateKey("MoveEnableKey", false, 0, upperMiddle1Area, WopCoreBar);


            // Both conditions must hold before the key is active: T1 mode, and a drive state that
            // contains DeadmanSwitch, which is matched as a regular expression.
            var condition1 = new StateCondition
            {
                State = "KrcState.ModeOp",
                Result = "T1"
            };
            var condition2 = new StateCondition
            {
                State = "KrcState.DriveState",
                Result = ".*(DeadmanSwitch)+.*"
            };

            // When to activate Wop Key
            WopCore_MoveEnableKey.ActivationConditions.StateConditions.Add(condition1);
            WopCore_MoveEnableKey.ActivationConditions.StateConditions.Add(condition2);

            // Get Datas and sets status
            SetMoveEnableKeyStatus(true);
            
            userkeyBarCollection = new List<IUserkeyBar>();
            userkeyBarCollection.Add(WopCoreBar);
        }        
        #endregion
    }
}
