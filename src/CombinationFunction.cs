/*
 * Treats a start value plus any number of added functions as one sum, so value, integral and
 * tangent are each the start value's share plus every added function's result at the same time.
 * With none added, it behaves as a constant.
 */
using System.Collections.Generic;


namespace Windows_Game_2010_01_23
{
    #region class CombinationFunction

    /// <summary>
    /// Represents the combination of multiple different functions,
    /// allowing composition of complex functions.
    /// </summary>
    public class CombinationFunction : Function
    {

        #region Constructors

        public CombinationFunction (float startValue)
            : base (startValue)
        {
            mFunctions = new List<IFunction> ();
        }

        #endregion

        #region Functions

        public void Add (IFunction function)
        {
            mFunctions.Add (function);
        }

        #endregion

        #region implementations

        public override float GetIntegral (float time)
        {
            // The constant start value integrates to time times itself, so with start 2 at time 4
            // the sum begins at 8.
            float result = time * mStartValue;

            foreach (IFunction func in mFunctions) {
                result += func.GetIntegral (time);
            }

            return result;
        }

        public override float GetTangent (float time)
        {
            // The constant start value has no slope, so only the added functions contribute.
            float result = 0;

            foreach (IFunction func in mFunctions) {
                result += func.GetTangent (time);
            }

            return result;
        }

        public override float GetValue (float time)
        {
            float result = mStartValue;

            foreach (IFunction func in mFunctions) {
                result += func.GetValue (time);
            }

            return result;
        }

        #endregion

        #region fields
        protected List<IFunction> mFunctions;
        #endregion
    }

    #endregion
}
