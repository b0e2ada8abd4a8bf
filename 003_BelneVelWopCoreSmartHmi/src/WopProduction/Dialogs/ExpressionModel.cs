/*
 * Bindable pair of an expression text and its evaluation state. Each setter raises PropertyChanged
 * only when the new value differs, so EditEquationViewModel can write the same status on every 200
 * ms refresh without repeated notifications.
 */
using BelneVel.CoreUtil.Windows;
using BelneVel.WopCore.Common.Utils;
using BelneVel.WopCore.Common.Production;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class ExpressionModel : NotifyPropertyChanged
    {
        string expression;
        ExpressionState status;

        /// <summary>
        /// Assigns the field directly, so no notification is raised for the initial text; Status
        /// starts at the enum's default.
        /// </summary>
        public ExpressionModel(string expression)
        {
            this.expression = expression;
        }

        public string Expression
        {
            get { return expression; }
            set
            {
                if (expression != value)
                {
                    expression = value;
                    FirePropertyChanged("Expression");
                }
            }
        }

        public ExpressionState Status
        {
            get => status;
            set
            {
                if (status != value)
                {
                    status = value;
                    FirePropertyChanged("Status");
                }
            }
        }
    }
}
