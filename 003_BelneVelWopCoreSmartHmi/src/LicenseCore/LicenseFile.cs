/*
 * Reads a licence text file into its fields and exposes two checks on what was found. Read locates
 * the file, keeps the whole text as Base64 in RawValue, and parses comma-separated Key=Value
 * pairs. ReadOption turns the Options value into name/value entries. IsNoLicenseFile and
 * IsVersion0 then classify the file for the caller that compares it with the robot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelneVel.WopCore.SmartHmi.LicenseCore
{
    public class LicenseFile
    {
        const string ProductKeyParamV0 = "ClientName";
        const string ProductKeyParam = "ProductKey";
        const string SerialNumberCryptedParam = "SerialNumber";
        const string RobotSerialNumberParam = "RobotSN";
        const string OptionsParamV0 = "options";
        const string OptionsParam = "Options";

        /// <summary>
        /// Starts with an empty product key, encrypted serial and option list, so a file lacking
        /// those keys reads as empty rather than null. RobotSerialNumber stays null unless its key
        /// is found.
        /// </summary>
        private LicenseFile()
        {
            ProductKey = "";
            SerialNumberCrypted = "";
            Options = new LicenseFileOption[0];
        }

        #region Properties
        public string ProductKey { get; private set; }
        public string RobotSerialNumber { get; private set; }
        public string SerialNumberCrypted { get; private set; }
        public LicenseFileOption[] Options { get; private set; }
        public string RawValue { get; private set; }
        #endregion

        #region Analyse properties
        public bool IsNoLicenseFile => string.IsNullOrEmpty(ProductKey);
        /// <summary>
        /// An old-format file has the encrypted serial but no RobotSN entry; a file with both
        /// counts as the newer format.
        /// </summary>
        public bool IsVersion0 => !string.IsNullOrEmpty(SerialNumberCrypted) && string.IsNullOrEmpty(RobotSerialNumber);
        #endregion

        #region Read Instance
        public static LicenseFile Read(string fileOrFolderPath)
        {
            LicenseFile lf = new LicenseFile();

            string filePath = "";

            // In a folder, License.klw is tried first, then the first .klw path that
            // Directory.GetFiles returns.
            if (Directory.Exists(fileOrFolderPath))
            {
                string split = Path.Combine(fileOrFolderPath, "License.klw");

                if (File.Exists(split))
                {
                    filePath = split;
                }
                else
                {
                    string[] ss1 = Directory.GetFiles(fileOrFolderPath, "*.klw");

                    if (ss1 != null && ss1.Length > 0)
                    {
                        filePath = ss1.First();
                    }
                }
            }
            else if (File.Exists(fileOrFolderPath))
            {
                filePath = fileOrFolderPath;
            }

            if (string.IsNullOrEmpty(filePath))
            {
                // Callers catch this exception type to report a missing licence file.
                throw new FileNotFoundException("License file no found");
            }

            //Lecture de la licence et filtrage Version KLW
            string raw = File.ReadAllText(filePath);
            lf.RawValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(raw));
            // Text is split on ',' and then on '=', so a value holding '=' is skipped and one
            // holding ',' is cut. Keys compare case-sensitively after trimming, and a repeated key
            // keeps its last value. Example: "ProductKey= K1 ,RobotSN=42" gives ProductKey "K1"
            // and RobotSerialNumber "42".
            string[] rows = raw.Split(',');
            foreach (string s in rows)
            {
                string[] ss = s.Split('=');
                if (ss == null || ss.Length != 2)
                {
                    continue;
                }

                string index = ss[0].Trim();
                switch (index)
                {
                    case ProductKeyParamV0:
                    case ProductKeyParam:
                        lf.ProductKey = ss[1].Trim();
                        break;
                    case SerialNumberCryptedParam:
                        lf.SerialNumberCrypted = ss[1].Trim();
                        break;
                    case RobotSerialNumberParam:
                        lf.RobotSerialNumber = ss[1].Trim();
                        break;
                    case OptionsParamV0:
                    case OptionsParam:

                        lf.Options = ReadOption(ss[1].Trim()).ToArray();
                        break;
                    default: continue;
                }
            }

            return lf;
        }

        private static IEnumerable<LicenseFileOption> ReadOption(string text)
        {
            // Trimming ';' first drops a trailing separator; for example, "A[x1];B[x2];" gives
            // A/x1 and B/x2.
            text = text.Trim(';');
            if (string.IsNullOrEmpty(text))
            {
                return new LicenseFileOption[0];
            }

            string[] ss = text.Split(';');
            List<LicenseFileOption> options = new List<LicenseFileOption>();
            foreach (string option in ss)
            {
                int i = option.IndexOf('[');
                // Items with no '[' or with an empty name before it are skipped.
                if (i <= 0) continue;

                string optName = option.Substring(0, i);
                // Only trailing ']' characters are removed, so text after an inner ']' stays in
                // the value.
                string optVal = option.Substring(i + 1).TrimEnd(']');
                options.Add(new LicenseFileOption(optName, optVal));
            }

            return options;
        }
        #endregion

        #region Methode interne : UnMask
        /// <summary>
        /// Turns hex into ASCII digits, then computes (value + 100) / 3; text that doesn't parse as
        /// a long gives "0". Example: "32393030" becomes "2900", which gives 1000.
        /// </summary>
        private static string UnMaskSerialNumber(string maskedValue)
        {
            ulong result = 0;

            string value = ConvertHexToString(maskedValue, Encoding.ASCII);

            long masked;
            if (long.TryParse(value, out masked))
            {
                result = (ulong)((masked + 100) / 3);
            }

            return result.ToString();
        }

        private static string ConvertHexToString(string hexInput, Encoding encoding)
        {
            // Takes two hex digits per byte; an odd length makes the last Substring throw.
            int numberChars = hexInput.Length;
            byte[] bytes = new byte[numberChars / 2];
            for (int i = 0; i < numberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hexInput.Substring(i, 2), 16);
            }
            return encoding.GetString(bytes);
        }
        #endregion
    }

    public class LicenseFileOption
    {
        internal LicenseFileOption(string name, string crypted)
        {
            Name = name;
            Crypted = crypted;
        }
        public string Name { get; }
        public string Crypted { get; }
    }
}
