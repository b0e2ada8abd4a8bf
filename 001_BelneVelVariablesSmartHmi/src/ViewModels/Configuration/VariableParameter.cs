/*
 * Links page parameters to live robot variables that are read and written through the legacy
 * controller interface. VariableParameter<T> finds the variable by the configured path in
 * Initialize, and keeps it only if a first read of its raw value succeeds. Each typed subclass
 * pairs four steps: ConvertValue turns raw input into T, ReadValue fetches the controller value,
 * ValidValue returns an error key or null, and WriteValue sends T back. Most subclasses also call
 * Update on a timer refresh when the configuration marks the parameter as refreshed.
 */
namespace BelneVel.Variables.SmartHmi.ViewModels.Configuration
{
    using System;
    using System.Linq;
    using BelneVel.KRCModel.Robot.Variables;
    using BelneVel.Variables.SmartHmi.Configuration;
    using BelneVel.Variables.SmartHmi.Model;

    /// <summary>
    /// Base for parameters bound to a controller variable; T is the typed view of the untyped base
    /// values.
    /// </summary>
    public abstract class VariableParameter<T> : ParameterModelBase
    {
        public VariableParameter(PageModel page)
            : base(page)
        {
        }

        public override void Initialize(GroupModel group, ParameterConfigData config)
        {
            base.Initialize(group, config);
            // The variable is found by the configured path through the interface's variable
            // indexer.
            this.variableinfo = this.Environment.LegacyKRCInterface.Robot.KRLVariables[this.Configuration.Path];
            try
            {
                // A probe read: if fetching the raw value throws, the variable is treated as
                // unavailable and Variableinfo stays null.
                var val = this.variableinfo.RawValue;
            }
            catch (Exception)
            {
                this.variableinfo = null;
            }
        }

        private VariableInfo variableinfo;

        public VariableInfo Variableinfo
        {
            get { return this.variableinfo; }
        }

        public T OriginalValue
        {
            // Unboxing cast: a base value of another type throws InvalidCastException, and null
            // throws for the value types bool, int and double.
            get { return (T)base.OriginalValue; }
            set { base.OriginalValue = value; }
        }

        public T CurrentValue
        {
            get
            {
                return (T)base.CurrentValue;
            }
            set 
            {
                base.CurrentValue = value;
            }
        }
    }

    public class BoolVariableParameter : VariableParameter<bool>
    {
        public BoolVariableParameter(PageModel page)
            : base(page)
        {
        }

        /// <summary>
        /// Null gives false and a bool is taken as is. Other input goes through bool.TryParse on
        /// its text, which accepts "true" or "false" in any case: "TRUE" gives true, and "1" fails,
        /// leaving val false.
        /// </summary>
        public override object ConvertValue(object data)
        {
            bool val;
            if (data == null)
            {
                val = false;
            }
            else if (data is bool)
            {
                val = (bool)data;
            }
            else
            {
                if (bool.TryParse(data.ToString(), out val))
                    return val;
            }
            return val;
        }

        public override object ReadValue()
        {
            // Exceptions from the conversion are not caught here.
            return this.Variableinfo.ConvertToBoolean(true);
        }

        public override string ValidValue(string propertyName, object value)
        {
            if (value == null)
                return "NullValue";

            // When a list of allowed items is configured, the value must equal one of them. Equals
            // compares the boxed values, so an item of another type never matches.
            if (this.Items != null && this.Items.Count > 0)
            {
                if (!this.Items.Any(iv => value.Equals(iv.Value)))
                {
                    return "UnknowSelectValue";
                }
            }

            return null;
        }

        public override void WriteValue()
        {
            // Written directly, without a try block.
            this.Variableinfo.RawValue = this.CurrentValue;
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
            // The value is re-read on the timer only when the configuration asks for refreshing.
            if (this.Configuration.IsRefreshed)
            {
                Update();
            }
        }
    }


    public class IntVariableParameter : VariableParameter<int>
    {
        public IntVariableParameter(PageModel page)
            : base(page)
        {
        }

        /// <summary>
        /// A double is truncated toward zero: 3.9 gives 3 and -3.9 gives -3. Any other input,
        /// including a boxed int, is parsed from its text, and a failed parse leaves 0.
        /// </summary>
        public override object ConvertValue(object data)
        {
            int val;
            if (data == null)
            {
                val = 0;
            }
            else if (data is double)
            {
                val = (int)(double)data;
            }
            else
            {
                if (int.TryParse(data.ToString(), out val))
                    return val;
            }
            return val;
        }

