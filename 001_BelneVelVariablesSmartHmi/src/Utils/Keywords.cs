/*
 * Loads reserved identifiers from an embedded XML resource into a static, case-insensitive map,
 * together with per-keyword flags for module, variable and function use. The map is filled when
 * the lazily created single instance is constructed. The query methods share the same rules: a
 * null or empty identifier is rejected, an identifier that is not a keyword is allowed, and a
 * keyword returns its stored flag. Enum items reuse the variable flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Linq;
using BelneVel.Variables.SmartHmi.Data;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class Keywords
    {
        private class Keyword
        {
            public bool AllowedAsModule
            {
                get;
                set;
            }

            public bool AllowedAsVariable
            {
                get;
                set;
            }

            public bool AllowedAsFunction
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Keys compare case-insensitively, so "IF", "If" and "if" are one entry, and every lookup
        /// below ignores case.
        /// </summary>
        private static readonly Dictionary<string, Keyword> reservedKeywords = new Dictionary<string, Keyword>(StringComparer.InvariantCultureIgnoreCase);

        private static Keywords instance;

        /// <summary>
        /// Created on first access. The constructor fills the static map, so the XML is read only
        /// then.
        /// </summary>
        public static Keywords Instance
        {
            get
            {
                return instance ?? (instance = new Keywords());
            }
        }

        protected Keywords()
        {
            LoadKeywords();
        }

        protected void LoadKeywords()
        {
            const string fileResourceName = "BelneVel.Variables.SmartHmi.Utils.Keywords.xml";
            using (Stream stream = typeof(Keywords).Assembly.GetManifestResourceStream(fileResourceName))
            {
                using (stream)
                {
                    XmlReader reader = XmlReader.Create(stream);
                    // Descendants visits elements at every depth, so any element with a Name
                    // attribute becomes a keyword whatever its parent. The root and grouping
                    // elements are skipped only because they lack a non-empty Name.
                    foreach (XElement element in XDocument.Load(reader).Descendants())
                    {
                        // The name is trimmed, so " Foo " registers as "Foo". A missing or blank
                        // attribute skips the element.
                        var name = element.Attribute("Name")?.Value.Trim();
                        if (string.IsNullOrEmpty(name))
                        {
                            continue;
                        }

                        // The indexer overwrites instead of throwing, so when a name appears twice
                        // the later element's flags win.
                        reservedKeywords[name] = CreateKeyword(element);
                    }
                }
            }
        }

        /// <summary>
        /// Answers membership only, ignoring the flags. A keyword with every flag true is still
        /// reported as a keyword.
        /// </summary>
        public bool IsKeyword(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            return reservedKeywords.ContainsKey(identifier);
        }

        /// <summary>
        /// Example: an identifier that is not in the map gives true, and a keyword whose element
        /// sets AllowedAsModule="false" gives false.
        /// </summary>
        public bool AllowedAsModule(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            Keyword itemInfo;
            if (reservedKeywords.TryGetValue(identifier, out itemInfo))
            {
                return itemInfo.AllowedAsModule;
            }

            return true;
        }

        public bool AllowedAsVariable(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            Keyword itemInfo;
            if (reservedKeywords.TryGetValue(identifier, out itemInfo))
            {
                return itemInfo.AllowedAsVariable;
            }

            return true;
        }

        public bool AllowedAsFunction(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            Keyword itemInfo;
            if (reservedKeywords.TryGetValue(identifier, out itemInfo))
            {
                return itemInfo.AllowedAsFunction;
            }

            return true;
        }

        public bool AllowedAsEnumItem(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            Keyword itemInfo;
            if (reservedKeywords.TryGetValue(identifier, out itemInfo))
            {
                return itemInfo.AllowedAsVariable; // Enum items follow the rules for variables
            }

            return true;
        }

        /// <summary>
        /// Each flag is read on its own, so an element that names only one attribute keeps the
        /// default for the other two.
        /// </summary>
        private static Keyword CreateKeyword(XElement element)
        {
            return new Keyword
                       {
                           AllowedAsVariable = GetValue(element, "AllowedAsVariable"),
                           AllowedAsModule = GetValue(element, "AllowedAsModule"),
                           AllowedAsFunction = GetValue(element, "AllowedAsFunction"),
                       };
        }

        /// <summary>
        /// An absent attribute counts as allowed. A present one must parse as a bool: bool.TryParse
        /// ignores case and surrounding white space, so "True" parses, while a value such as "yes"
        /// fails and counts as not allowed.
        /// </summary>
        private static bool GetValue(XElement element, string name)
        {
            // Default should be true, because the file contains only restrictions.
            const bool defaultVal = true;

            // attribute may be null.
            var attribute = element.Attribute(name);
            if (attribute == null)
            {
                return defaultVal;
            }

            bool val;

            if (!bool.TryParse(attribute.Value, out val))
            {
                return false;
            }

            return val;
        }
    }
}
