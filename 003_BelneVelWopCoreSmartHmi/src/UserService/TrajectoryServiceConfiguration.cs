/*
 * Maps one trajectory-service entry to the attributes of a TrajectoryService XML element for
 * XmlSerializer. Validation adds no checks of its own and relies on the base list-item class.
 */
using System.Xml.Serialization;
using Ade.Components;

namespace BelneVel.WopCore.SmartHmi.UserService
{
    [XmlRoot("TrajectoryService")]
    public class TrajectoryServiceConfiguration : AdeComponentConfigurationListItem
    {
        [XmlAttribute] 
        public string Trajectory { get; set; }

        [XmlAttribute] 
        public string UserPathExpression { get; set; }

        [XmlAttribute] 
        public string CallStateExpression { get; set; }

        [XmlAttribute] 
        public string CallBy { get; set; }

        [XmlAttribute] 
        public bool Masked { get; set; }

        [XmlAttribute] 
        public bool CanBeAffectByUser { get; set; }

        [XmlAttribute] 
        public string DisplayComment { get; set; }

        /// <summary>
        /// An entry counts as a service only when it has a call-state expression, so a null or
        /// empty CallStateExpression gives false.
        /// </summary>
        public bool IsService => !string.IsNullOrEmpty(CallStateExpression);

        public override void Validate()
        {
            base.Validate();
        }
    }
}
