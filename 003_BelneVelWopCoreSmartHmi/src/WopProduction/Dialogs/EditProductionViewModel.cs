/*
 * View model for the dialog that renames a production, changes its PLC code or deletes it.
 * Changing the name or the code raises CanExecuteChanged on the OK command. Its can-execute check
 * runs both validators and publishes their messages in ErrorName and ErrorCode, so the errors
 * refresh as the user types. OK, Cancel and Delete each invoke CloseAction first, and OK and
 * Delete then hand over to ChangeAction or RemoveAction; the dialog stores nothing itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.WopCore.Common.Production;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class EditProductionViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Comparison values passed to the name and code validators. They start as empty and 0 and
        /// are public so the caller can set them.
        /// </summary>
        public string OriginalProductionName;
        public int OriginalPlcCode;

        public EditProductionViewModel(WopProductionViewModel productionModel)
            : base(productionModel)
        {
            OriginalProductionName = string.Empty;
            OriginalPlcCode = 0;
        }

        private string productionName;
        public string ProductionName
        {
            get { return productionName; }
            set
            {
                // A changed name re-queries the OK command, which re-runs validation.
                if (productionName != value)
                {
                    productionName = value;
                    FirePropertyChanged("ProductionName");

                    (CommandOK as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }

        private string errorName;
        public string ErrorName
        {
            get { return errorName; }
            set
            {
                if (value != errorName)
                {
                    errorName = value;
                    FirePropertyChanged(nameof(ErrorName));
                }
            }
        }

        /// <summary>
        /// Text form of ProductionCode for binding; a null code reads as an empty string.
        /// </summary>
        public string ProductionCodeView
        {
            get { return ProductionCode.ToString(); }
            set
            {
                // Blank input and text that int.TryParse rejects both clear the code. For example,
                // "12a" sets null, while " 7 " sets 7 because TryParse accepts surrounding white
                // space.
                if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim()))
                {
                    // Code clear is allowed
                    ProductionCode = null; 
                }
                else
                {
                    int parsedValue = 0;
                    if (int.TryParse(value, out parsedValue))
                    {
                        ProductionCode = parsedValue;
                    }
                    else
                    {
                        ProductionCode = null;
                    }
                }
            }
        }

        private int? productionCode;
        /// <summary>
        /// Null means no code; validation and OK treat it as 0 through GetValueOrDefault.
        /// </summary>
        public int? ProductionCode
        {
            get { return productionCode; }
            set
            {
                if (productionCode != value)
                {
                    productionCode = value;
                    FirePropertyChanged("ProductionCode");

                    (CommandOK as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }

        private string errorCode;
        public string ErrorCode
        {
            get { return errorCode; }
            set
            {
                if (value != errorCode)
                {
                    errorCode = value;
                    FirePropertyChanged(nameof(ErrorCode));
                }
            }
        }

        /// <summary>
        /// Joins the validator's messages with a newline before each one, and Trim removes the
        /// leading newline, so ["A","B"] gives "A\nB". A null or empty list, or only blank
        /// messages, returns null, which means valid.
        /// </summary>
        private string Production_ControlName(string text)
        {
            var msgs = ProductionAccess.ValidProductionName(text, OriginalProductionName, ProductionModel.DataBase, null, Resources);
            string value = msgs != null ? msgs.Aggregate("", (cum, cur) => cum + Environment.NewLine + cur).Trim() : null;
            if (!string.IsNullOrEmpty(value))
                return value;

            return null; // All control ok!
        }

        /// <summary>
        /// Uses the same joining rule for the code validator's messages.
        /// </summary>
        private string Production_ControlCode(int code)
        {
            var msgs = ProductionAccess.ValidProductionCode(code, OriginalPlcCode, ProductionModel.DataBase, Resources);
            string value = msgs != null ? msgs.Aggregate("", (cum, cur) => cum + Environment.NewLine + cur).Trim() : null;
            if (!string.IsNullOrEmpty(value))
                return value;

            return null; // All control ok!
        }

        public Action RemoveAction
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the trimmed name and the code, or 0 if there is none, when OK is executed.
        /// </summary>
        public Action<string, int> ChangeAction
        {
            get;
            set;
        }

        public Action CloseAction
        {
            get;
            set;
        }

        private RelayCommand commandOK;
        public ICommand CommandOK
        {
            get
            {
                if (commandOK == null)
                    commandOK = new RelayCommand((param) => this.onOK(), (param) => this.onCanExecuteOK());

                return commandOK;
            }
        }

        /// <summary>
        /// Both validators always run because &amp;= does not short-circuit, so both error texts
        /// are refreshed even when the name already fails. Assigning ErrorName and ErrorCode here
        /// is what shows the messages in the view.
        /// </summary>
        private bool onCanExecuteOK()
        {
            bool isValid = true;

            ErrorName = Production_ControlName(ProductionName.Trim());
            isValid &= (ErrorName == null || string.IsNullOrEmpty(ErrorName));

            ErrorCode = Production_ControlCode(ProductionCode.GetValueOrDefault());
            isValid &= (ErrorCode == null || string.IsNullOrEmpty(ErrorCode));

            return isValid;
        }

        private void onOK()
        {
            // The values are read before CloseAction runs and then passed to ChangeAction.
            string name = ProductionName.Trim();
            int code = ProductionCode.GetValueOrDefault();

            CloseAction?.Invoke();
            ChangeAction?.Invoke(name, code);
        }

        private RelayCommand commandCancel;
        public ICommand CommandCancel
        {
            get
            {
                if (commandCancel == null)
                    commandCancel = new RelayCommand((param) => this.onCancel());

                return commandCancel;
            }
        }

        private void onCancel()
        {
            CloseAction?.Invoke();
        }

        private RelayCommand commandDelete;
        public ICommand CommandDelete
        {
            get
            {
                if (commandDelete == null)
                    commandDelete = new RelayCommand((param) => this.onExecuteDelete(), (param) => this.onCanExecuteDelete());

                return commandDelete;
            }
        }

        private bool onCanExecuteDelete()
        {
            // Delete is enabled only while the repository holds more than one production, so the
            // last one cannot be removed from this dialog.
            bool cando = ProductionModel.DataBase.ProductionRepository.Productions.Count() > 1;

            return cando;
        }

        private void onExecuteDelete()
        {
            // The dialog closes before the caller's removal runs.
            CloseAction?.Invoke();
            RemoveAction?.Invoke();
        }
    }
}
