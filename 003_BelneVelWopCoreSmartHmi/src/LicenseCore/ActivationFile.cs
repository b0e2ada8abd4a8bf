/*
 * Holds licence activation data (header, Generate value, product key, licence key and installed
 * options) and moves it to and from XML through XmlSerializer, with the root element named
 * LicenceFile. SerializeXml writes indented XML without a declaration to a file, and
 * SerializeString produces the same layout as a string. DeserializeXml reads a file back into a
 * new instance. Options are written as Option elements inside an Options element, and
 * InstalledOption compares by value.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


namespace BelneVel.WopCore.SmartHmi.LicenseCore
{
    [Serializable]
    [XmlRoot("LicenceFile")]
    public class ActivationFile
    {
        private string header;
        private string generate;

        private string productKey;
        private string licenceKey;

        private InstalledOption[] options;

        public string Header
        {
            get { return header; }
            set { header = value; }
        }

        public string Generate
        {
            get { return generate; }
            set { generate = value; }
        }

        public string ProductKey
        {
            get { return productKey; }
            set { productKey = value; }
        }

        public string LicenceKey
        {
            get { return licenceKey; }
            set { licenceKey = value; }
        }

        [XmlArray(ElementName = "Options")]
        [XmlArrayItem("Option")]
        public InstalledOption[] Options
        {
            get { return options; }
            set { options = value; }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file, and FileShare.None stops other handles from
        /// opening it during the write. Flush runs inside the using blocks so buffered output
        /// reaches the stream before it closes.
        /// </summary>
        public void SerializeXml(string fileName)
        {
            var serializer = new XmlSerializer(typeof(ActivationFile));

            using (var stream = new FileStream(
               fileName,
               FileMode.Create,
               FileAccess.Write,
               FileShare.None))
            {
                const string INDENT_STRING = "  ";

                var settings = new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = INDENT_STRING,
                    OmitXmlDeclaration = true,
                    Encoding = Encoding.UTF8
                };

                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    serializer.Serialize(writer, this);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Uses the same settings as SerializeXml. A StringWriter target ignores the UTF-8 Encoding
        /// setting, and because the declaration is omitted, the text carries no encoding marker.
        /// </summary>
        public string SerializeString()
        {
            var serializer = new XmlSerializer(typeof(ActivationFile));
            var stream = new StringWriter();
            {
                const string INDENT_STRING = "  ";

                var settings = new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = INDENT_STRING,
                    OmitXmlDeclaration = true,
                    Encoding = Encoding.UTF8
                };

                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    serializer.Serialize(writer, this);
                    writer.Flush();
                }
            }

            // The text is read only after the inner using has disposed the writer, so all output
            // is in the StringWriter.
            string ret = stream.ToString();
            stream.Close();

            return ret;
        }

        /// <summary>
        /// FileMode.Open throws if the file does not exist. XmlSerializer reports malformed XML as
        /// an InvalidOperationException, and nothing here catches it.
        /// </summary>
        public static ActivationFile DeserializeXml(string FileName)
        {
            ActivationFile act = new ActivationFile();

            using (FileStream fs = File.Open(FileName, FileMode.Open))
            {
                var serializer = new XmlSerializer(typeof(ActivationFile));
                act = serializer.Deserialize(fs) as ActivationFile;
            }

            return act;
        }
    }

    /// <summary>
    /// One installed option; all three properties are written as attributes of its Option element.
    /// </summary>
    [Serializable]
    public class InstalledOption
    {
        [XmlAttribute]
        public string Name
        { get; set; }

        [XmlAttribute]
        public string Version
        { get; set; }

        [XmlAttribute]
        public bool LicenseRequired
        { get; set; }

        /// <summary>
        /// Value equality over Name, Version and LicenseRequired, with ordinal string comparison. A
        /// null argument or any other type gives false. The == check is a reference comparison that
        /// returns early for the same instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            var ret = obj as InstalledOption;
            if (ret != null)
            {
                if (ret == this) return true;

                return (this.Name == ret.Name)
                    && (this.Version == ret.Version)
                    && (this.LicenseRequired == ret.LicenseRequired);
            }

            return false;
        }

        /// <summary>
        /// Hashes the concatenated text, so equal options always give equal hashes. For example,
        /// Name "A", Version "1" and true give "A1True".
        /// </summary>
        public override int GetHashCode()
        {
            return $"{Name}{Version}{LicenseRequired}".GetHashCode();
        }
    }
}
