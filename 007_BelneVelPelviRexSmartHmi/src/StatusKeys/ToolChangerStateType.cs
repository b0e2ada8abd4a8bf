namespace BelneVel.PelviRex.SmartHmi.StatusKeys
{
  /// <summary>
  /// State of a ToolChanger
  /// </summary>
  public enum ToolChangerStateType
  {
    /// <summary>
    /// the ToolChanger is in a unknown state
    /// </summary>
    Unknown,

    /// <summary>
    /// the ToolChanger is unclamped
    /// </summary>
    Unclamped,

    /// <summary>
    /// the ToolChanger is clamped
    /// </summary>
    Clamped,

    /// <summary>
    /// the ToolChanger is unclamping
    /// </summary>
    Unclamp_InProgress,

    /// <summary>
    /// the ToolChanger is clamping
    /// </summary>
    Clamp_InProgress,

    /// <summary>
    /// the ToolChanger is in unclamp fault state
    /// </summary>
    Unclamp_InFault,
    
    /// <summary>
    /// the ToolChanger is in clamp fault state
    /// </summary>
    Clamp_InFault
  }
}
