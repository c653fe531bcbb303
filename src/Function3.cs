using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// A generic function assuming a curve can be defined with a distance t, from startPosition.
    /// t is the distance from the startPosition. 
    /// The t essentially represents the x-axis on the curve, and does not itself curve.
    /// The curve along the direction is controlled by Y.
    /// </summary>
    public abstract class Function3 : IFunction3
    {
        protected Function3(Vector3 startPosition, Vector3 direction, float xOffset, float yOffset, Vector3 upVector)
        {
            mStartPos = startPosition;
            SetDirection(direction, upVector);
            mXOffset = xOffset;
            mYOffset = yOffset;
        }

        /// <summary>
        /// A zero destination offset leaves the direction zero, so the curve runs only along the up
        /// vector.
        /// </summary>
        protected Function3(Vector3 startPosition, float xOffset, float yOffset, Vector3 destination, Vector3 upVector)
        :
        this(startPosition, Vector3.Zero, xOffset, yOffset, upVector)
        {
            
            Vector3 dir = destination - startPosition;
            if (dir != Vector3.Zero)
            {
                // Sets the direction and makes the up vector perpendicular to it.
                SetDirection(dir, upVector);
            }

        }

        /// <summary>
        /// Makes the up vector perpendicular to the direction by two cross products; with a zero
        /// direction the given up vector is kept as is.
        /// </summary>
        private void ComputeUpVector(Vector3 direction, Vector3 upVector)
        {
            if (direction == Vector3.Zero)
            {
                mUpVector = upVector;
            }
            else
            {
                // Uses the normalized mDirection, so SetDirection must set it before calling this.
                Vector3 cross = Vector3.Cross(mDirection, upVector);
                mUpVector = Vector3.Cross(cross, mDirection);
            }
            // If the up vector is parallel to the direction, both cross products are zero and
            // normalizing gives NaN.
            mUpVector.Normalize();
        }

        public void SetDirection(Vector3 direction, Vector3 upVector)
        {
            if (direction != Vector3.Zero)
            {
                mDirection = direction;
                mDirection.Normalize();
            }
            else
            {
                mDirection = Vector3.Zero;
            }

            ComputeUpVector(direction, upVector);
        }

        public abstract Vector3 GetTangent(float distance);

        public abstract Vector3 GetPositionByX(float distance);

        public abstract Vector3 GetPositionByArcLength(float distance);
        
        protected float GetX(float time)
        {
            // The x offset shifts where on the curve evaluation starts, without moving the start
            // position.
            return time + mXOffset;
        }

        public Vector3 StartPosition
        {
            get
            {
                return mStartPos;
            }
            set
            {
                mStartPos = value;
            }
        }


        protected Vector3 mStartPos;
        protected Vector3 mDirection;
        protected Vector3 mUpVector;
        protected float mXOffset = 0.0f;
        protected float mYOffset = 0.0f;
    }

    /// <summary>
    /// QuadraticFunction3 used to calculate movements over the Y-Axis that has curved.
    /// X-Axis over time will move at a default speed, and the curvature is controlled by the
    /// passed in up vector, and the Y-Axis.
    /// </summary>
    public class QuadraticFunction3 : Function3
    {
        public QuadraticFunction3(Vector3 startPosition, Vector3 direction, float xOffset, float yOffset, Vector3 upVector, float coefA, float coefB)
        : base(startPosition, direction, xOffset, yOffset, upVector)
        {
            this.mA = coefA;
            this.mB = coefB;
        }

        public QuadraticFunction3(float xOffset, float yOffset, Vector3 upVector, float coefA, float coefB)
        :
        this(Vector3.Zero, Vector3.Zero, xOffset, yOffset, upVector, coefA, coefB)
        {
        }

        /// <summary>
        /// Builds a curve that is 0 at both ends and peaks halfway with height equal to the
        /// amplitude.
        /// </summary>
        public QuadraticFunction3(Vector3 startPosition, Vector3 destination, float xOffset, float yOffset, Vector3 upVector, float amplitude)
            :base(startPosition, xOffset, yOffset, destination, upVector)
        {
            // Negative so that it curve below than the points.
            this.mA = -amplitude;

            // Getting the coefficients of the quadratic formula.
            // f(x) = Ax^2 + Bx + C
            // Where C is set to be 0 so that it passes through the origin.
            // The first 2 points for the sims are browsing on a flat 2D graph so Z can be ignored.
            Vector3 difference = destination - startPosition;
            float startToEndDist = difference.Length();
            // With D as the start to end distance, A = -amp/(D/2)^2 and B = amp*D/(D/2)^2; D = 10,
            // amp = 5 gives A = -0.2, B = 2 and f(5) = 5.
            mB = startToEndDist * amplitude;

            float axis = startToEndDist / 2.0f;
            // Equals (D/2)^2; if D is 0 this is 0, and the curve is left flat.
            float valueC = Math.Abs((axis * axis - startToEndDist * axis));
            float denom = valueC == 0 ? 0 : 1 / valueC;

            // Set the actual coefficients
            mA *= denom;
            mB *= denom;
        }

        public override Vector3 GetTangent(float distance)
        {
            float t = GetX(distance);
            float derivative = 2.0f * mA * t + mB;
            Vector3 pos = this.mUpVector * derivative;
            // Not normalized: its length grows with the slope.
            return this.mDirection + pos;
        }

        public override Vector3 GetPositionByX(float distance)
        {
            float t = GetX(distance);

            // Moves by the raw distance and not by t, so the x offset changes only the height
            // along the up vector.
            Vector3 position = mDirection * distance; // direction.

            float y = this.mA * t * t + this.mB * t + this.mYOffset;
            Vector3 increment = y * this.mUpVector; // upVector

            return position + increment + mStartPos; 
        }

        public override Vector3 GetPositionByArcLength(float time)
        {
            // Arc length is not provided for this curve; only position by X works.
            throw new NotSupportedException();
        }

        public static Vector3 ComputePosition(Vector3 startPosition, Vector3 normDirection, Vector3 normUpVector, float coefA, float coefB, float coefC, float t)
        {
            Vector3 position = normDirection * t;

            float y = coefA * t * t + coefB * t + coefC;
            Vector3 increment = y * normUpVector;

            return position + increment + startPosition;
        }

        float mA;
        float mB;
    }
}
