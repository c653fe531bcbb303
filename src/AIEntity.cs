/*
 * Base for computer-controlled entities. The public per-frame AI hook is sealed: it hands control
 * to an abstract overload that receives the first player's character as its target, then runs the
 * Entity AI step. Subclasses also get helpers to register animations under their own enum, to
 * steer toward a point on the ground plane while switching to the Running animation, and to test
 * distances by comparing squared lengths.
 */
using System;

namespace Windows_Game_2010_01_23
{
    public abstract class AIEntity : Entity
    {
        protected AIEntity(Microsoft.Xna.Framework.Graphics.Texture2D sprite_texture, Model3D model_3D)
            : base(sprite_texture, model_3D)
        {
        }

        public sealed override void update_AI(Microsoft.Xna.Framework.GameTime game_time, IMap map)
        {
            // The subclass logic runs first, and base.update_AI runs after it on every frame.
            update_AI(game_time, Game1.player_1_character, map);
            base.update_AI(game_time, map);
        }

        protected abstract void update_AI(Microsoft.Xna.Framework.GameTime game_time, Entity target, IMap map);

        protected void add_animation(Enum animationState, Animation.Info animation)
        {
            // Lets subclasses pass a value of their own enum, which is cast to Animation.State
            // before it is stored.
            base.add_animation((Animation.State)animationState, animation);
        }


        protected void move_toward_destination(Microsoft.Xna.Framework.Vector3 destination)
        {
            destination.Z = 0; //we don't want to move in the Z direction
            // The direction runs from the current position to the destination and is not
            // normalised here.
            set_move_direction(destination - get_position());
            set_animation_state(Animation.State.Running);
        }

        protected bool is_within_distance(float distance, Microsoft.Xna.Framework.Vector2 pos1, Microsoft.Xna.Framework.Vector2 pos2)
        {
            Microsoft.Xna.Framework.Vector2 position = pos1 - pos2;
            // Compares squared lengths, so no square root is needed. The test is strict: with
            // distance 5 and a difference of (3,4), 25 < 25 is false. The Vector3 overload uses <=
            // and would return true.
            return (Microsoft.Xna.Framework.Vector2.Dot(position, position) < (distance * distance));
        }

        protected bool is_within_distance(float distance, Microsoft.Xna.Framework.Vector3 pos1, Microsoft.Xna.Framework.Vector3 pos2)
        {
            Microsoft.Xna.Framework.Vector3 position = pos1 - pos2;
            return (Microsoft.Xna.Framework.Vector3.Dot(position, position) <= (distance * distance));
        }

        protected bool is_within_distance_range(float minDist, float maxDist, Microsoft.Xna.Framework.Vector2 pos1, Microsoft.Xna.Framework.Vector2 pos2)
        {
            Microsoft.Xna.Framework.Vector2 position = pos1 - pos2;
            float distSquared = Microsoft.Xna.Framework.Vector2.Dot(position, position);
            // Both bounds are inclusive. With min 2, max 5 and a difference of (3,4), the squared
            // length 25 lies in [4,25], so the result is true.
            return (distSquared <= (maxDist * maxDist)) && (distSquared >= (minDist * minDist));
        }
    }
}
