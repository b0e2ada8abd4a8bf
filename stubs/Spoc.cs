// Stand-in for the host SDK (BelneVel.Contracts.Spoc): who works on the controller's programs.
using System;

namespace BelneVel.Contracts.Spoc
{
  public enum SpocState { Nothing, MachineAtWork, UserAtWork }

  public class SpocStateEventArgs : EventArgs
  {
    public SpocState State { get; }
    public string Machine { get; }
    public string User { get; }
  }

  public interface ISpocManager
  {
    event EventHandler<SpocStateEventArgs> SpocStateChanged;
  }
}
