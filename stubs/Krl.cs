// Stand-in for the host SDK's KRL statements (BelneVel.Krl, BelneVel.Common.Technology.Krl): each writes its KRL text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Krl;

namespace BelneVel.Krl
{
  public abstract class Statement
  {
    public abstract string ToKrl();

    /// <summary>KRL text of a value: TRUE/FALSE, numbers in invariant form, strings quoted, Id as written.</summary>
    public static string ValueToKrl(object value)
    {
      if (value is bool b) return b ? "TRUE" : "FALSE";
      if (value is string s) return "\"" + s + "\"";
      if (value is Statement st) return st.ToKrl();
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
  }

  /// <summary>A name or literal written as is (variable, #ENUM value).</summary>
  public class Id : Statement
  {
    public Id(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToKrl() => Name;
  }

  /// <summary>Opens a fold; Value is the text shown on the closed fold.</summary>
  public class Fold : Statement
  {
    public string Value { get; set; }

    public override string ToKrl() => ";FOLD " + Value;
  }

  public class FoldEnd : Statement
  {
    public override string ToKrl() => ";ENDFOLD";
  }

  /// <summary>Call of a subprogram with its arguments.</summary>
  public class Call : Statement
  {
    public Call(string name, params object[] parameters)
    {
      Name = name;
      Parameters = parameters ?? new object[0];
    }

    public string Name { get; }
    public object[] Parameters { get; }

    public override string ToKrl() => Name + "(" + string.Join(", ", Parameters.Select(ValueToKrl)) + ")";
  }

  /// <summary>A value written as a KRL expression.</summary>
  public class Expression : Statement
  {
    public Expression(object value)
    {
      Value = value;
    }

    public object Value { get; }

    public override string ToKrl() => ValueToKrl(Value);
  }

  /// <summary>TRIGGER WHEN DISTANCE (or PATH) = ... DELAY = ... DO call.</summary>
  public class Trigger : Statement
  {
    public Trigger(bool distance, double position, int delay, Call call)
    {
      Distance = distance;
      Position = position;
      Delay = delay;
      Call = call;
    }

    /// <summary>A trigger that does an assignment (no PRIO: that is for calls only).</summary>
    public Trigger(bool distance, double position, int delay, Assignment assignment)
    {
      Distance = distance;
      Position = position;
      Delay = delay;
      Assignment = assignment;
    }

    public bool Distance { get; }
    public double Position { get; }
    public int Delay { get; }
    public Call Call { get; }
    public Assignment Assignment { get; }

    public override string ToKrl() =>
      string.Format(CultureInfo.InvariantCulture, "TRIGGER WHEN {0}={1} DELAY={2} DO {3}", Distance ? "DISTANCE" : "PATH", Position, Delay,
        Assignment != null ? Assignment.ToKrl() : Call.ToKrl() + " PRIO=-1");
  }

  /// <summary>The fold that keeps an inline form's parameters, between its start and end marks.</summary>
  public class ParameterFold : Statement
  {
    public ParameterFold(InlineFormParameters parameters, string start, string end)
    {
      Parameters = parameters;
      Start = start;
      End = end;
    }

    public InlineFormParameters Parameters { get; }
    public string Start { get; }
    public string End { get; }

    public override string ToKrl() =>
      ";FOLD " + Start + " ;%{h}" + Environment.NewLine
      + ";Params " + string.Join("; ", Parameters.Select(p => p.Key + "=" + p.Value)) + Environment.NewLine
      + ";ENDFOLD " + End;
  }
}

namespace BelneVel.Common.Technology.Krl
{
  public class StatementList : List<Statement>
  {
    public void Add(InlineFormParameters parameters, string start, string end) => Add(new ParameterFold(parameters, start, end));

    public void AddCall(string name, params object[] parameters) => Add(new Call(name, parameters));

    public string ToKrl() => string.Join(Environment.NewLine, this.Select(s => s.ToKrl()));
  }
}
