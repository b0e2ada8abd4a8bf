/*
 * Code-behind for the production editing view; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour EditProductionDialog.xaml
    /// </summary>
    public partial class EditProductionDialog : System.Windows.Controls.UserControl
    {
        public EditProductionDialog()
        {
            InitializeComponent();
        }
    }
}
