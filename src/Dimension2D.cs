/*
 * Holds an unsigned width and height pair. The public fields and the Width and Height properties
 * read and write the same two values, so either can be used.
 */
namespace Windows_Game_2010_01_23
{
    public class Dimension2D
    {
        public uint m_width;
        public uint m_height;

        public uint Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        public uint Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }

        public Dimension2D(uint width, uint height)
        {
            m_width = width;
            m_height = height;
        }
    }
}
