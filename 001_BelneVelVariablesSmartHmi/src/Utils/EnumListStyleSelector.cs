/*
 * Chooses a list item style for enum declaration rows: one style for the add row, another for
 * existing items, and null for anything else.
 */
using BelneVel.Variables.SmartHmi.ViewModels.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class EnumListStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if ((element != null) && (item != null))
            {
                string styleName = "DefaultEnumListStyle";
                // EnumItemAddElement derives from EnumItemDeclarationElement, so it must be tested
                // first. Testing the base type first would give the add row the item style.
                if (item is EnumItemAddElement)
                {
                    styleName = "EnumItemAddEnumListStyle";
                }
                else if (item is EnumItemDeclarationElement)
                {
                    styleName = "EnumItemEnumListStyle";
                }
                else
                {
                    return null;
                }

                var style = element.TryFindResource(styleName) as Style;
                return style;

            }
            
            return null;
        }
    }
}
