// Stand-in for the host SDK (BelneVel.Common.ApplicationServices.Messaging): the message service a component asks for.
namespace BelneVel.Common.ApplicationServices.Messaging
{
  public interface IMessageService
  {
  }
}
