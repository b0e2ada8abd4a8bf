using BelneVel.Common.Attributes;
using BelneVel.SmartHMI.UIFramework.ViewModel;
using BelneVel.WopCore.SmartHmi.ViewModels;

namespace BelneVel.WopCore.SmartHmi.Views
{
    /// <summary>
    /// The view "WopCore" (WopLicenseViewModel.VIEW_SYSTEMNAME_CONFIG): the licence of the options, which
    /// its view model opens while options are not valid.
    /// </summary>
    [ViewModelType(typeof(WopLicenseViewModel))]
    public partial class WopLicenseView : TouchViewBase
    {
        public WopLicenseView()
        {
            InitializeComponent();
        }
    }
}
