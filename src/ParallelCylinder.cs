/*
 * A collision solid shaped as a cylinder with a radius, a height and an origin. It reports itself
 * through is_parallel_cylinder so callers can tell the shape apart. copy builds a new cylinder
 * from the same three values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
	public class ParallelCylinder : CollisionSolid
	{
		private float m_radius;
		private float m_height;
		public ParallelCylinder(float radius, float height, Vector3 origin)
		{
			m_radius = radius;
			m_height = height;
			m_origin = origin;
		}
		public override CollisionSolid copy() { return new ParallelCylinder(m_radius, m_height, m_origin); }
		public float get_radius() { return m_radius; }
		public float get_height() { return m_height; }
		public override bool is_parallel_cylinder() { return true; }
	}
}
