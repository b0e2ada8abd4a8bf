/*
 * Code-behind for the yes/no view; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour YesNoDialog.xaml
    /// </summary>
    public partial class YesNoDialog : UserControl
    {
        public YesNoDialog()
        {
            InitializeComponent();
        }
    }
}
