// Stand-in for the host SDK's structures of inline forms (BelneVel.Common.Technology.Krl GenericStructure and its
// attributes): a KRL structure edited in a form's parameter list, read from the controller and from the fold's
// parameters, saved to them, and declared in a module by its KRL type and aggregate value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.Krl.Attributes;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.Krl.Interfaces;
using BelneVel.Krl.Serialization;

namespace BelneVel.Common.Technology.TechHandler2
{
  /// <summary>What a provider hands its structures.</summary>
  public class InlineFormConfiguration
  {
  }
}

namespace BelneVel.Common.Technology.Krl
{
  using BelneVel.Common.Technology.TechHandler2;

  /// <summary>
  /// A KRL structure of an inline form: its components are the public properties marked IsKrlEntry (KRL name: the
  /// attribute's value or the property name), its type the KrlType attribute, the keys of its components in the fold's
  /// parameters start with the ValueNamePrefix attribute.
  /// </summary>
  public abstract class GenericStructure
  {
    protected GenericStructure(InlineFormConfiguration configuration)
    {
    }

    /// <summary>The KRL variable the structure is declared as.</summary>
    public virtual string VariableName => null;

    public string KrlTypeName => GetType().GetCustomAttribute<KrlTypeAttribute>()?.Name;

    private IEnumerable<Tuple<PropertyInfo, string>> Components =>
      GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
        .Select(p => Tuple.Create(p, p.GetAttribute<IsKrlEntryAttribute>()))
        .Where(e => e.Item2 != null)
        .Select(e => Tuple.Create(e.Item1, string.IsNullOrEmpty(e.Item2.Value) ? e.Item1.Name : e.Item2.Value));

    private string ParameterKey(string component) =>
      (GetType().GetCustomAttribute<ValueNamePrefixAttribute>()?.Prefix ?? VariableName) + "." + component;

    /// <summary>The components from the value the controller holds for the variable ("{FRAME: X 1.5, Y 2}").</summary>
    public void InitFromVariablesProvider(VariableProvider variables)
    {
      string text = variables.GetVariable<string>(VariableName).Trim().TrimStart('{').TrimEnd('}');
      if (text.Contains(":")) text = text.Substring(text.IndexOf(':') + 1);
      var values = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim().Split(new[] { ' ' }, 2))
        .Where(c => c.Length == 2).ToDictionary(c => c[0], c => c[1], StringComparer.OrdinalIgnoreCase);
      foreach (var component in Components.Where(c => values.ContainsKey(c.Item2)))
        component.Item1.SetValue(this, values[component.Item2].ConvertTo(component.Item1.PropertyType));
    }

    /// <summary>The components from the fold's parameters; a component without a parameter keeps its value.</summary>
    public void InitFromParameters(InlineFormParameters parameters)
    {
      foreach (var component in Components.Where(c => parameters.ContainsKey(ParameterKey(c.Item2))))
        component.Item1.SetValue(this, parameters[ParameterKey(component.Item2)].ConvertTo(component.Item1.PropertyType));
    }

    public void SaveToParameters(InlineFormParameters parameters)
    {
      foreach (var component in Components)
        parameters.AddOrChange(ParameterKey(component.Item2), KRLVariables.ToKrl(component.Item1.GetValue(this)));
    }

    /// <summary>The KRL aggregate of the components ("{X 1.5,Y 2}"), as the structure is declared.</summary>
    public string ValueToKrl() =>
      "{" + string.Join(",", Components.Select(c => c.Item2 + " " + ValueToKrl(c.Item1.GetValue(this)))) + "}";

    /// <summary>A text starting with "#" is an ENUM value; other texts are character arrays.</summary>
    private static string ValueToKrl(object value) =>
      value is string text && !text.StartsWith("#") ? "\"" + text + "\"" : KRLVariables.ToKrl(value);

    /// <summary>Whether the property differs from its DefaultValue (one without DefaultValue never has changed).</summary>
    protected bool IsPropertyChanged(string propertyName)
    {
      PropertyInfo property = GetType().GetProperty(propertyName);
      DefaultValueAttribute defaultValue = property?.GetAttribute<DefaultValueAttribute>();
      return defaultValue != null && !Equals(Convert.ChangeType(defaultValue.Value, property.PropertyType, CultureInfo.InvariantCulture), property.GetValue(this));
    }

    /// <summary>Text the parameter list shows for a property it shows disabled; null: the property is enabled.</summary>
    protected virtual string GetDisabledDisplayTextInParameterList(string propertyName) => null;
  }
}

namespace BelneVel.Common.Technology.InlineFormGeneration.Attributes
{
  /// <summary>KRL type of a structure.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class KrlTypeAttribute : Attribute
  {
    public KrlTypeAttribute(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }

  /// <summary>A component of the structure's KRL aggregate; Value names it when it differs from the property.</summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class IsKrlEntryAttribute : Attribute
  {
    public IsKrlEntryAttribute(string value = null)
    {
      Value = value;
    }

    public string Value { get; }
    /// <summary>Property whose text is written in place of this property's value.</summary>
    public string KrlValueProperty { get; set; }
    /// <summary>The value is written as a character array.</summary>
    public bool ConvertToString { get; set; }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public class DefaultValueAttribute : Attribute
  {
    public DefaultValueAttribute(object value)
    {
      Value = value;
    }

    public object Value { get; }
  }

  /// <summary>The property is shown in the parameter list, at the position given.</summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class IsVisibleInParaListAttribute : Attribute
  {
    public IsVisibleInParaListAttribute(int position)
    {
      Position = position;
    }

    public IsVisibleInParaListAttribute(ParameterTypes type) : this((int)type)
    {
    }

    public int Position { get; }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public class LabelAttribute : Attribute
  {
    public LabelAttribute(string key)
    {
    }
  }

  /// <summary>Label (text key) of the structure's group in the parameter list.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class GroupLabelAttribute : Attribute
  {
    public GroupLabelAttribute(string key)
    {
    }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public class MinAttribute : Attribute
  {
    public MinAttribute(double value)
    {
    }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public class StepAttribute : Attribute
  {
    public StepAttribute(double value)
    {
    }
  }

  /// <summary>The property is chosen from a list: the dictionary property named (value written, text shown).</summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class IsListAttribute : Attribute
  {
    public IsListAttribute(string itemsProperty)
    {
    }
  }
}

namespace BelneVel.Common.Technology.Krl.Attributes
{
  /// <summary>Prefix of the keys of a structure's components in the fold's parameters.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ValueNamePrefixAttribute : Attribute
  {
    public ValueNamePrefixAttribute(string prefix)
    {
      Prefix = prefix;
    }

    public string Prefix { get; }
  }

  /// <summary>Positions of a frame's components in the parameter list.</summary>
  public enum ParameterTypes { PosX, PosY, PosZ, OrientationA, OrientationB, OrientationC }
}

namespace BelneVel.Krl.Interfaces
{
  /// <summary>Attributes of the members of KRL structures.</summary>
  public static class MemberInfoExtensions
  {
    public static T GetAttribute<T>(this MemberInfo member) where T : Attribute => member.GetCustomAttribute<T>(true);

    public static bool IsDecoratedWithAttribute<T>(this MemberInfo member) where T : Attribute => member.IsDefined(typeof(T), true);
  }
}
