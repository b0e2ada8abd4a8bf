/*
 * Holds the negative and positive limit of one robot axis for an inline form, keeping both values
 * in the parent form's Parameters store rather than in fields. A caller first seeds both values
 * with InitializeAllParameters, then creates the two real fields with InitializeCreateFields, then
 * copies the stored values into them with InitFieldsFromParameters; the field callbacks write each
 * edit back to Parameters. When the form closes, CanCloseInlineForm checks both values against the
 * axis range read from $SoftN_End and $SoftP_End. An accepted close stores the values in
 * GlobalCache so later forms start from them. The fold comment, the fold parameters and ToString
 * render the stored values as text.
 */
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.TechHandler2;
using System.Collections.Generic;
using System.Text;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    internal class AxisLimit
    {
        private WopInlineFormBase parentInlineForm;

        /// <summary>
        /// Format strings filled with the axis number: the Field keys name the generated form
        /// fields, and the Param keys ("A3N" and "A3P" for axis 3) name the entries in Parameters,
        /// in the fold parameters and in the cache.
        /// </summary>
        private const string FIELD_NEGATIVE_AXIS_LIMIT_KEY = "FieldNegativeAxis{0}Limit";
        private const string FIELD_POSITIVE_AXIS_LIMIT_KEY = "FieldPositiveAxis{0}Limit";
        private const string PARAM_NEGATIVE_AXIS_LIMIT_KEY = "A{0}N";
        private const string PARAM_POSITIVE_AXIS_LIMIT_KEY = "A{0}P";
        private const string AXIS_UNIT = "°";
        /// <summary>
        /// Prefix for the cache key of each limit. For axis 3 the cache keys are "Landalia.A3N" and
        /// "Landalia.A3P", which lets the next form reuse the last accepted limits.
        /// </summary>
        private const string GLOBALCACHE_KEY = "Landalia.";

        /// <summary>
        /// Axis number used in every key, label and variable index of this instance.
        /// </summary>
        public int AxisNumber { get; }

        /// <summary>
        /// Both fields are null until InitializeCreateFields runs, so InitFieldsFromParameters and
        /// IsVisible throw a NullReferenceException if they are called earlier.
        /// </summary>
        private InlineFormRealField FieldNegativeAxisLimit;
        private InlineFormRealField FieldPositiveAxisLimit;

        public AxisLimit(WopInlineFormBase parentInlineForm, int axisNumber)
        {
            this.parentInlineForm = parentInlineForm;
            this.AxisNumber = axisNumber;

        }

        /// <summary>
        /// The negative limit defaults to the axis minimum and the positive limit to the axis
        /// maximum, so with no stored value the full range is open.
        /// </summary>
        internal void InitializeAllParameters(InlineFormParameters parameters)
        {
            Initialize(parameters, getParamNegativeAxisKey(), getMinValue());
            Initialize(parameters, getParamPositiveAxisKey(), getMaxValue());
        }

        internal void InitializeCreateFields()
        {
            // Both fields get the same range, from getMinValue to getMaxValue, and a start value
            // of 0, which InitFieldsFromParameters then replaces. The two labels read ".  A3:"
            // before the first value and ">" between the two values.
            FieldNegativeAxisLimit = parentInlineForm.InlineFormGenerator.AddRealField(getFieldNegativeAxisKey(), getMinValue(), getMaxValue(), 0, onNegativeValueChanged);
            FieldNegativeAxisLimit.Label = ".  A" + this.AxisNumber + ":";
            FieldNegativeAxisLimit.Unit = AXIS_UNIT;
            FieldPositiveAxisLimit = parentInlineForm.InlineFormGenerator.AddRealField(getFieldPositiveAxisKey(), getMinValue(), getMaxValue(), 0, onPositiveValueChanged);
            FieldPositiveAxisLimit.Label = ">";
            FieldPositiveAxisLimit.Unit = AXIS_UNIT;
        }

        internal void InitFieldsFromParameters()
        {
            this.FieldNegativeAxisLimit.Value = NegativeValue;
            this.FieldPositiveAxisLimit.Value = PositiveValue;
        }

        internal bool CanCloseInlineForm()
        {
            var minValue = getMinValue();
            var maxValue = getMaxValue();
                        
            // The bounds are inclusive and are checked on the stored Parameters values, not on the
            // fields. With a range of -170 to 170, a negative limit of -180 makes this false and
            // blocks closing.
            var isNegativeValueInRange = NegativeValue >= minValue && NegativeValue <= maxValue;
            var isPositiveValueInRange = PositiveValue >= minValue && PositiveValue <= maxValue;

            return isNegativeValueInRange && isPositiveValueInRange;
        }

        internal void OnCloseInlineForm(bool accept)
        {
            // A cancelled form leaves the cache untouched, so only accepted limits seed the next
            // form.
            if (accept)
            {
                this.parentInlineForm.GlobalCache.AddOrChange(GLOBALCACHE_KEY + getParamNegativeAxisKey(), NegativeValue);
                this.parentInlineForm.GlobalCache.AddOrChange(GLOBALCACHE_KEY + getParamPositiveAxisKey(), PositiveValue);
            }
        }

        internal IEnumerable<string> GetFoldComments()
        {
            var commentList = new List<string>();

            StringBuilder comment = new StringBuilder();

            // For axis 3 with limits -90 and 45 this yields "  A3:-90°>45°". The numbers use the
            // current culture's formatting.
            comment.Append("  A").Append(this.AxisNumber)
                .Append(":")
                .Append(NegativeValue)
                .Append(AXIS_UNIT)
                .Append(">")
                .Append(PositiveValue)
                .Append(AXIS_UNIT);

            commentList.Add(comment.ToString());
            return commentList;
        }

        internal Dictionary<string, string> GetFoldParameters()
        {
            var parametersList = new Dictionary<string, string>();

            // The keys "A{n}N" and "A{n}P" are unique per axis, so AxisLimits can merge the
            // entries of all axes without key clashes.
            parametersList.Add(getParamNegativeAxisKey(), NegativeValue.ToString());
            parametersList.Add(getParamPositiveAxisKey(), PositiveValue.ToString());
            return parametersList;
        }

        public override string ToString()
        {
            StringBuilder axisLimits = new StringBuilder();
            // Puts the smaller value first, whichever field it came from: a negative limit of 30
            // and a positive limit of -10 give "-10,30".
            if (this.NegativeValue <= this.PositiveValue)
            {
                axisLimits.Append(this.NegativeValue).Append(",").Append(this.PositiveValue);
            }
            else
            {
                axisLimits.Append(this.PositiveValue).Append(",").Append(this.NegativeValue);
            }
            return axisLimits.ToString();
        }

        #region Privates Methods

        /// <summary>
        /// The field callbacks keep Parameters in step with the UI, so NegativeValue and
        /// PositiveValue read the latest edit.
        /// </summary>
        private void onNegativeValueChanged(ChildBase field, double oldValue, double newValue)
        {
            this.parentInlineForm.Parameters.AddOrChange(getParamNegativeAxisKey(), newValue);
        }

        private void onPositiveValueChanged(ChildBase field, double oldValue, double newValue)
        {
            this.parentInlineForm.Parameters.AddOrChange(getParamPositiveAxisKey(), newValue);
        }

        private double getMinValue()
        {
            // Reads the axis's negative software end, for example $SoftN_End[3] for axis 3, from
            // the parent form's Variables on every call.
            return this.parentInlineForm.Variables.GetDoubleVariable($"$SoftN_End[{this.AxisNumber}]");
        }

        private double getMaxValue()
        {
            return this.parentInlineForm.Variables.GetDoubleVariable($"$SoftP_End[{this.AxisNumber}]");
        }

        private string getParamNegativeAxisKey()
        {
            return string.Format(PARAM_NEGATIVE_AXIS_LIMIT_KEY, this.AxisNumber);
        }

        private string getParamPositiveAxisKey()
        {
            return string.Format(PARAM_POSITIVE_AXIS_LIMIT_KEY, this.AxisNumber);
        }

        private string getFieldNegativeAxisKey()
        {
            return string.Format(FIELD_NEGATIVE_AXIS_LIMIT_KEY, this.AxisNumber);
        }

        private string getFieldPositiveAxisKey()
        {
            return string.Format(FIELD_POSITIVE_AXIS_LIMIT_KEY, this.AxisNumber);
        }

        /// <summary>
        /// Both values are read from Parameters on every access and no copy is kept, so
        /// InitializeAllParameters must have stored the keys first.
        /// </summary>
        public double NegativeValue => this.parentInlineForm.Parameters.GetValue<double>(getParamNegativeAxisKey());
        public double PositiveValue => this.parentInlineForm.Parameters.GetValue<double>(getParamPositiveAxisKey());
        /// <summary>
        /// Reads true only when both fields are visible; setting it shows or hides the pair
        /// together.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return FieldNegativeAxisLimit.IsVisible && FieldPositiveAxisLimit.IsVisible;
            }

            internal set
            {
                FieldNegativeAxisLimit.IsVisible = value;
                FieldPositiveAxisLimit.IsVisible = value;
            }
        }

        /// <summary>
        /// Chooses the start value in this order: a value in the given parameters, then a value
        /// cached under "Landalia." plus the key, then defaultValue. double.Parse throws on
        /// non-numeric text. The result is written to the parent form's Parameters, not to the
        /// parameters argument.
        /// </summary>
        private void Initialize(InlineFormParameters parameters, string parameterKey, double defaultValue)
        {
            var initialValue = defaultValue;
            if (parameters.ContainsKey(parameterKey))
            {
                initialValue = double.Parse(parameters[parameterKey]);
            }
            else
            {
                if (this.parentInlineForm.GlobalCache.ContainsKey(GLOBALCACHE_KEY+ parameterKey))
                {
                    initialValue = this.parentInlineForm.GlobalCache.GetValue<double>(GLOBALCACHE_KEY + parameterKey);
                }
            }
            this.parentInlineForm.Parameters.AddOrChange(parameterKey, initialValue);
        }

        #endregion Privates Methods
    }
}
