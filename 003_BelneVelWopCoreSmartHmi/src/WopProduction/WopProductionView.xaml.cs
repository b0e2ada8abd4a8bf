/*
 * Code-behind for the production screen. On connect it shows the test panel when the connection
 * argument contains MODETEST, takes over the view model's command bindings and starts a 200 ms
 * timer. Each tick evaluates the enabling equation of every call in the current production on the
 * controller and sets the call's state. Two commands open popup lists of actions for local and for
 * global trajectories, and the chosen index is mapped back to the list built for that popup.
 */
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.Common.Attributes;
using BelneVel.SmartHMI.UIFramework.ViewModel;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.Extended;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace BelneVel.WopCore.SmartHmi.WopProduction
{
	[ViewModelType(typeof(WopProductionViewModel))]
	public partial class WopProductionView : TouchViewBase
	{
		/// <summary>
		/// Used as a one-shot timer: the handler stops it and restarts it after each pass, so
		/// evaluations never overlap.
		/// </summary>
		private DispatcherTimer refreshTimer;
		/// <summary>
		/// Shared between the Show methods and the popup callback; the popup's result index points
		/// into the list built most recently.
		/// </summary>
		private List<CommandTrajectoryItem> TrajectoryItem;
		public WopProductionView()
			: base(true)
		{
			InitializeComponent();
			refreshTimer = new DispatcherTimer();
			refreshTimer.Interval = TimeSpan.FromMilliseconds(200);
			refreshTimer.Tick += OnRefreshTimer;
		}

		protected override PopupAdapter CreatePopupAdapter()
		{
			return new ExtendedPopupAdapter(this, ServiceProvider);
		}

		public WopProductionViewModel ViewModel
		{
			get
			{
				return ConnectedViewModel as WopProductionViewModel;
			}
		}

		protected override void OnConnected(string viewSystemName, object connectionArgument)
		{
			string strConnectionArgument = connectionArgument as string;
			// ToUpper makes the match case-insensitive; for example, "ModeTest1" shows the panel.
			if (!string.IsNullOrEmpty(strConnectionArgument) && strConnectionArgument.ToUpper().Contains("MODETEST"))
			{
				part_Test.Visibility = Visibility.Visible;
			}

			base.OnConnected(viewSystemName, connectionArgument);
			// The screen's routed commands (ProductionCommands) run the view model's operations.
			CommandBindings.Clear();
			CommandBindings.AddRange(ViewModel.CommandBindings);
			this.refreshTimer.Start();
		}

		protected override void OnDisconnecting()
		{
			// Set before the timer stops, so OnRefreshTimer does not start the timer again.
			ViewModel.ViewDisconnecting = true;
			refreshTimer.Stop();
			base.OnDisconnecting();
		}

		public override bool CanDisconnect
		{
			get
			{
				// Leaving the screen is blocked while a dialog is open.
				return base.CanDisconnect && ViewModel.CurrentDialogViewModel == null;
			}
		}

		private void OnRefreshTimer(object sender, EventArgs e)
		{
			refreshTimer.Stop();
			RefreshEquationState();
			if (!ViewModel.ViewDisconnecting)
			{
				refreshTimer.Start();
			}
		}

		private void RefreshEquationState()
		{
			if (ViewModel?.CurrentProduction != null)
			{
				// A copy is enumerated, so changes to Calls during the controller queries do not
				// break the loop.
				var callsCopy = new List<Call>(ViewModel?.CurrentProduction.Calls);
				foreach (var call in callsCopy)
				{
					EvaluateGlobalEquation(call, ViewModel.LegacyKRCInterface);
				}
			}
		}

		/// <summary>
		/// The order matters. TRUE output wins first. Next, the precompiled text is matched against
		/// the fixed all-false forms to give Disabled, before FALSE output can give False. Anything
		/// else, or an exception, gives Undefined. Example: "(false) and (false)" evaluating to
		/// FALSE yields Disabled, not False.
		/// </summary>
		private void EvaluateGlobalEquation(Call call, BelneVel.SmartHMI.LegacySupport.ILegacyKRCInterface robot)
		{
			try
			{
				string ret = call.Equation.GetGlobalEquationPreCompile();
				var output = robot.Robot.KRLVariables.ShowExpression(ret);

				if (output == "TRUE")
				{
					call.StatusEquation = ExpressionState.True;
				}
				else if (ret == "false" || ret == "(false)" || ret == "(false) and (false)" || ret == "(false) and (false) and (false)")
				{
					call.StatusEquation = ExpressionState.Disabled;
				}
				else if (output == "FALSE")
				{
					call.StatusEquation = ExpressionState.False;
				}
				else
				{
					call.StatusEquation = ExpressionState.Undefined;
				}
			}
			catch
			{
				call.StatusEquation = ExpressionState.Undefined;
			}
		}

		public ICommand CommandsTrajectory
		{
			get
			{
				if (commandsTrajectory == null)
				{
					// Executable only for a FrameworkElement while a view model is connected and
					// not busy.
					commandsTrajectory = new RelayCommand((p) => ShowCommandsTrajectory(p as FrameworkElement),
						(p) => p is FrameworkElement && ViewModel != null && !ViewModel.GlobalGetIsBusy());
				}
				return commandsTrajectory;
			}
		}
		private RelayCommand commandsTrajectory;

		public void ShowCommandsTrajectory(FrameworkElement param)
		{
			TrajectoryModel model = param.DataContext as TrajectoryModel;
			// The trajectory is null when the DataContext is not a TrajectoryModel, and it is
			// still passed as the parameter.
			var trajectory = model?.Trajectory;

			TrajectoryItem = new List<CommandTrajectoryItem>();
			TrajectoryItem.Add(new CommandTrajectoryItem() { DisplayText = GetDisplayText("WP-CmdLabelTrajRename"), Icon = GetIconGeometry("RenameTrajectoryCommand"), Command = ViewModel.CommandRenameTrajectory, CommandParameter = trajectory });
			TrajectoryItem.Add(new CommandTrajectoryItem() { DisplayText = GetDisplayText("WP-CmdLabelTrajDuplicate"), Icon = GetIconGeometry("DuplicateTrajectoryGeometry"), Command = ViewModel.CommandDuplicateTrajectory, CommandParameter = trajectory });
			if (ViewModel.IsGlobalTrajectoriesMode)
			{
				TrajectoryItem.Add(new CommandTrajectoryItem() { DisplayText = GetDisplayText("WP-CmdLabelTrajToGlobal"), Icon = GetIconGeometry("TrajectoryToGlobalGeometry"), Command = ViewModel.CommandTransfertToGlobal, CommandParameter = trajectory });
			}
			TrajectoryItem.Add(new CommandTrajectoryItem() { DisplayText = GetDisplayText("WP-CmdLabelTrajDelete"), Icon = GetIconGeometry("TrashGeometry"), Fill = Brushes.Red, Command = ViewModel.CommandDeleteTrajectory, CommandParameter = trajectory });

			DataTemplate TrajectoryListTemplate = TryFindResource("DropdownTrajCommands") as DataTemplate;
			// The popup returns the chosen index, which CommandsTrajectorySelector uses to look up
			// an entry in TrajectoryItem.
			ViewModel.WopCoreService.OpenListSelectorPopup(this, param, TrajectoryItem.ToArray(), null, TrajectoryListTemplate, CommandsTrajectorySelector);
		}

		public ICommand CommandsGlobalTrajectory
		{
			get
			{
				if (commandsGlobalTrajectory == null)
				{
					commandsGlobalTrajectory = new RelayCommand((p) => ShowCommandsGlobalTrajectory(p as FrameworkElement),
						(p) => p is FrameworkElement && ViewModel != null && !ViewModel.GlobalGetIsBusy());
				}
				return commandsGlobalTrajectory;
			}
		}
		private RelayCommand commandsGlobalTrajectory;

		/// <summary>
		/// Same layout as ShowCommandsTrajectory, but with the global-trajectory commands and a
		/// transfer-to-local entry.
		/// </summary>
		public void ShowCommandsGlobalTrajectory(FrameworkElement param)
		{
			TrajectoryModel model = param.DataContext as TrajectoryModel;
			var trajectory = model?.Trajectory;

			TrajectoryItem = new List<CommandTrajectoryItem>();
			TrajectoryItem.Add(new CommandTrajectoryItem() { DisplayText = GetDisplayText("WP-CmdLabelTrajRename"), Icon = GetIconGeometry("RenameTrajectoryCommand"), Command = ViewModel.CommandRenameGlobalTrajectory, CommandParameter = trajectory });
			TrajectoryItem.Add(new CommandTrajectoryItem() { DisplayText = GetDisplayText("WP-CmdLabelTrajDuplicate"), Icon = GetIconGeometry("DuplicateTrajectoryGeometry"), Command = ViewModel.CommandDuplicateGlobalTrajectory, CommandParameter = trajectory });
			if (ViewModel.IsGlobalTrajectoriesMode)
			{
				TrajectoryItem.Add(new CommandTrajectoryItem() { DisplayText = GetDisplayText("WP-CmdLabelTrajToLocal"), Icon = GetIconGeometry("TrajectoryToLocalGeometry"), Command = ViewModel.CommandTransfertToLocal, CommandParameter = trajectory });
			}
			TrajectoryItem.Add(new CommandTrajectoryItem() { DisplayText = GetDisplayText("WP-CmdLabelTrajDelete"), Icon = GetIconGeometry("TrashGeometry"), Fill = Brushes.Red, Command = ViewModel.CommandDeleteGlobalTrajectory, CommandParameter = trajectory });

			DataTemplate TrajectoryListTemplate = TryFindResource("DropdownTrajCommands") as DataTemplate;
			ViewModel.WopCoreService.OpenListSelectorPopup(this, param, TrajectoryItem.ToArray(), null, TrajectoryListTemplate, CommandsTrajectorySelector);
		}

		private string GetDisplayText(string key)
		{
			return ViewModel.Resources.GetString(this, key);
		}

		private Geometry GetIconGeometry(string resourceKey)
		{
			Geometry icon = TryFindResource(resourceKey) as Geometry;
			return icon;
		}

		private void CommandsTrajectorySelector(PopupEvent popupEvent, object callerData, object result)
		{
			int resultValue;
			// Any result that is not a boxed int becomes -1, and -1 is ignored.
			resultValue = (result as int?).HasValue ? (int)result : -1;
			if (popupEvent == PopupEvent.AfterClosed)
			{
				if (resultValue != -1)
				{
					// CanExecute is checked again at selection time, because state may have
					// changed while the popup was open.
					if (TrajectoryItem[resultValue].Enabled)
					{
						TrajectoryItem[resultValue].Command.Execute(TrajectoryItem[resultValue].CommandParameter);
					}
				}
			}
		}
		public int TestOptions
		{
			// Without a view model the getter returns 0, while the setter requires one.
			get
			{
				if (ViewModel != null)
					return ViewModel.TestOptions;

				return 0;
			}
			set
			{
				ViewModel.TestOptions = value;
			}
		}
	}

	/// <summary>
	/// One popup entry. Enabled calls CanExecute on each read, and Fill stays black unless set, as
	/// the red Delete entry does.
	/// </summary>
	public class CommandTrajectoryItem
	{
		static private Brush FillDefault = Brushes.Black;
		public string DisplayText { get; set; }
		public Geometry Icon { get; set; }
		public bool Enabled => Command.CanExecute(CommandParameter);
		public ICommand Command { get; set; }
		public object CommandParameter { get; set; }
		public Brush Fill { get; set; } = FillDefault;
	}
}
