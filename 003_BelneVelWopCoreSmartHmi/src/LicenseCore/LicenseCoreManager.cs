/*
 * Checks the robot's licence file against the options installed on the controller and answers
 * per-option licence queries. Initialize starts a background thread that waits for the service
 * provider, the local device controller and the robot instance, then calls Check. Check snapshots
 * the installed options and stores the result of CheckInternal in LicenseResult. CheckInternal
 * reads a LicenseFile, checks its robot serial, and compares each option's value with a SHA-1
 * string computed from the serial and the option name. AnalizeFileToImport runs the same check on
 * candidate files and copies the best one into the folder, and GenerateActivationFile builds the
 * data for requesting a licence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BelneVel.Atoms;
using BelneVel.Atoms.Device;
using BelneVel.AtomsServicesInterfaces;
using BelneVel.KRCModel.Robot;
using WopCore.Contracts;
using BelneVel.Common.Configuration;

namespace BelneVel.WopCore.SmartHmi.LicenseCore
{
    internal class LicenseCoreManager : ILicenseCoreManager
    {
        private Thread thread;
        /// <summary>
        /// When this is set on an office or simulation install, IsOffce reports false and
        /// RobotSerialNumber uses a fixed value instead of the robot's serial.
        /// </summary>
        public static bool ShuntOffceType { get; set; } = false;

        /// <summary>
        /// This option always needs a licence, and old-format files get a computed entry for it.
        /// </summary>
        private const string CORE_OPTION_NAME = "WopCore";

        public const string LICENSE_FILE_NAME = "License.klw";

        //Base pour accéder à AtomsService
        private IServiceProvider ServiceProvider;

        /// <summary>
        /// Check searches this folder for the licence, and imports are copied into it.
        /// </summary>
        private string FolderPath;

        private IAtomsServices AtomsService;

        /// <summary>
        /// Set only after the background wait succeeds and Check has run once; it stays false if
        /// any wait times out.
        /// </summary>
        private bool isInitialized;


        public LicenseCoreManager(IServiceProvider serviceProvider, string folderPath)
        {
            ServiceProvider = serviceProvider;
            FolderPath = folderPath;
        }

        public void Initialize()
        {
            // Reset before the thread starts, so IsInitialized reads false until that thread's
            // Check finishes.
            isInitialized = false;

            thread = new Thread(() => WaitKssServiceInitialized());
            // Background thread, so the wait never keeps the process alive at shutdown.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Each of the three waits polls every 200 ms and gives up after 11 sleeps, about 2.2 s. On
        /// a timeout it returns without calling Check, so LicenseResult stays null and the query
        /// methods return null.
        /// </summary>
        private void WaitKssServiceInitialized()
        {
            int timeout = 0;
            // GetService returns null both for a missing service and for an exception, so either
            // case keeps the loop polling.
            IAtomsServices services = GetService<IAtomsServices>();
            //Attend que AtomsServicesInterfaces soit initialisé
            while (services == null)
            {
                Thread.Sleep(200);
                services = GetService<IAtomsServices>();
                if (++timeout > 10)
                {
                    return;
                }
            }

            AtomsService = services;
            timeout = 0;
            //Attend que LocalDeviceController soit initialisé
            while (AtomsService.LocalDeviceController == null)
            {
                Thread.Sleep(200);
                if (++timeout > 10)
                {
                    return;
                }
            }

            timeout = 0;
            while (RobotImpl.Instance == null)
            {
                Thread.Sleep(200);
                if (++timeout > 10)
                {
                    return;
                }
            }

            // Runs only once the device controller exists, because GetInstalledOptions reads its
            // option list, and once the robot instance exists, because RobotSerialNumber parses
            // its serial.
            Check();
            isInitialized = true;
        }

        /// <summary>
        /// Null until Check runs; each Check replaces it whole.
        /// </summary>
        public LicenseResult LicenseResult
        {
            get;
            private set;
        }

        #region Methode publiques
        /// <summary>
        /// Needs Check to have run first, since InstalledOptions is null before that and ToArray
        /// would throw. The licence key is the robot serial's decimal text, encrypted with a key
        /// derived from productKey.
        /// </summary>
        public ActivationFile GenerateActivationFile(string productKey)
        {
            ActivationFile file = new ActivationFile();
            file.Header = "Licenses";
            file.Generate = DateTime.Now.ToString("yyyy-MM-dd:HH:mm:ss");
            file.ProductKey = productKey;
            file.LicenceKey = LicenseKeyEncrypt(RobotSerialNumber.ToString(), productKey);
            file.Options = InstalledOptions.ToArray();
            return file;

        }

        /// <summary>
        /// Returns false for null or empty input, or when no file checks as Correct. It doesn't
        /// call Check, so LicenseResult keeps the old state until Check runs again.
        /// </summary>
        public bool AnalizeFileToImport(string[] files)
        {
            bool result = false;
            if (files == null || files.Length == 0)
                return result;

            IEnumerable<InstalledOption> optionsInstalled = GetInstalledOptions();

            //Analise de tous les fichiers en ne conservant que le premier valide
            //(tri par le nombre d'options valides descendant)
            var results = from file in files
                          let licenseResult = CheckInternal(RobotSerialNumber, file, optionsInstalled)
                          select new Tuple<string, LicenseResult>(file, licenseResult);

            // Only Correct results are kept, ranked by how many options are OK. OrderBy is stable,
            // so on equal counts the earliest file wins; for example, A with 1 OK and B with 2 OK
            // means B is copied.
            var orderbyResult = from t in results
                                where t.Item2.Status == LicenseStatus.Correct
                                orderby t.Item2.Options.Count(opt => opt.Status == LicenseOptionStatus.OptionOk) descending
                                select t;

            if (orderbyResult != null && orderbyResult.Any())
            {
                //Copie du premier element si on en trouve un
                var first = orderbyResult.First();
                // Overwrites any License.klw already in FolderPath.
                File.Copy(first.Item1, Path.Combine(FolderPath, LICENSE_FILE_NAME), true);
                result = true;
            }

            return result;
        }


        public IEnumerable<InstalledOption> InstalledOptions { get; private set; }

        public void Check()
        {
            // The array keeps the same options for both the check and the later lookups.
            InstalledOptions = GetInstalledOptions().ToArray();
            this.LicenseResult = CheckInternal(RobotSerialNumber, FolderPath, InstalledOptions);
        }
        #endregion

        #region Methodes Internes

        /// <summary>
        /// Accepts a file or a folder, as LicenseFile.Read does. A missing, keyless or
        /// serial-mismatched file gives every licence-requiring option OptionNotOk, and only a
        /// Correct result carries the product key and the raw text.
        /// </summary>
        private static LicenseResult CheckInternal(ulong serialNumber, string fileOrFolderPath, IEnumerable<InstalledOption> installedOptions)
        {
            LicenseFile licenseFile = null;
            try
            {
                //Lecture du license file
                licenseFile = LicenseFile.Read(fileOrFolderPath);
            }
            catch (FileNotFoundException)
            {
                //Pas de fichier de licence
                return new LicenseResult(LicenseStatus.LicenseFileNotExists, "", serialNumber, installedOptions.Where(io => io.LicenseRequired).Select(io => new LicenseOptionResult(io, LicenseOptionStatus.OptionNotOk)));
            }

            // A file without a product key counts as a wrong file, not a missing one.
            if (licenseFile.IsNoLicenseFile)
            {
                return new LicenseResult(LicenseStatus.LicenseFileNotCorrect, "", serialNumber, installedOptions.Where(io => io.LicenseRequired).Select(io => new LicenseOptionResult(io, LicenseOptionStatus.OptionNotOk)));
            }

            //Comparaison de la licence
            var availableOptions = new List<LicenseFileOption>(licenseFile.Options);

            if (licenseFile.IsVersion0)
            {
                // Old-format files don't list the core option, so its entry is computed from the
                // serial here and matches whenever the serial check below passes. If the file also
                // lists it, SingleOrDefault below finds two matches and throws.
                availableOptions.Add(new LicenseFileOption(CORE_OPTION_NAME, CalculCurrentCryptedSerialNumber(serialNumber, CORE_OPTION_NAME)));
                //Licence des versions 000007.00.00 et 000007.01.00
                var cryptSn = CalculCurrentCryptedSerialNumber(serialNumber);
                // In the old format, the whole-serial code must equal the file's SerialNumber text
                // exactly, case included.
                if (cryptSn != licenseFile.SerialNumberCrypted)
                {
                    return new LicenseResult(LicenseStatus.LicenseFileNotCorrect, "", serialNumber, installedOptions.Where(io => io.LicenseRequired).Select(io => new LicenseOptionResult(io, LicenseOptionStatus.OptionNotOk)), availableOptions);
                }
            }
            else
            {
                //Licence des versions >= 000007.02.00
                if (string.IsNullOrEmpty(licenseFile.RobotSerialNumber) || licenseFile.RobotSerialNumber != serialNumber.ToString())
                {
                    // In the newer format, RobotSN must equal the serial's decimal text; this
                    // mismatch result carries no available options.
                    return new LicenseResult(LicenseStatus.LicenseFileNotCorrect, "", serialNumber, installedOptions.Where(io => io.LicenseRequired).Select(io => new LicenseOptionResult(io, LicenseOptionStatus.OptionNotOk)));
                }
            }

            var optionResults = new List<LicenseOptionResult>();
            foreach (InstalledOption installedOption in installedOptions)
            {
                // Options that need no licence are left out of the result, so LicenseOptionOk
                // returns null for them.
                if (!installedOption.LicenseRequired && installedOption.Name != CORE_OPTION_NAME)
                {
                    continue;
                }

                LicenseOptionStatus status = LicenseOptionStatus.OptionNotOk;

                // The name match ignores case, and two file entries with the same name make
                // SingleOrDefault throw.
                var option = availableOptions.SingleOrDefault(opt => opt.Name.Equals(installedOption.Name, StringComparison.InvariantCultureIgnoreCase));
                if (option != null)
                {
                    // The expected value is recomputed from the installed option's name and
                    // compared with the file's value without regard to case.
                    var cr = CalculCurrentCryptedSerialNumber(serialNumber, installedOption.Name);
                    if (cr.Equals(option.Crypted, StringComparison.InvariantCultureIgnoreCase))
                    {
                        status = LicenseOptionStatus.OptionOk;
                    }
                }

                var optResult = new LicenseOptionResult(installedOption, status);
                optionResults.Add(optResult);
            }
            var result = new LicenseResult(LicenseStatus.Correct, licenseFile.ProductKey, serialNumber, optionResults, availableOptions, licenseFile.RawValue);
            return result;
        }
        #endregion

        /// <summary>
        /// False while the shunt is on; otherwise, whether the platform is an office or simulation
        /// install.
        /// </summary>
        public bool IsOffce
        {
            get
            {
                if (ShuntOffceType && PlatformIsOffice == true)
                    return false;

                return PlatformIsOffice;
            
            }
        }

        public ulong RobotSerialNumber
        {
            get
            {
                ulong robotSerialNumber = 0;
                if (!ShuntOffceType || PlatformIsOffice == false)
                {
                    // RobotImpl.Instance must already exist, and ulong.Parse throws if the serial
                    // isn't a plain decimal number.
                    robotSerialNumber = ulong.Parse(RobotImpl.Instance.SerialNumber);
                }
                else
                {
                    robotSerialNumber = 0x2AAAAAAAAAAAAAAA;
                }
                return robotSerialNumber;
            }
        }

        public bool IsInitialized => isInitialized;


        #region Interface ILicenseCoreManager
        /// <summary>
        /// Null when no check has run or the option isn't in the result; otherwise, whether its
        /// status is OptionOk.
        /// </summary>
        public bool? LicenseOptionOk(string optionName)
        {
            if (this.LicenseResult != null)
            {
                var option = this.LicenseResult.Options.SingleOrDefault(or => or.Option.Name.Equals(optionName, StringComparison.InvariantCultureIgnoreCase));
                if (option != null)
                {
                    return option.Status == LicenseOptionStatus.OptionOk;
                }
            }
            return null;
        }

        /// <summary>
        /// Null before Check runs or for an unknown option name.
        /// </summary>
        public bool? IsLicenseRequired(string optionName)
        {
            if (InstalledOptions != null)
            {
                InstalledOption option = InstalledOptions.SingleOrDefault(io => io.Name.Equals(optionName, StringComparison.InvariantCultureIgnoreCase));
                if (option != null)
                {
                    return option.LicenseRequired;
                }
            }
            return null;
        }
        #endregion

        private IEnumerable<InstalledOption> GetInstalledOptions()
        {
            var options = new List<InstalledOption>();
            try
            {
                // Any exception while reading, including a missing device controller, ends the
                // loop, and the options gathered up to then are returned.
                foreach (IOptionDescription option in AtomsService.LocalDeviceController.Options)
                {
                    var installedOption = new InstalledOption();
                    installedOption.Name = option.Identifier;
                    installedOption.Version = option.MinVersion.ToString();
                    bool reqLicense = false;
                    if (option.PropertiesRoot != null && option.PropertiesRoot.ContainsProperty("LicenseRequered"))
                    {
                        reqLicense = option.PropertiesRoot.GetValue("LicenseRequered", false);
                    }
                    // The core option counts as licence-required even without the property.
                    installedOption.LicenseRequired = reqLicense || installedOption.Name == CORE_OPTION_NAME;
                    options.Add(installedOption);
                }
            }
            catch (Exception)
            {
            }
            return options;
        }
        /// <summary>
        /// False when no current environment is available.
        /// </summary>
        public static bool PlatformIsOffice => ApplicationEnvironment.Current?.InstallationType == KRCInstallationType.Office || ApplicationEnvironment.Current?.InstallationType == KRCInstallationType.Simulation;

        #region Methodes internes de cryptage
        /// <summary>
        /// Computes serial × 3 − 100 and hex-encodes its decimal digits. Example: serial 1000 gives
        /// 2900, which becomes "32393030".
        /// </summary>
        private static string CalculCurrentCryptedSerialNumber(ulong robotSerialNumber)
        {
            ulong multiplicateur = 3;
            ulong soustracteur = 100;
            string result = ConvertToHex((robotSerialNumber * multiplicateur - soustracteur).ToString());
            return result;
        }

        /// <summary>
        /// Takes (serial × 3 − 100) plus the upper-case option name and shifts each ASCII byte by
        /// its 1-based position. It writes the bytes as hex text and returns the SHA-1 of that text
        /// as 40 upper-case hex digits; for example, a first char '2' (0x32) becomes 0x33, written
        /// "33".
        /// </summary>
        private static string CalculCurrentCryptedSerialNumber(ulong robotSerialNumber, string optionName)
        {
            string snCalc = Convert.ToString(robotSerialNumber * 3 - 100);
            string valueToCrypt = snCalc + optionName.ToUpper();
            byte[] bytes = Encoding.ASCII.GetBytes(valueToCrypt);
            StringBuilder sb = new StringBuilder();
            for (var i = 0; i < bytes.Length; i++)
            {
                sb.AppendFormat("{0:X2}", bytes[i] + (i + 1));
            }

            string result = "";
            using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
            {
                byte[] sha1Bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));

                StringBuilder newString = new StringBuilder();
                for (var i = 0; i < sha1Bytes.Length; i++)
                {
                    newString.AppendFormat("{0:X2}", sha1Bytes[i]);
                }

                result = newString.ToString();
            }

            return result;
        }

        /// <summary>
        /// Writes each character's code as two lower-case hex digits, so '2' becomes "32".
        /// </summary>
        private static string ConvertToHex(string asciiString)
        {
            string hex = "";
            foreach (char c in asciiString.ToCharArray())
            {
                var value = Convert.ToInt32(c);
                hex += string.Format("{0:x2}", Convert.ToUInt32(value.ToString()));
            }
            return hex;
        }

        /// <summary>
        /// Triple DES with a zero IV and a 128-bit key derived from pass through SHA-1; the cipher
        /// text is returned as Base64.
        /// </summary>
        private static string LicenseKeyEncrypt(string plainText, string pass)
        {

            string result = string.Empty;
            TripleDESCryptoServiceProvider desPro = new TripleDESCryptoServiceProvider();
            desPro.IV = new byte[8];
            PasswordDeriveBytes md5pdb = new PasswordDeriveBytes(pass, new byte[0]);
            desPro.Key = md5pdb.CryptDeriveKey("RC2", "SHA1", 128, new byte[8]);

            using (MemoryStream ms = new MemoryStream(plainText.Length * 2))
            {
                using (CryptoStream encStream = new CryptoStream(ms, desPro.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var valeur = Encoding.UTF8.GetBytes(plainText);
                    encStream.Write(valeur, 0, valeur.Length);
                    encStream.FlushFinalBlock();
                    // Copies the encrypted bytes out after the final block is flushed and before
                    // the streams close.
                    var chaine = new byte[ms.Length];
                    ms.Position = 0;
                    ms.Read(chaine, 0, (int)ms.Length);
                    encStream.Close();
                    ms.Close();
                    result = Convert.ToBase64String(chaine);
                }
            }

            return result;
        }
        #endregion

        #region Methodes internes
        /// <summary>
        /// Swallows lookup errors and returns null, which the wait loops treat as not ready yet.
        /// </summary>
        private T GetService<T>() where T : class
        {
            T service = null;
            try
            {
                service = ServiceProvider.GetService(typeof(T)) as T;
            }
            catch (Exception)
            {

            }
            return service;
        }
        #endregion
    }
}
