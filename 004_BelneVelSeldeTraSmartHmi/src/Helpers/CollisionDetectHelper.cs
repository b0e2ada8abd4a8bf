using System.Collections.Generic;
using BelneVel.Common.Technology.TechHandler2;

namespace BelneVel.SeldeTra.SmartHmi.Helpers
{
    /// <summary>
    /// Reads the collision detection sets the controller offers for motions.
    /// </summary>
    internal class CollisionDetectHelper
    {
        private const string CDSetCountVariable = "MAX_CDSET";
        private const string CDSetNameVariable = "CDSET_NAME[{0},]";

        private readonly VariableProvider variables;

        public CollisionDetectHelper(VariableProvider variables)
        {
            this.variables = variables;
        }

        /// <summary>
        /// The display name of each set, indexed by set number from 0 to MAX_CDSET, with the KRL
        /// quotes stripped.
        /// </summary>
        public IEnumerable<string> GetCDSetDisplayNames()
        {
            int count = variables.GetIntVariable(CDSetCountVariable);
            var names = new List<string>();
            for (int i = 0; i <= count; i++)
            {
                names.Add(variables.GetVariable<string>(string.Format(CDSetNameVariable, i)).Trim('"'));
            }
            return names;
        }
    }
}
