// Stand-in for the host SDK (Ade.Components): components that take their services from the host.
using System;

namespace Ade.Components
{
  /// <summary>A host component: the host hands it its services through Initialize(services).</summary>
  public class AdeComponent
  {
    private IServiceProvider services;

    /// <summary>Called by the host once the services are set.</summary>
    public virtual void Initialize()
    {
    }

    /// <summary>What the host does: sets the services, then initializes the component.</summary>
    public void Initialize(IServiceProvider services)
    {
      this.services = services;
      Initialize();
    }

    public object GetService(Type serviceType)
    {
      return services?.GetService(serviceType);
    }

    /// <summary>The host's component framework (one of the services).</summary>
    public ComponentFramework ComponentFramework => GetService(typeof(ComponentFramework)) as ComponentFramework;

    /// <summary>The services the host handed to the component.</summary>
    public IServiceProvider Site => services;

    /// <summary>The host's configuration of the components (one of the services).</summary>
    public IConfigurationService ConfigurationService => GetService(typeof(IConfigurationService)) as IConfigurationService;
  }

  /// <summary>The host's component framework: tells the components when the host's start-up is complete.</summary>
  public class ComponentFramework
  {
    public event EventHandler StartupCompleted;

    public void RaiseStartupCompleted() => StartupCompleted?.Invoke(this, EventArgs.Empty);

    public event System.ComponentModel.CancelEventHandler Terminating;

    /// <summary>What the host does before it ends; false when a component cancels.</summary>
    public bool RaiseTerminating()
    {
      var args = new System.ComponentModel.CancelEventArgs();
      Terminating?.Invoke(this, args);
      return !args.Cancel;
    }
  }

  public class ServiceNotFoundException : Exception
  {
    public ServiceNotFoundException(string serviceName) : base("Service not found: " + serviceName)
    {
    }
  }
}

namespace Ade.Components.Design
{
  /// <summary>The service type under which the host registers the component.</summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class AdeComponentServiceAttribute : Attribute
  {
    public AdeComponentServiceAttribute(Type serviceType)
    {
      ServiceType = serviceType;
    }

    public Type ServiceType { get; }
  }
}
