/*
 * Code-behind for the equation editing view; its constructor only loads the XAML-defined layout
 * through InitializeComponent, and no logic lives here.
 */
using System.Windows;
using System.Windows.Controls;

using BelneVel.CoreUtil.Diagnostics.Trace;
using BelneVel.WopCore.Common.Production;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.SmartHMI.LegacySupport;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour EditEquationDialog.xaml
    /// </summary>
    public partial class EditEquationDialog : System.Windows.Controls.UserControl
    {
        public EditEquationDialog()
        {
            InitializeComponent();
        }
    }
    
}
