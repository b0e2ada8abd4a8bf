/*
 * Unit tests for the Smart HMI motion-form support, run with xUnit, which builds a new instance
 * for each test. The constructor creates a unique temp folder, starts a Host on it, writes a small
 * Prog.dat and seeds host variables. Dispose then deletes that folder. The tests build KRL
 * structures through a bare provider, check option-to-point-type mapping, check Helper's typing
 * and value lookups, and check that TouchUpProvider rewrites a global data file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelneVel.Common.Technology.TechHandler2;
using Module = BelneVel.Common.Technology.TechHandler2.FileWork.Module;
using BelneVel.SeldeTra.SmartHmi.Common;
using BelneVel.SeldeTra.SmartHmi.Helpers;
using HmiHost;
using Xunit;

namespace BelneVel.Tests.Part004
{
  /// <summary>
  /// What the motion inline forms rest on and runs under Mono: the forms themselves (WopInlineFormBase) override the
  /// WPF-typed OnDisplayInlineForm and do not load, so their structures get a provider without a form of its own.
  /// </summary>
  public class MotionFormsTests : IDisposable
  {
    /// <summary>
    /// Adds nothing to its base. It only lets structures be built with a provider that has no form
    /// behind it.
    /// </summary>
    private class Provider : InlineFormProviderBase
    {
    }

    /// <summary>
    /// The GUID gives each test instance its own folder, so tests never share files.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "part004-" + Guid.NewGuid());
    private readonly Host host;
    private readonly VariableProvider variables;

    public MotionFormsTests()
    {
      host = Host.Start(folder);
      var dat = Path.Combine(folder, "KRC", "R1", "Program", "Prog.dat");
      Directory.CreateDirectory(Path.GetDirectoryName(dat));
      // Only XP1 and COUNT are declared in the module's data file. The assertions on XP1 expect
      // Local for that reason, while SPEED, set only through SetVar, comes out Global.
      File.WriteAllLines(dat, new[] { "DEFDAT Prog", "DECL E6POS XP1={X 1}", "DECL INT COUNT=4", "ENDDAT" });
      variables = new VariableProvider(host.Variables) { Module = new Module(@"KRC:\R1\Program\Prog.src", new string[0], 1) };
      // Each entry splits at '=' into name and value. This works because no value holds a second
      // '='. For example, "XP[3,4]={E6POS: X 3}" gives the name "XP[3,4]".
      foreach (var v in new[] { "XP1={E6POS: X 1}", "XP2={E6POS: X 2}", "COUNT=4", "SPEED=1.5", "ON=TRUE", "I=3", "J=4", "XP[3,4]={E6POS: X 3}" })
        host.Variables.SetVar("", v.Split('=')[0], v.Split('=')[1]);
    }

    /// <summary>
    /// Recursive delete, so the data files written by the tests go too.
    /// </summary>
    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void StartRegistersTheElevenInlineFormsByName()
    {
      // Only type names qualified with the SmartHmi assembly count as the forms under test.
      var forms = host.InlineForms.TypeNames.Values.Where(t => t.EndsWith(", BelneVel.SeldeTra.SmartHmi")).ToList();
      Assert.Equal(11, forms.Count);
      // The true argument makes GetType throw, so any name that does not resolve fails the test.
      Assert.All(forms, t => Type.GetType(t, true));
    }

    [Theory]
    [InlineData("E6PosStructure", "{E6POS: X 1.5, Y -2, Z 300, A 0, B 90, C -45, S 2, T 10, E1 0, E2 0, E3 0, E4 0, E5 0, E6 12.5}")]
    [InlineData("PosStructure", "{POS: X 1, Y 2, Z 3, A 4, B 5, C 6, S 6, T 27}")]
    [InlineData("FrameStructure", "{FRAME: X 10, Y 0, Z -5, A 0, B 0, C 180}")]
    [InlineData("AxisStructure", "{AXIS: A1 10, A2 -90, A3 90, A4 0, A5 45.5, A6 0}")]
    [InlineData("E6AxisStructure", "{E6AXIS: A1 0, A2 -90, A3 90, A4 0, A5 0, A6 0, E1 100, E2 0, E3 0, E4 0, E5 0, E6 0}")]
    [InlineData("FDatStructure", "{FDAT: TOOL_NO 2, BASE_NO 3, IPO_FRAME #TCP}")]
    [InlineData("PointDataStruc", "{PointDataStruc: MotionType #TYP_LIN, IpoMode #TCP, OriType #Constant, CircType #Path, BlendingMode #CVEL, CollisionMonitoringIndex 2}")]
    public void KrlStructureIsReadFromKrlAndWrittenBackInComponentOrder(string type, string krl)
    {
      // The structure type is looked up by name and built with a bare Provider and the variable
      // name "V".
      var structure = (StructureBase)Activator.CreateInstance(typeof(StructureBase).Assembly.GetType("BelneVel.SeldeTra.SmartHmi.Common." + type), new Provider(), "V");
      structure.InitFromKrlValue(krl);
      // The expected text drops the type tag and the spaces after commas. For example, "{FRAME: X
      // 10, Y 0, Z -5, A 0, B 0, C 180}" becomes "{X 10,Y 0,Z -5,A 0,B 0,C 180}".
      Assert.Equal("{" + krl.Substring(krl.IndexOf(':') + 2).Replace(", ", ","), structure.ToKrl());
    }

    [Fact]
    public void OptionsGiveThePointTypeWrittenAndTheWidestTypeDeclared()
    {
      var options = new OptionsStructure(new Provider(), "Options", "Cartesian", false, true, false);
      // Cartesian with status and turn written gives TYP_POS. Without them it gives TYP_FRAME, yet
      // the type to declare stays E6POS.
      Assert.Equal(PositionType.TYP_POS, options.getPointType());
      options.WithStatusTurn = false;
      Assert.Equal(PositionType.TYP_FRAME, options.getPointType());
      Assert.Equal(PositionType.TYP_E6POS, options.getPointTypeToDeclare());
      options.CoordsType = "Articular";
      // Articular gives TYP_AXIS to write and TYP_E6AXIS to declare.
      Assert.Equal(PositionType.TYP_AXIS, options.getPointType());
      Assert.Equal(PositionType.TYP_E6AXIS, options.getPointTypeToDeclare());
    }

    [Fact]
    public void FieldTextsAreTypedAsValueOrLocalOrGlobalVariable()
    {
      Assert.Equal(VariableType.Value | VariableType.Int, Helper.GetFieldValueType(variables, "100"));
      Assert.Equal(VariableType.Value | VariableType.Real, Helper.GetFieldValueType(variables, "-0.5"));
      Assert.Equal(VariableType.Value | VariableType.Bool, Helper.GetFieldValueType(variables, "true"));
      Assert.Equal(VariableType.Variable | VariableType.Local | VariableType.E6Pos, Helper.GetFieldValueType(variables, "XP1"));
      Assert.Equal(VariableType.Variable | VariableType.Global | VariableType.Real, Helper.GetFieldValueType(variables, "SPEED"));
      Assert.Equal(VariableType.Variable | VariableType.Undeclared, Helper.GetFieldValueType(variables, "NOPE"));
      // Only a text that is neither a value nor a name is None.
      Assert.True(Helper.GetFieldValueType(variables, "1e5").Is(VariableType.None));
      Assert.False(Helper.GetFieldValueType(variables, "100").Is(VariableType.None));
      Assert.Equal(PositionType.TYP_E6POS, Helper.GetFieldValueType(variables, "XP1").ToPositionType());
    }

    [Fact]
    public void ValuesAreReadFromLiteralsOrVariablesOfAFittingType()
    {
      int i;
      double d;
      // A lookup succeeds only when the stored or literal type fits the out type. An INT literal
      // fills a double, but a REAL will not fill an int and a BOOL will not fill a double.
      Assert.True(Helper.GetValue("COUNT", variables, out i) && i == 4);
      Assert.True(Helper.GetValue("12", variables, out d) && d == 12);
      Assert.True(Helper.GetValue("SPEED", variables, out d) && d == 1.5);
      Assert.False(Helper.GetValue("SPEED", variables, out i));
      Assert.False(Helper.GetValue("ON", variables, out d));
      Assert.Equal("%", Helper.GetVelocityUnit(MotionType.TYP_PTP));
      Assert.Equal("m/s", Helper.GetVelocityUnit(MotionType.TYP_CIRC));
    }

    [Fact]
    public void PointNamesResolveTableIndicesAndTakeTheNextFreeNumber()
    {
      Assert.Equal("P[3,4]", Helper.RealParamTable(variables, "P[I,J]"));
      Assert.Equal("ErreurParam!", Helper.RealParamTable(variables, "P[K,J]"));
      Assert.Equal("ErreurVar!", Helper.RealParamTable(variables, "Q[I]"));
      Assert.Equal("P3", Helper.GetNextDisplayName(variables, new PointModel("P1")));
    }

    [Fact]
    public void TouchUpRedeclaresAGlobalPointInPlaceOrBeforeEnddat()
    {
      // The module's data list needs the form as provider (WPF-bound); the global data list needs none.
      var file = Path.Combine(folder, "KRC", "R1", "System", "GLOBAL_POINTS.DAT");
      Directory.CreateDirectory(Path.GetDirectoryName(file));
      // XP10 comes before XP1, so the assertion also shows that only the line for XP1 itself is
      // replaced, not one whose name starts with XP1.
      File.WriteAllLines(file, new[] { "DEFDAT GLOBAL_POINTS PUBLIC", "DECL GLOBAL E6POS XP10={X 9}", "DECL GLOBAL E6POS XP1={X 1}", "ENDDAT", "" });
      // Redeclare is a non-public instance method and is reached through reflection.
      var redeclare = typeof(TouchUpProvider).GetMethod("Redeclare", BindingFlags.Instance | BindingFlags.NonPublic);
      var touchUp = new TouchUpProvider(null);
      redeclare.Invoke(touchUp, new object[] { "XP1", "E6POS", "{X 2}", true });
      redeclare.Invoke(touchUp, new object[] { "XP2", "POS", "{X 3}", true });
      // XP1 is rewritten in place, with spaces around '='. XP2 was absent, so it is added just
      // before ENDDAT.
      Assert.Equal(new[] { "DEFDAT GLOBAL_POINTS PUBLIC", "DECL GLOBAL E6POS XP10={X 9}", "DECL GLOBAL E6POS XP1 = {X 2}", "DECL GLOBAL POS XP2 = {X 3}", "ENDDAT", "" }, File.ReadAllLines(file));
    }
  }
}
