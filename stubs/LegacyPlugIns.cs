// Stand-in for the host (BelneVel.SmartHMI.LegacySupport.Internal): the legacy plug-ins found by role.
using System.Collections.Generic;

namespace BelneVel.SmartHMI.LegacySupport.Internal
{
  public enum LegacyPlugInRole { XEdit }

  public class LegacyPlugIn
  {
    public LegacyPlugIn(object plugIn) { PlugIn = plugIn; }
    public object PlugIn { get; }
  }

  public interface ILegacyPlugInManager
  {
    LegacyPlugIn GetPlugInForRole(LegacyPlugInRole role);
  }

  public class LegacyPlugInManager : ILegacyPlugInManager
  {
    private readonly Dictionary<LegacyPlugInRole, LegacyPlugIn> plugIns = new Dictionary<LegacyPlugInRole, LegacyPlugIn>();

    public void Register(LegacyPlugInRole role, object plugIn) => plugIns[role] = new LegacyPlugIn(plugIn);

    public LegacyPlugIn GetPlugInForRole(LegacyPlugInRole role) => plugIns.TryGetValue(role, out var plugIn) ? plugIn : null;
  }
}
