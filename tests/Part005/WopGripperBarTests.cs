using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelneVel.Common.ApplicationServices.UserkeyBar;
using BelneVel.Common.ApplicationServices.UserkeyBar.Implementation;
using BelneVel.WopGripper.SmartHmi.StatusKeys;
using BelneVel.Common.Technology.TechHandler2;
using HmiHost;
using Xunit;

namespace BelneVel.Tests.Part005
{
  /// <summary>
  /// The gripper bar's key handling and LEDs, on the repository the host stand-in's start creates. Building the bar
  /// draws the key pictures (WPF bitmaps), which Mono cannot, so the test gives the repository its keys and gripper as
  /// the bar building does and drives the repository's own handlers.
  /// </summary>
  public class WopGripperBarTests : IDisposable
  {
    private static readonly string[] KeyNames = { "Action1GripperKey", "Action2GripperKey", "Action3GripperKey", "SelectGripperKey" };
    private readonly string folder = Path.Combine(Path.GetTempPath(), "part005-" + Guid.NewGuid());
    private readonly Host host;
    private readonly WopGripperUserKeyRepository repository;
    private readonly IUserkey[] keys;

    public WopGripperBarTests()
    {
      host = Host.Start(folder);
      repository = host.WopGripperBars;
      var bar = UserkeybarManager.CreateBar("WopGripperBar", "WopGripperBar", null, null);
      keys = KeyNames.Select((name, i) => UserkeybarManager.CreateKey(name, false, i, new LayoutedArea(), bar)).ToArray();
      for (int i = 0; i < keys.Length; i++) typeof(WopGripperUserKeyRepository).GetField(KeyNames[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(repository, keys[i]);
      var v = host.Variables;
      v.SetVar("", "X_NberGripper_Config", 2);
      v.SetVar("", "Sk_Order_Gripper", 0);
      v.SetVar("", "Ct_Action2_Grp", 12);
      // The bar building selects a gripper first (the controller service is taken then).
      typeof(WopGripperUserKeyRepository).GetProperty("GripperSelected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(repository, 2);
    }

    public void Dispose() => Directory.Delete(folder, true);

    private void Call(string method, params object[] args) =>
      typeof(WopGripperUserKeyRepository).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(repository, args);

    /// <summary>The inline form is WPF-bound: the start registers it by name; opening it needs the real host.</summary>
    [Fact]
    public void StartRegistersTheInlineFormWithItsCommands()
    {
      Assert.True(Type.GetType(host.InlineForms.TypeNames["WopGripper"], true).IsSubclassOf(typeof(InlineFormProviderBase)));
      Assert.Equal(2, host.InlineForms.Commands["WopGripper"].Select(c => Enum.Parse(typeof(BelneVel.WopGripper.SmartHmi.InlineForms.FormType), c, true)).Distinct().Count());
    }

    [Fact]
    public void ActionKeyWritesTheOrderForAConfiguredGripperOnly()
    {
      Call("OnBarKeyEvent", new KeyEventArgs(keys[1], false));
      Assert.Equal(0, host.Variables.ShowVar<int>("", "Sk_Order_Gripper"));
      Call("OnBarKeyEvent", new KeyEventArgs(keys[1], true));
      Assert.Equal(12, host.Variables.ShowVar<int>("", "Sk_Order_Gripper"));
      host.Variables.SetVar("", "Sk_Order_Gripper", 0);
      host.Variables.SetVar("", "X_NberGripper_Config", 1);
      Call("OnBarKeyEvent", new KeyEventArgs(keys[1], true));
      Assert.Equal(0, host.Variables.ShowVar<int>("", "Sk_Order_Gripper"));
    }

    /// <summary>Select steps to the next gripper, after the last back to the first; redrawing the keys needs WPF.</summary>
    [Fact]
    public void SelectStepsTheGripperAndWrapsAfterTheLast()
    {
      Record.Exception(() => Call("OnBarKeyEvent", new KeyEventArgs(keys[3], true)));
      Assert.Equal(1, host.Variables.ShowVar<int>("", "SK_Num_Gripper"));
      Record.Exception(() => Call("OnBarKeyEvent", new KeyEventArgs(keys[3], true)));
      Assert.Equal(2, host.Variables.ShowVar<int>("", "SK_Num_Gripper"));
    }

    [Fact]
    public void LedsFollowTheGripperStateAndKeysTheUserPermission()
    {
      var v = host.Variables;
      v.SetVar("", "X_Control_Gripper[2].State", "#Action2_InProgress");
      v.SetVar("", "X_UserAllow_Gripper[2].Action1", true);
      v.SetVar("", "X_UserAllow_Gripper[2].Action3", true);
      Call("RefreshKeysEnable");
      Call("RefreshLeds");
      Assert.Equal(new[] { LedType.Off, LedType.InProgress }, keys.Take(2).Select(k => k.View.Leds[LayoutPosition.BottomRight]).ToArray());
      Assert.False(keys[2].View.Leds.ContainsKey(LayoutPosition.BottomRight));
      Assert.Equal(new bool?[] { null, false, false }, keys.Take(3).Select(k => k.ActivationConditions.ActivationForced).ToArray());
    }
  }
}
