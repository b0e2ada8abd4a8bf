/*
 * Raises PropertyChanged only on the WPF application's dispatcher thread; a change reported from
 * another thread is handed to the dispatcher synchronously and re-enters FirePropertyChanged
 * there.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace BelneVel.Variables.SmartHmi.Data
{
    public class NotifierObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                FireOnDispatcherThread(propertyName);
            }
        }

        // Kept apart so that raising with no subscriber never touches WPF (absent under Mono).
        private void FireOnDispatcherThread(string propertyName)
        {
            {
                if (Thread.CurrentThread.Equals(Application.Current.Dispatcher.Thread))
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                else
                {
                    // Invoke blocks the caller until the handlers finish, and re-entering
                    // FirePropertyChanged checks for subscribers again on the UI thread.
                    Application.Current.Dispatcher.Invoke(() => FirePropertyChanged(propertyName));
                }
            }
        }
    }


}
