/*
 * Code-behind for the production selection view; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour selectProductionDialog.xaml
    /// </summary>
    public partial class SelectProductionDialog : System.Windows.Controls.UserControl
    {
        public SelectProductionDialog()
        {
            InitializeComponent();
        }
    }
}
