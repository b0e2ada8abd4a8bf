/*
 * View model for editing a service item's boolean expression. It copies the item's Expression into
 * an ExpressionModel and, through a DispatcherTimer, asks the controller to evaluate it every 500
 * ms, setting Status to True, False or Error. OK is enabled while editing is allowed and the
 * expression is not in error. CanExecuteChanged is raised only when either of those inputs
 * changes. Cancel and OK stop the timer; OK then closes the dialog and passes the edited text to
 * ValidAction.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.WopCore.Common.Production;

namespace BelneVel.WopCore.SmartHmi.UserService.Dialogs
{
    public class EditEquationViewModel : BaseDialogViewModel
    {
        private DispatcherTimer refreshEquationsTimer;
        private bool oldAllowToEdit;
        private bool oldEquationHasError;
        private RelayCommand commandOK;

        /// <summary>
        /// The expression is evaluated once before the timer starts, so HasError is right on first
        /// display. commandOK is still null at that point, so no notification is raised.
        /// </summary>
        public EditEquationViewModel(UserServiceViewModel userServiceModel, TrajectoryServiceItem serviceItem) : base(userServiceModel)
        {
            this.oldEquationHasError = false;
            this.oldAllowToEdit = this.UserServiceModel.AllowToEdit;
            this.EquationModel = new ExpressionModel(serviceItem.Expression);

            this.ServiceItem = serviceItem;
            RefreshStatus();
            this.refreshEquationsTimer = new DispatcherTimer();
            this.refreshEquationsTimer.Interval = TimeSpan.FromMilliseconds(500);
            this.refreshEquationsTimer.Tick += RefreshEquationsTimer_Tick;
            this.refreshEquationsTimer.Start();
        }

        public TrajectoryServiceItem ServiceItem
        {
            get;
        }

        public ExpressionModel EquationModel
        {
            get;
        }
        
        public bool CanInsertManualRequestVariable => this.UserServiceModel.AllowToEdit && this.ServiceItem is UserServiceItemModel;

        public bool HasError
        {
            get { return this.EquationModel.Status == ExpressionState.Error; }
        }

        private void RefreshEquationsTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped for the tick and restarted at the end, so the next 500 ms
            // interval is counted from the end of this evaluation and controller round trips do
            // not overlap.
            this.refreshEquationsTimer.Stop();
            if (this.oldAllowToEdit != this.UserServiceModel.AllowToEdit)
            {
                this.oldAllowToEdit = this.UserServiceModel.AllowToEdit;
                this.FirePropertyChanged("CanInsertManualRequestVariable");
                this.commandOK?.RaiseCanExecuteChanged();
            }
            this.RefreshStatus();
            this.refreshEquationsTimer.Start();
        }

        private void RefreshStatus()
        {
            // Compares against the last seen error state, so a notification goes out only on a
            // transition. For example, Error to True raises one, while True to False does not.
            EvaluateEquation(EquationModel, UserServiceModel.LegacyKRCInterface);
            if (this.HasError != this.oldEquationHasError)
            {
                this.oldEquationHasError = this.HasError;
                this.commandOK?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Only TRUE or FALSE, ignoring case, count as valid. Any other reply, a null reply or any
        /// exception sets Error.
        /// </summary>
        private void EvaluateEquation(ExpressionModel model, ILegacyKRCInterface robot)
        {
            try
            {
                var retour = robot.Robot.KRLVariables.ShowExpression(model.Expression);
                if (retour.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                {
                    model.Status = ExpressionState.True;
                }
                else if (retour.Equals("FALSE", StringComparison.InvariantCultureIgnoreCase))
                {
                    model.Status = ExpressionState.False;
                }
                else
                {
                    model.Status = ExpressionState.Error;
                }
            }
            catch
            {
                model.Status = ExpressionState.Error;
            }
        }

        public Action<string> ValidAction
        {
            get;
            set;
        }

        protected override void onCancel()
        {
            // The timer is stopped before closing so evaluation ends once the dialog is dismissed.
            this.refreshEquationsTimer.Stop();
            base.onCancel();
        }

        public ICommand CommandOK
        {
            get
            {
                if (commandOK == null)
                    commandOK = new RelayCommand(
                        (param) => this.OnOk(), 
                        (param) => this.CanExecuteOK());

                return commandOK;
            }
        }

        protected virtual bool CanExecuteOK()
        {
            // Virtual, so derived dialogs can change the rule.
            return this.UserServiceModel.AllowToEdit && !this.HasError;
        }

        protected virtual void OnOk()
        {
            // Stops evaluation, closes the dialog, then hands over the edited expression.
            this.refreshEquationsTimer.Stop();
            CloseAction?.Invoke();
            ValidAction?.Invoke(this.EquationModel.Expression);
        }
    }
}
