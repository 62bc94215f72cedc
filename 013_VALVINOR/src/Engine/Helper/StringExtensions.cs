/*
 * Checks whether an expression is a bare identifier.
 */
using System.Linq;

namespace VALVINOR.Engine.Helper
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Example: "x_1" gives true, "42" false and "a+b" false, but "1a" gives true because only
        /// a whole integer is rejected. An empty string gives true, and the expression must not be
        /// null because Trim is called on it.
        /// </summary>
        public static bool IsOnlyVarNameInString(this string expression)
        {

            var isNumber = int.TryParse(expression, out _);
            if (isNumber) return false;

            return expression.Trim().All(c => char.IsLetterOrDigit(c) || c == '_');
        }
    }
}
