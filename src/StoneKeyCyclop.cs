/*
 * A dormant statue form of the key cyclop that wakes when a target comes near. Its only action
 * series is the rebirth. That series is a two-second shake along Z with sound, then a
 * zero_z_position step, then a final step. The final step removes the statue and queues a live
 * KeyCyclop at the statue's position and scale. The AI starts the series only while the statue is
 * idle, and cancel_actions does nothing while it runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Windows_Game_2010_01_23
{
    public class StoneKeyCyclop : KeyCyclop
    {
        private Timed_1DMoveActionInfo mRebirth_Shake_ActionInfo;
        private KeyCyclop mSpawnedKeyCyclop;

        /// <summary>
        /// The first constructor places the statue at the origin. Both constructors overwrite the
        /// base attributes after the base constructor runs.
        /// </summary>
        public StoneKeyCyclop(ContentManager Content) : base(Content, Vector3.Zero) { setup_attributes(); }
        public StoneKeyCyclop(ContentManager Content, float scale) : base(Content, scale) { setup_attributes(); }

        private void setup_attributes()
        {
            float speed = 160;
            // Infinite health means no hit can kill the statue before it wakes.
            float health = float.PositiveInfinity;
            float strength = 1;
            float defense = 0;

            set_attributes(new Attributes(speed, health, strength, defense));
        }

        protected override void Setup_Animation_And_Actions(ContentManager Content)
        {
            // One animation info built from zeros serves the ducking, idle and delaying states.
            Animation.Info none_animation = new Animation.Info(0, 0, false);

            add_animation(Animation.State.Ducking, none_animation);
            add_animation(Animation.State.Idle, none_animation);
            add_animation(Animation.State.Delaying, none_animation);

            // A new dictionary leaves the rebirth series under Ducking as its only entry.
            mActions = new Dictionary<Action.State, BasicActionInfoSeries>();
            mActions.Add(Action.State.Ducking, create_rebirth_action_series());
        }

        protected override void update_AI(GameTime game_time, Entity target, IMap map)
        {
            // The wake range grows with scale relative to 0.9: it is 350 at scale 0.9 and 700 at
            // scale 1.8.
            float scale_ratio = (get_scale() / 0.90f);
            // On a plain map the target's own position is the closest one.
            Vector3 closest_target_position = map is WrappedMap ? (map as WrappedMap).get_closest_target_position(this, target) : target.get_position();
            Vector2 target_position = new Vector2(closest_target_position.X, closest_target_position.Y);

            Action.State action_state = get_action_state();
            if ((action_state == Action.State.Idle) && is_within_distance_range(
                0
                , 350 * scale_ratio
                , get_planar_position()
                , target_position))
            {
                execute_action(mActions[Action.State.Ducking]);
            }
        }

        public void set_spawned_key_cyclop(KeyCyclop cyclop)
        {
            mSpawnedKeyCyclop = cyclop;
        }

        public KeyCyclop get_spawned_key_cyclop()
        {
            return mSpawnedKeyCyclop;
        }

        public override void cancel_actions()
        {
            Action.State action_state = get_action_state();

            // While the rebirth runs under the Ducking state, cancelling is ignored so the shake
            // and spawn are not cut short.
            if (action_state == Action.State.Ducking)
            {
                return;
            }

            base.cancel_actions();
        }

        private BasicActionInfoSeries create_rebirth_action_series()
        {
            BasicActionInfoSeries action_series = new BasicActionInfoSeries();

            float b = 0;
            float a = 2.0f;
            float w = 70;
            // Shakes along Z with amplitude 2 and frequency 70 for 2 seconds.
            IFunction shake_function = new SineFunction(a, w, b);
            Vector3 direction = new Vector3(0, 0, 1);
            float duration_seconds = 2.0f;
            BasicActionInfo timed_move_action_info = new Timed_1DMoveActionInfo(
                shake_function,
                direction,
                duration_seconds,
                Action.State.Ducking,
                Animation.State.Ducking);

            timed_move_action_info.add_audio(new AudioCue("earthquake"));
            timed_move_action_info.add_audio(new AudioCue("Oasis of Dreams"));
            // The face direction stays as it is during the shake, and this step may also start
            // from the running state.
            timed_move_action_info.set_face_direction_handler(Direction.current_direction);
            timed_move_action_info.add_action_state_executable_from(Action.State.Running);
            timed_move_action_info.set_combo_index(0);
            // The shake step is kept in a field as well as added to the series.
            mRebirth_Shake_ActionInfo = (Timed_1DMoveActionInfo)timed_move_action_info;
            action_series.add(timed_move_action_info);

            // This step uses the Jumping action and animation states, unlike the Ducking states on
            // either side of it.
            Action.Info zero_z_position_action_info = new Action.Info(zero_z_position, Action.State.Jumping, Animation.State.Jumping);
            action_series.add(zero_z_position_action_info);

            timed_move_action_info = new RebirthActionInfo(Action.State.Ducking, Animation.State.Ducking);
            action_series.add(timed_move_action_info);

            return action_series;
        }

        internal class RebirthActionInfo : BasicActionInfo 
        {
            public RebirthActionInfo(Enum actionState, Enum animationState)
                : base(actionState, animationState)
            {
            }

            protected override Action.Function Setup(Entity entity,
                Control.CallState call_state,
                float elapsed_time,
                Action.Info action)
            {
                base.Setup(entity, call_state, elapsed_time, action);
                entity.terminate();
                // The live cyclop takes the statue's position and scale and is set fully opaque.
                // The statue is terminated first and keeps a reference to this successor, and the
                // cast requires the entity running this step to be a StoneKeyCyclop.
                KeyCyclop key_cyclop = new KeyCyclop(Global.get_content_manager(), entity.get_position(), entity.get_scale());
                key_cyclop.Alpha = 1.0f;
                ((StoneKeyCyclop)entity).set_spawned_key_cyclop(key_cyclop);

                // On a wrapped map, the spawn uses the statue's wrapped map name and local
                // position. On a plain map, the new cyclop already carries the statue's position
                // from its constructor.
                if (entity.get_map() is WrappedMap)
                {
                    WrappedMap wrapped_map = entity.get_map() as WrappedMap;
                    string wrapped_map_name = wrapped_map.get_singleton_wrapped_map_name(entity);
                    Vector2 local_position = wrapped_map.get_local_map_position(entity);

                    wrapped_map.mark_to_spawn(key_cyclop, wrapped_map_name, local_position);
                }
                else
                {
                    entity.get_map().mark_to_spawn(key_cyclop, null, Vector2.Zero);
                }

                return base.Complete(entity, call_state, elapsed_time, action);
            } 
        }
    }
}
