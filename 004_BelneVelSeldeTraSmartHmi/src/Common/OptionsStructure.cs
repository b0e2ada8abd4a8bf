/*
 * Holds the options of a point (coordinate type, external axes, status and turn, global) and
 * derives from them which KRL position type to use. Setting CoordsType to "Articular" locks
 * WithStatusTurn by putting a message key in lockList, and any other value unlocks it.
 * GetDisabledDisplayTextInParameterList then shows that message key for the locked property.
 * getPointTypeToDeclare and getPointType map the current options to a PositionType, and HasChanged
 * reports whether any property differs.
 */
using System;

using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.Krl.Attributes;
using BelneVel.SeldeTra.SmartHmi.Helpers;
using BelneVel.Common.Technology.TechHandler2;
using System.Collections.Generic;
using BelneVel.Common.Technology.InlineFormGeneration;
using System.Reflection;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    [GroupLabel("SeldeTra#Options")]
    [ValueNamePrefix("WFP.DataFrame")]
    public class OptionsStructure: PositionStructureBase
    {
        InlineFormProviderBase provider;

        private string coordsType;

        /// <summary>
        /// Maps a locked property name to the message key shown in place of its value; a property
        /// without an entry is unlocked.
        /// </summary>
        private Dictionary<string, string> lockList = new Dictionary<string, string>();

        public OptionsStructure(InlineFormProviderBase provider, string variableName, string CoordsType, bool WithExtAxis, bool WithStatusTurn, bool IsGlobal) : base(provider, variableName)
        {
            this.provider = provider;
            this.CoordsType = CoordsType;
            this.WithExtAxis = WithExtAxis;
            this.WithStatusTurn = WithStatusTurn;
            this.IsGlobal = IsGlobal;
        }
        public OptionsStructure(InlineFormProviderBase provider, string variableName) : base(provider, variableName)
        {
            this.provider = provider;
        }
        public OptionsStructure(InlineFormProviderBase provider) : base(provider)
        {
            this.provider = provider;
        }

        protected override void Initialise()
        {
            CoordsType = "Cartesian";
            WithExtAxis = true;
            WithStatusTurn = true;
            IsGlobal = false;
        }

        public string CoordsType
        {
            get
            {
                return coordsType;
            }
            set
            {
                // Acts only when the value changes, so setting the same type twice leaves the lock
                // state as it is.
                if ( coordsType!= value)
                {
                    coordsType = value;
                    if (coordsType.Equals("Articular"))
                    {
                        lockProperty("WithStatusTurn", "MessageNoStatusTurnInArticular");
                    }
                    else
                    {
                        unlockProperty("WithStatusTurn");
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read. It maps each CoordinatesType member name to its
        /// text from provider.Resources, looked up with that same name as the key.
        /// </summary>
        public Dictionary<string,string> CoordsTypes
        {
            get
            {
                var result = new Dictionary<string, string>();
                foreach (var type in Enum.GetValues(typeof(CoordinatesType)))
                {
                    result.Add(type.ToString(), provider.Resources.GetString(type.ToString()));
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the lock message key for a locked property and otherwise leaves the choice to
        /// the base class.
        /// </summary>
        protected override string GetDisabledDisplayTextInParameterList(string propertyName)
        {
            if (lockList.ContainsKey(propertyName))
            {
                return lockList[propertyName];
            }
            return base.GetDisabledDisplayTextInParameterList(propertyName);
        }

        [DefaultValue(true)]
        [IsVisibleInParaList(2)]
        [Label("IlfWithExtAxisLabel")]
        public bool WithExtAxis { get; set; }

        [DefaultValue(true)]
        [IsVisibleInParaList(4)]
        [Label("IlfWithStatusTurnLabel")]
        public bool WithStatusTurn { get; set; }

        [DefaultValue(false)]
        [IsVisibleInParaList(1)]
        [Label("IlfIsGlobalLabel")]
        public bool IsGlobal { get; set; }


        public bool HasChanged()
        {
            var result = false;
            foreach(PropertyInfo prop in GetProperties())
            {
                // Once result is true, the || operator skips IsPropertyChanged for the remaining
                // properties.
                result = result || IsPropertyChanged(prop.Name);
            }
            return result;
        }

        /// <summary>
        /// The declared type ignores the other options: only "Articular" gives TYP_E6AXIS, while
        /// "Cartesian" or any other text gives TYP_E6POS.
        /// </summary>
        public PositionType getPointTypeToDeclare()
        {
            switch (CoordsType)
            {
                case "Cartesian": return PositionType.TYP_E6POS;
                case "Articular": return PositionType.TYP_E6AXIS;
                default: return PositionType.TYP_E6POS;
            }
        }

        public PositionType getPointType()
        {
            switch (CoordsType)
            {
                // For Cartesian, status with external axes gives TYP_E6POS, status alone gives
                // TYP_POS, neither gives TYP_FRAME, and external axes alone give TYP_E6POS.
                case "Cartesian":
                    if (WithStatusTurn && WithExtAxis)
                    {
                        return PositionType.TYP_E6POS;
                    }
                    else if (WithStatusTurn && !WithExtAxis)
                    {
                        return PositionType.TYP_POS;
                    }
                    else if (!WithStatusTurn && !WithExtAxis)
                    {
                        return PositionType.TYP_FRAME;
                    }
                    else if (!WithStatusTurn && WithExtAxis)
                    {
                        return PositionType.TYP_E6POS;
                    }
                    else
                    {
                        return PositionType.TYP_E6POS;
                    }
                // Articular ignores WithStatusTurn, which CoordsType locks for this case: it gives
                // TYP_AXIS without external axes and TYP_E6AXIS with them.
                case "Articular":
                    if (!WithExtAxis)
                    {
                        return PositionType.TYP_AXIS;
                    }
                    return PositionType.TYP_E6AXIS;
                default: return PositionType.TYP_E6POS;
            }
        }

        /// <summary>
        /// Locking an already locked property replaces its message key; unlocking a property that
        /// is not locked does nothing.
        /// </summary>
        public void lockProperty(string propertyName, string messageKey)
        {
            lockList[propertyName] = messageKey;
        }
        public void unlockProperty(string propertyName)
        {
            lockList.Remove(propertyName);
        }
    }
}
