/*
 * A 3x3 float matrix stored as three axis vectors in nine private fields. It can be built from
 * entries, from axes or from another matrix, and it supports inversion by cross products over the
 * determinant, scaling, matrix-vector and matrix-matrix products, and exact value equality.
 * Multiplying by a vector returns the sum of the axes weighted by the vector's components, and the
 * matrix product composes two such transforms so that (A * B) * v equals A * (B * v). Inverse
 * relies on the constructor's argument order and on division by a scalar, which itself goes
 * through scalar multiplication.
 */
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23 {
    public class Matrix3 {
        #region Data members.
        // Row major, so that Xz is the Z element of the X row.
        // I.e. Xx  Yx  Zx
        //      Xy  Yy  Zy
        //      Xz  Yz  Zz
        private float m_Xx;
        private float m_Xy;
        private float m_Xz;
        private float m_Yx;
        private float m_Yy;
        private float m_Yz;
        private float m_Zx;
        private float m_Zy;
        private float m_Zz;
        #endregion

        #region Constructors.
        /// <summary>
        /// Arguments come in the order the grid is printed, so Xx, Yx, Zx fill its first printed
        /// line, while each field group m_X*, m_Y*, m_Z* holds one axis, which appears as a column
        /// of that grid.
        /// </summary>
        public Matrix3(float Xx, float Yx, float Zx,
                       float Xy, float Yy, float Zy,
                       float Xz, float Yz, float Zz) {
            m_Xx = Xx;
            m_Xy = Xy;
            m_Xz = Xz;
            m_Yx = Yx;
            m_Yy = Yy;
            m_Yz = Yz;
            m_Zx = Zx;
            m_Zy = Zy;
            m_Zz = Zz;
        }
        /// <summary>
        /// Each axis becomes one column of the printed grid; for example, an x_axis of (1,2,3) sets
        /// Xx=1, Xy=2, Xz=3.
        /// </summary>
        public Matrix3(Vector3 x_axis, Vector3 y_axis, Vector3 z_axis)
            : this(x_axis.X, y_axis.X, z_axis.X, x_axis.Y, y_axis.Y, z_axis.Y, x_axis.Z,
                   y_axis.Z, z_axis.Z) {
        }
        public Matrix3(Matrix3 mat3)
            : this(mat3.m_Xx, mat3.m_Yx, mat3.m_Zx, mat3.m_Xy, mat3.m_Yy, mat3.m_Zy, mat3.m_Xz,
                   mat3.m_Yz, mat3.m_Zz) {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null only when the determinant is exactly zero; a nearly singular matrix still
        /// gets divided and can give very large entries.
        /// </summary>
        public Matrix3 Inverse() {
            // From http://www.vias.org/comp_tutorial_mcgraw/computer_tutorial-linear-matrix-inverse.html.

            // So:   f = X_x * (Y_y*Z_z - Y_z*Z_y) + X_y * (Y_z * Z_x - Y_x * Z_z) + X_z * (Y_x * Z_y - Y_y * Z_x)
            //       [ (Y_y*Z_z - Y_z*Z_y)  (Y_z*Z_x - Y_x*Z_z)  (Y_x*Z_y - Y_y*Z_x) ]
            //       [ (Z_y*X_z - Z_z*X_y)  (X_x*Z_z - X_z*Z_x)  (Z_x*X_y - Z_y*X_x) ] / f
            //       [ (X_y*Y_z - X_z*Y_y)  (Y_x*X_z - Y_z*X_x)  (X_x*Y_y - X_y*Y_x) ]
            float v1 = m_Yy * m_Zz - m_Yz * m_Zy;
            float v2 = m_Zx * m_Yz - m_Yx * m_Zz;
            float v3 = m_Yx * m_Zy - m_Yy * m_Zx;
            float denom = m_Xx * v1 + m_Xy * v2 + m_Xz * v3;
            if (denom == 0) {
                return null;
            }
            // h and g are Z×X and X×Y, and passing them in constructor order makes the three cross
            // products the rows of the printed grid; for example, diag(2,3,4) gives v1=12, h2=8,
            // g3=6 and denom=24, so the result is diag(0.5, 0.333, 0.25).
            float h1 = m_Zy * m_Xz - m_Zz * m_Xy;
            float h2 = m_Xx * m_Zz - m_Xz * m_Zx;
            float h3 = m_Zx * m_Xy - m_Zy * m_Xx;
            float g1 = m_Xy * m_Yz - m_Xz * m_Yy;
            float g2 = m_Yx * m_Xz - m_Yz * m_Xx;
            float g3 = m_Xx * m_Yy - m_Xy * m_Yx;
            Matrix3 inverse = new Matrix3(v1, v2, v3, h1, h2, h3, g1, g2, g3);
            return inverse / denom;
        }
        #endregion

        #region Operators.
        public static Matrix3 operator *(Matrix3 mat3, float k) {
            return new Matrix3(k * mat3.m_Xx, k * mat3.m_Yx, k * mat3.m_Zx,
                               k * mat3.m_Xy, k * mat3.m_Yy, k * mat3.m_Zy,
                               k * mat3.m_Xz, k * mat3.m_Yz, k * mat3.m_Zz);
        }
        public static Matrix3 operator *(float k, Matrix3 mat3) {
            return mat3 * k;
        }
        /// <summary>
        /// The result is v.X times the X axis plus v.Y times the Y axis plus v.Z times the Z axis.
        /// </summary>
        public static Vector3 operator *(Matrix3 mat3, Vector3 v) {
            return new Vector3(mat3.m_Xx * v.X + mat3.m_Yx * v.Y + mat3.m_Zx * v.Z,
                               mat3.m_Xy * v.X + mat3.m_Yy * v.Y + mat3.m_Zy * v.Z,
                               mat3.m_Xz * v.X + mat3.m_Yz * v.Y + mat3.m_Zz * v.Z);
        }
        /// <summary>
        /// Gives the same result as mat3 * v; the matrix is not transposed.
        /// </summary>
        public static Vector3 operator *(Vector3 v, Matrix3 mat3) {
            return mat3 * v;
        }
        /// <summary>
        /// Each axis of the result is A applied to the matching axis of B, so B's transform acts
        /// first and (A * B) * v equals A * (B * v).
        /// </summary>
        public static Matrix3 operator *(Matrix3 A, Matrix3 B) {
            float Xx = B.m_Xx * A.m_Xx + B.m_Xy * A.m_Yx + B.m_Xz * A.m_Zx;
            float Yx = B.m_Yx * A.m_Xx + B.m_Yy * A.m_Yx + B.m_Yz * A.m_Zx;
            float Zx = B.m_Zx * A.m_Xx + B.m_Zy * A.m_Yx + B.m_Zz * A.m_Zx;

            float Xy = B.m_Xx * A.m_Xy + B.m_Xy * A.m_Yy + B.m_Xz * A.m_Zy;
            float Yy = B.m_Yx * A.m_Xy + B.m_Yy * A.m_Yy + B.m_Yz * A.m_Zy;
            float Zy = B.m_Zx * A.m_Xy + B.m_Zy * A.m_Yy + B.m_Zz * A.m_Zy;

            float Xz = B.m_Xx * A.m_Xz + B.m_Xy * A.m_Yz + B.m_Xz * A.m_Zz;
            float Yz = B.m_Yx * A.m_Xz + B.m_Yy * A.m_Yz + B.m_Yz * A.m_Zz;
            float Zz = B.m_Zx * A.m_Xz + B.m_Zy * A.m_Yz + B.m_Zz * A.m_Zz;
            return new Matrix3(Xx, Yx, Zx, Xy, Yy, Zy, Xz, Yz, Zz);
        }
        /// <summary>
        /// Multiplies by the reciprocal, so with float arithmetic a zero k yields infinite or NaN
        /// entries rather than an exception.
        /// </summary>
        public static Matrix3 operator /(Matrix3 A, float k) {
            return A * (1 / (k));
        }
        /// <summary>
        /// Entries are compared with exact float equality, so results of separate calculations that
        /// differ only by rounding are unequal; two nulls are equal, and one null against a matrix
        /// is not.
        /// </summary>
        public static bool operator ==(Matrix3 mat3_a, Matrix3 mat3_b) {
            if (ReferenceEquals(mat3_a, mat3_b)) {
                return true;
            }
            if (ReferenceEquals(mat3_a, null) || ReferenceEquals(mat3_b, null)) {
                return false;
            }
            return (mat3_a.m_Xx == mat3_b.m_Xx && mat3_a.m_Xy == mat3_b.m_Xy && mat3_a.m_Xz == mat3_b.m_Xz &&
                    mat3_a.m_Yx == mat3_b.m_Yx && mat3_a.m_Yy == mat3_b.m_Yy && mat3_a.m_Yz == mat3_b.m_Yz &&
                    mat3_a.m_Zx == mat3_b.m_Zx && mat3_a.m_Zy == mat3_b.m_Zy && mat3_a.m_Zz == mat3_b.m_Zz);
        }
        public static bool operator !=(Matrix3 mat3_a, Matrix3 mat3_b) {
            return !(mat3_a == mat3_b);
        }
        /// <summary>
        /// A null argument compares as unequal to this, and an argument of another type fails in
        /// the cast.
        /// </summary>
        public override bool Equals(object o) {
            return this == (Matrix3)o;
        }
        /// <summary>
        /// HashCode.Combine accepts at most eight values, so the last two entries are combined
        /// first and passed in as one.
        /// </summary>
        public override int GetHashCode() {
            // Built from the entries that == compares, so equal matrices hash alike.
            return System.HashCode.Combine(m_Xx, m_Xy, m_Xz, m_Yx, m_Yy, m_Yz, m_Zx, System.HashCode.Combine(m_Zy, m_Zz));
        }
        #endregion

        #region Properties.
        /// <summary>
        /// The comparison is exact, so an inverse or product that lands close to the identity but
        /// not exactly on it returns false.
        /// </summary>
        public bool is_identity() {
            return (m_Xx == 1.0f && m_Yx == 0.0f && m_Zx == 0.0 &&
                    m_Xy == 0.0f && m_Yy == 1.0f && m_Zy == 0.0 &&
                    m_Xz == 0.0f && m_Yz == 0.0f && m_Zz == 1.0);
        }
        /// <summary>
        /// Builds a new instance on each call, just as the Identity property does.
        /// </summary>
        public static Matrix3 get_identity() {
            return new Matrix3(1.0f, 0.0f, 0.0f,
                               0.0f, 1.0f, 0.0f,
                               0.0f, 0.0f, 1.0f);
        }
        public static Matrix3 Identity {
            get { return new Matrix3(1.0f, 0.0f, 0.0f,
                                     0.0f, 1.0f, 0.0f,
                                     0.0f, 0.0f, 1.0f);
            }
        }
        #endregion
    }
}
