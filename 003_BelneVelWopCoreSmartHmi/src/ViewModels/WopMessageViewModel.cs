using BelneVel.Common.XmlResources.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Schema;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.Common.ResourceAccess;
using BelneVel.Common.Tracing;
using BelneVel.Common.ViewModel;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.WopCore.Contracts;
using BelneVel.Common.Technology.ModelSupport;
using BelneVel.Common.XmlResources.UI;
using BelneVel.Common.XmlResources.RuntimeClient;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot;
using BelneVel.Common.XmlResources.Model;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.WopCore.SmartHmi.Data;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.Data.WopMessage;
using BelneVel.WopCore.SmartHmi.HelperClass;
using BelneVel.WopCore.SmartHmi.Utils;
using System.Windows.Threading;
using BelneVel.SmartHMI.UIFramework.Configuration;

namespace BelneVel.WopCore.SmartHmi.ViewModels
{
    /// <summary>
    /// this class provides the Viewmodel of the view WopMessage, 
    /// which allows the customer to check the messages which are relevent for the product 
    /// he is currently working with and also to adapt these messages.
    /// </summary>
    class WopMessageViewModel : ViewModelBase
    {

        public WopMessageViewModel()
            : base("WopCoreMessage", true)
        {

        }

        #region Members

        private PrettyTraceSource trace = TraceSourceFactory.GetSource("Wop.WopMessage");

        private CultureInfo[] availableLanguages;
        private CultureInfo selectedCulture;

        private List<KeyValuePair<TypeMessageFilter, string>> availableFilters;
        private TypeMessageFilter selectedFilter;

        private bool alloweditmessage = false;

        private List<MessageFormBase> data;

        private MessageFormBase selectedelement;

        // timer recalculating the equations of the message being edited
        private DispatcherTimer refreshEquationsTimer;

        private IDialogService dialogService;
        private ILegacyKRCInterface legacykrcinterface;

        // resources of the active kxr and its message module
        private ResourcesElement kxrRess;
        private ModuleElement wopUserModuleElement;

        // needed to get back to the previous interpretation mode at the end of message management
        private IInterpreter messageInterpreter;
        //to record the previous state of the mesage interpretor in order to succfully restart it at the end of message management
        private ProStates messageInterOldState;
        // to store the last date of the active kxr
        private DateTime lastKxrFileLoadedTime = DateTime.MinValue;

        private bool editing;

        #endregion

        #region ViewModelBase overrides

        /// <summary>
        /// When providing a start value for the component, either overwrite Initialize 
        /// and do it explicitly here or use OnConnected() to do it when the related view is 
        /// really connected to the ViewModel. The later refers to the capability of view merging.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            base.ComponentFramework.Terminating += ComponentFramework_Terminating;
            base.ComponentFramework.StartupCompleted += ComponentFramework_StartupCompleted;
        }

        /// <summary>
        /// event that it is called when the framework was completed to set up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComponentFramework_StartupCompleted(object sender, EventArgs e)
        {
            availableLanguages = GetAvailableLanguages();

            // get the module for message access and initialize
            ModuleInitialization();
        }


