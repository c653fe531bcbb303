using System;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Extensions to System.Math.
    /// </summary>
    public static class MathExt
    {
        public const float PI_OVER_2 = MathHelper.PiOver2;

        /// <summary>
        /// Rounds halves upward, so 2.5 gives 3 and -2.5 gives -2, not the banker's result of 2 for
        /// 2.5.
        /// </summary>
        public static float round(float value)
        {
            // The built in .NET method [Math.Round(double)] performs
            // bankers' rounding, which is perceivably erroneous to
            // those accustomed to elementary school rounding.
            return (float)Math.Floor(value + 0.5f);
        }
        
        /// <summary>
        /// Returns a normalized version of the given vector.
        /// </summary>
        /// <param name="vector">The vector to normalize.</param>
        /// <returns>A normalized version of the given vector.</returns>
        public static Vector2 get_normal(Vector2 vector)
        {
            // A zero vector is returned unchanged because normalizing it would divide by a zero
            // length.
            if (vector.X != 0
            ||  vector.Y != 0)
            {
                vector.Normalize();
            }

            return vector;
        }

        /// <summary>
        /// Returns a normalized version of the given vector.
        /// </summary>
        /// <param name="vector">The vector to normalize.</param>
        /// <returns>A normalized version of the given vector.</returns>
        public static Vector3 get_normal(Vector3 vector)
        {
            // Same zero-length guard as the 2D version, so the result is either unit length or
            // exactly zero.
            if (vector.X != 0
            ||  vector.Y != 0
            ||  vector.Z != 0)
            {
                vector.Normalize();
            }

            return vector;
        }

        /// <summary>
        /// Returns the magnitude of this vector as a float.
        /// </summary>
        /// <returns>The magnitude of this vector as a float.</returns>
        public static float get_magnitude(float x, float y)
        {
            return (float)Math.Sqrt(x * x + y * y);
        }

        public static float get_angle(Vector2 vector)
        {
            return get_angle(vector.X, vector.Y);
        }

        /// <summary>
        /// Returns the angle of this vector as a float in radians.
        /// </summary>
        /// <returns>The angle of this vector as a float in radians.</returns>
        public static float get_angle(float x, float y)
        {
            return get_angle(x, y, get_magnitude(x, y));
        }

        /// <summary>
        /// Returns the angle of this vector as a float in radians.
        /// </summary>
        /// <param name="radius">The given vector's magnitude. This argument exists to save the computer the work of producing what is, in many cases,
        /// a redundant result. If you don't know the value of the radius, just use the get_angle(float, float) method.</param>
        /// <returns>The angle of this vector as a float in radians.</returns>
        public static float get_angle(float x, float y, float radius)
        {
            // A zero-length vector has no direction; 0 is returned so the division below never
            // runs with a zero divisor.
            if (radius == 0)
            {
                return 0;
            }

            // Acos only yields 0 to pi, so the sign of y picks the half-plane; the result lies in
            // (-pi, pi]. For example (0, -1) gives -pi/2.
            float angle = (float)Math.Acos(x / radius);
            if (y < 0)
            {
                return -angle;
            }

            return angle;
        }

        public static Vector2 get_vector(float radians)
        {
            return new Vector2(
                (float)Math.Cos(radians),
                (float)Math.Sin(radians));
        }

        public static Vector2 get_rotated_vector(Vector2 vector, float radians)
        {
            // Standard 2D rotation by the given angle; rotating (1, 0) by pi/2 gives about (0, 1).
            float new_x = vector.X * (float)Math.Cos(radians) - vector.Y * (float)Math.Sin(radians);
            float new_y = vector.X * (float)Math.Sin(radians) + vector.Y * (float)Math.Cos(radians);

            return new Vector2(new_x, new_y);
        }
    }
}
