/*
 * Holds display and timing settings for the variables view and loads them from an XML file beside
 * the assembly. Every setter ignores an unchanged value; otherwise it stores the value, sets the
 * inherited IsDirty flag and raises a change notification. Each color is kept once as a string
 * field and exposed twice: as the serialized string and as a WPF Color parsed from it. Setting
 * either form notifies both names. Field initializers and DefaultValue attributes carry the same
 * values, so elements missing from the file leave those values in place.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using XmlSerializerHelper = BelneVel.CoreUtil.IO.XmlSerializerHelper;
using System.Xml.Serialization;
namespace BelneVel.Variables.SmartHmi.Configuration
{
    /// <summary>
    /// Configuration for LuxuriousConfiguration technology packages
    /// </summary>
    [XmlRoot(ElementName = "Config")]
    [Serializable]
    public class LuxuriousConfiguration : BaseConfigData
    {
        /// <summary>
        /// Initial values mirror the DefaultValue attributes below; XmlSerializer skips writing a
        /// member whose value equals its DefaultValue, and on reading, a missing element leaves the
        /// initializer value untouched.
        /// </summary>
        private int rowCount = -1;
        private int columnCount = -1;
        private string programName = "Program";
        private int groupTimerValue = 500;
        private int timerValue = 500;
        /// <summary>
        /// The wrong value color key
        /// </summary>
        private string wrongValueStringColor = "#FF0000";
        /// <summary>
        /// The good value color key
        /// </summary>
        private string goodValueStringColor = "#376092";
        private string localPath = "%local";

        /// <summary>
        /// Row Count.
        /// </summary>
        [XmlElement(ElementName = "RowNbr")]
        [DefaultValue(-1)]
        public int RowCount
        {
            get { return this.rowCount; }

            set
            {
                // The equality check keeps a repeated assignment, for example setting 4 when the
                // count is already 4, from marking the configuration dirty or notifying listeners.
                if (this.rowCount != value)
                {
                    this.rowCount = value;
                    // IsDirty is set before this property's own notification, so a RowCount
                    // listener already sees the flag raised; the base setter fires its IsDirty
                    // notification only on the first change.
                    this.IsDirty = true;
                    FirePropertyChanged("RowCount");
                }
            }
        }

        /// <summary>
        /// Column Count.
        /// </summary>
        [XmlElement(ElementName = "ColumnNbr")]
        [DefaultValue(-1)]
        public int ColumnCount
        {
            get { return this.columnCount; }

            set
            {
                if (this.columnCount != value)
                {
                    this.columnCount = value;
                    this.IsDirty = true;
                    FirePropertyChanged("ColumnCount");
                }
            }
        }

        /// <summary>
        /// ProgName.
        /// </summary>
        [XmlElement(ElementName = "ProgName")]
        [DefaultValue("Program")]
        public string ProgramName
        {
            get { return this.programName; }

            set
            {
                if (this.programName != value)
                {
                    this.programName = value;
                    this.IsDirty = true;
                    FirePropertyChanged("ProgramName");
                }
            }
        }

        /// <summary>
        /// Check all cycle timer.
        /// </summary>
        [XmlElement(ElementName = "ChangeGroupTimerValue")]
        [DefaultValue(500)]
        public int GroupTimerValue
        {
            get
            {
                return this.groupTimerValue;
            }
            set
            {
                if (this.groupTimerValue != value)
                {
                    this.groupTimerValue = value;
                    IsDirty = true;
                    FirePropertyChanged("GroupTimerValue");
                }
            }
        }

        /// <summary>
        /// Check All value cycle timer.
        /// </summary>
        [XmlElement(ElementName = "VarTimerValue")]
        [DefaultValue(500)]
        public int TimerValue
        {
            get
            {
                return this.timerValue;
            }
            set
            {
                if (this.timerValue != value)
                {
                    this.timerValue = value;
                    IsDirty = true;
                    FirePropertyChanged("TimerValue");
                }
            }
        }

        /// <summary>
        /// Color of the wrong value.
        /// </summary>
        [XmlElement(ElementName = "WrongValueColor")]
        [DefaultValue("#FF0000")]
        public string WrongValueStringColor
        {
            get
            {
                return this.wrongValueStringColor;
            }
            set
            {
                if (this.wrongValueStringColor != value)
                {
                    this.wrongValueStringColor = value;
                    IsDirty = true;
                    FirePropertyChanged("WrongValueStringColor");
                    // WrongValueColor has no field of its own and is computed from this string, so
                    // its name is raised too, letting bindings to the Color form refresh.
                    FirePropertyChanged("WrongValueColor");
                }
            }
        }

        /// <summary>
        /// Color of the wrong value.
        /// </summary>
        [XmlIgnore]
        public Color WrongValueColor
        {
            get
            {
                try
                {
                    // ColorConverter accepts forms such as "#FF0000", which parses to opaque red
                    // (A 255, R 255, G 0, B 0); the Color is recomputed on every read.
                    return (Color)ColorConverter.ConvertFromString(this.wrongValueStringColor);
                }
                catch (Exception)
                {
                    // Any exception from parsing or the cast, such as for an unparseable string,
                    // yields Fuchsia instead of reaching the caller or binding.
                    return Colors.Fuchsia;
                }
            }
            set
            {
                // Color.ToString gives the eight-digit #AARRGGBB form. Assigning red while the
                // string is "#FF0000" yields "#FFFF0000", which differs, so the field is rewritten
                // and the configuration is marked dirty even though the color is unchanged.
                string strValue = value.ToString();

                if (this.wrongValueStringColor != strValue)
                {
                    this.wrongValueStringColor = strValue;
                    IsDirty = true;
                    FirePropertyChanged("WrongValueStringColor");
                    FirePropertyChanged("WrongValueColor");
                }
            }
        }

        /// <summary>
        /// Color of the good value.
        /// </summary>
        [XmlElement(ElementName = "GoodValueColor")]
        [DefaultValue("#376092")]
        public string GoodValueStringColor
        {
            get
            {
                return this.goodValueStringColor;
            }
            set
            {
                if (this.goodValueStringColor != value)
                {
                    this.goodValueStringColor = value;
                    IsDirty = true;
                    FirePropertyChanged("GoodValueStringColor");
                    // Both names are raised here, as for the wrong-value color, so bindings to the
                    // string and the Color form stay in step.
                    FirePropertyChanged("GoodValueColor");
                }
            }
        }

        /// <summary>
        /// Color of the good value.
        /// </summary>
        [XmlIgnore]
        public Color GoodValueColor
        {
            get
            {
                try
                {
                    return (Color)ColorConverter.ConvertFromString(this.goodValueStringColor);
                }
                catch (Exception)
                {
                    return Colors.Fuchsia;
                }
            }
            set
            {
                // Same eight-digit conversion as the wrong-value setter, so assigning the Color
                // parsed from "#376092" stores "#FF376092".
                string strValue = value.ToString();

                if (this.goodValueStringColor != strValue)
                {
                    this.goodValueStringColor = strValue;
                    IsDirty = true;
                    FirePropertyChanged("GoodValueStringColor");
                    FirePropertyChanged("GoodValueColor");
                }
            }
        }

        /// <summary>
        /// The local folder path.
        /// </summary>
        [XmlElement(ElementName = "LocalPath")]
        [DefaultValue("%local")]
        public string LocalPath
        {
            get { return this.localPath; }

            set
            {
                if (this.localPath != value)
                {
                    this.localPath = value;
                    this.IsDirty = true;
                    FirePropertyChanged("LocalPath");
                }
            }
        }

        /// <summary>
        /// Read LuxuriousConfiguration configuration from xml
        /// </summary>
        /// <returns>new LuxuriousConfiguration configuration data or default data if deserialization failed</returns>
        public static LuxuriousConfiguration Read()
        {
            LuxuriousConfiguration conf=null;
            try
            {
                // The file is looked up relative to the folder of the assembly holding this type,
                // not the current working directory.
                var path = Path.GetDirectoryName(typeof(LuxuriousConfiguration).Assembly.Location);
                path = Path.Combine(path, @"Data\SmartHMI.exe.Variables.cfg");
                // A missing file is not treated as an error; a fresh instance with the initializer
                // values is returned instead.
                if (File.Exists(path))
                {
                    conf = XmlSerializerHelper.DeserializeFromFile<LuxuriousConfiguration>(path);
                }
                else
                {
                    conf = new LuxuriousConfiguration();
                }
            }
            catch (Exception)
            {
                // Any failure in locating or deserializing the file is swallowed and a default
                // instance returned, so a corrupt file reverts to defaults without the caller
                // being told.
                conf = new LuxuriousConfiguration();
            }
            return conf;
        }
    }
}
