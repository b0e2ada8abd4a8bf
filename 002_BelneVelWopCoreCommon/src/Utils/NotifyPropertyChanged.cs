/*
 * Base class that raises INotifyPropertyChanged events by property name. Derived setters call
 * FirePropertyChanged after changing a value, and the params overload raises one event per name in
 * the order given.
 */
namespace BelneVel.WopCore.Common.Utils
{
    public abstract class NotifyPropertyChanged : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void FirePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed from another thread
            // between the null check and the call cannot cause a null invocation.
            var eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public void FirePropertyChanged(params string[] propertyNames)
        {
            foreach (var p in propertyNames)
            {
                FirePropertyChanged(p);
            }
        }
    }

}
