/*
 * Movement paths that turn a distance into a displacement. The base class keeps a rotation built
 * from an offset direction. MovementPath applies that rotation in setup_movement_path to derive
 * its two movement axes, then moves in a straight line along the first one. Order matters:
 * set_movement_direction_offset affects only the axes set up after it is called.
 */
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public abstract class BasicMovementPath : IMovementPath
    {
        protected Matrix3 m_movement_direction_matrix;

        protected BasicMovementPath()
        {
            m_movement_direction_matrix = Matrix3.get_identity();
        }

        protected BasicMovementPath(BasicMovementPath bMP)
        {
            // The copy gets its own Matrix3 instead of sharing the source's.
            m_movement_direction_matrix = new Matrix3(bMP.m_movement_direction_matrix);
        }

        public virtual void set_movement_direction_offset(Vector3 offset_direction)
        {
            // A zero offset means no turn, so the identity leaves directions unchanged.
            if (offset_direction == Vector3.Zero)
            {
                m_movement_direction_matrix = Matrix3.get_identity();
                
                return;
            }

            Vector3
                up_reference_direction = new Vector3(0, 1, 0),
                direction_up_vector,
                direction_right_vector;

            offset_direction = MathExt.get_normal(offset_direction);
            // Normalized so an offset with a vertical part still gives unit axes that only rotate.
            direction_up_vector = MathExt.get_normal(Vector3.Cross(offset_direction, up_reference_direction));
            
            // An offset along the Y reference axis gives a zero cross product, so the Z axis is
            // used to build the perpendicular vectors instead.
            if(direction_up_vector == Vector3.Zero)
            {
                Vector3 any_direction = new Vector3(0, 0, 1);
                direction_up_vector = Vector3.Cross(any_direction, offset_direction);
                direction_right_vector = Vector3.Cross(offset_direction, direction_up_vector);
                m_movement_direction_matrix = new Matrix3(offset_direction, direction_up_vector, direction_right_vector);
                return;
            }

            // For offset (1,0,0), the up vector is (0,0,1) and the right vector is (0,1,0), so the
            // matrix holds the X, Y and Z axes in that order.
            direction_right_vector = Vector3.Cross(direction_up_vector, offset_direction);
            
            m_movement_direction_matrix = new Matrix3(
                offset_direction,
                direction_right_vector,
                direction_up_vector
                );
        }

        public abstract IMovementPath copy();
        public abstract Vector3 get_next_move_vector(float distance);
        public abstract Vector3 get_tangent();
        public abstract void setup_movement_path(Vector3 direction, Vector3 up_direction);
    }

    public class MovementPath : BasicMovementPath
    {
        /// <summary>
        /// The defaults point along +X and, for the second axis, along -Y. They stay in place until
        /// setup_movement_path replaces them.
        /// </summary>
        private Vector3 m_movement_x_axis = new Vector3(1, 0, 0);
        private Vector3 m_movement_y_axis = new Vector3(0, -1, 0);

        public MovementPath() { }

        public MovementPath(MovementPath mp) : base(mp)
        {
            m_movement_x_axis = mp.m_movement_x_axis;
            m_movement_y_axis = mp.m_movement_y_axis;
        }

        public override IMovementPath copy()
        {
            return new MovementPath(this);
        }

        public override Vector3 get_next_move_vector(float distance)
        {
            // The displacement depends only on the distance and not on earlier calls: the path is
            // a straight line along the x axis.
            return m_movement_x_axis * distance;
        }

        public override Vector3 get_tangent()
        {
            return m_movement_x_axis;
        }

        public override void setup_movement_path(Vector3 direction, Vector3 up_direction)
        {
            direction = MathExt.get_normal(direction);
            up_direction = MathExt.get_normal(up_direction);
            // Y and Z are swapped before the rotation and swapped back after it, so the rotation
            // acts on the swapped axes. With the identity matrix, the axes come out as the
            // normalized inputs.
            direction = new Vector3(direction.X, direction.Z, direction.Y); //swap(direction.y, direction.z);
            up_direction = new Vector3(up_direction.X, up_direction.Z, up_direction.Y);//swap(up_direction.y, up_direction.z);
            
            m_movement_x_axis = m_movement_direction_matrix * direction;
            m_movement_y_axis = m_movement_direction_matrix * up_direction;
            m_movement_x_axis = new Vector3(m_movement_x_axis.X, m_movement_x_axis.Z, m_movement_x_axis.Y); //swap(movement_x_axis.y, movement_x_axis.z);
            m_movement_y_axis = new Vector3(m_movement_y_axis.X, m_movement_y_axis.Z, m_movement_y_axis.Y); //swap(movement_y_axis.y, movement_y_axis.z);
        }

        public Vector3 get_movement_x_axis()
        {
            return m_movement_x_axis;
        }
        
        public Vector3 get_movement_y_axis()
        {
            return m_movement_y_axis;
        }
    }
}