        private void ComponentFramework_Terminating(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        #endregion

        #region Methods

        protected override void OnConnected()
        {
            base.OnConnected();

            // language event
            CultureSwitch.CultureChanged += OnCultureChanged;

            // needed to refresh State
            LegacyKRCInterface.Robot.ModeOperationChanged += OnModeOperationChanged;
            LegacyKRCInterface.Robot.Interpreters[InterpreterTypes.Program].ProgramStateChanged += OnProgramStateChanged;

            UpdateState();

            // force initialization of the selected culture
            selectedCulture = CultureSwitch.CurrentCulture;
            FirePropertyChanged("SelectedCulture");

            RefreshMessagesList();

            // get the intel on all active equations in EditMode
            refreshEquationsTimer = new DispatcherTimer();
            // The equations are re-evaluated against the controller twice per second while a fault
            // message is being edited.
            refreshEquationsTimer.Interval = TimeSpan.FromMilliseconds(500);
            refreshEquationsTimer.Tick += onRefreshEquationsTick;
            if (Editing && SelectedElement is MessageSub) refreshEquationsTimer.Start();
        }

        protected override void OnDisconnecting()
        {
            // Unsubscribe from business state evnet
            CultureSwitch.CultureChanged -= OnCultureChanged;
            LegacyKRCInterface.Robot.ModeOperationChanged -= OnModeOperationChanged;
            LegacyKRCInterface.Robot.Interpreters[InterpreterTypes.Program].ProgramStateChanged -= OnProgramStateChanged;

            if (refreshEquationsTimer != null)
            {
                refreshEquationsTimer.Stop();
                refreshEquationsTimer.Tick -= onRefreshEquationsTick;
            }

            // The filter list is rebuilt from the resources the next time the view connects.
            availableFilters = null;

            // start message interpreter
            StartMessageInterpreter();

            base.OnDisconnecting();
        }

        /// <summary>
        /// If editing messages is permitted
        /// </summary>
        public bool AllowEditMessage
        {
            get { return alloweditmessage; }
        }

        /// <summary>
        /// Available cultures
        /// </summary>
        public CultureInfo[] AvailableCultures
        {
            get { return availableLanguages; }
        }

        /// <summary>
        /// Allow to set/get the selected culture
        /// </summary>
        public CultureInfo SelectedCulture
        {
            get { return selectedCulture; }
            set 
            { 
                if (value == selectedCulture) return;

                selectedCulture = value;
                FirePropertyChanged("SelectedCulture");
                OnSelectedCultureChanged();
            }
        }


        /// <summary>
        /// the list of filters that can be picked for the selection of 
        /// type s of messages to be shown
        /// </summary>
        public List<KeyValuePair<TypeMessageFilter, string>> AvailableFilters
        {
            get
            {
                if (availableFilters == null)
                {
                    availableFilters = new List<KeyValuePair<TypeMessageFilter, string>>();
                    TypeMessageFilter[] allFilters = (TypeMessageFilter[])Enum.GetValues(typeof(TypeMessageFilter));
                    foreach (TypeMessageFilter filt in allFilters)
                    {
                        // The resource key is "WopCore#WM-filter" followed by the enum member
                        // name, so every filter value needs a matching string resource.
                        string filterresk_key = string.Format("WopCore#WM-filter{0}", filt.ToString());
                        string filterName = this.Resources.Strings[filterresk_key];
                        KeyValuePair<TypeMessageFilter, string> filterList = new KeyValuePair<TypeMessageFilter, string>(filt, filterName);
                        availableFilters.Add(filterList);
                    }

                }
                return availableFilters;
            }
        }

        /// <summary>
        /// the filter selected in the caracteristic bar
        /// </summary>
        public TypeMessageFilter SelectedFilter
        {
            get
            {
                return selectedFilter;
            }
            set
            {
                if (value != selectedFilter)
                {
                    selectedFilter = value;
                    FirePropertyChanged("SelectedFilter");
                    OnSelectedFilterChanged();
                }
            }
        }

        /// <summary>
        ///  the list of messages corresponding to the selected filter and the selectedCulture
        /// </summary>
        public List<MessageFormBase> Data
        {
            get
            {
                return data;
            }
        }

        /// <summary>
        /// the selected elementMessage in the itemList
        /// </summary>
        public MessageFormBase SelectedElement
        {
            get { return selectedelement; }
            set
            {
                if (selectedelement != value)
                {
                    selectedelement = value;
                    FirePropertyChanged("SelectedElement");

                }
            }
        }


        public bool Editing
        {
            get { return editing; }
            set
            {
                if (value == editing) return;
                editing = value;
                FirePropertyChanged("Editing");
            }
        }

        #region Command

        /// <summary>
        /// to get the selected elementmessage from a param 
        /// and transfomr his contained into equation
        /// in order to be displayed into the View field
        /// </summary>
        /// <param name="param"></param>
        public void BeginEditMessage(object param)
        {
            // A parameter that is not a MessageFormBase clears the selection and leaves edit mode
            // unchanged.
            SelectedElement = param as MessageFormBase;

            if ((param != null) && (param is MessageFormBase))
            {
                // subType  faultMessage
                if (param is MessageSub)
                {
                    // read KRL variable
                    MessageHelper.ReadEquationsFaultMessage((MessageSub)param);
                    // start timer to calculate the equation
                    refreshEquationsTimer.Start();

                }

                SelectedElement = (MessageFormBase)param;
                // for Rollback
                SelectedElement.BeginEdit();

                // put in edit mode
                Editing = true;

            }
        }
        #endregion

        #region valideditCommand

        private RelayCommand valideditCommand;
        /// <summary>
        /// Validate and save the edited message
        /// </summary>
        /// <returns></returns>
        public ICommand ValidEditCommand
        {
            get
            {

                if (valideditCommand == null)
                {
                    valideditCommand =
                       new RelayCommand(p => ValidEditCommandExecute(p),
                                    p => ValidEditCommandCanExecute(p));
                }

                return valideditCommand;
            }
        }

        /// <summary>
        /// returns if the validation command is enable or not
        /// </summary>
        /// <param name="par"></param>
        /// <returns></returns>
        private bool ValidEditCommandCanExecute(object par)
        {

            // can execute when the if the subMessage has valid equations & parameters
            if (par != null && (par is MessageSub))
            {
                // The validity check reads SelectedElement, not the command parameter. It relies
                // on the parameter being the element selected in BeginEditMessage.
                MessageSub mess = (SelectedElement as MessageSub);
                return (mess.IsValid);
            }

            // Messages that are not fault messages can always be validated.
            return true;
        }

        /// <summary>
        /// action in case of succeded validation and saving message
        /// </summary>
        /// <param name="param"></param>
        private void ValidEditCommandExecute(object param)
        {

            // save internal value of message
            if (param != null && (param is MessageFormBase))
            {
                (param as MessageFormBase).EndEdit();

                // A failed save keeps the edit open, so the message can be saved again or cancelled.
                if (!Save((MessageFormBase)param))
                    return;
                Editing = false;


                // timer stop
                if (refreshEquationsTimer.IsEnabled) refreshEquationsTimer.Stop();
            }
        }
        #endregion


        #region canceleditCommand

        private RelayCommand canceleditCommand;
        /// <summary>
        /// Cancel editing the message
        /// </summary>
        /// <returns></returns>
        public ICommand CancelEditCommand
        {
            get
            {

                if (canceleditCommand == null)
                {
                    canceleditCommand =
                       new RelayCommand(p => CancelEditCommandExecute(p),
                                    p => CancelEditCommandCanExecute(p));
                }

                return canceleditCommand;
            }
        }


        private bool CancelEditCommandCanExecute(object par)
        {
            return true;
        }

        private void CancelEditCommandExecute(object par)
        {
            // cancel editing meesage
            // To restore original value
            if (par != null && (par is MessageFormBase))
            {
                (par as MessageFormBase).CancelEdit();
            }

            Editing = false;

            // timer stop
            if (refreshEquationsTimer.IsEnabled) refreshEquationsTimer.Stop();

        }

        #endregion
        #endregion

        #region Events

        protected override string OnValidateProperty(string propertyName)
        {
            return base.OnValidateProperty(propertyName);
        }

        private void OnCultureChanged(object sender, CultureChangedEventArgs e)
        {
            // The cached filter names are dropped so that the next read rebuilds them in the new
            // UI language.
            availableFilters = null;
            FirePropertyChanged("AvailableFilters");
        }

        private void OnModeOperationChanged(object sender, ModeOperationChangedEventArgs e)
        {
            UpdateState();
        }

        private void OnProgramStateChanged(object sender, ProgramStateChangedEventArgs e)
        {
            UpdateState();
        }

        private void OnSelectedCultureChanged()
        {
            RefreshMessagesList();
        }

        private void OnSelectedFilterChanged()
        {
            RefreshMessagesList();

        }

        /// <summary>
        /// timer tick method to recalculate the equation and 
        /// set righ state in order to prevent not wanted infinite loop
        /// the method is indeed called again when any change happen in the robot 
        /// and the method sets the current equation
        /// the status should then be set only when the expression is written in
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onRefreshEquationsTick(object sender, EventArgs e)
        {
            if (SelectedElement is MessageSub)
            {
                MessageSub selectedMsg = (SelectedElement as MessageSub);

                // Status Message
                string expression = selectedMsg.Equation;
                bool equationValue = false;
                bool? parsed = null;
                try
                {
                    string result = LegacyKRCInterface.Robot.KRLVariables.ShowExpression(expression);
                    parsed = bool.TryParse(result, out equationValue);

                }
                catch (Exception) { }

                // The expression counts as Invalid both when evaluation throws and when the result
                // does not parse as a boolean. Only the text "True" or "False" (in any case) gives
                // a definite state.
                if (!parsed.HasValue || !parsed.Value)
                {
                    // erreur => invalid expression
                    // set equation status
                    selectedMsg.StatusEquation = ExpressionState.Invalid;
                }
                else
                {
                    // equationValue holds the parsed value, and it is meaningful only when TryParse
                    // succeeded.
                    if (equationValue)
                    {
                        selectedMsg.StatusEquation = ExpressionState.True;
                    }
                    else
                    {
                        selectedMsg.StatusEquation = ExpressionState.False;
                    }
                }



                // status params
                try
                {
                    // set parameters status
                    RefreshCheckParams(ref selectedMsg);
                }
                catch (Exception) { }


                // can execute
                valideditCommand.RaiseCanExecuteChanged();


            }
        }

        /// <summary>
        /// Evaluate the params whether they are writeable or not
        /// and refresh the state of message
        /// 
        /// </summary>
        /// <param name="selectedSubMessage"></param>
        private void RefreshCheckParams(ref MessageSub selectedSubMessage)
        {
            // This method assumes at least three parameters, because Status[0] to Status[2] are
            // read at the end.
            ExpressionState[] Status = new ExpressionState[selectedSubMessage.Parameters.Length];

            for (int paramIndex = 0; paramIndex < selectedSubMessage.Parameters.Length; paramIndex++)
            {

                // An empty parameter is valid and has no type.
                if (string.IsNullOrEmpty(selectedSubMessage.Parameters[paramIndex]))
                {
                    Status[paramIndex] = ExpressionState.Ok;
                    // set it to NONE
                    selectedSubMessage.ParameterTypes[paramIndex] = ParamType.None;
                }
                else
                {
                    string currentParam = selectedSubMessage.Parameters[paramIndex].Trim();
                    object paramValue;
                    ExpressionBaseTypeFlags currentBaseType = KrcHelper.GetExpressionBaseTypeFlags(currentParam, out paramValue);

                    ParamType currentParamType = ParamType.None;

                    // The type is taken in this priority: Int, then Bool, then Real, then String.
                    // For example, a value flagged both Int and Real becomes TypeInt.
                    if (currentParamType == ParamType.None && currentBaseType.HasFlag(ExpressionBaseTypeFlags.Int))
                    {
                        currentParamType = ParamType.TypeInt;
                    }

                    if (currentParamType == ParamType.None && currentBaseType.HasFlag(ExpressionBaseTypeFlags.Bool))
                    {
                        currentParamType = ParamType.TypeBool;
                    }

                    if (currentParamType == ParamType.None && currentBaseType.HasFlag(ExpressionBaseTypeFlags.Real))
                    {
                        currentParamType = ParamType.TypeReal;
                    }

                    if (currentParamType == ParamType.None && currentBaseType.HasFlag(ExpressionBaseTypeFlags.String))
                    {
                        currentParamType = ParamType.TypeText;
                    }

                    if (currentParamType != ParamType.None)
                    {
                        Status[paramIndex] = ExpressionState.Ok;
                        selectedSubMessage.ParameterTypes[paramIndex] = currentParamType;
                    }
                    else
                    {
                        // A parameter that matches no base type is marked Invalid and its type is
                        // reset to None.
                        Status[paramIndex] = ExpressionState.Invalid;
                        selectedSubMessage.ParameterTypes[paramIndex] = ParamType.None;
                    }

                }
            }

            selectedSubMessage.StatusParam1 = Status[0];
            selectedSubMessage.StatusParam2 = Status[1];
            selectedSubMessage.StatusParam3 = Status[2];
        }


        #endregion

        #region Private

        private IDialogService DialogService
        {
            get
            {
                if (dialogService == null)
                {
                    dialogService = GetService(typeof(IDialogService)) as IDialogService;

                    if (dialogService == null)
                    {
                        throw new Ade.Components.ServiceNotFoundException("IDialogService");
                    }
                }
                return dialogService;
            }
        }

        private ILegacyKRCInterface LegacyKRCInterface
        {
            get
            {
                if (legacykrcinterface == null)
                {
                    legacykrcinterface = GetService(typeof(ILegacyKRCInterface)) as ILegacyKRCInterface; ;

                    if (legacykrcinterface == null)
                    {
                        throw new Ade.Components.ServiceNotFoundException("LegacyKRCInterface");
                    }
                }
                return legacykrcinterface;
            }
        }

        /// <summary>
        /// read the different languages contained in the SMART HMI framework
        /// </summary>
        /// <returns></returns>
        private CultureInfo[] GetAvailableLanguages()
        {
            try
            {
                UIFrameworkConfiguration configuration = UIFrameworkConfiguration.Read();
                return configuration.Languages.Select(l => l.CultureInfo).ToArray();
            }
            catch (Exception ex)
            {
                trace.WriteException(ex, true);
            }
            // If the framework configuration cannot be read, every neutral culture is offered
            // instead.
            return System.Globalization.CultureInfo.GetCultures(CultureTypes.NeutralCultures);
        }

        private void UpdateState()
        {
            // Editing is allowed only in operating mode T1 while the program interpreter is idle.
            // This is re-evaluated on every mode or program state change.
            alloweditmessage = (LegacyKRCInterface.Robot.ModeOperation == OperationModes.T1) &&
                               (LegacyKRCInterface.Robot.Interpreters[InterpreterTypes.Program].ProgramState == ProStates.Idle);
            FirePropertyChanged("AllowEditMessage");

            // Refresh commands
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// get the current kxr if any loaded
        /// </summary>
        internal ResourcesElement KxrRess
        {
            get
            {

                // The resource file is reloaded when nothing has been loaded yet or when its last
                // write time on disk differs from the one recorded at the last load or save. Any
                // file change made outside this view therefore replaces the in-memory resources on
                // the next access.
                if (lastKxrFileLoadedTime == DateTime.MinValue  // no kxr are loaded yet
                    || lastKxrFileLoadedTime != GetLastWriteTime()) // the kxr loaded is not the last one
                {// then should reload kxr
                    Load();
                }
                return kxrRess;
            }
        }


        /// <summary>
        /// the module supporting the messages in this KXR
        /// </summary>
        internal ModuleElement WopUserModuleElement
        {
            get
            {
                return KxrRess == null ? null : wopUserModuleElement;
            }
        }


        internal void SaveKxr()
        {
            // Writing goes through the KxrRess getter, which can first reload the file if its
            // timestamp changed outside this view.
            KxrRess.Write();

            // remember the file's write time
            lastKxrFileLoadedTime = GetLastWriteTime();
        }

        /// <summary>
        ///  Get the module for message access and initialize
        /// </summary>
        private void ModuleInitialization()
        {
            // Going through WopUserModuleElement triggers the first load of the resource file.
            if (WopUserModuleElement != null)
            {
                // ensure the kxrWopUser Contains text element for all Messages
                EnsureAllKeysOk(WopUserModuleElement, CultureSwitch.CurrentCulture);
            }
            else
            {
                // Without the message module, no keys are created and the list stays empty.
                trace.WriteLine("WopUser Kxr not Exist {0}", 2000);
            }

        }

        //Define Selected Culture
        //Filtere according to list filter
        //ajout list resources text
        // map as list viewModel object
        private void RefreshMessagesList()
        {
            if (KxrRess == null || WopUserModuleElement == null || SelectedCulture == null)
            {
                // Without resources, a message module or a selected culture there is nothing to
                // show, and the list is null.
                data = null;
            }
            else
            {
                try
                {
                    // ensure keys for the new select language
                    EnsureAllKeysOk(WopUserModuleElement, SelectedCulture);

                    // filter and set
                    data = KxrRess.GetModuleByName(MessageHelper.WopMessageModulKxrName).Elements
                          .Where(
                                entry =>
                                    (entry.Key.StartsWith(MessageHelper.KeyMessageBase, StringComparison.InvariantCultureIgnoreCase)
                                     && entry.Key.IndexOf(SelectedFilter.ToString(), StringComparison.InvariantCultureIgnoreCase) > -1)
                                    ||
                                    (entry.Key.StartsWith(SelectedFilter.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            ).OrderBy(wopentry => wopentry is MessageElement ? (wopentry as MessageElement).MessageNumber : -1)
                           .SelectMany(filteredentry => filteredentry.TextElements)
                           .Where(textelement => textelement.LanguageCode == SelectedCulture.IetfLanguageTag)
                          // for the necessary selected language


                          // transform it to object displayed in the View
                          .Select(textelementLangAct => MessageFormBase.Create(textelementLangAct, this))
                          .ToList();
                }
                catch (Exception ex)
                {
                    trace.WriteException(ex, true);
                    // On any failure the list becomes null and the view shows no messages, not a
                    // partial list.
                    data = null;
                }
            }


            FirePropertyChanged("Data");
        }

        /// <summary>
        /// load resources from the current active kxr
        /// </summary>
        private void Load()
        {

            ILoadedModule wopUserModule = RuntimeClient.Instance.GetModule(MessageHelper.WopMessageModulKxrName);
            if (wopUserModule != null)
            {
                // Only the first read path of the loaded module is used as the resource file.
                kxrRess = ResourcesElement.Read(wopUserModule.ReadFilePathes.First(), false);
                wopUserModuleElement = kxrRess.GetModuleByName(MessageHelper.WopMessageModulKxrName);
            }
            // remember the file's write time
            lastKxrFileLoadedTime = GetLastWriteTime();
        }

        /// <summary>
        /// get the last write time (UTC) of the active kxr file
        /// </summary>
        /// <returns></returns>
        private DateTime GetLastWriteTime()
        {
            // This is a UTC time, so comparisons are not affected by local time zone changes.
            // While no resources are loaded it returns MinValue, the same value as the "not
            // loaded" marker. KxrRess then calls Load again on every access until the module
            // becomes available.
            return kxrRess == null ? DateTime.MinValue : File.GetLastWriteTimeUtc(kxrRess.FilePath);
        }




        /// <summary>
        /// Stop message interpreter
        /// </summary>
        private void StopMessageInterpreter()
        {
            // Stop  message interpreter
            messageInterpreter = LegacyKRCInterface.Robot.Interpreters[MessageHelper.MessageInterpreterIndex];

            // The previous state is recorded on every stop, including when the interpreter is idle.
            messageInterOldState = messageInterpreter.ProgramState;
            if (messageInterpreter.ProgramState != ProStates.Idle)
            {
                // A running interpreter is stopped before it is cancelled. A stopped or otherwise
                // non-idle one is only cancelled.
                if (messageInterpreter.ProgramState == ProStates.Running)
                {
                    messageInterpreter.Stop();
                }

                messageInterpreter.Cancel();
            }
        }

        /// <summary>
        /// Start message interpreter
        /// </summary>
        private void StartMessageInterpreter()
        {
            // then start it if it was previously active
            if (messageInterOldState == ProStates.Running && messageInterOldState != messageInterpreter.ProgramState)
            {
                // The interpreter is restarted only if it was running before the write and its
                // state has changed since then, so an interpreter that is already running is not
                // started twice.
                messageInterpreter.Start();
            }
            messageInterOldState = ProStates.Idle;
        }

        /// <summary>
        /// save Kxr ressources 
        /// if the subMessage need to be written into krl as well => write the KRL code
        /// </summary>
        /// <param name="mess"></param>
        /// <returns>false when writing failed</returns>
        private bool Save(MessageFormBase mess)
        {
            // The catch below handles every exception, so EndBusy is always reached and the busy
            // indicator never stays on.
            bool saved = true;
            DialogService.BeginBusy(false);
            try
            {
                // write Kxr
                SaveKxr();

                // reset cache => perherps unecessary !!
                if (RuntimeClient.Instance != null)
                {
                    // The runtime cache of resource files is cleared so the next reader gets the
                    // file just written instead of a cached copy.
                    RuntimeClient.Instance.ClearKxrCache();
                }

                // If the created message is a subMessage 
                // => write it into the KRL
                if (mess is MessageSub && (mess as MessageSub).MustWriteKrl)
                {
                    // stop message interpreter
                    StopMessageInterpreter();

                    // Write KRL
                    MessageHelper.WriteEquationsFaultMessage((MessageSub)mess);

                    // then start it if it was previously active
                    StartMessageInterpreter();

                }
                else
                {
                    // clear in the Robot the messages added or modified before
                    // only when Kxr is removed from current module to find the message in the KrcMessage view
                    RefreshDisplayKrcMsg();
                }

            }
            catch (Exception ex)
            {
                trace.WriteException(ex, true);
                saved = false;
            }

            DialogService.EndBusy();
            return saved;
        }


        /// <summary>
        /// Delete all Messages in the KRC Displayer
        /// </summary>
        private void RefreshDisplayKrcMsg()
        {
            // clear in the KRC the messages added before
            try
            {
                const int MaxHandleM_ArrayGlobalMessage = 300;

                // Handle slots 1 to 300 of the global message array are scanned. Entries with a
                // handle of 0 or less are skipped.
                for (int counterMsg = 1; counterMsg <= MaxHandleM_ArrayGlobalMessage; counterMsg++)
                {
                    int msgHandle = LegacyKRCInterface.Robot.KRLVariables["M_Array_GlobalMessage[" + counterMsg.ToString() + "].Handle"].ConvertToInt32(true);

                    if (msgHandle > 0)
                    {
                        string expr1 = "EXISTS_KRLMSG(" + msgHandle.ToString() + ")";
                        string existsText;
                        existsText = LegacyKRCInterface.Robot.KRLVariables.ShowExpression(expr1);

                        bool messageExists = false;
                        // The stored handle is set to 0 before the message is cleared, so this
                        // slot is not processed again on the next pass.
                        if (bool.TryParse(existsText, out messageExists) && messageExists)
                        {
                            LegacyKRCInterface.Robot.KRLVariables["M_Array_GlobalMessage[" + counterMsg.ToString() + "].Handle"].RawValue = 0;
                            string expr = "Clear_KrlMsg(" + msgHandle.ToString() + ")";
                            string result = LegacyKRCInterface.Robot.KRLVariables.ShowExpression(expr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One failing variable access ends the whole scan, and any slots not yet scanned
                // are left as they are.
                trace.WriteException(ex, true);
            }

        }

        /// <summary>
        /// ensure that the key supporting all the messages are contained in it
        /// </summary>
        /// <param name="wopUserModuleElement">the kxr</param>
        /// <param name="lang">the language to check and create</param>
        private void EnsureAllKeysOk(BelneVel.Common.XmlResources.Model.ModuleElement wopUserModuleElement, CultureInfo lang)
        {
            // add the text if missing on free
            bool mustsave = false;
            // Keys are built as base + type part + counter, with 100 slots for each type part.
            string[] typemessKey = new[] { MessageHelper.KeyPartSrc, 
                                          MessageHelper.KeyPartSub };

            // number of each message
            int messageNumber = 1;

            foreach (string currType in typemessKey)
            {
                for (int counterMsg = 1; counterMsg <= 100; counterMsg++)
                {

                    string MessageKey = MessageHelper.KeyMessageBase +
                                       currType + counterMsg.ToString();


                    ModuleEntryElementBase currentModuleEntry = wopUserModuleElement.GetElementByKey(MessageKey);
                    // there is no element in the kxr with this Key
                    if (currentModuleEntry == null)
                    {
                        // A missing slot is created as an undefined message, carrying its running
                        // number.
                        currentModuleEntry = new MessageElement(MessageKey);
                        (currentModuleEntry as MessageElement).MessageNumber = messageNumber;
                        (currentModuleEntry as MessageElement).MessageType = MessageType.Undefine;
                        wopUserModuleElement.AddElement(currentModuleEntry);
                    }

                    // message in the current language does not exist
                    // create one
                    TextElement txtElem = currentModuleEntry.GetTextByLanguage(lang.IetfLanguageTag);
                    if (txtElem == null)
                    {
                        try
                        {
                            txtElem = new TextElement(lang.IetfLanguageTag);
                            currentModuleEntry.AddTextElement(txtElem);
                            // A new text takes the developer-language text if there is one,
                            // otherwise the default "free" word for that language.
                            txtElem.Content = GetDefault_Content(currentModuleEntry, lang.IetfLanguageTag);

                            mustsave = true;

                        }
                        catch (Exception ex)
                        {
                            trace.WriteException(ex, true);
                        }
                    }

                    messageNumber++;
                }
            }

            // the UI messages
            var UimessEntryElt = wopUserModuleElement.Elements.Where(element => element is UiTextElement);
            // UI text entries that lack this language get the literal "free" text.
            foreach (ModuleEntryElementBase UimessEntry in UimessEntryElt)
            {
                TextElement txtElem = UimessEntry.GetTextByLanguage(lang.IetfLanguageTag);
                if (txtElem == null)
                {
                    try
                    {
                        TextElement newTextElement = new TextElement(lang.IetfLanguageTag);
                        newTextElement.Content = "free";
                        UimessEntry.AddTextElement(newTextElement);

                        mustsave = true;

                    }
                    catch (Exception ex)
                    {
                        trace.WriteException(ex, true);

                    }
                }
            }


            // write the KXR
            if (mustsave)
            {
                // The file is written only when something was added, so opening the view does not
                // change the file timestamp for no reason.
                SaveKxr();
            }
        }


        /// <summary>
        /// get the DEV language
        /// </summary>
        /// <returns></returns>
        private string GetDEV_DefaultLanguage()
        {

            return "en-DEV";
        }


        /// <summary>
        /// get content for DEV language
        /// </summary>
        /// <param name="FullCode">culture Iet for which the content is extracted</param>
        /// <returns></returns>
        private string GetDEV_DefaultContent(string FullCode)
        {
            string languageCodeSel = "";

            // For the developer language, the default word follows the current UI culture. For any
            // other language it follows that language's own code.
            if (Helpers.IsDeveloperLanguage(FullCode))
            {
                languageCodeSel = Helpers.GetLanguageCode(CultureSwitch.CurrentCulture.IetfLanguageTag);
            }
            else
            {
                languageCodeSel = Helpers.GetLanguageCode(FullCode);
            }

            switch (languageCodeSel)
            {
                case "fr":
                    // for french French language
                    return "Libre";


                default:
                    return "Free";
            }
        }


        /// <summary>
        /// get the default message able to be set in the sated language
        /// </summary>
        /// <param name="EntryElement"></param>
        /// <param name="fullCode"></param>
        /// <returns></returns>
        private string GetDefault_Content(ModuleEntryElementBase EntryElement, string fullCode)
        {
            // get Text element in the entry element
            string ContentToreturned = "";

            string DefContent = GetDEV_DefaultContent(fullCode);

            // SingleOrDefault throws if an entry has more than one developer-language text.
            TextElement DefBackElem = EntryElement.TextElements.SingleOrDefault(txtElem => Helpers.IsDeveloperLanguage(txtElem.LanguageCode));
            if (DefBackElem != null)
            {
                // The developer text is compared with the default word ignoring case. When they
                // match, the localized default is used. Any other developer text is copied as it
                // is.
                if (string.Equals(DefContent, DefBackElem.Content, StringComparison.InvariantCultureIgnoreCase))
                {
                    ContentToreturned = DefContent;
                }
                else
                {
                    // je considère que le développeur à eu raison de finaliser son code
                    ContentToreturned = DefBackElem.Content;
                }

                return ContentToreturned;
            }

            else return DefContent;


        }

        /// <summary>
        /// update of kxr
        /// 
        /// </summary>
        /// <param name="mess"></param>
        private void Manage(MessageFormBase mess)
        {

            // Only a changed message text is copied into the developer language.
            if (mess.InitialMessage != mess.Message)
            {
                ModuleEntryElementBase selectedEntryElement = WopUserModuleElement.GetElementByKey(mess.Key);
                // The developer-language text is updated only when the edited language is the
                // current UI language. A missing developer text is created first.
                if (CultureSwitch.CurrentCulture.IetfLanguageTag == SelectedCulture.IetfLanguageTag)
                {

                    string developerLanguage = GetDEV_DefaultLanguage();
                    // updae for Developer language
                    TextElement textselected = selectedEntryElement.GetTextByLanguage(developerLanguage);
                    if (textselected == null)
                    {
                        textselected = new TextElement(developerLanguage);
                        selectedEntryElement.AddTextElement(textselected);
                    }

                    textselected.Content = mess.Message;

                }
            }
        }

        #endregion
    }
}
