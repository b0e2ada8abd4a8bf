// Stand-in for the host (BelneVel.SmartHMI.UIFramework.Configuration): the HMI framework's configuration.
using System.Collections.Generic;
using System.Globalization;

namespace BelneVel.SmartHMI.UIFramework.Configuration
{
  public class LanguageConfiguration
  {
    public LanguageConfiguration(string tag)
    {
      CultureInfo = CultureInfo.GetCultureInfo(tag);
    }

    public CultureInfo CultureInfo { get; }
  }

  public class UIFrameworkConfiguration
  {
    /// <summary>The configuration of the running host, set at its start.</summary>
    public static UIFrameworkConfiguration Current { get; set; }

    public List<LanguageConfiguration> Languages { get; } = new List<LanguageConfiguration>();

    /// <summary>Reads the host's configuration; throws when the host has none.</summary>
    public static UIFrameworkConfiguration Read()
    {
      if (Current == null)
        throw new System.InvalidOperationException("No HMI framework configuration");
      return Current;
    }
  }
}
