/*
 * View model for a dialog that picks one trajectory from those of the current production and of
 * the global repository, shown as a grouped view. OK is enabled only while a trajectory is
 * selected. It closes the dialog through CloseAction and then passes the selection to ValidAction,
 * while Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using BelneVel.CoreUtil.Windows.Input;
using System.Windows.Data;
using BelneVel.WopCore.Common.Production;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public class SelectTrajectoryViewModel : BaseDialogViewModel
    {
        public SelectTrajectoryViewModel(WopProductionViewModel productionModel)
            : base(productionModel)
        {
        }

        private TrajectoryBase selectedTrajectory;
        public TrajectoryBase SelectedTrajectory
        {
            get { return selectedTrajectory; }
            set
            {
                // Compared by reference, so assigning the same object again raises nothing; any
                // change re-queries the OK command.
                if (!Object.ReferenceEquals(selectedTrajectory, value))
                {
                    selectedTrajectory = value;
                    FirePropertyChanged(nameof(this.SelectedTrajectory));

                    (CommandOK as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }

        private ICollectionView filteredTrajectories;
        public ICollectionView FilteredTrajectories
        {
            get
            {
                // Built on first access and cached. It is a snapshot list holding the current
                // production's trajectories sorted by name, followed by the global ones sorted by
                // name, so trajectories added later do not appear.
                if (filteredTrajectories == null)
                {
                    List<object> allTrajectories = new List<object>();
                    allTrajectories.AddRange(from t in ProductionModel.CurrentProduction.Trajectories orderby t.Name select t as object);
                    allTrajectories.AddRange(from t in ProductionModel.DataBase.GlobalRepository.Trajectories orderby t.Name select t as object);
                    var trajectoriesView = System.Windows.Data.CollectionViewSource.GetDefaultView(allTrajectories);
                    filteredTrajectories = trajectoriesView;

                    // Grouping is added only when the default view supports it.
                    if (filteredTrajectories.CanGroup)
                    {
                        filteredTrajectories.GroupDescriptions.Add(new TrajectoryGroupDescription(Resources));
                    }
                }

                return filteredTrajectories;
            }
        }

        public Action<TrajectoryBase> ValidAction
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

        private bool onCanExecuteOK()
        {
            return this.SelectedTrajectory != null;
        }

        private void onOK()
        {
            // The selection is read before CloseAction runs, and that value is passed to
            // ValidAction.
            var trajectory = SelectedTrajectory;
            CloseAction?.Invoke();
            ValidAction?.Invoke(trajectory);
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
    }
}
