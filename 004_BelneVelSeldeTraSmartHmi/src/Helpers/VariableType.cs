/*
 * Bit flags for KRL variable kinds and types. None is 1, not 0, so a zero value matches no member.
 * MaskPoint joins the five point types, so a single mask test finds any of them.
 */
using System;

namespace BelneVel.SeldeTra.SmartHmi.Helpers
{
    [FlagsAttribute]
    public enum VariableType
    {
        None = 0x00000001,
        Variable = 0x00000002,
        Value = 0x00000004,
        Global = 0x00000008,
        Local = 0x00000010,
        Undeclared = 0x00000020,
        Untypped = 0x00000040,
        Char = 0x00000080,
        Int = 0x00000100,
        Real = 0x00000200,
        Bool = 0x00000400,
        Frame = 0x00000800,
        Pos = 0x00001000,
        E6Pos = 0x00004000,
        Axis = 0x00008000,
        E6Axis = 0x00010000,
        MaskPoint = (E6Axis | Axis | E6Pos | Pos | Frame)
    }
}
