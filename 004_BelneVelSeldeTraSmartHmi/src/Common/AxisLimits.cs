/*
 * Groups the limits of axes 1 to 6 under one on/off switch in an inline form and passes each form
 * step on to every AxisLimit, in axis order. The switch value is kept in the parent form's
 * Parameters under "LimitRange". It decides whether the axis fields are shown, whether axis values
 * go into the fold comments and fold parameters, and which KRL call is generated. Callers follow
 * the same order as for a single axis: InitializeAllParameters, then InitializeCreateFields, then
 * InitFieldsFromParameters.
 */
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.Krl;
using BelneVel.Krl;
using BelneVel.SeldeTra.SmartHmi.Helpers;
using System.Collections.Generic;
using System.Text;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    internal class AxisLimits
    {
        private WopInlineFormBase parentInlineForm;

        private InlineFormBoolField FieldLimitRange;

        /// <summary>
        /// Fixed list of six axes built in the constructor; its order sets the order of the fold
        /// lines and of the values in the KRL call.
        /// </summary>
        private List<AxisLimit> axisLimits;

        private const string FieldLimitRangeKey = "FieldLimitRange";
        private const string ParamLimitRangeKey = "LimitRange";

        private const string IlfLimitRangeLabel = "IlfLimitRangeLabel";
        private const string IlfLimitRangeEnableLabel = "IlfLimitRangeEnableLabel";
        private const string IlfLimitRangeDisableLabel = "IlfLimitRangeDisableLabel";

        private const string KrlIdentifierEnable = "LimitRange_Enable";
        private const string KrlIdentifierDisable = "LimitRange_Disable";
        public AxisLimits(WopInlineFormBase parentInlineForm)
        {
            this.parentInlineForm = parentInlineForm;
            this.axisLimits = new List<AxisLimit>();

            this.axisLimits.Add(new AxisLimit(parentInlineForm, 1));
            this.axisLimits.Add(new AxisLimit(parentInlineForm, 2));
            this.axisLimits.Add(new AxisLimit(parentInlineForm, 3));
            this.axisLimits.Add(new AxisLimit(parentInlineForm, 4));
            this.axisLimits.Add(new AxisLimit(parentInlineForm, 5));
            this.axisLimits.Add(new AxisLimit(parentInlineForm, 6));
        }

        internal void InitializeAllParameters(InlineFormParameters parameters)
        {
            // bool.Parse accepts "True" or "False" in any case and throws on other text; a missing
            // key leaves the limits disabled.
            if (parameters.ContainsKey(ParamLimitRangeKey))
            {
                this.parentInlineForm.Parameters.AddOrChange(ParamLimitRangeKey, bool.Parse(parameters[ParamLimitRangeKey]));
            }
            else
            {
                this.parentInlineForm.Parameters.AddOrChange(ParamLimitRangeKey, false);
            }
            foreach (var axis in axisLimits)
            {
                axis.InitializeAllParameters(parameters);
            }
        }

        internal void InitializeCreateFields()
        {
            // The checkbox starts unchecked; InitFieldsFromParameters later sets its real value.
            this.FieldLimitRange = this.parentInlineForm.InlineFormGenerator.AddBoolField(FieldLimitRangeKey, false, OnLimitRangeFieldChanged);
            FieldLimitRange.Label = IlfLimitRangeLabel;

            foreach (var axis in axisLimits)
            {
                axis.InitializeCreateFields();
            }
        }

        internal void InitFieldsFromParameters()
        {
            FieldLimitRange.Value = IsEnabled;

            foreach (var axis in this.axisLimits)
            {
                axis.InitFieldsFromParameters();
                // Axis fields are hidden while the limit range is off.
                axis.IsVisible = IsEnabled;
            }
        }

        internal bool CanCloseInlineForm()
        {     
            // Returns false at the first axis that is out of range; axes are checked even when the
            // limit range is off.
            foreach (var axis in this.axisLimits)
            {
                if (!axis.CanCloseInlineForm())
                {
                    return false;
                }
            }
            return true;
        }

        internal void OnCloseInlineForm(bool accept)
        {
            // Caches every axis on accept, whatever the state of the switch.
            foreach (var axis in this.axisLimits)
            {
                axis.OnCloseInlineForm(accept);
            }
        }

        internal IEnumerable<string> GetFoldComments()
        {
            var commentList = new List<string>();
            // When enabled this gives seven lines, the enable label followed by one line per axis;
            // when disabled it gives only the disable label.
            if (this.IsEnabled)
            {
                commentList.Add(parentInlineForm.Resources.GetString(IlfLimitRangeEnableLabel));
                
                foreach (var axis in this.axisLimits)
                {
                    commentList.AddRange(axis.GetFoldComments());
                }
            }
            else
            {
                commentList.Add(this.parentInlineForm.Resources.GetString(IlfLimitRangeDisableLabel));
            }

            return commentList;
        }

        internal Dictionary<string, string> GetFoldParameters()
        {
            var parameterList = new Dictionary<string, string>();

            // The flag is stored as bool.ToString text ("True" or "False"), which bool.Parse in
            // InitializeAllParameters reads back. Axis keys are added only when enabled, which
            // gives 13 entries instead of 1.
            parameterList.Add(ParamLimitRangeKey, IsEnabled.ToString());
            if (IsEnabled)
            {
                foreach (var axis in this.axisLimits)
                {
                    foreach (var param in axis.GetFoldParameters())
                    {
                        parameterList.Add(param.Key, param.Value);
                    }
                }
            }
            return parameterList;
        }

        internal StatementList GetKrlContent()
        {
            var krlVars = new StatementList();

            Statement StatementAxis;

            if (this.IsEnabled)
            {
                // When enabled, this builds a call to LimitRange_Enable with twelve
                // comma-separated values; when disabled, a call to LimitRange_Disable with no
                // values. Helper.GenerateCallFree builds the statement.
                StatementAxis = Helper.GenerateCallFree(KrlIdentifierEnable, getAxisLimitsValues());
            }
            else
            {
                StatementAxis = Helper.GenerateCallFree(KrlIdentifierDisable);
            }

            krlVars.Add(StatementAxis);

            return krlVars;
        }


        #region Private Methods

        private string getAxisLimitsValues()
        {
            StringBuilder axisLimits = new StringBuilder();
            foreach (AxisLimit axisLimit in this.axisLimits)
            {
                // A comma goes before every axis except the first, so axis 1 with -170..170 and
                // axis 2 with -90..45 start the text as "-170,170,-90,45".
                if(axisLimits.Length!=0)
                {
                    axisLimits.Append(",");
                }
                axisLimits.Append(axisLimit.ToString());
            }
            return axisLimits.ToString();
        }

        /// <summary>
        /// Keeps the flag in Parameters and the visibility of all axis fields in step with the
        /// checkbox.
        /// </summary>
        private void OnLimitRangeFieldChanged(ChildBase field, bool oldValue, bool newValue)
        {
            this.parentInlineForm.Parameters.AddOrChange(ParamLimitRangeKey, newValue);
            foreach (var axis in axisLimits)
            {
                axis.IsVisible = newValue;
            }
        }
        #endregion Private Methods

        public bool IsEnabled => this.parentInlineForm.Parameters.GetValue<bool>(ParamLimitRangeKey);
    }
}
