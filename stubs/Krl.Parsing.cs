// Stand-in for the host SDK (BelneVel.Krl declarations, BelneVel.Krl.Parsing): the declarations of the controller's
// KRL modules, read from the .dat files given to the model (lines numbered from 1), written back as KRL text; the
// functions of their .src/.sub files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelneVel.Krl.Contexts;
using BelneVel.Krl.Messenger;

namespace BelneVel.Krl
{
  public class Identifier
  {
    public Identifier(string name)
    {
      Name = name;
    }

    public string Name { get; set; }
  }

  /// <summary>One declaration of a module's data list and the file lines it was read from.</summary>
  public class Declaration
  {
    public Identifier Id { get; set; }
    public bool IsGlobal { get; set; }
    public Module Module { get; set; }
    public int ParsedFromLine { get; set; }
    public int ParsedToLine { get; set; }

    protected string GlobalPrefix => IsGlobal ? "GLOBAL " : "";
  }

  /// <summary>An I/O of a signal: $IN[n] or $OUT[n].</summary>
  public class SignalIo
  {
    public bool In { get; set; }
    public uint Index { get; set; }

    public string ToKrl() => (In ? "$IN[" : "$OUT[") + Index + "]";
  }

  public class Signal : Declaration
  {
    public SignalIo StartIo { get; set; }
    public SignalIo EndIo { get; set; }

    public string ToKrl() => GlobalPrefix + "SIGNAL " + Id.Name + " " + StartIo.ToKrl() + (EndIo != null ? " TO " + EndIo.ToKrl() : "");
  }

  public class EnumerationItem
  {
    public EnumerationItem(string name)
    {
      Name = name;
    }

    public string Name { get; set; }
  }

  public class Enumeration : Declaration
  {
    public string Name => Id.Name;
    public IList<EnumerationItem> Items { get; } = new List<EnumerationItem>();

    public string ToKrl() => GlobalPrefix + "ENUM " + Name + " " + string.Join(",", Items.Select(item => item.Name));
  }

  public class Structure : Declaration
  {
  }

  /// <summary>A DEF or DEFFCT of a module; the main function is the first DEF named like the module.</summary>
  public class Function
  {
    public string Name { get; set; }
    public bool Global { get; set; }
    public bool IsMainfunction { get; set; }
    /// <summary>The parameters as declared ("X :IN", "P :OUT").</summary>
    public List<string> ParamterDefinitions { get; set; } = new List<string>();
  }

  public enum SearchScope
  {
    Local,
    Global
  }

  /// <summary>The declarations of a module's .dat file; the list is read from the file's first line.</summary>
  public class DeclarationList
  {
    public List<Declaration> Declarations { get; } = new List<Declaration>();
    public int ParsedFromLine { get; } = 1;

    public Declaration GetDeclaration(string name) =>
      Declarations.FirstOrDefault(d => string.Equals(d.Id.Name, name, StringComparison.OrdinalIgnoreCase));
  }

  /// <summary>A KRL module: its files (.src/.dat/.sub) share Path, the full path without extension.</summary>
  public class Module
  {
    public string Name { get; set; }
    public string Path { get; set; }
    public DeclarationList DeclarationList { get; } = new DeclarationList();

    /// <summary>Global scope: only the declarations made global (GLOBAL in a PUBLIC data list, or in $CONFIG).</summary>
    internal IEnumerable<T> Find<T>(string name, SearchScope scope) where T : Declaration =>
      DeclarationList.Declarations.OfType<T>().Where(d => string.Equals(d.Id.Name, name, StringComparison.OrdinalIgnoreCase) && (scope == SearchScope.Local || d.IsGlobal));

    public Enumeration GetEnumeration(string name, SearchScope scope) => Find<Enumeration>(name, scope).FirstOrDefault();

    public Enumeration GetEnumeration(string name) => GetEnumeration(name, SearchScope.Local);

