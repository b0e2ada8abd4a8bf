using System;
using System.Windows.Controls;
using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.Common.ViewModel;
using BelneVel.SmartHMI.UIFramework.ViewModel;

namespace BelneVel.WopCore.SmartHmi.Extended
{
    /// <summary>
    /// Popup adapter of a view whose text boxes may carry an ExtendedManager.PopupDefinition: such a
    /// text box gets that keyboard, editing its text through an ExtendedViewModel; the others get
    /// the host's keyboard.
    /// </summary>
    public class ExtendedPopupAdapter : TouchableDevicePopupAdapter
    {
        private readonly TouchViewBase view;

        public ExtendedPopupAdapter(TouchViewBase view, IServiceProvider serviceProvider)
            : base(view, serviceProvider)
        {
            this.view = view;
        }

        protected override void OpenPopupKeyboard(IInputControl editControl, PopupCallback callback, object callerData)
        {
            var textBox = (editControl as WPFInputControl)?.Control as TextBox;
            var definition = textBox == null ? null : ExtendedManager.GetPopupDefinition(textBox);
            if (definition == null)
            {
                base.OpenPopupKeyboard(editControl, callback, callerData);
                return;
            }
            var model = new ExtendedViewModel((view.ConnectedViewModel as ViewModelBase)?.Resources, textBox.Text);
            model.PropertyChanged += (s, e) =>
            {
                textBox.Text = model.Text;
                textBox.CaretIndex = model.CaretIndex;
            };
            definition.Initialize(model);
            OpenPopup(definition.PopupView, textBox, callback, callerData);
        }
    }
}
