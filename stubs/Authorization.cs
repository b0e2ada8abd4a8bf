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
    private readonly KrcUser user;

    public AuthorizationService(KrcUser user)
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

namespace BelneVel.KRCModel
{
  /// <summary>The user logged on at the controller: level 10 operator, 20 expert, 30 administrator.</summary>
  public class KrcUser
  {
    private int userLevel = 10;

    public event EventHandler UserModeChanged;

    /// <summary>The user level (user mode) as the controller's model shows it.</summary>
    public int UserMode => UserLevel;

    /// <summary>The controller's commands (module procedures invoked on it).</summary>
    public Commands.KrcCommands Commands { get; } = new Commands.KrcCommands();

    public int UserLevel
    {
      get { return userLevel; }
      set
      {
        if (userLevel == value) return;
        userLevel = value;
        UserModeChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }
}
