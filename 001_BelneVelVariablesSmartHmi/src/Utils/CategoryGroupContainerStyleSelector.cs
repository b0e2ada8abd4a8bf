/*
 * Leaves every style choice to the base StyleSelector, which returns null, so containers keep
 * their default style.
 */
using System.Windows.Controls;
using System.Windows;
using BelneVel.Variables.SmartHmi.ViewModels.Configuration;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class CategoryGroupContainerStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            return base.SelectStyle(item, container);
        }
    }
}
