/*
 * Wraps a bounded value manager as an animated angle. Speed and bounds live in the manager. This
 * class scales each update's elapsed time by a sign that reverse flips, so the angle runs backward
 * at the same speed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Windows_Game_2010_01_23
{
    public static class RotationAnimation
    {
        public class Info
        {
            private IBoundedValueManager m_bounded_value_manager;
            private float m_elapsed_time_modifier;

            private Info()
            {
                m_elapsed_time_modifier = 1;
            }

            /// <summary>
            /// A new range starts with a speed of 0.1.
            /// </summary>
            public Info(float lower_bound_angle, float upper_bound_angle) : this()
            {
                m_bounded_value_manager = new BoundedValueManager(lower_bound_angle, upper_bound_angle);
                m_bounded_value_manager.set_speed(0.1f);
            }

            /// <summary>
            /// A single angle makes the lower and upper bounds equal, a range with nothing to move
            /// through.
            /// </summary>
            public Info(float angle) : this(angle, angle)
            {
            }

            public Info(IBoundedValueManager boundedValueManager)
                    : this()
            {
                m_bounded_value_manager = boundedValueManager;
            }

            /// <summary>
            /// The manager is copied rather than shared, so the copy animates on its own.
            /// </summary>
            public Info(RotationAnimation.Info info)
            {
                m_bounded_value_manager = info.m_bounded_value_manager.copy();
                m_elapsed_time_modifier = info.m_elapsed_time_modifier;
            }

            public RotationAnimation.Info copy()
            {
                return new RotationAnimation.Info(this);
            }

            public void update(float elapsed_time)
            {
                m_bounded_value_manager.update(elapsed_time * m_elapsed_time_modifier);
            }

            public float get_angle()
            {
                return m_bounded_value_manager.get_value();
            }

            public void set_angle(float radians)
            {
                m_bounded_value_manager.set_value(radians);
            }

            public void set_duration(float seconds)
            {
                float lower_bound = m_bounded_value_manager.get_lower_bound();
                float upper_bound = m_bounded_value_manager.get_upper_bound();
                // Speed is the range divided by the duration: bounds 0 and π over 2 seconds give
                // π/2 per second. A zero duration instead raises the lower bound to the upper one,
                // which collapses the range.
                if (seconds != 0)
                {
                    m_bounded_value_manager.set_speed((upper_bound - lower_bound) / seconds);
                }
                else
                {
                    m_bounded_value_manager.set_lower_bound(upper_bound);
                }
            }

            public void set_rotational_speed(float radians)
            {
                m_bounded_value_manager.set_speed(radians);
            }

            public void reverse()
            {
                // A modifier of -1 makes update pass negative elapsed time to the manager.
                m_elapsed_time_modifier *= -1;
            }
        }
    }
}
