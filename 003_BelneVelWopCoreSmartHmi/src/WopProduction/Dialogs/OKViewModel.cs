/*
 * View model for a message dialog with only an OK button, holding a caption and a reference to the
 * parent view model. Its OK command raises OnClose and nothing else.
 */
using System;
using System.Windows.Input;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Common.ViewModel;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class OKViewModel : ViewModelBase
    {
        private ViewModelBase parentViewModel;

        private RelayCommand commandOK;

        public event EventHandler OnClose;

        /// <summary>
        /// Titre de la fenÃªtre. 
        /// </summary>
        public string Caption { get; set; }

        public OKViewModel(ViewModelBase parentViewModel)
        {
            this.parentViewModel = parentViewModel;

            Caption = "";
        }

        public OKViewModel(ViewModelBase parentViewModel, string caption) : this(parentViewModel)
        {
            Caption = caption;
        }

        public ViewModelBase ParentViewModel
        {
            get
            {
                return parentViewModel;
            }
        }

        #region OK
        public ICommand CommandOK
        {
            get
            {
                if (commandOK == null)
                {
                    commandOK = new RelayCommand(param => onOK());
                }

                return commandOK;
            }
        }

        private void onOK()
        {
            // The event arguments are null, not EventArgs.Empty, so a handler must not read them
            // without a null check.
            OnClose?.Invoke(this, null);
        }
        #endregion
    }
}
