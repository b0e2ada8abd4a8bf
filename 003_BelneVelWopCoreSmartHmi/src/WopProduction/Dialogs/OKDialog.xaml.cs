using System.Windows.Controls;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour OKDialog.xaml
    /// </summary>
    public partial class OKDialog : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; this code-behind holds no logic.
        /// </summary>
        public OKDialog()
        {
            InitializeComponent();
        }
    }
}
