/*
 * Runs the production store end to end against a temporary data folder from Part002Data. Each test
 * creates productions on disk, changes their calls and trajectories, and checks both the objects
 * and the KRL files they write. Many checks then reload from disk to show the state was persisted.
 * Tests share nothing, since each builds and disposes its own folder. Within a test the order of
 * steps matters, because later steps reuse productions, trajectories and files saved by earlier
 * ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneVel.WopCore.Common.Production;
using Xunit;

namespace BelneVel.Tests.Part002
{
    public class JobTests
    {
        [Fact]
        public void ProductionStore_CreateRefuseDuplicateDeleteLoad()
        {
            using (var d = new Part002Data())
            {
                var repo = d.Db.ProductionRepository;
                // A new production is expected to write its three KRL module files and an empty
                // trajectory folder, and to start with no calls.
                var door = d.Prod("Door", 5);
                Assert.True(new[] { "WopUserCycleEquation.sub", "WopUserWorkPath.src", "WopUserParams.dat" }.All(f => File.Exists(Path.Combine(door.SourceFolder, f))));
                Assert.True(Directory.Exists(door.SourceTrajectoriesFolder));
                Assert.Empty(door.Calls);
                // "door" differs from the existing "Door" only in case, so the name counts as
                // taken. The store is expected to append 1, giving door1, and to move the taken
                // PLC code 5 to the next value, 6.
                var other = d.Prod("door", 5);
                Assert.Equal(("door1", 6), (other.Name, other.CodePLC));

                var weld = d.Db.TrajectoryTemplateRepository.GetTrajectoryTemplate("Weld");
                var path = door.AddNewTrajectory("Path1", weld);
                var call = door.AddNewCall();
                call.Trajectory = path;
                // Condition1 in the global equation stands for this call's own Equation1, as the
                // expected .sub text in the KRL test shows.
                call.Equation = new Equation { Equation1 = "$IN[1]", Equation2 = "FALSE", Equation3 = "FALSE", GlobalEquation = "Condition1" };
                door.Save();

                // With both copy flags true, the copy is expected to carry the call and the
                // trajectory. The copied call must point at the copy's own trajectory
                // (Assert.Same), not at Door's. The copy's params file must hold the new code 7,
                // and its first call keeps cycle code 1000.
                var full = repo.Duplicate("Full", 7, new OptionProductionCopy(door, true, true));
                var copied = full.Calls.Single();
                Assert.Equal(("$IN[1]", "Path1", 1000), (copied.Equation.Equation1, copied.Trajectory.Name, copied.CycleCode));
                Assert.Same(full.Trajectories.Single(), copied.Trajectory);
                Assert.True(File.Exists(Path.Combine(full.SourceTrajectoriesFolder, "Path1.src")));
                Assert.Contains("X_CodePlc=7", d.Read(full, "WopUserParams.dat"));

                // With both flags false, neither calls nor trajectories are copied.
                var bare = repo.Duplicate("Bare", 8, new OptionProductionCopy(door, false, false));
                Assert.Empty(bare.Calls);
                Assert.Empty(bare.Trajectories);

                // Deleting removes the source folder from disk as well as the entry from the
                // repository.
                repo.Delete(other);
                Assert.False(Directory.Exists(other.SourceFolder));
                Assert.DoesNotContain(other, repo.Productions);

                // A second DataProduction, read only from disk, shows what was persisted. Ordered
                // by PLC code, the deleted door1 (code 6) is gone, and Door's saved call still
                // resolves Path1 and its Weld template.
                var loaded = d.Reload().ProductionRepository.Productions.OrderBy(p => p.CodePLC).ToList();
                Assert.Equal(new[] { "Door:5", "Full:7", "Bare:8" }, loaded.Select(p => p.Name + ":" + p.CodePLC));
                Assert.Equal("Path1", loaded[0].Calls.Single().Trajectory.Name);
                Assert.Equal("Weld", loaded[0].Trajectories.Single().Template.Name);
            }
        }

        [Fact]
        public void ProductionContent_CallsTrajectoriesRenameRecodeRefresh()
        {
            using (var d = new Part002Data())
            {
                var door = d.Prod("Door", 5);
                var other = d.Prod("Other", 6);
                var weld = d.Db.TrajectoryTemplateRepository.Templates.Single();
                // The trajectory is built from the template's .src/.dat pair. Both module headers
                // are renamed to Path1, and the .src gains a &PARAM line naming the template.
                var path = door.AddNewTrajectory("Path1", weld);
                var src = File.ReadAllText(path.SourceFilePath + ".src");
                Assert.Contains("&PARAM WOPTEMPLATENAME = Weld", src);
                Assert.Contains("DEF Path1( )", src);
                Assert.Contains("DEFDAT Path1", File.ReadAllText(path.SourceFilePath + ".dat"));
                Assert.Same(weld, path.Template);

                var first = door.AddNewCall();
                // The first call with no argument gets 1000. Asking for 1000 again, when it is
                // already taken, gives the next free code, 1001.
                var second = door.AddNewCall(1000);
                Assert.Equal((1000, 1001), (first.CycleCode, second.CycleCode));
                first.Trajectory = path;
                first.CallParameters = "1, 2";
                door.RemoveCall(second);
                Assert.Same(first, door.Calls.Single());

                // Import copies another production's trajectory under a new name and rewrites both
                // of its module headers to that name.
                var imported = door.Import(other.AddNewTrajectory("Path2", weld), "Path3");
                Assert.Contains("DEF Path3( )", File.ReadAllText(imported.SourceFilePath + ".src"));
                Assert.Contains("DEFDAT Path3", File.ReadAllText(imported.SourceFilePath + ".dat"));
                Assert.Equal(new[] { "Path1", "Path3" }, door.Trajectories.Select(t => t.Name));

                // Other is already used by another production, and so is code 6 below. Only the
                // final rename to Gate and the final recode to 7 are checked, so the outcome of
                // the clashing first step is left open.
                door.Rename("Other");
                door.Rename("Gate");
                Assert.Equal("Gate", door.Name);
                Assert.True(Directory.Exists(door.SourceFolder));
                door.Recode(6);
                door.Recode(7);
                Assert.Equal(7, door.CodePLC);
                // Recoding rewrites X_CodePlc in WopUserParams.dat as well as changing the
                // property.
                Assert.Contains("X_CodePlc=7", d.Read(door, "WopUserParams.dat"));

                door.Save();
                // RefreshFromSource parses the saved files again. It must rebuild the same single
                // call, with its cycle code, trajectory and parameters, and both trajectories.
                door.RefreshFromSource();
                var call = door.Calls.Single();
                Assert.Equal((1000, "Path1", "1, 2"), (call.CycleCode, call.Trajectory.Name, call.CallParameters));
                Assert.Equal(2, door.Trajectories.Count);
                Assert.False(door.HasWarning);

                // A hand-written work-path file with CASE 1000 twice must give one Multi CycleCode
                // error per CASE line. The following Save rewrites the files and leaves no
                // warning.
                d.Write(door, "WopUserWorkPath.src", "DEF WopUserWorkPath(CycleCode :IN)\nSWITCH CycleCode\nCASE 1000\nPath1()\nCASE 1000\nPath3()\nENDSWITCH\nEND");
                door.RefreshFromSource();
                Assert.True(door.HasParseErrors);
                Assert.Equal(new[] { "CASE 1000", "CASE 1000" }, door.ParseErrors.Where(e => e.Type == "Multi CycleCode").Select(e => e.Text));
                door.Save();
                Assert.False(door.HasWarning);
            }
        }

        [Fact]
        public void KrlFiles_GeneratedForTwoCalls_RenameModules_ParamAttributes()
        {
            using (var d = new Part002Data())
            {
                var door = d.Prod("Door", 5);
                var path = door.AddNewTrajectory("Path1", d.Db.TrajectoryTemplateRepository.Templates.Single());
                var first = door.AddNewCall();
                first.Trajectory = path;
                first.CallParameters = "1, 2";
                // Condition1 AND Condition2 is expected in the .sub file as Equation1 AND
                // Equation2 of the same element, X_UserCycle_WOP[1].
                first.Equation = new Equation { Equation1 = "$IN[1]", Equation2 = "$IN[2]", Equation3 = "FALSE", GlobalEquation = "Condition1 AND Condition2" };
                // This call has no trajectory and default equations, so its element gets FALSE
                // everywhere, a single blank PathName, and an empty CASE 1001 body.
                door.AddNewCall();
                door.Save();

                // Each call becomes one numbered X_UserCycle_WOP element in the .sub file and one
                // CASE in the .src file. Its CallParameters are written in parentheses after the
                // trajectory name.
                Assert.Equal(new[] {
                    "DEF WopUserCycleEquation()", "",
                    "X_UserCycle_WOP[1].Equation1 =$IN[1]", "X_UserCycle_WOP[1].Equation2 =$IN[2]", "X_UserCycle_WOP[1].Equation3 =FALSE",
                    "X_UserCycle_WOP[1].GlobalEquation =X_UserCycle_WOP[1].Equation1 AND X_UserCycle_WOP[1].Equation2",
                    "X_UserCycle_WOP[1].CycleCode =1000", "X_UserCycle_WOP[1].PathName[]=\"Path1\"", "",
                    "X_UserCycle_WOP[2].Equation1 =FALSE", "X_UserCycle_WOP[2].Equation2 =FALSE", "X_UserCycle_WOP[2].Equation3 =FALSE",
                    "X_UserCycle_WOP[2].GlobalEquation =FALSE", "X_UserCycle_WOP[2].CycleCode =1001", "X_UserCycle_WOP[2].PathName[]=\" \"", "", "",
                    "END", "" }, d.Read(door, "WopUserCycleEquation.sub").SplitLines());
                Assert.Equal(new[] {
                    "DEF WopUserWorkPath(CycleCode :IN)", "INT CycleCode", "SWITCH CycleCode",
                    "  CASE 1000", "    Path1 (1, 2) ", "", "  CASE 1001", "      ", "",
                    "DEFAULT", "ENDSWITCH", "END", "" }, d.Read(door, "WopUserWorkPath.src").SplitLines());
                // The params module declares the PLC code given at creation, 5, as a GLOBAL INT.
                Assert.Equal(new[] { "DEFDAT WopUserParams PUBLIC", "GLOBAL INT X_CodePlc=5", "ENDDAT" }, d.Read(door, "WopUserParams.dat").SplitLines());

                // After a reload, GlobalEquation comes back in its Condition form. The empty call
                // has no trajectory and empty parameters.
                var back = d.Reload().ProductionRepository.GetProduction("Door").Calls;
                Assert.Equal(new[] { "1000 Path1 (1, 2) Condition1 AND Condition2 $IN[2]", "1001  () FALSE FALSE" },
                    back.Select(c => $"{c.CycleCode} {c.Trajectory?.Name} ({c.CallParameters}) {c.Equation.GlobalEquation} {c.Equation.Equation2}"));

                // The rename helpers change only the module name after DEF or DEFDAT and keep the
                // &ACCESS line and the rest of the header.
                Assert.Equal("&ACCESS RVP\nDEF Path9( )\nEND", KrlHelpers.RenameModuleSrc("&ACCESS RVP\nDEF Weld( )\nEND", "Path9"));
                Assert.Equal("DEFDAT Path9 PUBLIC\nENDDAT", KrlHelpers.RenameModuleDat("DEFDAT Weld PUBLIC\nENDDAT", "Path9"));

                // The &PARAM line is inserted right after &ACCESS when the key is missing. A
                // second call with the same key changes its value instead of adding a line.
                var krl = KrlHelpers.AddOrChangeParamAttributes("&ACCESS RVP\nDEF Weld( )\nEND", new KeyValuePair<string, string>("WOPTEMPLATENAME", "Weld"));
                Assert.Equal(new[] { "&ACCESS RVP", "&PARAM WOPTEMPLATENAME = Weld", "DEF Weld( )", "END" }, krl.SplitLines());
                krl = KrlHelpers.AddOrChangeParamAttributes(krl, new Dictionary<string, string> { { "WOPTEMPLATENAME", "Spot" }, { "SPEED", "50" } });
                Assert.Equal("Spot", KrlHelpers.GetParamAttributes(krl, "WOPTEMPLATENAME"));
                // With several keys, GetParamAttributes returns a dictionary. With one key it
                // returns the value itself, and an empty string once the key has been removed.
                Assert.Equal("50", KrlHelpers.GetParamAttributes(krl, "SPEED", "WOPTEMPLATENAME")["SPEED"]);
                krl = KrlHelpers.RemoveParamAttributes(krl, "SPEED");
                Assert.Equal(new[] { "&ACCESS RVP", "&PARAM WOPTEMPLATENAME = Spot", "DEF Weld( )", "END" }, krl.SplitLines());
                Assert.Equal("", KrlHelpers.GetParamAttributes(krl, "SPEED"));
            }
        }

        [Fact]
        public void Validation_NamesAndCodes()
        {
            using (var d = new Part002Data())
            {
                var door = d.Prod("Door", 5);
                door.AddNewTrajectory("Path1", d.Db.TrajectoryTemplateRepository.DefaultTemplate);
                // Validators return message keys, and an empty result means the value is accepted.
                // CON is passed as a reserved name and matched without regard to case, so con is
                // refused.
                IEnumerable<string> Name(string v, string init = null) => ProductionAccess.ValidProductionName(v, init, d.Db, new[] { "CON" }, null);
                Assert.Empty(Name("Gate"));
                // A value equal to the initial value, ignoring case, is accepted, so keeping a
                // production's own name is not a clash.
                Assert.Empty(Name("Door", "door"));
                Assert.Equal(new[] { "ProductionNameExist" }, Name("DOOR"));
                Assert.Equal(new[] { "ProductionNameEmpty" }, Name(""));
                Assert.Equal(new[] { "ProductionNameWrong" }, Name("con"));
                Assert.Equal(new[] { "ProductionNameWrong" }, Name("a/b"));

                IEnumerable<string> Code(int v, int init = 0) => ProductionAccess.ValidProductionCode(v, init, d.Db, null);
                Assert.Empty(Code(9));
                // Code 5 belongs to Door and is refused unless it is also the initial code. 0
                // counts as empty and a negative code as wrong.
                Assert.Empty(Code(5, 5));
                Assert.Equal(new[] { "ProductionCodeExist" }, Code(5));
                Assert.Equal(new[] { "ProductionCodeEmpty" }, Code(0));
                Assert.Equal(new[] { "ProductionCodeWrong" }, Code(-3));

                IEnumerable<string> Traj(string v, string init = null) => ProductionAccess.ValidTrajectoryName(v, init, door, TrajectoryNameValidationContext.Local, null, null);
                // Trajectory names must not start with a digit and may have at most 24 characters:
                // 24 passes, 25 fails. In the Local context they must also be unique within the
                // production, ignoring case.
                Assert.Empty(Traj("Path_2"));
                Assert.Empty(Traj("path1", "Path1"));
                Assert.Equal(new[] { "TrajectoryFormatName" }, Traj("1Path"));
                Assert.Equal(new[] { "TrajectoryNameTooLong" }, Traj(new string('a', 25)));
                Assert.Empty(Traj(new string('a', 24)));
                Assert.Equal(new[] { "TrajectoryNameEmpty" }, Traj(""));
                Assert.Equal(new[] { "TrajectoryNameExist" }, Traj("PATH1"));
                // In the Global context, Gate has no trajectories and this fixture lists no global
                // ones, yet PATH1 is refused because Door holds Path1. TransfertToGlobal accepts
                // Path1 for its own production.
                Assert.Equal(new[] { "TrajectoryNameExist" }, ProductionAccess.ValidTrajectoryName("PATH1", null, d.Prod("Gate", 0), TrajectoryNameValidationContext.Global, null, null));
                Assert.Empty(ProductionAccess.ValidTrajectoryName("Path1", null, door, TrajectoryNameValidationContext.TransfertToGlobal, null, null));
            }
        }

        [Fact]
        public void ProductId_SavedThenRead()
        {
            using (var d = new Part002Data())
            {
                var door = d.Prod("Door", 5);
                // Before any id is saved, ReadProductId returns false and a null id.
                Assert.False(KrlHelpers.ReadProductId(d.Folder, out var none));
                Assert.Null(none);
                Directory.CreateDirectory(Path.Combine(d.Folder, ProductionAccess.ProductionKrcFolder));
                KrlHelpers.SaveProductId(door, d.Folder);
                // The id read back is the production's name, not its PLC code.
                Assert.True(KrlHelpers.ReadProductId(d.Folder, out var id));
                Assert.Equal("Door", id);
            }
        }
    }
}
