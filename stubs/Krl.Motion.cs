// Stand-in for the host SDK's KRL motions and values (BelneVel.Krl, BelneVel.Krl.Serialization): PTP/LIN/CIRC with
// their point expressions and approximation, aggregates and constants, each writing its KRL text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.Krl.Serialization;

namespace BelneVel.Krl
{
  /// <summary>Approximation of a motion: the first for the PTP part (or the path), the second for the path.</summary>
  public enum BlendingParameters { None, Range, bDIS, vTRANS, oriTRANS, C_DIS, C_VEL, C_ORI }

  /// <summary>Frame a relative motion moves in.</summary>
  public enum RelativeDirection { Positive, RELFRAME_ON_BASE, RELFRAME_ON_TOOL }

  /// <summary>A call whose result is the point of a motion.</summary>
  public class ExpressionGeometricSimpleCall
  {
    public Call Call { get; set; }
  }

  /// <summary>The point of a motion: a name or aggregate as written, or the result of a call.</summary>
  public class ExpressionGeometric
  {
    private readonly string text;
    private readonly ExpressionGeometricSimpleCall call;

    public ExpressionGeometric(string text)
    {
      this.text = text;
    }

    public ExpressionGeometric(ExpressionGeometricSimpleCall call)
    {
      this.call = call;
    }

    public string ToKrl() => call != null ? call.Call.ToKrl() : text;
  }

  /// <summary>A motion: keyword, point(s) and approximation ("LIN XP1 C_DIS", "PTP_REL {X 10} #TOOL").</summary>
  public abstract class MovementBase : Statement
  {
    public ExpressionGeometric Point { get; set; }
    public BlendingParameters BlendingParameterFirst { get; set; }
    public BlendingParameters BlendingParameterSecond { get; set; }
    public bool Relative { get; set; }
    public RelativeDirection RelativeDirection { get; set; }

    protected abstract string Keyword { get; }

    protected virtual string Points => Point.ToKrl();

    private string Approximation(BlendingParameters blending, bool first)
    {
      switch (blending)
      {
        case BlendingParameters.None: return null;
        case BlendingParameters.vTRANS:
        case BlendingParameters.C_VEL: return "C_VEL";
        case BlendingParameters.oriTRANS:
        case BlendingParameters.C_ORI: return "C_ORI";
        default: return first && this is Ptp ? "C_PTP" : "C_DIS";
      }
    }

    public override string ToKrl()
    {
      var words = new List<string> { Keyword + (Relative ? "_REL" : ""), Points };
      if (Relative && RelativeDirection != RelativeDirection.Positive)
        words.Add(RelativeDirection == RelativeDirection.RELFRAME_ON_TOOL ? "#TOOL" : "#BASE");
      words.AddRange(new[] { Approximation(BlendingParameterFirst, true), Approximation(BlendingParameterSecond, false) }.Where(a => a != null).Distinct());
      return string.Join(" ", words);
    }
  }

  public class Ptp : MovementBase
  {
    protected override string Keyword => "PTP";
  }

  public class Lin : MovementBase
  {
    protected override string Keyword => "LIN";
  }

  public class Circ : MovementBase
  {
    public ExpressionGeometric HelpPoint { get; set; }

    protected override string Keyword => "CIRC";

    protected override string Points => HelpPoint.ToKrl() + ", " + Point.ToKrl();
  }

  /// <summary>A statement written as given.</summary>
  public class StatementGeneral : Statement
  {
    public string Stuff { get; set; }
    public string Comment { get; set; }

    public override string ToKrl() => Stuff + (string.IsNullOrEmpty(Comment) ? "" : " ;" + Comment);
  }

  /// <summary>An element of KRL text (constant, aggregate, name).</summary>
  public abstract class KrlElement
  {
    public abstract string ToKrl(Version version, IndentationCounter indentationCounter);

    public string ToKrl() => ToKrl(new Version(), new IndentationCounter());
  }

