/*
 * Picks the value editor template for a ParameterModelBase. A parameter with a selectable value
 * always gets the selection template. Otherwise the template follows the variable type: Int and
 * both address types share the integer editor, and Enum also uses the selection template. The name
 * is looked up as a resource from the container. A missing container or a non-parameter item gives
 * null.
 */
using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class ConfigurationParamValueSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if ((element != null) && (item != null) && (item is ParameterModelBase))
            {
                string templateName = "";
                // The IsSelectableValue check comes before the type, so a Bool with selectable
                // values gets "SelectedParameterDataTemplate" rather than the bool editor.
                if ((item as ParameterModelBase).IsSelectableValue)
                {
                    templateName = "SelectedParameterDataTemplate";
                }
                else
                {
                    // DeclEnum and any type without a case leave templateName as the empty string
                    // set above.
                    switch ((item as ParameterModelBase).Configuration.Type)
                    {
                        case VariableType.Bool:
                            templateName = "BoolParameterDataTemplate";
                            break;
                        // Address variables are edited like integers, so they share the integer
                        // template.
                        case VariableType.Int:
                        case VariableType.InAddress:
                        case VariableType.OutAddress:
                            templateName = "IntParameterDataTemplate";
                            break;
                        case VariableType.Real:
                            templateName = "RealParameterDataTemplate";
                            break;
                        case VariableType.String:
                            templateName = "StringParameterDataTemplate";
                            break;
                        case VariableType.Enum:
                            templateName = "SelectedParameterDataTemplate";
                            break;
                        case VariableType.DeclEnum:
                            // Template defined in ConfigurationItemSelector
                            break;
                        case VariableType.Signal:
                            templateName = "SignalParameterDataTemplate";
                            break;
                        case VariableType.ImageSelector:
                            templateName = "ImageParameterDataTemplate";
                            break;
                    }
                }

                // TryFindResource returns null rather than throwing when no resource has the key.
                var dataTemplate = element.TryFindResource(templateName) as DataTemplate;
                return dataTemplate;
            }

            return null;
        }
    }
}
