/*
 * Holds an expression string and its last evaluated state, and raises change notifications only
 * when a value actually changes. The constructor sets the field directly, so the initial text
 * raises no notification, and Status starts at the enum's default value.
 */
using BelneVel.CoreUtil.Windows;
using BelneVel.WopCore.Common.Utils;
using BelneVel.WopCore.Common.Production;

namespace BelneVel.WopCore.SmartHmi.UserService
{
    /// <summary>
    /// Define a boolean expression
    /// </summary>
    public class ExpressionModel : NotifyPropertyChanged
    {
        private string expression;
        private ExpressionState status;

        public ExpressionModel(string expression) { this.expression = expression; }

        public string Expression
        {
            get
            {
                return expression;
            }
            set
            {
                // Ordinal comparison, so an edit that changes only case still counts as a change.
                if (expression != value)
                {
                    expression = value;
                    FirePropertyChanged("Expression");
                }
            }
        }

        public ExpressionState Status
        {
            get
            {
                return status;
            }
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
