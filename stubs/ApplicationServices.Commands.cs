// Stand-in for the host SDK (BelneVel.Common.ApplicationServices.Commands): a host command called by name with
// named arguments, run through the services of the component it is attached to.
using System;
using System.Linq;
using Ade.Components;
using BelneVel.Common.ApplicationServices.ViewManager;

namespace BelneVel.Common.ApplicationServices.Commands
{
  public class CommandCallArgument
  {
    public string Name { get; set; }
    public string ValueString { get; set; }
  }

  public class CommandCall
  {
    private AdeComponent component;

    public string CommandName { get; set; }
    public CommandCallArgument[] Arguments { get; set; } = new CommandCallArgument[0];

    public void Attach(AdeComponent component)
    {
      this.component = component;
    }

    /// <summary>Runs the command; the stand-in host knows "ViewManager.OpenView" (argument ViewName).</summary>
    public void Execute(object parameter)
    {
      if (CommandName != "ViewManager.OpenView")
        throw new NotSupportedException("Unknown host command: " + CommandName);
      var viewManager = (ViewManager.ViewManager)component.GetService(typeof(IViewManager));
      viewManager.OpenView(Arguments.Single(a => a.Name == "ViewName").ValueString);
    }
  }
}
