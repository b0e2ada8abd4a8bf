using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Model;
using System;
using Environment = BelneVel.Variables.SmartHmi.Data.Environment;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BelneVel.Variables.SmartHmi.Dialog
{
    /// <summary>
    /// Holds the stack of open dialogs; HasDialog is raised by hand after each change.
    /// </summary>
    public class DialogModel : ModelBase
    {
        private ObservableCollection<DialogItemModel> dialogItems;

        public DialogModel(Environment environment) : base(environment)
        {
        }
        
        /// <summary>
        /// Current dialog items
        /// </summary>
        public ObservableCollection<DialogItemModel> DialogItems
        {
            get
            {
                if (dialogItems == null)
                {
                    dialogItems = new ObservableCollection<DialogItemModel>();
                }

                return dialogItems;
            }
        }

        /// <summary>
        /// Gets a value showing if the dialog items are visible or not
        /// </summary>
        public bool HasDialog
        {
            get { return DialogItems.Count > 0; }
        }

        /// <summary>
        /// Shows a dialog
        /// </summary>
        public void ShowDialog(ModelBase model, DialogResult results, Action<DialogResult> ExecuteAction, Predicate<DialogResult> CanExecuteAction = null)
        {
            DialogItemModel dialogModel = new DialogItemModel(Environment);
            dialogModel.Model = model;
            dialogModel.ExecuteAction = ExecuteAction;
            dialogModel.CanExecuteAction = CanExecuteAction;

            // Cancel is always added so every dialog can be closed.
            if ((results & DialogResult.Cancel) != DialogResult.Cancel)
                results = results | DialogResult.Cancel; //we need always a cancel button because no pending!

            // Buttons follow the values of DialogResult (Apply, Cancel, Ok); a combined flag value
            // would also match when all its bits are set.
            foreach (DialogResult dlgRes in Enum.GetValues(typeof(DialogResult)))
            {
                if ((results & dlgRes) == dlgRes)
                {
                    dialogModel.DialogResults.Add(new DialogButton(Environment, dialogModel.ResultCommand, dlgRes));
                }
            }

            //add model to any list
            DialogItems.Add(dialogModel);
            FirePropertyChanged("HasDialog");
        }

        /// <summary>
        /// Closes dialog
        /// </summary>
        public void CloseDialog(ModelBase model)
        {
            // SingleOrDefault throws if the same model was shown twice.
            DialogItemModel dialogModel = DialogItems.SingleOrDefault(dim => dim.Model == model);
            if (dialogModel != null)
            {
                DialogItems.Remove(dialogModel);
            }

            FirePropertyChanged("HasDialog");
        }

        /// <summary>
        /// Removes all dialogs
        /// </summary>
        public void ClearAll()
        {
            if (DialogItems.Count > 0)
            {
                // Removes from the end so indices stay valid while the collection shrinks.
                for (int i = DialogItems.Count - 1; i >= 0; i--)
                {
                    DialogItems.RemoveAt(i);
                }
            }
            FirePropertyChanged("HasDialog");
        }

    }
}
