/*
 * Picks the outer item template for a ParameterModelBase from its configured variable type.
 * DeclEnum items get the enum declaration template and the other listed types get the base item
 * template. The result is null for any other item, a missing container or an unlisted type.
 */
using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class ConfigurationItemSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if ((element != null) && (item != null) && (item is ParameterModelBase))
            {
                string templateName = "BaseItemDataTemplate";
                // Each listed scalar type keeps the "BaseItemDataTemplate" name set above, and
                // only DeclEnum replaces it.
                switch ((item as ParameterModelBase).Configuration.Type)
                {
                    case VariableType.String:
                    case VariableType.Int:
                    case VariableType.Real:
                    case VariableType.Bool:
                    case VariableType.InAddress:
                    case VariableType.OutAddress:
                    case VariableType.Enum:
                    case VariableType.Signal:
                    case VariableType.ImageSelector:
                        break;
                    case VariableType.DeclEnum:
                        templateName = "EnumDeclarationElementDataTemplate";
                        break;
                    // An unlisted type returns before any resource lookup, so no template is
                    // applied.
                    default:
                        return null;
                }

                // TryFindResource looks up the element tree and then the application resources,
                // and returns null rather than throwing when the key is absent.
                var dataTemplate = element.TryFindResource(templateName) as DataTemplate;
                return dataTemplate;
            }

            return null;
        }
    }
}
