/*
 * Tells a production dialog whether it creates or edits a production.
 */
namespace BelneVel.WopCore.SmartHmi.WopProduction.Dialogs
{
    public enum ProductionDialogContext
    {
        Create,
        Edit
    }
}
