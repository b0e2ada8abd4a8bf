/*
 * Code-behind for the trajectory name dialog; it only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace BelneVel.WopCore.SmartHmi.UserService.Dialogs
{
    /// <summary>
    /// Interaction logic for NewTrajectoryServiceView.xaml
    /// </summary>
    public partial class NewTrajectoryServiceView : UserControl
    {
        public NewTrajectoryServiceView()
        {
            InitializeComponent();
        }
    }
}
