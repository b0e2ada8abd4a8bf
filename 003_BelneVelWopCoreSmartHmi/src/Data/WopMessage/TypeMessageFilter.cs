/*
 * Three message filter kinds, numbered 0 to 2 from Src.
 */
namespace BelneVel.WopCore.SmartHmi.Data.WopMessage
{
    public enum TypeMessageFilter
    {
        Src = 0,
        Sub = 1,
        Dial = 2
    }
}
