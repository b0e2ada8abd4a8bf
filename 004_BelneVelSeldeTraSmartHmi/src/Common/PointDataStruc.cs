/*
 * KRL structure holding the motion settings of a point: motion type, interpolation mode,
 * orientation type, circle type, blending mode and an int collision monitoring index. The enum
 * members are written by name through StructureBase.ToKrl. Initialise sets the starting values
 * TYP_PTP, BASE, Var, Base, CDIS and 0. It derives from StructureBase directly, so its properties
 * keep reflection order.
 */
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.SeldeTra.SmartHmi.Helpers;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    [KrlType("PointDataStruc")]
    public class PointDataStruc : StructureBase
    {
        public PointDataStruc(InlineFormProviderBase provider, string variableName)
            : base(provider, variableName)
        {
        }

        public PointDataStruc(InlineFormProviderBase provider)
            : base(provider)
        {
        }

        protected override void Initialise()
        {
            MotionType = MotionType.TYP_PTP;
            IpoMode = Ipo_Mode.BASE;
            OriType = OriType.Var;
            CircType = CircType.Base;
            BlendingMode = BlendingMode.CDIS;
            CollisionMonitoringIndex = 0;
        }

        [IsKrlEntry]
        public MotionType MotionType { get; set; }

        [IsKrlEntry]
        public Ipo_Mode IpoMode { get; set; }

        [IsKrlEntry]
        public OriType OriType { get; set; }

        [IsKrlEntry]
        public CircType CircType { get; set; }

        [IsKrlEntry]
        public BlendingMode BlendingMode { get; set; }

        [IsKrlEntry]
        public int CollisionMonitoringIndex { get; set; }
    }
}
