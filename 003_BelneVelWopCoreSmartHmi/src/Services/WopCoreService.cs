using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Ade.Components;
using Ade.Components.Design;
using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.Common.Technology.MovementBasics;
using BelneVel.KRCModel.Robot;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.SmartHMI.UIFramework.ViewModel;

namespace BelneVel.WopCore.SmartHmi.Services
{
    /// <summary>
    /// Services shared by the WopCore screens: position touch-up and go-to on the controller, and the
    /// list selector popup of a view.
    /// </summary>
    [AdeComponentService(typeof(WopCoreService))]
    public class WopCoreService : AdeComponent
    {
        private ILegacyKRCInterface legacykrcinterface;

        public ILegacyKRCInterface LegacyKRCInterface => legacykrcinterface ?? (legacykrcinterface = GetService(typeof(ILegacyKRCInterface)) as ILegacyKRCInterface);

        /// <summary>
        /// A position may be taught only in T1, and only into a variable the controller knows.
        /// </summary>
        public bool CanTouchUp(string module, string variable)
        {
            if (LegacyKRCInterface.Robot.ModeOperation != OperationModes.T1)
                return false;
            try
            {
                LegacyKRCInterface.Robot.KRLVariables.ShowVar<string>(module, variable);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the robot to a position (KRL aggregate text) through the host's jogging; -1 keeps
        /// the current tool or base.
        /// </summary>
        public void GoTo(string position, int tool, int @base)
        {
            (GetService(typeof(Jogging)) as Jogging).MoveTo(position, tool, @base);
        }

        /// <summary>
        /// Opens the host's list selector at the element, its items shown with the template; the
        /// callback gets the chosen index, and the view as caller data.
        /// </summary>
        public void OpenListSelectorPopup(TouchViewBase view, FrameworkElement element, IList items, object selectedItem, DataTemplate itemTemplate, PopupCallback callback)
        {
            var settings = new Dictionary<string, object> { { "ItemTemplate", itemTemplate } };
            (GetService(typeof(IPopupManager)) as IPopupManager).OpenListSelectorPopup(new WPFInputControl(element), items, items.IndexOf(selectedItem), settings, callback, view);
        }
    }
}
