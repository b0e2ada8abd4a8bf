/*
 * Tests how productions, their calls and their trajectories are stored in the data folder and
 * loaded into the controller's memory. Each test creates a ProductionHost inside using. The view
 * model's actions open dialogs that the test fetches through h.Dialog and then fills, confirms or
 * cancels. Results are checked in the repository objects, in the memory files h.Ram points to, in
 * controller variables and in the interpreter's state changes. The first start turns what memory
 * holds into a production named Production with code 1, which the tests build on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.WopProduction.Dialogs;
using HmiHost;
using Xunit;

namespace BelneVel.Tests.Part003Production
{
    public class ProductionJobTests
    {
        [Fact]
        public void Productions_ListCreateDuplicateEditDelete()
        {
            using (var h = new ProductionHost())
            {
                var vm = h.Vm;
                var repo = vm.DataBase.ProductionRepository;
                // First start: what the controller's memory holds becomes the first production.
                Assert.Equal(new[] { "Production:1" }, repo.Productions.Select(p => p.Name + ":" + p.CodePLC));
                // The production ID file in memory names the production currently loaded.
                Assert.Contains("ID=Production", File.ReadAllText(h.Ram(ProductionAccess.ProductionKrcFolder, ProductionAccess.ProductIDName)));

                vm.AddNewProduction();
                var create = h.Dialog<NewProductionViewModel>();
                // Names clash regardless of case: PRODUCTION clashes with Production and blocks
                // OK.
                create.ProductionName = "PRODUCTION";
                Assert.Equal("WP-ProductionNameExist", create.ErrorName);
                Assert.False(create.CommandOK.CanExecute(null));
                create.ProductionName = "Door";
                create.ChoiceWithCodePlc = true;
                // Turning on the PLC code proposes 2, the next code after the existing 1; choosing
                // 1 again is flagged and blocks OK.
                Assert.Equal(2, create.ProductionCode);
                create.ProductionCode = 1;
                Assert.Equal("WP-ProductionCodeExist", create.ErrorCode);
                Assert.False(create.CommandOK.CanExecute(null));
                create.ProductionCode = 2;
                create.CommandOK.Execute(null);
                // A successful OK closes the dialog, leaving no current dialog.
                Assert.Null(vm.CurrentDialogViewModel);
                var door = repo.GetProduction("Door");
                Assert.Equal(2, door.CodePLC);
                // Creating a production writes its own parameter module into its source folder.
                Assert.StartsWith("DEFDAT WopUserParams PUBLIC", File.ReadAllText(Path.Combine(door.SourceFolder, "WopUserParams.dat")));

                // Door gets a trajectory called by a call, then is duplicated with and without them.
                vm.AddNewTrajectory(door);
                var newTrajectory = h.Dialog<NewTrajectoryViewModel>();
                newTrajectory.Text = "Path1";
                newTrajectory.CommandOK.Execute(null);
                vm.AddNewCall(door);
                // Links the call to the new trajectory through the selection dialog, so the
                // duplicates below have a call pointing at a trajectory.
                vm.SelectTrajectoryToCall(door.Calls.Single());
                var pick = h.Dialog<SelectTrajectoryViewModel>();
                pick.SelectedTrajectory = door.Trajectories.Single();
                pick.CommandOK.Execute(null);

                vm.AddNewProduction();
                var copy = h.Dialog<NewProductionViewModel>();
                copy.DuplicatProductionMode = true;
                copy.SelectedProduction = door;
                // A duplicate's name is proposed as the source's name plus Copy.
                Assert.Equal("DoorCopy", copy.ProductionName);
                copy.OptionCopyTrajectories = true;
                copy.CommandOK.Execute(null);
                var full = repo.GetProduction("DoorCopy");
                // With trajectories copied, the copy's call points at the copy's own trajectory
                // object, not at Door's.
                Assert.Same(full.Trajectories.Single(), full.Calls.Single().Trajectory);
                Assert.Equal("Path1", full.Calls.Single().Trajectory.Name);

                vm.AddNewProduction();
                copy = h.Dialog<NewProductionViewModel>();
                copy.DuplicatProductionMode = true;
                copy.SelectedProduction = door;
                copy.ProductionName = "Bare";
                copy.OptionCopyConditions = false;
                copy.CommandOK.Execute(null);
                var bare = repo.GetProduction("Bare");
                // With conditions not copied, the duplicate has neither calls nor trajectories;
                // OptionCopyTrajectories is left unset by the test.
                Assert.Empty(bare.Calls);
                Assert.Empty(bare.Trajectories);

                vm.EditProduction(door);
                var edit = h.Dialog<EditProductionViewModel>();
                edit.ProductionName = "Gate";
                // The code is entered as text; "7" is parsed and written to the data module as
                // X_CodePlc=7.
                edit.ProductionCodeView = "7";
                Assert.True(edit.CommandOK.CanExecute(null));
                edit.CommandOK.Execute(null);
                // Editing renames and recodes the same production object in place.
                Assert.Equal(("Gate", 7), (door.Name, door.CodePLC));
                Assert.Contains("X_CodePlc=7", File.ReadAllText(Path.Combine(door.SourceFolder, ProductionAccess.DataModuleName)));

                // Deleting is confirmed; the production in the controller's memory is kept.
                vm.DeleteProduction(new[] { bare, vm.CurrentProduction });
                h.Dialog<YesNoViewModel>().CommandYes.Execute(null);
                // Only Bare is removed, along with its folder. The rest keep their order, with
                // Door now named Gate.
                Assert.Equal(new[] { "Production", "Gate", "DoorCopy" }, repo.Productions.Select(p => p.Name));
                Assert.False(Directory.Exists(bare.SourceFolder));
            }
        }

        [Fact]
        public void Select_LoadsIntoControllerMemoryWithSubmitsStopped_AndAnswersThePlc()
        {
            using (var h = new ProductionHost())
            {
                var vm = h.Vm;
                var first = vm.CurrentProduction;
                // Created directly in the repository with code 2, without the dialog.
                var door = vm.DataBase.ProductionRepository.CreateNewProduction("Door", 2);
                // A trajectory written in the controller's memory (with the editor) belongs to the production there.
                File.WriteAllText(h.Ram(ProductionAccess.TrajectoriesKrcFolder, "Edited.src"), "DEF Edited( )\nEND\n");
                var submit = h.Host.Robot.Interpreters[InterpreterTypes.Kss];
                // Started before subscribing, so only the changes made by the selection are
                // recorded.
                submit.Start();
                var states = new List<ProStates>();
                submit.ProgramStateChanged += (s, e) => states.Add(e.NewState);

                vm.SelectProduction();
                var select = h.Dialog<SelectProductionViewModel>();
                // The production currently loaded is left out of the selectable list.
                Assert.Equal(new[] { door }, select.Productions);
                select.SelectedProduction = door;
                select.CommandOK.Execute(null);

                Assert.Same(door, vm.CurrentProduction);
                Assert.Contains("ID=Door", File.ReadAllText(h.Ram(ProductionAccess.ProductionKrcFolder, ProductionAccess.ProductIDName)));
                // Selecting empties memory's trajectory folder after saving Edited.src into the
                // production that was loaded, which now owns that trajectory.
                Assert.Empty(h.RamTrajectories());
                Assert.Equal("Edited", first.Trajectories.Single().Name);
                // The submit interpreter is stopped, reset and started again around the load.
                Assert.Equal(new[] { ProStates.Stopped, ProStates.Reset, ProStates.Running }.Select(p => (int)p), states.Select(p => (int)p));
                // The return variables carry the loaded production's code and its name in quotes.
                Assert.Equal((2, "\"Door\""), (h.Var<int>(ProductionHost.Ret + "ActualProdNumber"), h.Var<string>(ProductionHost.Ret + "Description[]")));

                // A PLC request for code 1 loads the first production again, is answered 1, and
                // brings Edited.src back into memory.
                Assert.Equal(1, h.PlcRequest(1));
                Assert.Same(first, vm.CurrentProduction);
                Assert.Equal(new[] { "Edited.src" }, h.RamTrajectories());
                Assert.Equal((1, "\"Production\""), (h.Var<int>(ProductionHost.Ret + "ActualProdNumber"), h.Var<string>(ProductionHost.Ret + "Description[]")));
                // Answering the request also sets the watchdog variable.
                Assert.True(h.Var<bool>("X_HmiProd_Watchdog"));
            }
        }

        [Fact]
        public void PlcRequests_AreRefusedWhenTheyCannotLoad()
        {
            using (var h = new ProductionHost())
            {
                // Each refusal has its own answer. Code 1, already loaded, gets 2; the unknown
                // code 9 gets 4; code 0 gets 3. A request while a dialog is open gets 13, and one
                // after production mode is disabled gets 14.
                Assert.Equal(2, h.PlcRequest(1));
                Assert.Equal(4, h.PlcRequest(9));
                Assert.Equal(3, h.PlcRequest(0));
                h.Vm.AddNewProduction();
                Assert.Equal(13, h.PlcRequest(1));
                // The dialog is cancelled first, so only the disabled mode decides the last
                // answer.
                h.Dialog<NewProductionViewModel>().CommandCancel.Execute(null);
                h.Set("X_ProductionMode_Enable", false);
                Assert.Equal(14, h.PlcRequest(1));
            }
        }

        [Fact]
        public void Start_GivesAMemoryNamingNoProductionTheFirstOne()
        {
            using (var h = new ProductionHost())
            {
                // Memory is left with no production ID and a stray trajectory before a second host
                // starts on the same folder.
                File.Delete(h.Ram(ProductionAccess.ProductionKrcFolder, ProductionAccess.ProductIDName));
                File.WriteAllText(h.Ram(ProductionAccess.TrajectoriesKrcFolder, "Stray.src"), "DEF Stray( )\nEND\n");
                var vm = Host.Start(h.Folder).WopProduction;
                Assert.Equal("Production", vm.CurrentProduction.Name);
                // Start assigns memory to the first production, removes the stray trajectory and
                // rewrites the ID file.
                Assert.Empty(h.RamTrajectories());
                Assert.Contains("ID=Production", File.ReadAllText(h.Ram(ProductionAccess.ProductionKrcFolder, ProductionAccess.ProductIDName)));
            }
        }

        [Fact]
        public void Calls_AddEditEquationDelete_InTheControllerMemory()
        {
            using (var h = new ProductionHost())
            {
                var vm = h.Vm;
                var production = vm.CurrentProduction;
                string calls = h.Ram(ProductionAccess.ProductionKrcFolder, ProductionAccess.CallModuleName);
                string equations = h.Ram(ProductionAccess.ProductionKrcFolder, ProductionAccess.EquationModuleName);
                vm.AddNewCall(production);
                var call = production.Calls.Single();
                // Adding a call writes its CASE 1000 branch into the call module in memory.
                Assert.Contains("CASE 1000", File.ReadAllText(calls));

                h.Set("$IN[1]", true);
                h.Set("$IN[2]", false);
                call.Equation = new Equation { Equation1 = "$IN[1]", Equation2 = "$IN[2] OR $IN[1]", Equation3 = "$IN[3]", GlobalEquation = "Condition1 AND Condition2" };
                vm.EditEquation(call);
                var edit = h.Dialog<EditEquationViewModel>();
                // $IN[3] has no value yet, so Equation3 evaluates to Unknow and OK stays disabled.
                Assert.Equal(ExpressionState.Unknow, edit.Equation3Model.Status);
                Assert.False(edit.CommandOK.CanExecute(null));
                edit.CommandCancel.Execute(null);
                h.Set("$IN[3]", false);
                vm.EditEquation(call);
                edit = h.Dialog<EditEquationViewModel>();
                // With $IN[1] true and $IN[2], $IN[3] false, Equation1 is True, Equation2 is False
                // OR True = True and Equation3 is False. The global condition also evaluates True.
                Assert.Equal("True True False True", string.Join(" ", new[] { edit.Equation1Model, edit.Equation2Model, edit.Equation3Model, edit.GlobalEquationModel }.Select(m => m.Status)));
                edit.Equation3Model.Expression = "NOT $IN[2]";
                edit.CommandOK.Execute(null);
                Assert.Equal("NOT $IN[2]", call.Equation.Equation3);
                // OK stores the edited expression on the call and writes it into the equation
                // module under the call's cycle entry.
                Assert.Contains("X_UserCycle_WOP[1].Equation3 =NOT $IN[2]", File.ReadAllText(equations));

                vm.DeleteCall(new[] { call });
                Assert.Empty(production.Calls);
                // Deleting the call removes its branch from the call module.
                Assert.DoesNotContain("CASE 1000", File.ReadAllText(calls));
            }
        }

        [Fact]
        public void Trajectories_FromTemplateOrImport_RenameDuplicateDelete_TransferToAndFromGlobal()
        {
            using (var h = new ProductionHost())
            {
                var vm = h.Vm;
                var production = vm.CurrentProduction;
                var template = vm.DataBase.TrajectoryTemplateRepository.Templates.Single();
                // A trajectory in another production is the import source used below.
                vm.DataBase.ProductionRepository.CreateNewProduction("Other", 2).AddNewTrajectory("Foreign", template);
                var changed = new List<string>();
                // Records the property names the view model raises; these are checked after the
                // move to global.
                vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                vm.AddNewTrajectory(production);
                var add = h.Dialog<NewTrajectoryViewModel>();
                add.Text = "Path1";
                add.CommandOK.Execute(null);
                var path = production.Trajectories.Single();
                // A trajectory made through the dialog is tied to the only template and written
                // into memory as a module with that name.
                Assert.Same(template, path.Template);
                Assert.Contains("DEF Path1(", File.ReadAllText(h.Ram(ProductionAccess.TrajectoriesKrcFolder, "Path1.src")));

                vm.AddNewTrajectory(production);
                add = h.Dialog<NewTrajectoryViewModel>();
                add.Text = "path1";
                // Trajectory names also clash regardless of case.
                Assert.Equal("WP-TrajectoryNameExist", add.ErrorText);
                Assert.False(add.CommandOK.CanExecute(null));
                add.Text = "";
                add.ByImportMode = true;
                add.SelectedTrajectory = vm.DataBase.ProductionRepository.GetProduction("Other").Trajectories.Single();
                // Picking a trajectory to import fills the name field with its name.
                Assert.Equal("Foreign", add.Text);
                add.CommandOK.Execute(null);

                // With no template left on the controller a path can still be renamed.
                foreach (var file in Directory.GetFiles(Path.Combine(vm.DataBase.DataFolder, "TrajectoriesTemplates")))
                    File.Delete(file);
                vm.DataBase.TrajectoryTemplateRepository.Load();
                // With the template files deleted and the repository reloaded, renaming is still
                // allowed.
                vm.CommandRenameTrajectory.Execute(path);
                var rename = h.Dialog<NewTrajectoryViewModel>();
                rename.Text = "Path3";
                Assert.True(rename.CommandOK.CanExecute(null));
                rename.CommandOK.Execute(null);
                vm.CommandDuplicateTrajectory.Execute(path);
                h.Dialog<NewTrajectoryViewModel>().CommandOK.Execute(null);
                // Duplicating proposes Path3Copy. The view model lists trajectories in the order
                // they were created, with the rename applied in place.
                Assert.Equal(new[] { "Foreign.src", "Path3.src", "Path3Copy.src" }, h.RamTrajectories());
                Assert.Equal(new[] { "Path3", "Foreign", "Path3Copy" }, vm.Trajectories.Select(m => m.PrimaryTitle));
                Assert.Contains("DEF Path3Copy(", File.ReadAllText(h.Ram(ProductionAccess.TrajectoriesKrcFolder, "Path3Copy.src")));
                vm.CommandDeleteTrajectory.Execute(production.Trajectories.Single(t => t.Name == "Path3Copy"));
                // Deleting is confirmed through a yes/no dialog and removes the module from
                // memory.
                h.Dialog<YesNoViewModel>().CommandYes.Execute(null);
                Assert.Equal(new[] { "Foreign.src", "Path3.src" }, h.RamTrajectories());

                vm.AddNewCall(production);
                var call = production.Calls.Single();
                call.Trajectory = path;
                // Moving Path3 to global changes the call's trajectory to a GlobalTrajectory of
                // the same name. It writes the module at KrcModulPath and removes it from memory.
                vm.CommandTransfertToGlobal.Execute(path);
                h.Dialog<NewTrajectoryViewModel>().CommandOK.Execute(null);
                var global = Assert.IsType<GlobalTrajectory>(call.Trajectory);
                Assert.Equal("Path3", global.Name);
                Assert.True(File.Exists(global.KrcModulPath + ".src"));
                Assert.Equal(new[] { "Foreign.src" }, h.RamTrajectories());
                var model = vm.GlobalTrajectories.Single();
                // The global list marks the trajectory as common and names the production that
                // uses it.
                Assert.Equal((global, true, production.Name), (model.Trajectory, model.IsCommonTraj, model.CommonProductions));
                // Both trajectory lists raise PropertyChanged during the move.
                Assert.True(changed.Contains(nameof(vm.Trajectories)) && changed.Contains(nameof(vm.GlobalTrajectories)));

                // Moving it back gives the call a local trajectory again, empties the global
                // repository and deletes the global module. It also returns Path3.src to memory
                // and writes a call to Path3 into the call module.
                vm.CommandTransfertToLocal.Execute(global);
                h.Dialog<NewTrajectoryViewModel>().CommandOK.Execute(null);
                Assert.Equal("Path3", Assert.IsType<Trajectory>(call.Trajectory).Name);
                Assert.Empty(vm.DataBase.GlobalRepository.Trajectories);
                Assert.False(File.Exists(global.KrcModulPath + ".src"));
                Assert.Equal(new[] { "Foreign.src", "Path3.src" }, h.RamTrajectories());
                Assert.Contains("Path3 (", File.ReadAllText(h.Ram(ProductionAccess.ProductionKrcFolder, ProductionAccess.CallModuleName)));
            }
        }
    }
}
