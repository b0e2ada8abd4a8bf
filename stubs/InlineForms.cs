// Stand-in for the host SDK's inline forms (BelneVel.Common.Technology.*): the provider base with its hooks, the
// form generator and its fields, the module being edited (lines held in memory) and the host's registry of providers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.Interfaces.Dialogs;
using BelneVel.Common.ResourceAccess;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.TechHandler2.FileWork;
using BelneVel.KRCModel.Robot.Variables;

namespace BelneVel.Common.Technology.TechHandler2
{
  public class InlineFormParameters : Dictionary<string, string>
  {
    public void AddOrChange(string key, string value) => this[key] = value;
  }

  public enum OpenActions
  {
    Insert, Add, Create, Select, RepeatLast, Edit, EditNested, EditFold, EditFoldLines, EditCurrentFold,
    EditCurrentTopLevelFold, EditOtherFold, Change, ChangeEdit, ChangeFunction, ReOpenFunction, Modify,
    ModifyByShortcut, Retouchup
  }

  public class OpenReason
  {
    public OpenReason(OpenActions openAction)
    {
      OpenAction = openAction;
    }

    public OpenActions OpenAction { get; }
  }

  [Flags]
  public enum MessageBoxButtons
  {
    None = 0,
    OK = 1,
    Ok = OK,
    Yes = 2,
    No = 4,
    Cancel = 8,
    YesNo = Yes | No,
    YesNoCancel = Yes | No | Cancel
  }

  public enum MessageBoxSymbols { Information, Question, Warning, Error, Stop, Cancel }

  /// <summary>Message boxes of an inline form, asked through the host's dialog service.</summary>
  public class Messages
  {
    private readonly IDialogService dialogs;

    public Messages(IDialogService dialogs)
    {
      this.dialogs = dialogs;
    }

    public MessageBoxButtons ShowMessageBox(string module, string key) =>
      ShowMessageBox(module, key, MessageBoxButtons.OK, MessageBoxSymbols.Information);

    /// <summary>The arguments fill the text's placeholders.</summary>
    public MessageBoxButtons ShowMessageBox(string module, string key, MessageBoxButtons buttons, MessageBoxSymbols symbol, params object[] args) =>
      ShowMessageBoxFromModule(module, module, key, buttons, symbol, args);

    /// <summary>A message box with the buttons given (text keys); returns the key of the button pressed, null for none.</summary>
    public string ShowMessageBox(MessageBoxSymbols symbol, string module, string[] buttons, string key, params object[] args) =>
      dialogs.ModalMessageBox(new FrameworkResourceAccessor(module, true), module, ToSymbol(symbol),
        buttons.Select(b => new DialogAnswer(b, b)).ToArray(), key, args ?? new object[0]).Key;

    /// <summary>A message in the host's message window (the stand-in's console).</summary>
    public void ShowMessage(string key) => Console.WriteLine(key);

    private static MessageBoxSymbol ToSymbol(MessageBoxSymbols symbol) =>
      symbol == MessageBoxSymbols.Question ? MessageBoxSymbol.Question : symbol == MessageBoxSymbols.Information ? MessageBoxSymbol.Information
      : symbol == MessageBoxSymbols.Warning ? MessageBoxSymbol.Warning : MessageBoxSymbol.Error;

    /// <summary>A message box with caption and text of the module's texts.</summary>
    public MessageBoxButtons ShowMessageBoxFromModule(string module, string captionKey, string key, MessageBoxButtons buttons, MessageBoxSymbols symbol, params object[] args) =>
      (MessageBoxButtons)dialogs.ModalMessageBox(new FrameworkResourceAccessor(module, true), captionKey, ToSymbol(symbol),
        (ApplicationServices.Dialogs.MessageBoxButtons)buttons, key, args);
  }

  public class SoftKeyBar
  {
    /// <summary>The host shows the bar's soft keys; the stand-in shows none.</summary>
    public void Show()
    {
    }
  }

