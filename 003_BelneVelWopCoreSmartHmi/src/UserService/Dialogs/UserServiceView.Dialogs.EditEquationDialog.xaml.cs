/*
 * Code-behind for the equation editor. Its button handler inserts the service item's CallBy
 * variable name at the expression box's caret.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelneVel.WopCore.SmartHmi.UserService.Dialogs
{
    /// <summary>
    /// Interaction logic for EditEquationDialog.xaml
    /// </summary>
    public partial class EditEquationDialog : UserControl
    {
        public EditEquationDialog()
        {
            this.InitializeComponent();
        }

        private EditEquationViewModel ViewModel => this.DataContext as EditEquationViewModel;

        /// <summary>
        /// Does nothing when the item has no CallBy name. For example, the expression "A AND " with
        /// the caret at 6 and CallBy "B" becomes "A AND B", and the caret moves to 7, just past the
        /// insertion.
        /// </summary>
        private void InsertManualRequestVariable_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.ServiceItem != null && !string.IsNullOrEmpty(ViewModel.ServiceItem.CallBy))
            {
                var equation = ViewModel.EquationModel.Expression;
                var selectIndex = this.part_Expression.CaretIndex;
                equation = equation.Insert(selectIndex, ViewModel.ServiceItem.CallBy);
                ViewModel.EquationModel.Expression = equation;
                this.part_Expression.CaretIndex = selectIndex + ViewModel.ServiceItem.CallBy.Length;
            }
        }
    }
}
