/*
 * Holds a float value between a lower and an upper bound, plus a speed function wrapped in a
 * StateFunction. Subclasses decide how update moves the value and how set_value brings it back
 * inside the bounds. Changing either bound passes the current value through set_value again, so it
 * is refit to the new range.
 */
namespace Windows_Game_2010_01_23
{
    /**
     * @brief Manages the value of a variable that ranges in between said bounds
     */
    public abstract class BasicBoundedValueManager : IBoundedValueManager
    {
        /// <summary>
        /// The constructor stores the initial value as given. It does not pass through set_value,
        /// so it can start outside the bounds.
        /// </summary>
        protected float m_value;

        protected float m_lower_bound;
        protected float m_upper_bound;

        protected StateFunction m_speed;

        public BasicBoundedValueManager(float initialValue, float lower_bound, float upper_bound, IFunction speed)
            : this(initialValue, lower_bound, upper_bound, new StateFunction(speed))
        {
        }

        /// <summary>
        /// Lets subclasses pass an already-built StateFunction, such as a copy, instead of wrapping
        /// a fresh IFunction.
        /// </summary>
        protected BasicBoundedValueManager(float initialValue, float lower_bound, float upper_bound, StateFunction speed)
        {
            m_value = initialValue;

            m_lower_bound = lower_bound;
            m_upper_bound = upper_bound;

            m_speed = speed;

        }



        public virtual float get_value()
        {
            return m_value;
        }

        public virtual float get_lower_bound()
        {
            return m_lower_bound;
        }

        public virtual void set_lower_bound(float lower_bound)
        {
            m_lower_bound = lower_bound;

            set_value(m_value);
        }

        public virtual float get_upper_bound()
        {
            return m_upper_bound;
        }

        public void set_upper_bound(float upper_bound)
        {
            m_upper_bound = upper_bound;

            set_value(m_value);
        }

        public abstract IBoundedValueManager copy();

        public abstract void update(float elapsed_time);

        public abstract void set_value(float value);

        public abstract void set_speed(float speed);

        public abstract void set_speed(IFunction speed);
    }
}
