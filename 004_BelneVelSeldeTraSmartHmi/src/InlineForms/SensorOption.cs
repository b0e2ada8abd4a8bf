/*
 * Defines a sensor option structure for an inline form, with three KRL entries: sensor number,
 * interrupt number and sensor type. Attributes set their defaults, minimums, step sizes and
 * labels. SensorTypeData supplies the allowed sensor type keys, each mapped to a label localized
 * through the provider's resources.
 */
using BelneVel.Common.Technology.InlineFormGeneration.Attributes;
using BelneVel.Common.Technology.Krl.Attributes;
using BelneVel.SeldeTra.SmartHmi.Common;
using System.Collections.Generic;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.SeldeTra.SmartHmi.Properties;
using BelneVel.CoreUtil.Resourcing;

namespace BelneVel.SeldeTra.SmartHmi.InlineForms
{
    [ValueNamePrefix("Sensor")]
    [GroupLabel(nameof(Resources.SensorOptionMenuLabel))]
    [KrlType("StrSensorOption")]
    public class SensorOption : StructureBase
    {
        public InlineFormProviderBase provider { get; }

        /// <summary>
        /// The provider is kept here because SensorTypeData reads its Resources to build the
        /// labels.
        /// </summary>
        public SensorOption(InlineFormProviderBase provider, string variableName) : base(provider, variableName)
        {
            this.provider = provider;
        }

        public SensorOption(InlineFormProviderBase provider) : this(provider, "Sensor")
        {
        }

        /// <summary>
        /// These match the DefaultValue attributes. SensorType has no such attribute, so
        /// "#DigitalNO" is set only here.
        /// </summary>
        protected override void Initialise()
        {
            SensorNum = 1;
            InterruptNum = 6;
            SensorType = "#DigitalNO";
        }

        [IsKrlEntry]
        [DefaultValue(1)]
        [IsVisibleInParaList(0)]
        [Min(1)]
        [Step(1)]
        [Label(nameof(Resources.NumSensorMenuLabel))]
        public int SensorNum { get; set; }

        /// <summary>
        /// The parameter list index is 2 and SensorType's is 1, so the list shows number, type,
        /// interrupt.
        /// </summary>
        [IsKrlEntry]
        [DefaultValue(6)]
        [IsVisibleInParaList(2)]
        [Min(1)]
        [Step(1)]
        [Label(nameof(Resources.NumInterrupteMenuLabel))]
        public int InterruptNum { get; set; }

        [IsKrlEntry]
        [IsVisibleInParaList(1)]
        [IsList(nameof(SensorTypeData))]
        [Label(nameof(Resources.SensorTypeMenuLabel))]
        public string SensorType { get; set; }
        
        /// <summary>
        /// Only a null SensorType is replaced. An empty or unknown string is kept, and the numbers
        /// are untouched.
        /// </summary>
        public void EnsureInitialize()
        {
            if (SensorType == null)
            {
                SensorType = "#DigitalNO";
            }
        }

        /// <summary>
        /// A new dictionary is built on every get. Its keys are the values stored in SensorType.
        /// </summary>
        public Dictionary<string, string> SensorTypeData
        {
            get => new Dictionary<string, string>()
            {
                {"#DigitalNO", provider.Resources.GetString(nameof(Resources.DigitalNOLabel)) },
                {"#DigitalNC", provider.Resources.GetString(nameof(Resources.DigitalNCLabel)) },
                {"#FastNO", provider.Resources.GetString(nameof(Resources.FastNOLabel)) },
                {"#FastNC", provider.Resources.GetString(nameof(Resources.FastNCLabel)) },
            };
        }
    }
}