  /// <summary>Soft-key bars of the technology package by name.</summary>
  public class SoftKeyBars : Dictionary<string, SoftKeyBar>
  {
    /// <summary>A bar with the commands of its soft keys (null: an empty key).</summary>
    public void AddSoftKeyBar(string name, params string[] commands) => this[name] = new SoftKeyBar();
  }

  /// <summary>The controller's variables as an inline form reads them.</summary>
  public class VariableProvider
  {
    private readonly IKRLVariables variables;

    public VariableProvider(IKRLVariables variables)
    {
      this.variables = variables;
    }

    public T GetVariable<T>(string name) => variables.ShowVar<T>("", name);
    public T GetVariable<T>(string module, string name) => variables.ShowVar<T>(module, name);
    public int GetIntVariable(string name) => GetVariable<int>(name);
    public bool GetBoolVariable(string name) => GetVariable<bool>(name);
    public double GetDoubleVariable(string name) => GetVariable<double>(name);

    /// <summary>The module the form edits: its data list (.dat) declares the local variables.</summary>
    public Module Module { get; set; }

    public T GetLocalVariable<T>(string name) => variables.ShowVar<T>(Module?.FileName ?? "", name);
    public void SetVariable(string name, string value) => variables.SetVar("", name, value);

    /// <summary>Known to the controller.</summary>
    public bool IsVariableDeclared(string name)
    {
      try
      {
        variables.ShowVar<string>("", name);
        return true;
      }
      catch (KeyNotFoundException)
      {
        return false;
      }
    }

    public bool IsVariableInitialized(string name) => IsVariableDeclared(name) && GetVariable<string>(name).Trim().Length > 0;

    public bool IsLocalVariableDeclared(string name) =>
      Module != null && IsVariableDeclared(name) && Declares(BelneVel.KrcFileLib.SystemInfo.ExpandToAbsoluteKRCPath(System.IO.Path.ChangeExtension(Module.FileName, ".dat"), true), name, false);

    /// <summary>Whether the data list file declares the variable (its name without index or component).</summary>
    private static bool Declares(string file, string name, bool globalOnly) =>
      System.IO.File.Exists(file) && System.IO.File.ReadLines(file).Any(line => System.Text.RegularExpressions.Regex.IsMatch(line,
        @"^\s*(DECL\s+)?" + (globalOnly ? "GLOBAL\\s+" : @"(GLOBAL\s+)?") + @"\w+\s+" + System.Text.RegularExpressions.Regex.Escape(name.Split('[', '.')[0]) + @"\b",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase));

    /// <summary>
    /// Controller path of the data list declaring the variable: the edited module's, else one declaring it GLOBAL or
    /// $config.dat; a variable no data list declares throws.
    /// </summary>
    public string GetPathOfVariable(string name)
    {
      string local = Module == null ? null : System.IO.Path.ChangeExtension(Module.FileName, ".dat");
      if (local != null && Declares(BelneVel.KrcFileLib.SystemInfo.ExpandToAbsoluteKRCPath(local, true), name, false)) return local;
      string root = BelneVel.KRCModel.KrcSettings.MapPath("KRC:\\");
      string file = (System.IO.Directory.Exists(root) ? System.IO.Directory.GetFiles(root, "*.dat", System.IO.SearchOption.AllDirectories) : new string[0])
        .FirstOrDefault(f => Declares(f, name, !System.IO.Path.GetFileName(f).Equals("$config.dat", StringComparison.OrdinalIgnoreCase)));
      if (file == null) throw new KeyNotFoundException("Variable not declared in a data list: " + name);
      return BelneVel.KrcFileLib.SystemInfo.ExpandToKRCPath(file);
    }

