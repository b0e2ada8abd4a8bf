/*
 * Extends the POS structure with six external-axis doubles, E1 to E6, and tags the result as KRL
 * type E6POS. Initialise runs the base chain first, so X to C, S and T are zeroed before E1 to E6.
 * The position ordering sorts E1 to E6 after T, into slots 8 to 13.
 */
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.SeldeTra.SmartHmi.Helpers;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    [KrlType("E6POS")]
    public class E6PosStructure : PosStructure
    {
        public E6PosStructure(InlineFormProviderBase provider, string variableName)
            : base(provider, variableName)
        {
        }

        public E6PosStructure(InlineFormProviderBase provider)
            : base(provider)
        {
        }

        protected override void Initialise()
        {
            base.Initialise();
            E1 = 0.0;
            E2 = 0.0;
            E3 = 0.0;
            E4 = 0.0;
            E5 = 0.0;
            E6 = 0.0;
        }

        [IsKrlEntry]
        public double E1 { get; set; }

        [IsKrlEntry]
        public double E2 { get; set; }

        [IsKrlEntry]
        public double E3 { get; set; }

        [IsKrlEntry]
        public double E4 { get; set; }

        [IsKrlEntry]
        public double E5 { get; set; }

        [IsKrlEntry]
        public double E6 { get; set; }
    }
}
