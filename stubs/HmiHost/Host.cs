// Stand-in for the HMI host program: builds the host services over the stand-in controller, creates each part's
// start classes (one file per part, PartNNN.cs, implementing its hook), raises the start-up event and reports.
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Ade.Components;
using BelneVel.Common.ApplicationServices.Dialogs;
using BelneVel.Common.ApplicationServices.Interfaces.Dialogs;
using BelneVel.Common.ApplicationServices.UserkeyBar;
using BelneVel.Common.ApplicationServices.UserkeyBar.Implementation;
using BelneVel.Common.ResourceAccess;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Common.Technology.TechHandler2.FileWork;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.SmartHMI.LegacySupport;

namespace HmiHost
{
  public partial class Host
  {
    /// <summary>Folder under which the stand-in controller's file system lies.</summary>
    public string DataFolder { get; private set; }

    /// <summary>The stand-in robot controller: its variables and operating states.</summary>
    public RobotImpl Robot { get; private set; }
    public IKRLVariables Variables => Robot.KRLVariables;

    /// <summary>The host services the components get (controller, dialogs, user-key bars, component framework).</summary>
    public ServiceContainer Services { get; } = new ServiceContainer();
    public ComponentFramework Framework { get; } = new ComponentFramework();
    /// <summary>Dialogs ask on the console; tests set Dialogs.Input to give the answers.</summary>
    public ConsoleDialogService Dialogs { get; } = new ConsoleDialogService();
    public UserkeyBarProvider UserkeyBars { get; private set; }
    /// <summary>Inline forms registered by provider name (provider name -> type name, commands).</summary>
    public InlineFormRegistry InlineForms { get; } = new InlineFormRegistry();

    public static Host Start(string dataFolder)
    {
      // The real host is a WPF application, which has registered the pack scheme of resource URIs.
      lock (typeof(Host))
      {
        if (!UriParser.IsKnownScheme("pack"))
          UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
      }

      var host = new Host { DataFolder = Path.GetFullPath(dataFolder) };
      Directory.CreateDirectory(host.DataFolder);
      KrcSettings.DataFolder = host.DataFolder;
      host.Robot = RobotImpl.Instance = new RobotImpl();
      host.Install();
      host.UserkeyBars = new UserkeyBarProvider(host.Robot.GetState, host.Dialogs);
      var krcInterface = new LegacyKRCInterface(host.Robot);
      host.Services.AddService(typeof(ILegacyKRCInterface), krcInterface);
      host.Services.AddService(typeof(IAuthorizationService), new AuthorizationService(krcInterface.KRCModel));
      host.Services.AddService(typeof(IDialogService), host.Dialogs);
      host.Services.AddService(typeof(IUserkeyBarProvider), host.UserkeyBars);
      host.Services.AddService(typeof(ComponentFramework), host.Framework);
      host.Services.AddService(typeof(BelneVel.Common.Technology.MovementBasics.Jogging), new BelneVel.Common.Technology.MovementBasics.Jogging(krcInterface.Robot.KRLVariables));
      Console.WriteLine("Host stand-in: controller data under {0}", host.DataFolder);

      host.StartPart002();
      host.StartPart003();
      host.StartPart001();
      host.StartPart004();
      host.StartPart005();
      host.StartPart006();
      host.StartPart007();
      host.Framework.RaiseStartupCompleted();
      return host;
    }

    partial void StartPart001();
    partial void StartPart002();
    partial void StartPart003();
    partial void StartPart004();
    partial void StartPart005();
    partial void StartPart006();
    partial void StartPart007();

    /// <summary>A component as the host creates it: the services handed over through Initialize.</summary>
    public T Initialize<T>(T component) where T : AdeComponent
    {
      component.Initialize(Services);
      return component;
    }

    /// <summary>Creates a user-key-bar repository, hands its bars to the user-key-bar manager and prints them.</summary>
    public T AddUserkeyBars<T>(T repository) where T : AdeComponent, IUserkeyBarRepository
    {
      Initialize(repository);
      try
      {
        int known = UserkeyBars.Bars.Count;
        UserkeyBars.Add(repository);
        foreach (var bar in UserkeyBars.Bars.Skip(known))
        {
          Console.WriteLine("User-key bar {0} ({1}):", bar.BarID, bar.Name);
          foreach (var key in bar.Keys)
            Console.WriteLine("  key {0} {1}: {2}", key.Position, key.Name, key.View);
        }
      }
      catch (Exception e)
      {
        Console.WriteLine("User-key bars of {0} not built here: {1}", typeof(T).Name, e.GetBaseException().Message);
      }
      return repository;
    }

    /// <summary>Registers an inline form provider by name and type name, as a technology package names it.</summary>
    public void RegisterInlineForm(string providerName, string typeName, params string[] commands)
    {
      InlineForms.Register(providerName, typeName, commands);
      Console.WriteLine("Inline form {0} ({1}): {2}", providerName, string.Join(", ", commands), typeName);
    }

    /// <summary>Opens an inline form on the module as the editor does; null when the provider refuses to open.</summary>
    public InlineFormProviderBase OpenInlineForm(string providerName, string command, Module module, OpenActions action, InlineFormParameters parameters = null)
    {
      var provider = InlineForms.Create(providerName, command);
      provider.Module = module;
      provider.Variables = new VariableProvider(Robot.KRLVariables) { Module = module };
      provider.Jogging = new BelneVel.Common.Technology.MovementBasics.Jogging(Robot.KRLVariables);
      provider.Messages = new Messages(Dialogs);
      provider.Resources = new InlineFormResources(providerName);
      provider.Services = Services;
      return provider.Open(new OpenReason(action), parameters) ? provider : null;
    }

    /// <summary>Runs the dispatcher (the plug-ins' timers tick) for the given time.</summary>
    public static void RunDispatcher(TimeSpan time)
    {
      var timer = new DispatcherTimer { Interval = time };
      Pump(stop =>
      {
        timer.Tick += (s, e) => { timer.Stop(); stop(); };
        timer.Start();
      });
    }

    /// <summary>Runs the dispatcher until the stop handed to start is called. A timer tick that needs WPF (a view to
    /// show) fails under Mono; the dispatcher goes on with a new frame.</summary>
    private static void Pump(Action<Action> start)
    {
      var frame = new DispatcherFrame();
      bool running = true;
      start(() => { running = false; frame.Continue = false; });
      while (running)
      {
        try
        {
          Dispatcher.PushFrame(frame);
        }
        catch (Exception e)
        {
          Console.WriteLine("Timer tick not run here (WPF): {0}", e.GetBaseException().Message);
          frame = new DispatcherFrame();
        }
      }
    }

    public static void Main(string[] args)
    {
      string dataFolder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HmiHostData");
      Host host = Start(dataFolder);
      Console.WriteLine("Host stand-in started; press Enter to stop.");
      // The dispatcher runs (the plug-ins' timers tick) until Enter or the end of the input.
      var dispatcher = Dispatcher.CurrentDispatcher;
      Pump(stop => new Thread(() =>
      {
        Console.ReadLine();
        dispatcher.BeginInvoke(DispatcherPriority.Normal, stop);
      }) { IsBackground = true }.Start());
      host.Framework.RaiseTerminating();
    }
  }
}