    /// <summary>Type of the variable as its value shows it ("{E6POS: ...}", TRUE, 12, 1.5, "text").</summary>
    public KrlVariableTypes GetTypeOfVariable(string name)
    {
      string value = GetVariable<string>(name).Trim();
      var structure = System.Text.RegularExpressions.Regex.Match(value, @"^\{\s*(\w+)\s*:");
      KrlVariableTypes type;
      if (structure.Success) return Enum.TryParse(structure.Groups[1].Value, true, out type) ? type : KrlVariableTypes.UNKNOWN;
      if (value.StartsWith("\"") || value.StartsWith("'")) return KrlVariableTypes.CHAR;
      if (value.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || value.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return KrlVariableTypes.BOOL;
      if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _)) return KrlVariableTypes.INT;
      if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)) return KrlVariableTypes.REAL;
      return KrlVariableTypes.UNKNOWN;
    }
  }

  /// <summary>Base of an inline form provider; the host opens and closes it and calls its hooks.</summary>
  public abstract class InlineFormProviderBase
  {
    private bool used;

    public string ProviderName { get; set; }
    public string ProviderCommand { get; set; }
    public OpenReason OpenReason { get; private set; }
    public Module Module { get; set; }
    public VariableProvider Variables { get; set; }
    public Messages Messages { get; set; }
    public InlineFormResources Resources { get; set; }
    /// <summary>What the form's structures get from it.</summary>
    public InlineFormConfiguration Configuration => new InlineFormConfiguration();
    /// <summary>Values kept for all forms while the host runs.</summary>
    public BelneVel.Common.Technology.DataModel.GlobalCache GlobalCache => BelneVel.Common.Technology.DataModel.GlobalCache.Shared;
    public BelneVel.Common.Technology.MovementBasics.Jogging Jogging { get; set; }
    public InlineFormCommands Commands { get; } = new InlineFormCommands();
    /// <summary>The host's services.</summary>
    public IServiceProvider Services { get; set; }
    public SoftKeyBars SoftKeyBars { get; } = new SoftKeyBars { { "Default", new SoftKeyBar() } };
    public InlineFormGenerator InlineFormGenerator { get; private set; }

    protected virtual void OnFirstUsing()
    {
    }

    protected T GetService<T>() where T : class => Services?.GetService(typeof(T)) as T;

    protected virtual bool CanOpenInlineForm() => true;

    /// <summary>Asked instead of CanOpenInlineForm when the form opens to change its fold.</summary>
    protected virtual bool CanChangeInlineForm() => true;

    /// <summary>Touch-up of the fold's point from the editor, without opening the form.</summary>
    protected virtual void OnExternalTouchUp(InlineFormParameters parameters)
    {
    }

    /// <summary>The form's control; a provider without a form of its own (one that only gives structures) shows none.</summary>
    protected virtual Control OnDisplayInlineForm(InlineFormParameters parameters, object[] transferParameters) => null;

    protected virtual bool CanCloseInlineForm() => true;

    protected virtual void OnCloseInlineForm(bool accept)
    {
    }

    /// <summary>What the host does to open the form: false when the provider refuses.</summary>
    public bool Open(OpenReason reason, InlineFormParameters parameters, params object[] transferParameters)
    {
      if (!used)
      {
        used = true;
        OnFirstUsing();
      }
      OpenReason = reason;
      if (!(reason.OpenAction == OpenActions.Change ? CanChangeInlineForm() : CanOpenInlineForm())) return false;
      InlineFormGenerator = new InlineFormGenerator();
      OnDisplayInlineForm(parameters ?? new InlineFormParameters(), transferParameters);
      return true;
    }
  }

  /// <summary>
  /// The host's registry of inline forms, as technology packages name them: provider name, provider type name and
  /// the commands the package offers. Providers are created by type name only when one is opened.
  /// </summary>
  public class InlineFormRegistry
  {
    public Dictionary<string, string> TypeNames { get; } = new Dictionary<string, string>();
    public Dictionary<string, string[]> Commands { get; } = new Dictionary<string, string[]>();

    public void Register(string providerName, string typeName, params string[] commands)
    {
      TypeNames.Add(providerName, typeName);
      Commands.Add(providerName, commands);
    }

    public InlineFormProviderBase Create(string providerName, string providerCommand)
    {
      var provider = (InlineFormProviderBase)Activator.CreateInstance(Type.GetType(TypeNames[providerName], true));
      provider.ProviderName = providerName;
      provider.ProviderCommand = providerCommand;
      return provider;
    }
  }
}

