/*
 * A value type holding three condition expressions and a global expression that combines them
 * through the placeholders Condition1, Condition2 and Condition3. Equality compares all four
 * strings ignoring case. GetGlobalEquationPreCompile substitutes each condition into the global
 * expression and lowercases the result. Empty is built once in the static constructor with every
 * field set to FALSE, whereas a default-constructed value has null fields.
 */
using System;

namespace BelneVel.WopCore.Common.Production
{
    public struct Equation
    {
        private static readonly Equation s_empty;

        static Equation()
        {
            s_empty = CreateEmptyEquation();
        }

        public static Equation Empty => s_empty;

        internal string _equation1;

        public string Equation1 { get { return this._equation1; } set { this._equation1 = value; } }

        internal string _equation2;

        public string Equation2 { get { return this._equation2; } set { this._equation2 = value; } }

        internal string _equation3;

        public string Equation3 { get { return this._equation3; } set { this._equation3 = value; } }

        internal string _globalEquation;

        public string GlobalEquation { get { return this._globalEquation; } set { this._globalEquation = value; } }

        private static Equation CreateEmptyEquation()
        {
            return new Equation() { _equation1 = "FALSE", _equation2 = "FALSE", _equation3 = "FALSE", _globalEquation = "FALSE" };
        }

        /// <summary>
        /// Compares the four strings in a fixed order with invariant-culture, case-insensitive
        /// rules and returns false at the first mismatch, so FALSE and false count as equal.
        /// </summary>
        public static bool operator ==(Equation left, Equation right)
        {
            if (left.Equation1.Equals(right.Equation1, StringComparison.InvariantCultureIgnoreCase))
            {
                if (left.Equation2.Equals(right.Equation2, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (left.Equation3.Equals(right.Equation3, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (left.GlobalEquation.Equals(right.GlobalEquation, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static bool operator !=(Equation left, Equation right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Equation))
            {
                return false;
            }
            else
            {
                var équation = (Equation)obj;
                return équation == this;
            }
        }

        public override int GetHashCode()
        {
            return Equation1.GetHashCode() + Equation2.GetHashCode() + Equation3.GetHashCode() + GlobalEquation.GetHashCode();
        }

        /// <summary>
        /// Each condition is wrapped in parentheses before substitution so that operators inside it
        /// keep their grouping. For example, a global expression of Condition1 AND Condition2, with
        /// Equation1 A OR B and Equation2 C, gives (a or b) and (c). Placeholder matching is
        /// case-sensitive, and the lowercasing applies to the whole result.
        /// </summary>
        public string GetGlobalEquationPreCompile()
        {
            var expression = GlobalEquation;
            expression = expression.Replace("Condition1", "(" + Equation1 + ")");
            expression = expression.Replace("Condition2", "(" + Equation2 + ")");
            expression = expression.Replace("Condition3", "(" + Equation3 + ")");
            return expression.ToLowerInvariant();
        }
    }
}
