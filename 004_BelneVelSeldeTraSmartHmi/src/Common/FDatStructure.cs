/*
 * Describes the KRL FDAT structure, with a tool number, a base number and an interpolation frame,
 * built from a provider and optionally a variable name.
 */
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.TechHandler2;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    [KrlType("FDAT")]
    public class FDatStructure : StructureBase
    {
        public InlineFormProviderBase provider { get; }
        public FDatStructure(InlineFormProviderBase provider, string variableName) : base(provider, variableName)
        {
            this.provider = provider;
        }
        public FDatStructure(InlineFormProviderBase provider) : base(provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// The three values are assigned after the base constructor returns, so they replace any
        /// values set while the base was being built.
        /// </summary>
        public FDatStructure(InlineFormProviderBase provider, string variableName, int tool_no, int base_no, Ipo_Mode ipo_mode) : base(provider, variableName)
        {
            this.provider = provider;
            this.TOOL_NO = tool_no;
            this.BASE_NO = base_no;
            this.IPO_MODE = ipo_mode;
        }
        
        /// <summary>
        /// Defaults are tool 1, base 0 and interpolation in the base frame.
        /// </summary>
        protected override void Initialise()
        {
            this.TOOL_NO = 1;
            this.BASE_NO = 0;
            this.IPO_MODE = Ipo_Mode.BASE;
        }

        [IsKrlEntry]
        [DefaultValue(1)]
        public int TOOL_NO { get; set; }

        [IsKrlEntry]
        [DefaultValue(0)]
        public int BASE_NO { get; set; }

        /// <summary>
        /// The property is named IPO_MODE in C# but maps to the KRL entry IPO_FRAME.
        /// </summary>
        [IsKrlEntry("IPO_FRAME")]
        public Ipo_Mode IPO_MODE { get; set; }        
    }
}
