/*
 * Gives the Smart HMI variables component one shared context: controller services, plugin files
 * and resources, a parsed KRL model, lock conditions and value helpers. Plugin folder,
 * configuration, resources and the KRL model are built lazily on first read and cached in fields;
 * Disconnect clears those caches so the next read rebuilds them. Lock conditions are built once
 * per key, kept in one dictionary and combined into AND conditions that are cached too. Variable
 * lookups try the live controller first and fall back to the KRL model parsed from the mirror
 * directory. The numeric Encrypt/Decrypt pairs XOR value bytes with the variable name's bytes, so
 * decrypting repeats the same operation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Ade.Components;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.Common.ComponentModel;
using BelneVel.Common.Configuration;
using BelneVel.Common.LockHandling;
using BelneVel.Common.ResourceAccess;
using BelneVel.Krl;
using BelneVel.Krl.Contexts;
using BelneVel.Krl.Messenger;
using BelneVel.Krl.Parsing;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.Variables.SmartHmi.Configuration;
using BelneVel.Variables.SmartHmi.Dialog;
using BelneVel.Variables.SmartHmi.ViewModels;
using System.Xml.Serialization;

namespace BelneVel.Variables.SmartHmi.Data
{
    /// <summary>
    /// Any code can reach the most recently constructed instance through the static Current,
    /// without holding a reference to it.
    /// </summary>
    public class Environment
    {
        /// <summary>
        /// -1 means "not read yet"; the SystemMaxInputs and SystemMaxOutputs getters replace it
        /// with the controller value on first access and keep it for the instance's lifetime, since
        /// Disconnect does not reset it.
        /// </summary>
        private int systemMaxInputs = -1;
        private int systemMaxOutputs = -1;
        /// <summary>
        /// Created on the first GetLockCondition call and keyed by condition names ("True",
        /// "License", enum names or composite keys); Disconnect disposes every entry and empties
        /// it.
        /// </summary>
        private Dictionary<string, LockCondition> LockConditionsDictionary = null;

        public Environment()
        {
            // Each new instance replaces the static reference, so Current always points to the
            // last Environment built.
            current = this;
        }

        // The dispatcher of this user controller
        public Dispatcher CurrentDispatcher { get; internal set; }
        // The viewModel of this user controller
        public LuxuriousViewModel ViewModel { get; internal set; }
        // The KRc interface to communicate with controller
        public ILegacyKRCInterface LegacyKRCInterface { get; internal set; }
        // The KRc authorization service
        public IAuthorizationService AuthorizationService { get; internal set; }
        // The ressources signal active in this user controller
        public IIndexedResourceAccessor Resources { get; internal set;  }
        // The configuration of this user controller
        public LuxuriousConfiguration LuxuriousConfiguration { get; internal set; }
        // The DialogService signal active in this user controller
        public IDialogService DialogService { get; internal set; }
        // The PopupService signal active in this user controller
        public IPopupManager PopupManager { get; internal set; }
        // The mode of the component
        public LuxuriousMode Mode { get; internal set; }
        // The name of the plugin
        public string PluginTechnologyName { get; internal set; }
        // The name of the plugin configuration file
        public string PluginConfigurationFile { get; internal set; }
        // The path to the specified plugin
        private string pluginTechnologyFolder;
        public string PluginTechnologyFolder
        {
            get
            {
                // The path is cached only once it has been found; while PluginTechnologyName is
                // empty, null is returned without touching the disk.
                if (string.IsNullOrEmpty(pluginTechnologyFolder) && !string.IsNullOrEmpty(PluginTechnologyName))
                {
                    pluginTechnologyFolder = Path.Combine(ApplicationEnvironment.Current.TechPackageDirectory, PluginTechnologyName);
                    // A missing directory resets the field to null, so the existence check runs
                    // again on every read until the folder appears.
                    if (!Directory.Exists(pluginTechnologyFolder))
                    {
                        pluginTechnologyFolder = null;
                    }
                }
                return pluginTechnologyFolder;
            }
        }

        private PluginConfigData pluginConfiguration;
        public PluginConfigData PluginConfiguration
        {
            get
            {
                if (pluginConfiguration == null && !string.IsNullOrEmpty(this.PluginTechnologyFolder))
                {
                    // Searches the plugin folder and all its subfolders for the configuration file
                    // name with any extension.
                    string[] plugins = Directory.GetFiles(this.PluginTechnologyFolder, PluginConfigurationFile+".*", SearchOption.AllDirectories);
                    // Exactly one match is required; zero or several matches leave the property
                    // null, and the search is repeated on the next read.
                    if (plugins != null && plugins.Length == 1)
                    {
                        pluginConfiguration = PluginConfigData.Read(plugins[0]);
                    }
                }
                return pluginConfiguration;
            }
        }

        private IIndexedResourceAccessor pluginResources = null;
        public IIndexedResourceAccessor PluginResources
        {
            get
            {
                if (pluginResources == null && !string.IsNullOrEmpty(this.PluginTechnologyFolder))
                {
                    // With a technology name such as "Weld", the two candidates are
                    // "kxr\Variables.Weld.kxr" and "kxr\WeldCfg.kxr" inside the plugin folder.
                    string rName = "Variables." + PluginTechnologyName;
                    string cName = PluginTechnologyName + "Cfg";
                    if (File.Exists(System.IO.Path.Combine(this.PluginTechnologyFolder, "kxr\\" + rName + ".kxr")))
                    {
                        pluginResources = new FrameworkResourceAccessor(rName, true);
                    }
                    // This check runs after the first one, so when both files exist the "Cfg"
                    // resource set is the one kept.
                    if (File.Exists(System.IO.Path.Combine(this.PluginTechnologyFolder, "kxr\\" + cName + ".kxr")))
                    {
                        pluginResources = new FrameworkResourceAccessor(cName, true);
                    }
                }
                return pluginResources;
            }
        }

        /// <summary>
        /// Backing field for Current; the constructor sets it.
        /// </summary>
        private static Environment current;
        public static Environment Current
        {
            get { return current; }
        }


        /// <summary>
        /// Turns a resource key, optionally with parameters, into display text; a null or empty
        /// text is returned unchanged.
        /// </summary>
        public string GetLocalizableText(IIndexedResourceAccessor resource, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            else
            {
                // The '|' must come after at least one character; a text that starts with '|' or
                // has none is looked up whole as a plain key.
                int index = text.IndexOf('|');
                if (index > 0)
                {
                    string resText = text.Substring(0, index);
                    // Empty entries are dropped, so "Speed|10,,20" yields the parameters "10" and
                    // "20" and "Speed|" yields none.
                    string[] parameters = text.Substring(index + 1).Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
                    string result = "";
                    if (parameters.Length > 0)
                    {
                        try
                        {
                            // The resource accessor receives the key and the parameters; the
                            // following string.Format gets no arguments, so it only unescapes
                            // doubled braces, and a lone brace throws and goes to the fallback.
                            result = string.Format(resource.GetString(null, resText, parameters), new object[] {});
                        }
                        catch
                        {
                            // On any failure the whole original text, including the '|' part, is
                            // looked up and prefixed with "!" so the failure shows in the UI.
                            result = "!" + resource.GetString(null, text);
                        }
                    }
                    // A key followed by '|' but no usable parameters returns an empty string.
                    return result;
                }
                else
                {
                    return resource.GetString(null, text);
                }
                
            }
        }

        private KrlModel krlRobot;
        private MessageHandler KrlMessageRobot;

        /// <summary>
        /// Builds the KRL model once, feeding it every .dat, .src and .sub file under the
        /// controller mirror path, in that order.
        /// </summary>
        public KrlModel KrlRobot
        {
            get
            {
                if (krlRobot == null)
                {
                    KrlMessageRobot = new MessageHandler();
                    krlRobot = new KrlModel(KrlMessageRobot);
                    // If the mirror path does not exist, an empty model is still cached and is not
                    // reloaded until Disconnect clears it.
                    if (Directory.Exists(ApplicationEnvironment.Current.KRCMirrorPath))
                    {
                        string[] dat = Directory.GetFiles(ApplicationEnvironment.Current.KRCMirrorPath, "*.dat", SearchOption.AllDirectories);
                        string[] src = Directory.GetFiles(ApplicationEnvironment.Current.KRCMirrorPath, "*.src", SearchOption.AllDirectories);
                        string[] sub = Directory.GetFiles(ApplicationEnvironment.Current.KRCMirrorPath, "*.sub", SearchOption.AllDirectories);
                        krlRobot.AddModuleParts(dat);
                        krlRobot.AddModuleParts(src);
                        krlRobot.AddModuleParts(sub);
                    }
                }
                return krlRobot;
            }
        }

        /// <summary>
        /// Reading Modules.Count forces the lazy KrlRobot build so that later lookups do not pay
        /// the loading cost; the count itself is discarded.
        /// </summary>
        public void PreLoadKrl()
        {
            int c = KrlRobot.Modules.Count();
        }

        /// <summary>
        /// Returns true when either the live controller can evaluate the path or the parsed KRL
        /// model has a declaration for it.
        /// </summary>
        public bool VariableExist(string variablePath)
        {
            bool result = false;
            // Any exception from the controller evaluation means "not found there" and leads to
            // the model lookup.
            try
            {
                string val = this.LegacyKRCInterface.Robot.KRLVariables.ShowExpression(variablePath);
                result = true;
            }
            catch (Exception) { }

            // The model lookup runs only when the controller did not answer, and its exceptions
            // also count as "not found".
            if (!result)
            {
                try
                {
                    Declaration dec = GetKrlDeclaration(variablePath);
                    result = dec != null;
                }
                catch (Exception){}
            }
            return result;
        }

        /// <summary>
        /// Resolves a name or slash-separated path to a declaration from the parsed KRL model; it
        /// returns null when nothing matches.
        /// </summary>
        public BelneVel.Krl.Declaration GetKrlDeclaration(string variablePath)
        {
            Declaration    search = null;
            string moduleName = "";
            string variableName = "";
            // For "R1/Program/Main/Counter" the module is "Main" (the second-to-last segment) and
            // the variable is "Counter"; a name without '/' is searched globally.
            if (variablePath.Contains("/"))
            {
                string[] pathParts = variablePath.Split(new char[] { '/' });
                moduleName = pathParts[pathParts.Length-2];
                variableName = pathParts.Last();
            }
            else
            {
                variableName = variablePath;
            }
            if (KrlRobot != null)
            {
                // Global search checks the declaration, then the enumeration, then the struct with
                // the same name, each later hit overwriting the earlier one.
                if (string.IsNullOrEmpty(moduleName))
                {
                    if (KrlRobot.GetGlobalDeclaration(variableName)!=null)
                    {
                        search = ((ContextDeclaration)KrlRobot.GetGlobalDeclaration(variableName)).Declaration;
                    }
                    var enu = KrlRobot.GetGlobalEnumeration(variableName);
                    if (enu != null)
                    {
                        search = enu;
                    }
                    var str = KrlRobot.GetStruct(variableName);
                    if (str != null)
                    {
                        search = str;
                    }
                }
                else
                {
                    // Module names compare case-insensitively; SingleOrDefault throws if two
                    // modules share a name that differs only in case.
                    var module = KrlRobot.Modules.SingleOrDefault(mo => mo.Name.ToLower() == moduleName.ToLower());
                    if (module!=null)
	                {
                        var varModule = module.DeclarationList.GetDeclaration(variableName);
                        if (varModule!=null)
                        {
                            search = varModule;
                        }
                        // Within the module only local enumerations and structs are searched,
                        // again with later kinds overwriting earlier matches.
                        var enuModule = module.GetEnumeration(variableName, SearchScope.Local);
                        if (enuModule!=null)
                        {
                            search = enuModule;
                        }
                        var strModule = module.GetStruct(variableName, SearchScope.Local);
                        if (strModule!=null)
                        {
                            search = strModule;
                        }
	                }
                }
            }
            // The last match found is returned, or null when nothing matched.
            return search as Declaration;
        }

        public int Getnombre(string name)
        {
            return 0;
        }


        public int SystemMaxInputs
        {
            get
            {
                // $NUM_IN is read from the controller only while the cached field still holds the
                // -1 sentinel.
                if (systemMaxInputs == -1)
                {
                    systemMaxInputs = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", "$NUM_IN");
                }
                return systemMaxInputs;
            }
        }
        public int SystemMaxOutputs
        {
            get
            {
                if (systemMaxOutputs == -1)
                {
                    systemMaxOutputs = this.LegacyKRCInterface.Robot.KRLVariables.ShowVar<int>("", "$NUM_OUT");
                }
                return systemMaxOutputs;
            }
        }

        private DialogModel dialog;
        public DialogModel Dialog
        {
            get
            {
                // The dialog model is created on first use and receives this environment.
                if (dialog == null)
                {
                    dialog = new DialogModel(this);
                }
                return dialog;
            }
        }

        /// <summary>
        /// Maps a numeric user level and an edit mode onto the enum-based overload.
        /// </summary>
        public LockCondition GetLockCondition(int Userlevel, OperationModeCondition ModeToEdit)
        {
            UserModeCondition userMode;
            // Levels below ExpertUser need no user right, levels below AdministratorUser need the
            // expert right, and higher levels need the administrator right.
            if (Userlevel < (int)UserModeCondition.ExpertUser)
            {
                userMode = UserModeCondition.AllUser;
            }
            else
            {
                if (Userlevel < (int)UserModeCondition.AdministratorUser)
                {
                    userMode = UserModeCondition.ExpertUser;
                }
                else
                {
                    userMode = UserModeCondition.AdministratorUser;
                }
            }
            OperationModeCondition opMode;
            RobotModeCondition robMode;
            // Only OnlyManualMode restricts editing: it requires a manual operation mode and a
            // free user program; any other value imposes neither condition.
            if (ModeToEdit == OperationModeCondition.OnlyManualMode)
            {
                opMode = OperationModeCondition.OnlyManualMode;
                robMode = RobotModeCondition.FreeMode;
            }
            else
            {
                opMode = OperationModeCondition.AllRunningModes;
                robMode = RobotModeCondition.AllMode;
            }
            return this.GetLockCondition(userMode, opMode, robMode);
        }
        /// <summary>
        /// Returns a lock condition that requires a license plus each requested restriction,
        /// creating and caching the single conditions and their AND combination on first use.
        /// </summary>
        public LockCondition GetLockCondition(UserModeCondition UserMode, OperationModeCondition OpMode, RobotModeCondition RobMode)
        {
            if (LockConditionsDictionary == null)
            {
                LockConditionsDictionary = new Dictionary<string, LockCondition>();
            }

            string UM = UserMode.ToString();
            string OM = OpMode.ToString();
            string RM = RobMode.ToString();

            // The always-true condition is registered once alongside the others.
            if (!LockConditionsDictionary.ContainsKey("True"))
            {
                LockCondition UMAllCondition = new SimpleLockCondition(new System.Predicate<object>((object lc) => true), Resources, "");
                LockConditionsDictionary.Add("True", UMAllCondition);
            }
            if (!LockConditionsDictionary.ContainsKey("License"))
            {
                // The license check reads LuxuriousViewModel.HasLicense each time it is evaluated;
                // the text after it is the resource key passed to the condition.
                LockCondition licenseCondition = new SimpleLockCondition(new System.Predicate<object>((object lc) => LuxuriousViewModel.HasLicense), Resources, "%License is Requiered");
                LockConditionsDictionary.Add("License", licenseCondition);
            }
            // AllUser needs no condition, so only ExpertUser and AdministratorUser get an entry
            // keyed by their enum name.
            if (UserMode!=UserModeCondition.AllUser && !LockConditionsDictionary.ContainsKey(UM))
            {
                switch (UserMode)
                {
                    case UserModeCondition.ExpertUser:
                        // Expert editing requires the "UM20" right, and the condition is
                        // re-evaluated whenever the authorization service raises RightsChanged.
                        LockCondition UMEXCondition = new SimpleLockCondition(new System.Predicate<object>((object lc) => this.AuthorizationService.HasRight("UM20", null)), Resources, "ExpertModeAuthorization");
                        UMEXCondition.RegisterRequeryEvent<EventArgs>("UserModeChangedEvent", new System.Action<EventHandler<EventArgs>>((System.EventHandler<System.EventArgs> eventHandler) => this.AuthorizationService.RightsChanged += eventHandler), new System.Action<EventHandler<EventArgs>>((System.EventHandler<System.EventArgs> eventHandler) => this.AuthorizationService.RightsChanged -= eventHandler));
                        LockConditionsDictionary.Add(UM, UMEXCondition);
                        break;
                    case UserModeCondition.AdministratorUser:
                        LockCondition UMADCondition = new SimpleLockCondition(new System.Predicate<object>((object lc) => this.AuthorizationService.HasRight("UM30", null)), Resources, "AdminModeAuthorization");
                        UMADCondition.RegisterRequeryEvent<EventArgs>("UserModeChangedEvent", new System.Action<EventHandler<EventArgs>>((System.EventHandler<System.EventArgs> eventHandler) => this.AuthorizationService.RightsChanged += eventHandler), new System.Action<EventHandler<EventArgs>>((System.EventHandler<System.EventArgs> eventHandler) => this.AuthorizationService.RightsChanged -= eventHandler));
                        LockConditionsDictionary.Add(UM, UMADCondition);
                        break;
                    default:
                        break;
                }
            }
            // Any operation mode other than AllRunningModes is handled by the default branch, so
            // it receives the manual-mode test.
            if (OpMode != OperationModeCondition.AllRunningModes && !LockConditionsDictionary.ContainsKey(OM))
            {
                LockCondition OPCondition;
                switch (OpMode)
                {
                    case OperationModeCondition.AllRunningModes:
                        break;
                    default:
                        // In Manual mode ?
                        OPCondition = new SimpleLockCondition((lc) => this.LegacyKRCInterface.Robot.ModeOperation == BelneVel.KRCModel.Robot.OperationModes.TEST || this.LegacyKRCInterface.Robot.ModeOperation == BelneVel.KRCModel.Robot.OperationModes.T1, this.Resources, "ManualModeAuthorization");
                        // The condition is re-evaluated whenever the robot's operation mode
                        // changes.
                        OPCondition.RegisterRequeryEvent<BelneVel.KRCModel.Robot.ModeOperationChangedEventHandler, EventArgs>("OPModeChangedEvent", (eventHandler) => (evtSender, args) => eventHandler(evtSender, args), (eventHandler) => LegacyKRCInterface.Robot.ModeOperationChanged += eventHandler, (eventHandler) => LegacyKRCInterface.Robot.ModeOperationChanged -= eventHandler);
                        LockConditionsDictionary.Add(OM, OPCondition);
                        break;
                }
            }
            // FreeMode tests the user interpreter's program state and is re-evaluated on its
            // ProgramStateChanged event.
            if (RobMode != RobotModeCondition.AllMode && !LockConditionsDictionary.ContainsKey(RM))
            {
                LockCondition RMCondition;
                switch (RobMode)
                {
                    case RobotModeCondition.FreeMode:
                        //In free mode
                        RMCondition = new SimpleLockCondition((lc) => this.LegacyKRCInterface.Robot.Interpreters[BelneVel.KRCModel.Robot.Interpreter.InterpreterTypes.User].ProgramState == BelneVel.KRCModel.Robot.Interpreter.ProStates.Free, this.Resources, "ProState1FreeAuthorization");
                        RMCondition.RegisterRequeryEvent<BelneVel.KRCModel.Robot.Interpreter.ProgramStateChangedEventHandler, EventArgs>("ProState1ChangedEvent", (eventHandler) => (evtSender, args) => eventHandler(evtSender, args), (eventHandler) => this.LegacyKRCInterface.Robot.Interpreters[BelneVel.KRCModel.Robot.Interpreter.InterpreterTypes.User].ProgramStateChanged += eventHandler, (eventHandler) => this.LegacyKRCInterface.Robot.Interpreters[BelneVel.KRCModel.Robot.Interpreter.InterpreterTypes.User].ProgramStateChanged -= eventHandler);
                        LockConditionsDictionary.Add(RM, RMCondition);
                        break;
                    case RobotModeCondition.AllMode:
                        break;
                    default:
                        break;
                }
            }
            // The key always starts with "License", so the license condition is part of every
            // combination.
            string keyComp = "License,";
            if (UserMode!=UserModeCondition.AllUser)
            {
                keyComp += ","+UM;
            }
            if (OpMode != OperationModeCondition.AllRunningModes)
            {
                keyComp += ","+OM;
            }
            if (RobMode != RobotModeCondition.AllMode)
            {
                keyComp += ","+RM;
            }
            // Only leading and trailing commas are removed; doubled commas inside remain and are
            // dropped by the split. For ExpertUser, OnlyManualMode and FreeMode the key is
            // "License,,ExpertUser,,OnlyManualMode,,FreeMode", which splits into four condition
            // keys.
            keyComp = keyComp.Trim(new char[]{','});
            if (!string.IsNullOrEmpty(keyComp) && !LockConditionsDictionary.ContainsKey(keyComp))
            {
                string[] globalConditionsKeys = keyComp.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                IList<LockCondition> conditionsComponent = new List<LockCondition>();                
                foreach (string key in globalConditionsKeys)
                {
                    // Each part must already be in the dictionary, which the blocks above ensure
                    // for the values they handle.
                    conditionsComponent.Add(LockConditionsDictionary[key]);
                }
                AndComposedLockCondition and = new AndComposedLockCondition(conditionsComponent);
                LockConditionsDictionary.Add(keyComp,and);
                return and;
            }
            else if (!string.IsNullOrEmpty(keyComp))
            {
                // With no restriction requested the key is just "License", which already exists,
                // so the plain license condition is returned.
                return LockConditionsDictionary[keyComp];
            }
            else
            {
                return LockConditionsDictionary["License"];
            }
        }

        /// <summary>
        /// Evaluates a boolean KRL expression on the controller after replacing {name} placeholders
        /// with values from the current page; an empty expression counts as true.
        /// </summary>
        public bool? GetExpressionValue(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return true;
            }
            // Each pass replaces every occurrence of the first placeholder found, so the loop ends
            // when no '{' is left.
            while (expression.IndexOf('{') >= 0)
            {
                var start = expression.IndexOf('{');
                var end = expression.IndexOf('}', start);
                var key = expression.Substring(start, end - start + 1);
                var tocompare = key.TrimStart('{').TrimEnd('}');
                // For "{Speed} > 10" with Speed at 5 on the page, the expression sent becomes "5 >
                // 10".
                var find = this.ViewModel.Page.GetValueFrom(tocompare);
                if (find != null)
                {
                    expression = expression.Replace(key, find.ToString());
                }
                else
                {
                    // A name the page does not know is removed, leaving the rest of the expression
                    // as written.
                    expression = expression.Replace(key, "");
                }
            }
            try
            {
                bool value = false;
                // The controller's reply must parse as a boolean; any other reply or an exception
                // yields null.
                string resu = this.LegacyKRCInterface.Robot.KRLVariables.ShowExpression(expression);
                if (bool.TryParse(resu, out value))
                {
                    return value;
                }
            }
            catch (Exception){}
            return null;
        }

        /// <summary>
        /// UTF-8 bytes of the variable name serve as the per-byte key in all Encrypt and Decrypt
        /// overloads.
        /// </summary>
        private static Encoding encoder = System.Text.Encoding.UTF8;
        /// <summary>
        /// The four bytes of the int are XORed with the first four bytes of the variable name and
        /// read back as an int; the name must encode to at least four bytes.
        /// </summary>
        public int Encrypt (string variable, int value)
        {
            byte[] intByte = BitConverter.GetBytes(value);
            byte[] IDBytes = encoder.GetBytes(variable);
            byte[] result = Encrypt(intByte, IDBytes);
            return BitConverter.ToInt32(result, 0);
        }
        public int Decrypt (string variable, int cryptedData)
        {
            byte[] intByte = BitConverter.GetBytes(cryptedData);
            byte[] IDBytes = encoder.GetBytes(variable);
            byte[] result = Decrypt(intByte, IDBytes);
            return BitConverter.ToInt32(result, 0);
        }
        /// <summary>
        /// Null and empty strings are replaced by the markers "$N$" and "$E$" before XOR so that
        /// Decrypt can restore them.
        /// </summary>
        private string Encrypt (string variable, string value)
        {
            if (value==null)
            {
                value = "$N$";
            }
            else if (value == "")
            {
                value = "$E$";
            }
            byte[] stringB = encoder.GetBytes(value);
            byte[] IDBytes = encoder.GetBytes(variable);
            byte[] result = Encrypt(stringB, IDBytes);
            string res = encoder.GetString(result);
            return res;
        }
        private string Decrypt (string variable, string cryptedData)
        {
            byte[] stringB = encoder.GetBytes(cryptedData);
            byte[] IDBytes = encoder.GetBytes(variable);
            byte[] result = Decrypt(stringB, IDBytes);
            string res = encoder.GetString(result);
            // The markers produced by the string Encrypt are mapped back to null and the empty
            // string.
            if (res == "$N$")
            {
                res = null;
            }else if (res == "$E$")
            {
                res = "";
            }
            return res;
        }
        /// <summary>
        /// Works like the int overload but over the eight bytes of the double, so the name must
        /// encode to at least eight bytes.
        /// </summary>
        public double Encrypt(string variable, double value)
        {
            byte[] doubleBytes = BitConverter.GetBytes(value);
            byte[] IDBytes = encoder.GetBytes(variable);
            byte[] result = Encrypt(doubleBytes, IDBytes);
            return BitConverter.ToDouble(result, 0);
        }
        public double Decrypt (string variable, double cryptedData)
        {
            byte[] doubleBytes = BitConverter.GetBytes(cryptedData);
            byte[] IDBytes = encoder.GetBytes(variable);
            byte[] result = Decrypt(doubleBytes, IDBytes);
            return BitConverter.ToDouble(result, 0);
        }
        /// <summary>
        /// XORs each value byte with the key byte at the same position; XOR applied twice gives
        /// back the input, which is why Decrypt performs the same loop.
        /// </summary>
        private static byte[] Encrypt(byte[] value, byte[] Key)
        {
            try
            {
                byte[] outStr = new byte[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    // A key shorter than the value makes this index throw; the exception is caught
                    // and null is returned.
                    outStr[i] = (byte)(value[i] ^ Key[i]);
                }
                return outStr;
            }
            catch (Exception)
            {
            }
            return null;
        }
        private static byte[] Decrypt(byte[] cryptData, byte[] Key)
        {
            try
            {
                byte[] outStr = new byte[cryptData.Length];
                for (int i = 0; i < cryptData.Length; i++)
                {
                    outStr[i] = (byte)(cryptData[i] ^ Key[i]);
                }
                return outStr;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Releases the cached lock conditions and clears the lazily built plugin and KRL data so
        /// the next access rebuilds them from disk.
        /// </summary>
        public void Disconnect()
        {
            if (this.LockConditionsDictionary != null)
            {
                foreach (KeyValuePair<string, LockCondition> item in this.LockConditionsDictionary)
                {
                    item.Value.Dispose();
                }
                // Entries are disposed before the clear; the dictionary object is kept and
                // refilled by later GetLockCondition calls.
                LockConditionsDictionary.Clear();
            }
            pluginTechnologyFolder = null;
            pluginConfiguration = null;
            pluginResources = null;
            krlRobot = null;
        }
    }
}
