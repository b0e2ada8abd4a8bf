using BelneVel.Variables.SmartHmi.ViewModels.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace BelneVel.Variables.SmartHmi.Utils
{
    /// <summary>
    /// Picks list styles for enum items.
    /// </summary>
    public class EnumListStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if ((element != null) && (item != null))
            {
                string styleNama = "DefaultEnumListStyle";
                // The add row is tested first because it derives from EnumItemDeclarationElement
                // and would otherwise get the item style.
                if (item is EnumItemAddElement)
                {
                    styleNama = "EnumItemAddEnumListStyle";
                }
                else if (item is EnumItemDeclarationElement)
                {
                    styleNama = "EnumItemEnumListStyle";
                }
                else
                {
                    // Other item types get no style.
                    return null;
                }

                var style = element.TryFindResource(styleNama) as Style;
                return style;

            }
            
            return null;
        }
    }
}
