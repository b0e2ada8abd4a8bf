/*
 * Enumerations the inline forms use for motion, blending, orientation, interpolation mode,
 * touch-up feedback and point kinds. StructureBase.ToKrl writes enum properties by member name, so
 * renaming a member changes the generated KRL text.
 */
namespace BelneVel.SeldeTra.SmartHmi.Common
{
    public enum MotionType
    {
        TYP_PTP = 0,
        TYP_LIN = 1,
        TYP_CIRC = 2
    }
    public enum CircType
    {
        Base = 0,
        Path = 1
    }
    public enum BlendingMode
    {
        CDIS = 0,
        CVEL = 1,
        CORI = 2
    }

    public enum OriType
    {
        Var = 0,
        Constant = 1,
        Joint = 2
    }

    /// <summary>
    /// Starts at 1, so default(Ipo_Mode), which is 0, is not a named member.
    /// </summary>
    public enum Ipo_Mode
    {
        None = 1,
        BASE = 2,
        TCP = 3
    }

    public enum CheckFeedback                                             
    {
        NotChanged = 0,                                                 
        CancelByUser = 1,                                               
        RetouchedUp = 2    
    }

    public enum CoordinatesType
    {
        Cartesian=0,
        Articular=1
    }

    public enum PointTargetType
    {
        EndPoint = 0,
        HelpPoint = 1
    }

    public enum ExternalAxisType
    {
        WITHOUTEXTAXIS=0,
        WITHEXTAXIS=1
    }

    public enum StatusTurnType
    {
        WITHOUTSTURN=0,
        WITHSTURN=1
    }

    /// <summary>
    /// The values are distinct powers of two, so they can be tested as bits, though the enum
    /// carries no Flags attribute.
    /// </summary>
    public enum PositionType
    {
        TYP_FRAME = 1,
        TYP_POS = 2,
        TYP_E6POS = 4,
        TYP_AXIS = 8,
        TYP_E6AXIS = 16,
        TYP_INIT_PARAM = 32
    }
}
