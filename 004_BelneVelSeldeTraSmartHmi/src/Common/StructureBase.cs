/*
 * Maps the public properties marked IsKrlEntry to and from a KRL structure value. A derived type
 * sets its starting values in Initialise, which the constructor calls. InitFromKrlValue parses
 * structure text into those properties by name. ToKrl builds an aggregate from them in
 * GetProperties order and returns its KRL text. VarName is the variable name reported to the
 * GenericStructure base.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Krl;
using BelneVel.Krl.Interfaces;
using BelneVel.Krl.Serialization;
using BelneVel.SeldeTra.SmartHmi.Helpers;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    public abstract class StructureBase : GenericStructure
    {
        /// <summary>
        /// Called from the constructor after VarName is set and before any derived constructor body
        /// runs, so overrides may only rely on field initialisers and base state.
        /// </summary>
        protected abstract void Initialise();

        public StructureBase(InlineFormProviderBase provider)
            : this(provider, "")
        {
        }

        public StructureBase(InlineFormProviderBase provider, string variableName)
            : base(provider.Configuration)
        {
            VarName = variableName;
            Initialise();
        }

        /// <summary>
        /// Parses text such as "{E6POS: X 10.5, Y 20, S 6}" into the matching properties; members
        /// absent from the text keep their current values. Traced: the part after the first colon
        /// is "X 10.5, Y 20, S 6}", the closing brace is removed, and the commas give "X 10.5", "Y
        /// 20" and "S 6". S is then set on the property whose IsKrlEntry name is S.
        /// </summary>
        public void InitFromKrlValue(string krlValue)
        {
            var items = new Dictionary<string, string>();

            // Everything up to and including the first colon is dropped, which removes a leading
            // type name.
            if (krlValue.Contains(":"))
            {
                krlValue = krlValue.Substring(krlValue.IndexOf(":", StringComparison.InvariantCulture) + 1).Trim();
            }

            // remove curly brackets
            if (krlValue.StartsWith("{"))
                krlValue = krlValue.Substring(1);
            if (krlValue.EndsWith("}"))
                krlValue = krlValue.Substring(0, krlValue.Length - 1);

            string[] elements = krlValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in elements)
            {
                // Splits at the first space only, so a value may contain spaces; a piece with no
                // space has no part[1] and throws IndexOutOfRangeException.
                string[] part = item.Trim().Split(new[] { ' ' }, 2);
                string name = part[0].Trim();
                if (name.EndsWith("[]"))
                    name = name.Substring(0, name.Length - 2);
                // Keys are case-sensitive and must be unique; a repeated name makes Dictionary.Add
                // throw ArgumentException.
                items.Add(name, part[1].Trim().Trim('"'));
            }

            PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo propertyInfo in properties)
            {
                IsKrlEntryAttribute krlEntryAttribute = propertyInfo.GetAttribute<IsKrlEntryAttribute>();
                if (krlEntryAttribute != null)
                {
                    // An IsKrlEntry value that is null or empty matches the property name itself.
                    string key = String.IsNullOrEmpty(krlEntryAttribute.Value) ? propertyInfo.Name : krlEntryAttribute.Value;
                    if (items.ContainsKey(key))
                    {
                        object value = items[key].ConvertTo(propertyInfo.PropertyType);

                        propertyInfo.SetValue(this, value, null);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one aggregate component for each IsKrlEntry property, in GetProperties order, so
        /// position types come out as X, Y, Z, A, B, C, S, T, E1 to E6. The first branch that
        /// matches decides the constant, checked in this order: a named KrlValueProperty, IsList,
        /// ConvertToString, then the bool, string, int, double and enum types.
        /// </summary>
        public string ToKrl()
        {
            IEnumerable<PropertyInfo> properties = GetProperties();

            Aggregate aggregate = new Aggregate();
            foreach (PropertyInfo propertyInfo in properties)
            {
                IsKrlEntryAttribute krlEntryAttribute = propertyInfo.GetAttribute<IsKrlEntryAttribute>();

                if (krlEntryAttribute != null)
                {
                    string key = krlEntryAttribute.Value;
                    if (key == null)
                    {
                        key = propertyInfo.Name;
                    }
                    AggregateComponent component = new AggregateComponent();

                    component.IdReference = new IdReference();
                    component.IdReference.Name = key;

                    // When KrlValueProperty is set, the value comes from that other property, read
                    // as a string, instead of from this one. That name must exist on the runtime
                    // type, or InvalidOperationException is thrown.
                    if (krlEntryAttribute.KrlValueProperty != null)
                    {
                        PropertyInfo additionalProperty = GetType().GetProperty(krlEntryAttribute.KrlValueProperty);
                        if (additionalProperty == null)
                        {
                            throw new InvalidOperationException($"The KRL value property '{krlEntryAttribute.KrlValueProperty}' could not be found on type '{GetType()}'.");
                        }

                        if (krlEntryAttribute.ConvertToString)
                        {
                            component.Constant = new ConstantString((string)additionalProperty.GetValue(this, null));
                            // Every string constant written here and in the branches below also
                            // gets one null index on its reference.
                            component.IdReference.Indices.Add(null);
                        }
                        else
                        {
                            component.Constant = new ConstantCustom((string)additionalProperty.GetValue(this, null));
                        }
                    }
                    else
                    {
                        // A list property becomes a custom constant holding its invariant-culture
                        // text, or an empty string when the value is null.
                        if (propertyInfo.IsDecoratedWithAttribute<IsListAttribute>())
                        {
                            var propertyValue = propertyInfo.GetValue(this, null);
                            string propertyContent = propertyValue == null
                                ? string.Empty
                                : Convert.ToString(propertyValue, CultureInfo.InvariantCulture);
                            var constant = new ConstantCustom(propertyContent);
                            component.Constant = constant;
                        }
                        else if (krlEntryAttribute.ConvertToString)
                        {
                            var constant = new ConstantString(Convert.ToString(propertyInfo.GetValue(this, null),
                                CultureInfo.InvariantCulture));
                            component.Constant = constant;

                            component.IdReference.Indices.Add(null);
                        }
                        else if (propertyInfo.PropertyType == typeof(bool))
                        {
                            var constant = new ConstantBool((bool)propertyInfo.GetValue(this, null));
                            component.Constant = constant;
                        }
                        else if (propertyInfo.PropertyType == typeof(string))
                        {
                            var constant = new ConstantString((string)propertyInfo.GetValue(this, null));
                            component.Constant = constant;

                            component.IdReference.Indices.Add(null);
                        }
                        else if (propertyInfo.PropertyType == typeof(int))
                        {
                            var constant = new ConstantInteger((int)propertyInfo.GetValue(this, null));
                            component.Constant = constant;
                        }
                        else if (propertyInfo.PropertyType == typeof(double))
                        {
                            var constant = new ConstantReal((double)propertyInfo.GetValue(this, null));
                            component.Constant = constant;
                        }
                        else if (propertyInfo.PropertyType.IsEnum)
                        {
                            // Enum.GetName gives the member name, so MotionType.TYP_LIN becomes
                            // TYP_LIN; a number that is not a named member gives null.
                            string value = Enum.GetName(propertyInfo.PropertyType, propertyInfo.GetValue(this, null));
                            var constant = new ConstantEnum(value);
                            component.Constant = constant;
                        }
                    }

                    aggregate.AddAggregateComponent(component);
                }
            }

            return aggregate.ToKrl(new Version(), new IndentationCounter());
        }

        public string VarName { get; set; }

        /// <summary>
        /// Reports VarName as the variable name; it is empty when the structure was built with the
        /// one-argument constructor.
        /// </summary>
        public override string VariableName => VarName;

        protected virtual IEnumerable<PropertyInfo> GetProperties()
        {
            PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            return properties;
        }
    }
}
