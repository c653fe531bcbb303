using System;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Base for collision shapes; pair tests only return true when both solids are parallel
    /// cylinders.
    /// </summary>
    public abstract class CollisionSolid
    {
        protected Vector3 m_origin;

        public abstract CollisionSolid copy();

        public void move_origin(Vector3 offset)
        {
            this.m_origin += offset;
        }

        public void set_origin(Vector3 origin)
        {
            this.m_origin = origin;
        }

        public Vector3 get_origin()
        {
            return this.m_origin;
        }

        /// <summary>
        /// Determines whether the colliders intersect.
        /// </summary>
        /// <param name="a_position_offset">The offset position of the first collider in xyz space.</param>
        /// <param name="a_solid">The first collider.</param>
        /// <param name="b_position_offset">The offset position of the second collider in xyz space.</param>
        /// <param name="b_solid">The second collider.</param>
        /// <returns>True if the colliders intersect, false if they do not.</returns>
        public static bool intersects(
            Vector3 a_position_offset,
            CollisionSolid a_solid,
            Vector3 b_position_offset,
            CollisionSolid b_solid)
        {
            return CollisionSolid.intersects(a_position_offset, 1.0f, a_solid, b_position_offset, 1.0f, b_solid);
        }

        /// <summary>
        /// Determines whether the colliders intersect.
        /// </summary>
        /// <param name="a_position_offset">The offset position of the first collider in xyz space.</param>
        /// <param name="a_solid">The first collider.</param>
        /// <param name="b_position_offset">The offset position of the second collider in xyz space.</param>
        /// <param name="b_solid">The second collider.</param>
        /// <returns>True if the colliders intersect, false if they do not.</returns>
        public static bool intersects(
            Vector3 a_position_offset,
            CollisionSolid a_solid,
            Vector3 b_position_offset,
            CollisionSolid b_solid,
            out CollisionInfo collisionInfo)
        {
            return CollisionSolid.intersects(
                a_position_offset, 1.0f, a_solid,
                b_position_offset, 1.0f, b_solid,
                out collisionInfo
            );
        }

        /// <summary>
        /// Determines whether the colliders intersect. The scale is applied to the offset position
        /// of the collider then the collider offset is added to the scaled offset position.
        /// </summary>
        /// <param name="a_position_offset">The offset position of the first collider in xyz space. This position is scaled the same amount as the first collider.</param>
        /// <param name="a_scale">The amount to scale the position and origin of the first collider.</param>
        /// <param name="a_solid">The first collider.</param>
        /// <param name="b_position_offset">The offset position of the second collider in xyz space. This position is scaled the same amount as the second collider.</param>
        /// <param name="b_scale">The amount to scale the position and origin of the second collider.</param>
        /// <param name="b_solid">The second collider.</param>
        /// <returns>True if the colliders intersect, false if they do not.</returns>
        public static bool intersects(
            Vector3 a_position_offset, float a_scale, CollisionSolid a_solid,
            Vector3 b_position_offset, float b_scale, CollisionSolid b_solid)
        {
            // Any other pairing of solid types is treated as never intersecting.
            return a_solid.is_parallel_cylinder() && b_solid.is_parallel_cylinder()
                && intersects(
                    a_position_offset, a_scale, (ParallelCylinder)a_solid,
                    b_position_offset, b_scale, (ParallelCylinder)b_solid);
        }

        /// <summary>
        /// Determines whether the colliders intersect. The scale is applied to the offset position
        /// of the collider then the collider offset is added to the scaled offset position.
        /// </summary>
        /// <param name="a_position_offset">The offset position of the first collider in xyz space. This position is scaled the same amount as the first collider.</param>
        /// <param name="a_scale">The amount to scale the position and origin of the first collider.</param>
        /// <param name="a_solid">The first collider.</param>
        /// <param name="b_position_offset">The offset position of the second collider in xyz space. This position is scaled the same amount as the second collider.</param>
        /// <param name="b_scale">The amount to scale the position and origin of the second collider.</param>
        /// <param name="b_solid">The second collider.</param>
        /// <returns>True if the colliders intersect, false if they do not.</returns>
        public static bool intersects(
            Vector3 a_position_offset, float a_scale, CollisionSolid a_solid,
            Vector3 b_position_offset, float b_scale, CollisionSolid b_solid,
            out CollisionInfo collisionInfo)
        {
            if (a_solid.is_parallel_cylinder() && b_solid.is_parallel_cylinder())
            {
                return intersects(
                    ref a_position_offset, a_scale, (ParallelCylinder)a_solid,
                    ref b_position_offset, b_scale, (ParallelCylinder)b_solid,
                    out collisionInfo);
            }

            // Unsupported pairs report no collision and leave no info.
            collisionInfo = null;
            return false;
        }

        /// <summary>
        /// Determines whether the parallel cylinders intersect. The scale is applied to the offset position
        /// of the collider then the collider offset is added to the scaled offset position.
        /// </summary>
        /// <param name="a_position_offset">The offset position of the first collider in xyz space. This position is scaled the same amount as the first collider.</param>
        /// <param name="a_scale">The amount to scale the position and origin of the first collider.</param>
        /// <param name="a_solid">The first collider.</param>
        /// <param name="b_position_offset">The offset position of the second collider in xyz space. This position is scaled the same amount as the second collider.</param>
        /// <param name="b_scale">The amount to scale the position and origin of the second collider.</param>
        /// <param name="b_solid">The second collider.</param>
        /// <returns>True if the colliders intersect, false if they do not.</returns>
        public static bool intersects(
            Vector3 a_position_offset, float a_scale, ParallelCylinder a_solid,
            Vector3 b_position_offset, float b_scale, ParallelCylinder b_solid)
        {
            float a_radius = a_scale * a_solid.get_radius();
            Vector3 a_origin = a_scale * a_solid.get_origin() + a_position_offset;
            float b_radius = b_scale * b_solid.get_radius();
            Vector3 b_origin = b_scale * b_solid.get_origin() + b_position_offset;
            Vector2 a_to_b = new Vector2(a_origin.X - b_origin.X, a_origin.Y - b_origin.Y);
            // Squared distances are compared so the early rejection needs no square root; touching
            // at exactly the sum of radii still counts as intersecting.
            float a_to_b_smag = Vector2.Dot(a_to_b, a_to_b);

            // Short-circuit calculation of horizontal intersection of cylinders' radii.
            float radii = a_radius + b_radius;
            if (a_to_b_smag > radii * radii)
            {
                return false;
            }

            // get_height is used as the half height, so each cylinder extends that far only upward
            // from its origin in the test below.
            float a_half_height = a_scale * a_solid.get_height();
            float b_half_height = b_scale * b_solid.get_height();
            float z = b_origin.Z - a_origin.Z;

            // Check for vertical intersection of cylinders' heights.
            if (z > 0)
            {
                return a_half_height >= z;
            }
            else if (z < 0)
            {
                return b_half_height >= -z;
            }

            // given vertical contact (i.e. z == 0), they DO intersect vertically.
            return true;
        }

        /// <summary>
        /// Determines whether the parallel cylinders intersect. The scale is applied to the offset position
        /// of the collider then the collider offset is added to the scaled offset position.
        /// </summary>
        /// <param name="src_position_offset">The offset position of the first collider in xyz space. This position is scaled the same amount as the first collider.</param>
        /// <param name="src_scale">The amount to scale the position and origin of the first collider.</param>
        /// <param name="src_solid">The first collider.</param>
        /// <param name="target_position_offset">The offset position of the second collider in xyz space. This position is scaled the same amount as the second collider.</param>
        /// <param name="target_scale">The amount to scale the position and origin of the second collider.</param>
        /// <param name="target_solid">The second collider.</param>
        /// <param name="collisionInfo">Information used to reconcile collision.</param>
        /// <returns>True if the colliders intersect, false if they do not.</returns>
        public static bool intersects(
            ref Vector3 src_position_offset, float src_scale, ParallelCylinder src_solid,
            ref Vector3 target_position_offset, float target_scale, ParallelCylinder target_solid,
            out CollisionInfo collisionInfo)
        {
            collisionInfo = null;

            float a_radius = src_scale * src_solid.get_radius();
            Vector3 a_origin = src_scale * src_solid.get_origin() + src_position_offset;
            float b_radius = target_scale * target_solid.get_radius();
            Vector3 b_origin = target_scale * target_solid.get_origin() + target_position_offset;
            // Here the direction runs from the source to the target, the reverse of the simpler
            // test above, so error points toward the target.
            Vector2 a_to_b = new Vector2(b_origin.X - a_origin.X, b_origin.Y - a_origin.Y);
            float a_to_b_smag = Vector2.Dot(a_to_b, a_to_b);

            // Short-circuit calculation of horizontal intersection of cylinders' radii.
            float radii = a_radius + b_radius;
            if (a_to_b_smag > radii * radii)
            {
                return false;
            }

            float a_half_height = src_scale * src_solid.get_height();
            float b_half_height = target_scale * target_solid.get_height();
            float z = b_origin.Z - a_origin.Z;
            float z_overlap = 0;
            float z_half_overlap_offset = 0;
            
            // Check for vertical intersection of cylinders' heights.
            if (z > 0)
            {
                // Vertical overlap is a's reach above its origin minus the gap; for a half height
                // 3 and z 1 it is 2, centred at 1 + 2/2 = 2 above a.
                z_overlap = a_half_height - z;
                if (z_overlap < 0) return false;
                z_half_overlap_offset = z_overlap / 2 + z;
            }
            else if (z < 0)
            {
                z_overlap = b_half_height + z;
                if (z_overlap < 0) return false;
                // The overlap runs up from a's base, so the contact sits half of it above a.
                z_half_overlap_offset = z_overlap / 2;
                // The overlap is negated so its sign marks the target as lying below the source.
                z_overlap *= -1;
                // With z == 0 both vertical values stay 0 and the contact sits at a's height.
            }

            float horizontal_distance = (float)Math.Sqrt(a_to_b_smag);
            float radii_overlap = radii - horizontal_distance;
            // The contact point sits midway through the radial overlap; for radii 2 and 1 at
            // distance 2, the overlap is 1 and the point is 1.5 from a.
            float move_horizontal = a_radius - radii_overlap / 2;
            // Coincident centres give a zero normal, so the contact point then collapses to a's
            // origin horizontally.
            Vector2 rn_xy = move_horizontal * MathExt.get_normal(a_to_b);
            Vector3 r_center = a_origin + new Vector3(rn_xy, z_half_overlap_offset);
            // Error holds the full horizontal offset between centres plus the signed vertical
            // overlap, not the radial overlap depth.
            Vector3 error = new Vector3(a_to_b, z_overlap);
            collisionInfo = new CollisionInfo(ref error, ref r_center);

            return true;
        }

        /// <summary>
        /// Computes the overlapping extent between two collision solids. The maximum between this value and any
        /// other or similar values will specify which set of collision solids has the maximum overlapping extent. The
        /// purpose of this value is to determine which set of solids should be the preferred candidate needing a
        /// collision response to stop overlapping.
        /// </summary>
        /// <param name="a_position_offset">The offset position of the first collider in xyz space. This position is scaled the same amount as the first collider.</param>
        /// <param name="a_scale">The amount to scale the position and origin of the first collider.</param>
        /// <param name="a_solid">The first collider.</param>
        /// <param name="b_position_offset">The offset position of the second collider in xyz space. This position is scaled the same amount as the second collider.</param>
        /// <param name="b_scale">The amount to scale the position and origin of the second collider.</param>
        /// <param name="b_solid">The second collider.</param>
        /// <returns></returns>
        public static float get_overlap_extent(
            Vector3 a_position_offset, float a_scale, CollisionSolid a_solid,
            Vector3 b_position_offset, float b_scale, CollisionSolid b_solid)
        {
            if (a_solid.is_parallel_cylinder() && b_solid.is_parallel_cylinder())
            {
                return get_overlap_extent(
                    a_position_offset, a_scale, (ParallelCylinder)a_solid,
                    b_position_offset, b_scale, (ParallelCylinder)b_solid);
            }
            return -1;
        }

        /// <summary>
        /// Computes the overlapping extent between two parallel cylinders. The maximum between this value and any
        /// other or similar values will specify which set of collision solids has the maximum overlapping extent. The
        /// purpose of this value is to determine which set of solids should be the preferred candidate needing a
        /// collision response to stop overlapping.
        /// </summary>
        /// <param name="a_position_offset">The offset position of the first collider in xyz space. This position is scaled the same amount as the first collider.</param>
        /// <param name="a_scale">The amount to scale the position and origin of the first collider.</param>
        /// <param name="a_solid">The first collider.</param>
        /// <param name="b_position_offset">The offset position of the second collider in xyz space. This position is scaled the same amount as the second collider.</param>
        /// <param name="b_scale">The amount to scale the position and origin of the second collider.</param>
        /// <param name="b_solid">The second collider.</param>
        /// <returns></returns>
        public static float get_overlap_extent(
            Vector3 a_position_offset, float a_scale, ParallelCylinder a_solid,
            Vector3 b_position_offset, float b_scale, ParallelCylinder b_solid)
        {
            float a_radius = a_scale * a_solid.get_radius();
            Vector3 a_origin = a_scale * a_solid.get_origin() + a_position_offset;
            float b_radius = b_scale * b_solid.get_radius();
            Vector3 b_origin = b_scale * b_solid.get_origin() + b_position_offset;
            Vector2 a_to_b = new Vector2(b_origin.X - a_origin.X, b_origin.Y - a_origin.Y);
            float a_to_b_smag = Vector2.Dot(a_to_b, a_to_b);

            // Short-circuit calculation of horizontal intersection of cylinders' radii.
            float radii = a_radius + b_radius;
            // Only horizontal overlap is measured; heights are ignored, so cylinders apart
            // vertically still report an extent.
            if (a_to_b_smag > radii * radii)
            {
                return -1;
            }

            float horizontal_distance = (float)Math.Sqrt(a_to_b_smag);
            float radii_overlap = radii - horizontal_distance;
            // Sum of radii minus the distance between centres; for radii 2 and 1 at distance 2
            // this is 1, and touching cylinders give 0.
            return radii_overlap;
        }

        /// <summary>
        /// Subclasses override this to opt in; the casts in the pair tests rely on it being true
        /// only for ParallelCylinder.
        /// </summary>
        public virtual bool is_parallel_cylinder()
        {
            return false;
        }
    }
}
