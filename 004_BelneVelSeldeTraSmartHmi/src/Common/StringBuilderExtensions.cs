using System.Collections.Generic;
using System.Text;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    internal static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the items one after the other, with no separator; each item brings its own
        /// leading spaces.
        /// </summary>
        public static StringBuilder AppendItems(this StringBuilder builder, IEnumerable<string> items)
        {
            foreach (string item in items)
            {
                builder.Append(item);
            }
            return builder;
        }
    }
}
