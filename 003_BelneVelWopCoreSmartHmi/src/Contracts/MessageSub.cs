using BelneVel.Common.XmlResources.Model;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.Data.WopMessage;
using BelneVel.WopCore.SmartHmi.HelperClass;

namespace BelneVel.WopCore.Contracts
{
    /// <summary>
    /// A fault message: raised by the message interpreter while its equation is TRUE, with up to three parameters.
    /// </summary>
    public class MessageSub : MessageFormBase
    {
        private string equation = "FALSE";
        private ExpressionState statusEquation, statusParam1, statusParam2, statusParam3;
        private string initialEquation;
        private string[] initialParameters;

        internal MessageSub(TextElement text) : base(text)
        {
        }

        /// <summary>
        /// Number of the message in the KRL code (1..100), taken from the end of its key.
        /// </summary>
        public int Number => int.Parse(Key.Substring(MessageHelper.KeyMessageBase.Length + MessageHelper.KeyPartSub.Length));

        public string Equation
        {
            get { return equation; }
            set { if (equation != value) { equation = value; FirePropertyChanged(nameof(Equation)); } }
        }

        public string[] Parameters { get; } = new[] { "", "", "" };

        public ParamType[] ParameterTypes { get; } = new ParamType[3];

        public ExpressionState StatusEquation
        {
            get { return statusEquation; }
            set { if (statusEquation != value) { statusEquation = value; FirePropertyChanged(nameof(StatusEquation), nameof(IsValid)); } }
        }

        public ExpressionState StatusParam1
        {
            get { return statusParam1; }
            set { if (statusParam1 != value) { statusParam1 = value; FirePropertyChanged(nameof(StatusParam1), nameof(IsValid)); } }
        }

        public ExpressionState StatusParam2
        {
            get { return statusParam2; }
            set { if (statusParam2 != value) { statusParam2 = value; FirePropertyChanged(nameof(StatusParam2), nameof(IsValid)); } }
        }

        public ExpressionState StatusParam3
        {
            get { return statusParam3; }
            set { if (statusParam3 != value) { statusParam3 = value; FirePropertyChanged(nameof(StatusParam3), nameof(IsValid)); } }
        }

        public override bool IsValid => StatusEquation != ExpressionState.Invalid && StatusParam1 != ExpressionState.Invalid
                                        && StatusParam2 != ExpressionState.Invalid && StatusParam3 != ExpressionState.Invalid;

        /// <summary>
        /// True when the equation or a parameter differs from the start of the edit, so the KRL code must be rewritten.
        /// </summary>
        public bool MustWriteKrl => equation != initialEquation || !System.Linq.Enumerable.SequenceEqual(Parameters, initialParameters);

        public override void BeginEdit()
        {
            base.BeginEdit();
            initialEquation = equation;
            initialParameters = (string[])Parameters.Clone();
        }

        public override void CancelEdit()
        {
            base.CancelEdit();
            Equation = initialEquation;
            initialParameters.CopyTo(Parameters, 0);
        }
    }
}
