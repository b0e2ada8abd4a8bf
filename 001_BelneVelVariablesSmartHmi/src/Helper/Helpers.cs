using System;
using System.Xml.Serialization;
using System.IO;

namespace BelneVel.Variables.SmartHmi.Helper
{
    static class Helpers
    {
        /// <summary>
        /// Méthode servant à serialise un élément objet en xml dans un fichier
        /// </summary>
        /// <param name="filename">nom du fichier</param>
        /// <param name="element">element à serialiser</param>
        /// <returns></returns>
        public static bool XmlSerialize(string filename, object element)
        {
            // Returns false instead of throwing on any failure, a null element included. The file
            // is overwritten, not appended to.
            bool ret = false;
            StreamWriter sw = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(element.GetType());
                sw = new StreamWriter(filename, false);
                serializer.Serialize(sw, element);
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                // Closing in finally releases the file handle even when Serialize throws. The file
                // may then hold partial XML.
                if(sw != null)
                    sw.Close();
            }
            return ret;
        }
        /// <summary>
        /// Methode servant à desseriaser un fichier xml en element objet
        /// </summary>
        /// <param name="filename">nom du fichier</param>
        /// <param name="result">element à deserialiser</param>
        /// <returns></returns>
        public static bool XmlDeserialize(string filename, ref object result)
        {
            bool ret = true;
            // The serializer is chosen from the runtime type of the object passed in, so the
            // caller must pass an instance of the target type.
            XmlSerializer xs = new XmlSerializer(result.GetType());
            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                // On failure result is not assigned and keeps the instance the caller passed in.
                result = xs.Deserialize(fs);
                fs.Close();
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                if (fs!=null && fs!= Stream.Null)
                    fs.Close();
            }

            return ret;
        }
        /// <summary>
        /// Methode servant à desseriaser un fichier xml en element objet
        /// </summary>
        /// <param name="filename">nom du fichier</param>
        /// <param name="result">element générique à deserialiser</param>
        /// <returns></returns>
        public static bool XmlDeserialize<T>(string filename, ref T result)
        {
            bool ret = true;
            // The type comes from T, so result may be null or default on entry. On failure it is
            // left unchanged and the exception text goes to the console.
            XmlSerializer xs = new XmlSerializer(typeof(T));
            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                result = (T)xs.Deserialize(fs);
                fs.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                ret = false;
            }
            finally
            {
                if (fs != null && fs != Stream.Null)
                    fs.Close();
            }

            return ret;
        }

        /// <summary>
        /// Method for decoding the startup request for the plugin.
        /// 
        /// Course of the start:
        /// GUI -> BLL : set Argument (Value of the argument )
        /// BLL -> GUI : request from the Framework to Config
        /// GUI -> BLL : switch for the corresponding option and correspond to the request Framework
        /// BLL -> GUI : request from the Framework to Work
        /// GUI -> BLL : switch to the corresponding option and to fulfill the request framework
        /// BLL -> GUI : display view from the Framework ProcessResult
        /// 
        /// </summary>
        /// <param name="arg">Start the parameter</param>
        /// <param name="mode">Mode calling</param>
        /// <param name="pluginName">Name of plugin</param>
        /// <param name="pluginConfigurationfile">files path of plugin configure</param>
        public static void ReadArgument(string arg, out Data.LuxuriousMode mode, out string pluginName, out string pluginConfigurationfile)
        {
            // Parts that are missing keep these defaults: None and empty strings.
            Data.LuxuriousMode mod = Data.LuxuriousMode.None;
            string plugName = "";
            string plugConfFile = "";

            if (!string.IsNullOrEmpty(arg))
            {
                // Expected form is "mode|plugin name|configuration file". For example,
                // "<mode>|Foo| a.xml " gives the name "Foo" and the file "a.xml". Surrounding
                // spaces are trimmed.
                string[] arr = arg.Split(new Char[] { '|' });
                if (arr != null)
                {
                    if (arr.Length >= 1)
                    {
                        try
                        {
                            // Matching is case-insensitive. Text that does not parse falls back to
                            // None rather than failing the start.
                            mod = (BelneVel.Variables.SmartHmi.Data.LuxuriousMode)Enum.Parse(typeof(BelneVel.Variables.SmartHmi.Data.LuxuriousMode), arr[0].Trim(), true);
                        }
                        catch (System.Exception)
                        {
                            mod = Data.LuxuriousMode.None;
                        }
                    }

                    if (arr.Length >= 2)
                    {
                        plugName = arr[1].Trim();
                    }

                    if (arr.Length >= 3)
                    {
                        plugConfFile = arr[2].Trim();
                    }
                }
            }

            mode = mod;
            pluginName = plugName;
            pluginConfigurationfile = plugConfFile;
        }

        public static string GetKRCPath(this string path)
        {
            // The whole path is lower-cased and every occurrence of the mirror path becomes
            // "krc:". With a mirror of "C:\M", "C:\M\R1\A.src" becomes "krc:\r1\a.src".
            return path.ToLower().Replace(BelneVel.Common.Configuration.ApplicationEnvironment.Current.KRCMirrorPath.ToLower(), "krc:");
        }
    }
}
