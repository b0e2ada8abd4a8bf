// Stand-in for the host SDK (BelneVel.Contracts.Spoc): who works on the controller's programs.
using System;

namespace BelneVel.Contracts.Spoc
{
  public enum SpocState { Nothing, MachineAtWork, UserAtWork }

  public class SpocStateEventArgs : EventArgs
  {
    public SpocState State { get; set; }
    public string Machine { get; set; }
    public string User { get; set; }
  }

  public interface ISpocManager
  {
    event EventHandler<SpocStateEventArgs> SpocStateChanged;
  }
}
