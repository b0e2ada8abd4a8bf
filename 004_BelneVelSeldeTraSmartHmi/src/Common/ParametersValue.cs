/*
 * String-keyed bag of form parameter values. A read of a missing key does not throw: it returns
 * string.Empty when T is string and default(T) otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BelneVel.SeldeTra.SmartHmi;
using BelneVel.SeldeTra.SmartHmi.Helpers;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    public class ParametersValue : Dictionary<string, object>
    {
        private WopInlineFormBase provider;

        public ParametersValue(WopInlineFormBase provider)
            : base()
        {
            this.provider = provider;
        }

        /// <summary>
        /// Inserts or overwrites, so unlike Dictionary.Add a repeated key is not an error.
        /// </summary>
        public void AddOrChange(string key, object value)
        {
            if (ContainsKey(key))
                this[key] = value;
            else
                Add(key, value);
        }

        /// <summary>
        /// Converts the stored value with Convert.ChangeType under the invariant culture, so a
        /// stored "1.5" read as double gives 1.5 whatever the UI culture. A value that cannot
        /// convert throws.
        /// </summary>
        public T GetValue<T>(string key)
        {
            if (ContainsKey(key))
            {
                return (T)Convert.ChangeType(this[key], typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                if (typeof(T) == typeof(string))
                    return (T)(object)string.Empty;
                else
                    return default(T);
            }
        }

        /// <summary>
        /// Uses a plain cast rather than a conversion, so the stored object must already be a T; a
        /// boxed int read as double throws InvalidCastException.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            if (ContainsKey(key))
            {
                value = (T)this[key];
                return true;
            }
            else
            {
                if (typeof(T) == typeof(string))
                {
                    value = (T)(object)string.Empty;
                    return false;
                }
                else
                {
                    value = default(T);
                    return false;
                }
            }
        }
    }
}
