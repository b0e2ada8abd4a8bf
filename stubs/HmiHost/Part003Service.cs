// Stand-in for the HMI host program: start of part 003's service paths screen (its view model), with the host services
// it asks for (the program editor plug-in, the components' configuration), called from StartPart003.
using System;
using System.Reflection;
using Ade.Components;
using BelneVel.Common.Attributes;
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
    public const string UserServiceView = "BelneVel.WopCore.SmartHmi.UserService.UserServiceView, BelneVel.WopCore.SmartHmi";

    /// <summary>The view model of the view WopCoreUserService (service paths).</summary>
    public UserServiceViewModel UserService { get; private set; }

    private void StartPart003Service()
    {
      Editor = new ProgramEditor();
      AddHostService<ILegacyPlugInManager, LegacyPlugInManager>(new LegacyPlugInManager()).Register(LegacyPlugInRole.XEdit, Editor);
      Configuration = AddHostService<IConfigurationService, ConfigurationService>(new ConfigurationService());
      Configuration.AddListSection("BelneVel.WopCore.SmartHmi.UserServices", typeof(TrajectoryServiceConfiguration));
      // The view names its view model by [ViewModelType]; the view is WPF, which Mono cannot load.
      Type viewModelType = typeof(UserServiceViewModel);
      try
      {
        viewModelType = Type.GetType(UserServiceView, true).GetCustomAttribute<ViewModelTypeAttribute>().ViewModelType;
      }
      catch (Exception e)
      {
        Console.WriteLine("View WopCoreUserService not loaded here (WPF): {0}", e.GetBaseException().Message);
      }
      UserService = Initialize((UserServiceViewModel)Activator.CreateInstance(viewModelType));
      Console.WriteLine("Service paths: view model {0} of view WopCoreUserService", viewModelType.Name);
    }
  }
}
