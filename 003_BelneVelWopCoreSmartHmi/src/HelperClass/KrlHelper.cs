/*
 * Static helpers for controller files and variables: refreshing and analysing all file contents,
 * reading and writing module user attributes, copying and deleting module/data file pairs, path
 * checks, setting a module comment, modal dialogs, and guessing a KRL type from text. Copy and
 * delete go through private Internal methods that catch and trace exceptions and return true on
 * failure, so the public bool results mean "an error occurred". The modal dialog wrappers set the
 * controller variable X_DlgMessage_OnHmi to true before the dialog and to false after it returns.
 * Type guessing first asks the controller and falls back to parsing the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using BelneVel.KrcFileLib;
using BelneVel.KrcFileLib.Implementation;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;

using BelneVel.Common.ApplicationServices.Interfaces.Dialogs;
using BelneVel.Common.ApplicationServices.Interfaces.VariableProvider;
using BelneVel.Common.Tracing;

using BelneVel.Common.ResourceAccess;
using BelneVel.Common.ApplicationServices.Dialogs;

///
/// KrlHelper.cs
/// Helper class containing static functions used by the WOP Plugins eg. Installation / Configuration.
///
namespace BelneVel.WopCore.SmartHmi.HelperClass
{
    /// <summary>
    /// KrlHelper
    /// </summary>
    public class KrlHelper
    {
        #region Define & Variables

        /// <summary>
        /// Trace source shared by every method here for errors and notices.
        /// </summary>
        private static readonly PrettyTraceSource trace = TraceSourceFactory.GetSource("Wop.KrlHelper");

        #endregion

        #region Logger

        /// <summary>
        /// Refreshes, then analyses, all KRC file contents; a failure of either is only traced.
        /// </summary>
        public static void RefreshAnalyseAll()
        {
            try
            {
                BelneVel.KrcFileLib.KRCFileContent.RefreshAll();
            }
            catch (Exception ex)
            {
                trace.WriteException(ex, true);
            }

            // A separate try block, so AnalyseAll still runs after RefreshAll has thrown.
            try
            {
                BelneVel.KrcFileLib.KRCFileContent.AnalyseAll();
            }
            catch (Exception ex)
            {
                trace.WriteException(ex, true);
            }
        }

        #endregion

        #region Copy, Delete and File/Folder Checker

        public static void WriteAttributes(string modulefilepath, params KeyValuePair<string, string>[] attributes)
        {
            KRCFileInfo modfileinfo = new KRCFileInfo(modulefilepath);

            WriteAttributes(modfileinfo, attributes);
        }

        public static void WriteAttributes(KRCFileInfo modulekrcfileinfo, params KeyValuePair<string, string>[] attributes)
        {
            // On a missing module nothing is written and no exception is raised; the case is only
            // traced. Otherwise each pair overwrites an existing attribute of that name or adds a
            // new one.
            if (modulekrcfileinfo.Exists)
            {
                foreach (KeyValuePair<string, string> pair in attributes)
                {
                    if (modulekrcfileinfo.KRLUserAttributes.ContainsName(pair.Key))
                        modulekrcfileinfo.KRLUserAttributes[pair.Key] = pair.Value;
                    else
                        modulekrcfileinfo.KRLUserAttributes.Add(pair.Key, pair.Value);
                }
            }
            else
                trace.WriteLine("Write Attributes module not exist '{0}'", modulekrcfileinfo.FullName);
        }

        public static Dictionary<string, string> GetAttribute(string modulefilepath, params string[] attributeKeys)
        {
            KRCFileInfo modfileinfo = new KRCFileInfo(modulefilepath);

            return GetAttribute(modfileinfo, attributeKeys);
        }

        public static Dictionary<string, string> GetAttribute(KRCFileInfo krcfileinfo, params string[] attributeKeys)
        {

            // Returns null for no keys or a missing file, an empty dictionary when the attribute
            // probe fails, and otherwise one entry per distinct non-empty key.
            if (null != attributeKeys && 0 < attributeKeys.Length)
            {
                if (krcfileinfo.Exists)
                {


                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    try
                    {
                        // Serves only as a probe: if touching KRLUserAttributes throws, the caller
                        // gets an empty dictionary rather than an exception.
                        bool test = krcfileinfo.KRLUserAttributes.IsSynchronized;
                    }
                    catch (Exception)
                    {
                        return dict;
                    }


                    foreach (string key in attributeKeys)
                    {
                        // Example: keys {"A", "A", "", "B"} with only A present as "x" give {A:
                        // "x", B: ""}. The empty key and the repeated A are skipped.
                        if (!string.IsNullOrEmpty(key) && !dict.ContainsKey(key))
                        {

                            if (krcfileinfo.KRLUserAttributes.ContainsName(key))
                            {
                                dict.Add(key, krcfileinfo.KRLUserAttributes[key]);
                            }
                            else
                            {
                                //
                                // Hier muss ich auch auf dem Key empty setzen. ansonsten wird er nicht in die CellSettingsFile übernommen, da
                                // dann ja auch der neue Wert nicht übernommen wird und dann die seccion nicht speichert, da doch wohl ein Fehler vorliegt.
                                // gefunden am Skill Daten ändern in einer Resource.
                                dict.Add(key, string.Empty);
                            }
                        }
                    }
                    return dict;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when any step failed. The source and target are lower-cased first, so the
        /// extension checks and replacements below act on one casing.
        /// </summary>
        public static bool KRCCopy(string source, string target)
        {
            bool hasError = false;
            bool result = true;

            // remove src and sub and dat -> 3x replace für eindeutigkeit trotz groß kleinschreibung gefunden im skill.archive das source immer mit src akzeptiert wird. 
            string sourcerep = source.ToLowerInvariant();
            string targetrep = target.ToLowerInvariant();

            // an empty source or target is an error
            if (string.IsNullOrEmpty(sourcerep) || string.IsNullOrEmpty(targetrep)) hasError = true;

            // For a KRC path, the extension is stripped from source and target, e.g.
            // "krc:\r1\foo.src" becomes "krc:\r1\foo", and the copy works on the module name.
            if (SystemInfo.IsKRCPath(sourcerep, true))
            {
                // remove src, sub or dat 
                if (sourcerep.EndsWith(".src", StringComparison.InvariantCultureIgnoreCase) || sourcerep.EndsWith(".sub", StringComparison.InvariantCultureIgnoreCase) || sourcerep.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
                {
                    sourcerep = sourcerep.Replace(".src", "").Replace(".sub", "").Replace(".dat", "");
                }

                // source path
                KRCFileInfo source_module = new KRCFileInfo(sourcerep);

                // now copy
                hasError |= InternalKRCCopy(source_module, targetrep.Replace(".src", "").Replace(".sub", "").Replace(".dat", ""));
            }
            else
            {
                KRCFileInfo source_module = new KRCFileInfo(sourcerep);
                // A source that does not exist sets the error result, because result is true.
                if (source_module.Exists)
                {
                    // item ist kein Directory -> volle path enthalten
                    // search dat file
                    if (!sourcerep.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // For a .src or .sub source, the matching .dat is copied first, to a
                        // target with the same extension swap. Example: "c:\a\m.src" to
                        // "c:\b\m.src" also copies "c:\a\m.dat" to "c:\b\m.dat".
                        KRCFileInfo source_datamodule = new KRCFileInfo(sourcerep.Replace(".src", ".dat").Replace(".sub", ".dat"));
                        if (source_datamodule.Exists)
                        {
                            // copy data file first
                            hasError |= InternalKRCCopy(source_datamodule, targetrep.Replace(".src", ".dat").Replace(".sub", ".dat"));
                        }
                    }
                    // copy module
                    hasError |= InternalKRCCopy(source_module, targetrep);
                }
                else
                {
                    hasError |= result;
                }
            }

            return hasError;
        }

        public static bool KRCDelete(string source)
        {

            bool hasError = false;

            // KRC paths are reduced to the module name and deleted through KRCFileInfo, whose
            // errors are traced and reported in the result.
            if (SystemInfo.IsKRCPath(source, true))
            {
                // remove src, sub or dat 
                if (source.EndsWith(".src", StringComparison.InvariantCultureIgnoreCase) || source.EndsWith(".sub", StringComparison.InvariantCultureIgnoreCase) || source.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
                {
                    source = source.ToLowerInvariant().Replace(".src", "").Replace(".sub", "").Replace(".dat", "");
                }

                // source path
                KRCFileInfo source_module = new KRCFileInfo(source);

                // now delete
                hasError |= InternalKRCDelete(source_module);
            }
            else
            {
                string modulpath = "";
                string datpath = "";

                // Plain file paths: .src or .sub deletes the file and its .dat sibling, .dat
                // deletes only itself, and any other path is deleted as given. Here exceptions
                // from File.Delete reach the caller, and the result stays false.
                if (source.EndsWith(".src", StringComparison.InvariantCultureIgnoreCase) || source.EndsWith(".sub", StringComparison.InvariantCultureIgnoreCase))
                {
                    modulpath = source;
                    datpath = modulpath.ToLowerInvariant().Replace(".src", ".dat").Replace(".sub", ".dat");
                }
                else if( source.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
                {
                    datpath = source;
                }
                else
                {
                    modulpath = source;
                }

                // File.Exists returns false for the empty string, so a path left unset is skipped.
                if ( File.Exists(modulpath))
                    File.Delete(modulpath);

                if (File.Exists(datpath))
                    File.Delete(datpath);
            }

            return hasError;
        }

        /// <summary>
        /// Same rules as the string overload, applied to FullName. A new KRCFileInfo is built only
        /// when an extension had to be stripped.
        /// </summary>
        public static bool KRCDelete(KRCFileInfo source)
        {

            bool hasError = false;

            if (SystemInfo.IsKRCPath(source.FullName, true))
            {
                // remove src, sub or dat 
                string tempsource = source.FullName;
                if (tempsource.EndsWith(".src", StringComparison.InvariantCultureIgnoreCase) || tempsource.EndsWith(".sub", StringComparison.InvariantCultureIgnoreCase) || tempsource.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
                {
                    tempsource = tempsource.ToLowerInvariant().Replace(".src", "").Replace(".sub", "").Replace(".dat", "");
                    source = new KRCFileInfo(tempsource);
                }

                // now delete
                hasError |= InternalKRCDelete(source);
            }
            else
            {
                string tempsource = source.FullName;
                string modulpath = "";
                string datpath = "";

                if (tempsource.EndsWith(".src", StringComparison.InvariantCultureIgnoreCase) || tempsource.EndsWith(".sub", StringComparison.InvariantCultureIgnoreCase))
                {
                    modulpath = tempsource;
                    datpath = modulpath.ToLowerInvariant().Replace(".src", ".dat").Replace(".sub", ".dat");
                }
                else if (tempsource.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
                {
                    datpath = tempsource;
                }
                else
                {
                    modulpath = tempsource;
                }

                if (File.Exists(modulpath))
                    File.Delete(modulpath);

                if (File.Exists(datpath))
                    File.Delete(datpath);
            }

            return hasError;
        }

        public static bool IsKrlFilePath(string sourcePath)
        {
            // Returns only whether the expanded KRC path is a valid module name.
            string item = SystemInfo.ExpandToKRCPath(sourcePath, true);
            string fileName = SystemInfo.ExpandToAbsoluteKRCPath(item);
            bool isModuleName = SystemInfo.IsValidKRLModuleName(item);
            bool isFolder = Directory.Exists(fileName);
            return isModuleName;
        }

        public static bool IsFolderPath(string sourcePath)
        {
            // Returns only whether the expanded absolute path is an existing directory.
            string item = SystemInfo.ExpandToKRCPath(sourcePath, true);
            string fileName = SystemInfo.ExpandToAbsoluteKRCPath(item);
            bool isModuleName = SystemInfo.IsValidKRLModuleName(item);
            bool isFolder = Directory.Exists(fileName);
            return isFolder;
        }

        #endregion

        private static bool InternalKRCCopy(string source, string target)
        {
            bool hasError = false;

            KRCFileInfo krcsource = new KRCFileInfo(source);
            hasError |= InternalKRCCopy(krcsource, target);

            return hasError;
        }

        /// <summary>
        /// Every exception is caught and traced with source and target, and is reported as true.
        /// </summary>
        private static bool InternalKRCCopy(KRCFileInfo source, string target)
        {
            bool hasError = false;

            try
            {
                // now try to copy and overwrite existing files
                source.CopyTo(target, true, true);
            }
            catch (Exception ex)
            {
                hasError = true;
                trace.WriteLine("Error Copy '{0}' To '{1}'", source.FullName, target);
                trace.WriteException(ex, true);
            }
            return hasError;
        }

        /// <summary>
        /// Like the copy, a thrown exception becomes true after it is traced.
        /// </summary>
        private static bool InternalKRCDelete(KRCFileInfo source)
        {
            bool hasError = false;

            try
            {
                // now try to delete the files
                source.Delete(true);
            }
            catch (Exception ex)
            {
                hasError = true;
                trace.WriteLine("Error Delete '{0}'", source.FullName);
                trace.WriteException(ex, true);
            }
            return hasError;
        }

        public static void SetModuleComment(string KrcPath, string comment)
        {
            try
            {
                // The four properties are read together and written back together, so visibility,
                // readability and user stay unchanged.
                ModuleInfoPropertyFlags flags = ModuleInfoPropertyFlags.ModuleVisibility |
                                                ModuleInfoPropertyFlags.ModuleReadability |
                                                ModuleInfoPropertyFlags.ModuleUser |
                                                ModuleInfoPropertyFlags.ModuleComment;
                ModuleProperties props = KRCSyncModuleCommands.GetProperties(KrcPath, flags);

                // Writes only when the trimmed comments differ case-insensitively; for example, "
                // Test" against "test" writes nothing.
                if (!string.Equals(comment.Trim(), props.Comment.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    KRCSyncModuleCommands.SetProperties(KrcPath, flags, props.Visible, props.Readable, props.User, comment);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Dialogbox

        /// <summary>
        /// Shows the blocking message box.
        /// </summary>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="resourceAccessor">The resource accessor.</param>
        /// <param name="captionResourceKey">The caption resource key.</param>
        /// <param name="messageResourceKey">The message resource key.</param>
        /// <param name="messageParams">The message parameters.</param>
        public static MessageBoxButtons ShowModalMessageBox(IDialogService dialogService, IResourceAccessor resourceAccessor, string captionResourceKey, MessageBoxSymbol symbol, MessageBoxButtons buttons, string messageResourceKey, params object[] messageParams)
        {
            // this will prevent the HMI UI from starting other stuff by pushing dialogs...
            SetDialogOnHmi(true);

            // The flag is set before the blocking call and cleared after it returns, so it is true
            // exactly while the dialog is open.
            MessageBoxButtons res = dialogService.ModalMessageBox(resourceAccessor, captionResourceKey, symbol, buttons, messageResourceKey, messageParams);

            // release the ontop-ui state on core
            SetDialogOnHmi(false);

            return res;
        }

        /// <summary>
        /// Shows the blocking modal message box.
        /// </summary>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="resourceAccessor">The resource accessor.</param>
        /// <param name="captionResourceKey">The caption resource key.</param>
        /// <param name="dialogAnswers">The dialog answers.</param>
        /// <param name="messageResourceKey">The message resource key.</param>
        /// <param name="messageParams">The message parameters.</param>
        /// <returns></returns>
        public static DialogAnswer ShowModalMessageBox(IDialogService dialogService, IResourceAccessor resourceAccessor, string captionResourceKey, MessageBoxSymbol symbol, DialogAnswer[] dialogAnswers, string messageResourceKey, params object[] messageParams)
        {
            // this will prevent the HMI UI from starting other stuff by pushing dialogs...
            SetDialogOnHmi(true);

            DialogAnswer res = dialogService.ModalMessageBox(resourceAccessor, captionResourceKey, symbol, dialogAnswers, messageResourceKey, messageParams);

            // release the ontop-ui state on core
            SetDialogOnHmi(false);

            return res;
        }

        /// <summary>
        /// Does nothing when no robot instance exists or the variable X_DlgMessage_OnHmi is
        /// undefined on the controller.
        /// </summary>
        private static void SetDialogOnHmi(bool HasMsg)
        {
            IRobot robot = RobotImpl.Instance;
            if (null != robot)
            {
                if (VarState.Undefined != robot.KRLVariables.GetVarState("X_DlgMessage_OnHmi"))
                    robot.KRLVariables["X_DlgMessage_OnHmi"].RawValue = HasMsg;
            }
        }

        #endregion Dialogbox

        #region Variables Type of Value

        // konvertiert aus dem string eine KRL Variable die stimmt.
        public static KrlVariableTypes GetSimpleTypeOfValueString(IKRLVariables KRLVariables, string textValue)
        {
            // If the trimmed text is a valid controller variable, its type comes from VARTYPE and
            // falls back to its current value. Any other text is classified as a literal.
            string value = textValue.Trim();

            bool hasExpression = false;
            try
            {
                // An exception, for example from an enum text such as "#RED", leaves hasExpression
                // false, so the text is treated as a literal.
                hasExpression = VarState.ValidVariable == KRLVariables.GetVarState(value);
            }
            catch (Exception)
            {
                // not a variable or miss usage enums with $ character sign
                // Wenn z.B. ein Enum uebergeben wird mit #type kam eine Exception.
            }

            KrlVariableTypes res = KrlVariableTypes.Undefined;

            if (hasExpression)
            {
                string result;
                try
                {
                    result = KRLVariables.ShowExpression(string.Format("VARTYPE(\"{0}\")", value));

                }
                catch (Exception)
                {
                    return KrlVariableTypes.Undefined;
                }

                // The controller's type name, without a leading #, is matched case-insensitively
                // against the enum member names, e.g. "int" gives Int.
                string resKey = result.Trim().TrimStart('#').ToUpper();

                try
                {
                    res = (KrlVariableTypes)Enum.Parse(typeof(KrlVariableTypes), resKey, true);
                    // An Undefined answer from the controller falls back to classifying the
                    // variable's current value.
                    if (KrlVariableTypes.Undefined == res)
                    {
                        res = GetSimpleTypeOfValueOfVariable(KRLVariables, value);
                    }

                }
                catch (Exception)
                {
                    // if not valid string is converted to a enum number.
                    res = KrlVariableTypes.Undefined;
                }
            }
            else
            {
                res = GetSimpleTypeOfValue(value);
            }

            return res;
        }

        //
        // If a value is a Variable read the value of it.
        //
        private static KrlVariableTypes GetSimpleTypeOfValueOfVariable(IKRLVariables KRLVariables, string variablePath)
        {
            string content = "";

            try
            {
                // Reads the variable's current value as text and classifies it. Any exception
                // gives Undefined.
                content = KRLVariables.ShowExpression(variablePath);
                return GetSimpleTypeOfValue(content);
            }
            catch (Exception)
            {
                return KrlVariableTypes.Undefined;
            }
        }

        /// <summary>
        /// Checks run in a fixed order, so the first match wins. Empty text gives Undefined; "42"
        /// gives Int, not Real; "true" in any case gives Bool; "3000000000" is too large for Int32
        /// and gives Real; "#RED" gives ENUM; anything else gives Struc.
        /// </summary>
        private static KrlVariableTypes GetSimpleTypeOfValue(string textValue)
        {
            // konvertiert aus dem string eine KRL Variable die stimmt
            string value = textValue.Trim();

            if (string.IsNullOrEmpty(value))
            {
                return KrlVariableTypes.Undefined;
            }

            Int32 intValue = 0;
            if (Int32.TryParse(value, out intValue)) return KrlVariableTypes.Int;

            bool boolValue = false;
            if (Boolean.TryParse(value, out boolValue)) return KrlVariableTypes.Bool;

            double realValue = 0;
            // Parsed with the current culture, so whether "1.5" or "1,5" counts as Real depends on
            // the system settings.
            if (Double.TryParse(value, out realValue)) return KrlVariableTypes.Real;

            if (value.StartsWith("#", StringComparison.InvariantCultureIgnoreCase)) return KrlVariableTypes.ENUM;

            return KrlVariableTypes.Struc;
        }

        #endregion

    }
}
