/*
 * Code-behind for the new trajectory view; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour newTrajectoryDialog.xaml
    /// </summary>
    public partial class NewTrajectoryDialog : UserControl
    {
        public NewTrajectoryDialog()
        {
            InitializeComponent();
        }
    }
}
