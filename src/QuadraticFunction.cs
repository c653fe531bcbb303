using System;
using System.Collections.Generic;
using System.Linq;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Speed curve a*t^2 + b*t + c, where c is the start value.
    /// </summary>
    public class QuadraticFunction : Function
    {
        private float mA;    // amplitude of parabola
        private float mB;

        public QuadraticFunction(float coefA, float coefB, float startValue)
            : base(startValue)
        {
            mA = coefA;
            mB = coefB;
        }

        /// <summary>
        /// Builds the parabola -amp*(x - root1)(x - root2), then scales it so the vertex height is
        /// 1.
        /// </summary>
        public QuadraticFunction(float root1, float root2, double amplitude)
        {
            float amp = (float)amplitude;
            mA = -amp;
            mB = amp * (root1 + root2);
            mStartValue = -amp * root1 * root2;
        
            // Normalize the coefficients based on a max height < 1. This way the function never exceeds 1.
            float vertexX = (root1 + root2) / 2;
            // With equal roots this height is zero and the scale factor becomes infinite.
            float heightAtVertex = Math.Abs(vertexX*vertexX - (root1+root2)*vertexX + root1*root2);
            // Example: roots 0 and 2 give a vertex at 1 with height 1, so the scale is 1 and the
            // peak value is amp.
            float scaleFactor = 1 / heightAtVertex;

            mA *= scaleFactor;
            mB *= scaleFactor;
            mStartValue *= scaleFactor;

        }

        public override float GetValue(float time)
        {
            float xVal = time;
            return mA * xVal * xVal + mB * xVal + mStartValue;
        }


        // Get the Integral value as determined by the anti derivative.
        // [http://www.wolframalpha.com/input/?i=integrate+a*x%5E2+%2B+b*x+%2B+c+from+0+to+x%2F2]
        public override float GetIntegral(float time)
        {
            float xVal = time;
            float xValSq = xVal * xVal;

            // Antiderivative a*t^3/3 + b*t^2/2 + c*t, which is zero at t = 0, so it gives the
            // distance covered since the start.
            return 0.33333334f * mA * (xValSq * xVal) + 
                   0.5f * mB * xValSq + 
                   mStartValue * xVal;
        }

        // Get the first derivative [http://www.wolframalpha.com/input/?i=d%2Fdx+ax%5E2+%2B+bx+%2B+c+at+x%3Dx%2F2]
        public override float GetTangent(float time)
        {
            // The slope of this function (as a function of x).
            return 2 * mA * time + mB;
        }

        // Return the roots of the quadratic function. Note that there may be 0, 1, or 2 roots.
        // http://www.sosmath.com/algebra/factor/fac11/fac11.html
        public List<float> GetRoots()
        {
            List<float> roots = new List<float>();

            float discriminant = mB * mB - 4 * mA * mStartValue;    // The 'b^2 - 4ac' expression tells how many roots there are.
            if (discriminant < 0)   // No roots
            {
                return roots;   // We return an empty list.
            }

            // A zero mA makes the curve linear, with its single root where it crosses zero.
            if (mA == 0)
            {
                roots.Add(-mStartValue / mB);
                return roots;
            }
            float posNegTerm = (-mB / (2 * mA));    // Term independent of b^2 - 4ac expression.
            float sqrtTerm = (float)Math.Sqrt(discriminant) / (2 * mA); // Term dependent on whether 
                                                                        // b^2 - 4ac is greater than, less than, or equal to zero.

            float root1 = posNegTerm + sqrtTerm;
            float root2 = posNegTerm - sqrtTerm;

            // Equal roots come only from a zero discriminant, the parabola touching the axis.
            if (root1 == root2)  // 1 root
            {
                roots.Add(root1);
            }
            else   // 2 roots
            {
                roots.Add(root1);
                roots.Add(root2);
            }
            return roots;
        }
    }
}
