/*
 * A game character that adds action, combo, movement and animation state on top of Tangible. Each
 * Update runs update_actions before the base update. Action series are registered in m_actions.
 * Executing one stores a copy in m_executing_actions, which update_actions sorts, advances and
 * prunes on every frame. The same pass moves the entity, counts down the follow-up combo window,
 * and advances or resets the combo index. update_animation then picks a clip from the animation
 * state and the planar facing direction.
 */
using System;

namespace Windows_Game_2010_01_23
{
    public class Entity : Tangible
    {
        /// <summary>
        /// Set by increment_combo_index and consumed at the end of update_actions, so the combo
        /// index rises at most once per frame.
        /// </summary>
        bool m_increment_combo_index = false;
        int m_combo_index = 0;

        /// <summary>
        /// m_action_phase holds the phase for the current frame. Actions write m_next_action_phase,
        /// and update_actions promotes it at the start of the next frame, then clears it to Idle. A
        /// phase therefore lasts one frame unless it is requested again.
        /// </summary>
        Action.Phase m_action_phase = Action.Phase.Idle;
        Action.Phase m_next_action_phase = Action.Phase.Idle;

        Action.State m_action_state = Action.State.Idle;

        Animation.State m_animation_state = Animation.State.Idle;

        Animation.Collection m_animations = new Animation.Collection();

        Action.Series.Collection m_actions = new Action.Series.Collection();
        Action.Series.Collection m_executing_actions = new Action.Series.Collection();

        Microsoft.Xna.Framework.Vector3 m_move_direction = Microsoft.Xna.Framework.Vector3.Zero;
        Microsoft.Xna.Framework.Vector3 m_base_speed_modifier = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 1.0f);

        /// <summary>
        /// Seconds left in the follow-up combo window. Zero means the window is closed.
        /// </summary>
        float m_follow_up_combo_duration = 0.0f;

        Action.State m_follow_up_combo_action_state;
        
        /// <summary>
        /// The combo index captured at the last increment_combo_index call. can_follow_up_combo
        /// accepts only the index after it.
        /// </summary>
        int m_follow_up_combo_index = 0;

        readonly float BASE_JUMP_HEIGHT = 150.0f;
        
        public Entity(Microsoft.Xna.Framework.Graphics.Texture2D sprite_texture, Model3D model_3D)
            : base(sprite_texture, model_3D)
        {
        }

        public override void Update(Microsoft.Xna.Framework.GameTime game_time)
        {
            // Actions and movement are resolved before the base update runs.
            update_actions(game_time);
            base.Update(game_time);
        }

        public virtual void update_AI(Microsoft.Xna.Framework.GameTime game_time, IMap map)
        {
        }

        public virtual void update_actions(Microsoft.Xna.Framework.GameTime game_time)
        {
            m_action_phase = m_next_action_phase;
            set_next_action_phase(Action.Phase.Idle);

            // Executing series are advanced in the order that sort_by_combo_index leaves them.
            m_executing_actions.sort_by_combo_index();

            for (int i = 0; i < m_executing_actions.Count; ++i)
            {
                Action.Series action = m_executing_actions[i];
                action.Update(game_time, this);

                if (action.is_done_executing())
                {
                    // Stepping i back makes up for the removal, so the series that shifts into
                    // slot i is not skipped.
                    --i;
                    m_executing_actions.Remove(action);
                }
            }

            if (m_follow_up_combo_duration > 0.0f)
            {
                m_follow_up_combo_duration -= (float)(game_time.ElapsedGameTime.TotalSeconds);
                // Clamping to exactly zero matters because can_follow_up_combo treats only 0.0 as
                // closed. With 0.01 s left and a 0.0167 s frame, the value would otherwise end up
                // negative and the window would stay open.
                if (m_follow_up_combo_duration < 0.0f)
                    m_follow_up_combo_duration = 0.0f;
            }

            if (m_move_direction != Microsoft.Xna.Framework.Vector3.Zero)
            {
                // Each axis of the step is scaled by speed, by its own entry in the base speed
                // modifier, and by the frame time in seconds. The default modifier of (1,1,1)
                // leaves the speed unchanged.
                move(m_move_direction, get_attributes().get_speed() * m_base_speed_modifier * (float)(game_time.ElapsedGameTime.TotalSeconds));
            }

            if (m_increment_combo_index)
                ++m_combo_index;

            m_increment_combo_index = false;

            // The combo resets only when the action state is Idle and no phase has been requested
            // for the next frame.
            if (get_action_state() == Action.State.Idle && m_next_action_phase == Action.Phase.Idle)
            {
                reset_combo_index();
            }
        }

