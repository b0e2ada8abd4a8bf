/*
 * Backs the dialog for choosing a production to remove. It lists every production in the
 * repository except the current one, sorted by CodePLC, and preselects the only candidate when
 * there is exactly one. Changing the selection re-evaluates OK, which is enabled only while a
 * selection exists. OK closes the dialog and then passes the chosen production to ValidAction;
 * Cancel only closes, and both callbacks are optional.
 */
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.WopCore.Common.Production;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class RemoveProductionViewModel : BaseDialogViewModel
    {
        #region init

        /// <summary>
        /// Cached LINQ query, not a list: each enumeration reruns the filter and sort against the
        /// repository.
        /// </summary>
        private IEnumerable<Production> productions;
        private Production selectedProduction;
        private RelayCommand commandOK;
        private RelayCommand commandCancel;

        public RemoveProductionViewModel(WopProductionViewModel productionModel) : base(productionModel)
        {
            // With exactly one candidate it is selected up front so OK is enabled at once; with
            // none or several the user must choose. Count and First each enumerate the query.
            if (Productions.Count() == 1)
            {
                SelectedProduction = Productions.First();
            }
        }

        #endregion

        #region InterfaceBinding

        public string Message { get; set; }

        public IEnumerable<Production> Productions
        {
            get
            {
                if (productions == null)
                {
                    productions = ProductionModel.DataBase.ProductionRepository.Productions.Where(prod => prod != ProductionModel.CurrentProduction)
                                                                                                    .OrderBy(prod => prod.CodePLC);
                }
                return productions;
            }
        }

        public Production SelectedProduction
        {
            get
            {
                return selectedProduction;
            }
            set
            {
                // Reading CommandOK here creates the command if needed, so CanExecuteChanged can
                // be raised even before the view binds it.
                if (selectedProduction != value)
                {
                    selectedProduction = value;
                    FirePropertyChanged("SelectedProduction");
                    (this.CommandOK as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }
        public Action<Production> ValidAction { get; set; }

        public Action CloseAction { get; set; }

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
            bool result = SelectedProduction != null;
            return result;
        }

        private void onOK()
        {
            // The selection is read before CloseAction runs, so ValidAction gets the value chosen
            // when OK was pressed.
            Production prod = SelectedProduction;
            if (CloseAction != null) CloseAction();
            if (ValidAction != null) ValidAction(prod);
        }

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
            if (CloseAction != null) CloseAction();
        }
 
        #endregion

    }
}
