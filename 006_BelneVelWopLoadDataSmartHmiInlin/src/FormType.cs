/*
 * Names the inline form kinds; SetLoadData is the only value.
 */
namespace BelneVel.WopLoadData.SmartHmi.InlineForms
{
    public enum FormType
    {
        /// <summary>
        /// Zero is also default(FormType), so unset values read as SetLoadData.
        /// </summary>
        SetLoadData = 0,
    }
}
