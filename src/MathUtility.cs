using System;
using System.Linq;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Integer helpers.
    /// </summary>
    public static class MathUtility
    {
        /// <summary>
        /// C# % operator is not true modulo, but rather remainder, need to actually use real modulo
        /// </summary>
        public static int Modulo(int dividend, int divisor)
        {
            // A negative divisor is turned positive by negating both operands, e.g. (7, -3)
            // becomes (-7, 3).
            if(divisor < 0) // edge case only
            {
                dividend *= -1;
                divisor = Math.Abs(divisor);
            }

            int result;

            if(dividend < 0)
            {
                result = Math.Abs(dividend) % divisor; // the remainder from a positive dividend

                // Non-zero remainders of a negative dividend are mirrored into [0, divisor):
                // Modulo(-7, 3) = 3 - 1 = 2.
                if(result != 0)
                    result = result * -1 + divisor;
            }
            else
                result = dividend % divisor;

            return result;
        }
    }
}
