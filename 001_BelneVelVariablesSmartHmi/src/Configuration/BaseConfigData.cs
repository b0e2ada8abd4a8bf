/*
 * Holds the unsaved-changes flag shared by configuration classes; subclasses set it through the
 * protected setter, which notifies only when the flag actually flips.
 */
using BelneVel.Variables.SmartHmi.Data;
using System;
using System.Xml.Serialization;
namespace BelneVel.Variables.SmartHmi.Configuration
{
    [Serializable()]
    public class BaseConfigData : NotifierObject
    {
        private bool isDirty;
        /// <summary>
        /// Marked XmlIgnore, so the flag is never written to or read from the configuration file.
        /// </summary>
        [XmlIgnore]
        public bool IsDirty
        {
            get { return this.isDirty; }
            protected set
            {
                if (this.isDirty != value)
                {
                    this.isDirty = value;
                    FirePropertyChanged("IsDirty");
                }
            }
        }
    }
}
