// Stand-in for the host SDK (BelneVel.Common.ResourceAccess): texts looked up by key.
// The stand-in holds no translations: a key without a text reads as the key itself, as the host shows it.
namespace BelneVel.Common.ResourceAccess
{
  public interface IResourceAccessor
  {
    string GetString(string module, string key);
  }

  public interface IIndexedResourceAccessor : IResourceAccessor
  {
    ResourceStrings Strings { get; }
    string GetString(string module, string key, params object[] args);
    /// <summary>Text of the key for the asking object (its module's text).</summary>
    string GetString(object owner, string key);
  }

  /// <summary>Indexer over the texts of one module.</summary>
  public class ResourceStrings
  {
    private readonly IResourceAccessor accessor;
    private readonly string module;

    public ResourceStrings(IResourceAccessor accessor, string module)
    {
      this.accessor = accessor;
      this.module = module;
    }

    public string this[string key] => accessor.GetString(module, key);
  }

  /// <summary>Texts of one module (and the shared texts when asked for).</summary>
  public class FrameworkResourceAccessor : IIndexedResourceAccessor
  {
    public FrameworkResourceAccessor(string module, bool withSharedResources)
    {
      Module = module;
      Strings = new ResourceStrings(this, module);
    }

    public string Module { get; }
    public ResourceStrings Strings { get; }

    /// <summary>The stand-in has no translated texts: the key is the text.</summary>
    public string GetString(string module, string key) => key;

    public string GetString(string module, string key, params object[] args) => string.Format(GetString(module, key), args);

    public string GetString(object owner, string key) => GetString(Module, key);
  }
}

namespace BelneVel.Common.ResourceAccess
{
  public class CultureChangedEventArgs : System.EventArgs
  {
    /// <summary>False when the switch waits for the handlers (as CultureSwitch does).</summary>
    public bool IsAsync { get; }
  }

  /// <summary>The HMI's language; the operator switches it.</summary>
  public static class CultureSwitch
  {
    private static System.Globalization.CultureInfo currentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");

    public static event System.EventHandler<CultureChangedEventArgs> CultureChanged;

    public static System.Globalization.CultureInfo CurrentCulture
    {
      get { return currentCulture; }
      set
      {
        if (Equals(currentCulture, value)) return;
        currentCulture = value;
        CultureChanged?.Invoke(null, new CultureChangedEventArgs());
      }
    }
  }
}
