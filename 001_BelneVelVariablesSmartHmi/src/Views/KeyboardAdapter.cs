/*
 * Adapts the touch keyboard popup for this view. Opening is passed straight to the base adapter.
 * When a popup closes, a flagged TextBox has its Text pushed into its binding source, so the value
 * the user typed reaches the view model at once.
 */
using System.Windows.Controls;
using System.Windows.Data;

using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.Variables.SmartHmi.Utils;
using System;
using System.Windows;

namespace BelneVel.Variables.SmartHmi.Views
{
    public class KeyboardAdapter : TouchableDevicePopupAdapter
    {
        public KeyboardAdapter(Control control, IServiceProvider serviceProvider)
                : base(control, serviceProvider)
        {
        }

        protected override void OpenPopupKeyboard(IInputControl editControl,
                                                    PopupCallback callback,
                                                    object callerData)
        {
            base.OpenPopupKeyboard(editControl, callback, callerData);
        }

        protected override void OnPopupClosed(IInputControl editControl)
        {
            // The base close handling runs first, then the binding update below.
            base.OnPopupClosed(editControl);
            if (editControl != null)
            {
                if (editControl is WPFInputControl)
                {
                    WPFInputControl inputControl = (editControl as WPFInputControl);
                    if(inputControl.Control != null)
                    {
                        // Only controls flagged through DependencyHelper get the explicit update.
                        // Controls that are not TextBoxes, or TextBoxes without a Text binding,
                        // leave the expression null and are skipped.
                        if(DependencyHelper.GetEnsureUpadateSource(inputControl.Control))
                        {
                            BindingExpression be = null;
                            var textBox = inputControl.Control as TextBox;
                            if (textBox != null)
                            {
                                be = textBox.GetBindingExpression(TextBox.TextProperty);
                            }
                            if (be != null)
                            {
                                // Writes the current text to the bound property immediately,
                                // without waiting for the binding's own update trigger.
                                be.UpdateSource();
                            }
                        }
                    }

                }
            }
        }
    }
}
