// Stand-in for the host SDK (BelneVel.Common.ApplicationServices.Popups): popups (keyboard, list selector) opened
// for an input control. The controls are WPF: this part runs only in the real host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BelneVel.Common.ApplicationServices.Popups
{
  public enum PopupEvent
  {
    Confirmed,
    AfterClosed,
    /// <summary>The popup was closed by confirming a choice (the list selector's result is the chosen index).</summary>
    CloseConfirmed
  }

  public delegate void PopupCallback(PopupEvent popupEvent, object callerData, object result);

  public interface IInputControl
  {
  }

  public class WPFInputControl : IInputControl
  {
    public WPFInputControl(FrameworkElement control)
    {
      Control = control;
    }

    public FrameworkElement Control { get; }
  }

  public interface IPopupManager
  {
    /// <summary>Shows items to choose from; callback gets the chosen index as result.</summary>
    void OpenListSelectorPopup(IInputControl control, IList items, int selectedIndex, Dictionary<string, object> settings, PopupCallback callback, object callerData);
  }

  /// <summary>Opens the popups of a view's input controls.</summary>
  public class PopupAdapter
  {
    public PopupAdapter(Control control, IServiceProvider serviceProvider)
    {
    }

    /// <summary>The popup open now: its content and the callback its closing calls.</summary>
    public object OpenContent { get; private set; }
    public PopupCallback OpenCallback { get; private set; }

    /// <summary>Opens a popup showing the content at the target.</summary>
    protected void OpenPopup(object content, FrameworkElement target, PopupCallback callback, object callerData)
    {
      OpenContent = content;
      OpenCallback = callback;
    }
  }

  /// <summary>The popup keyboard for touch input controls.</summary>
  public class TouchableDevicePopupAdapter : PopupAdapter
  {
    public TouchableDevicePopupAdapter(Control control, IServiceProvider serviceProvider) : base(control, serviceProvider)
    {
    }

    protected virtual void OpenPopupKeyboard(IInputControl editControl, PopupCallback callback, object callerData)
    {
    }

    protected virtual void OnPopupClosed(IInputControl editControl)
    {
    }
  }
}
