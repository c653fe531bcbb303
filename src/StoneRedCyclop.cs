using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
    /**
     * @brief Enemy unit that uses "attack-orb" to attack
     */
    public class StoneRedCyclop : RedCyclop
    {

        /// <summary>
        /// A dormant stone form that turns into a live RedCyclop when the target comes near.
        /// </summary>
        Timed_1DMoveActionInfo mRebirth_Shake_ActionInfo = null;

        RedCyclop mSpawnedRedCyclop = null;

        /**
         * @brief Constructor requiring that all basic parameters be specefied
         */
        public StoneRedCyclop(ContentManager Content)
            : base(Content, Vector3.Zero)
        {
            // Calls this class's private setup_attributes, which runs after the base setup and
            // overrides its values.
            setup_attributes();
        }

        public StoneRedCyclop(ContentManager Content, float scale)
            : base(Content, scale)
        {
            setup_attributes();
        }

        private void setup_attributes()
        {
            float speed = 160.0f;

            // Infinite health means no hit can kill the stone form before it wakes.
            float health = float.PositiveInfinity;
            float strength = 1.0f;
            float defense = 0.0f;
            set_attributes(new Attributes(speed, health, strength, defense));

        }

        /**
         * @brief Implements Sprite's abstract method, allowing us to add an 
         * assembly of animations
         */
        protected override void Setup_Animation_And_Actions(ContentManager Content)
        {
            // As of now, the character has no animation; i.e. it is the keyframe
            Animation.Info no_anim_info = new Animation.Info(0, 0, false);
            add_animation(Animation.State.Ducking, no_anim_info); // used like "Down"

            add_animation(Animation.State.Idle, no_anim_info);
            add_animation(Animation.State.Delaying, no_anim_info);

            mActions = new Dictionary<Action.State, BasicActionInfoSeries>();
            mActions.Add(Action.State.Ducking, create_rebirth_action_series()); // orbs expand, and then come back in when enemy comes back

        }


        protected override void update_AI(GameTime game_time, Entity target, IMap map)
        {
            float scale_ratio = get_scale() / 0.9f;

            WrappedMap wrapped_map = map as WrappedMap;

            // On a plain map the target's own position is the closest one.
            Vector3 target_pos_3d = wrapped_map != null ? wrapped_map.get_closest_target_position(this, target) : target.get_position();

            Vector2 target_pos = new Vector2(target_pos_3d.X, target_pos_3d.Y);

            Action.State action_state = get_action_state();

            switch (action_state)
            {
                case Action.State.Idle:

                    // Within 350 units (scaled), rebirth always starts; there is no random chance
                    // here.
                    if (is_within_distance_range(0.0f, (350.0f) * scale_ratio, get_planar_position(), target_pos))
                    {

                        execute_action(mActions[Action.State.Ducking]);

                        return;

                    }

                    break;


                default:
                    break;
            }

        }

        public void set_spawned_red_cyclop(RedCyclop cyclop)
        {
            mSpawnedRedCyclop = cyclop;
        }

        public RedCyclop get_spawned_red_cyclop()
        {
            return mSpawnedRedCyclop;
        }



        /*
        Ignores cancellation while the rebirth is in progress
         */
        public override void cancel_actions()
        {

            Action.State action_state = get_action_state();

            switch (action_state)
            {

                // The rebirth cannot be interrupted once it begins.
                case Action.State.Ducking:
                    break;


                default:
                    base.cancel_actions();
                    break;

            }

        }

        /**
         * @brief Rebirths the RedCyclop from this StoneRedCyclop
         */
        private BasicActionInfoSeries create_rebirth_action_series()
        {

            BasicActionInfoSeries rebirth_series = new BasicActionInfoSeries();

            // 1. Shake to indicate rebirth
            float s_amplitude_z = 2;
            float s_frequency_z = 70;
            float s_phase_shift_z = 0;
            IFunction speed = new SineFunction(s_amplitude_z, s_frequency_z, s_phase_shift_z);
            Vector3 direction_z = new Vector3(0, 0, 1);
            float action_length_z = 2.0f;
            BasicActionInfo shake_in_z = new Timed_1DMoveActionInfo(speed, direction_z, action_length_z, Action.State.Ducking, Animation.State.Ducking);

            shake_in_z.add_audio(new AudioCue("earthquake"));
            shake_in_z.set_face_direction_handler(Direction.current_direction);
            shake_in_z.add_action_state_executable_from(Action.State.Running);

            shake_in_z.set_combo_index(0);
            
            mRebirth_Shake_ActionInfo = (Timed_1DMoveActionInfo) shake_in_z;
            rebirth_series.add(shake_in_z);
            // Zeroes z after the shake. It is tagged Jumping, unlike the Ducking states around it.
            Action.Info zero_out_z_position = new Action.Info(zero_z_position, Action.State.Jumping, Animation.State.Jumping);
            rebirth_series.add(zero_out_z_position);


            // 2. Rebirth
            shake_in_z = new RebirthActionInfo(Action.State.Ducking, Animation.State.Ducking);

            rebirth_series.add(shake_in_z);



            return rebirth_series;
        }

        /**
         * @brief The action that replaces this stone cyclop with a regular RedCyclop
         */
        internal class RebirthActionInfo : BasicActionInfo
        {

            public RebirthActionInfo(System.Enum actionState, System.Enum animationState)
                : base(actionState, animationState)
            {

            }

            /**
             * @brief Spawns a RedCyclop at the location of this Stone RedCyclop
             */
            protected override Action.Function Setup(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
            {

                // Do BasicActionInfo setup
                base.Setup(entity, call_state, elapsed_time, action);


                // Change Stone RedCyclop into a regular RedCyclop
                entity.terminate();

                // The new cyclop copies the stone's position and scale, so scale-based distances
                // carry over.
                RedCyclop to_spawn = new RedCyclop(Global.get_content_manager(), entity.get_position(), entity.get_scale());
                to_spawn.Alpha = 1.0f;

                ((StoneRedCyclop)entity).set_spawned_red_cyclop(to_spawn);

                // On a wrapped map the spawn point is given in local coordinates of the sub-map
                // holding the entity; otherwise it is spawned with no map name and a zero
                // position.
                if (entity.get_map() is WrappedMap)
                {

                    WrappedMap map = entity.get_map() as WrappedMap;

                    string map_name = map.get_singleton_wrapped_map_name(entity);
                    Vector2 spawn_position = map.get_local_map_position(entity);

                    map.mark_to_spawn(to_spawn, map_name, spawn_position);


                }
                else
                {
                    entity.get_map().mark_to_spawn(to_spawn, null, Vector2.Zero);
                }

                return Complete(entity, call_state, elapsed_time, action);

            }

        }

    
    }
}
