using System;
using System.IO;
using System.Linq;
using BelneVel.Common.ApplicationServices.UserkeyBar;
using BelneVel.KRCModel.Robot;
using BelneVel.Common.Technology.TechHandler2;
using HmiHost;
using Xunit;

namespace BelneVel.Tests.Part007
{
  /// <summary>The tool changer bar as the host stand-in's start builds it.</summary>
  public class PelviRexBarTests : IDisposable
  {
    private readonly string folder = Path.Combine(Path.GetTempPath(), "part007-" + Guid.NewGuid());
    private readonly Host host;
    private readonly IUserkey unclamp, clamp;

    public PelviRexBarTests()
    {
      host = Host.Start(folder);
      var v = host.Variables;
      // These are the codes the keys write to the order variable: clamp is expected to write 3 and
      // unclamp 2. The order starts at 0, so a press that writes nothing leaves 0.
      v.SetVar("", "Ct_UnClamp", 2);
      v.SetVar("", "Ct_Clamp", 3);
      v.SetVar("", "SK_Order_ToolChanger", 0);
      v.SetVar("", "X_Autor_Unclamp", true);
      v.SetVar("", "X_ToolChanger_State", "#UNKNOWN");
      // In T1 with drives on and the deadman switch held, both presses succeed; the second test
      // changes these conditions one at a time.
      host.Robot.ModeOperation = OperationModes.T1;
      host.Robot.DriveState = "DrivesOn DeadmanSwitch";
      host.UserkeyBars.Show("PelviRexBar");
      var keys = host.UserkeyBars.CurrentUserkeyBar.Keys;
      unclamp = keys.Single(k => k.Name == "UnClampToolChangerKey");
      clamp = keys.Single(k => k.Name == "ClampToolChangerKey");
    }

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// The order is read again on each use, so it shows the value left by the last press.
    /// </summary>
    private int Order => host.Variables.ShowVar<int>("", "SK_Order_ToolChanger");

    /// <summary>The inline form is WPF-bound: the start registers it by name; opening it needs the real host.</summary>
    [Fact]
    public void StartRegistersTheInlineFormWithItsCommands()
    {
      Assert.True(Type.GetType(host.InlineForms.TypeNames["PelviRex"], true).IsSubclassOf(typeof(InlineFormProviderBase)));
      // Each command is parsed into the form-type enum, ignoring case, so an unknown name throws;
      // two distinct values are expected.
      Assert.Equal(2, host.InlineForms.Commands["PelviRex"].Select(c => Enum.Parse(typeof(BelneVel.PelviRex.SmartHmi.InlineForms.FormType), c, true)).Distinct().Count());
    }

    [Fact]
    public void KeysWriteTheOrderInT1WithTheSwitchHeld()
    {
      Assert.True(host.UserkeyBars.Press(clamp));
      Assert.Equal(3, Order);
      // Unclamping reads a dialog answer: "1" lets the write through, while "2" in the next test
      // leaves the order at 0.
      host.Dialogs.Input = new StringReader("1");
      Assert.True(host.UserkeyBars.Press(unclamp));
      Assert.Equal(2, Order);
    }

    [Fact]
    public void NothingIsWrittenInAutOrWithoutSwitchOrConfirmationOrAuthorisation()
    {
      host.Robot.ModeOperation = OperationModes.AUT;
      Assert.False(host.UserkeyBars.Press(clamp));
      host.Robot.ModeOperation = OperationModes.T2;
      host.Robot.DriveState = "DrivesOn";
      Assert.False(host.UserkeyBars.Press(clamp));
      host.Robot.DriveState = "DeadmanSwitch";
      host.Dialogs.Input = new StringReader("2");
      // The return value of this press is not checked; only the unchanged order is asserted.
      host.UserkeyBars.Press(unclamp);
      Assert.Equal(0, Order);
      host.Variables.SetVar("", "X_Autor_Unclamp", false);
      // Running the dispatcher past one second lets the key state refresh, so withdrawing the
      // unclamp authorisation disables only the unclamp key.
      Host.RunDispatcher(TimeSpan.FromSeconds(1.2));
      Assert.False(unclamp.IsActive);
      Assert.True(clamp.IsActive);
    }

    [Fact]
    public void LedsFollowTheToolChangerStateEachSecond()
    {
      host.Variables.SetVar("", "X_ToolChanger_State", "#CLAMPED");
      Host.RunDispatcher(TimeSpan.FromSeconds(1.2));
      // The state LED sits at the Right position: CLAMPED lights the clamp key green and leaves
      // the unclamp key off.
      Assert.Equal(LedType.Green, clamp.View.Leds[LayoutPosition.Right]);
      Assert.Equal(LedType.Off, unclamp.View.Leds[LayoutPosition.Right]);
      host.Variables.SetVar("", "X_ToolChanger_State", "#Unclamp_InFault");
      Host.RunDispatcher(TimeSpan.FromSeconds(1.2));
      Assert.Equal(LedType.Red, unclamp.View.Leds[LayoutPosition.Right]);
      Assert.Equal(LedType.Off, clamp.View.Leds[LayoutPosition.Right]);
    }
  }
}
