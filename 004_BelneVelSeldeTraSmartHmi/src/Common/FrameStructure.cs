/*
 * Models a KRL FRAME as six doubles X, Y, Z, A, B and C. Each is a KRL entry with default 0.0 and
 * is shown in the parameter list under its own position or orientation type. PosStructure and
 * E6PosStructure derive from it, so they share these six members and the change and zero checks
 * below.
 */
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.Krl.Attributes;
using BelneVel.Common.Technology.TechHandler2;


namespace BelneVel.SeldeTra.SmartHmi.Common
{
    [KrlType("FRAME")]
    [GroupLabel("SeldeTra#Frame")]
    [ValueNamePrefix("WFP.DataFrame")]
    public class FrameStructure : PositionStructureBase
    {
        public FrameStructure(InlineFormProviderBase provider, string variableName)
            : base(provider, variableName)
        {
        }

        public FrameStructure(InlineFormProviderBase provider)
            : base(provider)
        {
        }

        protected override void Initialise()
        {
            X = 0.0;
            Y = 0.0;
            Z = 0.0;
            A = 0.0;
            B = 0.0;
            C = 0.0;
        }

        [IsKrlEntry]
        [DefaultValue(0.0)]
        [IsVisibleInParaList(ParameterTypes.PosX)]
        public double X { get; set; }

        [IsKrlEntry]
        [DefaultValue(0.0)]
        [IsVisibleInParaList(ParameterTypes.PosY)]
        public double Y { get; set; }

        [IsKrlEntry]
        [DefaultValue(0.0)]
        [IsVisibleInParaList(ParameterTypes.PosZ)]
        public double Z { get; set; }

        [IsKrlEntry]
        [DefaultValue(0.0)]
        [IsVisibleInParaList(ParameterTypes.OrientationA)]
        public double A { get; set; }

        [IsKrlEntry]
        [DefaultValue(0.0)]
        [IsVisibleInParaList(ParameterTypes.OrientationB)]
        public double B { get; set; }

        [IsKrlEntry]
        [DefaultValue(0.0)]
        [IsVisibleInParaList(ParameterTypes.OrientationC)]
        public double C { get; set; }

        /// <summary>
        /// Returns true when any property in the ordered GetProperties list reports a change
        /// through IsPropertyChanged. Once one has, || short-circuits and the rest are not queried.
        /// GetProperties reads the runtime type, so derived members such as S, T and E1 are scanned
        /// too.
        /// </summary>
        public bool HasChanged()
        {
            bool result = false;

            foreach (var pi in GetProperties())
            {
                result = result || IsPropertyChanged(pi.Name);
            }
            return result;
        }

        /// <summary>
        /// Compares all six members with 0.0 exactly, so a value like 0.0001 does not count as
        /// null, while -0.0 does.
        /// </summary>
        public bool IsNullFrame()
        {
            return X == 0.0 && Y == 0.0 && Z == 0.0 && A == 0.0 && B == 0.0 && C == 0.0;
        }
    }
}
