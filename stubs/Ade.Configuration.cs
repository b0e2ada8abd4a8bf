// Stand-in for the host SDK (Ade.Components): the components' configuration sections, read from the host's
// configuration folder (Configuration under the data folder): section NAME is the file NAME.xml, each element of its
// root one item of the section.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using BelneVel.KRCModel;

namespace Ade.Components
{
  /// <summary>One item of a list section.</summary>
  public class AdeComponentConfigurationListItem
  {
    /// <summary>Checks the item once read; throws when it is not valid.</summary>
    public virtual void Validate()
    {
    }
  }

  public interface IConfigurationService
  {
    object ReadConfiguration(string sectionName);
  }

  public class ConfigurationService : IConfigurationService
  {
    private readonly Dictionary<string, Type> listSections = new Dictionary<string, Type>();

    /// <summary>Declares a list section with the type of its items, as a plug-in's component declaration does.</summary>
    public void AddListSection(string sectionName, Type itemType) => listSections[sectionName] = itemType;

    /// <summary>The items of a list section (an array of its item type), validated; null for an undeclared section or one
    /// without a file.</summary>
    public object ReadConfiguration(string sectionName)
    {
      Type itemType;
      string file = Path.Combine(KrcSettings.DataFolder, "Configuration", sectionName + ".xml");
      if (!listSections.TryGetValue(sectionName, out itemType) || !File.Exists(file))
        return null;
      var serializer = new XmlSerializer(itemType);
      List<AdeComponentConfigurationListItem> items = XDocument.Load(file).Root.Elements()
        .Select(element => (AdeComponentConfigurationListItem)serializer.Deserialize(element.CreateReader())).ToList();
      items.ForEach(item => item.Validate());
      Array section = Array.CreateInstance(itemType, items.Count);
      Array.Copy(items.ToArray(), section, items.Count);
      return section;
    }
  }
}
