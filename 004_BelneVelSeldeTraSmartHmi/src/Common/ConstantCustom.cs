/*
 * Wraps a string as a KRL constant whose KRL output is the stored text unchanged, whatever the
 * version or indentation.
 */
using BelneVel.Krl;
using BelneVel.Krl.Serialization;
using System;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    internal class ConstantCustom : ConstantGeneric<string>
    {
        public ConstantCustom(string value):base(value)
        {

        }

        public override string ToKrl(Version version, IndentationCounter indentationCounter)
        {
            return this.Value;
        }
    }
}
