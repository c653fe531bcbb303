using System;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Models value = slope × time + start value, together with its slope, its integral from zero
    /// and its root.
    /// </summary>
    public class LinearFunction : Function
    {
        protected float mSlope;
        
        public LinearFunction(float slope, float startValue)
            : base(startValue)
        {
            mSlope = slope;
        }

        public override float GetValue(float time)
        {
            float x = time;
            return x * mSlope + mStartValue;
        }

        public override float GetTangent(float time)
        {
            return mSlope;
        }

        public override float GetIntegral(float time)
        {
            float x = time;            
            // For slope 2 and start value -4, the integral at time 2 is 4 - 8 = -4, and GetRoot
            // gives 2.
            return 0.5f * mSlope * (x * x) + mStartValue * x;
        }

        public float GetRoot()
        {
            // A flat line has no single root, so NaN is returned.
            if (mSlope == 0) return (float) Double.NaN;
            float root = -mStartValue / mSlope;
            return root;
        }
    }
}
