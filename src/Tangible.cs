using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Windows_Game_2010_01_23.SceneGraph;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// A collidable object that can carry a 3D model, run queued tasks each update and keep facing
    /// and up directions.
    /// </summary>
    public class Tangible : Collidable
    {
        public class Collection : UnorderedList<Tangible> { }

        /// <summary>
        /// The <see cref="Model3D"/> of this <see cref="Tangible"/>.
        /// </summary>
        private Model3D m_model_3D = null;
        /// <summary>
        /// A collection of <see cref="Task.Info"/>s to be executed during this
        /// <see cref="Tangible"/>'s <see cref="Update"/>.
        /// </summary>
        private Task.Info.Collection m_tasks = new Task.Info.Collection();
        /// <summary>
        /// Whether or not this <see cref="Tangible"/> is visible.
        /// </summary>
        private bool m_is_visible = true;

        /// <summary>
        /// Objects face up the screen (negative Y) by default.
        /// </summary>
        private Vector3 m_face_direction = new Vector3(0f, -1f, 0f);
        private Vector3 m_up_direction = new Vector3(0f, 0f, 1f);

        /// <summary>
        /// A null texture leaves the sprite texture unset; the model may also be null.
        /// </summary>
        public Tangible(Texture2D sprite_texture, Model3D model_3D)
        {
            if (sprite_texture != null)
            {
                set_sprite_texture(sprite_texture, true);
            }
            m_model_3D = model_3D;
        }
        public override void Draw(Camera.Info camera, SpriteBatch sprite_batch,
            Vector2 parent_position, float parent_planar_rotation,
            float parent_vertical_rotation, float parent_scale)
        {
            base.Draw(camera, sprite_batch, parent_position,
                parent_planar_rotation, parent_vertical_rotation, parent_scale);
        }
        protected override void draw_self(Camera.Info camera, SpriteBatch sprite_batch,
            Vector2 position, float planar_rotation, float vertical_rotation,
            float vertical_rotation_scale_offset, float scale)
        {
            // Draw the Model3D attached to this Tangible.
            if (m_model_3D != null && camera.can_see(get_rectangle_boundary()))
            {
                Vector2 vertical_rotation_position_offset = Vector2.Zero;
                // The perpendicular of the planar rotation is only needed when there is a vertical
                // rotation; otherwise it stays zero and cancels the X part of the offset below.
                if (vertical_rotation != 0)
                {
                    vertical_rotation_position_offset = MathExt.get_vector(planar_rotation + MathExt.PI_OVER_2);
                }
                // Compute the offset of the position in order to simulate verticality.
                Vector2 misc_position_offset = Vector2.Zero;
                // Without planar rotation no offset is added, so height only enters through the Z
                // term further down.
                if (planar_rotation != 0)
                {
                    // Y and Z are merged into one length, so an object's height on screen depends
                    // on both.
                    float generalized_position_z = new Vector2(get_position_y(), get_position_z()).Length();
                    if (generalized_position_z != 0)
                    {
                        Vector2 rotated_position_offset =
                            MathExt.get_rotated_vector(new Vector2(generalized_position_z, 0.0f), -planar_rotation);
                        Vector2 rotated_position_offset_result
                            = (rotated_position_offset.X * vertical_rotation_position_offset)
                                + (rotated_position_offset.Y * new Vector2(0.0f, -1.0f));
                        misc_position_offset = rotated_position_offset_result;
                    }
                }
                Vector2 position2 = position
                    + misc_position_offset;

                // Z is added to the screen Y here only to find the transformed Y handed to the
                // model; the model itself is drawn at position2, which leaves out Z.
                Vector2 position_offset = position + new Vector2(0.0f, get_position_z()) + misc_position_offset;
                Vector2 transformed_position = camera.get_transformed_position(position_offset);
                float transformed_scale = scale * vertical_rotation_scale_offset;
                m_model_3D.Draw(camera, sprite_batch,
                    position2,
                    transformed_position.Y,
                    planar_rotation, vertical_rotation,
                    transformed_scale, Alpha);
            }
            // Draw this Tangible, itself.
            base.draw_self(camera, sprite_batch, position,
                planar_rotation, vertical_rotation, vertical_rotation_scale_offset, scale);
        }

        /// <summary>
        /// Update this <see cref="Tangible"/>.
        /// </summary>
        /// <param name="game_time">
        /// A snapshot of the timing values for the current frame.
        /// </param>
        public override void Update(GameTime game_time)
        {
            // Update this Tangible's Tasks.
            update_tasks(game_time);
            // Update this Tangible's Model3D's animation (if it has one).
            update_animation(game_time);
            // Update this Tangible itself.
            base.Update(game_time);
        }
        /// <summary>
        /// Update the <see cref="Model3D"/> of this <see cref="Tangible"/>.
        /// </summary>
        /// <param name="game_time">
        /// A snapshot of the timing values for the current frame.
        /// </param>
        public virtual void update_animation(GameTime game_time)
        {
            if (m_model_3D != null)
            {
                m_model_3D.update_animation(game_time, m_face_direction);
            }
        }
        public virtual void update_tasks(GameTime game_time)
        {
            // Runs every task once per update; a finished task is removed at once and the index is
            // stepped back so the next task is not skipped.
            for (int i = 0; i < m_tasks.Count; i++)
            {
                Task.Info task = m_tasks[i];
                task.Update(game_time, this);
                if (task.is_done_executing())
                {
                    i--; m_tasks.Remove(task);
                }
            }
        }
        /// <summary>
        /// Adds a <see cref="Task.Info"/> to the <see cref="m_tasks"/>.
        /// </summary>
        /// <param name="task">
        /// The <see cref="Task.Info"/> to add to the <see cref="m_tasks"/>.
        /// </param>
        public void add_task(Task.Info task) { m_tasks.Add(task); }
        /// <summary>
        /// Clears the <see cref="m_tasks"/>.
        /// </summary>
        public void clear_tasks() { m_tasks.Clear(); }
        /// <returns>
        /// The <see cref="Task.Info.Collection"/> of this <see cref="Tangible"/>'s
        /// <see cref="Task"/>s.
        /// </returns>
        public Task.Info.Collection get_tasks() { return m_tasks; }

        /// <returns>
        /// Whether or not this <see cref="Tangible"/> is visible.
        /// </returns>
        public virtual bool is_visible() { return m_is_visible; }
        /// <summary>
        /// Sets whether or not this <see cref="Tangible"/> is visible to the
        /// <paramref name="is_visible"/>.
        /// </summary>
        /// <param name="is_visible">
        /// Whether or not this <see cref="Tangible"/> is visible.
        /// </param>
        public void set_visibility(bool is_visible) { m_is_visible = is_visible; }
        public Vector3 get_face_direction() { return m_face_direction; }
        /// <summary>
        /// Drops Z and normalises, so a face direction pointing straight up or down gives no usable
        /// planar direction.
        /// </summary>
        public Vector2 get_planar_face_direction()
        {
            Vector2 result = new Vector2(m_face_direction.X, m_face_direction.Y);
            result = MathExt.get_normal(result);
            return result;
        }
        public void set_face_direction(Animation.Direction direction)
        {
            set_face_direction(get_vector(direction));
        }
        public void set_face_direction(Vector2 direction)
        {
            set_face_direction(new Vector3(direction, 0.0f));
        }
        /// <summary>
        /// A zero direction leaves the stored facing unchanged, but the rotation is still set again
        /// from the current facing.
        /// </summary>
        public void set_face_direction(Vector3 direction)
        {
            if (direction != Vector3.Zero)
            {
                m_face_direction = MathExt.get_normal(direction);
            }
            this.set_rotation(MathExt.get_angle(get_planar_face_direction()));
        }
        public Vector3 get_up_direction() { return m_up_direction; }
        public void set_up_direction(Vector3 direction)
        {
            if (direction != Vector3.Zero)
            {
                m_up_direction = MathExt.get_normal(direction);
            }
        }


        /// <summary>
        /// Screen Y grows downward, so Up is negative Y; diagonals are unit length (about 0.7071 on
        /// each axis). An unknown direction gives zero.
        /// </summary>
        public Vector2 get_planar_vector(Animation.Direction direction)
        {
            switch (direction)
            {
                case Animation.Direction.Left:
                    return new Vector2(-1.0f, 0.0f);
                case Animation.Direction.Right:
                    return new Vector2(1.0f, 0.0f);
                case Animation.Direction.Up:
                    return new Vector2(0.0f, -1.0f);
                case Animation.Direction.Down:
                    return new Vector2(0.0f, 1.0f);
                case Animation.Direction.Up_Left:
                    return new Vector2(-0.7071068f, -0.7071068f);
                case Animation.Direction.Up_Right:
                    return new Vector2(0.7071068f, -0.7071068f);
                case Animation.Direction.Down_Left:
                    return new Vector2(-0.7071068f, 0.7071068f);
                case Animation.Direction.Down_Right:
                    return new Vector2(0.7071068f, 0.7071068f);
                default:
                    return Vector2.Zero;
            }
        }
        /// <summary>
        /// Same mapping as the planar version with Z at 0; an unknown direction gives zero, which
        /// set_face_direction then ignores.
        /// </summary>
        public Vector3 get_vector(Animation.Direction direction)
        {
            switch (direction)
            {
                case Animation.Direction.Left:
                    return new Vector3(-1.0f, 0.0f, 0.0f);
                case Animation.Direction.Right:
                    return new Vector3(1.0f, 0.0f, 0.0f);
                case Animation.Direction.Up:
                    return new Vector3(0.0f, -1.0f, 0.0f);
                case Animation.Direction.Down:
                    return new Vector3(0.0f, 1.0f, 0.0f);
                case Animation.Direction.Up_Left:
                    return new Vector3(-0.7071068f, -0.7071068f, 0.0f);
                case Animation.Direction.Up_Right:
                    return new Vector3(0.7071068f, -0.7071068f, 0.0f);
                case Animation.Direction.Down_Left:
                    return new Vector3(-0.7071068f, 0.7071068f, 0.0f);
                case Animation.Direction.Down_Right:
                    return new Vector3(0.7071068f, 0.7071068f, 0.0f);
                default:
                    return Vector3.Zero;
            }
        }

        public Model3D get_model_3D() { return m_model_3D; }
        public void set_model_3D(Model3D model_3D) { m_model_3D = model_3D; }

        public virtual bool is_entity() { return false; }
    }
}
