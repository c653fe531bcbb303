/*
 * Moves a float at a constant speed between two bounds on each update and stops it at whichever
 * bound it crosses. The constructor puts the bounds in order. set_duration derives the speed from
 * the span between them. copy clones the bounds, value and speed into a new instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
	public class BoundedValueManager : IBoundedValueManager
	{
		private float m_value;
		// Note: It is ok for the lower bound to be greater than the upper bound; it has no effect.
		private float m_lower_bound;
		private float m_upper_bound;
		private float m_speed;
		/// <summary>
		/// The value starts at the first argument even when that argument becomes the upper bound.
		/// For example, (5, 1) gives bounds 1..5 with the value at 5.
		/// </summary>
		public BoundedValueManager(float lower_bound, float upper_bound)
		{
			m_value = lower_bound;
			// Set these manually in case the values are reversed.
			if (lower_bound < upper_bound)
			{
				m_lower_bound = lower_bound;
				m_upper_bound = upper_bound;
			}
			else
			{
				m_lower_bound = upper_bound;
				m_upper_bound = lower_bound;
			}
		}
		public IBoundedValueManager copy()
		{
			BoundedValueManager copy = new BoundedValueManager(m_lower_bound, m_upper_bound);
			copy.m_value = m_value;
			copy.m_speed = m_speed;
			return copy;
		}
		public void update(float elapsed_time)
		{
			// Equal bounds mean the motion has finished, because the clamp below collapses them,
			// so later updates leave the value where it is.
			if (m_lower_bound == m_upper_bound) { return; }
			float elapsed_speed = m_speed * elapsed_time;
			m_value += elapsed_speed;
			// Clamp the value to the bound it passed and collapse the bounds onto it.
			while (m_value < m_lower_bound || m_value > m_upper_bound)
			{
				// Collapsing the bounds ends the loop after one pass. For example, bounds 0..10,
				// value 9, speed 4 and elapsed 0.5 give 11, which is clamped to 10 with both
				// bounds at 10.
				if (m_value < m_lower_bound)
				{
					m_value = m_lower_bound;
					m_upper_bound = m_lower_bound;
				}
				else if (m_value > m_upper_bound)
				{
					m_value = m_upper_bound;
					m_lower_bound = m_upper_bound;
				}
			}
		}
		public float get_value() { return m_value; }
		public void set_value(float value) { m_value = value; }
		public float get_lower_bound() { return m_lower_bound; }
		public virtual void set_lower_bound(float lower_bound) { m_lower_bound = lower_bound; }
		public float get_upper_bound() { return m_upper_bound; }
		public void set_upper_bound(float upper_bound) { m_upper_bound = upper_bound; }
		public void set_duration(float duration)
		{
			// Speed is the span per unit of time, so bounds 0..10 with duration 2 give 5. A zero
			// duration collapses the bounds instead, which stops updates from moving the value.
			if (duration != 0) { m_speed = (m_upper_bound - m_lower_bound) / duration; }
			else { m_lower_bound = m_upper_bound; }
		}
		public float get_speed() { return m_speed; }
		public void set_speed(float speed) { m_speed = speed; }
		/// <summary>
		/// The function is sampled only at time 0, so its later values never change the speed.
		/// </summary>
		public void set_speed(IFunction speed) { m_speed = speed.GetValue(0); }
		public void reverse_speed_and_set_value_to_upper_bound()
		{
			// Negating the speed and jumping to the top lets a value that rose run back down from
			// the upper bound.
			m_speed = -m_speed;
			m_value = m_upper_bound;
		}
	}
}
