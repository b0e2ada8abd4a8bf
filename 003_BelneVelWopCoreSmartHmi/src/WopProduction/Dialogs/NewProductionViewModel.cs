/*
 * View model for the dialog that creates, duplicates, edits or deletes a production. Context
 * chooses between creating and editing, and Initialize loads the name and PLC code of a production
 * to edit. Each change to the name or code is checked through ProductionAccess, and the OK command
 * is re-queried after each check. In create mode the user can start an empty production or copy a
 * source production with copy options, and an empty name is filled from the source name. OK and
 * Delete first invoke CloseAction and then pass the captured values to the action delegates set by
 * the owner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

using BelneVel.CoreUtil.Windows.Input;
using BelneVel.CoreUtil.Windows.Dialogs;
using BelneVel.CoreUtil.Collection;

using BelneVel.Common.ViewModel;
using BelneVel.Common.ResourceAccess;

using BelneVel.SmartHMI.ControlLibrary.Kep;
using BelneVel.SmartHMI.ControlLibrary.Helper;

using BelneVel.WopCore.Common;
using BelneVel.WopCore.Common.Production;
using Production = BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.Utils;






namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class NewProductionViewModel : BaseDialogViewModel
    {
        private string productionName;
        private string errorName;
        private bool choiceWithCodePlc;
        private int productionCode;
        private string errorCode;
        /// <summary>
        /// This one flag backs both EmptyProductionMode and DuplicatProductionMode, so the two
        /// properties are always opposites.
        /// </summary>
        private bool duplicatProductionMode;
        private Production.Production selectedProduction = null;
        /// <summary>
        /// By default a duplication copies conditions but not trajectories.
        /// </summary>
        private bool optionCopyConditions = true;
        private bool optionCopyTrajectories;

        private RelayCommand commandOK;
        private RelayCommand commandCancel;

        private RelayCommand commandDelete;
        /// <summary>
        /// True while the name is empty; while it is true, choosing a source production fills in a
        /// generated name.
        /// </summary>
        private bool generateAutoName = false;

        // Constructor

        public NewProductionViewModel(WopProductionViewModel productionModel, ProductionDialogContext context) : base(productionModel)
        {
            Context = context;
            // The dialog starts with no production loaded: empty name, original code 0 and
            // automatic naming on.
            Initialize();
        }

        public void Initialize(Production.Production prod = null)
        {
            // Loading a production records its name and code as the originals, which the name and
            // code validators then receive as OriginalProductionName and OriginalPlcCode.
            if (prod != null)
            {
                OriginalProductionName = prod.Name;
                OriginalPlcCode = prod.CodePLC;
                productionName = prod.Name;
                // The code goes through the property so ValidationCode runs, while the name is
                // written to the field and is first checked by the next OK query.
                ProductionCode = prod.CodePLC;
                // Written to the field so the ChoiceWithCodePlc setter does not replace the loaded
                // code; any code above 0 counts as a PLC code being in use.
                choiceWithCodePlc = prod.CodePLC > 0; 
            }
            else
            {
                productionName = "";
                OriginalProductionName = "";
                OriginalPlcCode = 0;
            }

            generateAutoName = string.IsNullOrEmpty(productionName);
        }
        #region Properties

        // Accesseurs partagés
        public ProductionDialogContext Context { get; }


        public bool IsEditContext
        {
            get { return Context == ProductionDialogContext.Edit; }
        }

        public bool IsNewContext
        {
            get { return Context == ProductionDialogContext.Create; }
        }

        public string OriginalProductionName { get; set; }

        public string ProductionName
        {
            get { return productionName; }
            set
            {
                if (productionName != value)
                {
                    productionName = value;
                    FirePropertyChanged("ProductionName");
                    // The check runs first; then clearing the name to "" turns automatic naming
                    // back on, and typing any text turns it off.
                    ValidationName();
                    generateAutoName = string.IsNullOrEmpty(productionName);
                }
            }
        }

        public string ErrorName
        {
            get { return errorName; }
            private set
            {
                if (value != errorName)
                {
                    errorName = value;
                    FirePropertyChanged("ErrorName");
                }
            }
        }

        private void ValidationName()
        {
            // The name is trimmed before the check, so "  Body " is validated as "Body".
            ErrorName = Production_ControlName(ProductionName.Trim());
            (CommandOK as RelayCommand).RaiseCanExecuteChanged();
        }

        private void ManageName()
        {
            if (generateAutoName && SelectedProduction != null)
            {
                // For a source named "Body" this gives "BodyCopy"; it writes the field rather than
                // the property so generateAutoName stays true and a later selection can replace
                // the generated name.
                productionName = SelectedProduction.Name + "Copy";
                FirePropertyChanged("ProductionName");
                ValidationName();
            }
        }

        public int OriginalPlcCode { get; set; }

        public bool ChoiceWithCodePlc
        {
            get { return choiceWithCodePlc; }
            set
            {
                if (choiceWithCodePlc != value)
                {
                    choiceWithCodePlc = value;
                    FirePropertyChanged("ChoiceWithCodePlc");
                    if (choiceWithCodePlc)
                    {
                        // Ticking the option asks the repository for a code, passing 1, and
                        // assigns it through ProductionCode so the code is validated at once.
                        ProductionCode = ProductionModel.DataBase.ProductionRepository.GetUniquePlcCode(1);
                    }
                    else
                    {
                        // Unticking resets the code to 0; the OK check then ignores ErrorCode.
                        ProductionCode = 0;
                    }
                }
            }
        }

        public int ProductionCode
        {
            get { return productionCode; }
            set
            {
                if (productionCode != value)
                {
                    productionCode = value;
                    FirePropertyChanged("ProductionCode");
                    ValidationCode();
                }
            }
        }

        public string ErrorCode
        {
            get { return errorCode; }
            private set
            {
                if (value != errorCode)
                {
                    errorCode = value;
                    FirePropertyChanged("ErrorCode");
                }
            }
        }

        private void ValidationCode()
        {
            // ErrorCode becomes null when the validator reports no errors.
            ErrorCode = Production_ControlCode(ProductionCode);
            (CommandOK as RelayCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Mode de crÃ©ation d'une production vide.
        /// </summary>
        public bool EmptyProductionMode
        {
            get { return !duplicatProductionMode; }
            set
            {
                // The stored flag is the inverse of the value, and both properties are notified so
                // controls bound to either one refresh.
                if (duplicatProductionMode != !value)
                {
                    duplicatProductionMode = !value;
                    FirePropertyChanged("DuplicatProductionMode");
                    FirePropertyChanged("EmptyProductionMode");
                }
            }
        }

        /// <summary>
        /// Choix des productions source pour la copie.
        /// </summary>
        public IEnumerable<Production.Production> Productions
        {
            get
            {
                // Source productions sorted by PLC code; the query is deferred, so it reads the
                // repository again each time it is enumerated.
                return (from prod in ProductionModel.DataBase.ProductionRepository.Productions
                        orderby prod.CodePLC
                        select prod);
            }
        }

        public Production.Production SelectedProduction
        {
            get
            {
                return selectedProduction;
            }
            set
            {
                if (selectedProduction!=value)
                {
                    selectedProduction = value;
                    FirePropertyChanged("SelectedProduction");
                    // A new source may replace an automatically generated name.
                    ManageName();
                }
            }
        }

        /// <summary>
        /// Mode de crÃ©ation d'une duplication.
        /// </summary>
        public bool DuplicatProductionMode
        {
            get { return duplicatProductionMode; }
            set
            {
                if (duplicatProductionMode != value)
                {
                    duplicatProductionMode = value;
                    FirePropertyChanged("DuplicatProductionMode");
                    FirePropertyChanged("EmptyProductionMode");
                }
            }
        }

        /// <summary>
        /// Options de copie
        /// </summary>
        public bool OptionCopyConditions
        {
            get { return optionCopyConditions; }
            set
            {
                if (optionCopyConditions != value)
                {
                    optionCopyConditions = value;
                    FirePropertyChanged("OptionCopyConditions");
                }
            }
        }

        public bool OptionCopyTrajectories
        {
            get { return optionCopyTrajectories; }
            set
            {
                if (optionCopyTrajectories != value)
                {
                    optionCopyTrajectories = value;
                    FirePropertyChanged("OptionCopyTrajectories");
                }
            }
        }

        #endregion

        #region Validation donnÃ©es utilisateurs

        /// <summary>
        /// Retourne un message si le nom est incorrect.
        /// </summary>
        private string Production_ControlName(string text)
        {

            // The name is checked against the database, with OriginalProductionName, which
            // Initialize sets to the loaded production's name or to "" for a new production.
            var errors = ProductionAccess.ValidProductionName(text, OriginalProductionName, ProductionModel.DataBase, null, ProductionModel.Resources);

            // Messages are joined with line breaks and the leading break is trimmed: ["A", "B"]
            // gives "\nA\nB" and then "A\nB"; an empty list gives "".
            var aggregateErr = errors == null ? null : errors.Aggregate("", (cum, cur) => cum + Environment.NewLine + cur).Trim();


            if (!string.IsNullOrEmpty(aggregateErr))
            {
                return aggregateErr;
            }

            // Both a null list and an empty result give null, which counts as valid.
            return null;
        }

        /// <summary>
        /// Retourne un message si le code est incorrect.
        /// </summary>
        private string Production_ControlCode(int code)
        {
            // Same scheme as the name check, with the code compared against OriginalPlcCode.
            var errors = ProductionAccess.ValidProductionCode(code, OriginalPlcCode, ProductionModel.DataBase, ProductionModel.Resources);
             
            var aggregateErr = errors == null ? null : errors.Aggregate("", (cum, cur) => cum + Environment.NewLine + cur).Trim();


            if (!string.IsNullOrEmpty(aggregateErr))
            {
                return aggregateErr;
            }

            return null;

        }

        #endregion

        // Actions pour le OK
        public Action<string, int, OptionProductionCopy> ValidDuplicationEmptyAction { get; set; }
        /// <summary>
        /// Each action is assigned by the owner of the dialog; any that is left null is skipped by
        /// ?.Invoke.
        /// </summary>
        public Action<string, int> ValidCreationEmptyAction { get; set; }
        public Action RemoveAction { get; set; }
        public Action<string, int> ChangeAction { get; set; }

        public Action CloseAction { get; set; }

        #region Command OK Annuler

        // Command OK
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

        private bool onCanExecuteOK()
        {
            bool validate = true;

            // The name error is recomputed on every query, but the code error is taken as last set
            // by ValidationCode.
            ErrorName = Production_ControlName(ProductionName.Trim());
            validate &= string.IsNullOrEmpty(ErrorName);

            // With the PLC code option off this is true whatever ErrorCode holds; with it on,
            // ErrorCode must be empty.
            validate &= !choiceWithCodePlc || (choiceWithCodePlc && string.IsNullOrEmpty(ErrorCode));

            if (Context == ProductionDialogContext.Create)
            {
                // Creating needs either empty mode, or duplication with a source selected; in edit
                // context this step is skipped.
                validate &= EmptyProductionMode || (DuplicatProductionMode && SelectedProduction != null);
            }
            return validate;
        }

        private void onOK()
        {
            // The inputs are captured before CloseAction runs, so the values passed on are the
            // ones shown when OK was pressed.
            string prodName = ProductionName.Trim();
            int prodCode = ProductionCode;
            Production.Production prodCopy = SelectedProduction;
            bool copyCondition = OptionCopyConditions;
            bool copyTrajec = OptionCopyTrajectories;

            CloseAction?.Invoke();

            switch (Context)
            {
                case ProductionDialogContext.Create:
                    // Duplication passes the source and both copy options; empty mode passes only
                    // the name and code.
                    if (DuplicatProductionMode) // Duplication
                        ValidDuplicationEmptyAction?.Invoke(prodName, prodCode,
                            new OptionProductionCopy(prodCopy, copyCondition, copyTrajec));
                    else
                        ValidCreationEmptyAction?.Invoke(prodName, prodCode);
                    break;
                case ProductionDialogContext.Edit:
                    // Editing reports the trimmed name and the code through ChangeAction; with any
                    // other context nothing runs after the dialog closes.
                    ChangeAction?.Invoke(prodName, prodCode);
                    break;
            }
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
        private void onCancel()
        {
            CloseAction?.Invoke();
        }


        #endregion
    

        #region Delete

        // Command Delete
        public ICommand CommandDelete
        {
            get
            {
                if (commandDelete == null)
                {
                    commandDelete = new RelayCommand(param => onExecuteDelete(), param => onCanExecuteDelete());
                }

                return commandDelete;
            }
        }

        private bool onCanExecuteDelete()
        {
             // Deletion is allowed only while the repository holds more than one production, so
             // the last production can never be deleted from here.
             bool validate = ProductionModel.DataBase.ProductionRepository.Productions.Count() > 1;

            return validate;
        }

        private void onExecuteDelete()
        {
            // The dialog is closed before RemoveAction runs.
            CloseAction?.Invoke();
            RemoveAction?.Invoke();
        }
        
        #endregion
    }
}
