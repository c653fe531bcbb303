/*
 * A bounded value that wraps around instead of clamping. On each update, the speed function is
 * integrated and the change in its integral since the last update is added to the value. set_value
 * then folds any value outside [lower, upper] back into that range.
 */
using System;

namespace Windows_Game_2010_01_23
{
    public class LoopingBoundedValueManager : BasicBoundedValueManager
    {
        /// <summary>
        /// The integral as it stood at the last update. It is reset to 0 whenever the speed
        /// function is replaced.
        /// </summary>
        private float m_prev_dist;

        public LoopingBoundedValueManager(float initialValue, float lower_bound, float upper_bound, IFunction speed) : base(initialValue, lower_bound, upper_bound, speed)
        {
            m_prev_dist = 0;
        }

        protected LoopingBoundedValueManager(LoopingBoundedValueManager obj) : 
            base( obj.m_value, 
            obj.m_lower_bound, obj.m_upper_bound, 
            obj.m_speed.Copy() )
		{
			m_prev_dist = obj.m_prev_dist;
		}

        public override IBoundedValueManager copy()
        {
            return new LoopingBoundedValueManager(this);
        }


        public override void update(float elapsed_time)
        {
            m_speed.Update(elapsed_time);
            double distance = m_speed.GetIntegral(); // <-- # of radians, not velocity!!!
            // For example, if the integral goes from 1.0 to 1.25, the value grows by 0.25 before
            // wrapping.
            set_value(m_value + (float)(distance - m_prev_dist));
            m_prev_dist = (float)distance;
        }

        public override void set_value(float value)
        {
            m_value = value;

            if (m_value < m_lower_bound || m_value > m_upper_bound)
            {

                float dist = m_upper_bound - m_lower_bound;
                float true_dist = m_value - m_lower_bound;
                double times = true_dist / dist;
                // This keeps only the fractional part of how many ranges the value lies past the
                // lower bound. With bounds [0, 10], a value of 23 gives times 2.3, diff 0.3 and a
                // result of 3, while -2 gives times -0.2, floor -1, diff 0.8 and a result of 8.
                // Infinite bounds never enter this branch.
                float diff = (float)(times - Math.Floor(times));

                m_value = diff * dist + m_lower_bound;

            }
        }

        public override void set_speed(float speed)
        {
            m_prev_dist = 0;
            m_speed = new StateFunction(new ConstantFunction(speed));
        }

        public override void set_speed(IFunction speed)
        {
            m_prev_dist = 0;
            m_speed = new StateFunction(speed);
        }

    }
}
