/*
 * Static collision responses, all shaped like the Function delegate so any of them can be stored
 * and invoked for an (attacker, target, collision info) triple. draw_hit_effect maps the collision
 * point to screen space and attaches a HitEffect to the attacker's map node. knock_back draws that
 * effect, cancels an Entity target's actions and queues a move task along the facing of the
 * attacker's topmost Tangible ancestor. The other two run knock_back first, then also log the
 * target's volume as ignored or terminate the attacker.
 */
using Microsoft.Xna.Framework;
using Windows_Game_2010_01_23.SceneGraph;

namespace Windows_Game_2010_01_23
{
    public class CollisionHandler
    {
        public delegate void Function(Tangible attacker, Tangible target, CollisionInfo collisionInfo);

        public static void draw_hit_effect(Tangible attacker, Tangible target, CollisionInfo collisionInfo)
        {
            // Two transforms in order: first project the 3D point to its 2D screen representation,
            // then apply the current camera published in Global.
            Vector2 pos2d = Camera.get_transform_to_2D_screen_representation(collisionInfo.get_collision_point());
            pos2d = Global.get_camera_info().get_transformed_position(pos2d);
            HitEffect hitEffect = HitEffect.get_hit_effect(new Vector3(pos2d, 0));
            // The effect goes into the attacker's map node, so the attacker must still have a map
            // when this runs.
            attacker.get_map().get_node().attach(hitEffect);
        }

        public static void knock_back(Tangible attacker, Tangible target, CollisionInfo collisionInfo)
        {
            draw_hit_effect(attacker, target, collisionInfo);

            if (target is Entity)
            {
                Entity targetEntity = (Entity)target;
                targetEntity.cancel_actions();
            }
            // Distance and speed of the push come from the attacker's own damaging volume, even
            // when the direction is taken from an ancestor.
            CollisionVolume cv = attacker.get_damaging_volume();
            // Walks the whole parent chain and keeps the last Tangible seen, so a weapon attached
            // to a character pushes along the character's facing; with no Tangible ancestor the
            // attacker itself is used.
            Tangible parent = attacker;
            Node curTangible = attacker.get_parent();
            while (curTangible != null)
            {
                if (curTangible is Tangible)
                {
                    parent = (Tangible)curTangible;
                }
                curTangible = curTangible.get_parent();
            }
            Vector2 dir = parent.get_planar_face_direction();
            // The planar direction gets z = 0 so the push stays in the ground plane.
            target.add_task(new Task.Info(Task.move, new Vector3(dir.X, dir.Y, 0), parent.get_up_direction(), new MovementPath(), float.PositiveInfinity, cv.get_knock_back_distance(), cv.get_knock_back_speed()));
        }

        public static void knock_back_and_ignore_anymore_collision(Tangible attacker, Tangible target, CollisionInfo collisionInfo)
        {
            knock_back(attacker, target, collisionInfo);
            CollisionVolume collisionVolume = attacker.get_damaging_volume();
            // Runs after knock_back so this hit still lands before the target's damagable volume
            // is logged on the attacker's damaging volume.
            collisionVolume.log_ignored_collision_volume(target.get_damagable_volume());
        }

        public static void projectile(Tangible attacker, Tangible target, CollisionInfo collisionInfo)
        {
            knock_back(attacker, target, collisionInfo);
            // The attacker is terminated only after knock_back has used its map, volume and parent
            // chain.
            attacker.terminate();
        }
    }
}
