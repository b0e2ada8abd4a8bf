/*
 * Button that, when its command runs, asks the parent popup's view model to insert a token made of
 * "Condition" followed by the button's Value. For example, Value "2" gives "Condition2"; nothing
 * happens when there is no parent popup.
 */
using BelneVel.WopCore.SmartHmi.Extended;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class ButtonEquationKeyboard : ButtonElement
    {
        public override void Initialize(ExtendedPopupDefinition parentPopupDefinition)
        {
            base.Initialize(parentPopupDefinition);            
        }

        protected override void OnCommandExecuted(object param)
        {
            string n1 = this.Value;
            string conditionToken = string.Format("{0}{1}", "Condition", n1);
            if (ParentPopupDefinition != null)
            {                
                ParentPopupDefinition.ViewModel.FunctionInsert(conditionToken);
            }
        }
    }
}
