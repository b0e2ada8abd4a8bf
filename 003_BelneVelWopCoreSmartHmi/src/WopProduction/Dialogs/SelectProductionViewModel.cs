/*
 * Backs the dialog for choosing another production. The list holds every repository production
 * except the current one, ordered by CodePLC, and nothing is preselected. Selecting a production
 * re-evaluates the OK command, which is enabled only while a selection exists. OK closes the
 * dialog and then passes the selection to ValidAction, while Cancel only closes; neither callback
 * is null-checked here, so CloseAction and ValidAction must be assigned before either command
 * runs.
 */
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.WopCore.Common.Production;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class SelectProductionViewModel : BaseDialogViewModel
    {
        #region init

        private IEnumerable<Production> productions;
        private Production selectedProduction;
        private RelayCommand commandOK;
        private RelayCommand commandCancel;

        public SelectProductionViewModel(WopProductionViewModel productionModel) : base(productionModel)
        {
        }

        #endregion

        #region InterfaceBinding

        public IEnumerable<Production> Productions
        {
            get
            {
                if (productions == null)
                {
                    // The query is built once on first read and kept; since it is deferred, each
                    // enumeration reflects the repository and CurrentProduction at that moment.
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
                // Reading CommandOK creates it if needed, so the OK button state updates on every
                // real change of selection.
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
            return SelectedProduction != null;
        }

        private void onOK()
        {
            Production prod = SelectedProduction;
            CloseAction();
            ValidAction(prod);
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
            CloseAction();
        }
        #endregion

    }
}
