namespace BelneVel.SeldeTra.SmartHmi.Helpers
{
    /// <summary>
    /// Answers of the part's own message box questions.
    /// </summary>
    internal static class MessageHelper
    {
        /// <summary>
        /// Answer to the question whether the end point or the help point of a CIRC is taught.
        /// </summary>
        internal enum PointQuestionResult
        {
            Cancel,
            TargetPoint,
            HelpPoint
        }
    }
}
