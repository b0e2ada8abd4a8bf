// Stand-in for the host (BelneVel.Common.ApplicationServices.ViewManager): the views shown on the HMI.
using System.Collections.Generic;
using BelneVel.Common.ViewModel;

namespace BelneVel.Common.ApplicationServices.ViewManager
{
  public interface IViewManager
  {
    void CloseView(string viewName);
  }

  public class ViewManager : IViewManager
  {
    public List<string> OpenViews { get; } = new List<string>();

    /// <summary>The host's view model of a view, by the view's system name: opening the view connects it.</summary>
    public Dictionary<string, ViewModelBase> ViewModels { get; } = new Dictionary<string, ViewModelBase>();

    public void OpenView(string viewName)
    {
      if (OpenViews.Contains(viewName))
        return;
      OpenViews.Add(viewName);
      if (ViewModels.TryGetValue(viewName, out ViewModelBase viewModel))
        viewModel.Connect();
    }

    public void CloseView(string viewName) => OpenViews.Remove(viewName);
  }
}
