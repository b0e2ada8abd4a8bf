using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Variables.SmartHmi.Data;

namespace BelneVel.Variables.SmartHmi.ViewModels.Configuration
{
    /// <summary>
    /// The extra row used to enter a new item; it starts with an empty name and is never marked as
    /// new.
    /// </summary>
    public class EnumItemAddElement : EnumItemDeclarationElement
    {
        public EnumItemAddElement(EnumDeclarationParameter parent)
            : base(parent, null, false)
        {
        }

        public RelayCommand AddCommand
        {
            get
            {
                return parent.AddCommand;
            }
        }

        /// <summary>
        /// Validates teh given value if it is a valid enum item
        /// </summary>
        /// <param name="value">Value should be string</param>
        /// <returns>Error text or null</returns>
        public override string ValidValue(object value)
        {
            // Always valid, so the empty entry row shows no error before the user adds it.
            return null;
        }
    }
}
