/*
 * Models one production stored as a folder under the data folder's "Productions" directory,
 * holding a PLC code, trajectory files under "Working Paths", and an ordered list of calls that
 * link cycle codes to trajectories. Load builds an instance from a folder name, and
 * RefreshFromSource reads WopUserParams.dat, scans the trajectory files, then parses
 * WopUserCycleEquation.sub and WopUserWorkPath.src and merges them by cycle code into calls,
 * recording parse errors. AddNewCall, RemoveCall and Delete regenerate those two files through
 * Save, which clears the recorded errors. Adds, removes and clears on the call collection go
 * through DataBase.Invoke, while changes to the trajectory list do not. ProductionParseError holds
 * one parse problem and formats a grouped report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using BelneVel.WopCore.Common.Utils;

namespace BelneVel.WopCore.Common.Production
{
    [Serializable]
    public class Production : NotifyPropertyChanged
    {
        /// <summary>
        /// Owning DataProduction. It supplies the data and RAM folders, the production, template
        /// and global trajectory repositories, and the Invoke used for collection changes and
        /// HasWarning notifications.
        /// </summary>
        private DataProduction dataBase;

        private int codeplc = 0;

        private string name;
        /// <summary>
        /// Private mutable lists. The constructor wraps them in read-only collections, so outside
        /// code sees their changes but can only alter them through this class's methods.
        /// </summary>
        private ObservableCollection<Call> calls;
        private ObservableCollection<Trajectory> trajectories;
        // Status
        private bool isLoaded = false;

        /// <summary>
        /// Leaves Name unset. Every folder path below derives from Name, so Load assigns it before
        /// anything touches the disk.
        /// </summary>
        internal Production(DataProduction dataBase)
        {
            this.dataBase = dataBase;
            trajectories = new ObservableCollection<Trajectory>();
            Trajectories = new ReadOnlyObservableCollection<Trajectory>(trajectories);
            calls = new ObservableCollection<Call>();
            Calls = new ReadOnlyObservableCollection<Call>(calls);
        }


        public DataProduction DataBase
        {
            get { return dataBase; }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    FirePropertyChanged("Name");
                }
            }
        }

        public int CodePLC
        {
            get { return codeplc; }
            set
            {
                if (codeplc != value)
                {
                    codeplc = value;
                    FirePropertyChanged("CodePLC");
                }
            }
        }

        public ReadOnlyObservableCollection<Call> Calls { get; private set; }

        public ReadOnlyObservableCollection<Trajectory> Trajectories { get; private set; }

        public bool IsLoaded
        {
            get { return isLoaded; }
            set
            {
                if (isLoaded != value)
                {
                    isLoaded = value;
                    FirePropertyChanged("IsLoaded");
                }
            }
        }

        /// <summary>
        /// Built from the data folder and Name. For example, a DataFolder of "D:\Data" and a Name
        /// of "P1" give "D:\Data\Productions\P1".
        /// </summary>
        public string SourceFolder
        {
            get
            {
                return Path.Combine(DataBase.DataFolder, "Productions", Name);
            }
        }

        public string SourceTrajectoriesFolder
        {
            get
            {
                return Path.Combine(SourceFolder, "Working Paths");
            }
        }

        /// <summary>
        /// Does not depend on Name, so every production of the same DataProduction returns the same
        /// path under RamFolder.
        /// </summary>
        public string KrcFolder
        {
            get
            {
                return Path.Combine(DataBase.RamFolder, @"R1\TP\WOPCore\User\Production");
            }
        }


        /// <summary>
        /// Takes the first free cycle code at or above the request and adds the call. Save then
        /// rewrites both KRL files so the new call is on disk at once. With 1000 and 1001 already
        /// used, the default request yields 1002.
        /// </summary>
        public Call AddNewCall(int numCodeCycle = 1000)
        {

            Call call = new Call(this);
            call.CycleCode = GetUniqueCycleCode(numCodeCycle);
            DataBase.Invoke(() => calls.Add(call));
            Save();
            return call;
        }


        /// <summary>
        /// Runs only when at least one call exists. Save then rewrites the KRL files even if
        /// deletecall was not in the list.
        /// </summary>
        public void RemoveCall(Call deletecall)
        {

            if (calls.Any())
            {
                DataBase.Invoke(() => calls.Remove(deletecall));

                Save();
            }
        }

        /// <summary>
        /// Same as AddNewCall but without Save, so UpdateCalls can rebuild calls from the KRL files
        /// without writing those files back during the rebuild.
        /// </summary>
        internal Call AddExistingCall(int numCodeCycle = 1000)
        {

            Call call = new Call(this);
            call.CycleCode = GetUniqueCycleCode(numCodeCycle);
            DataBase.Invoke(() => calls.Add(call));
            return call;
        }

        /// <summary>
        /// Zero and negative codes are never unique. Any other code is unique when no current call
        /// holds it.
        /// </summary>
        public bool IsUniqueCycleCode(int cycleCode)
        {
            if (cycleCode <= 0) return false;

            if (calls.Any())
            {
                return !Calls.Any(p => p.CycleCode == cycleCode);
            }
            return true;
        }

        /// <summary>
        /// Raises any request below 1000 to 1000, then steps up by one until IsUniqueCycleCode
        /// accepts the code. A request of 5 with 1000 taken and 1001 free returns 1001.
        /// </summary>
        public int GetUniqueCycleCode(int plcCode = 1000)
        {
            int code = plcCode;
            if (code < 1000) code = 1000;
            while (!IsUniqueCycleCode(code))
            {
                code++;
            }
            return code;
        }

        /// <summary>
        /// A newly added trajectory may carry the name a call could not resolve earlier, so lost
        /// call targets are re-resolved whenever any exist.
        /// </summary>
        public void Add(Trajectory trajectory)
        {
            trajectories.Add(trajectory);
            trajectory.RefreshTemplate();

            if (HasLostTrajectoriesCalled) UpdateLostAffectation();
        }

        /// <summary>
        /// Gets the .src and .dat text from the template repository for this name. Each file is
        /// written only when its text is non-empty, and WriteAllText replaces any existing file of
        /// the same name. The trajectory is then loaded from the .src path and registered through
        /// Add.
        /// </summary>
        public Trajectory AddNewTrajectory(string name, TrajectoryTemplate template)
        {
            string src = null;
            string dat = null;
            DataBase.TrajectoryTemplateRepository.GetTemplateContents(template, name, out src, out dat);

            string folder = Path.Combine(SourceFolder, "Working Paths");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (!string.IsNullOrEmpty(src))
            {
                File.WriteAllText(Path.Combine(folder, name + ".src"), src);
            }
            if (!string.IsNullOrEmpty(dat))
            {
                File.WriteAllText(Path.Combine(folder, name + ".dat"), dat);
            }

            var trajectory = Trajectory.LoadExistingTrajectory(Path.Combine(folder, name + ".src"), this);
            Add(trajectory);
            return trajectory;
        }

        /// <summary>
        /// Copies the .src file, and the .dat only when the .src exists, into this production's
        /// same relative folder, the module taking the new name. File.Copy throws if the target name
        /// already exists.
        /// </summary>
        public Trajectory Import(Trajectory trajectorySource, string newName = null)
        {
            Trajectory trajectory = new Trajectory(this);
            trajectory.Name = String.IsNullOrEmpty(newName) ? trajectorySource.Name : newName;
            trajectory.RelativeFolder = trajectorySource.RelativeFolder;
            trajectory.Template = trajectorySource.Template;

            // The target folder keeps the source's relative subfolder under this production's
            // "Working Paths", and is created when absent.
            string folder = Path.Combine(SourceFolder, "Working Paths", trajectory.RelativeFolder);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            if (File.Exists(trajectorySource.SourceFilePath + ".src"))
            {
                // The copy is made first and then rewritten in place with the new module name, so
                // the source trajectory's files stay unchanged.
                File.Copy(trajectorySource.SourceFilePath + ".src", trajectory.SourceFilePath + ".src");
                File.WriteAllText(trajectory.SourceFilePath + ".src", KrlHelpers.RenameModuleSrc(File.ReadAllText(trajectory.SourceFilePath + ".src"), trajectory.Name));

                if (File.Exists(trajectorySource.SourceFilePath + ".dat"))
                {
                    File.Copy(trajectorySource.SourceFilePath + ".dat", trajectory.SourceFilePath + ".dat");
                    File.WriteAllText(trajectory.SourceFilePath + ".dat", KrlHelpers.RenameModuleDat(File.ReadAllText(trajectory.SourceFilePath + ".dat"), trajectory.Name));
                }
            }

            // The trajectory is registered even when the source had no .src file to copy.
            Add(trajectory);

            return trajectory;
        }

        /// <summary>
        /// Mirrors Import: the .dat is deleted only when the .src exists. The trajectory leaves the
        /// list whether or not files were found. With withCleanCalls false, calls keep pointing at
        /// the removed trajectory and Save is not run.
        /// </summary>
        public void Delete(Trajectory trajectory, bool withCleanCalls = true)
        {
            if (File.Exists(trajectory.SourceFilePath + ".src"))
            {
                File.Delete(trajectory.SourceFilePath + ".src");

                if (File.Exists(trajectory.SourceFilePath + ".dat"))
                {
                    File.Delete(trajectory.SourceFilePath + ".dat");
                }
            }

            trajectories.Remove(trajectory);

            if (withCleanCalls)
            {
                foreach (var call in calls)
                {
                    if (call.Trajectory == trajectory) call.Trajectory = null;
                }

                Save();
            }
        }

        public bool IsCalledTrajectory(TrajectoryBase trajectory)
        {
            return calls.Any(call => call.Trajectory == trajectory);
        }

        /// <summary>
        /// True when a call targets the trajectory or it is in this production's own list. A global
        /// trajectory can therefore count as used only through a call.
        /// </summary>
        public bool IsUsedTrajectory(TrajectoryBase trajectory)
        {
            return IsCalledTrajectory(trajectory) || trajectories.Contains<TrajectoryBase>(trajectory);
        }

        /// <summary>
        /// A call holds a LostTrajectory when FindTrajectoryBase found its module name neither
        /// locally nor in the global repository.
        /// </summary>
        public bool HasLostTrajectoriesCalled
        {
            get
            {
                return calls.Any(call => call.Trajectory is LostTrajectory);
            }
        }

        /// <summary>
        /// Computed with no backing field, so UpdateCalls, Save and UpdateLostAffectation raise its
        /// change notification explicitly.
        /// </summary>
        public bool HasWarning
        {
            get { return HasLostTrajectoriesCalled || HasParseErrors; }
        }

        /// <summary>
        /// Set by UpdateCalls from parsing the KRL files. Save sets it to null because the
        /// regenerated files then come from the in-memory calls.
        /// </summary>
        public ProductionParseError[] ParseErrors { get; private set; }

        public bool HasParseErrors
        {
            get { return ParseErrors != null && ParseErrors.Any(); }
        }

        /// <summary>
        /// Skipped when the name is unchanged or the repository reports it taken. The whole
        /// production folder is moved, and Name changes only once the destination folder exists,
        /// which keeps SourceFolder pointing at the moved folder.
        /// </summary>
        public void Rename(string newName)
        {
            if (!Name.Equals(newName) && DataBase.ProductionRepository.IsUniqueName(newName))
            {
                var dirInfo = new DirectoryInfo(SourceFolder);
                string dest = Path.Combine(DataBase.DataFolder, "Productions", newName);
                dirInfo.MoveTo(dest);
                if (Directory.Exists(dest))
                {
                    Name = newName;
                }
            }
        }

        /// <summary>
        /// The code changes only when it differs and the repository reports it unique.
        /// WopUserParams.dat is rewritten in every case with the current CodePLC. For example, a
        /// taken code leaves CodePLC as it was and writes that old value back.
        /// </summary>
        public void Recode(int newCode)
        {
            if (CodePLC != newCode && DataBase.ProductionRepository.IsUniqueCode(newCode))
            {
                CodePLC = newCode;
            }

            string FullContentKrl = KrlHelpers.GetWopUserParamsKrl(DataBase, this);
            string content = KrlHelpers.AddOrChangeCodePLCWopUserParamsKrl(FullContentKrl, CodePLC);
            File.WriteAllText(Path.Combine(SourceFolder, "WopUserParams.dat"), content);
        }

        /// <summary>
        /// Zero counts as a valid production code here, whereas IsUniqueCycleCode rejects zero for
        /// cycle codes.
        /// </summary>
        public static bool IsValidCode(int code)
        {
            return code >= 0;
        }

        /// <summary>
        /// Deletes the top-level .src and .dat files and every subfolder recursively. Other
        /// top-level files stay, and the folder is created if it is missing. The Trajectories list
        /// and calls are not touched.
        /// </summary>
        public void CleanWorkingTrajectories()
        {
            var workingPathsFolder = new DirectoryInfo(Path.Combine(SourceFolder, "Working Paths"));

            if (workingPathsFolder.Exists)
            {
                foreach (FileInfo srcFile in workingPathsFolder.GetFiles("*.src"))
                {
                    srcFile.Delete();
                }

                foreach (FileInfo datFile in workingPathsFolder.GetFiles("*.dat"))
                {
                    datFile.Delete();
                }

                foreach (DirectoryInfo subfolder in workingPathsFolder.GetDirectories("*.*"))
                {
                    subfolder.Delete(true);
                }
            }
            else
            {
                workingPathsFolder.Create();
            }
        }

        /// <summary>
        /// Emits each call's user-cycle lines in collection order, each block followed by an empty
        /// line.
        /// </summary>
        public string[] UserCyclesToKrl()
        {
            List<string> Lines = new List<string>();

            foreach (Call call in calls)
                {
                    Lines.AddRange(call.UserCycleToKrl());
                    Lines.Add("");
                }

            return Lines.ToArray();
        }

        /// <summary>
        /// Each call becomes a CASE line and a module line. For example, cycle 1001 calling "Weld1"
        /// with parameters "1,2" gives "  CASE 1001", "    Weld1 (1,2) " and "". With no calls,
        /// only "CASE -1" is returned.
        /// </summary>
        public string[] CallsToKrl()
        {
            List<string> Lines = new List<string>();

            if (calls != null && calls.Count > 0)
            {
                foreach (var call in calls)
                {
                    string stcall = "";
                    stcall += "  CASE {0}" + Environment.NewLine;
                    stcall += "    {1} " + Environment.NewLine;

                    // A call with no trajectory gets a single space, so its module line holds only
                    // spaces. That line survives the split below because it is not empty.
                    string modulcalled = (call.Trajectory == null) ? " " : call.Trajectory.Name + " (" + call.CallParameters + ")";

                    string caseval = string.Format(stcall, call.CycleCode.ToString(), modulcalled);

                    // Splitting on both newline characters with RemoveEmptyEntries drops the empty
                    // piece between CR and LF and the empty piece after the final newline.
                    Lines.AddRange(caseval.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                    Lines.Add("");
                }
            }
            else
            {
                Lines.Add("CASE -1");
            }

            return Lines.ToArray();
        }

        /// <summary>
        /// Only the last segment of folderPath is used, as Name. Every read goes through
        /// SourceFolder, so the folder must lie under DataFolder\Productions.
        /// </summary>
        public static Production Load(string folderPath, DataProduction dataBase)
        {
            Production production = new Production(dataBase);
            production.Name = Path.GetFileName(folderPath);

            production.RefreshFromSource();

            return production;
        }

        /// <summary>
        /// Trajectories are loaded before the calls because UpdateCalls resolves each called module
        /// name against Trajectories. File.ReadAllText throws if either KRL file is missing.
        /// </summary>
        public void RefreshFromSource()
        {
            RefreshCodePlcFromSource();
            RefreshTrajectoriesSource();

            string ctlcyclefile = Path.Combine(SourceFolder, "WopUserCycleEquation.sub");
            string workpathfile = Path.Combine(SourceFolder, "WopUserWorkPath.src");
            UpdateCalls(File.ReadAllText(ctlcyclefile), File.ReadAllText(workpathfile));
        }

        /// <summary>
        /// The out value from the helper replaces CodePLC, which raises a change notification only
        /// when the value differs.
        /// </summary>
        public void RefreshCodePlcFromSource()
        {
            string srcuserparamspath = Path.Combine(SourceFolder, "WopUserParams.dat");
            string FullContentKrl = File.ReadAllText(srcuserparamspath);
            int codeplc= 0;

            KrlHelpers.GetCodePLCWopUserParamsKrl(FullContentKrl, out codeplc);
            CodePLC = codeplc;
        }

        /// <summary>
        /// Clears the list and then loads every .src found under "Working Paths", including
        /// subfolders.
        /// </summary>
        private void RefreshTrajectoriesSource()
        {
            trajectories.Clear();

            List<string> LoadedFiles = Trajectories.Select(t => t.SourceFilePath + ".src").ToList();

            string folder = Path.Combine(SourceFolder, "Working Paths");
            if (Directory.Exists(folder))
            {
                var filesSrc = Directory.GetFiles(folder, "*.src", SearchOption.AllDirectories);

                List<string> missingfiles = filesSrc.Except(LoadedFiles, StringComparer.InvariantCultureIgnoreCase).ToList();
                List<string> removedfiles = LoadedFiles.Except(filesSrc, StringComparer.InvariantCultureIgnoreCase).ToList();

                if (missingfiles != null && missingfiles.Any())
                {
                    foreach (string missingfile in missingfiles)
                    {
                        try
                        {
                            // A file that throws while loading is left out of the list, and
                            // loading continues with the next file.
                            Trajectory trajectoryAdded = Trajectory.LoadExistingTrajectory(missingfile, this);
                            Add(trajectoryAdded);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (removedfiles != null && removedfiles.Any())
                {
                    foreach (string removedfile in removedfiles)
                    {
                        string removedModul = Path.ChangeExtension(removedfile, null);
                        Trajectory removedTrajectory = trajectories.SingleOrDefault(t => t.KrcModulPath.Equals(removedModul, StringComparison.InvariantCultureIgnoreCase));
                        if (removedTrajectory != null) trajectories.Remove(removedTrajectory);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds calls from the equation file and the work-path file, matched by cycle code and
        /// ordered by Index. Duplicate cycle codes in either file are recorded as errors but still
        /// processed.
        /// </summary>
        private void UpdateCalls(string cycleEquationKrl, string workPathKrl)
        {
            DataBase.Invoke(() => calls.Clear());

            List<ProductionParseError> callErrors = new List<ProductionParseError>();
            // WopUserCycleEquation
            List<StrUserCycleWop> UpdateCallsDivision = KrlHelpers.ParseUserCycleEquationKrl(cycleEquationKrl, callErrors).ToList();

            List<IGrouping<int, StrUserCycleWop>> errorDivCycles = UpdateCallsDivision.GroupBy(callOfEq => callOfEq.CodeCycle).ToList();
            foreach (var groupError in errorDivCycles)
            {
                if (groupError.Count() > 1)
                {
                    groupError.ToList().ForEach(item => callErrors.Add(new ProductionParseError { Target = "WopUserCycleEquation", Type = "Multi CycleCode", Text = string.Format("CycleCode {0}", item.CodeCycle), LineNum = item.Index + 1 }));
                }
            }

            // WopUserWorkPath
            List<CallModuleStatement> UpdateCallsTrajectories = KrlHelpers.ParseUserWorkPathKrl(workPathKrl, callErrors).ToList(); ;

            // V2.2.1 Verifier erreurs sur double cas
            var errorTrajCycles = UpdateCallsTrajectories.GroupBy(callOfTraj => callOfTraj.CodeCycle).ToList();
            foreach (var groupError in errorTrajCycles)
            {
                if (groupError.Count() > 1)
                {
                    groupError.ToList().ForEach(item => callErrors.Add(new ProductionParseError { Target = "WopUserWorkPath", Type = "Multi CycleCode", Text = string.Format("CASE {0}", item.CodeCycle), LineNum = item.NumLine }));
                }
            }

            // An inner join on cycle code. Duplicates multiply here: two equation entries and two
            // CASE entries for 1005 produce four joints.
            var JoinCodeCycleEqual = UpdateCallsDivision.Join(UpdateCallsTrajectories, callOfEq => callOfEq.CodeCycle, callOfTraj => callOfTraj.CodeCycle, (callOfEq, callOfTraj) => new CallJoint
            {
                Index = callOfEq.Index,
                CodeCycle = callOfEq.CodeCycle,
                Equation1 = callOfEq.Equation1,
                Equation2 = callOfEq.Equation2,
                Equation3 = callOfEq.Equation3,
                GlobalEquation = callOfEq.GlobalEquation,
                ModuleCalled = callOfTraj.ModuleCalled,
                ModuleParameters = callOfTraj.ModuleParameters
            });

            // Equations whose code has no CASE become calls with an empty module name, which
            // FindTrajectoryBase resolves to null.
            var MissingEquationForCall = UpdateCallsDivision.Where(callOfEq => !JoinCodeCycleEqual.Any(joinEqual => joinEqual.CodeCycle.Equals(callOfEq.CodeCycle))).Select(callOfEq => new CallJoint
            {
                Index = callOfEq.Index,
                CodeCycle = callOfEq.CodeCycle,
                Equation1 = callOfEq.Equation1,
                Equation2 = callOfEq.Equation2,
                Equation3 = callOfEq.Equation3,
                GlobalEquation = callOfEq.GlobalEquation,
                ModuleCalled = "",
                ModuleParameters = ""
            });

            // CASE entries with no equation get all four equations set to "FALSE" and Index 1000
            // plus their line number. They therefore sort after equation entries whose Index is
            // below 1000.
            var MissingCallForEquation = UpdateCallsTrajectories.Where(callOfTraj => !JoinCodeCycleEqual.Any(joinEqual => joinEqual.CodeCycle.Equals(callOfTraj.CodeCycle))).Select(callOfTraj => new CallJoint
            {
                Index = 1000 + callOfTraj.NumLine,
                CodeCycle = callOfTraj.CodeCycle,
                Equation1 = "FALSE",
                Equation2 = "FALSE",
                Equation3 = "FALSE",
                GlobalEquation = "FALSE",
                ModuleCalled = callOfTraj.ModuleCalled,
                ModuleParameters = callOfTraj.ModuleParameters
            });

            var UnionJoinsNoMissing = JoinCodeCycleEqual.Union(MissingEquationForCall).Union(MissingCallForEquation).OrderBy(joint => joint.Index);

            var ListCycleRead = new List<int>();

            // A joint reuses the call that already holds its code unless that code was already
            // consumed by an earlier joint. Otherwise it takes the call at the matching Position,
            // or a new call. A second joint for 1005 thus gets GetUniqueCycleCode(1005), for
            // example 1006 when that code is free.
            foreach (var callJoint in UnionJoinsNoMissing)
            {
                Call TempCall = calls.SingleOrDefault(callElem => callElem.CycleCode == callJoint.CodeCycle);
                if (TempCall == null || ListCycleRead.Contains(callJoint.CodeCycle))
                {
                    var callAtPosition = calls.SingleOrDefault(callElem => callElem.Position == callJoint.Index);
                    if (callAtPosition == null)
                    {
                        TempCall = AddExistingCall(callJoint.CodeCycle);
                    }
                    else
                    {
                        TempCall = callAtPosition;
                    }
                }

                TempCall.Equation = new Equation {
                    Equation1 = callJoint.Equation1,
                    Equation2 = callJoint.Equation2,
                    Equation3 = callJoint.Equation3,
                    GlobalEquation = callJoint.GlobalEquation,
                };

                // Resolves locally first, then globally, and otherwise as a LostTrajectory. An
                // empty name yields null.
                TempCall.Trajectory = FindTrajectoryBase(callJoint.ModuleCalled);

                TempCall.CallParameters = callJoint.ModuleParameters;

                // Records the code the call actually holds, which may be a shifted code rather
                // than the joint's.
                ListCycleRead.Add(TempCall.CycleCode);
            }


            ParseErrors = callErrors.ToArray();
            DataBase.Invoke(() => FirePropertyChanged("HasWarning"));
        }

        /// <summary>
        /// Matching is case-insensitive at both levels, and a local trajectory wins over a global
        /// one with the same name.
        /// </summary>
        private TrajectoryBase FindTrajectoryBase(string name)
        {
            // try local
            TrajectoryBase trajectory = Trajectories.SingleOrDefault(traj => traj.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (trajectory != null)
            {
                return trajectory;
            }
            else
            {
                // if not found, try global
                GlobalTrajectory globalTrajectory = DataBase.GlobalRepository.Trajectories.SingleOrDefault(traj => traj.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                if (globalTrajectory != null)
                {
                    return globalTrajectory;
                }
                else
                {
                    if (!string.IsNullOrEmpty(name)) return new LostTrajectory(name);
                    else return null;
                }
            }
        }

        /// <summary>
        /// Regenerates both KRL files from the current calls, overwriting them. After this,
        /// HasWarning reflects only lost call targets.
        /// </summary>
        public void Save()
        {
            string ctlcyclefile = KrlHelpers.GenerateWopUserCycleEquationKrl(this);
            File.WriteAllText(Path.Combine(SourceFolder, "WopUserCycleEquation.sub"), ctlcyclefile);

            string workpathfile = KrlHelpers.GenerateWopUserWorkPathKrl(this);
            File.WriteAllText(Path.Combine(SourceFolder, "WopUserWorkPath.src"), workpathfile);

            ParseErrors = null;
            DataBase.Invoke(() => FirePropertyChanged("HasWarning"));
        }

        /// <summary>
        /// Each lost call is looked up again by its name. A name still not found produces a new
        /// LostTrajectory, and a now-empty name produces null.
        /// </summary>
        public void UpdateLostAffectation()
        {
            foreach (Call call in Calls)
            {
                if (call.Trajectory is LostTrajectory)
                {
                    call.Trajectory = FindTrajectoryBase((call.Trajectory as LostTrajectory).Name);
                }
            }
            DataBase.Invoke(() => FirePropertyChanged("HasWarning"));
        }
    }

    /// <summary>
    /// One parse problem: the file it belongs to, a category, the offending text and a line number.
    /// </summary>
    public struct ProductionParseError
    {
        public string Target { get; set; }

        public string Type { get; set; }

        public string Text { get; set; }

        public int LineNum { get; set; }

        public static string ToString(IEnumerable<ProductionParseError> errors)
        {
            var builder = new StringBuilder();
            foreach (var target in errors.GroupBy(error => error.Target))
            {
                builder.AppendLine(string.Format("  Target: {0}:", target.Key));
                foreach (var type in target.GroupBy(error => error.Type))
                {
                    builder.AppendLine(string.Format("    Type: {0}:", type.Key));
                    foreach (var text in type.GroupBy(error => error.Text))
                    {
                        var linenums = text.Aggregate("", (cum, cur) => cum + ", " + cur.LineNum.ToString()).TrimStart(',').Trim();
                        builder.AppendLine(string.Format("        {0} Line: {1}", text.Key, linenums));
                    }
                }
            }
            return builder.ToString();
        }
    }
}
