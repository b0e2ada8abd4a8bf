/*
 * Checks the rules the production code keeps at its edges: unique names and codes, parsing of the
 * two KRL files that hold the calls, empty productions, trajectory rename and deletion, loading
 * incomplete folders, the X_CodePlc declaration and equation comparison. Eq and Cases build
 * hand-written WopUserCycleEquation.sub and WopUserWorkPath.src text. Tests write this text over a
 * production's generated files and then call RefreshFromSource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.Common.Utils;
using Xunit;

namespace BelneVel.Tests.Part002
{
    public class RuleTests
    {
        const string Sub = "WopUserCycleEquation.sub", Src = "WopUserWorkPath.src";

        /// <summary>
        /// For example, Eq(2, 1001) gives three assignments for element 2: Equation1 =$IN[2],
        /// GlobalEquation =FALSE and CycleCode =1001. Equation2 and Equation3 are left unassigned.
        /// </summary>
        static string Eq(int i, int code, string glob = "FALSE") =>
            $"X_UserCycle_WOP[{i}].Equation1 =$IN[{i}]\nX_UserCycle_WOP[{i}].GlobalEquation ={glob}\nX_UserCycle_WOP[{i}].CycleCode ={code}\n";

        /// <summary>
        /// The lines go between the SWITCH header and the DEFAULT/ENDSWITCH/END footer, so Cases()
        /// yields a SWITCH with no CASE at all.
        /// </summary>
        static string Cases(params string[] lines) => "DEF WopUserWorkPath(CycleCode :IN)\nSWITCH CycleCode\n" + string.Join("\n", lines) + "\nDEFAULT\nENDSWITCH\nEND\n";

        [Fact]
        public void UniqueNamesAndCodes()
        {
            using (var d = new Part002Data())
            {
                var repo = d.Db.ProductionRepository;
                var door = d.Prod("Door", 0);
                // The second Door is expected to be renamed Door1. GetUniqueName must then trim "
                // Door " and answer Door2, and answer 1 for a blank name.
                d.Prod("Door", 0);
                Assert.Equal("Door2", repo.GetUniqueName(" Door "));
                Assert.Equal("1", repo.GetUniqueName("  "));
                // Code 0 means no PLC code. A negative request falls back to 0, and 0 counts as
                // unique although two productions hold it. GetProduction(0) finds none.
                Assert.Equal(0, repo.GetUniquePlcCode(-4));
                Assert.True(repo.IsUniqueCode(0));
                Assert.Null(repo.GetProduction(0));

                // Cycle codes start at 1000, and a request below that is raised to the first free
                // code: 5 gives 1000, and with 1000 and 1001 taken, 900 gives 1002. 0 is refused
                // as a cycle code.
                Assert.Equal(1000, door.AddNewCall(5).CycleCode);
                door.AddNewCall(1001);
                Assert.Equal(1002, door.AddNewCall(900).CycleCode);
                Assert.False(door.IsUniqueCycleCode(0));
            }
        }

        [Fact]
        public void Duplicate_KeepsCallParameters()
        {
            using (var d = new Part002Data())
            {
                var chassis = d.Prod("Chassis", 5);
                var call = chassis.AddNewCall();
                call.Trajectory = chassis.AddNewTrajectory("Seam_B", d.Db.TrajectoryTemplateRepository.DefaultTemplate);
                call.CallParameters = "7, TRUE";
                // The copy's work-path file must call the trajectory with the original parameters
                // in parentheses.
                var copy = d.Db.ProductionRepository.Duplicate("Copy", 6, new OptionProductionCopy(chassis, true, true));
                Assert.Contains("Seam_B (7, TRUE)", d.Read(copy, Src));
            }
        }

        [Fact]
        public void Parse_JoinsBothFiles_AndReportsErrors()
        {
            using (var d = new Part002Data())
            {
                var door = d.Prod();
                door.AddNewTrajectory("Path1", d.Db.TrajectoryTemplateRepository.DefaultTemplate);
                // call 1: both files; call 2: equation only; CASE 1005: no equation, unknown module
                d.Write(door, Sub, "DEF WopUserCycleEquation()\n" + Eq(1, 1000, "X_UserCycle_WOP[1].Equation1 OR X_UserCycle_WOP[1].Equation2") + Eq(2, 1001) + "x_usercycle_wop[2].Equation2 =TRUE\n" + "END\n");
                // path1(3) must match Path1 whatever the case, with parameters 3 and the comment
                // dropped. CASE 7X is not a number, so it and its Path1() line give no call and no
                // parse error.
                d.Write(door, Src, Cases("CASE 1005", "Ghost()", "CASE 1000", "path1(3) ; comment", "CASE 7X", "Path1()"));
                door.RefreshFromSource();
                // The calls join both files. 1000 has both parts, 1001 has an equation but no
                // trajectory, and 1005, first in the .src file but with no equation, comes last
                // with FALSE equations.
                Assert.Equal(new[] { "1000 Path1 3 Condition1 OR Condition2 $IN[1]", "1001   FALSE $IN[2]", "1005 Ghost  FALSE FALSE" },
                    door.Calls.Select(c => $"{c.CycleCode} {c.Trajectory?.Name} {c.CallParameters} {c.Equation.GlobalEquation} {c.Equation.Equation1}"));
                Assert.IsType<LostTrajectory>(door.Calls[2].Trajectory);
                // An unknown module gives a LostTrajectory and a warning, not a parse error.
                // Adding a trajectory named Ghost is expected to relink the call at once and clear
                // the warning.
                Assert.True(door.HasWarning);
                Assert.False(door.HasParseErrors);
                door.AddNewTrajectory("Ghost", d.Db.TrajectoryTemplateRepository.DefaultTemplate);
                Assert.IsType<Trajectory>(door.Calls[2].Trajectory);
                Assert.False(door.HasWarning);

                // a global equation naming another call, an element assigned twice, a cycle code used twice
                d.Write(door, Sub, Eq(1, 1000, "X_UserCycle_WOP[2].Equation1") + "X_UserCycle_WOP[1].Equation1 =TRUE\n" + Eq(2, 1000));
                d.Write(door, Src, Cases());
                door.RefreshFromSource();
                // Multi Assignments and GlobalEquation give line numbers 0, 3 and 1. For Multi
                // CycleCode, 1 and 2 match the two elements, not their CycleCode lines, 2 and 6.
                Assert.Equal(new[] { "GlobalEquation 1", "Multi Assignments 0", "Multi Assignments 3", "Multi CycleCode 1", "Multi CycleCode 2" },
                    door.ParseErrors.Select(e => e.Type + " " + e.LineNum).OrderBy(t => t));
                // The calls are still built despite the errors: they come out as 1000 and 1001,
                // and the later TRUE assignment wins for Equation1.
                Assert.Equal(new[] { 1000, 1001 }, door.Calls.Select(c => c.CycleCode));
                Assert.Equal("TRUE", door.Calls[0].Equation.Equation1);
                Assert.Contains("    Type: Multi CycleCode:", ProductionParseError.ToString(door.ParseErrors));
            }
        }

        [Fact]
        public void EmptyProduction_HasNoCallAfterSaveAndReload()
        {
            using (var d = new Part002Data())
            {
                var door = d.Prod();
                // A production with no calls still writes a placeholder CASE -1, including after
                // its last call is removed. Parsing that placeholder yields no call, both in
                // memory and after a reload.
                Assert.Contains("CASE -1", d.Read(door, Src));
                door.RemoveCall(door.AddNewCall());
                Assert.Contains("CASE -1", d.Read(door, Src));
                door.RefreshFromSource();
                Assert.Empty(door.Calls);
                Assert.Empty(d.Reload().ProductionRepository.Productions.Single().Calls);
            }
        }

        [Fact]
        public void Trajectories_RenameDeleteSubfolderTemplates()
        {
            using (var d = new Part002Data())
            {
                var door = d.Prod();
                var templates = d.Db.TrajectoryTemplateRepository;
                // Template lookup ignores case, so weld finds Weld.
                var path = door.AddNewTrajectory("Path1", templates.GetTrajectoryTemplate("weld"));
                var call = door.AddNewCall();
                call.Trajectory = path;
                var raised = new List<string>();
                path.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                path.RefreshTemplate();
                Assert.Equal(new[] { "Template" }, raised);
                // Rename moves the .src/.dat pair and renames both module headers. It also
                // rewrites the call in the saved work-path file, as Path2 () since the call has no
                // parameters.
                path.Rename("Path2");
                Assert.False(File.Exists(Path.Combine(door.SourceTrajectoriesFolder, "Path1.src")));
                Assert.Contains("DEF Path2( )", File.ReadAllText(path.SourceFilePath + ".src"));
                Assert.Contains("DEFDAT Path2", File.ReadAllText(path.SourceFilePath + ".dat"));
                Assert.Contains("Path2 ()", d.Read(door, Src));

                // Deleting removes the files and drops the trajectory from the production. The
                // call that used it is unlinked to null, not to a LostTrajectory.
                path.Delete();
                Assert.False(File.Exists(path.SourceFilePath + ".src"));
                Assert.Null(call.Trajectory);
                Assert.Empty(door.Trajectories);

                // A refresh also finds trajectories in subfolders and keeps the subfolder as
                // RelativeFolder. A file with no &PARAM template name gets the default template,
                // as does a lookup of an unknown template name.
                var sub = Directory.CreateDirectory(Path.Combine(door.SourceTrajectoriesFolder, "Sub"));
                File.WriteAllText(Path.Combine(sub.FullName, "Deep.src"), "DEF Deep( )\nEND");
                door.RefreshFromSource();
                var deep = door.Trajectories.Single();
                Assert.Equal(("Deep", "Sub"), (deep.Name, deep.RelativeFolder));
                Assert.Same(templates.DefaultTemplate, deep.Template);
                Assert.Same(templates.DefaultTemplate, templates.GetTrajectoryTemplate("Nothing"));
                // Templates are read only from the top of TrajectoriesTemplates, so Nested in a
                // subfolder is not listed after Load.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(d.Folder, "TrajectoriesTemplates", "Sub")).FullName, "Nested.src"), "DEF Nested( )\nEND");
                templates.Load();
                Assert.Equal(new[] { "Weld" }, templates.Templates.Select(t => t.Name));
                Assert.Throws<ArgumentException>(() => sub.FullName.GetRelativePath(door.SourceFolder));

                // With no DefaultTemplatePath, the default template's content is a bare DEF/END
                // and DEFDAT with the given name. Once the path names Weld.src, the content comes
                // from that file, renamed to Bare and tagged WOPTEMPLATENAME = Empty.
                templates.GetTemplateContents(templates.DefaultTemplate, "Bare", out var src, out var dat);
                Assert.Equal("DEF Bare () \n\n END\n", src.Replace("\r", ""));
                Assert.StartsWith("DEFDAT Bare ()", dat);
                d.Db.DefaultTemplatePath = Path.Combine(d.Folder, "TrajectoriesTemplates", "Weld.src");
                templates.GetTemplateContents(templates.DefaultTemplate, "Bare", out src, out dat);
                Assert.Contains("&PARAM WOPTEMPLATENAME = Empty", src);
                Assert.Contains("DEF Bare( )", src);
            }
        }

        [Fact]
        public void Store_LoadSkipsIncompleteAndDropsDeletedFolders()
        {
            using (var d = new Part002Data())
            {
                var door = d.Prod();
                var gate = d.Prod("Gate", 6);
                // Without its WopUserWorkPath.src, Gate is left out when the store loads.
                File.Delete(Path.Combine(gate.SourceFolder, Src));
                Assert.Equal(new[] { "Door" }, d.Reload().ProductionRepository.Productions.Select(p => p.Name));
                // Loading the same repository again after Door's folder is deleted drops the
                // production it already held in memory.
                Directory.Delete(door.SourceFolder, true);
                d.Db.ProductionRepository.Load();
                Assert.Empty(d.Db.ProductionRepository.Productions);
            }
        }

        [Fact]
        public void CodePlcDeclaration()
        {
            // A DECL of X_CodePlc is rewritten as GLOBAL INT with the new value, and the trailing
            // comment is kept. Reading accepts the DECL form and its negative value, -3, and
            // returns false when there is no declaration.
            Assert.Equal("DEFDAT P\nGLOBAL INT X_CodePlc=7 ;line\nENDDAT",
                KrlHelpers.AddOrChangeCodePLCWopUserParamsKrl("DEFDAT P\nDECL INT X_CodePlc = -3 ;line\nENDDAT", 7).Replace("\r", ""));
            Assert.True(KrlHelpers.GetCodePLCWopUserParamsKrl("DEFDAT P\nDECL INT X_CodePlc = -3\nENDDAT", out int code));
            Assert.Equal(-3, code);
            Assert.False(KrlHelpers.GetCodePLCWopUserParamsKrl("DEFDAT P\nENDDAT", out code));
            // With a key list on empty text the result is null, unlike the empty string given for
            // a single missing key.
            Assert.Null(KrlHelpers.GetParamAttributes("", new[] { "X" }));
        }

        [Fact]
        public void Equation_CompareAndPreCompile()
        {
            // Pre-compiling lowercases the text and puts each ConditionN's equation in
            // parentheses, so Condition1 AND Condition2 becomes (a or b) and (c). Equality ignores
            // case, so an all-FALSE equation in mixed case equals Equation.Empty.
            var eq = new Equation { Equation1 = "A OR B", Equation2 = "c", Equation3 = "FALSE", GlobalEquation = "Condition1 AND Condition2" };
            Assert.Equal("(a or b) and (c)", eq.GetGlobalEquationPreCompile());
            Assert.True(Equation.Empty == new Equation { Equation1 = "false", Equation2 = "FALSE", Equation3 = "FALSE", GlobalEquation = "False" });
            Assert.True(Equation.Empty != eq);
        }
    }
}
