/*
 * Three repair modes, numbered 0 to 2 from None.
 */
namespace BelneVel.WopCore.SmartHmi.WopProduction
{
    public enum RepareMode
    {
        None = 0,
        AssociationRam = 1,
        CorrectionRam = 2
    }
}
