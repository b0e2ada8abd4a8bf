/*
 * Extended view kinds for operator, symbol and research views, declared as a flags enum.
 */
using System;

namespace BelneVel.WopCore.SmartHmi.Extended
{
    [Flags]
    public enum ExtendedViewType
    {
        None = 0x0,
        ArithmeticOperators = 0x1,
        LogicalOperators = 0x2,
        ComparisonOperators = 0x3,
        BinaryOperators = 0x4,
        Symbol = 0x5,
        Research = 0x6
    }
}
