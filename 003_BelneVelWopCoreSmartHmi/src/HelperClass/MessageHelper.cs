using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelneVel.KrcFileLib;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.WopCore.Contracts;
using BelneVel.WopCore.SmartHmi.Data.WopMessage;
using BelneVel.WopCore.SmartHmi.Utils;

namespace BelneVel.WopCore.SmartHmi.HelperClass
{
    /// <summary>
    /// Keys of the user's message texts and the KRL code of the message parameters and fault messages.
    /// </summary>
    /// <remarks>
    /// Message texts live in the resource module <see cref="WopMessageModulKxrName"/> under the keys
    /// KeyMessageBase + KeyPartSrc/KeyPartSub + number (1..100). Each fault message has one fold in
    /// <see cref="FaultMessageModule"/>, run by the message interpreter:
    /// <code>
    /// ;FOLD MsgSub5
    /// IF equation THEN
    ///   WopCoreResetParamMessage()
    ///   WopCoreParamMessageInt(1, parameter)
    ///   WopCoreDispFaultMessage(5, "WopUser")
    /// ENDIF
    /// ;ENDFOLD
    /// </code>
    /// </remarks>
    public static class MessageHelper
    {
        public const string WopMessageModulKxrName = "WopUser";
        public const string KeyMessageBase = "Msg";
        public const string KeyPartSrc = "Src";
        public const string KeyPartSub = "Sub";

        /// <summary>
        /// The submit interpreter that runs <see cref="FaultMessageModule"/>.
        /// </summary>
        public const InterpreterTypes MessageInterpreterIndex = InterpreterTypes.Tech1;

        public const string FaultMessageModule = @"KRC:\R1\TP\WopCore\User\WopUserFaultMessage.sub";

        private static readonly Regex RegexParam = new Regex(@"^\s*WopCoreParamMessage(?<type>Int|Real|Bool|Text)\(\s*(?<index>\d)\s*,\s*(?<value>.*)\)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex RegexIf = new Regex(@"^\s*IF\s+(?<equation>.*)\s+THEN\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// KRL call that sets message parameter <paramref name="index"/>; the type is taken in the order Int, Bool,
        /// Real, String. A constant text is quoted. Empty when the type is none of these.
        /// </summary>
        public static string ParamsTypeToKrl(int index, ExpressionBaseTypeFlags type, string value)
        {
            ParamType paramType = type.HasFlag(ExpressionBaseTypeFlags.Int) ? ParamType.TypeInt
                                : type.HasFlag(ExpressionBaseTypeFlags.Bool) ? ParamType.TypeBool
                                : type.HasFlag(ExpressionBaseTypeFlags.Real) ? ParamType.TypeReal
                                : type.HasFlag(ExpressionBaseTypeFlags.String) ? ParamType.TypeText
                                : ParamType.None;
            if (paramType == ParamType.TypeText && type.HasFlag(ExpressionBaseTypeFlags.Constant))
                value = "\"" + value.Trim('"') + "\"";
            return ParamTypeToKrl(index, paramType, value);
        }

        private static string ParamTypeToKrl(int index, ParamType type, string value)
        {
            if (type == ParamType.None || string.IsNullOrEmpty(value))
                return "";
            return string.Format("WopCoreParamMessage{0}({1}, {2})", type.ToString().Substring("Type".Length), index, value);
        }

        /// <summary>
        /// Reads the equation and parameters of the fault message from its fold; a message without fold has the
        /// equation FALSE and no parameters.
        /// </summary>
        public static void ReadEquationsFaultMessage(MessageSub message)
        {
            string[] block = ReadLines().SkipWhile(l => !IsFoldStart(l, message.Number)).TakeWhile(l => !IsFoldEnd(l)).ToArray();
            Match ifLine = block.Select(l => RegexIf.Match(l)).FirstOrDefault(m => m.Success);
            message.Equation = ifLine == null ? "FALSE" : ifLine.Groups["equation"].Value.Trim();
            for (int i = 0; i < 3; i++)
            {
                message.Parameters[i] = "";
                message.ParameterTypes[i] = ParamType.None;
            }
            foreach (Match param in block.Select(l => RegexParam.Match(l)).Where(m => m.Success))
            {
                int i = int.Parse(param.Groups["index"].Value) - 1;
                message.Parameters[i] = param.Groups["value"].Value.Trim();
                message.ParameterTypes[i] = (ParamType)Enum.Parse(typeof(ParamType), "Type" + param.Groups["type"].Value, true);
            }
        }

        /// <summary>
        /// Replaces the fold of the fault message, or adds it before ENDLOOP (else END) of the module.
        /// </summary>
        public static void WriteEquationsFaultMessage(MessageSub message)
        {
            List<string> lines = ReadLines().ToList();
            var fold = new List<string> { ";FOLD " + KeyMessageBase + KeyPartSub + message.Number, "IF " + message.Equation + " THEN", "  WopCoreResetParamMessage()" };
            for (int i = 0; i < 3; i++)
            {
                string param = ParamTypeToKrl(i + 1, message.ParameterTypes[i], message.Parameters[i]);
                if (param != "")
                    fold.Add("  " + param);
            }
            fold.Add(string.Format("  WopCoreDispFaultMessage({0}, \"{1}\")", message.Number, WopMessageModulKxrName));
            fold.Add("ENDIF");
            fold.Add(";ENDFOLD");

            int start = lines.FindIndex(l => IsFoldStart(l, message.Number));
            if (start >= 0)
            {
                int end = lines.FindIndex(start, IsFoldEnd);
                lines.RemoveRange(start, (end < 0 ? lines.Count - 1 : end) - start + 1);
            }
            else
            {
                start = lines.FindIndex(l => l.Trim().Equals("ENDLOOP", StringComparison.InvariantCultureIgnoreCase));
                if (start < 0)
                    start = lines.FindLastIndex(l => l.Trim().Equals("END", StringComparison.InvariantCultureIgnoreCase));
                if (start < 0)
                    start = lines.Count;
            }
            lines.InsertRange(start, fold);
            File.WriteAllLines(SystemInfo.ExpandToAbsoluteKRCPath(FaultMessageModule, true), lines);
        }

        private static IEnumerable<string> ReadLines()
        {
            return File.ReadAllLines(SystemInfo.ExpandToAbsoluteKRCPath(FaultMessageModule, true));
        }

        private static bool IsFoldStart(string line, int number)
        {
            return line.Trim().Equals(";FOLD " + KeyMessageBase + KeyPartSub + number, StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsFoldEnd(string line)
        {
            return line.Trim().StartsWith(";ENDFOLD", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
