// Stand-in for the HMI host program: builds the host services over the stand-in controller, creates each part's
// start classes (one file per part, PartNNN.cs, implementing its hook), raises the start-up event and reports.
using System;
using System.IO;

namespace HmiHost
{
  public partial class Host
  {
    /// <summary>Folder under which the stand-in controller's file system lies.</summary>
    public string DataFolder { get; private set; }

    public static Host Start(string dataFolder)
    {
      var host = new Host { DataFolder = Path.GetFullPath(dataFolder) };
      Directory.CreateDirectory(host.DataFolder);
      host.StartPart002();
      host.StartPart003();
      host.StartPart001();
      host.StartPart004();
      host.StartPart005();
      host.StartPart006();
      host.StartPart007();
      return host;
    }

    partial void StartPart001();
    partial void StartPart002();
    partial void StartPart003();
    partial void StartPart004();
    partial void StartPart005();
    partial void StartPart006();
    partial void StartPart007();

    public static void Main(string[] args)
    {
      string dataFolder = args.Length > 0 ? args[0] : "HmiHostData";
      Start(dataFolder);
      Console.WriteLine("Host stand-in started; press Enter to stop.");
      Console.ReadLine();
    }
  }
}
