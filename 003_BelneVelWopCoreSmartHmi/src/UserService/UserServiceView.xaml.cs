/*
 * Touch view that builds two popup menus on top of its view model: a command menu for one
 * trajectory (rename, duplicate, delete) and a picker that assigns a trajectory to a user-service
 * item. Each Show method builds a list, keeps it in a field and passes it as an array to
 * WopCoreService.OpenListSelectorPopup together with a callback. The callback gets back an index
 * into that array and reads the same field, so the list must stay unchanged from opening to
 * closing. Both commands can only run while a FrameworkElement is passed, a view model is
 * connected and editing is allowed.
 */
using System.Collections.Generic;
using System.Linq;

using BelneVel.Common.Attributes;
using BelneVel.SmartHMI.UIFramework.ViewModel;
using System.Windows.Controls;
using System.Windows;
using BelneVel.CoreUtil.Windows.Input;
using System.Windows.Input;
using System.Windows.Media;

namespace BelneVel.WopCore.SmartHmi.UserService
{
    /// <summary>
    /// Interaction logic for UserServiceView.xaml
    /// </summary>
    [ViewModelType(typeof(UserServiceViewModel))]
    public partial class UserServiceView : TouchViewBase
    {
        public UserServiceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the connected view model is not a UserServiceViewModel; the CanExecute checks
        /// of both commands test for this.
        /// </summary>
        public UserServiceViewModel ViewModel => ConnectedViewModel as UserServiceViewModel;

        #region Trajectory
        /// <summary>
        /// Entries of the most recently opened command menu; CommandsTrajectorySelector indexes
        /// into this list after the popup closes.
        /// </summary>
        private List<CommandTrajectoryItem> TrajectoryItemCmd;
        private RelayCommand commandsTrajectory;
        public ICommand CommandsTrajectory
        {
            get
            {
                if (commandsTrajectory == null)
                {
                    // Created once on first read; CanExecute needs a FrameworkElement parameter, a
                    // connected view model and AllowToEdit set.
                    commandsTrajectory = new RelayCommand(
                        p => ShowCommandsTrajectory(p as FrameworkElement),
                        p => p is FrameworkElement && this.ViewModel != null && ViewModel.AllowToEdit);
                }
                return commandsTrajectory;
            }
        }
        public void ShowCommandsTrajectory(FrameworkElement param)
        {
            // If the element's DataContext is not a Trajectory, traj is null, and that null
            // becomes the parameter of every menu entry.
            Trajectory traj = param.DataContext as Trajectory;
            TrajectoryItemCmd = new List<CommandTrajectoryItem>();
            TrajectoryItemCmd.Add(new CommandTrajectoryItem()
            {
                DisplayText = GetDisplayText("TS-CmdLabelTrajRename"),
                Icon = GetIconGeometry("RenameTrajectoryCommand"),
               
                Command = ViewModel.CommandRenameTrajectory,
                CommandParameter = traj
            });
            TrajectoryItemCmd.Add(new CommandTrajectoryItem()
            {
                DisplayText = GetDisplayText("TS-CmdLabelTrajDuplicate"),
                Icon = GetIconGeometry("DuplicateTrajectoryGeometry"),
                
                Command = ViewModel.CommandDuplicateTrajectory,
                CommandParameter = traj
            });

            // The delete entry is filled red; the other entries keep the default black fill of
            // CommandTrajectoryItem.
            TrajectoryItemCmd.Add(new CommandTrajectoryItem()
            {
                DisplayText = GetDisplayText("TS-CmdLabelTrajDelete"),
                Icon = GetIconGeometry("TrashGeometry"),
                Fill = Brushes.Red,
                Command = ViewModel.CommandDeleteTrajectory,
                CommandParameter = traj
            });

            DataTemplate template = TryFindResource("DropdownTrajCommands") as DataTemplate;
            // The popup shows the entries in list order, so the returned index maps back: 0 is
            // rename, 1 is duplicate, 2 is delete.
            this.ViewModel.WopCoreService.OpenListSelectorPopup(this, param, TrajectoryItemCmd.ToArray(),
                null,
                template, CommandsTrajectorySelector);
        }
        private void CommandsTrajectorySelector(BelneVel.Common.ApplicationServices.Popups.PopupEvent popupEvent, object callerData, object result)
        {
            // Any result that is not an int, such as null, becomes -1 and is treated as no
            // selection.
            int rs = result is int? (int)result: -1;
            if (popupEvent == BelneVel.Common.ApplicationServices.Popups.PopupEvent.CloseConfirmed && rs != -1)
            {
                // Enabled calls CanExecute again at selection time, so a command that became
                // unavailable while the popup was open is not run.
                if (TrajectoryItemCmd[rs].Enabled)
                {
                    TrajectoryItemCmd[rs].Command.Execute(TrajectoryItemCmd[rs].CommandParameter);
                }
            }
        }
        #endregion

