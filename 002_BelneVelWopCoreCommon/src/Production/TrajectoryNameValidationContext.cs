namespace BelneVel.WopCore.Common.Production
{
    /// <summary>
    /// Defines the context of name validation for <see cref="TrajectoryBase"/> object.
    /// </summary>
    public enum TrajectoryNameValidationContext
    {
        /// <summary>
        /// Represents the local validation context.
        /// </summary>
        Local,

        /// <summary>
        /// Represents the global validation context.
        /// </summary>
        Global,

        /// <summary>
        /// Represents the validation context for moving local trajectory into global repository.
        /// </summary>
        TransfertToGlobal
    }
}
