/*
 * Process-wide static state: the graphics device manager, the content manager and the current
 * camera. initialize must run first, since the getters read fields it sets. It also initializes
 * Action with the content manager and asks for a 1280×720 back buffer. The mouse getters turn
 * window coordinates into scene coordinates through the current camera.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
    static class Global
    {
        public const int SCENE_WIDTH = 1280;
        public const int SCENE_HEIGHT = 720;

        static GraphicsDeviceManager m_graphics_dm;
        static ContentManager m_content_manager;
        /// <summary>
        /// Holds a default camera until Map.Draw replaces it each frame through set_camera_info.
        /// </summary>
        static Camera.Info m_camera = new Camera.Info();

        public static void initialize(
            GraphicsDeviceManager graphics_dm,
            ContentManager content_manager)
        {
            m_graphics_dm = graphics_dm;
            m_content_manager = content_manager;
            // Action receives the same content manager the getters later return.
            Action.initialize(content_manager);
            m_graphics_dm.PreferredBackBufferWidth = SCENE_WIDTH;
            m_graphics_dm.PreferredBackBufferHeight = SCENE_HEIGHT;
        }
        public static GraphicsDevice get_graphics_device()
        {
            return m_graphics_dm.GraphicsDevice;
        }

        public static ContentManager get_content_manager()
        {
            return m_content_manager;
        }

        public static Camera.Info get_camera_info()
        {
            return m_camera;
        }

        public static void set_camera_info(Camera.Info camera)
        {
            m_camera = camera;
        }

        public static float get_mouse_x()
        {
            // The inverse transform undoes the camera's get_transformed_position, turning a window
            // pixel back into a scene position.
            return m_camera.get_inverse_transformed_position(
                new Vector2(Mouse.GetState().X, Mouse.GetState().Y)).X;
        }

        public static float get_mouse_y()
        {
            return m_camera.get_inverse_transformed_position(
                new Vector2(Mouse.GetState().X, Mouse.GetState().Y)).Y;
        }
    }
}
