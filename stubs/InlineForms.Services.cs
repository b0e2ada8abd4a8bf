// Stand-in for the host SDK's services of an inline form provider (BelneVel.Common.Technology.*): its texts, the
// commands of its soft keys, the cache shared by all forms, and the touch-up of points at the robot's position.
using System;
using System.Collections.Generic;
using System.Globalization;
using BelneVel.Common.ResourceAccess;
using BelneVel.KRCModel.Robot.Variables;

namespace BelneVel.Common.Technology.TechHandler2
{
  /// <summary>Texts of a provider; arguments fill the text's placeholders.</summary>
  public class InlineFormResources : FrameworkResourceAccessor
  {
    public InlineFormResources(string module) : base(module, true)
    {
    }

    public string GetString(string key, params object[] args)
    {
      string text = base.GetString(Module, key);
      return args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, args);
    }
  }

  /// <summary>Commands of a provider by name, run by the host when their soft key is pressed (the stand-in shows none).</summary>
  public class InlineFormCommands
  {
    public void AddCommand(string name, string label, Action<object[]> execute)
    {
    }
  }

  /// <summary>Interpolation frame of a taught point: the base or an external TCP.</summary>
  public enum IpoMode { Base, Tcp }

  /// <summary>Data types of KRL variables.</summary>
  public enum KrlVariableTypes { UNKNOWN, BOOL, INT, REAL, CHAR, FRAME, POS, E6POS, AXIS, E6AXIS }
}

namespace BelneVel.Common.Technology.DataModel
{
  /// <summary>Values shared by all inline forms while the host runs (last names and numbers used).</summary>
  public class GlobalCache
  {
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public static GlobalCache Shared { get; } = new GlobalCache();

    public bool ContainsKey(string key) => values.ContainsKey(key);

    public void AddOrChange(string key, object value) => values[key] = value;

    public T GetValue<T>(string key) => (T)Convert.ChangeType(values[key], typeof(T), CultureInfo.InvariantCulture);
  }
}

namespace BelneVel.Common.Technology.MovementBasics
{
  public enum CheckTouchUpAnswer { Ok, CancelledByUser }

  /// <summary>Touch-up: the robot's current position written into a point variable.</summary>
  public class Jogging
  {
    private readonly IKRLVariables variables;

    public Jogging(IKRLVariables variables)
    {
      this.variables = variables;
    }

    /// <summary>Ok when the controller gives the robot's current position ($POS_ACT), which a touch-up needs.</summary>
    public CheckTouchUpAnswer CheckTouchUpAndWriteErrors(string pointName, bool declaring)
    {
      try
      {
        variables.ShowVar<string>("", "$POS_ACT");
        return CheckTouchUpAnswer.Ok;
      }
      catch (KeyNotFoundException)
      {
        return CheckTouchUpAnswer.CancelledByUser;
      }
    }

    /// <summary>Writes the current position into the point: $AXIS_ACT into an axis point, $POS_ACT into the others.</summary>
    public void TouchUpUsingDefaultCorrectionFramesIfEnabled(string pointName, int baseIndex, int toolIndex, TechHandler2.IpoMode ipoMode)
    {
      string value = variables.ShowVar<string>("", pointName).TrimStart('{').TrimStart();
      bool axis = value.StartsWith("AXIS", StringComparison.OrdinalIgnoreCase) || value.StartsWith("E6AXIS", StringComparison.OrdinalIgnoreCase);
      variables.SetVar("", pointName, variables.ShowVar<string>("", axis ? "$AXIS_ACT" : "$POS_ACT"));
    }

    /// <summary>Moves the robot to a position (KRL aggregate text); a tool or base index below 0 keeps the current one.
    /// The stand-in robot is there at once: $AXIS_ACT or $POS_ACT takes the position.</summary>
    public void MoveTo(string position, int toolIndex, int baseIndex)
    {
      string value = position.TrimStart('{').TrimStart();
      bool axis = value.StartsWith("A1", StringComparison.OrdinalIgnoreCase) || value.StartsWith("AXIS", StringComparison.OrdinalIgnoreCase) || value.StartsWith("E6AXIS", StringComparison.OrdinalIgnoreCase);
      if (toolIndex >= 0) variables.SetVar("", "$ACT_TOOL", toolIndex);
      if (baseIndex >= 0) variables.SetVar("", "$ACT_BASE", baseIndex);
      variables.SetVar("", axis ? "$AXIS_ACT" : "$POS_ACT", position);
    }
  }
}
