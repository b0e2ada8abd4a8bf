/*
 * Checks the variables page in configuration mode. Each test gets its own temporary data folder
 * holding a technology's parameter config and a data module, with controller variables seeded
 * before the page opens. Tests read the parameter elements through Param, change values or
 * declarations, and check the controller variables, the rewritten data module or the access
 * rights. The constructor's order matters: the files are written first, then the host starts and
 * gets its variables, then the page opens and the dispatcher runs briefly.
 */
using System;
using System.IO;
using System.Linq;
using BelneVel.KRCModel.Robot;
using BelneVel.Variables.SmartHmi.Dialog;
using BelneVel.Variables.SmartHmi.ViewModels;
using BelneVel.Variables.SmartHmi.ViewModels.Configuration;
using HmiHost;
using Xunit;

namespace BelneVel.Tests.Part001
{
  /// <summary>The variables page opened through the host stand-in in mode Config over a technology's config file.</summary>
  public class VariablesPageTests : IDisposable
  {
    /// <summary>
    /// Seven parameters in one main group. Code is marked crypted, and On is visible only while
    /// X_COUNT is above 3, which the seeded 5 satisfies until the first test writes 2.
    /// </summary>
    private const string Config = @"<Collection><Group Name=""Main"" IsMainGroup=""true"">
  <Param Name=""Count""><Type>Int</Type><Path>X_COUNT</Path><VisibilityCondition /></Param>
  <Param Name=""Code"" IsCrypted=""true""><Type>Int</Type><Path>X_CODE</Path><VisibilityCondition /></Param>
  <Param Name=""Label""><Type>String</Type><Path>X_LABEL</Path><VisibilityCondition /></Param>
  <Param Name=""On""><Type>Bool</Type><Path>X_ON</Path><VisibilityCondition>X_COUNT &gt; 3</VisibilityCondition></Param>
  <Param Name=""Lamp""><Type>OutAddress</Type><Path>X_LAMP</Path><VisibilityCondition /></Param>
  <Param Name=""Grip""><Type>Signal</Type><Path>TechMod/SIG_GRIP</Path><VisibilityCondition /></Param>
  <Param Name=""Colors""><Type>DeclEnum</Type><Path>TechMod/COLOR_T</Path><VisibilityCondition /></Param>
</Group></Collection>";

    /// <summary>
    /// A unique folder per test instance, so test instances do not share files; Dispose deletes it
    /// with all its contents.
    /// </summary>
    private readonly string data = Path.Combine(Path.GetTempPath(), "p001-" + Guid.NewGuid().ToString("N"));
    private readonly string dat;
    private readonly Host host;
    private readonly LuxuriousViewModel viewModel;

    public VariablesPageTests()
    {
      string tech = Path.Combine(data, "TechPackages", "Tech");
      Directory.CreateDirectory(tech);
      File.WriteAllText(Path.Combine(tech, "VarCfg.xml"), Config);
      File.WriteAllText(Path.Combine(tech, "kxr\\Variables.Tech.kxr"), "");
      dat = Path.Combine(data, "KRC", "R1", "Program", "TechMod.dat");
      Directory.CreateDirectory(Path.GetDirectoryName(dat));
      // The third and fourth lines (indexes 2 and 3) hold the enum and signal declarations; the
      // declarations test reads those exact indexes back after closing.
      File.WriteAllText(dat, "DEFDAT TECHMOD PUBLIC\r\nDECL GLOBAL INT X_COUNT=5\r\nGLOBAL ENUM COLOR_T RED,GREEN\r\nSIGNAL SIG_GRIP $IN[10] TO $IN[17]\r\nENDDAT\r\n");

      host = Host.Start(data);
      // Each entry is split at '=' into name and value, so a value must not contain '='. The
      // string value keeps its quotes.
      foreach (var v in new[] { "X_COUNT=5", "X_CODE=0", "X_LABEL=\"abc\"", "X_ON=TRUE", "X_LAMP=1" })
        host.Variables.SetVar("", v.Split('=')[0], v.Split('=')[1]);
      viewModel = host.OpenVariablesPage("Config|Tech|VarCfg");
      // Lets the dispatcher process the work queued by opening the page before any test reads
      // elements.
      Host.RunDispatcher(TimeSpan.FromMilliseconds(50));
    }

    public void Dispose() => Directory.Delete(data, true);

    private ConfigurationPage Page => (ConfigurationPage)viewModel.Page;

