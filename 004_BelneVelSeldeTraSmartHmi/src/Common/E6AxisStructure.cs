/*
 * Describes the KRL E6AXIS structure by adding six external axis values, E1 to E6, to the
 * AxisStructure base, each one marked as a KRL entry.
 */
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.Krl.Attributes;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    [KrlType("E6AXIS")]
    public class E6AxisStructure : AxisStructure
    {
        public E6AxisStructure(InlineFormProviderBase provider, string variableName) : base(provider, variableName)
        {
        }
        public E6AxisStructure(InlineFormProviderBase provider) : base(provider)
        {
        }

        /// <summary>
        /// Runs the base initialisation first, then sets all six external axes to 0.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();
            E1 = 0;
            E2 = 0;
            E3 = 0;
            E4 = 0;
            E5 = 0;
            E6 = 0;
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
