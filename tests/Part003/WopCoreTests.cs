/*
 * Tests what the part does once the host has started: the move-enable user key, the licence
 * checks, the views' connections and the fault-message editing. Each test starts a host over a
 * unique temporary folder through Start, and Dispose deletes that folder. A licence test writes
 * its file before calling Start. Many of the members used are non-public or missing from the
 * interfaces. The tests reach them by name through reflection, through Call, Set and Messages or
 * inline, so renaming them breaks the tests at run time rather than at compile time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;
using BelneVel.Common.ApplicationServices.UserkeyBar;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.WopCore.Contracts;
using BelneVel.WopCore.SmartHmi.Data.WopMessage;
using BelneVel.WopCore.SmartHmi.HelperClass;
using BelneVel.WopCore.SmartHmi.LicenseCore;
using BelneVel.WopCore.SmartHmi.ViewModels;
using HmiHost;
using WopCore.Contracts;
using Xunit;

namespace BelneVel.Tests.Part003
{
  /// <summary>
  /// Part 003 as the host stand-in's start creates it.
  /// </summary>
  public class WopCoreTests : IDisposable
  {
    private readonly string folder = Path.Combine(Path.GetTempPath(), "part003-" + Guid.NewGuid());
    /// <summary>The licence file in the controller's licence folder (C:\KRC\USER\WopCore\License).</summary>
    private string licenceFile => Path.Combine(folder, "data", "C", "KRC", "USER", "WopCore", "License", "License.klw");
    /// <summary>
    /// Assigned only by Start, so each test calls Start before touching it.
    /// </summary>
    private Host host;

    public void Dispose()
    {
      Directory.Delete(folder, true);
    }

    /// <summary>
    /// Keeps the host in the field and also returns it.
    /// </summary>
    private Host Start() => host = Host.Start(Path.Combine(folder, "data"));

    [Fact]
    public void MoveEnableKeyDisablesTheMotionStopWhileHeldInT1WithTheEnablingSwitch()
    {
      Start();
      host.UserkeyBars.Show("WopCoreBar");
      IUserkey key = host.UserkeyBars.CurrentUserkeyBar.Keys.Single();
      // Reads the variable anew on each call, so it follows the value during and after the press.
      Func<bool> disabled = () => host.Variables.ShowVar<bool>("", "Sk_Disable_MoveRobot");
      host.Variables.SetVar("", "$OV_PRO", 50);
      // With the default drive state the press is refused. Drives on with the enabling switch in
      // T2 are still refused; only T1 with both conditions lets the press through.
      Assert.False(host.UserkeyBars.Press(key));
      host.Robot.DriveState = "DrivesOn DeadmanSwitch";
      host.Robot.ModeOperation = OperationModes.T2;
      Assert.False(host.UserkeyBars.Press(key));
      host.Robot.ModeOperation = OperationModes.T1;

      // The callback runs while the key is held: the motion stop is disabled, the LED is red and
      // the program override has dropped from 50 to 10.
      Assert.True(host.UserkeyBars.Press(key, () =>
      {
        Assert.True(disabled());
        Assert.Equal(LedType.Red, key.View.Leds[LayoutPosition.CenterRight]);
        Assert.Equal(10, host.Variables.ShowVar<int>("", "$OV_PRO"));
      }));
      // After release the disable is withdrawn and the LED is orange. Once M_MoveRobot_Ok is set,
      // the next press shows green.
      Assert.False(disabled());
      Assert.Equal(LedType.Orange, key.View.Leds[LayoutPosition.CenterRight]);
      host.Variables.SetVar("", "M_MoveRobot_Ok", true);
      host.UserkeyBars.Press(key);
      Assert.Equal(LedType.Green, key.View.Leds[LayoutPosition.CenterRight]);
      // The logbook must hold exactly these three numbers, in this order, over all the presses of
      // the test.
      Assert.Equal(new uint[] { 201, 201, 202 }, host.KrcModel.LogBook.Entries.Select(e => e.Number));
    }

    [Theory]
    [InlineData(null, LicenseStatus.LicenseFileNotExists)]
    [InlineData("ProductKey=WOP-1,RobotSN=5012346", LicenseStatus.LicenseFileNotCorrect)]
    [InlineData("not a licence", LicenseStatus.LicenseFileNotCorrect)]
    public void LicenceCheckAtStartFindsNoValidLicence(string licence, LicenseStatus status)
    {
      // The folder is made before Start so the file exists when the licence is checked at start;
      // for null no file is written.
      Directory.CreateDirectory(Path.GetDirectoryName(licenceFile));
      if (licence != null)
        File.WriteAllText(licenceFile, licence);
      Start();
      ILicenseCoreManager manager = ((ILicenseCoreProvider)host.WopLicense).LicenseManager;
      // LicenseResult is not on the interface, so it is read by name through reflection.
      var result = (LicenseResult)manager.GetType().GetProperty("LicenseResult").GetValue(manager);
      Assert.Equal(status, result.Status);
      // In every case the single option reported invalid is WopCore, and it stays required.
      Assert.Equal("WopCore", result.GetOptionsNotValid().Single().Option.Name);
      Assert.False(manager.LicenseOptionOk("WopCore"));
      Assert.True(manager.IsLicenseRequired("WopCore"));
    }

    [Fact]
    public void LicenceOnANewDriveForAnotherRobotIsNotImported()
    {
      Start();
      string drive = Path.Combine(folder, "usb");
      Directory.CreateDirectory(Path.Combine(drive, "a", "b"));
      File.WriteAllText(Path.Combine(drive, "a", "b", "other.klw"), "ProductKey=WOP-1,RobotSN=5012346");
      // Calls the non-public recovery method with the drive root, where the licence file lies two
      // folders down. The method returns false and no licence file appears in the controller's
      // licence folder.
      bool imported = (bool)host.WopLicense.GetType().GetMethod("RecoverLicenseFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.WopLicense, new object[] { drive });
      Assert.False(imported);
      Assert.False(File.Exists(licenceFile));
    }

    [Fact]
    public void OpeningTheLicenceAndMessageViewsConnectsTheHostsViewModels()
    {
      Start();
      ILicenseCoreManager manager = ((ILicenseCoreProvider)host.WopLicense).LicenseManager;
      // The write succeeds without creating any folder because Start has already made the licence
      // folder. The status read below reflects this file, written after Start.
      File.WriteAllText(licenceFile, "not a licence");
      // Both connections go on into WPF: the licence view model's reactions, the message view model's command refresh.
      Assert.Throws<FileNotFoundException>(() => host.Views.OpenView(WopLicenseViewModel.VIEW_SYSTEMNAME_CONFIG));
      Assert.Equal(LicenseStatus.LicenseFileNotCorrect, ((LicenseResult)manager.GetType().GetProperty("LicenseResult").GetValue(manager)).Status);
      // The stack trace shows the message view got as far as its OnConnected method before the
      // exception.
      Assert.Contains("WopMessageViewModel.OnConnected", Assert.Throws<FileNotFoundException>(() => host.Views.OpenView("WopMessage")).StackTrace);
    }

    /// <summary>
    /// Call finds public and non-public instance methods. Set and Messages use GetProperty's
    /// default lookup, which finds public properties only.
    /// </summary>
    private object Call(string method, params object[] args) =>
      host.WopMessages.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.WopMessages, args);

    private void Set(string property, object value) => host.WopMessages.GetType().GetProperty(property).SetValue(host.WopMessages, value);

    private List<MessageFormBase> Messages => (List<MessageFormBase>)host.WopMessages.GetType().GetProperty("Data").GetValue(host.WopMessages);

    [Fact]
    public void MessageTextsServiceMakesTheKeysAndSavesAFaultMessageWithItsEquations()
    {
      Start();
      string faultModule = KrcSettings.MapPath(MessageHelper.FaultMessageModule);
      string kxr = Path.Combine(folder, "data", "C", "KRC", "USER", "Resources", "WopUser.kxr");
      Func<IEnumerable<XElement>> texts = () => XDocument.Load(kxr).Descendants("Text").Where(t => (string)t.Attribute("Language") == "en-US");
      // At start the en-US texts hold 200 entries reading Free.
      Assert.Equal(200, texts().Count(t => t.Value == "Free"));

      // Connecting the view starts the equations timer; the rest of the connection (command refresh) is WPF.
      host.WopMessages.GetType().GetField("refreshEquationsTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host.WopMessages, new DispatcherTimer());
      Set("SelectedFilter", TypeMessageFilter.Sub);
      Set("SelectedCulture", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
      // Index 4 is the message numbered 5, as the fold MsgSub5 and the display call with 5 in the
      // module below confirm.
      var message = (MessageSub)Messages[4];
      var validEdit = (System.Windows.Input.ICommand)host.WopMessages.GetType().GetProperty("ValidEditCommand").GetValue(host.WopMessages);
      // A save that cannot write the fault message module keeps the edit open.
      string module = File.ReadAllText(faultModule);
      Call("BeginEditMessage", message);
      message.Equation = "$IN[5]";
      File.Delete(faultModule);
      validEdit.Execute(message);
      Assert.True((bool)host.WopMessages.GetType().GetProperty("Editing").GetValue(host.WopMessages));
      // Restored so the next save has a module to rewrite.
      File.WriteAllText(faultModule, module);

      InterpreterImpl interpreter = host.Robot.Interpreters[InterpreterTypes.Tech1];
      interpreter.Start();
      var states = new List<ProStates>();
      // Subscribed after Start, so only the state changes caused by the save are recorded.
      interpreter.ProgramStateChanged += (s, e) => states.Add(e.NewState);

      Call("BeginEditMessage", message);
      // The equation of the failed save is not kept; the new edit begins with FALSE.
      Assert.Equal("FALSE", message.Equation);
      message.Message = "Door %1 open";
      message.Equation = "$IN[5] AND NOT $IN[6]";
      message.Parameters[0] = "Door_Nr";
      message.ParameterTypes[0] = ParamType.TypeInt;
      validEdit.Execute(message);

      // Saving stops the Tech1 interpreter, resets it and starts it again. It then rewrites the
      // module with one fold per message, where an IF on the equation resets the parameters,
      // passes parameter 1 and displays message 5.
      Assert.Equal(new[] { ProStates.Stopped, ProStates.Reset, ProStates.Running }.Select(p => (int)p), states.Select(p => (int)p));
      Assert.Equal(new[] { "DEF WopUserFaultMessage( )", "LOOP", ";FOLD MsgSub5", "IF $IN[5] AND NOT $IN[6] THEN", "  WopCoreResetParamMessage()",
        "  WopCoreParamMessageInt(1, Door_Nr)", "  WopCoreDispFaultMessage(5, \"WopUser\")", "ENDIF", ";ENDFOLD", "ENDLOOP", "END" }, File.ReadAllLines(faultModule));
      Assert.Equal("Door %1 open", texts().Single(t => (string)t.Parent.Attribute("Key") == "MsgSub5").Value);
      // No busy state is left open after the save.
      Assert.Equal(0, host.Dialogs.BusyCount);

      // Read back on the next edit; a cancelled edit keeps text and equation.
      Set("SelectedFilter", TypeMessageFilter.Src);
      // Switching the filter away and back reloads the list, so index 4 is now a new object read
      // from the saved data.
      Set("SelectedFilter", TypeMessageFilter.Sub);
      message = (MessageSub)Messages[4];
      Call("BeginEditMessage", message);
      Assert.Equal("$IN[5] AND NOT $IN[6]", message.Equation);
      // Parameters come back as three slots, with the unused ones empty.
      Assert.Equal(new[] { "Door_Nr", "", "" }, message.Parameters);
      message.Message = "changed";
      message.Equation = "TRUE";
      ((System.Windows.Input.ICommand)host.WopMessages.GetType().GetProperty("CancelEditCommand").GetValue(host.WopMessages)).Execute(message);
      // Cancelling restores both the text and the equation that were in place before the edit.
      Assert.Equal("Door %1 open", message.Message);
      Assert.Equal("$IN[5] AND NOT $IN[6]", message.Equation);

      // Stopped by the user after the save, the interpreter is not started when the view closes.
      interpreter.Stop();
      Call("OnDisconnecting");
      // OnDisconnecting leaves the interpreter the user stopped in Stopped.
      Assert.Equal(ProStates.Stopped, interpreter.ProgramState);
    }
  }
}
