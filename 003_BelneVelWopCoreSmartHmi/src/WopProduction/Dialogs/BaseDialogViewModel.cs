/*
 * Base for dialog view models: it keeps the production view model given to the constructor and
 * forwards its resource accessor, which is null when that model is null.
 */
namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
	using BelneVel.CoreUtil.Windows;
	using BelneVel.WopCore.Common.Utils;
	using BelneVel.Common.ResourceAccess;

	public class BaseDialogViewModel : NotifyPropertyChanged
	{
		protected BaseDialogViewModel(WopProductionViewModel productionModel)
		{
			ProductionModel = productionModel;
		}

		public WopProductionViewModel ProductionModel { get; }

		public IIndexedResourceAccessor Resources => ProductionModel?.Resources;

		public string Caption { get; set; }
	}
}
