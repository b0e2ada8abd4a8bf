/*
 * Turns an AxisLimits helper into an inline form. Every form hook is passed on to the single
 * helper instance created in the constructor: parameter setup, field creation, field filling, the
 * close check, the fold comment, the stored parameters and the KRL body. The form itself adds only
 * the IlfProvider parameter and the base-class close step.
 */
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Krl;
using BelneVel.SeldeTra.SmartHmi.Common;
using System.Text;

namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
    public class LimitPtpMotion : WopInlineFormBase
    {
        private AxisLimits axisLimits;

        public LimitPtpMotion()
        {
            // Each form gets its own helper, and the helper receives the form itself.
            axisLimits = new AxisLimits(this);
        }

        public override string DisplayName
        {
            get { return "LimitPtpMotion"; }
        }

        protected override void InitializeAllParameters(InlineFormParameters parameters)
        {
            axisLimits.InitializeAllParameters(parameters);
        }

        protected override void InitializeCreateFields()
        {
            axisLimits.InitializeCreateFields();
        }

        protected override void InitFieldsFromParameters()
        {
            axisLimits.InitFieldsFromParameters();
        }

        protected override bool CanCloseInlineForm()
        {
            return axisLimits.CanCloseInlineForm();
        }

        protected override void OnCloseInlineForm(bool accept)
        {
            // The helper's close handling runs first, then the base-class close with the same
            // accept flag.
            axisLimits.OnCloseInlineForm(accept);

            base.OnCloseInlineForm(accept);
        }

        protected override string GenerateFoldComment()
        {
            var bld = new StringBuilder();
            // AppendItems joins the helper's comment pieces into the single fold comment string.
            bld.AppendItems(axisLimits.GetFoldComments());

            return bld.ToString();
        }

        protected override InlineFormParameters GenerateParamFold()
        {
            InlineFormParameters parameters = new InlineFormParameters();
            // IlfProvider goes in first, then the helper's parameters are copied in the order
            // GetFoldParameters yields them.
            parameters.Add("IlfProvider", this.ProviderName);

            foreach (var param in axisLimits.GetFoldParameters())
            {
                parameters.Add(param.Key, param.Value);
            }

            return parameters;
        }

        protected override StatementList GenerateBody()
        {
            return axisLimits.GetKrlContent();
        }
    }
}
