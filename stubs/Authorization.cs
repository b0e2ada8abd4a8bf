// Stand-in for the host SDK's authorization (Ade.Components): rights "UMnn" held from user level nn up, the user
// level being the one logged on at the stand-in controller.
using System;
using BelneVel.KRCModel;

namespace Ade.Components
{
  public interface IAuthorizationService
  {
    bool HasRight(string right, object context = null);
    event EventHandler<EventArgs> RightsChanged;
  }

  public class AuthorizationService : IAuthorizationService
  {
    private readonly KRCModelImpl user;

    public AuthorizationService(KRCModelImpl user)
    {
      this.user = user;
    }

    public bool HasRight(string right, object context = null)
    {
      int level;
      return right.StartsWith("UM") && int.TryParse(right.Substring(2), out level) && user.UserLevel >= level;
    }

    public event EventHandler<EventArgs> RightsChanged
    {
      add { user.UserModeChanged += new EventHandler(value); }
      remove { user.UserModeChanged -= new EventHandler(value); }
    }
  }
}
