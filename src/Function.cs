/*
 * Abstract base for one-variable functions of time. It keeps a start value for subclasses to use
 * as their offset, and the value is zero when none is given.
 */
namespace Windows_Game_2010_01_23
{
    public abstract class Function : IFunction, ISimpleFunction
    {
        protected float mStartValue;

        public abstract float GetValue(float time);
        public abstract float GetIntegral(float time);
        public abstract float GetTangent(float time);

        public Function()
        {
            mStartValue = 0;
        }

        public Function(float startValue)
        {
            mStartValue = startValue;
        }
    }
}
