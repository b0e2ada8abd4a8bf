/*
 * Provides attached properties that XAML uses to hang extra data and commands on controls.
 * PopupDefinition and CommandParameter are only stored. The three command properties
 * (double-click, left button down, TreeView selection change) have change callbacks that add or
 * remove one shared static event handler. When the event fires, the handler reads the command from
 * the sender at that moment and calls Execute. Double-click and click pass the shared
 * CommandParameter value; the TreeView command gets the event arguments instead. Only targets that
 * are a Control, or a TreeView for the selection property, get a handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace BelneVel.WopCore.SmartHmi.Extended
{
    /// <summary>
    /// Special manager class to extend HmiTouchUi features
    /// - Add event handles that use commands.
    /// </summary>
    public class ExtendedManager:DependencyObject
    {
        #region Popup Extension

        /// <summary>
        /// Holds an ExtendedPopupDefinition on any element, defaulting to null. No change callback
        /// is registered, so setting it only stores the object and code must read it back through
        /// GetPopupDefinition.
        /// </summary>
        public static readonly DependencyProperty PopupDefinitionProperty =
    DependencyProperty.RegisterAttached("PopupDefinition", typeof(ExtendedPopupDefinition), typeof(ExtendedManager)
        , new FrameworkPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static ExtendedPopupDefinition GetPopupDefinition(DependencyObject obj)
        {
            return (ExtendedPopupDefinition)obj.GetValue(PopupDefinitionProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static void SetPopupDefinition(DependencyObject obj, ExtendedPopupDefinition value)
        {
            obj.SetValue(PopupDefinitionProperty, value);
        }

        #endregion

        #region Command Extension

      
        /// <summary>
        /// One parameter value shared by the double-click and click commands on the same element.
        /// The TreeView selection command does not read it.
        /// </summary>
        public static  DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object),
            typeof(ExtendedManager), new UIPropertyMetadata(null));

        public static void SetCommandParameter(DependencyObject target, object value)
        {
            target.SetValue(ExtendedManager.CommandParameterProperty, value);
        }
        public static object GetCommandParameter(DependencyObject target)
        {
            return target.GetValue(ExtendedManager.CommandParameterProperty);
        }

        #endregion

        #region Command DoubleClick

        public static DependencyProperty CommandDoubleClickProperty =
            DependencyProperty.RegisterAttached("CommandDoubleClick",
            typeof(ICommand), typeof(ExtendedManager),
            new UIPropertyMetadata(CommandDoubleClickChanged));

        public static void SetCommandDoubleClick(DependencyObject target, ICommand value)
        {
            target.SetValue(ExtendedManager.CommandDoubleClickProperty, value);
        }

        /// <summary>
        /// Subscribes only on a null to non-null change and unsubscribes only on non-null to null.
        /// Example: null to cmdA adds the handler, cmdA to cmdB changes nothing, cmdB to null
        /// removes it. Swapping commands needs no resubscription because the handler reads the
        /// current value when the event fires, and the guard keeps the handler from being added
        /// twice. A target that is not a Control is ignored.
        /// </summary>
        private static void CommandDoubleClickChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Control control = target as Control;
            if (control != null)
            {
                if ((e.NewValue != null) && (e.OldValue == null))
                {
                    control.MouseDoubleClick += OnMouseDoubleClick;
                }
                else if ((e.NewValue == null) && (e.OldValue != null))
                {
                    control.MouseDoubleClick -= OnMouseDoubleClick;
                }
            }
        }

        /// <summary>
        /// The sender is the control the handler was added to, so its own attached command and
        /// parameter are used.
        /// </summary>
        private static void OnMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            Control control = sender as Control;
            ICommand command =
                (ICommand)control.GetValue(
                    ExtendedManager.CommandDoubleClickProperty);
            object commandParameter =
                control.GetValue(
                    ExtendedManager.CommandParameterProperty);
            command.Execute(commandParameter);
        }

        #endregion

        #region Command Click (Left Mouse Down Reggion)

        public static DependencyProperty CommandClickProperty =
            DependencyProperty.RegisterAttached("CommandClick",
            typeof(ICommand), typeof(ExtendedManager),
            new UIPropertyMetadata(CommandClickChanged));

        public static void SetCommandClick(DependencyObject target, ICommand value)
        {
            target.SetValue(ExtendedManager.CommandClickProperty, value);
        }

        private static void CommandClickChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Control control = target as Control;
            if (control != null)
            {
                if ((e.NewValue != null) && (e.OldValue == null))
                {
                    // The command runs on the press of the left button, not on its release, and
                    // the event is not marked handled.
                    control.MouseLeftButtonDown += MouseLeftButtonDown;
                }
                else if ((e.NewValue == null) && (e.OldValue != null))
                {
                    control.MouseLeftButtonDown -= MouseLeftButtonDown;
                }
            }
        }

        private static void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Control control = sender as Control;
            ICommand command =
                (ICommand)control.GetValue(
                    ExtendedManager.CommandClickProperty);
            object commandParameter =
                control.GetValue(
                    ExtendedManager.CommandParameterProperty);
            command.Execute(commandParameter);
        }

        #endregion


        #region Command TreeView SelectedItemChanged

        public static DependencyProperty CommandTreeViewSelectedProperty =
            DependencyProperty.RegisterAttached("CommandTreeViewSelected",
            typeof(ICommand), typeof(ExtendedManager),
            new UIPropertyMetadata(CommandTreeViewSelectedChanged));

        public static void SetCommandTreeViewSelected(DependencyObject target, ICommand value)
        {
            target.SetValue(ExtendedManager.CommandTreeViewSelectedProperty, value);
        }

        private static void CommandTreeViewSelectedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Control control = target as Control;
            // A TreeView is a Control, so in practice only the TreeView check decides whether the
            // handler is attached.
            if (control != null && control is TreeView)
            {
                if ((e.NewValue != null) && (e.OldValue == null))
                {
                    (control as TreeView).SelectedItemChanged += TreeViewSelectedItemChanged;
                    
                }
                else if ((e.NewValue == null) && (e.OldValue != null))
                {
                    (control as TreeView).SelectedItemChanged -= TreeViewSelectedItemChanged;
                }
            }
        }

        private static void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Control control = sender as Control;
            ICommand command =
                (ICommand)control.GetValue(
                    ExtendedManager.CommandTreeViewSelectedProperty);
            // The whole RoutedPropertyChangedEventArgs is passed as the parameter, so the command
            // receives both OldValue and NewValue of the selection.
            command.Execute(e);
        }

        #endregion

    }

}
