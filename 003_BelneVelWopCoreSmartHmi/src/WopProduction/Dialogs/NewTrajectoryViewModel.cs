/*
 * View model for the dialog that names a trajectory and, in create mode, chooses its source: a
 * template, or an existing local or global trajectory to import. Without create mode the dialog
 * only renames, and OK then needs only an accepted name. Each name change runs
 * ProductionAccess.ValidTrajectoryName and re-queries OK. The validator also receives names to
 * avoid, which the constructor loads on a background call; until that call completes they are
 * null. OK captures the inputs, invokes CloseAction, then calls the template, import or rename
 * action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows.Input;
using System.Windows.Data;
using System.ComponentModel;
using System.Globalization;

using BelneVel.Common.ViewModel;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.WopCore.Common.Production;
using BelneVel.CoreUtil.Windows.Dialogs;
using BelneVel.Common.ResourceAccess;
using BelneVel.WopCore.SmartHmi.Utils;





namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class NewTrajectoryViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Passed to the name validator together with the new text; it defaults to "".
        /// </summary>
        public string InitialName { get; set; } = "";

        private string text = "";

        private CreateType createType;
        private ICollectionView templatesView;
        private TrajectoryTemplate selectedTemplate;
        private ICollectionView trajectoriesView;
        private TrajectoryBase selectedTrajectory;

        private string errortext;

        /// <summary>
        /// True while Text is empty; while it is true, selecting a trajectory to import copies that
        /// trajectory's name into Text.
        /// </summary>
        private bool generateAuto = true;

        private RelayCommand commandOK;
        private RelayCommand commandCancel;

        public NewTrajectoryViewModel(WopProductionViewModel productionModel, string CaptionKey, bool createMode, TrajectoryNameValidationContext context)
            : base(productionModel)
        {
            Caption = Resources.Strings[CaptionKey];
            IsCreateMode = createMode;
            Context = context;
            // Template creation is the starting mode, and the first template, or null when there
            // are none, is preselected.
            CreateType = CreateType.Template;
            selectedTemplate = productionModel.DataBase.TrajectoryTemplateRepository.Templates.FirstOrDefault();
            // The empty starting name is checked at once, so ErrorText and the OK state are
            // correct before the user types.
            Validation();
            AsyncMethodCaller caller = new AsyncMethodCaller(RefreshKrlMethod);

            // RefreshKrlMethod runs asynchronously through the delegate's BeginInvoke, and
            // RefreshKrlCompleted is the callback; the constructor returns without waiting.
            caller.BeginInvoke(RefreshKrlCompleted, null);
        }

        public bool IsCreateMode { get; }

        /// <summary>
        /// Contexte des noms.
        /// </summary>
        public TrajectoryNameValidationContext Context { get; }

        /// <summary>
        /// Montre ou cache les messages d'information en fonction du nombre de templates.
        /// </summary>
        public bool ShowInformation { get; set; }

        /// <summary>
        /// Message d'information
        /// </summary>
        public string Information { get; set; }

        private CreateType CreateType
        {
            get
            {
                return createType;
            }
            set
            {
                // The value is stored without an equality check, and the two mode flags and the
                // two selector visibilities derived from it are notified together.
                createType = value;
                FirePropertyChanged("ByTemplateMode");
                FirePropertyChanged("ByImportMode");
                FirePropertyChanged("ImportSelectorVisible");
                FirePropertyChanged("TemplateSelectorVisible");
            }
        }

        public bool ByTemplateMode
        {
            get { return CreateType == CreateType.Template; }
            set
            {
                // Only setting true switches the mode; setting false is ignored, so the option set
                // to true decides the mode.
                if (value && CreateType != CreateType.Template)
                {
                    CreateType = CreateType.Template;
                }
            }
        }

        public bool ByImportMode
        {
            get { return CreateType == CreateType.DuplicationImport; }
            set
            {
                if (value && CreateType != CreateType.DuplicationImport)
                {
                    CreateType = CreateType.DuplicationImport;
                }
            }
        }

        public bool ImportChoiceVisible
        {
            get
            {
                // Importing is offered only when creating in a multi-production setup.
                return IsCreateMode && ProductionModel.IsMultiProduction;
            }
        }

        public bool ImportSelectorVisible { get { return ImportChoiceVisible && CreateType == CreateType.DuplicationImport; } }

        /// <summary>
        /// Montre les choix templates seulement pour les robots possédant des templates.
        /// </summary>
        public bool TemplateChoiceVisible
        {
            get
            {
                // Needs create mode and at least one template; with multi-production one template
                // is enough, otherwise more than one is needed. Example: a single production with
                // exactly one template hides the choice, and the preselected template is used.
                return IsCreateMode && ProductionModel.DataBase.TrajectoryTemplateRepository.Templates.Count > 0
                                    && (ProductionModel.IsMultiProduction
                                        || (ProductionModel.DataBase.TrajectoryTemplateRepository.Templates.Count > 1 && !ProductionModel.IsMultiProduction));
            }
        }

        /// <summary>
        /// Active ou pas les templates.
        /// </summary>
        public bool TemplateChoiceEnable
        {
            get
            {
                // The template choice is enabled only with multi-production.
                return ProductionModel.IsMultiProduction;
            }
        }

        /// <summary>
        /// Montrez la liste déroulante des templates.
        /// </summary>
        public bool TemplateSelectorVisible { get { return TemplateChoiceVisible && CreateType == CreateType.Template && ProductionModel.DataBase.TrajectoryTemplateRepository.Templates.Count > 1; } }

        /// <summary>
        /// Montre la zone des choix si au moins un choix est visible.
        /// </summary>
        public bool AllChoiceVisible
        {
            get
            {
                // Shows the choice area when either import or template choice is shown.
                return ImportChoiceVisible || TemplateChoiceVisible;
            }
        }

        /// <summary>
        /// Liste des templates.
        /// </summary>
        public ICollectionView TemplatesView
        {
            get
            {
                if (templatesView == null)
                {
                    // The view is built once, on first access, from a copy of the template list,
                    // so later changes to the repository do not appear in it.
                    var templates = ProductionModel.DataBase.TrajectoryTemplateRepository.Templates.ToList();
                    templatesView = new ListCollectionView(templates);
                }

                return templatesView;
            }
        }

        /// <summary>
        /// Template sélectionné.
        /// </summary>
        public TrajectoryTemplate SelectedTemplate
        {
            get
            {
                return selectedTemplate;
            }
            set
            {
                if (selectedTemplate != value)
                {
                    selectedTemplate = value;
                    FirePropertyChanged("SelectedTemplate");
                    (CommandOK as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }


        /// <summary>
        /// Collection des trajectoires disponibles à l'import.
        /// </summary>
        public ICollectionView TrajectoriesView
        {
            get
            {
                if (trajectoriesView == null)
                {
                    // Every Trajectory in every production, sorted by name; each is cast to
                    // TrajectoryBase so it can share one list with the global trajectories.
                    var locals = from traj in ProductionModel.DataBase.ProductionRepository.Productions.SelectMany(prod => prod.Trajectories.OfType<Trajectory>())
                                 orderby traj.Name
                                 select (TrajectoryBase)traj;

                    var globals = from traj in ProductionModel.DataBase.GlobalRepository.Trajectories
                                  orderby traj.Name
                                  select traj;

                    List<TrajectoryBase> trajectories = new List<TrajectoryBase>();
                    trajectories.AddRange(locals);
                    // Local trajectories come first and globals after, each block sorted on its
                    // own.
                    trajectories.AddRange(globals);

                    trajectoriesView = new ListCollectionView(trajectories);

                    // Items are grouped by production name, or under a label for global
                    // trajectories, when the view supports grouping.
                    if (trajectoriesView.CanGroup)
                    {
                        trajectoriesView.GroupDescriptions.Add(new TrajectoryGroupDescription(Resources));
                    }
                }

                return trajectoriesView;
            }
        }

        /// <summary>
        /// Trajectoire à importer.
        /// </summary>
        public TrajectoryBase SelectedTrajectory
        {
            get
            {
                return selectedTrajectory;
            }
            set
            {
                if (selectedTrajectory != value)
                {
                    selectedTrajectory = value;
                    FirePropertyChanged("SelectedTrajectory");
                    (CommandOK as RelayCommand).RaiseCanExecuteChanged();
                    // A newly selected trajectory may supply the name while automatic naming is
                    // on.
                    ManageName();
                }
            }
        }


        /// <summary>
        /// Nouveau nom de la trajectoire.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                if (value != text)
                {
                    text = value;
                    FirePropertyChanged("Text");
                    // The name is checked before automatic naming is updated; clearing Text to ""
                    // turns automatic naming back on.
                    Validation();
                    generateAuto = string.IsNullOrEmpty(text);
                }
            }
        }

        public string ErrorText
        {
            get
            {
                return errortext;
            }

            private set
            {
                if (value != errortext)
                {
                    errortext = value;
                    FirePropertyChanged("ErrorText");
                }
            }
        }

        /// <summary>
        /// Validation des noms.
        /// </summary>
        private void Validation()
        {
            string error = Trajectory_ControlName(Text);

            if (string.IsNullOrEmpty(error))
            {
                // A null or empty result both give an empty ErrorText, which OK treats as
                // accepted.
                ErrorText = "";
            }
            else
            {
                ErrorText = error;
            }

            (CommandOK as RelayCommand).RaiseCanExecuteChanged();
        }

        private string Trajectory_ControlName(string text)
        {

            // The validator receives the current production, the naming context and
            // WrongTrajNames, which stays null until the background load completes.
            var errors = ProductionAccess.ValidTrajectoryName(Text, InitialName, ProductionModel.CurrentProduction, Context, WrongTrajNames, Resources);

            // Messages are joined with line breaks and trimmed; an empty list gives "" and a null
            // list gives null.
            var aggregateErr = errors == null ? null : errors.Aggregate("", (cum, cur) => cum + Environment.NewLine + cur).Trim();

            return aggregateErr;

        }

        /// <summary>
        /// Prendre le même nom que la  trajectoire sélectionné.
        /// </summary>
        private void ManageName()
        {
            if (generateAuto && SelectedTrajectory != null)
            {
                // The name is written to the field rather than through Text, so generateAuto stays
                // true and a later selection can replace it.
                text = SelectedTrajectory.Name;
                FirePropertyChanged("Text");
                Validation();
            }
        }

        /// <summary>
        /// Liste des noms de fonctions et variables à éviter.
        /// </summary>
        private IEnumerable<string> WrongTrajNames { get; set; }

        /// <summary>
        /// Gathers global variable names and function names from KrlModel as names to avoid for
        /// trajectories.
        /// </summary>
        private IEnumerable<string> RefreshKrlMethod()
        {
            List<string> names = new List<string>();
            names.AddRange(KrlModel.GetGlobalVariableName());
            names.AddRange(KrlModel.GetAllFunctionsName());

            return names;
        }

        /// <summary>
        /// Runs on completion of the background call; EndInvoke returns the name list or rethrows
        /// an exception from RefreshKrlMethod, and such an exception is caught and dropped, leaving
        /// WrongTrajNames as it was.
        /// </summary>
        private void RefreshKrlCompleted(IAsyncResult ar)
        {
            try
            {
                AsyncResult result = (AsyncResult)ar;
                AsyncMethodCaller caller = (AsyncMethodCaller)result.AsyncDelegate;

                // Retrieve the results of the asynchronous call.
                WrongTrajNames = caller.EndInvoke(ar);
            }
            catch (Exception)
            {
            }
            finally
            {

            }
        }

        #region Action

        /// <summary>
        /// Each action is assigned by the owner of the dialog; any that is left null is skipped.
        /// </summary>
        public Action<string, TrajectoryTemplate> ValidTemplateAction { get; set; }
        public Action<string, TrajectoryBase> ValidImportAction { get; set; }
        public Action<string> ValidRenameAction { get; set; }
        public Action CloseAction { get; set; }

        #endregion

        #region Command OK Annuler

        // Command OK
        public ICommand CommandOK
        {
            get
            {
                if (commandOK == null)
                {
                    commandOK = new RelayCommand(param => onOK(), param => onCanExecuteOK());
                }

                return commandOK;
            }
        }

        private bool onCanExecuteOK()
        {
            // Renaming needs no source; creating needs a selection that matches the current mode,
            // for example a chosen trajectory when importing.
            bool choice = !IsCreateMode
                       || (ByImportMode  && SelectedTrajectory != null)
                       || (ByTemplateMode && SelectedTemplate != null);

            bool nameAccepted = string.IsNullOrEmpty(ErrorText);

            return choice && nameAccepted;
        }

        private void onOK()
        {
            // The inputs are captured before CloseAction runs, so the actions get the values
            // chosen when OK was pressed.
            TrajectoryTemplate template = SelectedTemplate;
            TrajectoryBase importTraj = SelectedTrajectory;
            string newName = Text;
            CloseAction?.Invoke();

            if (IsCreateMode)
            {
                // Only the source for the current mode is passed on; a selection made in the other
                // mode is ignored.
                switch (CreateType)
                {
                    case CreateType.Template: ValidTemplateAction?.Invoke(newName, template); break;
                    case CreateType.DuplicationImport: ValidImportAction?.Invoke(newName, importTraj); break;
                }
            }
            else
            {
                // Outside create mode only the new name is reported.
                ValidRenameAction?.Invoke(newName);
            }
        }

        // Command Annuler
        public ICommand CommandCancel
        {
            get
            {
                if (commandCancel == null)
                {
                    commandCancel = new RelayCommand(param => onCancel());
                }

                return commandCancel;
            }
        }

        private void onCancel()
        {
            CloseAction?.Invoke();
        }

        #endregion
    }

    /// <summary>
    /// Groups the import list by owner: a trajectory that has a ProductionOwner is filed under that
    /// production's name, and a global trajectory under a localized label.
    /// </summary>
    class TrajectoryGroupDescription : GroupDescription
    {
        private IIndexedResourceAccessor Resources;

        public TrajectoryGroupDescription(IIndexedResourceAccessor resources)
        {
            Resources = resources;
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            if (item != null)
            {
                // A Trajectory without an owner does not match this test and falls through to the
                // GlobalTrajectory check.
                if (item is Trajectory && (item as Trajectory).ProductionOwner != null)
                    return (item as Trajectory).ProductionOwner.Name;
                else if (item is GlobalTrajectory)
                    return Resources.GetString(this, "WP-GroupNameGlobalTrajectories");
            }
            // Null items and items that match neither case share the group named "".
            return "";
        }
    }
}
