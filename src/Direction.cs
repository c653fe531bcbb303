/*
 * Supplies face-direction handlers that fit the Handler delegate: one keeps the direction it is
 * given, the other points from a position to the mouse cursor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
    public class Direction
    {
        public delegate Vector3 Handler(Vector3 position, Vector3 direction);

        public static Vector3 current_direction(Vector3 position, Vector3 direction)
        {
            return direction;
        }

        public static Vector3 position_to_mouse_cursor_direction(Vector3 position, Vector3 direction)
        {
            // The result is neither normalized nor tilted: X and Y are the mouse offset from the
            // position, Z is zero, and the direction argument is not used.
            Vector3 position_to_mouse = new Vector3(Global.get_mouse_x() - position.X, Global.get_mouse_y() - position.Y, 0);

            return position_to_mouse;
        }
    }
}
