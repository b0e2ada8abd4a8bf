// Stand-in for the host SDK's controller file access (BelneVel.KrcFileLib*): controller paths (KRC:\...) over the
// stand-in controller's file system (see KrcSettings.DataFolder), module files and their header lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelneVel.KRCModel;

namespace BelneVel.KrcFileLib
{
  public static class SystemInfo
  {
    public static bool IsKRCPath(string path, bool ignoreCase)
    {
      return path != null && path.StartsWith("KRC:", ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }

    /// <summary>The controller path of a file under the data folder; other paths stay as they are.</summary>
    public static string ExpandToKRCPath(string path, bool ignoreCase = true)
    {
      string root = KrcSettings.MapPath("KRC:\\");
      string full = Path.GetFullPath(path);
      if (!full.StartsWith(root, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
        return path;
      return "KRC:\\" + full.Substring(root.Length).Replace('/', '\\');
    }

    public static string ExpandToAbsoluteKRCPath(string krcPath, bool ignoreCase = true)
    {
      return IsKRCPath(krcPath, ignoreCase) ? KrcSettings.MapPath(krcPath) : krcPath;
    }

    /// <summary>A KRL module name: a KRL name of at most 24 characters (any .src/.sub/.dat extension aside).</summary>
    public static bool IsValidKRLModuleName(string path)
    {
      string name = Path.GetFileNameWithoutExtension(path.Replace('\\', '/'));
      return Regex.IsMatch(name, @"^[A-Za-z_$][A-Za-z0-9_$]{0,23}$");
    }
  }

  /// <summary>Header lines "&amp;PARAM name = value" of a module file.</summary>
  public class KRLUserAttributes
  {
    private readonly string file;

    internal KRLUserAttributes(string file)
    {
      this.file = file;
    }

    public bool IsSynchronized => File.Exists(file);

    private List<string> Lines => File.ReadAllLines(file).ToList();

    private static Match Parse(string line) => Regex.Match(line, @"^\s*&PARAM\s+(?<name>\S+)\s*=\s*(?<value>.*?)\s*$", RegexOptions.IgnoreCase);

    public bool ContainsName(string name) => Lines.Any(l => Parse(l).Groups["name"].Value.Equals(name, StringComparison.OrdinalIgnoreCase));

    public string this[string name]
    {
      get { return Lines.Select(Parse).First(m => m.Groups["name"].Value.Equals(name, StringComparison.OrdinalIgnoreCase)).Groups["value"].Value; }
      set
      {
        List<string> lines = Lines;
        int i = lines.FindIndex(l => Parse(l).Groups["name"].Value.Equals(name, StringComparison.OrdinalIgnoreCase));
        lines[i] = "&PARAM " + name + " = " + value;
        File.WriteAllLines(file, lines);
      }
    }

    public void Add(string name, string value)
    {
      List<string> lines = Lines;
      lines.Insert(lines.TakeWhile(l => l.TrimStart().StartsWith("&")).Count(), "&PARAM " + name + " = " + value);
      File.WriteAllLines(file, lines);
    }
  }

  /// <summary>A controller file, or a module (path without extension: its .src/.sub and .dat files).</summary>
  public class KRCFileInfo
  {
    private static readonly string[] ModuleExtensions = { ".src", ".sub", ".dat" };

    public KRCFileInfo(string path)
    {
      FullName = path;
    }

    public string FullName { get; }

    private string RealPath => SystemInfo.ExpandToAbsoluteKRCPath(FullName, true);

    private bool IsModule => Path.GetExtension(RealPath) == "";

    private IEnumerable<string> Files => IsModule ? ModuleExtensions.Select(e => RealPath + e).Where(File.Exists) : new[] { RealPath }.Where(File.Exists);

    public bool Exists => Files.Any();

    public DateTime LastWriteTime => File.GetLastWriteTime(RealPath);

    /// <summary>The module's header: its "&amp;COMMENT".</summary>
    public KRLModulInfo KRLModulInfo => new KRLModulInfo { Comment = Implementation.KRCSyncModuleCommands.GetProperties(FullName, Implementation.ModuleInfoPropertyFlags.ModuleComment).Comment };

    public KRLUserAttributes KRLUserAttributes => new KRLUserAttributes(Files.First(f => !f.EndsWith(".dat", StringComparison.OrdinalIgnoreCase) || !IsModule));

    public void CopyTo(string target, bool overwrite, bool createFolder)
    {
      string realTarget = SystemInfo.ExpandToAbsoluteKRCPath(target, true);
      if (!Exists)
        throw new FileNotFoundException("File not found", FullName);
      foreach (string file in Files)
      {
        string to = IsModule ? realTarget + Path.GetExtension(file) : realTarget;
        if (createFolder)
          Directory.CreateDirectory(Path.GetDirectoryName(to));
        File.Copy(file, to, overwrite);
      }
    }

    public void Delete(bool withModuleFiles)
    {
      foreach (string file in Files.ToList())
        File.Delete(file);
    }
  }

  public class KRLModulInfo
  {
    public string Comment { get; set; }
  }

  public enum PathMode { AbsolutePath, EnsureFullPath }

  [Flags]
  public enum ModuleParts { Src = 1, Dat = 2 }

  public static class KRCDirectory
  {
    /// <summary>The files of the folder (and its subfolders when asked), by name: full paths on the host's disk, or
    /// (AbsolutePath) the folder's path combined with the file's.</summary>
    public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption, PathMode pathMode, bool ignoreCase)
    {
      string folder = KrcSettings.MapPath(path);
      return Directory.GetFiles(folder, searchPattern, searchOption).OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
        .Select(f => pathMode == PathMode.EnsureFullPath ? f : Path.Combine(path, f.Substring(folder.Length + 1))).ToArray();
    }

    /// <summary>The subfolders, as full paths on the host's disk.</summary>
    public static string[] GetDirectories(string path, string searchPattern, SearchOption searchOption, PathMode pathMode)
    {
      return Directory.GetDirectories(KrcSettings.MapPath(path), searchPattern, searchOption);
    }

    public static bool Exists(string path) => Directory.Exists(KrcSettings.MapPath(path));

    public static void CreateDirectory(string path) => Directory.CreateDirectory(KrcSettings.MapPath(path));

    public static void Delete(string path) => Directory.Delete(KrcSettings.MapPath(path));
  }

  /// <summary>
  /// Controller files (KRC:\...) and host files (C:\...), under the data folder. A path without extension is a module:
  /// its .src/.sub and .dat files, whose DEF/DEFDAT lines carry the module's name (renamed with the module).
  /// </summary>
  public static class KRCFile
  {
    private static string RealPath(string path) => KrcSettings.MapPath(path);

    private static string[] Files(string path)
    {
      string real = RealPath(path);
      string[] files = Path.GetExtension(real) != "" ? new[] { real } : new[] { ".src", ".sub", ".dat" }.Select(e => real + e).ToArray();
      return files.Where(File.Exists).ToArray();
    }

    public static KRCFileContent OpenContent(string path, OpenModes openMode, EditModes editMode) => new KRCFileContent(path, openMode, editMode);

    public static bool Exists(string path) => Files(path).Length > 0;

    /// <summary>Creates an empty module (DEF/DEFDAT named after the file) and opens its source.</summary>
    public static KRCFileContent CreateContent(string module, ModuleParts parts, bool overwrite)
    {
      string real = RealPath(module);
      string name = Path.GetFileName(real);
      Directory.CreateDirectory(Path.GetDirectoryName(real));
      if (parts.HasFlag(ModuleParts.Dat) && (overwrite || !File.Exists(real + ".dat")))
        File.WriteAllText(real + ".dat", "DEFDAT " + name + "\nENDDAT\n");
      if (parts.HasFlag(ModuleParts.Src) && (overwrite || !File.Exists(real + ".src")))
        File.WriteAllText(real + ".src", "DEF " + name + "( )\nEND\n");
      return new KRCFileContent(real + ".src", OpenModes.ReadWrite, EditModes.Normal);
    }

    public static void Copy(string source, string target, bool overwrite = false)
    {
      string[] files = Files(source);
      if (files.Length == 0)
        throw new FileNotFoundException("File not found", source);
      string realTarget = RealPath(target);
      string from = Path.GetFileNameWithoutExtension(RealPath(source));
      string to = Path.GetFileNameWithoutExtension(realTarget);
      Directory.CreateDirectory(Path.GetDirectoryName(realTarget));
      foreach (string file in files)
      {
        string targetFile = Path.GetExtension(realTarget) != "" ? realTarget : realTarget + Path.GetExtension(file);
        if (File.Exists(targetFile) && !overwrite)
          throw new IOException("File exists: " + target);
        var moduleName = new Regex(@"^(\s*(?:GLOBAL\s+)?DEF(?:DAT)?\s+)" + Regex.Escape(from) + @"\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        File.WriteAllText(targetFile, moduleName.Replace(File.ReadAllText(file), "${1}" + to));
      }
    }

    public static void Move(string source, string target)
    {
      Copy(source, target);
      Delete(source);
    }

    public static void Delete(string path)
    {
      foreach (string file in Files(path))
        File.Delete(file);
    }
  }

  [Flags]
  public enum OpenModes { Get = 1, Write = 2, ReadWrite = Get | Write, Synchronized = 4, opEdit_WorkingCopy2 = 8 | ReadWrite }

  public enum EditModes { Normal, Auto, Deactivated, Continue }

  /// <summary>
  /// The host's cache of the controller's file contents; an instance holds one file's lines (numbered from 0), which
  /// Close(true) writes back.
  /// </summary>
  public class KRCFileContent : IDisposable
  {
    private readonly string file;
    private readonly List<string> lines;

    public KRCFileContent(string path, OpenModes openMode, EditModes editMode)
    {
      file = SystemInfo.ExpandToAbsoluteKRCPath(path, true);
      lines = File.ReadAllLines(file).ToList();
    }

    private static string[] Split(string text) => text.Replace("\r\n", "\n").Split('\n');

    public string[] GetLines() => lines.ToArray();

    public void ReplaceLines(int line, string text) => ReplaceLines(line, 1, Split(text));

    /// <summary>Replaces as many lines as given, from the line on.</summary>
    public void ReplaceLines(int line, string[] newLines) => ReplaceLines(line, newLines.Length, newLines);

    public void ReplaceLines(int line, int count, string[] newLines)
    {
      lines.RemoveRange(line, count);
      lines.InsertRange(line, newLines);
    }

    /// <summary>Inserts the text before the line (the line count: at the end).</summary>
    public void InsertLines(int line, string text) => lines.InsertRange(line, Split(text));

    public void DeleteLines(int line) => lines.RemoveAt(line);

    public void Close(bool save)
    {
      if (save) File.WriteAllLines(file, lines);
    }

    public void Dispose()
    {
    }

    /// <summary>The stand-in reads the files each time: nothing is cached, nothing to refresh.</summary>
    public static void RefreshAll()
    {
    }

    /// <summary>The stand-in keeps no analysis of the files: nothing to redo.</summary>
    public static void AnalyseAll()
    {
    }
  }
}

namespace BelneVel.KrcFileLib.Implementation
{
  [Flags]
  public enum ModuleInfoPropertyFlags { ModuleVisibility = 1, ModuleReadability = 2, ModuleUser = 4, ModuleComment = 8 }

  public class ModuleProperties
  {
    public bool Visible { get; set; }
    public bool Readable { get; set; }
    public bool User { get; set; }
    public string Comment { get; set; }
  }

  /// <summary>Module properties in the header of its source file: "&amp;ACCESS" letters V, R, U and "&amp;COMMENT".</summary>
  public static class KRCSyncModuleCommands
  {
    private static string SourceFile(string krcPath)
    {
      string path = SystemInfo.ExpandToAbsoluteKRCPath(krcPath, true);
      return Path.GetExtension(path) != "" ? path : new[] { ".src", ".sub", ".dat" }.Select(e => path + e).First(File.Exists);
    }

    private static string Header(List<string> lines, string name)
    {
      string line = lines.FirstOrDefault(l => l.TrimStart().StartsWith(name + " ", StringComparison.OrdinalIgnoreCase) || l.Trim().Equals(name, StringComparison.OrdinalIgnoreCase));
      return line == null ? "" : line.Trim().Substring(name.Length).Trim();
    }

    public static ModuleProperties GetProperties(string krcPath, ModuleInfoPropertyFlags flags)
    {
      List<string> lines = File.ReadAllLines(SourceFile(krcPath)).ToList();
      string access = Header(lines, "&ACCESS").ToUpperInvariant();
      return new ModuleProperties { Visible = access.Contains("V"), Readable = access.Contains("R"), User = access.Contains("U"), Comment = Header(lines, "&COMMENT") };
    }

    public static void SetProperties(string krcPath, ModuleInfoPropertyFlags flags, bool visible, bool readable, bool user, string comment)
    {
      string file = SourceFile(krcPath);
      List<string> lines = File.ReadAllLines(file).Where(l => !(l.TrimStart().StartsWith("&ACCESS", StringComparison.OrdinalIgnoreCase) || l.TrimStart().StartsWith("&COMMENT", StringComparison.OrdinalIgnoreCase))).ToList();
      lines.Insert(0, "&COMMENT " + comment);
      lines.Insert(0, "&ACCESS " + (readable ? "R" : "") + (visible ? "V" : "") + (user ? "U" : ""));
      File.WriteAllLines(file, lines);
    }
  }
}
