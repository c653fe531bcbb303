/*
 * Wraps a sprite or 3D model as a tangible whose lifetime follows its task list. set_properties
 * queues a projectile_move task, and update_tasks terminates the projectile as soon as no tasks
 * remain, so a projectile that never had a task queued ends on its first update.
 */
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public class Projectile : Tangible
    {
        public Projectile(Microsoft.Xna.Framework.Graphics.Texture2D sprite_texture, Model3D model_3D)
            : base(null, null)
        {
            set_sprite_texture(sprite_texture, true);
            set_model_3D(model_3D);
        }

        public override void update_tasks(GameTime game_time)
        {
            base.update_tasks(game_time);

            if (get_tasks().Count == 0)    // All tasks are done. 
            {
                terminate();
            }
        }

        public void set_properties(Vector3   direction,
                                   Vector3   up_direction,
                                   IMovementPath                movement_path,
                                   float                    duration,
                                   float                    distance,
                                   IFunction                speed)
        {
            // The task copies the movement path and normalizes both directions, so the caller's
            // path object is not advanced by this projectile.
            add_task(new Task.Info(Windows_Game_2010_01_23.Task.projectile_move,
                                                            direction, 
                                                            up_direction,
                                                            movement_path,
                                                            duration,
                                                            distance, 
                                                            speed));
        }
    }
}
