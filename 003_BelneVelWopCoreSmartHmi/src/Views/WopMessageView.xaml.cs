using BelneVel.Common.Attributes;
using BelneVel.SmartHMI.UIFramework.ViewModel;
using BelneVel.WopCore.SmartHmi.ViewModels;

namespace BelneVel.WopCore.SmartHmi.Views
{
    /// <summary>
    /// The view "WopMessage": the messages of the product, read and edited.
    /// </summary>
    [ViewModelType(typeof(WopMessageViewModel))]
    public partial class WopMessageView : TouchViewBase
    {
        public WopMessageView()
        {
            InitializeComponent();
        }
    }
}
