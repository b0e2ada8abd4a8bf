// Stand-in for the host SDK (BelneVel.Common.ResourceAccess): texts looked up by key.
namespace BelneVel.Common.ResourceAccess
{
  public interface IResourceAccessor
  {
    string GetString(string module, string key);
  }
}
