/*
 * Hosts the Variables view model. When connected, it gathers platform services into a shared
 * Environment. It reads the view's arguments to choose and build a page, then drives that page
 * through a dispatcher timer and culture and user-mode events. The expected order is Initialize,
 * OnConnected (creates Environment and the timer), InitializeArguments (creates the page and
 * queues InitPage), and finally OnDisconnecting. Disconnecting stops the timer, unsubscribes,
 * disconnects the page and Environment on the captured dispatcher, and forces garbage collections
 * while logging memory. A static license check runs when the framework reports that startup is
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

using Ade.Components;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.Common.ResourceAccess;
using BelneVel.Common.Tracing;
using BelneVel.Common.ViewModel;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.Variables.SmartHmi.Configuration;
using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Dialog;
using BelneVel.Variables.SmartHmi.Helper;
using BelneVel.Variables.SmartHmi.Model;
using BelneVel.Variables.SmartHmi.ViewModels.Configuration;
using BelneVel.Common.ApplicationServices.Messaging;
using System.Windows;
using Environment = BelneVel.Variables.SmartHmi.Data.Environment;

namespace BelneVel.Variables.SmartHmi.ViewModels
{
    public class LuxuriousViewModel: ViewModelBase
    {
        // Attributes
        private DispatcherTimer refreshTimer;

        /// <summary>
        /// Cached on first use by the matching property below.
        /// </summary>
        private IDialogService dialogService;
        private ILegacyKRCInterface legacykrcinterface;
        private IAuthorizationService authorizationService;
        private IMessageService messageService;

        private PageModel page;
        private Environment Environment;

        /// <summary>
        /// False until InitPage has initialized and connected a page, so timer ticks do nothing in
        /// the meantime.
        /// </summary>
        private bool IsInitializedPage;

        public LuxuriousViewModel() : base("Variables", false)
        {
        }

        #region ViewModel Management
        public override void Initialize()
        {
            base.Initialize();
            // Both handlers stay attached to the framework. The Terminating handler does nothing.
            base.ComponentFramework.Terminating += ComponentFramework_Terminating;
            base.ComponentFramework.StartupCompleted += ComponentFramework_StartupCompleted;

        }


        private void ComponentFramework_StartupCompleted(object sender, EventArgs e)
        {
            // HasLicense is static, so one result is shared by every instance.
            HasLicense = LicenseChecker(this.GetService);
            trace.WriteLine($"[LicenseChecker] {HasLicense}");
        }

        private void ComponentFramework_Terminating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Environment is filled before base.OnConnected runs. Each private service property throws
        /// ServiceNotFoundException when its service is missing, so a missing dialog, legacy
        /// interface or authorization service makes connection fail. The popup manager is fetched
        /// with "as" and may be null.
        /// </summary>
        protected override void OnConnected()
        {
            trace.WriteLine("[LuxuriousViewModel] OnConnected() Generation: {0}, Total Memory: {1} octets",GC.GetGeneration(this), GC.GetTotalMemory(false));
            // Specific initialize page
            Environment = new Environment();
            Environment.ViewModel = this;
            Environment.LegacyKRCInterface = LegacyKRCInterface;
            Environment.AuthorizationService = AuthorizationService;
            Environment.Resources = Resources;
            Environment.LuxuriousConfiguration = LuxuriousConfiguration.Read();
            Environment.DialogService = DialogService;
            Environment.PopupManager = GetService(typeof(IPopupManager)) as IPopupManager;

            base.OnConnected();

            // Captures the dispatcher of the thread calling OnConnected. Culture changes and
            // disconnect work are later marshalled to it.
            Environment.CurrentDispatcher = Dispatcher.CurrentDispatcher;
            CultureSwitch.CultureChanged += OnCultureChanged;
            LegacyKRCInterface.KRCModel.UserModeChanged += OnUserModeChanged;

            // The timer is created stopped and starts only in InitPage. Its 500 ms interval is
            // replaced by the configured TimerValue in InitializeArguments.
            refreshTimer = new DispatcherTimer(DispatcherPriority.DataBind);
            refreshTimer.Interval = TimeSpan.FromMilliseconds(500);
            refreshTimer.Tick += new EventHandler(onRefreshTick);
            
             
        }

        /// <summary>
        /// Stops the timer and unsubscribes from culture and user-mode events first, so no
        /// callbacks reach a page that is being torn down.
        /// </summary>
        protected override void OnDisconnecting()
        {
            refreshTimer.Stop();
            refreshTimer = null;
            CultureSwitch.CultureChanged -= OnCultureChanged;
            LegacyKRCInterface.KRCModel.UserModeChanged -= OnUserModeChanged;

            // Runs on the captured dispatcher so that the page and Environment are disconnected on
            // the thread that created them.
            Action action = () =>
            {

                // Setting Page to null raises a Page property change.
                if (Page != null)
                {
                    Page.OnDisconnect();
                    Page = null;
                }

                if (Environment != null)
                {
                    Environment.Disconnect();
                    Environment = null;
                }


                StringBuilder report = new StringBuilder();
                int gen = GC.GetGeneration(this);
                report.AppendLine($"[LuxuriousViewModel] OnDisconnecting");
                report.AppendLine($"    Generation: {gen}");
                report.AppendLine($"    Total Memory: {GC.GetTotalMemory(false)}");
                report.AppendLine($"    => Flush 0");
                // Collects generation 0, then every generation up to this object's current one,
                // then all generations, logging total memory after each step. Example: if this
                // object has reached generation 1, the second call collects generations 0 and 1.
                GC.Collect(0);
                gen = GC.GetGeneration(this);
                report.AppendLine($"    Total Memory: {GC.GetTotalMemory(false)}");
                report.AppendLine($"    Generation: {gen}");
                report.AppendLine($"    => Flush");
                GC.Collect(gen);
                report.AppendLine($"    Total Memory: {GC.GetTotalMemory(false)}");
                report.AppendLine($"    => Flush ALL");
                GC.Collect();
                report.AppendLine($"    Total Memory: {GC.GetTotalMemory(false)}");

                trace.WriteLine(report.ToString());
                report = null;
            };

            // Environment.CurrentDispatcher is read before the action runs, so nulling Environment
            // inside the action does not affect this call. Invoke blocks until the action
            // finishes.
            Environment.CurrentDispatcher.Invoke(DispatcherPriority.Normal, action);

            // Stops the shared stopwatch that InitPage started when the page was connected.
            Stopwatch.Stop();


            base.OnDisconnecting();

        }

        /// <summary>
        /// Asynchronous culture changes are queued with BeginInvoke. Synchronous ones use Invoke
        /// and block until the page has updated. Both use DataBind priority on the captured
        /// dispatcher.
        /// </summary>
        private void OnCultureChanged(object sender, CultureChangedEventArgs e)
        {
            if (Page != null)
            {
                if (e.IsAsync)
                {
                    Environment.CurrentDispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(Page.OnCultureChanged));
                }
                else
                {
                    Environment.CurrentDispatcher.Invoke(DispatcherPriority.DataBind, new Action(Page.OnCultureChanged));
                }
                
            }
        }

        private void OnUserModeChanged(object sender, System.EventArgs e)
        {
            if (Page != null)
            {
                // Runs on the thread that raised the event, without going through the dispatcher.
                Page.OnUserModeChanged();
            }
        }

        private void onRefreshTick(object sender, System.EventArgs e)
        {
            // Call refresh
            if (Page != null && IsInitializedPage)
            {
                Page.OnTimerRefresh();
            }
        }

        #endregion

        #region Ressources
        /// <summary>
        /// Each service property resolves its service once through GetService, then caches it, and
        /// throws ServiceNotFoundException when the service is absent.
        /// </summary>
        private IDialogService DialogService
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
        public ILegacyKRCInterface LegacyKRCInterface
        {
            get
            {
                if (legacykrcinterface == null)
                {
                    legacykrcinterface = GetService(typeof(ILegacyKRCInterface)) as ILegacyKRCInterface;
                    if (legacykrcinterface == null)
                        throw new ServiceNotFoundException("LegacyKRCInterface");
                }

                return legacykrcinterface;
            }
        }
        private IAuthorizationService AuthorizationService
        {
            get
            {
                if (authorizationService == null)
                {
                    authorizationService = GetService(typeof(IAuthorizationService)) as IAuthorizationService;
                    if (authorizationService == null)
                        throw new ServiceNotFoundException("IAuthorizationService");
                }

                return authorizationService;
            }
        }
        private IMessageService MessageService
        {
            get
            {
                if (messageService == null)
                {
                    messageService = GetService(typeof(IMessageService)) as IMessageService;
                    if (messageService == null)
                        throw new ServiceNotFoundException("IMessageService");
                }

                return messageService;
            }
        }
        /// <summary>
        /// Parses the connection argument into mode, technology and configuration file and stores
        /// them in Environment. If a plugin configuration is then available, the old page is
        /// disconnected and a new one is chosen. Config mode builds a ConfigurationPage, Normal and
        /// Monitor leave Page as it is, and any other mode clears it.
        /// </summary>
        public void InitializeArguments(string arguments)
        {
            var perfLog = LuxuriousViewModel.trace.OpenPerformanceLogBracket("InitializeArguments");
            LuxuriousMode mode = LuxuriousMode.None;
            string technology = "";
            string config = "";
            Helpers.ReadArgument(arguments, out mode, out technology, out config);

            // stock value
            Environment.Mode = mode;
            Environment.PluginTechnologyName = technology;
            Environment.PluginConfigurationFile = config;

            // When no configuration is available, Page keeps its previous value, and InitPage is
            // still queued below.
            if (Environment.PluginConfiguration != null)
            {
                if (Page != null)
                {
                    Page.OnDisconnect();
                }
                IsInitializedPage = false;
                // Initialize page inside
                switch (this.Environment.Mode)
                {
                    case LuxuriousMode.Config:
                        Page = new ConfigurationPage(Environment);
                        break;
                    case LuxuriousMode.Normal:
                        break;
                    case LuxuriousMode.Monitor:
                        break;
                    default:
                        Page = null;
                        break;
                }


            }

            // InitPage runs on the calling thread's dispatcher after this method returns. The
            // interval set just below is therefore already in place when InitPage starts the
            // timer. Example: a TimerValue of 250 gives a tick every 250 ms.
            AsyncInitPage();

            refreshTimer.Interval = TimeSpan.FromMilliseconds(Environment.LuxuriousConfiguration.TimerValue);

            perfLog.Dispose();
        }

        /// <summary>
        /// Preloads KRL data, then initializes and connects the page, in that order.
        /// ConfigurationPage needs its filters from Initialize before OnConnected selects one. The
        /// timer starts even without a page, but ticks do nothing until IsInitializedPage is true.
        /// </summary>
        private void InitPage()
        {
            Environment.PreLoadKrl();

            if (Page != null)
            {
                using (LuxuriousViewModel.trace.OpenPerformanceLogBracket("Initialize Page"))
                {
                    Page.Initialize();
                }

                using (LuxuriousViewModel.trace.OpenPerformanceLogBracket("Connected Page"))
                {
                    // Starts the shared stopwatch, which OnDisconnecting stops.
                    Stopwatch.Start();
                    Page.OnConnected();
                }
                IsInitializedPage = true;
            }
            else
            {
                IsInitializedPage = false;
            }
            refreshTimer.Start();
        }

        private void AsyncInitPage()
        {
            DispatcherOperation op = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => InitPage()));
            // The completion handler does nothing.
            op.Completed += AsyncOp_Completed;
        }

        private void AsyncOp_Completed(object sender, EventArgs e)
        {
        }

        public PageModel Page
        {
            get { return page; }
            set
            {
                if (this.page != value)
                {
                    this.page = value;
                    this.FirePropertyChanged(nameof(Page));
                }
            }
        }

        /// <summary>
        /// Null before OnConnected has created Environment and after OnDisconnecting has cleared
        /// it.
        /// </summary>
        public DialogModel Dialog
        {
            get
            {
                if (Environment != null)
                {
                    return Environment.Dialog;
                }
                return null;
            }
        }
        #endregion

        #region Close
        public bool OnClose()
        {
            if (Page != null)
            {
                // The page decides whether closing may go ahead. Without a page, closing is always
                // allowed.
                return Page.OnClose();
            }

            return true;
        }

        /// <summary>
        /// Stops the submit interpreter only when its program state is Running. Any exception while
        /// looking it up or stopping it is swallowed.
        /// </summary>
        static internal void StopSubmit()
        {
            try
            {
                BelneVel.KRCModel.Robot.Interpreter.IInterpreter krlSubmit = BelneVel.KRCModel.Robot.RobotImpl.Instance.Interpreters[BelneVel.KRCModel.Robot.Interpreter.InterpreterTypes.Submit];
                BelneVel.KRCModel.Robot.Interpreter.ProStates state = krlSubmit.ProgramState;
                if (state == BelneVel.KRCModel.Robot.Interpreter.ProStates.Running)
                {
                    krlSubmit.Stop();
                }
            }
            catch (Exception)
            {
                
            }
        }
        #endregion

        #region License
        internal static bool HasLicense { get; set; }

        /// <summary>
        /// Scans every loaded assembly for public interfaces named IlicenseCoreProvider, compared
        /// without regard to case, and asks the service provider for each one. Assemblies whose
        /// GetTypes throws contribute no types. The result is true only when at least one such
        /// interface exists and every lookup returns an instance. Example: two matching interfaces
        /// with only one registered service give false.
        /// </summary>
        internal static bool LicenseChecker(Func<Type, object> fctGetService)
        {
            try
            {
                IEnumerable<Type> interfaces = AppDomain.CurrentDomain.GetAssemblies()
                                                .SelectMany(ass =>
                                                {
                                                    try
                                                    {
                                                        return ass.GetTypes();
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }

                                                    return Array.Empty<Type>();
                                                })
                                                .Where(type =>
                                                {
                                                    try
                                                    {
                                                        return type != null && type.IsPublic && type.IsInterface
                                                            && type.Name.Equals("IlicenseCoreProvider", StringComparison.InvariantCultureIgnoreCase);
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }

                                                    return false;
                                                });

                IEnumerable<object> serviceInterfaces = interfaces?.Select(type =>
                {
                    try
                    {
                        return fctGetService(type);
                    }
                    catch (Exception)
                    {

                    }

                    return null;
                });

                // The queries are lazy, so Any and then All each run the assembly scan and the
                // service lookups again.
                return serviceInterfaces?.Any() == true && serviceInterfaces?.All(serviceInstance => serviceInstance != null) == true;

            }
            catch (Exception ex)
            {
                // Any failure outside the per-item catches is logged, and the method returns
                // false.
                trace.WriteException(ex, true, "[LicenseChecker]");
            }

            return false;
        }
        #endregion
        // Trace
        public static readonly PrettyTraceSource trace = TraceSourceFactory.GetSource("Variables");
        /// <summary>
        /// Static, so it is shared across instances. InitPage starts it and OnDisconnecting stops
        /// it.
        /// </summary>
        public static readonly System.Diagnostics.Stopwatch Stopwatch = new System.Diagnostics.Stopwatch();

    }
}