namespace BelneVel.Common.Technology.TechHandler2.FileWork
{
  /// <summary>The module being edited: its lines (numbered from 1) and the editor's cursor.</summary>
  public class Module
  {
    /// <summary>Whether the module is the robot's selected program.</summary>
    public bool IsProgramSelected { get; set; }

    private readonly List<string> lines;

    public Module(string fileName, IEnumerable<string> lines, int cursorLine)
    {
      FileName = fileName;
      this.lines = lines.ToList();
      LineCursorWasOnOpening = LineCursorIsOn = cursorLine;
      // The editor shows folds closed: a cursor on a fold's first line is on a closed fold.
      CursorWasOnClosedFoldOnOpening = cursorLine >= 1 && cursorLine <= this.lines.Count && IsFoldStart(this.lines[cursorLine - 1]);
    }

    public string FileName { get; }
    public IList<string> Lines => lines.AsReadOnly();
    public int LineCursorWasOnOpening { get; }
    public int LineCursorIsOn { get; set; }
    public bool CursorWasOnClosedFoldOnOpening { get; }

    public FoldModelFold FoldModel => new FoldModelFold(this, 1, lines.Count);

    internal static bool IsFoldStart(string line) => line.TrimStart().StartsWith(";FOLD", StringComparison.OrdinalIgnoreCase);
    internal static bool IsFoldEnd(string line) => line.TrimStart().StartsWith(";ENDFOLD", StringComparison.OrdinalIgnoreCase);

    private static string[] Split(string text) => text.Replace("\r\n", "\n").Split('\n');

    /// <summary>Inserts the text after line afterLine (0: at the top); returns the number of lines inserted.</summary>
    public int InsertLines(int afterLine, string text)
    {
      var newLines = Split(text);
      lines.InsertRange(afterLine, newLines);
      return newLines.Length;
    }

    public void DeleteLines(int line, int count) => lines.RemoveRange(line - 1, count);

    /// <summary>First and last line of the fold that starts at or encloses the line (innermost or outermost).</summary>
    internal Tuple<int, int> FoldAt(int line, bool topLevel)
    {
      Tuple<int, int> found = null;
      var open = new Stack<int>();
      for (int i = 1; i <= lines.Count; i++)
      {
        if (IsFoldStart(lines[i - 1])) open.Push(i);
        else if (IsFoldEnd(lines[i - 1]) && open.Count > 0)
        {
          int start = open.Pop();
          if (start <= line && line <= i && (found == null || topLevel == (start < found.Item1))) found = Tuple.Create(start, i);
        }
      }
      return found;
    }

    public void ReplaceCurrentTopLevelFold(string text)
    {
      var fold = FoldAt(LineCursorWasOnOpening, true);
      DeleteLines(fold.Item1, fold.Item2 - fold.Item1 + 1);
      InsertLines(fold.Item1 - 1, text);
    }

    public string GetLine(int line) => lines[line - 1];

    /// <summary>Declares the structure in the module's data list by its KRL type and value.</summary>
    public void Redeclare(Krl.GenericStructure structure) => Redeclare(structure.VariableName, structure.KrlTypeName, structure.ValueToKrl());

    /// <summary>Declares the structure GLOBAL in the robot's global data list.</summary>
    public void GlobalRedeclare(Krl.GenericStructure structure) => GlobalRedeclare(structure.VariableName, structure.KrlTypeName, structure.ValueToKrl());

    public void Redeclare(string name, string type, string value) => Declare(System.IO.Path.ChangeExtension(FileName, ".dat"), "DECL " + type, name, value);

    public void GlobalRedeclare(string name, string type, string value) => Declare(@"KRC:\R1\System\$config.dat", "DECL GLOBAL " + type, name, value);

