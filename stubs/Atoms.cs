// Stand-in for the host SDK's device services (BelneVel.Atoms*, BelneVel.AtomsServicesInterfaces): the options
// installed on the local robot controller, with their properties.
using System;
using System.Collections.Generic;
using BelneVel.Atoms;
using BelneVel.Atoms.Device;

namespace BelneVel.Atoms
{
  /// <summary>Properties of an option by name.</summary>
  public class PropertyNode
  {
    private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    public bool ContainsProperty(string name) => values.ContainsKey(name);

    public T GetValue<T>(string name, T defaultValue)
    {
      object value;
      return values.TryGetValue(name, out value) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
    }
  }
}

namespace BelneVel.Atoms.Device
{
  public interface IOptionDescription
  {
    string Identifier { get; }
    Version MinVersion { get; }
    PropertyNode PropertiesRoot { get; }
  }

  public class OptionDescription : IOptionDescription
  {
    public string Identifier { get; set; }
    public Version MinVersion { get; set; }
    public PropertyNode PropertiesRoot { get; } = new PropertyNode();
  }

  /// <summary>The local robot controller: the options installed on it.</summary>
  public class DeviceController
  {
    public List<IOptionDescription> Options { get; } = new List<IOptionDescription>();
  }
}

namespace BelneVel.AtomsServicesInterfaces
{
  public interface IAtomsServices
  {
    DeviceController LocalDeviceController { get; }
  }

  public class AtomsServices : IAtomsServices
  {
    public DeviceController LocalDeviceController { get; set; }
  }
}
