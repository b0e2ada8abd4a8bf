/*
 * View model for the dialog that asks for a trajectory name. Each change to Text runs Validation,
 * which puts the first failing rule's message into ErrorText. OK is enabled only while ErrorText
 * is empty; onOK closes the dialog and then passes the name to ValidRenameAction. The constructor
 * starts a background load of KRL global variable and function names. Until that load finishes,
 * WrongTrajNames stays null and the reserved-name rule is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using BelneVel.CoreUtil.Windows;
using BelneVel.WopCore.Common.Utils;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.KRL;
using BelneVel.WopCore.Common.Production;

namespace BelneVel.WopCore.SmartHmi.UserService.Dialogs
{
    /// <summary>
    /// View model for dialog box
    /// </summary>    
    public class NewTrajectoryServiceModel : BaseDialogViewModel
    {
        /// <summary>
        /// The first character must be a letter, followed by letters, digits or underscores. For
        /// example, "Traj_01" matches, while "1Traj" and "Traj-1" do not. Length is checked
        /// separately.
        /// </summary>
        public static Regex TrajectoryNameValidChar = new Regex(@"^([a-zA-Z]+)([a-zA-Z0-9_]*)$");

        /// <summary>
        /// When set, a name equal to it (case-insensitive) counts as keeping the current name and
        /// bypasses the reserved-name and used-in-production rules.
        /// </summary>
        public string InitialName { get; set; } = "";

        private CreateType createType;

        private ICollectionView trajectoriesView = null;

        private TrajectoryBase selectedTrajectory;

        private string text = "";

        private string errortext;

        private RelayCommand commandOK;

        /// <summary>
        /// Validation runs once here, so ErrorText starts with the empty-name message and OK starts
        /// disabled. BeginInvoke runs RefreshKrlMethod asynchronously and calls RefreshKrlCompleted
        /// when it ends.
        /// </summary>
        public NewTrajectoryServiceModel(UserServiceViewModel userServiceModel, string CaptionKey, bool createMode) : base(userServiceModel)
        {
            this.Caption = Resources.Strings[CaptionKey];
            IsCreateMode = createMode;

            Validation();

            var caller = new AsyncMethodCaller(this.RefreshKrlMethod);

            caller.BeginInvoke(new AsyncCallback(this.RefreshKrlCompleted), null);
        }

        public bool IsCreateMode
        {
            get;
        }

        public TrajectoryNameValidationContext Context
        {
            get;
        }

        #region Mode selection

        /// <summary>
        /// Mode : creation par template ou import de trajectoire
        /// </summary>
        private CreateType CreateType
        {
            get
            {
                return this.createType;
            }
            // Setting the mode raises change notifications for four dependent mode and visibility
            // property names.
            set
            {
                this.createType = value;
                FirePropertyChanged("ByTemplateMode");
                FirePropertyChanged("ByImportMode");
                FirePropertyChanged("ImportSelectorVisible");
                FirePropertyChanged("TemplateSelectorVisible");
            }
        }
        public ICollectionView TrajectoriesView
        {
            get
            {
                return this.trajectoriesView;
            }
        }

        public TrajectoryBase SelectedTrajectory
        {
            get { return this.selectedTrajectory; }
            set
            {
                // A change of selection re-queries whether OK can run.
                if (selectedTrajectory != value)
                {
                    selectedTrajectory = value;
                    FirePropertyChanged("SelectedTrajectory");
                    (CommandOK as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }

        #endregion

        #region ControlName Page

        /// <summary>
        /// TextBox control
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                // Only a real change notifies and re-validates the name.
                if (value != this.text)
                {
                    this.text = value;
                    FirePropertyChanged("Text");
                    Validation();
                }
            }
        }

        /// <summary>
        /// Error text
        /// </summary>
        public string ErrorText
        {
            get
            {
                return this.errortext;
            }
            private set
            {
                if (value != this.errortext)
                {
                    this.errortext = value;
                    FirePropertyChanged("ErrorText");
                }
            }
        }

        /// <summary>
        /// Try to validate current name
        /// </summary>
        private void Validation()
        {
            // The rule check returns "" when the name is valid, and IsNullOrEmpty also treats a
            // null message as valid. CanExecuteChanged is raised afterwards so the OK button
            // follows ErrorText.
            var ret = Trajectory_ControlName(this.Text);
            if (string.IsNullOrEmpty(ret))
            {
                this.ErrorText = "";
            }
            else
            {
                this.ErrorText = ret;
            }            

            (this.CommandOK as RelayCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Rules are checked in order and the first failure wins: empty, reserved KRL name, used in
        /// a production, character pattern, longer than 24. For example, "1abc" fails the pattern
        /// and gets TS-TrajectoryFormatName. A 25-letter name passes the pattern and then fails the
        /// length rule.
        /// </summary>
        private string Trajectory_ControlName(string name)
        {
            bool errorName = string.IsNullOrEmpty(name);
            if (errorName)
            {
                return this.Resources.GetString(this, "TS-TrajectoryNameEmpty");
            }

            var isTrajectoryRename = !string.IsNullOrEmpty(InitialName) && InitialName.Equals(name, StringComparison.InvariantCultureIgnoreCase);
            // This value is a nullable bool and is null while the KRL names are not loaded, so the
            // == true test lets the name through.
            var isWrongName = this.WrongTrajNames?.Any(text => text.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (isWrongName == true && !isTrajectoryRename)
            {
                return this.Resources.GetString(this, "TS-TrajectoryNameWrong");
            }

            // If ProductionManagment is null the result is null, which counts as not used. Names
            // are compared across all trajectories of every production, ignoring case.
            var isTrajUsed = this.UserServiceModel.ProductionManagment?.DataBase.ProductionRepository.Productions
                .SelectMany(prod => prod.Trajectories)
                .Any(traj => traj.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

            if (isTrajUsed == true && !isTrajectoryRename)
            {
                return this.Resources.GetString(this, "TS-TrajectoryUsedInProduction");
            }

            // Check if char is authorized
            if (NewTrajectoryServiceModel.TrajectoryNameValidChar.IsMatch(name) == false)
            {
                return this.Resources.GetString(null, "TS-TrajectoryFormatName");
            }

            // Names of up to 24 characters are accepted; 25 or more are rejected.
            if (name.Length > 24)
            {
                return this.Resources.GetString(null, "TS-TrajectoryNameTooLong");
            }
            return "";
        }

        private IEnumerable<string> WrongTrajNames { get; set; }

        /// <summary>
        /// Runs on a background thread and merges global variable names with function names into
        /// one list.
        /// </summary>
        private IEnumerable<string> RefreshKrlMethod()
        {
            List <string> list = new List<string>();
            list.AddRange(BelneVel.WopCore.SmartHmi.Utils.KrlModel.GetGlobalVariableName());
            list.AddRange(BelneVel.WopCore.SmartHmi.Utils.KrlModel.GetAllFunctionsName());
            return list;
        }


        /// <summary>
        /// EndInvoke returns the list or rethrows what RefreshKrlMethod threw. Any failure is
        /// swallowed, which leaves WrongTrajNames null. Validation is not re-run here, so a name
        /// typed before the load completes is checked against the list only when it next changes.
        /// </summary>
        private void RefreshKrlCompleted(IAsyncResult ar)
        {
            try
            {
                var result = (System.Runtime.Remoting.Messaging.AsyncResult)ar;
                var caller = (AsyncMethodCaller)result.AsyncDelegate;
                WrongTrajNames = caller.EndInvoke(ar);

            }
            catch (Exception)
            {

            }
        }


        #endregion

        public Action<string> ValidRenameAction
        {
            get;
            set;
        }

        public ICommand CommandOK
        {
            get
            {
                if (commandOK == null)
                    commandOK = new RelayCommand(
                        (param) => this.onOK(),
                        (param) => this.onCanExecuteOK());

                return commandOK;
            }
        }

        private bool onCanExecuteOK()
        {
            // OK is enabled only while there is no error message.
            bool canExecute = string.IsNullOrEmpty(ErrorText);

            return canExecute;
        }

        private void onOK()
        {            
            // The dialog closes before the accepted name is handed to ValidRenameAction.
            CloseAction?.Invoke();
            ValidRenameAction?.Invoke(Text);
        }
    }

}
