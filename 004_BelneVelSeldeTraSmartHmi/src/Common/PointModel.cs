/*
 * Names a robot point and derives from that name the names of related KRL variables and of their
 * tool, base and interpolation elements. Each derived name puts a letter prefix on the point name,
 * after the first dot when the name has one, and is empty when the name is null or empty.
 * getKrlState looks up the state of the X-prefixed variable.
 */
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.TechHandler2.Attributes;
using BelneVel.SeldeTra.SmartHmi.Helpers;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    public class PointModel
    {
        public const PositionType defaultType = PositionType.TYP_E6POS;

        /// <summary>
        /// Defaults the target to EndPoint.
        /// </summary>
        public PointModel(string name)
        : this(name, PointTargetType.EndPoint)
        { }
        /// <summary>
        /// Field initializers run before the constructor body, so ipoMode starts as Base in every
        /// instance.
        /// </summary>
        private IpoMode defaultIpoMode = IpoMode.Base;
        /// <summary>
        /// Sets the name, the target, ipoMode Base and isGlobal false; toolName and baseName stay
        /// null until they are set.
        /// </summary>
        public PointModel(string name, PointTargetType target)
        {
            this.name = name;
            this.ipoMode =  defaultIpoMode;
            this.isGlobal = false;
            PointTarget = target;
        }

        public string name { get; set; }
        public PointTargetType PointTarget { get; }

        public string xName
        {
            get
            {
                // "P1" gives "XP1", and "DAT.P1" gives "DAT.XP1", because only the first dot
                // counts.
                if (!string.IsNullOrEmpty(name) && name.Contains("."))
                {
                    return string.IsNullOrEmpty(name) ? string.Empty : name.Insert(name.IndexOf(".")+1, "X");
                }
                return string.IsNullOrEmpty(name) ? string.Empty : "X" + name;
            }
        }
        public string fName
        {
            get
            {
                if (!string.IsNullOrEmpty(name) && name.Contains("."))
                {
                    return string.IsNullOrEmpty(name) ? string.Empty : name.Insert(name.IndexOf(".") + 1, "F");
                }
                return string.IsNullOrEmpty(name) ? string.Empty : "F" + name;
            }
        }

        /// <summary>
        /// "P1" gives "FP1.TOOL_NO", and "DAT.P1" gives "DAT.FP1.TOOL_NO". baseEltName and
        /// ipoModeEltName follow the same rule with ".BASE_NO" and ".IPO_FRAME".
        /// </summary>
        public string toolEltName
        {
            get
            {
                if (!string.IsNullOrEmpty(name) && name.Contains("."))
                {
                    return string.IsNullOrEmpty(name) ? string.Empty : name.Insert(name.IndexOf(".") + 1, "F") + ".TOOL_NO";
                }
                return string.IsNullOrEmpty(name) ? string.Empty : "F" + name + ".TOOL_NO";
            }
        }

        public string baseEltName
        {
            get
            {
                if (!string.IsNullOrEmpty(name) && name.Contains("."))
                {
                    return string.IsNullOrEmpty(name) ? string.Empty : name.Insert(name.IndexOf(".") + 1, "F") + ".BASE_NO";
                }
                return string.IsNullOrEmpty(name) ? string.Empty : "F" + name + ".BASE_NO";
            }
        }

        public string ipoModeEltName
        {
            get
            {
                if (!string.IsNullOrEmpty(name) && name.Contains("."))
                {
                    return string.IsNullOrEmpty(name) ? string.Empty : name.Insert(name.IndexOf(".") + 1, "F") + ".IPO_FRAME";
                }
                return string.IsNullOrEmpty(name) ? string.Empty : "F" + name + ".IPO_FRAME";
            }
        }

        public string toolName
        { get; set; }
        public string baseName
        { get; set; }
        public IpoMode ipoMode
        { get; set; }
        public bool isGlobal { get; set; }

        /// <summary>
        /// With an empty name, xName is empty, so the lookup is given an empty variable name.
        /// </summary>
        public VariableType getKrlState(VariableProvider variableProvider)
        {
            return Helper.GetFieldValueType(variableProvider, this.xName);
        }
    }
}
