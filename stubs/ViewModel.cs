// Stand-in for the host SDK's view models and views (BelneVel.Common.ViewModel, BelneVel.SmartHMI.UIFramework.ViewModel,
// BelneVel.Common.Attributes): a view names its view model by [ViewModelType]; opening the view connects both.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Ade.Components;
using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.Common.ResourceAccess;
using BelneVel.Common.ViewModel;

namespace BelneVel.Common.Attributes
{
  [AttributeUsage(AttributeTargets.Class)]
  public class ViewModelTypeAttribute : Attribute
  {
    public ViewModelTypeAttribute(Type viewModelType)
    {
      ViewModelType = viewModelType;
    }

    public Type ViewModelType { get; }
  }
}

namespace BelneVel.Common.ViewModel
{
  /// <summary>A view model: a component with its texts, connected while its view is shown.</summary>
  public class ViewModelBase : AdeComponent, INotifyPropertyChanged
  {
    public ViewModelBase(string resourceModule, bool withSharedResources)
    {
      Resources = new FrameworkResourceAccessor(resourceModule, withSharedResources);
    }

    /// <summary>A view model without texts of its own.</summary>
    public ViewModelBase()
    {
    }

    public ViewModelBase(string resourceModule) : this(resourceModule, true)
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public IIndexedResourceAccessor Resources { get; }

    public bool IsConnected { get; private set; }

    protected void FirePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected void FirePropertyChanged(params string[] propertyNames)
    {
      foreach (string propertyName in propertyNames) FirePropertyChanged(propertyName);
    }

    /// <summary>What the host does when the view opens.</summary>
    public void Connect()
    {
      OnConnected();
      IsConnected = true;
    }

    /// <summary>What the host does when the view closes.</summary>
    public void Disconnect()
    {
      OnDisconnecting();
      IsConnected = false;
    }

    protected virtual void OnConnected()
    {
    }

    protected virtual void OnDisconnecting()
    {
    }

    /// <summary>Error text of a property for the view's validation; null when valid.</summary>
    protected virtual string OnValidateProperty(string propertyName) => null;
  }
}

namespace BelneVel.SmartHMI.UIFramework.ViewModel
{
  /// <summary>A touch view (WPF): the host connects it to its view model with the argument it was opened with.</summary>
  public class TouchViewBase : UserControl
  {
    public TouchViewBase()
    {
    }

    /// <summary>A view that keeps its state between openings (the real host keeps it alive; the stand-in shows none).</summary>
    public TouchViewBase(bool keepAlive)
    {
    }

    public ViewModelBase ConnectedViewModel { get; private set; }

    public IServiceProvider ServiceProvider { get; private set; }

    /// <summary>What the host does when it opens the view: view model first, then the view.</summary>
    public void Connect(ViewModelBase viewModel, IServiceProvider serviceProvider, string viewSystemName, object connectionArgument)
    {
      ConnectedViewModel = viewModel;
      ServiceProvider = serviceProvider;
      DataContext = viewModel;
      viewModel.Connect();
      OnConnected(viewSystemName, connectionArgument);
    }

    protected virtual void OnConnected(string viewSystemName, object connectionArgument)
    {
    }

    protected virtual void OnDisconnecting()
    {
    }

    /// <summary>Closes the view: the view, then its view model, are disconnected.</summary>
    public virtual void RequestClose()
    {
      OnDisconnecting();
      ConnectedViewModel.Disconnect();
    }

    /// <summary>Whether the view may be left now.</summary>
    public virtual bool CanDisconnect => true;

    protected virtual PopupAdapter CreatePopupAdapter() => new PopupAdapter(this, ServiceProvider);
  }
}