    /// <summary>The functions (DEF/DEFFCT) of the module's .src/.sub files.</summary>
    public List<Function> Functions { get; } = new List<Function>();

    public IEnumerable<Contexts.ContextDeclaration> GetGlobalDeclarations() =>
      DeclarationList.Declarations.Where(d => d.IsGlobal).Select(d => new Contexts.ContextId(d));

    public Structure GetStruct(string name, SearchScope scope) => Find<Structure>(name, scope).FirstOrDefault();
  }
}

namespace BelneVel.Krl.Contexts
{
  /// <summary>A declaration as found in its module.</summary>
  public class ContextDeclaration
  {
    public ContextDeclaration(BelneVel.Krl.Declaration declaration)
    {
      Declaration = declaration;
    }

    public BelneVel.Krl.Declaration Declaration { get; }
  }

  /// <summary>A declaration of a named data object.</summary>
  public class ContextId : ContextDeclaration
  {
    public ContextId(BelneVel.Krl.Declaration declaration) : base(declaration)
    {
    }

    public BelneVel.Krl.Identifier Id => Declaration.Id;
  }
}

namespace BelneVel.Krl.Messenger
{
  /// <summary>Receives the reader's messages.</summary>
  public class MessageHandler
  {
  }
}

namespace BelneVel.Krl.Parsing
{
  using BelneVel.Krl;

  /// <summary>The modules of the files added, with their declarations.</summary>
  public class KrlModel
  {
    private readonly Dictionary<string, Module> modules = new Dictionary<string, Module>(StringComparer.OrdinalIgnoreCase);
    private static readonly Regex prefix = new Regex(@"^((DECL|GLOBAL|CONST)\s+)*", RegexOptions.IgnoreCase);
    private static readonly Regex io = new Regex(@"\$(IN|OUT)\[\s*(\d+)\s*\]", RegexOptions.IgnoreCase);

    public KrlModel(MessageHandler messageHandler)
    {
    }

    public IEnumerable<Module> Modules => modules.Values;

    public void AddModuleParts(string[] files)
    {
      foreach (string file in files)
        AddModulePart(File.ReadAllText(file), file);
    }

    public void AddModulePart(string file) => AddModuleParts(new[] { file });

