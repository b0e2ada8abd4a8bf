/*
 * Builds the configuration page by turning the plugin configuration's groups into GroupModel
 * filters and its parameters into typed parameter view models, then shows the parameters of the
 * selected group. Initialize has to run before OnConnected. Initialize fills Filters and Elements.
 * OnConnected connects the groups and selects the first filter, and that selection runs
 * RefreshList, which connects the parameters of the chosen group. Culture, user-mode and timer
 * callbacks reach only the parameters in the cached ElementsFiltered sequence. Disconnect reaches
 * all of them. Saving goes through SaveCommand, while OnClose saves only pending signal and enum
 * declarations.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Model;
using BelneVel.Variables.SmartHmi.Configuration;
using BelneVel.Variables.SmartHmi.ViewModels;

namespace BelneVel.Variables.SmartHmi.ViewModels.Configuration
{
    public class ConfigurationPage : PageModel
    {
        // Attributes
        private ObservableCollection<GroupModel> filters;
        /// <summary>
        /// Set it through SelectedFilter so that the cached element list is cleared and the new
        /// group's parameters get connected.
        /// </summary>
        private GroupModel selectedFilter;

        /// <summary>
        /// Holds a deferred LINQ query rather than a copied list, so each enumeration re-reads
        /// Elements. Null means RefreshList has asked for it to be rebuilt.
        /// </summary>
        private IEnumerable<ParameterModelBase> elementsFiltered;
        private RelayCommand saveCommand;
        /// <summary>
        /// True while OnClose runs, so that OnTimerRefresh leaves parameters alone while they are
        /// being saved.
        /// </summary>
        private bool CloseInProgress;

        private bool hasMultiGroup = false;

        // Constructor
        public ConfigurationPage(Environment environment) : base(environment)
        {
            // Nothing there
        }

        public override void Initialize()
        {
            base.Initialize();

            // With no plugin configuration, no filters or parameters are created, but the Filters
            // change notification below still fires.
            if(Environment.PluginConfiguration != null)
            {
                bool mainFound = false;
                foreach (ParametersGroupConfigData group in Environment.PluginConfiguration.Groups)
                {
                    GroupModel newGroup = new GroupModel(this);
                    newGroup.Initialize(group);

                    // Only the first main group moves to the front, and later main groups keep
                    // configuration order. Example: groups A, B(main), C(main) give [A], then [B,
                    // A], then [B, A, C].
                    if(newGroup.IsMain && !mainFound)
                    {
                        mainFound = true;
                        Filters.Insert(0, newGroup);
                    }
                    else
                    {
                        Filters.Add(newGroup);
                    }

                    // Creates the parameters
                    foreach (ParameterConfigData param in group.Parameters)
                    {
                        // A parameter whose constructor or Initialize throws is skipped without a
                        // trace, because Elements.Add comes after Initialize. The remaining
                        // parameters are still created.
                        try
                        {
                            ParameterModelBase newParameter = null;
                            // Any type not listed here leaves newParameter null, so that parameter
                            // is dropped.
                            switch (param.Type)
                            {
                                case VariableType.Bool:
                                    newParameter = new BoolVariableParameter(this);
                                    break;
                                case VariableType.Int:
                                    newParameter = new IntVariableParameter(this);
                                    break;
                                case VariableType.InAddress:
                                case VariableType.OutAddress:
                                    // One class serves both directions. The flag is true for
                                    // InAddress and false for OutAddress.
                                    newParameter = new InOutVariableParameter(this, (param.Type == VariableType.InAddress));
                                    break;
                                case VariableType.Real:
                                    newParameter = new RealVariableParameter(this);
                                    break;
                                case VariableType.String:
                                    newParameter = new StringVariableParameter(this);
                                    break;
                                case VariableType.Enum:
                                    newParameter = new EnumVariableParameter(this);
                                    break;
                                case VariableType.Signal:
                                    newParameter = new SignalDeclarationParameter(this);
                                    break;
                                case VariableType.DeclEnum:
                                    newParameter = new EnumDeclarationParameter(this);
                                    break;
                                case VariableType.ImageSelector:
                                    newParameter = new ImageVariableParameter(this);
                                    break;
                            }
                            if (newParameter != null)
                            {
                                newParameter.Initialize(newGroup, param);
                                Elements.Add(newParameter);
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }

                // No group marked with <IsMain> set, add one default
                GroupModel main = Filters.FirstOrDefault(gr => gr.IsMain);
                // If no group reports IsMain, a DefaultGroup initialized with null goes first.
                // Together with the branch above, this means Filters is never empty once a
                // configuration exists.
                if (main == null)
                {
                    DefaultGroup defaultGroup = new DefaultGroup(this);
                    defaultGroup.Initialize(null);
                    Filters.Insert(0, defaultGroup);
                }
                
                // Counts the default group too. Example: one configured group without IsMain gives
                // the default plus that group, Count 2, so the value is true.
                HasMultiGroup = Filters?.Count > 1;
            }

            FirePropertyChanged("Filters");
        }

        #region Properties
        /// <summary>
        /// Created lazily on first read, so callers never see null.
        /// </summary>
        public ObservableCollection<GroupModel> Filters
        {
            get
            {
                if (filters == null)
                {
                    filters = new ObservableCollection<GroupModel>();
                }
                return filters;
            }
        }

        public GroupModel SelectedFilter
        {
            get
            {
                return selectedFilter;
            }
            set
            {
                // Assigning the group that is already selected does nothing, so its parameters are
                // not reconnected and the list is not rebuilt.
                if (selectedFilter != value)
                {
                    selectedFilter = value;
                    FirePropertyChanged(nameof(SelectedFilter));
                    RefreshList();
                }
            }
        }

        public bool HasMultiGroup
        {
            get => hasMultiGroup;
            private set
            {
                if (hasMultiGroup != value)
                {
                    hasMultiGroup = value;
                    FirePropertyChanged(nameof(HasMultiGroup));
                }
            }
        }

        /// <summary>
        /// The result is cached until RefreshList clears it. While SelectedFilter is not set, an
        /// empty list is returned and nothing is cached.
        /// </summary>
        public IEnumerable<ParameterModelBase> ElementsFiltered
        {
            get
            {
                if (elementsFiltered == null)
                {
                    if (this.SelectedFilter == null)
                    {
                        return Enumerable.Empty<ParameterModelBase>();
                    }
                    // A filter named like the plugin technology, compared without regard to case,
                    // shows every parameter. Example: technology "Foo" and filter "FOO" yield all
                    // of Elements.
                    if (string.Equals(this.SelectedFilter.Name, Environment.PluginTechnologyName, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        elementsFiltered = Elements;
                    }
                    else
                    {
                        // Parameters match when their group name equals the selected filter's
                        // name, compared invariantly and without regard to case.
                        elementsFiltered = Elements.Where(el => string.Equals(el.Group.Name, this.SelectedFilter.Name, System.StringComparison.InvariantCultureIgnoreCase));
                    }
                }
                return elementsFiltered;
            }
        }

        /// <summary>
        /// Rebuilds the visible list and connects each of its parameters that is not yet connected.
        /// Parameters of other groups stay unconnected until their group is selected, and ones
        /// connected earlier stay connected.
        /// </summary>
        private void RefreshList()
        {
            elementsFiltered = null;
            // The cache must be cleared first, or this loop and the notification would still see
            // the previous group's list.
            foreach (ParameterModelBase el in this.ElementsFiltered.Where(el => !el.IsConnected))
            {
                el.OnConnected();
            }
            FirePropertyChanged("ElementsFiltered");
        }

        public override bool IsDirty
        {
            get
            {
                // Looks at every parameter, not just the visible group, so edits in a hidden group
                // still count as unsaved.
                return Elements.Any(dle => dle.IsDirty);
            }
        }

        public bool HasError
        {
            get
            {
                return Elements.Any(dle => dle.HasError);
            }
        }

        /// <summary>
        /// Built once on first access. Its enablement is re-evaluated when RefreshRequest raises
        /// CanExecuteChanged.
        /// </summary>
        public RelayCommand SaveCommand =>
            saveCommand ??=
                new RelayCommand(
                    p => ExecuteSaveCommand(p),
                    p => CanExecuteSaveCommand(p));

        private bool CanExecuteSaveCommand(object param)
        {
            // Saving is allowed only when at least one parameter changed and none reports an
            // error.
            return this.IsDirty && !this.HasError;
        }

        private void ExecuteSaveCommand(object param)
        {
            // Runs Save synchronously on the application's UI dispatcher, whichever thread
            // executes the command.
            Application.Current.Dispatcher.Invoke(() => this.Save());
        }
        #endregion

        /// <summary>
        /// Returns whether the page may close. If there are unsaved changes with errors, the user
        /// is asked, and Yes closes without saving while No keeps the page open. Otherwise the
        /// dirty signal and enum declarations without errors are saved and the page closes. Other
        /// dirty parameter kinds are not saved here.
        /// </summary>
        public override bool OnClose()
        {
            CloseInProgress = true;
            // Unsaved changes without errors do not prompt, and neither do errors without unsaved
            // changes.
            if (IsDirty && HasError)
            {                
                CloseInProgress = false;
                return MessageHasError();
            }
            else
            {                
                // The busy indicator wraps only the declaration saves and ends before the page
                // reports that it may close.
                Environment.DialogService.BeginBusy(false);
                IEnumerable<ParameterModelBase> pending = Elements.Where(e => e.IsDirty);
                foreach (ParameterModelBase element in pending)
                {
                    if (element is SignalDeclarationParameter || element is EnumDeclarationParameter)
                    {
                        // HasError is checked per element, so one faulty declaration does not stop
                        // the valid ones from being saved.
                        if (element.IsDirty && !element.HasError)
                        {
                            element.Save();
                        }
                    }
                }
                Environment.DialogService.EndBusy();

                CloseInProgress = false;
                return true;
            }
        }

        /// <summary>
        /// Shows a modal Yes/No question whose title and text come from the resource keys given.
        /// Only Yes returns true, and any other result returns false.
        /// </summary>
        private bool MessageHasError()
        {
            MessageBoxButtons mbbuttons = MessageBoxButtons.YesNo;
            var result = Environment.DialogService.ModalMessageBox(
                this.Environment.Resources,
                "SaveDialogTitle",
                MessageBoxSymbol.Question,
                mbbuttons,
                "DialogMessageSaveChanges");

            switch (result)
            {
                // If YES, return True to close
                case MessageBoxButtons.Yes: return true;
                // If NO (any other case), do not close
                case MessageBoxButtons.No:
                default:
                    return false;
            }
        }

        #region From Script Interface
        /// <summary>
        /// Finds a parameter by configuration name, compared after lower-casing both sides with
        /// invariant rules, and reads its public Value property through reflection. Returns null
        /// when there is no match or the type has no Value property. Two parameters with the same
        /// name make SingleOrDefault throw.
        /// </summary>
        public override object GetValueFrom(string name)
        {
            ParameterModelBase foundElement = Elements.SingleOrDefault(elem => elem.Configuration.Name.ToLowerInvariant() == name.ToLowerInvariant());
            if (foundElement != null)
            {
                PropertyInfo pi = null;
                try
                {
                    // Access to public "Value" property
                    pi = foundElement.GetType().GetProperty("Value");
                }
                catch (System.Exception) { }
                // GetProperty throws when several Value properties match, for example when one is
                // hidden by a derived type. The catch turns that case into a null result.
                return (pi != null) ? pi.GetValue(foundElement, null) : null;
            }
            return null;
        }
        #endregion


        #region ViewModel management
        /// <summary>
        /// Groups are connected before a filter is selected, because setting SelectedFilter
        /// immediately connects that group's parameters through RefreshList.
        /// </summary>
        public override void OnConnected()
        {
            base.OnConnected();

            foreach (GroupModel ch in Filters)
            {
                ch.OnConnected();
            }

            if (Filters.Count > 0)
            {
                // Filters[0] is the main or default group that Initialize put first.
                SelectedFilter = Filters[0];
            }

        }

        /// <summary>
        /// Disconnects every parameter, including those never connected because their group was
        /// never selected, and then the groups.
        /// </summary>
        public override void OnDisconnect()
        {
            foreach (ParameterModelBase el in Elements)
            {
                el.OnDisconnect();
            }
            foreach (GroupModel ch in Filters)
            {
                ch.OnDisconnect();
            }
            base.OnDisconnect();
        }

        public override void OnCultureChanged()
        {
            base.OnCultureChanged();
            // Only the parameters of the selected group are updated here.
            foreach (ParameterModelBase el in ElementsFiltered)
            {
                el.OnCultureChanged();
            }

            foreach (GroupModel ch in Filters)
            {
                ch.OnCultureChanged();
            }
        }
        public override void OnUserModeChanged()
        {
            base.OnUserModeChanged();

            foreach (ParameterModelBase el in ElementsFiltered)
            {
                el.OnUserModeChanged();
            }

            foreach (GroupModel ch in Filters)
            {
                ch.OnUserModeChanged();
            }
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
                       
            // Skipped while OnClose is saving, so refreshes do not run on parameters being saved.
            if (!CloseInProgress)
            {
                foreach (ParameterModelBase el in ElementsFiltered)
                {
                    el.OnTimerRefresh();
                }

                foreach (GroupModel ch in Filters)
                {
                    ch.OnTimerRefresh();
                }
            }
        }

        public override void RefreshRequest()
        {
            base.RefreshRequest();
            // Lets the Save button re-check IsDirty and HasError after a refresh.
            SaveCommand.RaiseCanExecuteChanged();
        }
        #endregion
    }
}