        public override void update_animation(Microsoft.Xna.Framework.GameTime game_time)
        {
            // Facing follows movement only while running or jumping.
            if (m_animation_state == Animation.State.Running
                || m_animation_state == Animation.State.Jumping)
            {
                if (m_move_direction.X != 0.0f || m_move_direction.Y != 0.0f)
                {
                    // Z is dropped so vertical motion cannot tilt the facing. A zero horizontal
                    // direction is skipped above, so it is never normalised.
                    Microsoft.Xna.Framework.Vector3 direction_3D =
                        new Microsoft.Xna.Framework.Vector3(m_move_direction.X, m_move_direction.Y, 0.0f);

                    direction_3D = MathExt.get_normal(direction_3D);
                    
                    set_face_direction(direction_3D);
                }
            }

            Microsoft.Xna.Framework.Vector2 planar_face_direction = get_planar_face_direction();

            // The clip is looked up by animation state together with the direction bucket of the
            // planar facing.
            Animation.Info animation_for_direction =
                m_animations.get(m_animation_state, Animation.get_direction(planar_face_direction));

            if (animation_for_direction != null)
            {
                // The clip is reassigned only when it differs from the current one.
                if (animation_for_direction != get_animation())
                {
                    set_animation(animation_for_direction);
                }

                // Rotation is applied only when the state has no per-direction clips.
                set_apply_rotation(!m_animations.is_direction_dependent(m_animation_state));
            }

            base.update_animation(game_time);
        }

        public void add_animation(Animation.State state, Animation.Info animation)
        {
            m_animations.set(state, animation);
        }

        public void add_action(Action.Info action)
        {
            Action.Series action_series = new Action.Series();
            action_series.add(action);

            add_action(action_series);
        }

        public void add_action(Action.Series action)
        {
            m_actions.Add(action);
        }

        public void execute_action(int index, Control.CallState call_state)
        {
            execute_action(m_actions[index], call_state);
        }

        public void execute_action(Action.Info action)
        {
            Action.Series action_series = new Action.Series();
            action_series.add(action);

            execute_action(action_series);
        }

        public void execute_action(Action.Series action)
        {
            execute_action(action, Control.CallState.NEW);
        }

        private void execute_action(Action.Series action_series, Control.CallState call_state)
        {
            // A series that is not executable is ignored. After execute runs, the value returned
            // by copy() is stored in m_executing_actions and advanced by update_actions.
            if (action_series.is_executable(this))
            {
                action_series.execute(this, call_state);

                m_executing_actions.Add(action_series.copy());
            }
        }

        public virtual void cancel_actions()
        {
            // Drops every executing series, clears the damaging volume, and resets the action and
            // animation states.
            m_executing_actions.Clear();

            clear_damaging_volume();

            reset_states();

            // A cancelled jump lands at once, as Action.process_fall lands it.
            set_position_z(0);
            set_move_direction_z(0);
        }

        public void cancel_actions(Action.State action_state)
        {
            for (int i = 0; i < m_executing_actions.Count; ++i)
            {
                // Only series with a current action are checked. A cancelled series stays in the
                // list here, and removal is left to update_actions.
                Action.Info info = m_executing_actions[i].get_current_executing_action();

                if (info != null)
                {
                    if (info.get_action_state() == action_state)
                    {
                        m_executing_actions[i].cancel();
                    }
                }
            }
        }

        public int get_number_of_actions()
        {
            return m_actions.Count;
        }

        public void increment_combo_index()
        {
            // The increment is deferred to update_actions. The current index is snapshotted so
            // that can_follow_up_combo expects this index plus one.
            m_increment_combo_index = true;
            m_follow_up_combo_index = m_combo_index;
        }

        void reset_combo_index()
        {
            m_combo_index = 0;
        }

        public int get_combo_index()
        {
            return m_combo_index;
        }

        public void set_combo_index(int combo_index)
        {
            // Negative values are clamped to 0.
            if (combo_index > 0)
                m_combo_index = combo_index;
            else
                m_combo_index = 0;
        }

        public Action.Phase get_action_phase()
        {
            return m_action_phase;
        }

        public void set_next_action_phase(Action.Phase action_phase)
        {
            m_next_action_phase = action_phase;
        }

        public void set_current_action_phase(Action.Phase action_phase)
        {
            // Takes effect immediately, unlike set_next_action_phase. update_actions overwrites it
            // at the start of the next frame.
            m_action_phase = action_phase;
        }

