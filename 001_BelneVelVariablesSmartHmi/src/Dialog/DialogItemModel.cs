/*
 * Holds one open dialog: its content model, caption, buttons and one RelayCommand that every
 * button of the dialog shares. The command's parameter is a DialogResult, and the caller supplies
 * the execute action and the optional can-execute predicate. The buttons list and the command are
 * created on first access. DialogModel.ShowDialog sets the delegates and then hands ResultCommand
 * to each DialogButton it adds.
 */
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Model;
using System;
using Environment = BelneVel.Variables.SmartHmi.Data.Environment;
using System.Collections.Generic;

namespace BelneVel.Variables.SmartHmi.Dialog
{
    public class DialogItemModel : ModelBase
    {
        private List<DialogButton> dialogResults;
        private ModelBase model;
        private RelayCommand resultCommand;

        public DialogItemModel(Environment environment)
            : base(environment)
        {
        }

        public List<DialogButton> DialogResults
        {
            get
            {
                if (dialogResults == null)
                {
                    dialogResults = new List<DialogButton>();
                }

                return dialogResults;
            }
        }

        public string Caption{ get; set; }

        public ModelBase Model {
            get { return model; }
            set
            {
                // A change is raised only when a different reference is assigned, so assigning the
                // same model again notifies no one.
                if (model != value)
                {
                    model = value;
                    FirePropertyChanged("Model");
                }
            }
        }

        /// <summary>
        /// Both delegates are read each time the command runs, so replacing them later affects the
        /// buttons already built.
        /// </summary>
        public Action<DialogResult> ExecuteAction { get; set; }
        public Predicate<DialogResult> CanExecuteAction { get; set; }

        public  RelayCommand ResultCommand
        {
            get
            {
                // The command is built once and cached, so every button that got it earlier keeps
                // pointing at the same instance.
                if (resultCommand == null)
                    resultCommand = new RelayCommand(p => ExecuteResult(p), p => CanExecuteResult(p));
                return resultCommand;
            }
        }

        /// <summary>
        /// A parameter that is not a DialogResult disables the button. Without a predicate, every
        /// DialogResult is allowed.
        /// </summary>
        private bool CanExecuteResult(object param)
        {
            if (param is DialogResult)
            {
                if (CanExecuteAction != null)
                {
                    return CanExecuteAction((DialogResult)param);
                }
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when no action is set or the parameter is not a DialogResult.
        /// </summary>
        private void ExecuteResult(object param)
        {
            if (ExecuteAction != null && (param is DialogResult))
            {
                ExecuteAction((DialogResult) param);
            }
        }
    }
}