  /// <summary>A name with its indices: "$OUT[3]", "NAME[]" (a null index: the whole character array).</summary>
  public class IdReference : KrlElement
  {
    public string Name { get; set; }
    public List<KrlElement> Indices { get; } = new List<KrlElement>();

    public override string ToKrl(Version version, IndentationCounter indentationCounter) =>
      Indices.Count == 0 ? Name : Name + "[" + string.Join(",", Indices.Select(i => i?.ToKrl(version, indentationCounter))) + "]";
  }

  /// <summary>An arithmetic expression written as given.</summary>
  public class ExpressionArithmetic : KrlElement
  {
    public string DummyExpression { get; set; }

    public override string ToKrl(Version version, IndentationCounter indentationCounter) => DummyExpression;
  }

  /// <summary>"left = right".</summary>
  public class Assignment : Statement
  {
    private readonly IdReference left;
    private string right;

    public Assignment(IdReference left)
    {
      this.left = left;
    }

    public Assignment(Id variable, Expression value) : this(new IdReference { Name = variable.ToKrl() })
    {
      right = value.ToKrl();
    }

    public Assignment(string variable, string value) : this(new IdReference { Name = variable })
    {
      right = value;
    }

    public void SetRight(bool value) => right = value ? "TRUE" : "FALSE";

    public void SetRight(KrlElement value) => right = value.ToKrl();

    public override string ToKrl() => left.ToKrl() + " = " + right;
  }

  public abstract class ConstantGeneric<T> : KrlElement
  {
    protected ConstantGeneric(T value)
    {
      Value = value;
    }

    public T Value { get; }

    public override string ToKrl(Version version, IndentationCounter indentationCounter) => KRLVariables.ToKrl(Value);
  }

  public class ConstantBool : ConstantGeneric<bool>
  {
    public ConstantBool(bool value) : base(value)
    {
    }
  }

  public class ConstantInteger : ConstantGeneric<int>
  {
    public ConstantInteger(int value) : base(value)
    {
    }
  }

  public class ConstantReal : ConstantGeneric<double>
  {
    public ConstantReal(double value) : base(value)
    {
    }
  }

  public class ConstantString : ConstantGeneric<string>
  {
    public ConstantString(string value) : base(value)
    {
    }

    public override string ToKrl(Version version, IndentationCounter indentationCounter) => "\"" + Value + "\"";
  }

  /// <summary>An ENUM value, written with its "#".</summary>
  public class ConstantEnum : ConstantGeneric<string>
  {
    public ConstantEnum(string value) : base(value)
    {
    }

    public override string ToKrl(Version version, IndentationCounter indentationCounter) => "#" + Value;
  }

  /// <summary>One "NAME value" of an aggregate.</summary>
  public class AggregateComponent
  {
    public IdReference IdReference { get; set; }
    public KrlElement Constant { get; set; }
  }

  /// <summary>"{NAME value, NAME value}".</summary>
  public class Aggregate : KrlElement
  {
    public List<AggregateComponent> Components { get; } = new List<AggregateComponent>();

    public void AddAggregateComponent(AggregateComponent component) => Components.Add(component);

    /// <summary>A character array component is written by its name alone, as KRL writes it in an aggregate.</summary>
    public override string ToKrl(Version version, IndentationCounter indentationCounter) =>
      "{" + string.Join(",", Components.Select(c => c.IdReference.Name + " " + c.Constant.ToKrl(version, indentationCounter))) + "}";
  }
}

namespace BelneVel.Krl.Serialization
{
  /// <summary>Indentation of the KRL text being written.</summary>
  public class IndentationCounter
  {
  }

  public static class KrlValueExtensions
  {
    /// <summary>A KRL value text as the type: numbers, TRUE/FALSE, #ENUM values, "character arrays".</summary>
    public static object ConvertTo(this string text, Type type) =>
      type == typeof(string) ? text.Trim().Trim('"') : KRLVariables.FromKrl(text, type);
  }
}