    /// <summary>
    /// Single throws when no element or several elements carry the name, and Cast throws when the
    /// element is not a T, so each lookup also checks the parameter kind.
    /// </summary>
    private T Param<T>(string name) => Page.Elements.Where(e => e.Configuration.Name == name).Cast<T>().Single();

    [Fact]
    public void PageBuiltFromConfig_ReadsWritesAndRefreshes()
    {
      Assert.Equal(new[] { "Count", "Code", "Label", "On", "Lamp", "Grip", "Colors" }, Page.Elements.Select(e => e.Configuration.Name));
      var count = Param<IntVariableParameter>("Count");
      var label = Param<StringVariableParameter>("Label");
      Assert.Equal(5, count.CurrentValue);
      Assert.Equal("abc", label.CurrentValue);
      Assert.True(Param<BoolVariableParameter>("On").CurrentValue);

      var code = Param<IntVariableParameter>("Code");
      code.CurrentValue = 42;
      // The crypted value is stored in another form, so the raw variable differs from 42 while
      // ReadValue gives 42 back.
      Assert.NotEqual(42, host.Variables.ShowVar<int>("", "X_CODE"));
      Assert.Equal(42, code.ReadValue());
      label.CurrentValue = "";
      // An empty string reaches the controller as a pair of quotes.
      Assert.Equal("\"\"", host.Variables.ShowVar<string>("", "X_LABEL"));
      var lamp = Param<InOutVariableParameter>("Lamp");
      lamp.CurrentValue = 4097;
      // 4097 is flagged with an error on CurrentValue, while 4096 is accepted and written.
      Assert.Equal("UpperOutOfRange", lamp["CurrentValue"]);
      lamp.CurrentValue = 4096;
      Assert.Equal(4096, host.Variables.ShowVar<int>("", "X_LAMP"));

      Assert.True(Param<BoolVariableParameter>("On").IsVisible);
      count.CurrentValue = 2;
      Assert.Equal(2, host.Variables.ShowVar<int>("", "X_COUNT"));
      // Visibility is re-evaluated on the dispatcher, so the test waits 700 ms before checking
      // that 2 > 3 being false now hides On.
      Host.RunDispatcher(TimeSpan.FromMilliseconds(700));
      Assert.False(Param<BoolVariableParameter>("On").IsVisible);
    }

    [Fact]
    public void Declarations_RewrittenOnClose_ReservedWordRefused()
    {
      var colors = Param<EnumDeclarationParameter>("Colors");
      // Items are shown joined with a comma and a space, but the module gets them with bare
      // commas.
      Assert.Equal("RED, GREEN", colors.CurrentValue);
      colors.AddCommand.Execute(null);
      var added = colors.EnumItems[2];
      added.CurrentValue = "WHILE";
      Assert.Equal("IsKeywordEnumItem", added["CurrentValue"]);
      // No is read as the answer when closing is attempted with the reserved-word item present,
      // and OnClose then returns false.
      host.Dialogs.Input = new StringReader("No");
      Assert.False(viewModel.OnClose());

      added.CurrentValue = "BLUE";
      var grip = Param<SignalDeclarationParameter>("Grip");
      grip.StartIndex = 20;
      grip.EndIndex = 27;
      Assert.True(viewModel.OnClose());
      string[] lines = File.ReadAllLines(dat);
      Assert.Equal("GLOBAL ENUM COLOR_T RED,GREEN,BLUE", lines[2]);
      Assert.Equal("SIGNAL SIG_GRIP $IN[20] TO $IN[27]", lines[3]);
    }

    [Fact]
    public void Editing_LockedOutsideManualMode()
    {
      var count = Param<IntVariableParameter>("Count");
      host.Robot.ModeOperation = OperationModes.AUT;
      // Rights follow the operation mode: AUT locks editing and T1 unlocks it.
      Assert.False(count.HasRight.IsUnlocked);
      host.Robot.ModeOperation = OperationModes.T1;
      Assert.True(count.HasRight.IsUnlocked);
    }

    [Fact]
    public void Dialog_ShowsTheRequestedButtonsAndCancel()
    {
      // Asking for Apply alone still yields a Cancel button after it.
      viewModel.Dialog.ShowDialog(viewModel.Dialog, DialogResult.Apply, result => { });
      Assert.Equal("Apply Cancel", string.Join(" ", viewModel.Dialog.DialogItems.Single().DialogResults.Select(b => b.Result)));
    }
  }
}
