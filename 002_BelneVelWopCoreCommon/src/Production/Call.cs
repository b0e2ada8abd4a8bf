/*
 * One entry in a production's list of calls. It pairs an Equation (three conditions plus a global
 * expression) with an optional trajectory, a cycle code and parameters, and turns them into
 * assignment lines for the X_UserCycle_WOP array. Only the owning production can create a call,
 * because the constructor is internal. The call's index in the owner's Calls list decides its
 * array slot, so reordering or deleting calls changes the generated lines. Trajectory and
 * StatusEquation raise change notifications; the other setters do not.
 */
using System;
using BelneVel.WopCore.Common.Utils;

namespace BelneVel.WopCore.Common.Production
{
    [Serializable]
    public class Call : NotifyPropertyChanged
    {
        private Equation equation;
        private TrajectoryBase trajectory;
        private int cyclecode;
        private ExpressionState statusEquation;
        private string callParameters = null;

        /// <summary>
        /// Starts with Equation.Empty, so all four expressions read FALSE until they are set.
        /// </summary>
        internal Call(Production production)
        {
            ProductionOwner = production;
            Equation = Equation.Empty;
        }

        public DataProduction DataBase => ProductionOwner?.DataBase;

        public Production ProductionOwner { get; }

        public int CycleCode
        {
            get => cyclecode;
            set => cyclecode = value;
        }

        public string CallParameters
        {
            get => callParameters;
            set => callParameters = value;
        }

        public Equation Equation
        {
            get => equation;
            set => equation = value;
        }

        public TrajectoryBase Trajectory
        {
            get => trajectory;
            set
            {
                if (trajectory != value)
                {
                    trajectory = value;
                    FirePropertyChanged(nameof(Trajectory));
                }
            }
        }

        /// <summary>
        /// Zero-based and recomputed on every read by searching the owner's Calls list, so it
        /// follows reordering; both generators add one to get a 1-based array slot.
        /// </summary>
        public int Position
        {
            get => ProductionOwner.Calls.IndexOf(this);
        }

        public void Delete()
        {
            ProductionOwner.RemoveCall(this);
        }

        /// <summary>
        /// Builds six lines for this call. For example, with Position 0 and no trajectory, the
        /// first line is X_UserCycle_WOP[1].Equation1 =&lt;Equation1&gt; and the last is
        /// X_UserCycle_WOP[1].PathName[]=" " holding a single space.
        /// </summary>
        public string[] UserCycleToKrl()
        {
            var lineFormat = "";
            lineFormat += "{8}[{0}].Equation1 ={1}" + Environment.NewLine;
            lineFormat += "{8}[{0}].Equation2 ={2}" + Environment.NewLine;
            lineFormat += "{8}[{0}].Equation3 ={3}" + Environment.NewLine;
            lineFormat += "{8}[{0}].GlobalEquation ={4}" + Environment.NewLine;
            lineFormat += "{8}[{0}].CycleCode ={5}" + Environment.NewLine;
            lineFormat += "{8}[{0}].PathName[]=\"{6}\"" + Environment.NewLine;
            var pathName = Trajectory == null ? " " : Trajectory.Name;
            var contentFile = string.Format(lineFormat, Position + 1, equation.Equation1, equation.Equation2,
                equation.Equation3, GlobalEquationToEquationKrl(equation.GlobalEquation), cyclecode, pathName, "FALSE",
                "X_UserCycle_WOP");
            // Splitting on both newline characters with RemoveEmptyEntries drops the empty pieces
            // between CR and LF and the trailing empty piece, leaving one entry per generated
            // line.
            return contentFile.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Rewrites the placeholders Condition1 to Condition3 into references to this call's own
        /// array slot; for example, Condition2 at Position 2 becomes X_UserCycle_WOP[3].Equation2.
        /// The match is ordinal and case-sensitive.
        /// </summary>
        private string GlobalEquationToEquationKrl(string expressionOfLabel)
        {
            var newExpression = expressionOfLabel;
            var idLabel = Position + 1;
            newExpression = newExpression.Replace("Condition1",
                string.Format("{0}[{1}].Equation1", "X_UserCycle_WOP", idLabel));
            newExpression = newExpression.Replace("Condition2",
                string.Format("{0}[{1}].Equation2", "X_UserCycle_WOP", idLabel));
            newExpression = newExpression.Replace("Condition3",
                string.Format("{0}[{1}].Equation3", "X_UserCycle_WOP", idLabel));
            return newExpression;
        }

        public ExpressionState StatusEquation
        {
            get => statusEquation;
            set
            {
                if (statusEquation != value)
                {
                    statusEquation = value;
                    FirePropertyChanged(nameof(StatusEquation));
                }
            }
        }
    }
}
