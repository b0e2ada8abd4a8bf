/*
 * Keeps one shared parsed model of the .dat, .src and .sub files under a fixed KRC folder and
 * answers name lookups for functions and global variables. Load syncs the model with the disk: on
 * the first pass it adds every file, and on later passes it drops deleted files, rereads changed
 * ones and adds new ones. Initialize runs a first Load in the background, and each query runs Load
 * again before it reads the model. All of these calls take _loadLock, because the model and the
 * file registry are shared static state.
 */
using BelneVel.Krl;
using BelneVel.Krl.Messenger;
using BelneVel.Krl.Parsing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace BelneVel.WopCore.SmartHmi.Utils
{
    class KrlModel
    {
        /// <summary>
        /// Created on the first Load together with its message handler and reused by all later
        /// passes.
        /// </summary>
        private static BelneVel.Krl.Parsing.KrlModel _krlModel;
        private static MessageHandler _krlmessage;
        /// <summary>
        /// Serializes the background load and the query methods, which all read and change the same
        /// static fields.
        /// </summary>
        private static readonly object _loadLock = new object();
        internal static void Initialize()
        { 
            // The load runs on a thread-pool thread through BeginInvoke; the callback calls
            // EndInvoke to finish the call, and the bool result is discarded.
            Func<bool> asyncLoad = new Func<bool>(() => { lock (_loadLock) { return KrlModel.Load(); } });
            asyncLoad.BeginInvoke(delegate (IAsyncResult asyncResult)
            {
                AsyncResult result = (AsyncResult)asyncResult;
                Func<bool> loadMethod = (Func<bool>)result.AsyncDelegate;
                loadMethod.EndInvoke(asyncResult);
                }, null);
        }

        /// <summary>
        /// One entry per file handed to the model; Load compares it with the disk to find removed,
        /// changed and new files.
        /// </summary>
        private static List<KrlfileInfo> RegisteredFiles = new List<KrlfileInfo>();



        private static bool Load()
        {
            bool newFileloaded = false;
            if (_krlModel == null)
            {
                _krlmessage = new MessageHandler();
                _krlModel = new BelneVel.Krl.Parsing.KrlModel(_krlmessage);
            }
            List<string> source = new List<string>();
            // All three searches include subfolders and run outside the try, so an error while
            // listing files reaches the caller.
            source.AddRange(Directory.GetFiles(@"C:\KRC\ROBOTER\KRC", "*.dat", SearchOption.AllDirectories));
            source.AddRange(Directory.GetFiles(@"C:\KRC\ROBOTER\KRC", "*.src", SearchOption.AllDirectories));
            source.AddRange(Directory.GetFiles(@"C:\KRC\ROBOTER\KRC", "*.sub", SearchOption.AllDirectories));
            try
            {
                // An empty registry marks the first pass, so every file found is added without any
                // comparison.
                if (RegisteredFiles.Count == 0)
                {
                    source.ForEach(new Action<string>(AddKrlFile));
                    newFileloaded = true;
                }
                else
                {
                    // Deleted files are dropped first, so the refresh pass below sees only files
                    // that still exist.
                    List<KrlfileInfo> needRemove = RegisteredFiles.Where(f => f.NeedRemove).ToList();
                    foreach (KrlfileInfo krlfileInfo in needRemove)
                    {
                        RemoveKrlFile(krlfileInfo);
                        newFileloaded = true;
                    }
                    // A file is reread when its last write time differs from the time stored when
                    // it was registered or last updated.
                    List<KrlfileInfo> needRefresh = RegisteredFiles.Where(f => f.NeedRefresh).ToList();
                    foreach (KrlfileInfo krlfileInfo in needRefresh)
                    {
                        UpdateKrlFile(krlfileInfo);
                        newFileloaded = true;
                    }
                    IEnumerable<string> registeredfilepath = RegisteredFiles.Select(rf => rf.RealFilePath);
                    // Except compares paths as exact strings, so only paths not yet in the
                    // registry are added.
                    IEnumerable<string> unregisteredfile = source.Except(registeredfilepath);
                    foreach (string newKrlfilePath in unregisteredfile)
                    {
                        AddKrlFile(newKrlfilePath);
                        newFileloaded = true;
                    }

                }
            }
            catch (Exception e)
            {
                // Reached when adding, removing or rereading a file fails; the pass stops there,
                // files handled before the failure stay in the model, and the flag set so far is
                // returned.
                string somme = e.Message;
            }
            return newFileloaded;
        }
        /// <summary>
        /// Registers one file and hands its text to the model under a virtual path. Extensions are
        /// matched case-insensitively; .dat and .src files keep their own path, while a .sub file
        /// is filed under the .src path, so …\KRC\x.sub is added as …\KRC\x.src.
        /// </summary>
        private static void AddKrlFile(string krlFilePath)
        {
            string realFilePath = krlFilePath;
            string virtualFilePath = krlFilePath;
            string extension = Path.GetExtension(krlFilePath);
            if (extension != null)
            {
                if (extension.Equals(".Dat", StringComparison.InvariantCultureIgnoreCase))
                {
                    virtualFilePath = krlFilePath;
                }
                if (extension.Equals(".Src", StringComparison.InvariantCultureIgnoreCase))
                {
                    virtualFilePath = krlFilePath;
                }
                if (extension.Equals(".Sub", StringComparison.InvariantCultureIgnoreCase))
                {
                    virtualFilePath = Path.ChangeExtension(krlFilePath, "src");
                }
                KrlfileInfo krlfileInfo = new KrlfileInfo(realFilePath, virtualFilePath);
                RegisteredFiles.Add(krlfileInfo);
                _krlModel.AddModulePart(File.ReadAllText(krlfileInfo.RealFilePath), krlfileInfo.VirtualFilePath);
            }
        }
        private static void UpdateKrlFile(KrlfileInfo krlfileInfo)
        {
            krlfileInfo.Update(_krlModel);
        }
        private static void RemoveKrlFile(KrlfileInfo krlfileInfo)
        {
            RegisteredFiles.Remove(krlfileInfo);
            // The module part is replaced with empty text rather than taken out of the model.
            _krlModel.ReplaceModulePart("", krlfileInfo.VirtualFilePath);
        }

        /// <summary>
        /// Reloads under the lock and returns the names of main and global functions; ToList builds
        /// the list before the lock is released.
        /// </summary>
        public static IEnumerable<string> GetAllFunctionsName()
        {
            lock (_loadLock)
            {
                Load();
                IEnumerable<string> fct = _krlModel.GetFunctions().Where(f => f.IsMainfunction || f.Global).Select(f => f.Name).ToList();
                return fct;
            }
        }
        public static IEnumerable<string> GetGlobalVariableName()
        {
            lock (_loadLock)
            {
                Load();
                IEnumerable<Krl.Contexts.ContextDeclaration> allGlobalDeclaration = _krlModel.Modules.SelectMany(module => module.GetGlobalDeclarations());
                // The names are materialised right after the reload.
                // Only ContextId declarations yield names.
                IEnumerable<string> globalVariableNames = allGlobalDeclaration.OfType<Krl.Contexts.ContextId>().Select(v => v.Id.Name).ToList();
                return globalVariableNames;
            }
        }      
        /// <summary>
        /// Trims the name and compares case-insensitively, so " MyFunc " matches "MYFUNC"; null,
        /// empty or whitespace-only input returns false without loading.
        /// </summary>
        public static bool GetFunctionExist (string name)
        {
            if(!string.IsNullOrEmpty(name?.Trim()))
            {
                IEnumerable<string> allFct = GetAllFunctionsName();
                return allFct.Any(fct => fct.Equals(name.Trim(),StringComparison.InvariantCultureIgnoreCase));
            }
            return false;
        }
        /// <summary>
        /// Same matching as GetFunctionExist, applied to the global variable names.
        /// </summary>
        public static bool GetGlobalVariableExist(string name)
        {
            if (!string.IsNullOrEmpty(name?.Trim()))
            {
                IEnumerable<string> allVariables = GetGlobalVariableName();
                return allVariables.Any(var => var.Equals(name.Trim(), StringComparison.InvariantCultureIgnoreCase));
            }
            return false;
        }
        /// <summary>
        /// Tracks one registered file: its path on disk, the path the model knows it by, and when
        /// it was last read.
        /// </summary>
        private class KrlfileInfo
        {
            public string RealFilePath { get; }
            public string VirtualFilePath { get; }
            public DateTime LastRegistered { get; private set; }
            public bool NeedRefresh
            {
                get
                {
                    return this.LastWriteTime != LastRegistered;
                }
            }
            public bool NeedRemove
            {
                get
                {
                    return !File.Exists(this.RealFilePath);
                }
            }

            public KrlfileInfo(string realFilePath, string virtualFilePath)
            {
                this.RealFilePath = realFilePath;
                this.VirtualFilePath = virtualFilePath;
                this.LastRegistered = DateTime.Now;
            }

            /// <summary>
            /// Rereads the whole file, replaces its module part in the model, then stamps the
            /// current time.
            /// </summary>
            public void Update(BelneVel.Krl.Parsing.KrlModel model)
            {
                model.ReplaceModulePart(File.ReadAllText(RealFilePath), VirtualFilePath);
                LastRegistered = DateTime.Now;
            }

            public DateTime LastWriteTime
            {
                get
                {
                    return File.GetLastWriteTime(this.RealFilePath);
                }
            }
        }
    }
}
