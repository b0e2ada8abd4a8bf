/*
 * Code-behind for the Variables view bound to LuxuriousViewModel. It forwards the connection
 * argument to the view model, lets the view model's page veto closing, and supplies
 * KeyboardAdapter as its popup adapter.
 */
using System.Windows;
using Ade.Components;
using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.Common.Attributes;
using BelneVel.SmartHMI.UIFramework.ViewModel;
using BelneVel.Variables.SmartHmi.ViewModels;

namespace BelneVel.Variables.SmartHmi.Views
{
    [ViewModelType(typeof(LuxuriousViewModel))]
    public partial class LuxuriousView
    {
        public LuxuriousView()
        {
            this.InitializeComponent();
        }

        protected override void OnConnected(string viewSystemName, object connectionArgument)
        {
            // The view model receives the argument as a string before the base connection logic
            // runs.
            ViewModel.InitializeArguments(connectionArgument.ToString());
            base.OnConnected(viewSystemName, connectionArgument);
        }

        protected override void OnDisconnecting()
        {
            base.OnDisconnecting();
        }

        public LuxuriousViewModel ViewModel
        {
            // Null when the connected view model is not a LuxuriousViewModel.
            get { return ConnectedViewModel as LuxuriousViewModel; }
        }

        public override void RequestClose()
        {
            // Closing goes ahead only when the view model allows it. A configuration page with
            // unsaved errors asks the user first.
            if (ViewModel.OnClose())
            {
                base.RequestClose();
            }
        }

        protected override PopupAdapter CreatePopupAdapter()
        {
            // Uses KeyboardAdapter so that flagged text boxes update their bindings when the
            // keyboard closes.
            return new KeyboardAdapter(this, ServiceProvider);
        }

    }
}
