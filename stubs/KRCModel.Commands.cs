// Stand-in for the robot controller's commands (BelneVel.KRCModel.Commands): procedures of controller modules,
// invoked by identifier.
using System.Collections.Generic;

namespace BelneVel.KRCModel.Commands
{
  public class CommandIdentifyer
  {
  }

  /// <summary>Procedure Procedure (number Number) of controller module Module.</summary>
  public class ModulProcIdentifyer : CommandIdentifyer
  {
    public ModulProcIdentifyer(string module, short number, string procedure)
    {
      Module = module;
      Number = number;
      Procedure = procedure;
    }

    public string Module { get; }
    public short Number { get; }
    public string Procedure { get; }
  }

  public class KrcCommands
  {
    /// <summary>The commands invoked, in order.</summary>
    public List<CommandIdentifyer> Invoked { get; } = new List<CommandIdentifyer>();

    public void Invoke(CommandIdentifyer command) => Invoked.Add(command);
  }
}
