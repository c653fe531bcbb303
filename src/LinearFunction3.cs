/*
 * A straight 3D path from a start position along a unit direction, so the distance parameter
 * equals the distance travelled.
 */
using System;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public class LinearFunction3 : IFunction3
    {
        protected Vector3 mStartPos;
        protected Vector3 mDirection;

        public LinearFunction3(Vector3 startPosition, Vector3 direction)
        {
            mStartPos = startPosition;
            SetDirection(direction, Vector3.Zero);
        }

        public LinearFunction3()
            : this(Vector3.Zero, Vector3.Zero)
        {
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

        public void SetDirection(Vector3 direction, Vector3 upVector)
        {
            // A zero direction is kept as zero, so every position stays at the start.
            if (direction != Vector3.Zero)
            {
                mDirection = direction;
                mDirection.Normalize();
            }
            else
            {
                mDirection = Vector3.Zero;
            }
        }

        public Vector3 GetTangent(float distance)
        {
            return mDirection;
        }

        public Vector3 GetPositionByX(float distance)
        {
            float x = distance;
            // Because the direction has unit length, the distance here is also the arc length,
            // which is why GetPositionByArcLength returns the same point. Start (1,0,0), direction
            // (0,3,4) and distance 5 give (1,3,4).
            return mDirection * x + mStartPos;
        }

        public Vector3 GetPositionByArcLength(float distance)
        {
            return GetPositionByX(distance);
        }

        public static Vector3 ComputePosition(Vector3 startPosition, Vector3 direction, float t)
        {
            if (direction != Vector3.Zero)
            {
                // The direction parameter is a struct copy, so normalizing it leaves the caller's
                // vector unchanged. A zero direction returns the start position.
                direction.Normalize();
            }
            return direction * t + startPosition;
        }
    }
}
