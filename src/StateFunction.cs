/*
 * Pairs a function with a running clock. Update adds the elapsed time, and GetValue, GetTangent
 * and GetIntegral evaluate the function at the current time. Copy makes a new instance with the
 * same time and the same function reference, so advancing the copy leaves the original's time
 * unchanged.
 */
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public class StateFunction : IStateFunction
    {
        private float mCurrentTime;
        private IFunction mFunction;
        
        /// <summary>
        /// startTime is where the clock begins; the single-argument constructor starts it at zero.
        /// </summary>
        public StateFunction(float startTime, IFunction function)
        {
            this.mCurrentTime = startTime;
            this.mFunction = function;
        }
        
        public StateFunction(IFunction function) : this(0, function)
        {
            
        }
        
        private StateFunction(StateFunction stateFunction)
        {
            this.mCurrentTime = stateFunction.mCurrentTime;
            this.mFunction = stateFunction.mFunction;
        }

        public StateFunction Copy()
        {
            return new StateFunction(this);
        }
        
        public float GetCurrentTime()
        {
            return mCurrentTime;
        }
        
        public void Update(float elapsed_time)
        {
            this.mCurrentTime += elapsed_time;
        }
        
        public float GetValue()
        {
            return mFunction.GetValue(mCurrentTime);
        }
        
        public float GetTangent()
        {
            return mFunction.GetTangent(mCurrentTime);
        }
        
        public float GetIntegral()
        {
            return mFunction.GetIntegral(mCurrentTime);
        }
    }
}
