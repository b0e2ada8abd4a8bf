/*
 * Helpers for the HMI. One classifies a text expression as a literal or as a KRL expression
 * evaluated by the robot, returning its typed value. Another tests combined
 * ExpressionBaseTypeFlags, and a third tells whether the caller runs on the WPF dispatcher thread.
 */
using System;
using System.Linq;

using System.Windows;
using System.Threading;

namespace BelneVel.WopCore.SmartHmi.Utils
{
    public static class KrcHelper
    {
        /// <summary>
        /// Literals are tried first, in the order bool, int, double, each parsed in the current
        /// culture. So "42" gives Constant|Int with value 42, and "TRUE" gives Constant|Bool
        /// because bool parsing ignores case. Anything else is sent to KRLVariables.ShowExpression,
        /// and the result is classified with the invariant culture, with extra cases for
        /// '#'-prefixed enum values and quoted strings.
        /// </summary>
        public static ExpressionBaseTypeFlags GetExpressionBaseTypeFlags(string expression, out object value)
        {
            ExpressionBaseTypeFlags flag = ExpressionBaseTypeFlags.Unknow;
            int number = 0;
            bool boolean = false;
            double real = 0.0;
            value = null;

            string expr = expression;
            // Null or empty input yields Unknow with value null; the trim only happens after this
            // check.
            if (string.IsNullOrEmpty(expr))
            {
                flag = ExpressionBaseTypeFlags.Unknow;
                return flag;
            }
            expr = expression.Trim();

            if (bool.TryParse(expr, out boolean))
            {
                value = boolean;
                flag = ExpressionBaseTypeFlags.Constant | ExpressionBaseTypeFlags.Bool;
            }
            else if (int.TryParse(expr, out number))
            {
                value = number;
                flag = ExpressionBaseTypeFlags.Constant | ExpressionBaseTypeFlags.Int;
            }
            else if (double.TryParse(expr, out real))
            {
                value = real;
                flag = ExpressionBaseTypeFlags.Constant | ExpressionBaseTypeFlags.Real;
            }
            else
            {
                try
                {
                    // Resolve the expression.
                    string eval = BelneVel.KRCModel.Robot.RobotImpl.Instance.KRLVariables.ShowExpression(expr);

                    // If the evaluated text matches none of the cases below, the result stays
                    // Expression alone and value stays null.
                    flag = ExpressionBaseTypeFlags.Expression;
                    if (eval.StartsWith("#"))
                    {
                        value = eval;
                        flag = ExpressionBaseTypeFlags.Expression | ExpressionBaseTypeFlags.Enum;
                    }
                    else if (eval.StartsWith("\"") && eval.EndsWith("\""))
                    {
                        // Trim('"') removes every leading and trailing quote character, so value
                        // holds the bare text.
                        value = eval.Trim('"');
                        flag = ExpressionBaseTypeFlags.Expression | ExpressionBaseTypeFlags.String;
                    }
                    else if (bool.TryParse(eval, out boolean))
                    {
                        value = boolean;
                        flag = ExpressionBaseTypeFlags.Expression | ExpressionBaseTypeFlags.Bool;
                    }
                    else if (int.TryParse(eval, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number))
                    {
                        value = number;
                        flag = ExpressionBaseTypeFlags.Expression | ExpressionBaseTypeFlags.Int;
                    }
                    else if (double.TryParse(eval, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out real))
                    {
                        value = real;
                        flag = ExpressionBaseTypeFlags.Expression | ExpressionBaseTypeFlags.Real;
                    }
                }
                catch (Exception)
                {
                    // Any failure during evaluation, including a null result reaching StartsWith,
                    // falls back to treating the trimmed input as a constant string.
                    value = expr;
                    flag = ExpressionBaseTypeFlags.Constant | ExpressionBaseTypeFlags.String;
                }
            }
            return flag;
        }

        /// <summary>
        /// True only when every bit of flag is set in value. For example, Constant|Int tested
        /// against Int is true, and against Constant|Bool is false.
        /// </summary>
        public static bool HasFlag(this ExpressionBaseTypeFlags value, ExpressionBaseTypeFlags flag)
        {
            return (value & flag) == flag;
        }


        public static bool GetIsActualMainThread()
        {
            try
            {
                // Any exception, such as Application.Current being null outside a WPF application,
                // makes this report false.
                return Application.Current.Dispatcher.Thread.Equals(Thread.CurrentThread);
            }
            catch (Exception)
            {
                // Ok then, must be another thread. ;(
            }
            return false;
        }
    }
}