        public override object ReadValue()
        {
            try
            {
                // For encrypted parameters, the raw integer and the path go through Decrypt. Any
                // failure, including a missing variable, yields 0.
                int val = this.Variableinfo.ConvertToInt32(true);
                if (this.Configuration.IsCrypted)
                {
                    return this.Environment.Decrypt(this.Configuration.Path, val);
                }
                else
                {
                    return val;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public override string ValidValue(string propertyName, object value)
        {
            if (value == null)
                return "NullValue";

            int val = (int)value;
            // A NaN bound is ignored. Each configured bound is compared as a double, so a maximum
            // of 10.5 accepts 10 and rejects 11.
            if (!double.IsNaN(this.Configuration.MaxValue) && val > this.Configuration.MaxValue)
            {
                return "UpperOutOfRange";
            }
            else if (!double.IsNaN(this.Configuration.MinValue) && val < this.Configuration.MinValue)
            {
                return "LowerOutOfRange";
            }

            if (this.Items != null && this.Items.Count > 0)
            {
                if (!this.Items.Any(iv => value.Equals(iv.Value)))
                {
                    return "UnknowSelectValue";
                }
            }

            return null;
        }

        public override void WriteValue()
        {
            try
            {
                if (this.Configuration.IsCrypted)
                {
                    // Mirrors ReadValue, encrypting with the same path before writing. Failures
                    // are swallowed without a log entry.
                    this.Variableinfo.RawValue = this.Environment.Encrypt(this.Configuration.Path, this.CurrentValue);
                }
                else
                {
                    this.Variableinfo.RawValue = this.CurrentValue;
                }
            }
            catch (Exception)
            {
            }
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
            if (this.Configuration.IsRefreshed)
            {
                Update();
            }
        }
    }

    /// <summary>
    /// An I/O address stored in an integer variable, bounded by the system's input or output count.
    /// </summary>
    public class InOutVariableParameter : VariableParameter<int>
    {
        /// <summary>
        /// Chooses the system maximum used when no MaxValue is configured.
        /// </summary>
        bool isInputAddress;

        public InOutVariableParameter(PageModel page, bool isInputAddress)
            : base(page)
        {
            this.isInputAddress = isInputAddress;
        }

        public override object ConvertValue(object data)
        {
            int val;
            if (data == null)
            {
                val = 0;
            }
            else if (data is double)
            {
                val = (int)(double)data;
            }
            else
            {
                if (int.TryParse(data.ToString(), out val))
                    return val;
            }
            return val;
        }

        public override object ReadValue()
        {
            try
            {
                return this.Variableinfo.ConvertToInt32(true);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public override string ValidValue(string propertyName, object value)
        {
            if (value == null)
                return "NullValue";

            int val = (int)value;
            // Without a configured minimum, 0 is rejected because the lower bound falls back to 1.
            double min = double.IsNaN(this.Configuration.MinValue) ? 1 : this.Configuration.MinValue;
            double max = double.IsNaN(this.Configuration.MaxValue) ? (isInputAddress ? this.Environment.SystemMaxInputs : this.Environment.SystemMaxOutputs) : this.Configuration.MaxValue;
            if (val > max)
            {
                return "UpperOutOfRange";
            }
            else if (val < min)
            {
                return "LowerOutOfRange";
            }

            if (this.Items != null && this.Items.Count > 0)
            {
                if (!this.Items.Any(iv => value.Equals(iv.Value)))
                {
                    return "UnknowSelectValue";
                }
            }

            return null;
        }

        public override void WriteValue()
        {
            try
            {
                this.Variableinfo.RawValue = this.CurrentValue;
            }
            catch (Exception)
            {
            }
        }

        public override void OnTimerRefresh()
        {
            // Only the base handler runs here; unlike the other kinds, no Update is called, even
            // when IsRefreshed is set.
            base.OnTimerRefresh();
        }
    }

    /// <summary>
    /// A real-valued controller variable; parsing and bounds work as for integers, but without
    /// truncation.
    /// </summary>
    public class RealVariableParameter : VariableParameter<double>
    {
        public RealVariableParameter(PageModel page)
            : base(page)
        {
        }

        public override object ConvertValue(object data)
        {
            double val;
            if (data == null)
            {
                val = 0.0;
            }
            else if (data is double)
            {
                val = (double)data;
            }
            else
            {
                // double.TryParse uses the current culture, so whether "1,5" or "1.5" parses
                // depends on the locale; a failure leaves 0.0.
                if (double.TryParse(data.ToString(), out val))
                    return val;
            }
            return val;
        }

        public override object ReadValue()
        {
            try
            {
                return this.Variableinfo.ConvertToDouble(true);
            }
            catch (Exception)
            {
                // Returns null rather than 0 when the read fails.
                return null;
            }
        }

        public override string ValidValue(string propertyName, object value)
        {
            if (value == null)
                return "NullValue";

            double val = (double)value;
            if (!double.IsNaN(this.Configuration.MaxValue) && val > this.Configuration.MaxValue)
            {
                return "UpperOutOfRange";
            }
            else if (!double.IsNaN(this.Configuration.MinValue) && val < this.Configuration.MinValue)
            {
                return "LowerOutOfRange";
            }

            if (this.Items != null && this.Items.Count > 0)
            {
                if (!this.Items.Any(iv => value.Equals(iv.Value)))
                {
                    return "UnknowSelectValue";
                }
            }

            return null;
        }

        public override void WriteValue()
        {
            try
            {
                this.Variableinfo.RawValue = this.CurrentValue;
            }
            catch (Exception)
            {
            }
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
            if (this.Configuration.IsRefreshed)
            {
                Update();
            }
        }
    }

    public class StringVariableParameter : VariableParameter<string>
    {
        public StringVariableParameter(PageModel page)
            : base(page)
        {
        }

        public override object ConvertValue(object data)
        {
            string val = "";
            if (data == null)
            {
                val = "";
            }
            else if (data is string)
            {
                val = (string)data;
            }
            else
            {
                val = data.ToString();
            }
            return val;
        }

        public override object ReadValue()
        {
            try
            {
                // Surrounding quotes are removed from the controller text: a raw value written
                // with quotes, such as "ABC", comes back as ABC.
                return this.Variableinfo.ConvertToString(true).Trim('"');
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ValidValue(string propertyName, object value)
        {
            if (value == null)
                return "NullValue";

            // The default limit is 24 characters. A configured MaxValue is truncated, so 10.7
            // allows 10.
            int max = 24;
            if (!double.IsNaN(this.Configuration.MaxValue))
            {
                max = (int)this.Configuration.MaxValue;
            }

            string val = (string)value;
            if (val.Length > max)
            {
                return "UpperOutOfRangeChar";
            }

            if (this.Items != null && this.Items.Count > 0)
            {
                if (!this.Items.Any(iv => value.Equals(iv.Value)))
                {
                    return "UnknowSelectValue";
                }
            }

            return null;
        }

        public override void WriteValue()
        {
            try
            {
                // The variable is cleared through a StrClear expression first, so an empty value
                // leaves it cleared, and a shorter value leaves no old characters behind.
                this.Environment.LegacyKRCInterface.Robot.KRLVariables.ShowExpression("StrClear(" + this.Variableinfo.Name + ")");
                if (!string.IsNullOrEmpty(this.CurrentValue) && this.CurrentValue.Length > 0)
                {
                    // The text is wrapped in quotes for the raw write: AB is sent as "AB".
                    this.Variableinfo.RawValue = "\"" + this.CurrentValue + "\"";
                }
            }
            catch (Exception)
            {
            }
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
            if (this.Configuration.IsRefreshed)
            {
                Update();
            }
        }
    }

    /// <summary>
    /// A controller variable holding an enumeration value name; it converts, reads and validates
    /// like a string parameter.
    /// </summary>
    public class EnumVariableParameter : VariableParameter<string>
    {
        public EnumVariableParameter(PageModel page)
            : base(page)
        {
        }

        public override object ConvertValue(object data)
        {
            string val = "";
            if (data == null)
            {
                val = "";
            }
            else if (data is string)
            {
                val = (string)data;
            }
            else
            {
                val = data.ToString();
            }
            return val;
        }

        public override object ReadValue()
        {
            try
            {
                return this.Variableinfo.ConvertToString(true).Trim('"');
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ValidValue(string propertyName, object value)
        {
            if (value == null)
                return "NullValue";

            int max = 24;
            if (!double.IsNaN(this.Configuration.MaxValue))
            {
                max = (int)this.Configuration.MaxValue;
            }

            string val = (string)value;
            if (val.Length > max)
            {
                return "UpperOutOfRangeChar";
            }

            if (this.Items != null && this.Items.Count > 0)
            {
                if (!this.Items.Any(iv => value.Equals(iv.Value)))
                {
                    return "UnknowSelectValue";
                }
            }

            return null;
        }

        public override void WriteValue()
        {
            try
            {
                // Written as given, without the surrounding quotes that StringVariableParameter
                // adds.
                this.Variableinfo.RawValue = this.CurrentValue;
            }
            catch (Exception)
            {
            }
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();
            if (this.Configuration.IsRefreshed)
            {
                Update();
            }
        }
    }
}
