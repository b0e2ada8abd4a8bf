// Stand-in for the host SDK (BelneVel.Common.Configuration): the environment the host runs in.
namespace BelneVel.Common.Configuration
{
  public enum KRCInstallationType { Robot, Office, Simulation }

  /// <summary>The environment as the host hands it to components (service).</summary>
  public interface IApplicationEnvironment
  {
    Applications.InstallationType InstallationType { get; }
  }

  public class ApplicationEnvironment : IApplicationEnvironment
  {
    /// <summary>Where the HMI runs: on the controller itself, or on a panel of its own (Smsp).</summary>
    public Applications.InstallationType HmiInstallationType { get; } = Applications.InstallationType.Controller;

    Applications.InstallationType IApplicationEnvironment.InstallationType => HmiInstallationType;

    /// <summary>The environment of the running host; the stand-in host is a real robot installation.</summary>
    public static ApplicationEnvironment Current { get; } = new ApplicationEnvironment();

    /// <summary>Where the controller's KRC:\ files lie on the host's disk.</summary>
    public string KRCMirrorPath => BelneVel.KRCModel.KrcSettings.MapPath("KRC:\\").TrimEnd('/', '\\');

    /// <summary>The host's folder of installed technology packages.</summary>
    public string TechPackageDirectory => System.IO.Path.Combine(BelneVel.KRCModel.KrcSettings.DataFolder, "TechPackages");

    public KRCInstallationType InstallationType { get; } = KRCInstallationType.Robot;
  }
}

namespace BelneVel.Common.Configuration.Applications
{
  public enum InstallationType { Controller, Smsp }
}
