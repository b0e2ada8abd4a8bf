/*
 * Code-behind for the remove-production dialog; it only loads its XAML.
 */
using System.Windows.Controls;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
	public partial class RemoveProductionDialog : UserControl
	{
		public RemoveProductionDialog()
		{
			InitializeComponent();
		}
	}
}