    /// <summary>Adds the text of a module file (.dat: its declarations; .src/.sub: its functions) under the file's path.</summary>
    public void AddModulePart(string text, string file)
    {
      string path = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file));
      if (!modules.TryGetValue(path, out Module module))
      {
        module = new Module { Name = Path.GetFileNameWithoutExtension(file), Path = path };
        modules.Add(path, module);
      }
      string[] lines = text.Replace("\r\n", "\n").Split('\n');
      if (string.Equals(Path.GetExtension(file), ".dat", StringComparison.OrdinalIgnoreCase))
        ReadDataList(module, lines);
      else
        foreach (Match def in lines.Select(l => Regex.Match(l.Split(';')[0], @"^\s*(GLOBAL\s+)?(DEF|DEFFCT\s+\w+(\[\s*\d*\s*\])?)\s+(\w+)\s*\(([^)]*)", RegexOptions.IgnoreCase)).Where(m => m.Success))
          module.Functions.Add(new Function
          {
            Name = def.Groups[4].Value,
            Global = def.Groups[1].Success,
            ParamterDefinitions = def.Groups[5].Value.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList(),
            IsMainfunction = module.Functions.Count == 0 && def.Groups[4].Value.Equals(module.Name, StringComparison.OrdinalIgnoreCase)
          });
    }

    /// <summary>Replaces what the file gave the model by the new text (an empty text takes it out).</summary>
    public void ReplaceModulePart(string text, string file)
    {
      string path = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file));
      if (modules.TryGetValue(path, out Module module))
      {
        if (string.Equals(Path.GetExtension(file), ".dat", StringComparison.OrdinalIgnoreCase))
          module.DeclarationList.Declarations.Clear();
        else
          module.Functions.Clear();
      }
      AddModulePart(text, file);
    }

    public IEnumerable<Function> GetFunctions() => Modules.SelectMany(m => m.Functions);

    private static void ReadDataList(Module module, string[] lines)
    {
      bool isPublic = false;
      bool isConfig = module.Name.Equals("$config", StringComparison.OrdinalIgnoreCase);
      for (int i = 0; i < lines.Length; i++)
      {
        string code = lines[i].Split(';')[0].Trim();
        Match defdat = Regex.Match(code, @"^DEFDAT\s+\$?\w+(\s+PUBLIC)?", RegexOptions.IgnoreCase);
        if (defdat.Success)
        {
          isPublic = defdat.Groups[1].Success;
          continue;
        }
        Match head = prefix.Match(code);
        bool global = isConfig || isPublic && head.Value.ToUpperInvariant().Contains("GLOBAL");
        string[] words = code.Substring(head.Length).Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2 || code.StartsWith("&") || Regex.IsMatch(words[0], @"^(ENDDAT|IMPORT|EXT|EXTFCT)$", RegexOptions.IgnoreCase))
          continue;
        var found = new List<Declaration>();
        switch (words[0].ToUpperInvariant())
        {
          case "ENUM":
            var enumeration = new Enumeration();
            foreach (string item in (words.Length > 2 ? words[2] : "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
              enumeration.Items.Add(new EnumerationItem(item.Trim()));
            found.Add(enumeration);
            break;
          case "SIGNAL":
            MatchCollection ios = io.Matches(words.Length > 2 ? words[2] : "");
            var signal = new Signal();
            if (ios.Count > 0) signal.StartIo = ToIo(ios[0]);
            if (ios.Count > 1) signal.EndIo = ToIo(ios[1]);
            found.Add(signal);
            break;
          case "STRUC":
            found.Add(new Structure());
            break;
          default:
            // TYPE name1[=value], name2...: one declaration per name (commas inside {} [] "" do not separate).
            foreach (string part in SplitTopLevel(code.Substring(head.Length + words[0].Length)))
            {
              Match name = Regex.Match(part.Trim(), @"^\$?\w+");
              if (name.Success) found.Add(new Declaration { Id = new Identifier(name.Value) });
            }
            break;
        }
        foreach (Declaration declaration in found)
        {
          if (declaration.Id == null) declaration.Id = new Identifier(words[1].Trim());
          declaration.IsGlobal = global;
          declaration.Module = module;
          declaration.ParsedFromLine = declaration.ParsedToLine = i + 1;
          module.DeclarationList.Declarations.Add(declaration);
        }
      }
    }

    private static SignalIo ToIo(Match match) =>
      new SignalIo { In = match.Groups[1].Value.Equals("IN", StringComparison.OrdinalIgnoreCase), Index = uint.Parse(match.Groups[2].Value) };

    private static IEnumerable<string> SplitTopLevel(string text)
    {
      int depth = 0, start = 0;
      bool quoted = false;
      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];
        if (c == '"') quoted = !quoted;
        else if (!quoted && (c == '{' || c == '[')) depth++;
        else if (!quoted && (c == '}' || c == ']')) depth--;
        else if (!quoted && depth == 0 && c == ',')
        {
          yield return text.Substring(start, i - start);
          start = i + 1;
        }
      }
      yield return text.Substring(start);
    }

    private IEnumerable<T> FindGlobal<T>(string name) where T : Declaration =>
      Modules.SelectMany(module => module.Find<T>(name, SearchScope.Global));

    public ContextDeclaration GetGlobalDeclaration(string name)
    {
      Declaration declaration = FindGlobal<Declaration>(name).FirstOrDefault();
      return declaration != null ? new ContextDeclaration(declaration) : null;
    }

    public Enumeration GetGlobalEnumeration(string name) => FindGlobal<Enumeration>(name).FirstOrDefault();

    public Structure GetStruct(string name) => FindGlobal<Structure>(name).FirstOrDefault();
  }
}
