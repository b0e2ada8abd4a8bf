// Stand-in for the robot controller behind the host (BelneVel.SmartHMI.LegacySupport, BelneVel.KRCModel*):
// variables in memory as KRL value texts, the operating states, and the folder its file system lies under.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;

namespace BelneVel.KRCModel
{
  /// <summary>The one setting of the stand-in controller: the folder under which its file system lies.</summary>
  public static class KrcSettings
  {
    public static string DataFolder { get; set; } = Path.GetFullPath("HmiHostData");

    /// <summary>The controller's own name of the folder KRC:\ on its disk.</summary>
    public const string KrcFolder = @"C:\KRC\ROBOTER\KRC";

    /// <summary>Maps a controller path ("KRC:\R1\Program\x.src") to the file under DataFolder; as on the controller,
    /// a name matches an existing file or folder whatever its case, and C:\KRC\ROBOTER\KRC is the folder KRC:\.</summary>
    public static string MapPath(string krcPath)
    {
      // A path on the host's disk (as ApplicationEnvironment.KRCMirrorPath gives) is one already.
      if (Path.IsPathRooted(krcPath)) return krcPath;
      if (krcPath.StartsWith(KrcFolder, StringComparison.OrdinalIgnoreCase)) krcPath = "KRC:" + krcPath.Substring(KrcFolder.Length);
      string path = krcPath.Replace('\\', '/');
      int colon = path.IndexOf(':');
      if (colon > 0) path = path.Substring(0, colon) + "/" + path.Substring(colon + 1);
      string result = DataFolder;
      foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string existing = Directory.Exists(result) ? Directory.EnumerateFileSystemEntries(result).FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase)) : null;
        result = existing ?? Path.Combine(result, name);
      }
      return result;
    }
  }
}

namespace BelneVel.KRCModel.Robot
{
  public enum OperationModes
  {
    T1,
    T2,
    AUT,
    TEST,
    TEST_1 = T1,
    TEST_2 = T2
  }

  public class ModeOperationChangedEventArgs : EventArgs
  {
  }

  public delegate void ModeOperationChangedEventHandler(object sender, ModeOperationChangedEventArgs e);

  public class OverrideChangedEventArgs : EventArgs
  {
  }

  public interface IRobot
  {
    IKRLVariables KRLVariables { get; }
    OperationModes ModeOperation { get; }
    event ModeOperationChangedEventHandler ModeOperationChanged;
    Interpreter.Interpreters Interpreters { get; }
  }

  /// <summary>The stand-in robot: its variables and the states the host's state conditions read.</summary>
  public class RobotImpl : IRobot
  {
    /// <summary>The robot of the running host.</summary>
    public static RobotImpl Instance { get; set; }

    public IKRLVariables KRLVariables { get; } = new KRLVariables();

    private OperationModes modeOperation = OperationModes.T1;

    public event ModeOperationChangedEventHandler ModeOperationChanged;

    /// <summary>The operating mode; setting it stands for the mode selector being turned.</summary>
    public OperationModes ModeOperation
    {
      get { return modeOperation; }
      set
      {
        if (modeOperation == value) return;
        modeOperation = value;
        ModeOperationChanged?.Invoke(this, new ModeOperationChangedEventArgs());
      }
    }

    public RobotImpl()
    {
      ((KRLVariables)KRLVariables).VariableChanged += name =>
      {
        if (name.Equals("$OV_PRO", StringComparison.OrdinalIgnoreCase)) OverrideChanged?.Invoke(this, new OverrideChangedEventArgs());
      };
    }

    /// <summary>Program override $OV_PRO; writing the variable raises OverrideChanged.</summary>
    public int Override => KRLVariables.ShowVar<int>("", "$OV_PRO");

    public event EventHandler<OverrideChangedEventArgs> OverrideChanged;

    /// <summary>The robot's serial number as its machine data hold it (the stand-in robot's own number).</summary>
    public string SerialNumber { get; set; } = "5012345";

    public Interpreter.Interpreters Interpreters { get; } = new Interpreter.Interpreters();

