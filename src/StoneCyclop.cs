using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// A stone corpse back to life as an enemy!
    /// </summary>
    public class StoneCyclop : Cyclop
    {
        /// <summary>
        /// Kept so the shake step can be checked while it runs; it is the same object added first
        /// to the rebirth series.
        /// </summary>
        private Timed_1DMoveActionInfo mRebirth_Shake_ActionInfo;

        public StoneCyclop(ContentManager Content, Vector3 position)
            : base(Content, position)
        {
            setup_attributes();
        }

        public StoneCyclop(ContentManager Content, float scale)
            : base(Content, scale)
        {
            setup_attributes();
        }

        // Special case: derived class' attributess are different from base's.
        private void setup_attributes()
        {
            const float speed = 160.0f;
            // Infinite health means apply_damage can never bring the stone form to zero, so it
            // cannot be killed before it wakes.
            const float health = float.PositiveInfinity;
            const float strength = 1.0f;
            const float defense = 0.0f;
            // Replaces whatever attributes the Cyclop base constructor set, so it must run after
            // base construction.
            set_attributes(new Attributes(speed, health, strength, defense));
        }

        // Abstract/virtual functions defined
        protected override void Setup_Animation_And_Actions(ContentManager Content)
        {
            // No animation.
            Animation.Info animationInfo = new Animation.Info(0, 0, false);
            add_animation(Animation.State.Ducking, animationInfo);
            add_animation(Animation.State.Idle, animationInfo);
            // Add animation for "Delaying" state too, so Setup_Action's Delay function would work properly.
            add_animation(Animation.State.Delaying, animationInfo);

            // Set up action info.
            mActions = new Dictionary<Action.State, BasicActionInfoSeries>();
            // The rebirth series is keyed under Ducking; update_AI and cancel_actions both rely on
            // this key and state.
            mActions.Add(Action.State.Ducking, create_rebirth_action_series());
        }

        protected override void update_AI(GameTime game_time, Entity target, IMap map)
        {
            // Distances are tuned for scale 0.9; at scale 1.8 the wake radius doubles from 300 to
            // 600.
            float scale = get_scale() / 0.9f;

            // On a plain map the target's own position is the closest one.
            Vector3 entity_pos = map is WrappedMap ? (map as WrappedMap).get_closest_target_position(this, target) : target.get_position();
            Vector2 entity_pos_2D = new Vector2(entity_pos.X, entity_pos.Y);

            // Continue AI
            Action.State action_state = get_action_state();
            // Only an idle statue wakes, so a rebirth already under way is not restarted every
            // frame.
            if ((action_state == Action.State.Idle) &&
                (is_within_distance_range(0, 300 * scale, get_planar_position(), entity_pos_2D)))
            {
                // Let's rebirth.
                execute_action(mActions[Action.State.Ducking]);
            }
        }

        // Override: the Ducking action state cannot be canceled.
        public override void cancel_actions()
        {
            Action.State action_state = get_action_state();
            // Returning early keeps the shake, Z reset and rebirth steps from being cut short
            // partway.
            if (action_state == Action.State.Ducking)
                return; // Not cancelable -- the earthquake is in uncontrollable motion.

            // Default
            base.cancel_actions();
        }

        private BasicActionInfoSeries create_rebirth_action_series()
        {
            BasicActionInfoSeries action_info_series = new BasicActionInfoSeries();

            // Want the move to be just on the Z plane; so, make Function return 0 all the time.
            float offset_x_coefficient = 0.0f;
            // Freq and amp must be such that imprecize amounts are kept to a suitable error potential (< 10).
            // If both freq and amp are large, then the imprecizeness is large.
            float ampZ = 2.0f; 
            // Amplitude 2 with frequency 70 keeps the drift of the sine motion within the error
            // limit noted above.
            float freqZ = 70.0f;

            IFunction function = new SineFunction(ampZ, freqZ, offset_x_coefficient);
            // Motion is along Z only, so the planar position is unchanged while shaking.
            Vector3 direction = new Vector3(0, 0, 1);
            float time_duration = 1.0f;
            BasicActionInfo action_info = new Timed_1DMoveActionInfo(
                function, direction, time_duration, Action.State.Ducking, Animation.State.Ducking);

            // Add action info and audio
            action_info.add_audio(new AudioCue("earthquake"));
            // Keeps the facing the entity has when the shake starts.
            action_info.set_face_direction_handler(Direction.current_direction);

            // Interruptable
            action_info.add_action_state_executable_from(Action.State.Running);

            // Action combo might hamper the functioning of "cancel_actions", and the Idle/Ducking Global Key combination
            // that an ordinary Cyclop can do will not be possible here. Hence, not using Combos; no point in setting to 1 either.
            action_info.set_combo_index(0);

            // Set to member variable as well; we need to detect the z-position is 0 and WrappedMap is about to Sleep
            mRebirth_Shake_ActionInfo = (Timed_1DMoveActionInfo)action_info;

            action_info_series.add(action_info);

            // Need a Z-plane reset to 0.
            Action.Info zero_z_action_info = new Action.Info(zero_z_position,
                Action.State.Jumping, Animation.State.Jumping);
            // Runs after the shake so the entity sits back at Z 0 before the rebirth step.
            action_info_series.add(zero_z_action_info);

            // Now, as the earthquake terminates, there comes the death of the stone corpse...
            // along with the birth of a flesh & blood Cyclop!
            action_info = new RebirthActionInfo(Action.State.Ducking, Animation.State.Ducking);
            // Last step: replaces the statue with a living Cyclop.
            action_info_series.add(action_info);

            return action_info_series;
        }

        // Helper elementary class
        internal class RebirthActionInfo : BasicActionInfo
        {
            public RebirthActionInfo(System.Enum actionState, System.Enum animationState)
                : base(actionState, animationState)
            {
            }

            protected override Action.Function Setup(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
            {
                // Base setup runs first so the action is set up before the entity is terminated.
                base.Setup(entity, call_state, elapsed_time, action);

                // Summon back a flesh & blood Cyclop and termiante the corpse stone.
                entity.terminate();

                // Built from the statue's position and scale, so the living Cyclop appears where
                // the statue stood and at the same size.
                Cyclop new_Cyclop = new Cyclop(Global.get_content_manager(), entity.get_position(), entity.get_scale());
                new_Cyclop.Alpha = 1.0f;
                // Spawn the same position in wrapped map if possible; only the stone entity
                // created the earthquake, and there must be periodicity in it.
                if (entity.get_map() is WrappedMap)
                {
                    WrappedMap my_map = entity.get_map() as WrappedMap;

                    string wrapped_map_name = my_map.get_singleton_wrapped_map_name(entity);
                    Vector2 my_local_position = my_map.get_local_map_position(entity);

                    // Spawns in the same wrapped map copy at the same local position, so the new
                    // Cyclop lines up with the statue.
                    my_map.mark_to_spawn(new_Cyclop, wrapped_map_name, my_local_position);
                }
                else
                {
                    // Plain maps need no wrapped map name or local offset.
                    entity.get_map().mark_to_spawn(new_Cyclop, null, Vector2.Zero);
                }                

                // Completes at once, so this step takes a single update.
                return Complete(entity, call_state, elapsed_time, action);
            }
        }

    }

}
