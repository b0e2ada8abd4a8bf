using System;

namespace BelneVel.WopGripper.SmartHmi.StatusKeys
{
  /// <summary>
  /// Describes possible states of the gripper.
  /// </summary>
  public enum GripperStateType
  {
    /// <summary>
    /// Indicates that the state is not known.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Indicates action 1 of the WOP gripper.
    /// </summary>
    Action1 = 1,

    /// <summary>
    /// Indicates action 2 of the WOP gripper.
    /// </summary>
    Action2 = 2,

    /// <summary>
    /// Indicates action 3 of the WOP gripper.
    /// </summary>
    Action3 = 3,

    /// <summary>
    /// Indicates that action 1 of the WOP gripper is in progress.
    /// </summary>
    Action1_InProgress = 4,

    /// <summary>
    /// Indicates that action 2 of the WOP gripper is in progress.
    /// </summary>
    Action2_InProgress = 5,

    /// <summary>
    /// Indicates that action 3 of the WOP gripper is in progress.
    /// </summary>
    Action3_InProgress = 6,

    /// <summary>
    /// Indicates that the WOP gripper is in an error state. Action 1.
    /// </summary>
    Action1_InFault = 7,

    /// <summary>
    /// Indicates that the WOP gripper is in an error state. Action 2.
    /// </summary>
    Action2_InFault = 8,

    /// <summary>
    /// Indicates that the WOP gripper is in an error state. Action 3.
    /// </summary>
    Action3_InFault = 9,
  }
}