        #region SelectTrajectory
        private List<Trajectory> TrajectorySelectList;
        private UserServiceItemModel SelectTrajectoryContext;

        private RelayCommand commandsSelectTrajectory;
        public ICommand CommandsSelectTrajectory
        {
            get
            {
                if (commandsSelectTrajectory == null)
                {
                    commandsSelectTrajectory = new RelayCommand(
                        p => ShowCommandsSelectTrajectory(p as FrameworkElement),
                        p => p is FrameworkElement && this.ViewModel != null && ViewModel.AllowToEdit);
                }
                return commandsSelectTrajectory;
            }
        }
        public void ShowCommandsSelectTrajectory(FrameworkElement param)
        {
            // The item and the list are kept in fields because TrajectorySelector needs both after
            // the popup closes.
            SelectTrajectoryContext = param.DataContext as UserServiceItemModel;
            TrajectorySelectList = new List<Trajectory>();
            // Keeps user trajectories plus system trajectories flagged as changeable by the user;
            // a system trajectory with CanBeAffectByUser false is left out.
            TrajectorySelectList.AddRange(ViewModel.Trajectories.Where(t=> !t.IsSystem || t.CanBeAffectByUser));

            DataTemplate template = TryFindResource("DropdownTrajectory") as DataTemplate;
            ViewModel.WopCoreService.OpenListSelectorPopup(this, param, TrajectorySelectList.ToArray(),
                null,
                template, TrajectorySelector);
        }
        private void TrajectorySelector(BelneVel.Common.ApplicationServices.Popups.PopupEvent popupEvent, object callerData, object result)
        {
            int rs = result is int ? (int)result : -1;
            if (popupEvent == BelneVel.Common.ApplicationServices.Popups.PopupEvent.CloseConfirmed && rs != -1)
            {
                // The index refers to the filtered TrajectorySelectList, not to
                // ViewModel.Trajectories.
                ViewModel.SetTrajectory(SelectTrajectoryContext, TrajectorySelectList[rs]);
            }
        }
        #endregion

        #region Utils

        private string GetDisplayText(string key)
        {
            // Looks the text up through the view model's resources, so a connected view model is
            // required.
            return ViewModel.Resources.GetString(this, key);
        }
        private Geometry GetIconGeometry(string resourceKey)
        {
            // Gives null when the key is not found or the resource is not a Geometry.
            return TryFindResource(resourceKey) as Geometry;
        }
        #endregion
    }
    /// <summary>
    /// One entry of the trajectory command menu, pairing a label, icon and fill with the command
    /// and the parameter it runs with.
    /// </summary>
    public class CommandTrajectoryItem
    {
        private static Brush FillDefault = Brushes.Black;

        public string DisplayText { get; set; }
        public Geometry Icon { get; set; }
        public Brush Fill { get; set; } = FillDefault;
        /// <summary>
        /// Calls Command.CanExecute on each read, so Command must be assigned before Enabled is
        /// read.
        /// </summary>
        public bool Enabled => Command.CanExecute(CommandParameter);
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }

       
    }
}
