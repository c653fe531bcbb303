/*
 * Draws a 3D model inside a 2D sprite scene. All instances share one orthographic camera that
 * looks down the Z axis at the origin, with a view volume the size of the scene, so models line up
 * with sprites drawn in scene coordinates. The public Draw pauses the caller's sprite batch and
 * renders each mesh with scale, rotation and a screen-to-world translation. It then restarts the
 * batch. Stored rotations add to the per-call ones, and update_animation turns the model about Y
 * to match a face direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Windows_Game_2010_01_23
{
    public class Model3D
    {
        private static Vector3 m_camera_position = new Vector3(0, 0, 50000);
        private static float m_near_plane_distance = 1, m_far_plane_distance = 100000;
        private static Matrix m_view_matrix = Matrix.CreateLookAt(m_camera_position, Vector3.Zero, Vector3.Up);
        private static Matrix m_projection_matrix = Matrix.CreateOrthographic(Global.SCENE_WIDTH, Global.SCENE_HEIGHT, m_near_plane_distance, m_far_plane_distance);

        private float m_rotation_about_x;
        private float m_rotation_about_y;
        private float m_rotation_about_z;
        private float m_rotation_about_y_offset;
        private Model m_model;

        public static void setup_3D_drawing_environment()
        {
            // Each new Model3D sets linear wrap sampling on the first texture slot of the shared
            // graphics device.
            Global.get_graphics_device().SamplerStates[0] = SamplerState.LinearWrap;
        }

        private Matrix get_rotation_matrix(
            float rotation_about_x
            , float rotation_about_y
            , float rotation_about_z
            )
        {
            // Zero angles skip building a rotation. With XNA's row-vector order, Z is applied
            // first, then Y, then X.
            Matrix rotation_matrix = rotation_about_z == 0 ? Matrix.Identity : Matrix.CreateRotationZ(rotation_about_z);

            if (rotation_about_y != 0)
            {
                rotation_matrix *= Matrix.CreateRotationY(rotation_about_y);
            }
            if (rotation_about_x != 0)
            {
                rotation_matrix *= Matrix.CreateRotationX(rotation_about_x);
            }

            return rotation_matrix;
        }

        private Vector2 m_pivot_offset = Vector2.Zero;
        private Matrix m_rotation_matrix = Matrix.Identity;

        public Model3D(Model model)
        {
            setup_3D_drawing_environment();
            
            m_model = model;
        }

        public void Draw(Camera.Info camera, SpriteBatch sprite_batch, Vector2 position, float depth, float rotation_about_y, float rotation_about_z, float scale, float alpha)
        {
            if (m_model != null)
            {
                // The sprite batch must end before the 3D draw, and depth testing is switched on
                // for it. The batch restarts with default settings, so any settings the caller
                // began it with are not kept.
                sprite_batch.End();

                Global.get_graphics_device().DepthStencilState = DepthStencilState.Default;

                Draw(camera, position, depth, rotation_about_y, rotation_about_z, scale, alpha);

                sprite_batch.Begin();
            }
        }

        private void Draw(Camera.Info camera, Vector2 position, float depth, float rotation_about_y, float rotation_about_z, float scale, float alpha)
        {
            draw_orthographic_projection(camera, position, depth, rotation_about_y, rotation_about_z, scale, alpha);
        }

        public void update_animation(GameTime game_time, Vector3 face_direction)
        {
            // The face direction's Y is negated before the angle is taken, matching the flipped Y
            // used for the model's translation.
            set_rotation_about_y(MathExt.get_angle(face_direction.X, -face_direction.Y));
        }

        public float get_rotation_about_x()
        {
            return m_rotation_about_x;
        }

        public float get_rotation_about_y()
        {
            return m_rotation_about_y;
        }

        public float get_rotation_about_z()
        {
            return m_rotation_about_z;
        }

        public void set_rotation_about_x(float radians)
        {
            m_rotation_about_x = radians;
        }

        public void set_rotation_about_y(float radians)
        {
            m_rotation_about_y = radians;
        }

        public void set_rotation_about_z(float radians)
        {
            m_rotation_about_z = radians;
        }

        public float get_rotation_about_y_offset()
        {
            return m_rotation_about_y_offset;
        }

        public void set_rotation_about_y_offset(float radians)
        {
            m_rotation_about_y_offset = radians;
        }

        private Vector2 get_pivot_offset(float scale)
        {
            // The pivot offset grows with the model's scale and is added to the position before
            // the camera transform.
            return scale * m_pivot_offset;
        }

        public void set_pivot_offset(float x, float y)
        {
            m_pivot_offset.X = x;
            m_pivot_offset.Y = y;
        }

        private void draw_orthographic_projection(Camera.Info camera, Vector2 position, float depth, float rotation_about_y, float rotation_about_z, float scale, float alpha)
        {
            Matrix[] bone_transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(bone_transforms);
            Vector2 transformed_position = camera.get_transformed_position(position + get_pivot_offset(scale));

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect be = (BasicEffect)effect;
                    // The Y angle sums the call's value, the stored angle and the stored offset.
                    // The Z angle sums the stored and call values, and X uses only the stored
                    // angle.
                    Matrix world_matrix = get_rotation_matrix(m_rotation_about_x, rotation_about_y + m_rotation_about_y + m_rotation_about_y_offset, m_rotation_about_z + rotation_about_z);

                    // Screen positions are shifted so the scene centre becomes the origin, and Y
                    // is flipped. The scene's top-left corner therefore maps to minus half the
                    // width and plus half the height.
                    Vector3 translate = new Vector3(transformed_position - new Vector2(Global.SCENE_WIDTH, Global.SCENE_HEIGHT) / 2, depth);
                    translate.Y = -translate.Y;

                    // The bone transform comes first, then camera zoom times model scale, then the
                    // rotation, then the translation into place.
                    be.World = bone_transforms[mesh.ParentBone.Index]
                                    * Matrix.CreateScale(camera.get_zoom_ratio() * scale)
                                    * world_matrix
                                    * Matrix.CreateTranslation(translate);

                    be.View = m_view_matrix;
                    be.Projection = m_projection_matrix;
                    be.Alpha = alpha;
                }
                mesh.Draw();
            }
        }
    }
}
