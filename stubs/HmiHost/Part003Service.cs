// Stand-in for the HMI host program: start of part 003's service paths screen (its view model), with the host services
// it asks for (the program editor plug-in, the components' configuration), called from StartPart003.
using System;
using Ade.Components;
using BelneVel.PlugIn.XEditor;
using BelneVel.SmartHMI.LegacySupport.Internal;
using BelneVel.WopCore.SmartHmi.UserService;

namespace HmiHost
{
  public partial class Host
  {
    /// <summary>The program editor (the legacy plug-in in the XEdit role).</summary>
    public ProgramEditor Editor { get; private set; }
    /// <summary>The components' configuration sections (files under DataFolder\Configuration).</summary>
    public ConfigurationService Configuration { get; private set; }
    /// <summary>The view model of the view WopCoreUserService (service paths).</summary>
    public UserServiceViewModel UserService { get; private set; }

    private void StartPart003Service()
    {
      Editor = new ProgramEditor();
      AddHostService<ILegacyPlugInManager, LegacyPlugInManager>(new LegacyPlugInManager()).Register(LegacyPlugInRole.XEdit, Editor);
      Configuration = AddHostService<IConfigurationService, ConfigurationService>(new ConfigurationService());
      Configuration.AddListSection("BelneVel.WopCore.SmartHmi.UserServices", typeof(TrajectoryServiceConfiguration));
      UserService = Initialize(new UserServiceViewModel());
      Console.WriteLine("Service paths: view model {0} of view WopCoreUserService", UserService.GetType().Name);
    }
  }
}
