/*
 * View model for a dialog that asks for one string and reports whether it was confirmed or
 * cancelled. Each change to Text re-queries the OK command, and that query runs the optional
 * ControlText validator, which writes its message into ErrorText. OK sets Result to OK, clears the
 * validator and raises OnClose. Cancel sets Result to Cancel and raises OnClose. Result holds the
 * outcome by the time OnClose handlers run.
 */
using System;
using System.Windows.Forms;
using BelneVel.Common.ViewModel;
using System.Windows.Input;
using BelneVel.CoreUtil.Windows.Input;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class EnterStringViewModel : ViewModelBase
    {
        private ICommand commandOK;
        private ICommand commandCancel;

        private ViewModelBase parentViewModel;

        private string text;

        private string errortext;

        /// <summary>
        /// Optional validator that takes the current text and returns an error message; a null or
        /// empty return means the text is acceptable, and when no validator is set every text is
        /// accepted.
        /// </summary>
        private Func<string, string> controlText;

        public event EventHandler OnClose;

        /// <summary>
        /// Resultat de la fenetre.
        /// </summary>
        public DialogResult Result { get; set; }

        /// <summary>
        /// Titre de la fenÃªtre. 
        /// </summary>
        public string Caption { get; set; }

        public string Text
        {
            get { return text; }
            set
            {
                if (value != text)
                {
                    text = value;
                    // The OK command's enabled state depends on the text, so it is re-queried
                    // after every change; this getter call also creates the command on first use.
                    FirePropertyChanged("Text");
                    (CommandOK as BelneVel.CoreUtil.Windows.Input.RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        ///  Texte d'erreur.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return errortext;
            }

            set
            {
                if (value != errortext)
                {
                    errortext = value;
                    FirePropertyChanged("ErrorText");
                }
            }
        }

        public Func<string, string> ControlText
        {
            get
            {
                return controlText;
            }

            set
            {
                controlText = value;
            }
        }

        public EnterStringViewModel(ViewModelBase parentViewModel)
        {
            this.parentViewModel = parentViewModel;

            Result = DialogResult.None;
            Caption = "";
            // The field text starts out null, so assigning "" counts as a change and runs the
            // setter, which is also what first builds CommandOK.
            Text = "";
        }

        public EnterStringViewModel(ViewModelBase parentViewModel, string caption) : this(parentViewModel)
        {
            Result = DialogResult.None;
            Caption = caption;
        }

        #region OK Annuler
        public ICommand CommandOK
        {
            get
            {
                if (commandOK == null)
                {
                    commandOK = new RelayCommand(param => onOK(), param => onCanExecuteOK());
                }

                return commandOK;
            }
        }

        /// <summary>
        /// Runs the validator on each query and, as a side effect, keeps ErrorText in step: an
        /// empty message clears it and enables OK, any other message is shown and disables OK.
        /// </summary>
        private bool onCanExecuteOK()
        {
            if (controlText != null)
            {
                var control = ControlText(text);

                if (control == null || string.IsNullOrEmpty(control))
                {
                    ErrorText = "";
                    return true;
                }
                else
                {
                    ErrorText = control;
                    return false;
                }
            }

            return true;
        }

        private void onOK()
        {
            Result = DialogResult.OK;

            // With the validator cleared, any later CanExecute query returns true without calling
            // it.
            ControlText = null;

            OnClose?.Invoke(this, EventArgs.Empty);
        }

        // Command Annuler
        public ICommand CommandCancel
        {
            get
            {
                if (commandCancel == null)
                {
                    commandCancel = new RelayCommand(param => onCancel());
                }

                return commandCancel;
            }
        }
        /// <summary>
        /// Unlike OK, cancelling leaves ControlText in place.
        /// </summary>
        private void onCancel()
        {
            Result = DialogResult.Cancel;

            OnClose?.Invoke(this, EventArgs.Empty);
        }

        public ViewModelBase ParentViewModel
        {
            get
            {
                return parentViewModel;
            }
        }

        #endregion
    }
}