    /// <summary>
    /// Replaces the variable's declaration in the data list, or adds it before ENDDAT, and gives the controller the value,
    /// as the controller does when the data list is saved.
    /// </summary>
    private static void Declare(string dataList, string declaration, string name, string value)
    {
      string file = BelneVel.KrcFileLib.SystemInfo.ExpandToAbsoluteKRCPath(dataList, true);
      var lines = System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file).ToList()
        : new List<string> { "DEFDAT " + System.IO.Path.GetFileNameWithoutExtension(file), "ENDDAT" };
      string line = declaration + " " + name + "=" + value;
      int old = lines.FindIndex(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\s*(DECL\s+)?(GLOBAL\s+)?\w+\s+" +
        System.Text.RegularExpressions.Regex.Escape(name) + @"\s*(=|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
      int end = lines.FindLastIndex(l => l.Trim().StartsWith("ENDDAT", StringComparison.OrdinalIgnoreCase));
      if (old >= 0) lines[old] = line;
      else lines.Insert(end >= 0 ? end : lines.Count, line);
      System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
      System.IO.File.WriteAllLines(file, lines);
      BelneVel.KRCModel.Robot.RobotImpl.Instance?.KRLVariables.SetVar("", name, value);
    }

    /// <summary>Inserts the text after the fold the cursor was on; returns the fold's last line.</summary>
    public int InsertLinesAfterCurrentFold(string text)
    {
      int end = FoldAt(LineCursorWasOnOpening, false).Item2;
      InsertLines(end, text);
      return end;
    }
  }

  /// <summary>A fold of a module (the module's fold model is the fold of all its lines).</summary>
  public class FoldModelFold
  {
    private readonly Module module;

    public FoldModelFold(Module module, int firstLine, int lastLine)
    {
      this.module = module;
      FirstLine = firstLine;
      LastLine = lastLine;
    }

    public int FirstLine { get; }
    public int LastLine { get; }
    public IEnumerable<string> Lines => module.Lines.Skip(FirstLine - 1).Take(LastLine - FirstLine + 1);

    /// <summary>The innermost fold that starts at or encloses the line.</summary>
    public FoldModelFold GetFoldByLineNumber(int line)
    {
      var fold = module.FoldAt(line, false);
      return new FoldModelFold(module, fold.Item1, fold.Item2);
    }
  }
}

namespace BelneVel.Common.Technology.InlineFormGeneration
{
  public class ChildBase
  {
    public string Key { get; set; }
    public string Label { get; set; }
    public string Unit { get; set; }
    public bool IsVisible { get; set; } = true;
    public bool IsEnabled { get; set; } = true;
    public bool Translate { get; set; }
  }

  /// <summary>A field with a value.</summary>
  public class InlineFormField<T> : ChildBase
  {
    public T Value { get; set; }
  }

  public class InlineFormListField : InlineFormField<string>
  {
    public bool TranslateValues { get; set; }

    /// <summary>The host shows the new items; the stand-in shows none.</summary>
    public void UpdateItems(Dictionary<string, string> items)
    {
    }
  }

  public class InlineFormBoolField : InlineFormField<bool>
  {
  }

  public class InlineFormTextField : InlineFormField<string>
  {
    public int MaxLength { get; set; }
  }

  /// <summary>A group of fields in a parameter list.</summary>
  public class InlineFormParameterGroup : ChildBase
  {
    public List<ChildBase> Children { get; } = new List<ChildBase>();
    /// <summary>The structure the group shows, if it shows one.</summary>
    public Krl.GenericStructure Structure { get; set; }

    public InlineFormTextField AddTextField(string key, string value, string label = null)
    {
      var field = new InlineFormTextField { Key = key, Value = value, Label = label };
      Children.Add(field);
      return field;
    }

    public ChildBase GetChildByName(string key) => Children.FirstOrDefault(c => c.Key == key);
  }

  /// <summary>The list a parameter-list button opens: groups of fields.</summary>
  public class InlineFormParameterList
  {
    public List<InlineFormParameterGroup> Groups { get; } = new List<InlineFormParameterGroup>();

    public InlineFormParameterGroup AddGroup(string key)
    {
      var group = new InlineFormParameterGroup { Key = key };
      Groups.Add(group);
      return group;
    }

    public InlineFormParameterGroup GetGroup(string key) => Groups.FirstOrDefault(g => g.Key == key);

    public InlineFormParameterGroup GetGroup(int index) => Groups[index];

