// Stand-in for the robot controller (BelneVel.KRCModel.Robot.Variables): a KRL expression evaluated over the
// controller's variables, as the controller's show-expression does (StrClear, NOT/AND/OR/EXOR, comparisons).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BelneVel.KRCModel.Robot.Variables
{
  internal class KrlExpression
  {
    private static readonly Regex token = new Regex(@"\s*(""[^""]*""|==|<>|<=|>=|[<>()]|#?\$?[\w.\[\],]+)");
    private readonly IKRLVariables variables;
    private readonly List<string> tokens = new List<string>();
    private int position;

    private KrlExpression(IKRLVariables variables, string expression)
    {
      this.variables = variables;
      foreach (Match match in token.Matches(expression)) tokens.Add(match.Groups[1].Value);
    }

    /// <summary>The value as KRL text; a variable the controller does not know throws.</summary>
    public static string Evaluate(IKRLVariables variables, string expression)
    {
      Match clear = Regex.Match(expression.Trim(), @"^StrClear\((.+)\)$", RegexOptions.IgnoreCase);
      if (clear.Success)
      {
        variables.ShowVar<string>("", clear.Groups[1].Value);
        variables.SetVar("", clear.Groups[1].Value, "\"\"");
        return "TRUE";
      }
      var parser = new KrlExpression(variables, expression);
      string value = parser.Or();
      if (parser.position != parser.tokens.Count) throw new FormatException("Not a KRL expression: " + expression);
      return value;
    }

    private bool Next(string word)
    {
      if (position < tokens.Count && tokens[position].Equals(word, StringComparison.OrdinalIgnoreCase))
      {
        position++;
        return true;
      }
      return false;
    }

    private static string Krl(bool value) => value ? "TRUE" : "FALSE";

    private static bool Bool(string value) => (bool)KRLVariables.FromKrl(value, typeof(bool));

    private string Or()
    {
      string value = And();
      while (true)
      {
        if (Next("OR")) value = Krl(Bool(value) | Bool(And()));
        else if (Next("EXOR")) value = Krl(Bool(value) ^ Bool(And()));
        else return value;
      }
    }

    private string And()
    {
      string value = Not();
      while (Next("AND")) value = Krl(Bool(value) & Bool(Not()));
      return value;
    }

    private string Not() => Next("NOT") ? Krl(!Bool(Not())) : Compare();

    private string Compare()
    {
      string left = Primary();
      foreach (string op in new[] { "==", "<>", "<=", ">=", "<", ">" })
      {
        if (!Next(op)) continue;
        string right = Primary();
        double l, r;
        int order = double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out l) && double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out r)
          ? l.CompareTo(r) : string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        switch (op)
        {
          case "==": return Krl(order == 0);
          case "<>": return Krl(order != 0);
          case "<=": return Krl(order <= 0);
          case ">=": return Krl(order >= 0);
          case "<": return Krl(order < 0);
          default: return Krl(order > 0);
        }
      }
      return left;
    }

    private string Primary()
    {
      if (Next("("))
      {
        string value = Or();
        if (!Next(")")) throw new FormatException("Missing )");
        return value;
      }
      if (position >= tokens.Count) throw new FormatException("Value missing");
      string word = tokens[position++];
      double number;
      if (word.StartsWith("\"") || word.StartsWith("#") || word.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || word.Equals("FALSE", StringComparison.OrdinalIgnoreCase)
          || double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        return word;
      return variables.ShowVar<string>("", word);
    }
  }
}
