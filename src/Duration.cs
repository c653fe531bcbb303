/*
 * Keeps a time span in seconds, with positive infinity standing for a duration that never ends.
 */
namespace Windows_Game_2010_01_23
{
    class Duration
    {
        public const float INFINITE = float.PositiveInfinity;

		private float m_seconds;
		public float Value
		{
			get
			{
				if (is_infinite())
					return float.PositiveInfinity;
				else
					return m_seconds;
			}

			set
			{
				m_seconds = value;
			}
		}

        /// <summary>
        /// Leaves m_seconds at its default of zero.
        /// </summary>
        public Duration()
        {
        }

		public Duration(float seconds)
		{
			m_seconds = seconds;
		}

        public void set_infinite()
        {
            m_seconds = INFINITE;
        }

        public void set_seconds(float seconds)
        {
			m_seconds = seconds;
        }

		public override string ToString()
		{
			return m_seconds.ToString();
		}

        /// <summary>
        /// Only exact positive infinity matches; negative infinity and NaN count as finite.
        /// </summary>
        public bool is_infinite()
        {
            return m_seconds == INFINITE;
        }
    }
}