    /// <summary>A group showing the structure's properties marked IsVisibleInParaList, in their order.</summary>
    public InlineFormParameterGroup AddGroup(Krl.GenericStructure structure)
    {
      var group = AddGroup(structure.VariableName);
      group.Structure = structure;
      UpdateFrom(structure);
      return group;
    }

    /// <summary>Shows the structure's values again in its group.</summary>
    public void UpdateFrom(Krl.GenericStructure structure)
    {
      var group = Groups.First(g => g.Structure == structure);
      group.Children.Clear();
      foreach (var property in structure.GetType().GetProperties()
        .Select(p => new { p, visible = (Attributes.IsVisibleInParaListAttribute)Attribute.GetCustomAttribute(p, typeof(Attributes.IsVisibleInParaListAttribute)) })
        .Where(p => p.visible != null).OrderBy(p => p.visible.Position))
        group.AddTextField(property.p.Name, BelneVel.KRCModel.Robot.Variables.KRLVariables.ToKrl(property.p.GetValue(structure)));
    }
  }

  /// <summary>A button of the form that opens its parameter list; Value is the button's text.</summary>
  public class InlineFormParameterListButton : InlineFormField<string>
  {
    public InlineFormParameterList ParameterList { get; } = new InlineFormParameterList();
    public int MaxLength { get; set; }
  }

  public class InlineFormIntField : InlineFormField<int>
  {
    public int Max { get; set; }
  }

  public class InlineFormRealField : InlineFormField<double>
  {
  }

  /// <summary>Builds an inline form from its fields (the host draws them, with their items, and passes the operator's input to
  /// the change callbacks; the stand-in gives the fields with their values).</summary>
  public class InlineFormGenerator
  {
    public InlineFormListField AddListField(string key, Dictionary<string, string> items, Action<ChildBase, string, string> changed) =>
      new InlineFormListField { Key = key };

    public InlineFormBoolField AddBoolField(string key, bool value, Action<ChildBase, bool, bool> changed) =>
      new InlineFormBoolField { Key = key, Value = value };

    public InlineFormIntField AddIntField(string key, int min, int max, int value, Action<ChildBase, int, int> changed) =>
      new InlineFormIntField { Key = key, Max = max, Value = value };

    public InlineFormRealField AddRealField(string key, double min, double max, double value, Action<ChildBase, double, double> changed) =>
      new InlineFormRealField { Key = key, Value = value };

    public InlineFormTextField AddTextField(string key, string value, string label = null, Action<ChildBase, string, string> changed = null) =>
      new InlineFormTextField { Key = key, Value = value, Label = label };

    /// <summary>The host redraws the form from its fields; the stand-in draws nothing.</summary>
    public void RefreshInlineForm()
    {
    }

    public InlineFormParameterListButton AddParameterListButton(string key) => new InlineFormParameterListButton { Key = key };

    /// <summary>A button whose parameter list shows the structures, one group each.</summary>
    public InlineFormParameterListButton AddParameterListButton(string key, Action<ChildBase, string, string> changed, Action closed, params Krl.GenericStructure[] structures)
    {
      var button = AddParameterListButton(key);
      foreach (var structure in structures) button.ParameterList.AddGroup(structure);
      return button;
    }

    public InlineFormListField AddListField<T>(string key, Dictionary<string, T> items, Action<ChildBase, string, string> changed) =>
      new InlineFormListField { Key = key };

    /// <summary>The host takes over what the operator is still typing; the stand-in's input is taken at once.</summary>
    public void UpdatePendingInputs()
    {
    }

    /// <summary>The host redraws the open parameter list; the stand-in draws nothing.</summary>
    public void RefreshVisibleParameterList()
    {
    }

    /// <summary>The host closes the parameter list the operator has open; the stand-in has none open.</summary>
    public void CloseVisibleParameterList()
    {
    }

    /// <summary>The host stops redrawing the form until the matching ResumeRefreshInlineForm; the stand-in draws nothing.</summary>
    public void SuspendRefreshInlineForm()
    {
    }

    public void ResumeRefreshInlineForm()
    {
    }

    public Control GenerateControl(string sectionLabel) => new ContentControl { Content = sectionLabel };
  }
}
