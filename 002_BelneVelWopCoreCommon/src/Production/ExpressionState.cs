namespace BelneVel.WopCore.Common.Production
{
    /// <summary>
    /// Represents the state of <see cref="Call.Equation"/> (held in <see cref="Call.StatusEquation"/>).
    /// </summary>
    public enum ExpressionState
    {
        /// <summary>
        /// Represents an invalid state.
        /// </summary>
        Invalid,

        /// <summary>
        /// Represents a valid state.
        /// </summary>
        Ok,

        /// <summary>
        /// Represents the state of a valid expression which equal to true.
        /// </summary>
        True,

        /// <summary>
        /// Represents the state of a valid expression which equal to false.
        /// </summary>
        False,

        /// <summary>
        /// Represents the state of a valid expression which equal to false and which evaluation has no effect.
        /// </summary>
        NeverCall,

        // Names the production screen and its equation dialog give the same states.
        Unknow = Invalid,
        Undefined = Invalid,
        Disabled = NeverCall,
        True_Not_Needed = NeverCall,
        // Names the service paths screen gives: Error the same state, Unknown a valid expression that is not TRUE.
        Error = Invalid,
        Unknown = Ok,
    }
}
