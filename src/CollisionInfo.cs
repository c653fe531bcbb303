/*
 * Stores a collision's overlap extent and contact point as read-only vectors, set once and exposed
 * through getters.
 */
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public class CollisionInfo
    {
		private readonly Vector3 m_overlap_extent;
		private readonly Vector3 m_collision_point;

		/// <summary>
		/// Vector3 is a struct, so the ref arguments are copied into the fields.
		/// </summary>
		public CollisionInfo(ref Vector3 overlapExtent, ref Vector3 collision_point)
		{
			m_overlap_extent = overlapExtent;
			m_collision_point = collision_point;
		}

		public Vector3 get_overlap_extent()
		{
			return m_overlap_extent;
		}

		public Vector3 get_collision_point()
		{
			return m_collision_point;
		}
    }
}
