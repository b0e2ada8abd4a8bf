using System.IO;
using System.Xml.Serialization;

namespace BelneVel.WopCore.SmartHmi.HelperClass
{
    /// <summary>
    /// Sammelsurium von kleinen Helper Funktionen, wie z.b. das serialisieren.
    /// 
    /// Automatic serialization and deserialization of the SMARTPad system config.
    /// Using c# serialization and xml encoded files.
    /// Simple private & readonly fields and auto properties are allowed, but not
    /// classes with a private constructor. E.g.
    /// 
    /// [XmlElement("Name")]
    /// public string Name {get;set;}
    /// 
    /// Default values may be set by VariableInitializers like this:
    /// int MyValue {get;set;} = 0x35524ffa;
    /// but be aware that they may not be restored in deserialized objects.
    /// </summary>
    public class Helpers
    {
        /// <summary>
        /// XML Serialicieren (c#)
        /// </summary>
        /// <param name="filename">Dateiname.</param>
        /// <param name="element">Element.</param>
        /// <returns>true = fertig, false = nicht fertig.</returns>
        public static bool XmlSerialize(string filename, object element)
        {
            // Every failure, including a null element or an unwritable path, returns false instead
            // of throwing.
            bool result = false;
            StreamWriter sw = null;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(element.GetType());
                // The second argument false overwrites an existing file rather than appending to
                // it.
                sw = new StreamWriter(filename, false);

                xmlSerializer.Serialize(sw, element);
                result = true;
            }
            catch (System.Exception)
            {
                result = false;
            }
            finally
            {
                // The writer is closed even when Serialize throws, so the file handle is released.
                if (sw != null)
                    sw.Close();
            }

            return result;
        }

        /// <summary>
        /// XML Deserialisieren (c#)
        /// </summary>
        /// <param name="filename">Quelldatei.</param>
        /// <param name="result">Objekt.</param>
        /// <returns>true = fertig, false = nicht fertig.</returns>
        public static bool XmlDeserialize(string filename, ref object result)
        {
            bool retVal = true;

            // The serializer is built from the type of the object passed in, so result must be
            // non-null before the call; this line sits outside the try and throws instead of
            // returning false.
            XmlSerializer xmlSerializer = new XmlSerializer(result.GetType());
            FileStream fs = null;

            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                // On failure, result keeps the object that was passed in.
                result = xmlSerializer.Deserialize(fs);
                // Closing here and again in finally is harmless, because closing a stream a second
                // time has no effect.
                fs.Close();
            }
            catch (System.Exception)
            {
                retVal = false;
            }
            finally
            {
                // dispose wenn es noch nicht wurde (stream as not null object).
                if (fs != null && fs != Stream.Null)
                    fs.Close();
            }

            return retVal;
        }

        /// <summary>
        /// The developer language is the one whose region part is "DEV", e.g. "en-DEV".
        /// </summary>
        public static bool IsDeveloperLanguage(string fullCode)
        {
            return fullCode != null && fullCode.EndsWith("-DEV", System.StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Language part of a culture tag, e.g. "fr" for "fr-FR".
        /// </summary>
        public static string GetLanguageCode(string fullCode)
        {
            return (fullCode ?? "").Split('-')[0].ToLowerInvariant();
        }
    }
}
