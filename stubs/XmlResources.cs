// Stand-in for the host SDK (BelneVel.Common.XmlResources.*): text resource modules read from and written to
// resource files, and the runtime client that finds the loaded modules' files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelneVel.Common.XmlResources.Base;
using BelneVel.Common.XmlResources.Model;

namespace BelneVel.Common.XmlResources.Base
{
  /// <summary>An entry of a module: a key with one text per language.</summary>
  public abstract class ModuleEntryElementBase
  {
    private readonly List<TextElement> texts = new List<TextElement>();

    protected ModuleEntryElementBase(string key)
    {
      Key = key;
    }

    public string Key { get; }

    public IEnumerable<TextElement> TextElements => texts;

    public TextElement GetTextByLanguage(string languageCode)
    {
      return texts.FirstOrDefault(t => string.Equals(t.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase));
    }

    public void AddTextElement(TextElement text)
    {
      text.Parent = this;
      texts.Add(text);
    }
  }
}

namespace BelneVel.Common.XmlResources.Model
{
  public enum MessageType { Undefine, Notify, State, Quit, Dialog }

  public class TextElement
  {
    public TextElement(string languageCode)
    {
      LanguageCode = languageCode;
    }

    public string LanguageCode { get; }

    public string Content { get; set; } = "";

    public ModuleEntryElementBase Parent { get; internal set; }
  }

  public class MessageElement : ModuleEntryElementBase
  {
    public MessageElement(string key) : base(key) { }

    public int MessageNumber { get; set; }

    public MessageType MessageType { get; set; }
  }

  public class UiTextElement : ModuleEntryElementBase
  {
    public UiTextElement(string key) : base(key) { }
  }

  public class ModuleElement
  {
    private readonly List<ModuleEntryElementBase> elements = new List<ModuleEntryElementBase>();

    public ModuleElement(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public IEnumerable<ModuleEntryElementBase> Elements => elements;

    public bool HasElements => elements.Count > 0;

    public ModuleEntryElementBase GetElementByKey(string key)
    {
      return elements.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    public void AddElement(ModuleEntryElementBase element)
    {
      elements.Add(element);
    }
  }
}

namespace BelneVel.Common.XmlResources.UI
{
  /// <summary>
  /// A resource file: modules of messages and UI texts.
  /// <code>&lt;Resources&gt;&lt;Module Name=".."&gt;&lt;Message Key=".." Number="1" Type="Notify"&gt;&lt;Text Language="en-US"&gt;..&lt;/Text&gt;&lt;/Message&gt;&lt;UiText Key=".."&gt;..&lt;/UiText&gt;&lt;/Module&gt;&lt;/Resources&gt;</code>
  /// </summary>
  public class ResourcesElement
  {
    private readonly List<ModuleElement> modules = new List<ModuleElement>();

    public string FilePath { get; private set; }

    public bool ReadOnly { get; private set; }

    public static ResourcesElement Read(string filePath, bool readOnly)
    {
      var resources = new ResourcesElement { FilePath = filePath, ReadOnly = readOnly };
      foreach (XElement xmodule in XDocument.Load(filePath).Root.Elements("Module"))
      {
        var module = new ModuleElement((string)xmodule.Attribute("Name"));
        foreach (XElement xentry in xmodule.Elements())
        {
          ModuleEntryElementBase entry;
          if (xentry.Name == "Message")
            entry = new MessageElement((string)xentry.Attribute("Key"))
            {
              MessageNumber = (int?)xentry.Attribute("Number") ?? 0,
              MessageType = (MessageType)Enum.Parse(typeof(MessageType), (string)xentry.Attribute("Type") ?? "Undefine")
            };
          else
            entry = new UiTextElement((string)xentry.Attribute("Key"));
          foreach (XElement xtext in xentry.Elements("Text"))
            entry.AddTextElement(new TextElement((string)xtext.Attribute("Language")) { Content = xtext.Value });
          module.AddElement(entry);
        }
        resources.modules.Add(module);
      }
      return resources;
    }

    public ModuleElement GetModuleByName(string name)
    {
      return modules.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public void Write()
    {
      if (ReadOnly)
        throw new InvalidOperationException("Resource file opened read-only: " + FilePath);
      var root = new XElement("Resources", modules.Select(m => new XElement("Module", new XAttribute("Name", m.Name),
        m.Elements.Select(e =>
        {
          var message = e as MessageElement;
          var xentry = new XElement(message != null ? "Message" : "UiText", new XAttribute("Key", e.Key));
          if (message != null)
            xentry.Add(new XAttribute("Number", message.MessageNumber), new XAttribute("Type", message.MessageType));
          xentry.Add(e.TextElements.Select(t => new XElement("Text", new XAttribute("Language", t.LanguageCode), t.Content)));
          return xentry;
        }))));
      new XDocument(root).Save(FilePath);
    }
  }
}

namespace BelneVel.Common.XmlResources.RuntimeClient
{
  public interface ILoadedModule
  {
    IEnumerable<string> ReadFilePathes { get; }
  }

  /// <summary>Finds the file of each resource module in the host's resource folder (module name + ".kxr").</summary>
  public class RuntimeClient
  {
    private class LoadedModule : ILoadedModule
    {
      public IEnumerable<string> ReadFilePathes { get; set; }
    }

    private readonly Dictionary<string, ILoadedModule> cache = new Dictionary<string, ILoadedModule>(StringComparer.OrdinalIgnoreCase);

    public RuntimeClient(string resourceFolder)
    {
      ResourceFolder = resourceFolder;
    }

    /// <summary>The client of the running host; null before the host has started it.</summary>
    public static RuntimeClient Instance { get; set; }

    public string ResourceFolder { get; }

    /// <summary>The loaded module, or null when no file of that module exists.</summary>
    public ILoadedModule GetModule(string name)
    {
      lock (cache)
      {
        ILoadedModule module;
        if (!cache.TryGetValue(name, out module))
        {
          string file = Path.Combine(ResourceFolder, name + ".kxr");
          if (!File.Exists(file))
            return null;
          module = new LoadedModule { ReadFilePathes = new[] { file } };
          cache[name] = module;
        }
        return module;
      }
    }

    public void ClearKxrCache()
    {
      lock (cache) cache.Clear();
    }
  }
}
