/*
 * Holds a six-joint value as a KRL AXIS structure. It has six doubles, A1 to A6, and each is a KRL
 * entry, so StructureBase can read them from KRL text and write them back. The constructors pass
 * straight to PositionStructureBase, whose ordering puts A1 to A6 in slots 0 to 5.
 */
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.SeldeTra.SmartHmi.Helpers;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    [KrlType("AXIS")]
    public class AxisStructure : PositionStructureBase
    {
        public AxisStructure(InlineFormProviderBase provider, string variableName)
            : base(provider, variableName)
        {
        }

        public AxisStructure(InlineFormProviderBase provider)
            : base(provider)
        {
        }

        protected override void Initialise()
        {
            A1 = 0.0;
            A2 = 0.0;
            A3 = 0.0;
            A4 = 0.0;
            A5 = 0.0;
            A6 = 0.0;
        }

        [IsKrlEntry]
        public double A1 { get; set; }

        [IsKrlEntry]
        public double A2 { get; set; }

        [IsKrlEntry]
        public double A3 { get; set; }

        [IsKrlEntry]
        public double A4 { get; set; }

        [IsKrlEntry]
        public double A5 { get; set; }

        [IsKrlEntry]
        public double A6 { get; set; }
    }
}
