/*
 * Popup definition for the global equation keyboard. Two commands forward a string command
 * parameter to the parent popup's view model, one to SendFunctions and one to FunctionInsert; null
 * or non-string parameters are ignored. Initialize also initializes the optional nested View with
 * the same parent popup, so the inner definition reaches the same view model.
 */
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.Extended;
using System.Windows.Input;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class GlobalEquationKeyboard : PopupViewDefinitionBase
    {
        #region Members

        private RelayCommand commandFunctions;
        private RelayCommand commandInsert;

        /// <summary>
        /// Optional inner popup definition; if it is set before Initialize, it receives the same
        /// parent.
        /// </summary>
        private PopupViewDefinitionBase view;
        #endregion

        public override void Initialize(ExtendedPopupDefinition parentPopupDefinition)
        {
            base.Initialize(parentPopupDefinition);
            if (View != null)
            {
                View.Initialize(parentPopupDefinition);
            }

        }

        public ICommand CommandFonctions
        {
            get
            {
                if (commandFunctions == null)
                {
                    commandFunctions = new RelayCommand(param => onExecuteFunctions(param));
                }
                return commandFunctions;
            }
        }

        private void onExecuteFunctions(object param)
        {
            if (param != null && param is string)
            {
               
                ParentPopupDefinition.ViewModel.SendFunctions((string)param);
            }
        }

        public ICommand CommandInsert
        {
            get
            {
                if (commandInsert == null)
                {
                    commandInsert = new RelayCommand(param => onExecuteInsert(param));
                }
                return commandInsert;
            }
        }

        private void onExecuteInsert(object param)
        {
            if (param != null && param is string)
            {
                ParentPopupDefinition.ViewModel.FunctionInsert((string)param);
            }
        }

        /// <summary>
        /// Setting View after Initialize leaves the new view uninitialized, because only Initialize
        /// passes the parent on.
        /// </summary>
        public PopupViewDefinitionBase View { get => view; set => view = value; }
    }
}
