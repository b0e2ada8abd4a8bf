// Stand-in for the host SDK (BelneVel.Common.ApplicationServices.Interfaces.VariableProvider): KRL data types as
// the host's variable provider names them.
namespace BelneVel.Common.ApplicationServices.Interfaces.VariableProvider
{
  public enum KrlVariableTypes { Undefined, Int, Real, Bool, ENUM, Struc }
}
