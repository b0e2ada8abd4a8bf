// Stand-in for the host (BelneVel.Common.ApplicationServices.ViewManager): the views shown on the HMI.
using System.Collections.Generic;

namespace BelneVel.Common.ApplicationServices.ViewManager
{
  public interface IViewManager
  {
    void CloseView(string viewName);
  }

  public class ViewManager : IViewManager
  {
    public List<string> OpenViews { get; } = new List<string>();

    public void OpenView(string viewName) { if (!OpenViews.Contains(viewName)) OpenViews.Add(viewName); }

    public void CloseView(string viewName) => OpenViews.Remove(viewName);
  }
}
