// Stand-in for the HMI host program: start of part 003 (licence service, "move enable" key bar, message texts
// service, the licence and message views, message and "job robot" inline forms).
using System;
using System.Threading;
using Ade.Components.Design;
using BelneVel.AtomsServicesInterfaces;
using BelneVel.Atoms.Device;
using BelneVel.Common.ApplicationServices.ViewManager;
using BelneVel.Common.ViewModel;
using BelneVel.Common.XmlResources.RuntimeClient;
using BelneVel.KRCModel;
using BelneVel.SmartHMI.LegacySupport;
using BelneVel.SmartHMI.UIFramework.Configuration;
using BelneVel.WopCore.SmartHmi.StatusBars;
using BelneVel.WopCore.SmartHmi.ViewModels;
using BelneVel.WopCore.SmartHmi.Views;
using WopCore.Contracts;

namespace HmiHost
{
  public partial class Host
  {
    /// <summary>The controller's log book and message window.</summary>
    public KRCModelImpl KrcModel { get; private set; }
    /// <summary>The options installed on the controller (WopCore among them).</summary>
    public AtomsServices Atoms { get; private set; }
    public ViewManager Views { get; private set; }
    public WopUserKeyBarRepository WopCoreBars { get; private set; }
    public WopLicenseViewModel WopLicense { get; private set; }
    /// <summary>The message texts service (an internal class of part 003, created by its type name).</summary>
    public ViewModelBase WopMessages { get; private set; }

    partial void StartPart003()
    {
      KrcModel = AddHostService<IKRCModel, KRCModelImpl>(((ILegacyKRCInterface)Services.GetService(typeof(ILegacyKRCInterface))).KRCModel);
      Atoms = AddHostService<IAtomsServices, AtomsServices>(new AtomsServices { LocalDeviceController = new DeviceController() });
      Atoms.LocalDeviceController.Options.Add(new OptionDescription { Identifier = "WopCore", MinVersion = new Version(7, 2) });
      Views = AddHostService<IViewManager, ViewManager>(new ViewManager());
      UIFrameworkConfiguration.Current = new UIFrameworkConfiguration();
      foreach (string language in new[] { "en-US", "fr-FR", "de-DE" })
        UIFrameworkConfiguration.Current.Languages.Add(new LanguageConfiguration(language));
      // The host's resource modules (*.kxr); the installed WopCore brings its user message module.
      RuntimeClient.Instance = new RuntimeClient(KrcSettings.MapPath(@"C:\KRC\USER\Resources"));

      WopCoreBars = AddUserkeyBars(new WopUserKeyBarRepository());
      WopLicense = Initialize(new WopLicenseViewModel());
      foreach (AdeComponentServiceAttribute service in typeof(WopLicenseViewModel).GetCustomAttributes(typeof(AdeComponentServiceAttribute), true))
        Services.AddService(service.ServiceType, WopLicense);
      var messagesType = Type.GetType("BelneVel.WopCore.SmartHmi.ViewModels.WopMessageViewModel, BelneVel.WopCore.SmartHmi", true);
      WopMessages = Initialize((ViewModelBase)Activator.CreateInstance(messagesType, true));
      Services.AddService(messagesType, WopMessages);
      AddView(WopLicenseViewModel.VIEW_SYSTEMNAME_CONFIG, nameof(WopLicenseView), WopLicense);
      AddView("WopMessage", nameof(WopMessageView), WopMessages);
      Console.WriteLine("Licence view model: its reactions (override cap, message 205, licence view, drive detection) need WPF (Application.Current), not here");
      RegisterInlineForm("WopMessage", "BelneVel.WopCore.SmartHmi.InlineForms.WopMessageInlineForm, BelneVel.WopCore.SmartHmi",
        "DialogMessage", "NotifyMessage", "StateMessage", "QuitMessage", "DelStateMessage");
      RegisterInlineForm("WopWork", "BelneVel.WopCore.SmartHmi.InlineForms.WopWorkInlineForm, BelneVel.WopCore.SmartHmi", "WorkRobot");
      StartPart003Production();
      StartPart003Service();

      // After the licence service (subscribed first) has started its check: wait for it and print the status.
      Framework.StartupCompleted += (sender, e) =>
      {
        ILicenseCoreManager licence = ((ILicenseCoreProvider)WopLicense).LicenseManager;
        for (int i = 0; i < 100 && licence.LicenseOptionOk("WopCore") == null; i++)
          Thread.Sleep(50);
        Console.WriteLine("Licence of option WopCore (robot {0}): {1}", Robot.SerialNumber,
          licence.LicenseOptionOk("WopCore") == true ? "valid" : licence.LicenseOptionOk("WopCore") == false ? "not valid" : "not checked");
      };
    }

    /// <summary>Opening the view (by its system name) connects the host's view model. The view is WPF, which Mono
    /// cannot load (and a failed load of one view type hides the failure of the next), so it is only named here.</summary>
    private void AddView(string systemName, string view, ViewModelBase viewModel)
    {
      Views.ViewModels[systemName] = viewModel;
      Console.WriteLine("View {0} ({1}, WPF: not loaded here): view model {2}", systemName, view, viewModel.GetType().Name);
    }

    /// <summary>Registers a host service unless the host already has one of that type.</summary>
    private T AddHostService<TService, T>(T service) where T : class, TService
    {
      if (Services.GetService(typeof(TService)) is T known)
        return known;
      Services.AddService(typeof(TService), service);
      return service;
    }
  }
}
