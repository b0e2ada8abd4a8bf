/*
 * Runs the licence check of the smartHMI option and shows its state to the operator. When startup
 * completes it makes sure the licence folder exists, initializes the licence manager and starts a
 * timer that opens the licence view when options are invalid. After a licence check, the
 * validation step and product key are updated, override limiting in test modes is switched on or
 * off, and one state message is kept per unlicensed option. Removable drives are watched for
 * licence files, which are searched on a worker thread and handed to the licence manager for
 * import.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;


using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Common.Tracing;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ViewModel;

using Ade.Components;
using Ade.Components.Design;

using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Messages;

using WopCore.Contracts;

using BelneVel.WopCore.SmartHmi.HelperClass;
using BelneVel.WopCore.SmartHmi.LicenseCore;
using BelneVel.WopCore.SmartHmi.Utils;
using System.Threading.Tasks;
using System.IO.Compression;

namespace BelneVel.WopCore.SmartHmi.ViewModels
{
    /// <summary>
    /// Registers this view model as the ILicenseCoreProvider service, so other components reach the
    /// licence manager through it.
    /// </summary>
    [AdeComponentService(typeof(global::WopCore.Contracts.ILicenseCoreProvider))]
    public class WopLicenseViewModel : ViewModelBase, ILicenseCoreProvider
    {
        public readonly PrettyTraceSource trace = TraceSourceFactory.GetSource("Wop.Licence");

        public WopLicenseViewModel() : base("WOPCORE", true) { }

        // Watcher
        private DriveWatcher driveWatcher;

        // LicenceManager
        internal LicenseCoreManager LicenseManager;

        #region Properties

        // LicenseResult
        private LicenseResult licenseResult;
        /// <summary>
        /// Holds the result of the latest licence check; LicenseCheck and DisplayScreen_Tick copy
        /// it from the licence manager.
        /// </summary>
        public LicenseResult LicenseResult
        {
            get { return licenseResult; }
            set
            {
                if (licenseResult != value)
                {
                    licenseResult = value;
                    // Dispatcher.Invoke lets any thread set the property, and it blocks until the
                    // notification has run on the UI thread. The event is raised only when the
                    // reference changes.
                    Application.Current.Dispatcher.Invoke(() => FirePropertyChanged(nameof(LicenseResult)));
                }
            }
        }

        // LicenseValidationStep
        public enum LicenseValidationStepEnum
        {
            A_ProductKeyRequired,
            B_LicenceValidated
        }

        private LicenseValidationStepEnum licenseValidationStep = LicenseValidationStepEnum.A_ProductKeyRequired;
        public LicenseValidationStepEnum LicenseValidationStep
        {
            get { return licenseValidationStep; }
            set
            {
                // Unlike the other properties, this one raises a change notification on every set,
                // even when the value is the same.
                licenseValidationStep = value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    FirePropertyChanged(nameof(LicenseValidationStep));

                });
            }
        }

        // ProductKey
        private string productKey;
        public string ProductKey
        {
            get { return productKey; }
            set
            {
                if (productKey != value)
                {
                    productKey = value;
                    Application.Current.Dispatcher.Invoke(() => FirePropertyChanged(nameof(ProductKey)));
                }
            }
        }

        /// <summary>
        /// Default countdown used to wait before quitting the view
        /// </summary>
        public TimeSpan TimeBeforeCanClose { get; set; }

        /// <summary>
        /// Time span that tell the user how much he has to wait before quitting the view
        /// </summary>
        public TimeSpan CountDownBeforeCanClose { get; set; }

        /// <summary>
        /// Timer that update countdown before user can close the license window
        /// </summary>
        public DispatcherTimer CanCloseTimer { get; set; }

        /// <summary>
        /// Getter to check if user can close the view
        /// </summary>
        public bool CanClose
        {
            get
            {
                // With the 5-second default from Initialize, five ticks take the countdown from 5
                // to 0, and only then does this return true.
                if (CountDownBeforeCanClose.TotalSeconds == 0) 
                    return true;
                return false; ;
            }

        }
        #endregion

        #region Timer

        private void CanCloseTimer_Tick(object sender, EventArgs e)
        {
            // The check keeps the countdown from going below zero once it has run out; the timer
            // keeps ticking and keeps notifying.
            if (CountDownBeforeCanClose.TotalSeconds > 0)
            {
                CountDownBeforeCanClose -= TimeSpan.FromSeconds(1);
            }

            FirePropertyChanged(nameof(CountDownBeforeCanClose));
            FirePropertyChanged(nameof(CanClose));
        }

        /// <summary>
        /// Reset timer when menu changed
        /// </summary>
        private void ResetCountDown()
        {
            // Called from RefreshAllLicense when options are invalid, so the licence view cannot
            // be closed for the next TimeBeforeCanClose seconds.
            CountDownBeforeCanClose = TimeBeforeCanClose;
        }
        #endregion

        public DispatcherTimer DisplayScreenTimer { get; set; }
        private void DisplayScreen_Tick(object sender, EventArgs e)
        {
            // Until the licence manager is initialized the timer keeps its 3-second interval and
            // retries on every tick.
            if (!LicenseManager.IsInitialized) return;
            if (DisplayScreenTimer.Interval.TotalMinutes < 15)
            {
                // After the first real check the interval becomes 15 minutes, so each later
                // restart of the timer waits that long before the next check.
                DisplayScreenTimer.Interval = TimeSpan.FromMinutes(15);
            }
            #region Pop Up License screen
            LicenseResult = LicenseManager.LicenseResult;
            // The timer stops after one check; OnDisconnecting restarts it.
            DisplayScreenTimer.Stop();
            // pop Up License screen
            if (LicenseResult.AnyOptionsIsNotValid && !IsConnected && !LicenseManager.IsOffce)
            {
                // The licence view opens only when some option is invalid, this view model is not
                // connected and the robot is not an office one.
                Application.Current.Dispatcher.Invoke(() => OpenScreen());
            }
            #endregion
        }

        public const string VIEW_SYSTEMNAME_CONFIG = "WopCore";
        private void OpenScreen()
        {
            // Builds a ViewManager.OpenView command whose only argument names the view "WopCore",
            // attaches it to this component and runs it.
            var co = new BelneVel.Common.ApplicationServices.Commands.CommandCall
            {
                CommandName = "ViewManager.OpenView",
                Arguments = new BelneVel.Common.ApplicationServices.Commands.CommandCallArgument[]{
                                                     new BelneVel.Common.ApplicationServices.Commands.CommandCallArgument
                                                        {
                                                            Name = "ViewName",
                                                            ValueString = VIEW_SYSTEMNAME_CONFIG
                                                        }
                }
            };
            co.Attach(this);
            co.Execute(null);
        }

        #region Overloads ViewModelBase
       
        public override void Initialize()
        {
            try
            {
                // The licence manager is built on this component's site, so base.Initialize must
                // run first.
                base.Initialize();
                // The licence messages (204/205) go to the controller model the host hands over.
                LogBuchHelper.Initialize(GetService(typeof(BelneVel.KRCModel.IKRCModel)) as BelneVel.KRCModel.IKRCModel);
                LicenseManager = new LicenseCoreManager(Site, LICENSE_FOLDER_PATH);

                ComponentFramework.Terminating += ComponentFramework_Terminating;
                ComponentFramework.StartupCompleted += ComponentFramework_StartupCompleted;


                // No robot events are subscribed yet, so the first RegisterSurveillance call will
                // subscribe.
                isOverrideChangeRegistered = false;

                // USB detection
                driveWatcher = new DriveWatcher();
                driveWatcher.NewDriveDetected += DriveWatcher_NewDriveDetected;

                // Affichage Screen timer
                TimeBeforeCanClose = TimeSpan.FromSeconds(5);
                CountDownBeforeCanClose = TimeSpan.Zero;
                CanCloseTimer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromSeconds(1)
                };
                CanCloseTimer.Tick += CanCloseTimer_Tick;
                // The close countdown timer runs from here on, but the countdown only starts
                // moving once ResetCountDown gives it a value.
                CanCloseTimer.Start();

                // This timer is only created here. ComponentFramework_StartupCompleted starts it
                // after the licence manager is initialized.
                DisplayScreenTimer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromSeconds(3)
                };
                DisplayScreenTimer.Tick += DisplayScreen_Tick;
            }
            catch (Exception ex)
            {
                trace.WriteException(ex, true);
                // The exception is traced before it is thrown again, so a failed initialization
                // still stops the component.
                throw ex;
            }
        }

        private void ComponentFramework_StartupCompleted(object sender, EventArgs e)
        {
            // The folder must exist before the licence manager initializes and before
            // OnCancelLicense lists its files.
            EnsureLicenseFolder();
            LicenseManager.Initialize();

            #region Affichae Pop up
            DisplayScreenTimer.Start();
            #endregion
        }

        private void ComponentFramework_Terminating(object sender, CancelEventArgs e)
        {

        }

        protected override void OnConnected()
        {
            base.OnConnected();
            // Each connection runs a full licence check and may start USB watching.
            RefreshAllLicense();
        }

        protected override void OnDisconnecting()
        {
            // USB watching stops while the view model is disconnected, and the pop-up timer starts
            // again so the licence view can reappear.
            driveWatcher.Stop();
            DisplayScreenTimer.Start();
            base.OnDisconnecting();            
        }

        /// <summary>
        /// Check license et surveillance USB
        /// </summary>
        internal void RefreshAllLicense()
        {
            LicenseCheck();
            // The countdown is reset only when the licence view should stay open for a while, that
            // is, with invalid options on a robot that is not an office one.
            if (LicenseResult.AnyOptionsIsNotValid && !LicenseManager.IsOffce)
            {
                ResetCountDown();
            }
            // Watch USB while a product key is required or while options are invalid and the licence is not validated
            if (LicenseValidationStep == LicenseValidationStepEnum.A_ProductKeyRequired ||
                (LicenseResult.AnyOptionsIsNotValid && LicenseValidationStep != LicenseValidationStepEnum.B_LicenceValidated))
            {
                trace.WriteLine("Start USB Watching");
                // Watching continues until a drive with a licence file is found;
                // BeginSearchLicenseFile stops it.
                driveWatcher.StartWatch();
            }
        }

        #endregion

        #region ILicenseCoreProvider
        ILicenseCoreManager ILicenseCoreProvider.LicenseManager => LicenseManager;
        #endregion

        #region CancelLicense

        private ICommand cancelLicense;
        public ICommand CancelLicense
        {
            get
            {
                if (cancelLicense == null)
                    cancelLicense = new RelayCommand((param) => OnCancelLicense());
                return cancelLicense;
            }
        }

        public void OnCancelLicense()
        {
            trace.WriteLine("Reset License file");
            // Deletes every file at the top of the licence folder; subfolders are left. The
            // following check then sees no licence and, unless the robot is an office one, asks
            // for a product key again.
            string[] allfoundFiles = Directory.GetFiles(LICENSE_FOLDER_PATH);
            foreach (string file in allfoundFiles)
                File.Delete(file);
            LicenseCheck();
            driveWatcher.StartWatch();
        }
        #endregion

        #region Dialog
        private IDialogService dialogService;
        public IDialogService DialogService
        {
            get
            {
                if (dialogService == null)
                {
                    dialogService = GetService(typeof(IDialogService)) as IDialogService;
                    if (dialogService == null)
                        throw new ServiceNotFoundException("IDialogService");
                }
                return dialogService;
            }
        }
        #endregion

        #region Private Method

        public const string LICENSE_FOLDER_PATH = @"C:\KRC\USER\WopCore\License";

        // Creates the license folder at startup
        private void EnsureLicenseFolder()
        {
            string folderPath = LICENSE_FOLDER_PATH;
            var foldersToCreate = new List<string>();

            // Walks up from the licence path and collects each missing folder. For example, if
            // only C:\KRC\USER exists, the list holds ...\WopCore\License then ...\WopCore, and
            // after reversing, the folders are created parent first.
            while (!Directory.Exists(folderPath))
            {
                foldersToCreate.Add(folderPath);
                folderPath = System.IO.Path.GetDirectoryName(folderPath);
            }
            if (foldersToCreate.Count > 0)
            {
                foldersToCreate.Reverse();
                foreach (var path in foldersToCreate)
                {
                    Directory.CreateDirectory(path);
                }
            }
        }

        #region Drive watch

        #region Search license file in USB key
        private void DriveWatcher_NewDriveDetected(string USBLetter)
        {
            // look for any "klw" files and test it 
            BeginSearchLicenseFile(USBLetter);
        }

        /// <summary>
        /// Recover License folder for license validation
        /// </summary>
        internal void BeginSearchLicenseFile(string folderPath)
        {
            // Watching stops before the search so that a second drive cannot start a parallel
            // search. SearchLicenseFile restarts it only when no licence is imported.
            driveWatcher.Stop();
            // Call task
            Task.Run(() =>
           {
               // The file search runs on a thread-pool thread so that scanning a drive does not
               // block the UI.
               SearchLicenseFile(folderPath);
           });
        }

        private void SearchLicenseFile(string folderPath)
        {
            if (RecoverLicenseFile(folderPath))
            {
                // Messages and the new licence check go back to the UI thread through the
                // dispatcher. After a successful import, watching is not restarted here; a later
                // RefreshAllLicense decides that.
                Application.Current.Dispatcher.Invoke(() => LogBuchHelper.ShowInfo("LicenseCore", 204, "LicenseValidImport"));
                Application.Current.Dispatcher.Invoke(() => LicenseCheck());
            }
            else
            {
                // No license file
                Application.Current.Dispatcher.Invoke(() => LogBuchHelper.ShowInfo("LicenseCore", 204, "LicenseImportNoValid"));
                Application.Current.Dispatcher.Invoke(() => driveWatcher.StartWatch());
            }
        }

        private bool RecoverLicenseFile(string folderPath)
        {
            bool result = false;
            try
            {

                // Searches the drive root and up to four levels of subfolders for .klw files.
                var allfoundFiles = SafeGetFiles(folderPath, "*.klw");
                var foundFiles = allfoundFiles.ToArray();
                if (foundFiles.Length == 0)
                {
                    result = false;
                    return result;
                }

                // Every file found is handed to the licence manager, which decides whether any of
                // them is a valid import.
                result = LicenseManager.AnalizeFileToImport(foundFiles);
            }
            catch (Exception ex)
            {
                // A failing search or import is traced and counts as no licence found.
                trace.WriteException(ex, true, "[RecoverLicenseFile] " + folderPath);
            }
            return result;
        }
        #endregion


        #endregion

        private void LicenseCheck()
        {
            LicenseManager.Check();
            LicenseResult = LicenseManager.LicenseResult;

            trace.WriteLine($"Check status: AnyOptionsIsNotValid:{LicenseResult.AnyOptionsIsNotValid} IsOffce:{LicenseManager.IsOffce} RobotSerialNumber:{LicenseManager.RobotSerialNumber}");

            // A correct licence always sets step B. Limiting stays on only while some option is
            // still invalid.
            if (LicenseResult.Status == LicenseStatus.Correct)
            {
                ProductKey = LicenseResult.ProductKey;
                LicenseValidationStep = LicenseValidationStepEnum.B_LicenceValidated;
                if (LicenseResult.AllOptionsIsValid)
                    UnregisterSurveillance();
                else
                    RegisterSurveillance();
            }
            else
            {
                ProductKey = "";
                // An office robot without a licence is treated as validated and has no limiting.
                if (LicenseManager.IsOffce)
                {
                    // if no license in office we don't register surveillance
                    // We don't want any alarm
                    LicenseValidationStep = LicenseValidationStepEnum.B_LicenceValidated;
                    UnregisterSurveillance();
                }
                else
                {
                    // Any other missing or wrong licence asks for a product key and switches the
                    // override limiting on.
                    LicenseValidationStep = LicenseValidationStepEnum.A_ProductKeyRequired;
                    RegisterSurveillance();
                }
            }
            // On mets à jour les messages
            if (!LicenseManager.IsOffce)
            {
                // Option messages are kept up to date only on robots that are not office ones; on
                // office robots the registered messages are left as they are.
                UpdateOptionMessage();
            }
        }
        #region Bridage surveillance

        private bool isOverrideChangeRegistered;

        private void RegisterSurveillance()
        {
            // The flag keeps the handlers from being subscribed twice when LicenseCheck runs
            // repeatedly. The override is limited at once, without waiting for the next event.
            if (!isOverrideChangeRegistered)
            {
                trace.WriteLine("Enable Limitations");
                BridageOverride();
                isOverrideChangeRegistered = true;
                RobotImpl.Instance.OverrideChanged += OnOverrideChanged;
                RobotImpl.Instance.ModeOperationChanged += OnModeOperationChanged;
            }
        }

        private void UnregisterSurveillance()
        {
            // Clearing the flag also makes OnModeOperationChanged skip limiting in any event that
            // is already on its way.
            if (isOverrideChangeRegistered)
            {
                trace.WriteLine("Disable Limitations");
                isOverrideChangeRegistered = false;
                RobotImpl.Instance.OverrideChanged -= OnOverrideChanged;
                RobotImpl.Instance.ModeOperationChanged -= OnModeOperationChanged;
            }
        }

        private void OnOverrideChanged(object sender, OverrideChangedEventArgs e)
        {
            // This handler limits on every override change and does not check the flag.
            BridageOverride();
        }
        void OnModeOperationChanged(object sender, ModeOperationChangedEventArgs e)
        {
            if (isOverrideChangeRegistered)
            {
                BridageOverride();
            }
        }

        private void BridageOverride()
        {
            // Limiting applies only on robots that are not office ones, and only in T1 or T2. For
            // example, an override of 75 in T1 is written back as 30, while 75 in automatic mode
            // is left as it is.
            if (!LicenseManager.IsOffce && (RobotImpl.Instance.ModeOperation == OperationModes.TEST_1 || RobotImpl.Instance.ModeOperation == OperationModes.TEST_2))
            {
                if (RobotImpl.Instance.Override > 30)
                {
                    RobotImpl.Instance.KRLVariables["$OV_PRO"].RawValue = (int)30;
                }
            }
        }

        #endregion

        /// <summary>
        /// Maps each option name to its displayed state message, so each invalid option has a
        /// single message that can be removed later.
        /// </summary>
        private Dictionary<string, MessageData> MsgRegisteredOptionsNeedLicense = new Dictionary<string, MessageData>();
        private void UpdateOptionMessage()
        {
            // Compares the invalid options with the registered messages. For example, with
            // messages for A and B and invalid options B and C, A's message is removed and a
            // message for C is shown.
            var lorCollection = LicenseResult?.GetOptionsNotValid()?.ToArray();
            var optionInvalid = lorCollection?.Select(op => op.Option.Name)?.ToArray();
            var optionInvalidToAdd = optionInvalid?.Except(MsgRegisteredOptionsNeedLicense.Keys)?.ToArray() ?? MsgRegisteredOptionsNeedLicense.Keys.ToArray();
            var optionInvalidToRemove = MsgRegisteredOptionsNeedLicense.Keys.Except(optionInvalid)?.ToArray() ?? optionInvalidToAdd;
            if (optionInvalidToRemove != null && optionInvalidToRemove.Any())
            {
                foreach (var opKey in optionInvalidToRemove)
                {
                    if (MsgRegisteredOptionsNeedLicense.ContainsKey(opKey))
                    {
                        // The shown message is removed before its entry is dropped, so no message
                        // is left without a handle to remove it.
                        MsgRegisteredOptionsNeedLicense[opKey].Remove();
                        MsgRegisteredOptionsNeedLicense.Remove(opKey);
                    }
                }
            }
            if (optionInvalidToAdd != null && optionInvalidToAdd.Any())
            {
                foreach (string optionName in optionInvalidToAdd)
                {
                    if (!MsgRegisteredOptionsNeedLicense.ContainsKey(optionName))
                    {
                        // Message 205 names the option that needs a licence, and the returned
                        // MessageData is kept so it can be removed later.
                        MessageData md = LogBuchHelper.ShowState("LicenseCore", 205, "OptionRequereLicense", optionName);
                        MsgRegisteredOptionsNeedLicense.Add(optionName, md); 
                    }
                }
            }
        }

        /// <summary>
        /// Seach all documents files in a directory and his sub directory
        /// </summary>
        /// <param name="folderRoot"></param>
        /// <param name="searchPattern"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        private static IEnumerable<string> SafeGetFiles(string folderRoot, string searchPattern, int level = 0)
        {
            var files = new List<string>();
            try
            {
                // Only this folder's own files are listed here; subfolders are handled by the
                // recursive calls below.
                var filesFound = Directory.GetFiles(folderRoot, searchPattern, SearchOption.TopDirectoryOnly);
                if (filesFound != null && filesFound.Length != 0)
                {
                    files.AddRange(filesFound);
                }

                // Recursion descends while the level is at most 3, so the root (level 0) and four
                // levels of subfolders are searched.
                if (level <= 3)
                {
                    var dirsFound = Directory.GetDirectories(folderRoot, "*", SearchOption.TopDirectoryOnly);
                    if (dirsFound != null && dirsFound.Length != 0)
                    {
                        foreach (var dir in dirsFound)
                        {
                            files.AddRange(SafeGetFiles(dir, searchPattern, level + 1));
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Ignore directories that are not accessible
            }
            catch (Exception ex)
            {
                // Any error other than denied access is thrown up through every level. At the root
                // the whole result is cleared, so such an error anywhere returns an empty list. A
                // folder with denied access keeps the files already gathered in that call.
                if (level > 0)
                {
                    throw ex;
                }
                else
                {
                    files.Clear();
                }
            }

            return files;
        }
        #endregion
    }
}
