// Stand-in for the host SDK (BelneVel.CoreUtil.IO): objects read from XML files.
using System.IO;
using System.Xml.Serialization;

namespace BelneVel.CoreUtil.IO
{
  public static class XmlSerializerHelper
  {
    public static T DeserializeFromFile<T>(string path)
    {
      using (FileStream stream = File.OpenRead(path))
      {
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
      }
    }
  }
}
