/*
 * Base for the frame, position and axis structures. It returns their public properties in KRL
 * component order instead of reflection order. StructureBase.ToKrl and FrameStructure.HasChanged
 * both iterate GetProperties, so the written aggregate lists X to C or A1 to A6 first, then S, T
 * and E1 to E6.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BelneVel.Common.Technology.TechHandler2;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    public abstract class PositionStructureBase : StructureBase
    {
        public PositionStructureBase(InlineFormProviderBase provider)
            : base(provider)
        { }

        public PositionStructureBase(InlineFormProviderBase provider, string variableName)
            : base(provider, variableName)
        { }

        /// <summary>
        /// OrderBy is stable, so properties with an equal index keep the order reflection returned,
        /// which .NET does not guarantee. VarName is one of these, with index 999.
        /// </summary>
        protected override IEnumerable<PropertyInfo> GetProperties()
        {
            var properties = base.GetProperties();
            var orderedProperties = properties.OrderBy(orderIndex);
            return orderedProperties;
        }

        /// <summary>
        /// Orders by the KRL name (IsKrlEntry value, else the property name). Frame and joint names
        /// share slots, e.g. X and A1 both give 0. S gives 6, T gives 7, E1 to E6 give 8 to 13, and
        /// anything else gives 999.
        /// </summary>
        private static int orderIndex(PropertyInfo pi)
        {
            // Status and Turn in PosStructure carry IsKrlEntry("S") and IsKrlEntry("T"), so the
            // attribute value, not the property name, gives them slots 6 and 7.
            string upper = (pi.GetCustomAttribute<BelneVel.Common.Technology.InlineFormGeneration.Attributes.IsKrlEntryAttribute>()?.Value ?? pi.Name).ToUpper();

            if (upper == "X" || upper == "A1")
                return 0;
            else if (upper == "Y" || upper == "A2")
                return 1;
            else if (upper == "Z" || upper == "A3")
                return 2;
            else if (upper == "A" || upper == "A4")
                return 3;
            else if (upper == "B" || upper == "A5")
                return 4;
            else if (upper == "C" || upper == "A6")
                return 5;
            else if (upper == "S")
                return 6;
            else if (upper == "T")
                return 7;
            else if (upper == "E1")
                return 8;
            else if (upper == "E2")
                return 9;
            else if (upper == "E3")
                return 10;
            else if (upper == "E4")
                return 11;
            else if (upper == "E5")
                return 12;
            else if (upper == "E6")
                return 13;
            else
                return 999;
        }
    }
}
