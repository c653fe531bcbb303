using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// A path built from a position function of distance; each step returns the change in position
    /// since the last call, rotated into the movement frame.
    /// </summary>
    public class DeprecatedMovementPath    : BasicMovementPath
    {
        protected IFunction3         mMoveFunction;
        protected Matrix3            m_direction_rotation_matrix;
        private float               mCurrDist;
        private Vector3              mPrevMoveVec;

        public DeprecatedMovementPath(IFunction3 moveFunction)
        {
            mMoveFunction = moveFunction;
            m_direction_rotation_matrix = Matrix3.get_identity();
            ResetData();
        }

        public DeprecatedMovementPath(DeprecatedMovementPath mp)
            : base(mp)
        {
            mMoveFunction = mp.mMoveFunction;
            // The rotation matrix is copied, and progress is reset so the copy starts from the
            // beginning of the path.
            m_direction_rotation_matrix = new Matrix3(mp.m_direction_rotation_matrix);
            ResetData();
        }

        public override IMovementPath copy()
        {
            return new DeprecatedMovementPath(this);
        }
        
        public override Vector3 get_next_move_vector(float distance)
        {
            mCurrDist += distance;

            Vector3 currPos = mMoveFunction.GetPositionByX(mCurrDist);
            // Subtracting the running total turns an absolute position into a per-step offset;
            // mPrevMoveVec is then advanced to the new position.
            currPos -= mPrevMoveVec;
            mPrevMoveVec += currPos;

            return m_movement_direction_matrix * currPos;
        }

        public override Vector3 get_tangent()
        {
            // Base the tangential direction off of the current movement function.
            return m_movement_direction_matrix * mMoveFunction.GetTangent(mCurrDist);
        }

        // Rotates the movement function around an axis perpendicular to the specified direction.
        public override void setup_movement_path(Vector3 direction, Vector3 up_direction)
        {
            // Undo any earlier direction rotation so calling setup again does not stack rotations.
            if (!m_direction_rotation_matrix.is_identity())
            {
                // Revert back to the original movement direction matrix; the rotation was applied
                // on the left, so its inverse is too.
                m_movement_direction_matrix = m_direction_rotation_matrix.Inverse() * m_movement_direction_matrix;
            }

            // A zero direction leaves the frame unrotated.
            if (direction == Vector3.Zero)
            {
                m_direction_rotation_matrix = Matrix3.get_identity();
                return;
            }

            direction = MathExt.get_normal(direction);

            Vector3 u = Vector3.Cross(up_direction, direction);
            // A zero cross product means up is parallel to direction, so a fixed Y axis stands in
            // for building the frame, or Z when the direction lies along Y.
            if (u == Vector3.Zero)
            {
                // Case where up direction is parallel to the movement direction.
                Vector3 orth_direction = new Vector3(0, 1, 0);
                if (direction.X == 0 && direction.Z == 0)
                {
                    orth_direction = new Vector3(0, 0, 1);
                }
                // Normalized so the frame only rotates, whatever the angle to the stand-in axis.
                Vector3 up = MathExt.get_normal(Vector3.Cross(direction, orth_direction));
                u = Vector3.Cross(up, direction);

                m_direction_rotation_matrix = new Matrix3(direction, u, up);
            }
            else
            {
                // direction, u and v form the axes of the rotation frame.
                Vector3 v = Vector3.Cross(direction, u);
                m_direction_rotation_matrix = new Matrix3(direction,
                                                          u,
                                                          v);
            }

            m_movement_direction_matrix = m_direction_rotation_matrix * m_movement_direction_matrix;
        }

        public override void set_movement_direction_offset(Vector3 offset_direction)
        {
            base.set_movement_direction_offset(offset_direction);
            // Reapply the direction rotation after the base class rebuilds the movement matrix
            // from the offset.
            m_movement_direction_matrix = m_direction_rotation_matrix * m_movement_direction_matrix;
        }
        
        protected void ResetData()
        {
            mCurrDist = 0.0f;
            mPrevMoveVec = Vector3.Zero;
        }
    }
}