    /// <summary>Drive state as the host's state "KrcState.DriveState" shows it (holds "DeadmanSwitch" while the enabling switch is held).</summary>
    public string DriveState { get; set; } = "DrivesOff";

    /// <summary>Value of a controller state by the name the host's state conditions use.</summary>
    public string GetState(string name)
    {
      switch (name)
      {
        case "KrcState.ModeOp": return ModeOperation == OperationModes.T1 ? "T1" : ModeOperation == OperationModes.T2 ? "T2" : ModeOperation.ToString();
        case "KrcState.DriveState": return DriveState;
        default: return null;
      }
    }
  }
}

namespace BelneVel.KRCModel.Robot.Variables
{
  public interface IKRLVariables
  {
    T ShowVar<T>(string module, string name);
    void SetVar(string module, string name, object value);
    string ShowExpression(string expression);
    VariableInfo this[string name] { get; }
    VarState GetVarState(string name);
  }

  public enum VarState { Undefined, ValidVariable }

  /// <summary>One controller variable by name; RawValue is its KRL value text (reading an unknown one throws).</summary>
  public class VariableInfo
  {
    private readonly IKRLVariables variables;

    public VariableInfo(IKRLVariables variables, string name)
    {
      this.variables = variables;
      Name = name;
    }

    public string Name { get; }

    public object RawValue
    {
      get { return variables.ShowVar<string>("", Name); }
      set { variables.SetVar("", Name, value); }
    }

    public bool ConvertToBoolean(bool refresh) => variables.ShowVar<bool>("", Name);
    public int ConvertToInt32(bool refresh) => variables.ShowVar<int>("", Name);
    public double ConvertToDouble(bool refresh) => variables.ShowVar<double>("", Name);
    public string ConvertToString(bool refresh) => variables.ShowVar<string>("", Name);
  }

  /// <summary>The controller's variables in memory, as KRL value texts (TRUE, 12, 1.5, "text", #ENUM).</summary>
  public class KRLVariables : IKRLVariables
  {
    private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private static string Key(string name) => name.Replace(" ", "");

    public T ShowVar<T>(string module, string name)
    {
      string text;
      lock (values)
      {
        if (!values.TryGetValue(Key(name), out text))
          throw new KeyNotFoundException("Variable not known to the controller: " + name);
      }
      return (T)FromKrl(text, typeof(T));
    }

    public void SetVar(string module, string name, object value)
    {
      lock (values) values[Key(name)] = ToKrl(value);
      VariableChanged?.Invoke(Key(name));
    }

    /// <summary>Raised with the name of each variable written.</summary>
    public event Action<string> VariableChanged;

    public VarState GetVarState(string name)
    {
      lock (values) return values.ContainsKey(Key(name)) ? VarState.ValidVariable : VarState.Undefined;
    }

    public string ShowExpression(string expression) => KrlExpression.Evaluate(this, expression);

    public VariableInfo this[string name] => new VariableInfo(this, name);

    public static string ToKrl(object value)
    {
      if (value is bool b) return b ? "TRUE" : "FALSE";
      if (value is Enum) return "#" + value;
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static object FromKrl(string text, Type type)
    {
      text = text.Trim();
      if (type == typeof(string) || type == typeof(object)) return text;
      if (type == typeof(bool))
      {
        if (text.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
        if (text.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
        throw new FormatException("Not a KRL BOOL: " + text);
      }
      if (type.IsEnum) return Enum.Parse(type, text.TrimStart('#'), true);
      return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
  }
}

namespace BelneVel.SmartHMI.LegacySupport
{
  public interface ILegacyKRCInterface
  {
    IRobot Robot { get; }
    KRCModelImpl KRCModel { get; }
  }

  /// <summary>The host service over the stand-in robot.</summary>
  public class LegacyKRCInterface : ILegacyKRCInterface
  {
    public LegacyKRCInterface(RobotImpl robot)
    {
      Robot = robot;
    }

    public IRobot Robot { get; }

    /// <summary>The controller's model: the user logged on, its log book and messages.</summary>
    public KRCModelImpl KRCModel { get; } = new KRCModelImpl();
  }
}
