/*
 * Adds the integers Status and Turn to a frame and tags the result as KRL type POS. KRL text reads
 * and writes them under their IsKrlEntry names, S and T, and they sort right after the six frame
 * members. Initialise zeroes the frame members first.
 */
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.TechHandler2;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    [KrlType("POS")]
    public class PosStructure : FrameStructure
    {
        public PosStructure(InlineFormProviderBase provider, string variableName)
            : base(provider, variableName)
        {
        }

        public PosStructure(InlineFormProviderBase provider)
            : base(provider)
        {
        }

        protected override void Initialise()
        {
            base.Initialise();
            Status = 0;
            Turn = 0;
        }

        [IsKrlEntry("S")]
        public int Status { get; set; }

        [IsKrlEntry("T")]
        public int Turn { get; set; }
    }
}