        public Action.State get_action_state()
        {
            return m_action_state;
        }

        public void set_action_state(Action.State state)
        {
            m_action_state = state;
        }

        public Animation.State get_animation_state()
        {
            return m_animation_state;
        }

        public void set_animation_state(Animation.State state)
        {
            m_animation_state = state;
        }

        public void reset_action_state()
        {
            m_action_state = Action.State.Idle;
            m_action_phase = Action.Phase.Idle;
        }

        public void reset_animation_state()
        {
            // A Running action or animation is kept. The animation returns to Idle only when
            // neither is Running.
            if (m_action_state != Action.State.Running
                && m_animation_state != Animation.State.Running)
            {
                m_animation_state = Animation.State.Idle;
                reset_animation();
            }
        }

        public void reset_states()
        {
            reset_action_state();
            reset_animation_state();
        }

        public Microsoft.Xna.Framework.Vector3 get_move_direction()
        {
            return m_move_direction;
        }

        public float get_move_direction_x()
        {
            return m_move_direction.X;
        }

        public float get_move_direction_y()
        {
            return m_move_direction.Y;
        }

        public float get_move_direction_z()
        {
            return m_move_direction.Z;
        }

        public void reset_move_direction()
        {
            set_move_direction(0.0f, 0.0f, 0.0f);
        }

        public void set_move_direction(float x, float y, float z)
        {
            m_move_direction.X = x;
            m_move_direction.Y = y;
            m_move_direction.Z = z;
        }

        public void set_move_direction(Microsoft.Xna.Framework.Vector3 direction)
        {
            m_move_direction = direction;
        }

        public void set_move_direction_x(float x)
        {
            m_move_direction.X = x;
        }

        public void set_move_direction_y(float y)
        {
            m_move_direction.Y = y;
        }

        public void set_move_direction_z(float z)
        {
            m_move_direction.Z = z;
        }

        public float get_jump_height()
        {
            return BASE_JUMP_HEIGHT;
        }

        public Microsoft.Xna.Framework.Vector3 get_base_speed_modifier()
        {
            return m_base_speed_modifier;
        }

        public float get_base_speed_modifier_x()
        {
            return m_base_speed_modifier.X;
        }

        public float get_base_speed_modifier_y()
        {
            return m_base_speed_modifier.Y;
        }

        public float get_base_speed_modifier_z()
        {
            return m_base_speed_modifier.Z;
        }

        public void set_base_speed_modifier(float x, float y, float z)
        {
            m_base_speed_modifier.X = x;
            m_base_speed_modifier.Y = y;
            m_base_speed_modifier.Z = z;
        }

        public void set_base_speed_modifier(Microsoft.Xna.Framework.Vector3 base_speed_modifier)
        {
            m_base_speed_modifier = base_speed_modifier;
        }

        public void set_base_speed_modifier_x(float base_speed_modifier_x)
        {
            m_base_speed_modifier.X = base_speed_modifier_x;
        }

        public void set_base_speed_modifier_y(float base_speed_modifier_y)
        {
            m_base_speed_modifier.Y = base_speed_modifier_y;
        }

        public void set_base_speed_modifier_z(float base_speed_modifier_z)
        {
            m_base_speed_modifier.Z = base_speed_modifier_z;
        }

        public bool is_executing_action()
        {
            // Reflects the phase for the current frame, which update_actions promoted from the
            // requested next phase.
            return m_action_phase != Action.Phase.Idle;
        }

        public Action.State get_follow_up_combo_action_state()
        {
            return m_follow_up_combo_action_state;
        }

        public void set_follow_up_combo(float duration_after_action_series_finishes_execution, Action.State action_state)
        {
            // Opens the follow-up window, which update_actions counts down each frame.
            m_follow_up_combo_duration = duration_after_action_series_finishes_execution;
            m_follow_up_combo_action_state = action_state;
        }

        public void reset_follow_up_combo(int combo_index)
        {
            // Closes the window at once and sets the combo index through set_combo_index, which
            // clamps it.
            m_follow_up_combo_duration = 0.0f;
            set_combo_index(combo_index);
        }

        public bool can_follow_up_combo(int combo_index)
        {
            // Suppose increment_combo_index captured 2 and the window is still open. Then only
            // combo_index 3 is accepted, and 2 or 4 return false.
            return m_follow_up_combo_duration != 0.0f
                   && combo_index == m_follow_up_combo_index + 1;
        }

        public override bool is_entity()
        {
            return true;
        }
    }
}
