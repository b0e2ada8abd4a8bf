/*
 * Backs the equation editing dialog: three sub-equations and a global equation are each wrapped in
 * an ExpressionModel, and a 200 ms DispatcherTimer re-evaluates all four on the robot controller
 * through ShowExpression. Each evaluation sets a status, and any Unknow status counts as an error
 * that disables the OK command. The global equation is evaluated after its ConditionN tokens are
 * replaced by the bracketed sub-equation texts. OK and Cancel both stop the timer and call
 * CloseAction; OK then hands ValidAction a new Equation built from the current texts.
 */
using BelneVel.CoreUtil.Diagnostics.Trace;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.Extended;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class EditEquationViewModel : BaseDialogViewModel
    {
        #region Attributes


        /// <summary>
        /// Drives periodic re-evaluation; it runs from construction until OK or Cancel stops it.
        /// </summary>
        private DispatcherTimer refreshEquationsTimer;
        /// <summary>
        /// Last HasError value seen by RefreshStatus, so CanExecuteChanged fires only when the
        /// error state flips.
        /// </summary>
        private bool oldEquationHasError;
        private RelayCommand commandCancel;

        #endregion

        #region init

        public EditEquationViewModel(WopProductionViewModel productionModel, Call callOwner) : base(productionModel)
        {
            CallOwner = callOwner;

            oldEquationHasError = false;

            // Each model starts from the owner's stored text; Status keeps its default until the
            // first RefreshStatus below.
            Equation1Model = new ExpressionModel(CallOwner.Equation.Equation1);
            Equation2Model = new ExpressionModel(CallOwner.Equation.Equation2);
            Equation3Model = new ExpressionModel(CallOwner.Equation.Equation3);


            GlobalEquationModel = new ExpressionModel(CallOwner.Equation.GlobalEquation);                                        

            // Evaluates once immediately so the statuses are set before the first 200 ms tick.
            RefreshStatus();
            refreshEquationsTimer = new DispatcherTimer();
            refreshEquationsTimer.Interval = TimeSpan.FromMilliseconds(200);
            refreshEquationsTimer.Tick += RefreshEquationsTimer_Tick;
            refreshEquationsTimer.Start();
        }

        public Call CallOwner { get; }
        public ExpressionModel Equation1Model { get; }
        public ExpressionModel Equation2Model { get; }

        public ExpressionModel Equation3Model { get; }
        public ExpressionModel GlobalEquationModel { get; }

        /// <summary>
        /// Any one of the four models being Unknow is enough; False and True_Not_Needed do not
        /// count as errors.
        /// </summary>
        public bool HasError
        {
            get
            {
                return Equation1Model.Status == ExpressionState.Unknow || Equation2Model.Status == ExpressionState.Unknow || Equation3Model.Status == ExpressionState.Unknow
                        || GlobalEquationModel.Status == ExpressionState.Unknow;
            }
        }

        #endregion

        #region InternalActions

        private void RefreshEquationsTimer_Tick(object sender, EventArgs e)
        {
            // Restarting only after the refresh makes the 200 ms interval count from the end of
            // each evaluation rather than from its start.
            refreshEquationsTimer.Stop();
            RefreshStatus();
            refreshEquationsTimer.Start();
        }

        private void RefreshStatus()
        {
            EvaluateEquation(Equation1Model, ProductionModel.LegacyKRCInterface);
            EvaluateEquation(Equation2Model, ProductionModel.LegacyKRCInterface);

            EvaluateEquation(Equation3Model, ProductionModel.LegacyKRCInterface);
            EvaluateGlobalEquation(GlobalEquationModel, ProductionModel.LegacyKRCInterface);

            // The command is notified only on a change, e.g. false to true when one sub-equation
            // stops evaluating to TRUE or FALSE.
            if(HasError != oldEquationHasError)
            {
                oldEquationHasError = HasError;
                // commandOK stays null until something reads CommandOK, hence the
                // null-conditional; the notification is passed through
                // ProductionModel.DataBase.Invoke.
                ProductionModel.DataBase.Invoke(() => { commandOK?.RaiseCanExecuteChanged(); });
            }
            
        }

        /// <summary>
        /// Created lazily by CommandOK, so RefreshStatus can run before it exists, including the
        /// first call from the constructor.
        /// </summary>
        RelayCommand commandOK;

        /// <summary>
        /// Asks the controller to show the expression's value and maps the returned text to a
        /// status: "TRUE" or "FALSE" in any letter case give True or False, and any other text or
        /// any exception gives Unknow.
        /// </summary>
        private void EvaluateEquation(ExpressionModel model, ILegacyKRCInterface robot)
        {
            try
            {
                string v = robot.Robot.KRLVariables.ShowExpression(model.Expression);
                if (v.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                {
                    model.Status = ExpressionState.True;
                }
                else if (v.Equals("FALSE", StringComparison.InvariantCultureIgnoreCase))
                {
                    model.Status = ExpressionState.False;
                }
                else
                {
                    model.Status = ExpressionState.Unknow;
                }
            }
            catch
            {
                model.Status = ExpressionState.Unknow;
            }
        }

        /// <summary>
        /// Evaluates the expanded global equation in a fixed order: TRUE wins first, then an
        /// expansion that is literally a lone false or two or three bracketed falses joined by and,
        /// then FALSE. Other results and exceptions give Unknow, for example a null global text
        /// failing in Replace.
        /// </summary>
        private void EvaluateGlobalEquation(ExpressionModel model, ILegacyKRCInterface robot)
        {
            try
            {
                string tmp = GetGlobalEquationModelPreCompile();
                string result = robot.Robot.KRLVariables.ShowExpression(tmp);

                // Unlike EvaluateEquation, this comparison is case-sensitive.
                if (result == "TRUE")
                {
                    model.Status = ExpressionState.True;
                }
                else if (tmp == "false" || tmp == "(false)" || tmp == "(false) and (false)" || tmp == "(false) and (false) and (false)")
                {
                    // Example: global "Condition1 and Condition2" with both sub-equations "FALSE"
                    // expands to "(false) and (false)"; this check precedes the FALSE branch, so
                    // such input never becomes False.
                    model.Status = ExpressionState.True_Not_Needed;
                }
                else if (result == "FALSE")
                {
                    model.Status = ExpressionState.False;
                }
                else
                {
                    model.Status = ExpressionState.Unknow;
                }
            }
            catch
            {
                model.Status = ExpressionState.Unknow;
            }

        }

        /// <summary>
        /// Each ConditionN token becomes the Nth sub-equation in brackets, then the whole string is
        /// lowercased. For example, "Condition1 OR Condition2" with sub-equations "A" and "B" gives
        /// "(a) or (b)".
        /// </summary>
        private string GetGlobalEquationModelPreCompile()
        {
            string globalEquation = GlobalEquationModel.Expression;

            globalEquation = globalEquation.Replace("Condition1", "(" + Equation1Model.Expression + ")");
            globalEquation = globalEquation.Replace("Condition2", "(" + Equation2Model.Expression + ")");
            globalEquation = globalEquation.Replace("Condition3", "(" + Equation3Model.Expression + ")");

            return globalEquation.ToLowerInvariant();
        }

        #endregion

        #region InterfaceBinding

        public Action CloseAction { get; set; }
        public Action<Equation> ValidAction { get; set; }

        public ICommand CommandCancel
        {
            get
            {
                if (commandCancel == null)
                {
                    commandCancel = new RelayCommand(param => CancelExecute());
                }
                return commandCancel;
            }
        }

        private void CancelExecute()
        {            
            // Stopping the timer ends evaluation against the controller once the dialog is
            // dismissed.
            refreshEquationsTimer.Stop();
            CloseAction?.Invoke();
        }

        public ICommand CommandOK
        {
            get
            {
                if (commandOK == null)
                {
                    commandOK = new RelayCommand(param => OnOk(), param => CanExecuteOK());
                }
                return commandOK;
            }
        }

        /// <summary>
        /// OK is enabled only while HasError is false; RefreshStatus raises CanExecuteChanged when
        /// that flips.
        /// </summary>
        protected virtual bool CanExecuteOK()
        {
            return !HasError;
        }

        protected virtual void OnOk()
        {
            // The Equation copies only the current texts, not the statuses, and ValidAction runs
            // after CloseAction.
            refreshEquationsTimer.Stop();
            Equation eq = new Equation()
            {
                Equation1 = Equation1Model.Expression,
                Equation2 = Equation2Model.Expression,
                Equation3 = Equation3Model.Expression,
                GlobalEquation = GlobalEquationModel.Expression
            };

            CloseAction?.Invoke();
            ValidAction?.Invoke(eq);
        }
        #endregion
    }
}
