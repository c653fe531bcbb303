/*
 * Constant function f(t) = value: the integral from 0 is t * value and the tangent is always 0, so
 * value 3 at t = 2 gives 3, 6 and 0.
 */
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public class ConstantFunction : IFunction, ISimpleFunction
    {
        private float mValue;

        public ConstantFunction(float value)
        {
            mValue = value;
        }

        public float GetValue(float time)
        {
            return mValue;
        }

        public float GetIntegral(float time)
        {
            return time * mValue;   // Area of a rectangle.
        }

        public float GetTangent(float time)
        {
            return 0;   // Tangent of a horizontal line.
        }
    }
}
