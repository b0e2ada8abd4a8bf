using System.Windows.Input;
using BelneVel.CoreUtil.Windows.Input;

namespace BelneVel.WopCore.SmartHmi.Extended
{
    /// <summary>
    /// One key of a popup keyboard; pressing it inserts its Value unless a subclass does otherwise.
    /// </summary>
    public class ButtonElement : PopupViewDefinitionBase
    {
        private RelayCommand command;

        public string Value { get; set; }

        public ICommand Command => command ?? (command = new RelayCommand(param => OnCommandExecuted(param)));

        protected virtual void OnCommandExecuted(object param)
        {
            ParentPopupDefinition?.ViewModel.FunctionInsert(Value);
        }
    }
}
