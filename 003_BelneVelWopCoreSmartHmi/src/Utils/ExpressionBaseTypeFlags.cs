/*
 * Bit flags for an expression's base: low bits mark a constant or an expression, and higher bits
 * the value type; for example, Constant|Int is 0x81.
 */
using System;

namespace BelneVel.WopCore.SmartHmi.Utils
{
    [Flags]
    public enum ExpressionBaseTypeFlags
    {
        // Non spécifié
        Unknow = 0x00000000,
        // Constante
        Constant = 0x00000001,
        // Expression
        Expression = 0x00000002,
        // Int
        Int = 0x00000080,
        // Real
        Real = 0x00000100,
        // Bool
        Bool = 0x00000200,
        // String
        String = 0x00000400,
        // Enum
        Enum = 0x00000800,
    }

}
