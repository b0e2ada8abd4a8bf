/*
 * Declares two attached properties. CommandFilter lets an ICommand act as the Filter handler of a
 * CollectionViewSource: setting the property subscribes a static handler, and clearing it
 * unsubscribes that handler. Each filter event is then forwarded to the command as its
 * FilterEventArgs, so the command decides acceptance. EnsureUpadateSource is a plain bool attached
 * property with a default of false and no change callback.
 */
using System.Windows;
using System.Windows.Input;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class DependencyHelper : DependencyObject
    {
        /// <summary>
        /// The change callback does the event wiring, so attaching the property in XAML is enough
        /// to enable filtering.
        /// </summary>
        public static DependencyProperty CommandFilterProperty = DependencyProperty.RegisterAttached("CommandFilter",
            typeof(ICommand), typeof(DependencyHelper), new UIPropertyMetadata(CommandFilterPropertyChanged));

        public static void SetCommandFilter(DependencyObject target, ICommand value)
        {
            target.SetValue(CommandFilterProperty, value);
        }

        public static ICommand GetCommandFilter(DependencyObject target)
        {
            return target.GetValue(CommandFilterProperty) as ICommand;
        }

        private static void CommandFilterPropertyChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Data.CollectionViewSource collectionViewSource = target
                as System.Windows.Data.CollectionViewSource;

            if (collectionViewSource != null)
            {
                // Subscribing happens only on the change from null to a command, and unsubscribing
                // only on the change back to null. Swapping one command for another leaves the
                // single subscription in place, and FilterRequest picks up the new command because
                // it reads the property on every call. Targets that are not a CollectionViewSource
                // are ignored.
                if (e.NewValue != null && e.OldValue == null)
                {
                    collectionViewSource.Filter +=
                        new System.Windows.Data.FilterEventHandler(FilterRequest);
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    collectionViewSource.Filter -=
                        new System.Windows.Data.FilterEventHandler(FilterRequest);
                }
            }
        }

        private static void FilterRequest(object sender, System.Windows.Data.FilterEventArgs e)
        {
            System.Windows.Data.CollectionViewSource collectionViewSource =
                sender as System.Windows.Data.CollectionViewSource;
            // The command is read from the sender at each event, so the handler itself holds no
            // state. Execute receives the FilterEventArgs, and the command sets Accepted on it.
            var cmdFilter = (ICommand)collectionViewSource.GetValue(CommandFilterProperty);
            cmdFilter.Execute(e);
        }

        public static bool GetEnsureUpadateSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnsureUpadateSourceProperty);
        }

        public static void SetEnsureUpadateSource(DependencyObject obj, bool value)
        {
            obj.SetValue(EnsureUpadateSourceProperty, value);
        }

        /// <summary>
        /// Only stored and read by the accessors above; nothing here reacts when it changes.
        /// </summary>
        public static readonly DependencyProperty EnsureUpadateSourceProperty =
            DependencyProperty.RegisterAttached("EnsureUpadateSource", typeof(bool), typeof(DependencyHelper), new PropertyMetadata(false));
    }
}
