/*
 * Drives entity behaviour as chains of small step functions. Each Action.Function runs for one
 * frame's elapsed time and returns the function to call next, and Complete returns itself to mark
 * the end. An Info wraps one such chain with a duration, leftover frame time, a movement path,
 * collision and projectile settings, and the rules for when it may start, cancel another action,
 * or advance the entity's combo index. A Series queues Infos, inserts delay entries around them,
 * starts the head, and on each Update hands unused frame time to the next entry. The static part
 * keeps a list of Tangible/event pairs that are updated and drawn until their event reports done,
 * and it holds the concrete steps for movement, dashing, attacks, projectiles, jumping and an
 * attribute toggle.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion

namespace Windows_Game_2010_01_23
{
    public static class Action
    {
        #region Defaults
        public const Action.State DEFAULT_ACTION_STATE = Action.State.Idle;
        public const Action.Phase DEFAULT_ACTION_PHASE = Action.Phase.Idle;
        #endregion

        #region Definitions
        public enum State
        {
            Idle,
            Dying,
            Running,
            Dashing,
            Dashing2,
            DashStriking,
            Delaying,
            Countering,
            Jumping,
            Ducking,
            Shooting,
        }

        /// <summary>
        /// Phase gates chaining. Execute is set when an Info starts fresh, and Chain when it runs
        /// as a later entry of a series or while it keeps running. Idle is set when a series ends
        /// without having chained past its head.
        /// </summary>
        public enum Phase
        {
            Idle,
            Execute,
            Chain,
        }
        #endregion

        #region Members
        /// <summary>
        /// Set by initialize; shared by all callers since the class is static.
        /// </summary>
        private static ContentManager m_content_manager;

        /// <summary>
        /// Direction signs written into the entity's move direction components: y uses -1 for up
        /// and 1 for down, x uses -1 for left and 1 for right, z uses 1 for out and -1 for in, and
        /// 0 stops an axis. The movement steps compare against these exact values, so a release
        /// only stops an axis that still holds its own sign.
        /// </summary>
        private const float MOVE_UP = -1.0f;
        private const float MOVE_DOWN = 1.0f;
        private const float MOVE_LEFT = -1.0f;
        private const float MOVE_RIGHT = 1.0f;
        private const float MOVE_OUT = 1.0f;
        private const float MOVE_IN = -1.0f;
        private const float STOP = 0.0f;
        #endregion

        #region Universal Actions
        /// <summary>
        /// Terminal step: it returns a delegate to itself, so once an Info reaches it every later
        /// call keeps it there. Done checks compare the current delegate against a new Complete
        /// delegate. Delegate equality matches on method and target, so this static method always
        /// compares equal.
        /// </summary>
        public static Action.Function Complete( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            return new Action.Function( Complete );
        }

        /// <summary>
        /// Like Complete it returns itself, but it is not Complete. An Info parked here finishes
        /// only when its finite remaining duration reaches zero and HandleExecution swaps in
        /// Complete. With an infinite duration it never finishes on its own.
        /// </summary>
        private static Action.Function Incomplete( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            return new Action.Function( Incomplete );
        }
        #endregion

        #region Delegates
        /// <summary>
        /// One step of an action's state machine. It receives the entity, the input call state, the
        /// seconds to simulate and the owning Info, and acts on them. It returns the step to run on
        /// the next Update, so returning the same method keeps waiting.
        /// </summary>
        public delegate Action.Function Function( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action );

        /// <summary>
        /// One executable action step with its timing, gating, and attack or projectile data. Its
        /// fields are set through the accessors; execute then arms it, and Update is called once
        /// per frame until is_done_executing reports true.
        /// </summary>
        public class Info
        {
            #region Members
            private float m_beginning_delay;
            private float m_ending_delay;
            private float m_action_delay;
            /// <summary>
            /// m_duration is the configured length, which execute copies into m_remaining_duration.
            /// Positive infinity means the step runs until its function itself returns Complete.
            /// </summary>
            private Duration m_duration = new Duration(float.PositiveInfinity);
            /// <summary>
            /// m_action is the entry step restored by execute, while m_current_action holds the
            /// step returned by the most recent call.
            /// </summary>
            private Action.Function m_action;
            private Action.Function m_current_action;
            private Duration m_remaining_duration = new Duration(float.PositiveInfinity);
            /// <summary>
            /// Seconds of the last frame left over after the remaining duration ran out; Series
            /// passes them to the next queued Info.
            /// </summary>
            private float m_remaining_elapsed_time;
            private float m_distance;
            private Direction.Handler m_face_direction_handler;
            /// <summary>
            /// Computed in execute from the handler and applied to the entity only on the first,
            /// non-chained Update.
            /// </summary>
            private Vector3 m_face_direction = Vector3.Zero;
            private IMovementPath m_movement_path = new MovementPath();
            private AudioCue.Collection m_audio_cues;
            /// <summary>
            /// Call state captured by execute and passed to every step call.
            /// </summary>
            private Control.CallState m_call_state;
            private Action.State m_action_state;
            private Animation.State m_animation_state;
            /// <summary>
            /// Multiplies entity speed in dash and attack movement; the setter stores its absolute
            /// value.
            /// </summary>
            private float m_speed_ratio_modifier = 1.0f;

            /// <summary>
            /// Hitbox for attacks and projectiles. Setup moves it by the collision offsets before
            /// handing it to the entity or the projectile.
            /// </summary>
            private CollisionVolume m_collision_volume = new CollisionVolume();
            private float m_collision_planar_distance_offset;
            private float m_collision_height_offset;

            /// <summary>
            /// Projectile settings, read by setup_shoot_projectile to build and launch the spawned
            /// projectile.
            /// </summary>
            private Animation.Info m_projectile_animation_info;
            private Model3D m_projectile_model_3D;
            private float m_projectile_scale = 1.0f;
            private float m_projectile_distance_offset;
            private float m_projectile_height_offset;
            private IFunction m_projectile_speed = new ConstantFunction(0.0f);
            private float m_projectile_distance;
            private float m_projectile_duration;
            private Vector3 m_projectile_pivot_offset;
            private IMovementPath m_projectile_movement_path = new MovementPath();

            /// <summary>
            /// m_successfully_executed turns true the first time Update passes the gating checks,
            /// and it is cleared only when a later non-chained check fails. Once
            /// m_is_continuing_action_series is set, Update skips those checks and uses the Chain
            /// phase.
            /// </summary>
            private bool m_successfully_executed;
            private bool m_is_continuing_action_series;

            /// <summary>
            /// States the entity may be in for this step to start; the constructors add Idle.
            /// </summary>
            private List<Action.State> m_action_states_executable_from = new List<Action.State>();
            /// <summary>
            /// -1 means the step takes no part in combos: the combo index check passes, and no
            /// combo reset or increment happens. Values of 0 and above tie the step to a position
            /// of the entity's combo counter.
            /// </summary>
            private int m_combo_index = -1;
            /// <summary>
            /// States this step may interrupt. If the entity is in one of them, is_executable
            /// returns true regardless of the other rules, and starting cancels the entity's
            /// current actions.
            /// </summary>
            private List<Action.State> m_cancelable_action_states = new List<Action.State>();
            #endregion

            #region Constructors
            /// <summary>
            /// Used by subclasses. The step function is bound to this instance's virtual Setup, so
            /// a subclass override becomes both the entry step and the current step.
            /// </summary>
            protected Info( Action.State action_state, Animation.State animation_state )
            {
                m_action = new Action.Function( this.Setup );
                m_action_state = action_state;
                m_current_action = new Action.Function( this.Setup );
                m_animation_state = animation_state;

                this.add_action_state_executable_from( Action.State.Idle );
            }

            /// <summary>
            /// Builds an Info around an explicit step function; the entry step and current step
            /// start as the same delegate.
            /// </summary>
            public Info( Action.Function action, Action.State action_state, Animation.State animation_state )
            {
                m_action = action;
                m_action_state = action_state;
                m_current_action = action;
                m_animation_state = animation_state;

                this.add_action_state_executable_from( Action.State.Idle );
            }
            #endregion

            #region Update
            /// <summary>
            /// Per-frame driver. It first gates the step and returns early if the step may not run.
            /// On the first accepted frame it sets the entity phase, facing, movement path, action
            /// and animation states, plays audio and resets the follow-up combo. It then runs the
            /// step for this frame's time. While the step is not yet Complete, it marks the next
            /// phase as Chain and, on a fresh combo start, advances the entity's combo index.
            /// </summary>
            public void Update( float elapsed_time, Entity entity )
            {
                if( ! this.HandleExecutableConditions(entity) )
                    return;

                bool isFirstTimeExecuting = false;
                // This block runs once per run, because SetSuccessfullyExecuted flips the flag
                // that guards it; only a later failed gate clears that flag again.
                if( ! this.has_successfully_executed() )
                {
                    if( this.is_continuing_action_series() )
                    {
                        entity.set_current_action_phase( Action.Phase.Chain );
                    }
                    else
                    {
                        isFirstTimeExecuting = true;
                        entity.set_current_action_phase( Action.Phase.Execute );
                        // Only a fresh start turns the entity; a chained entry keeps the facing
                        // left by the previous entry.
                        SetFaceDirection( entity );
                    }

                    // The path is built from the entity's facing after SetFaceDirection, so
                    // movement follows the newly applied direction.
                    m_movement_path.setup_movement_path( entity.get_face_direction(), entity.get_up_direction() );
                    SetSuccessfullyExecuted( entity );

                    if( m_audio_cues != null )
                        foreach( AudioCue audio in m_audio_cues )
                            audio.play();

                    // Chained entries skip this, so only the step that opens a run calls the
                    // entity's follow-up combo reset for this step's index.
                    if( !this.is_continuing_action_series() && m_combo_index >= 0 )
                        entity.reset_follow_up_combo( m_combo_index );
                }

                this.HandleExecution( elapsed_time, entity );
                
                // A new Complete delegate compares equal to a stored Complete delegate because
                // delegate equality matches method and target, so this test means "not finished".
                if( m_current_action != new Action.Function( Action.Complete ) )
                {
                    entity.set_next_action_phase( Action.Phase.Chain );

                    // The entity combo index advances only on the first frame of a fresh combo
                    // step. IsExecutableOnComboIndex relies on this and expects m_combo_index + 1
                    // once the step has executed.
                    if( isFirstTimeExecuting && m_combo_index >= 0 )
                        entity.increment_combo_index();
                }
            }

            /// <summary>
            /// Builds a separate Info. Duration values are copied into the new Duration objects,
            /// the movement paths and collision volume go through their own copy methods, and most
            /// other references are assigned as they are. Both state lists are shared with the
            /// source, so adding states to either affects both. The executed and continuing flags
            /// are not copied and start false.
            /// </summary>
            public Action.Info copy()
            {
                Action.Info copied_action_info = new Action.Info( m_action, m_action_state, m_animation_state );

                copied_action_info.m_beginning_delay = m_beginning_delay;
                copied_action_info.m_ending_delay = m_ending_delay;
                copied_action_info.m_action_delay = m_action_delay;
                copied_action_info.m_current_action = m_current_action;
                copied_action_info.m_duration.Value = m_duration.Value;
                copied_action_info.m_remaining_duration.Value = m_remaining_duration.Value;
                copied_action_info.m_remaining_elapsed_time = m_remaining_elapsed_time;
                copied_action_info.m_distance = m_distance;
                copied_action_info.m_face_direction_handler = m_face_direction_handler;
                copied_action_info.m_face_direction = m_face_direction;
                copied_action_info.m_movement_path = m_movement_path.copy();
                copied_action_info.m_audio_cues = m_audio_cues;
                copied_action_info.m_call_state = m_call_state;
                copied_action_info.m_speed_ratio_modifier = m_speed_ratio_modifier;

                copied_action_info.m_collision_volume = m_collision_volume.copy();
                copied_action_info.m_collision_planar_distance_offset = m_collision_planar_distance_offset;
                copied_action_info.m_collision_height_offset = m_collision_height_offset;

                copied_action_info.m_projectile_animation_info = m_projectile_animation_info;
                copied_action_info.m_projectile_model_3D = m_projectile_model_3D;
                copied_action_info.m_projectile_scale = m_projectile_scale;
                copied_action_info.m_projectile_distance_offset = m_projectile_distance_offset;
                copied_action_info.m_projectile_height_offset = m_projectile_height_offset;
                copied_action_info.m_projectile_speed = m_projectile_speed;
                copied_action_info.m_projectile_distance = m_projectile_distance;
                copied_action_info.m_projectile_duration = m_projectile_duration;
                copied_action_info.m_projectile_pivot_offset = m_projectile_pivot_offset;
                copied_action_info.m_projectile_movement_path = m_projectile_movement_path.copy();

                copied_action_info.m_action_states_executable_from = m_action_states_executable_from;
                copied_action_info.m_combo_index = m_combo_index;
                copied_action_info.m_cancelable_action_states = m_cancelable_action_states;

                return copied_action_info;
            }
            #endregion

            #region Setup
            /// <summary>
            /// Entry step for instances made with the protected constructor. Subclasses must
            /// override it, because the base version throws NotImplementedException on the first
            /// Update.
            /// </summary>
            protected virtual Action.Function Setup( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
            {
                throw new System.NotImplementedException( "Method is not implemented. This class should be abstract." );
            }

            protected void set_action_state( Action.State action_state )
            {
                m_action_state = action_state;
            }
            #endregion

            #region Execution
            /// <summary>
            /// Returns whether the step may run this frame. Chained entries always pass. Otherwise
            /// a failing is_executable clears the executed flag and blocks the frame. A passing
            /// check on a step that has not yet started, and that either interrupts a cancelable
            /// state or is a combo step past index 0, first cancels the entity's actions in its
            /// current state. It also clears the entity's damaging volume and sets the entity combo
            /// index to this step's.
            /// </summary>
            private bool HandleExecutableConditions( Entity entity )
            {
                if( ! this.is_continuing_action_series() )
                {
                    if( this.is_executable(entity) )
                    {
                        if( ! this.has_successfully_executed() && 
                            (this.IsInCancelableActionState(entity) || m_combo_index > 0) )
                        {
                            entity.cancel_actions( entity.get_action_state() );
                            entity.clear_damaging_volume();
                            entity.set_combo_index( m_combo_index );
                        }
                    }
                    else
                    {
                        m_successfully_executed = false;
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Runs the step for at most the remaining duration. Infinite durations simply pass the
            /// full frame time. For finite ones: if more remains than the frame, it runs with the
            /// frame time and subtracts it. If nothing remains, it skips the call and records the
            /// whole frame as leftover. Otherwise it runs only the remainder and saves the rest.
            /// Example: 0.05 s left in a 0.12 s frame stores 0.07 s of leftover, runs the step with
            /// 0.05 and zeroes the remainder.
            /// </summary>
            private void HandleExecution( float elapsed_time, Entity entity )
            {
                if( m_remaining_duration.is_infinite() )
                {
                    m_current_action = m_current_action( entity, m_call_state, elapsed_time, this );
                }
                else
                {
                    if( m_remaining_duration.Value > elapsed_time )
                    {
                        m_current_action = m_current_action( entity, m_call_state, elapsed_time, this );
                        m_remaining_duration.Value -= elapsed_time;
                    }
                    else if( m_remaining_duration.Value <= 0 )
                    {
                        m_remaining_elapsed_time = elapsed_time;
                    }
                    else
                    {
                        m_remaining_elapsed_time = elapsed_time - m_remaining_duration.Value;
                        elapsed_time = m_remaining_duration.Value;
                        m_current_action = m_current_action( entity, m_call_state, elapsed_time, this );
                        m_remaining_duration.Value = 0.0f;
                    }
                }

                // Positive infinity never passes this test, so infinite steps end only by
                // returning Complete themselves.
                if( m_remaining_duration.Value <= 0 )
                    m_current_action = new Action.Function( Action.Complete );
            }

            private bool IsInCancelableActionState( Entity entity )
            {
                foreach( Action.State action_state in m_cancelable_action_states )
                    if( action_state == entity.get_action_state() )
                        return true;

                return false;
            }

            /// <summary>
            /// Operator precedence groups this as (state allowed and phase allowed and combo index
            /// matches) or a follow-up combo is open. The follow-up path bypasses the phase and
            /// index checks.
            /// </summary>
            private bool IsProperlyExecutable( Entity entity )
            {
                return this.IsExecutableFromActionState( entity.get_action_state() ) && 
                       this.IsExecutableInActionPhase( entity.get_action_phase() ) && 
                       this.IsExecutableOnComboIndex( entity.get_combo_index() ) 
                       ||
                       this.CanFollowUpCombo( entity );
            }

            /// <summary>
            /// After the first accepted frame the check always passes, so a running step is not
            /// blocked by the state it set on the entity itself.
            /// </summary>
            private bool IsExecutableFromActionState( Action.State action_state )
            {
                if( has_successfully_executed() )
                    return true;

                foreach( Action.State exeFromActionState in m_action_states_executable_from )
                    if( exeFromActionState == action_state )
                        return true;

                return false;
            }

            /// <summary>
            /// Before starting, a non-combo step or combo step 0 may start from the Idle or Chain
            /// phase but not during Execute, while a later combo step needs Chain. Once the step
            /// has executed, any phase passes.
            /// </summary>
            private bool IsExecutableInActionPhase( Action.Phase action_phase )
            {
                if( has_successfully_executed() )
                    return true;
                else if( m_combo_index <= 0 )
                    switch( action_phase )
                    {
                        case Action.Phase.Idle:
                        case Action.Phase.Chain:
                            break;
                        default:
                            return false;
                    }
                else if( action_phase != Action.Phase.Chain )
                    return false;

                return true;
            }

            /// <summary>
            /// -1 skips the check. Before starting, the entity combo index must equal this step's
            /// index. After starting it must be one higher, because Update increments the entity
            /// index on the first frame. Example: step 2 starts at entity index 2, then expects 3
            /// on later frames.
            /// </summary>
            private bool IsExecutableOnComboIndex( int combo_index )
            {
                if( m_combo_index < 0 )
                    return true;
                else if( this.has_successfully_executed() )
                {
                    if( ( m_combo_index + 1 ) != combo_index )
                        return false;
                }
                else if( m_combo_index != combo_index )
                    return false;

                return true;
            }

            /// <summary>
            /// Allowed when the entity reports an open follow-up window for this step's combo
            /// index, and the action state recorded with that window is one this step may start
            /// from.
            /// </summary>
            private bool CanFollowUpCombo( Entity entity )
            {
                return entity.can_follow_up_combo( m_combo_index ) && this.IsExecutableFromActionState( entity.get_follow_up_combo_action_state() );
            }

            /// <summary>
            /// Interrupting a cancelable state is enough on its own; otherwise the full state,
            /// phase and combo checks apply.
            /// </summary>
            public bool is_executable( Entity entity )
            {
                return this.IsInCancelableActionState( entity ) || this.IsProperlyExecutable( entity );
            }

            /// <summary>
            /// Arms the step for a new run. It restores the entry step, stores the call state and
            /// refills the remaining duration. When a handler exists, it computes the facing from
            /// the entity's current position and facing. The executed flag is not cleared here.
            /// </summary>
            public void execute( Entity entity, Control.CallState call_state )
            {
                m_current_action = m_action;
                m_call_state = call_state;
                m_remaining_duration.Value = m_duration.Value;

                if( m_face_direction_handler != null )
                    m_face_direction = m_face_direction_handler( entity.get_position(), entity.get_face_direction() );
            }

            public Animation.State get_animation_state()
            {
                return m_animation_state;
            }

            public float get_distance()
            {
                return m_distance;
            }

            public void set_distance( float distance )
            {
                m_distance = distance;
            }

            public Direction.Handler get_face_direction_handler()
            {
                return m_face_direction_handler;
            }

            public void set_face_direction_handler( Direction.Handler direction_handler )
            {
                m_face_direction_handler = direction_handler;
            }

            /// <summary>
            /// Applies the direction computed in execute; without a handler the entity keeps its
            /// facing.
            /// </summary>
            private void SetFaceDirection( Entity entity )
            {
                if( m_face_direction_handler != null )
                    entity.set_face_direction( m_face_direction );
            }

            /// <summary>
            /// Sets the flag first, then pushes this step's action and animation states onto the
            /// entity.
            /// </summary>
            private void SetSuccessfullyExecuted( Entity entity )
            {
                m_successfully_executed = true;
                entity.set_action_state( m_action_state );
                entity.set_animation_state( m_animation_state );
            }

            public IMovementPath get_movement_path()
            {
                return m_movement_path;
            }

            public void set_movement_path( IMovementPath movement_path)
            {
                m_movement_path = movement_path;
            }

            public void set_action( Action.Function action )
            {
                m_action = action;
            }

            public float get_duration()
            {
                return m_duration.Value;
            }

            public void set_duration( float duration )
            {
                m_duration.Value = duration;
            }

            public float get_remaining_duration()
            {
                return m_remaining_duration.Value;
            }

            public void set_remaining_duration( float remaining_duration )
            {
                m_remaining_duration.Value = remaining_duration;
            }

            public bool has_successfully_executed()
            {
                return m_successfully_executed;
            }

            public bool is_continuing_action_series()
            {
                return m_is_continuing_action_series;
            }

            public void set_as_continuing_action_series()
            {
                m_is_continuing_action_series = true;
            }

            public float get_beginning_delay()
            {
                return m_beginning_delay;
            }

            public void set_beginning_delay( float seconds )
            {
                m_beginning_delay = seconds;
            }

            public float get_ending_delay()
            {
                return m_ending_delay;
            }

            public void set_ending_delay( float seconds )
            {
                m_ending_delay = seconds;
            }

            public float get_action_delay()
            {
                return m_action_delay;
            }

            public void set_action_delay( float seconds )
            {
                m_action_delay = seconds;
            }

            public Action.State get_entity_action_change_state()
            {
                return m_action_state;
            }

            public Animation.State get_entity_animation_change_state()
            {
                return m_animation_state;
            }

            public float get_speed_ratio_modifier()
            {
                return m_speed_ratio_modifier;
            }

            public void set_speed_ratio_modifier( float speed_ratio_modifier )
            {
                // Negative ratios become positive, so -1.5 is stored as 1.5 and the per-frame
                // distance computed from it is never negative.
                m_speed_ratio_modifier = Math.Abs( speed_ratio_modifier );
            }

            /// <summary>
            /// The collection is created on first use, so Infos without sound keep it null and
            /// Update skips audio.
            /// </summary>
            public void add_audio( AudioCue audio )
            {
                if( m_audio_cues == null )
                    m_audio_cues = new AudioCue.Collection();

                m_audio_cues.Add( audio );
            }

            public CollisionVolume get_collision_volume()
            {
                return m_collision_volume;
            }

            public void set_collision_volume( CollisionVolume collision_volume )
            {
                m_collision_volume = collision_volume;
            }

            public void add_collision_solid( CollisionSolid solid )
            {
                m_collision_volume.add( solid );
            }

            public float get_collision_planar_distance_offset()
            {
                return m_collision_planar_distance_offset;
            }

            public void set_collision_planar_distance_offset( float distance )
            {
                m_collision_planar_distance_offset = distance;
            }

            
            public float get_collision_height_offset()
            {
                return m_collision_height_offset;
            }

            public void set_collision_height_offset( float height )
            {
                m_collision_height_offset = height;
            }

            public Animation.Info get_projectile_animation_info()
            {
                return m_projectile_animation_info;
            }

            public void set_projectile_animation_info( Animation.Info animation_info )
            {
                m_projectile_animation_info = animation_info;
            }

            public Model3D get_projectile_model_3D()
            {
                return m_projectile_model_3D;
            }

            public void set_projectile_model_3D( Model3D model_3D )
            {
                m_projectile_model_3D = model_3D;
            }

            public float get_projectile_scale()
            {
                return m_projectile_scale;
            }

            public void set_projectile_scale( float scale )
            {
                m_projectile_scale = scale;
            }

            public float get_projectile_planar_distance_offset()
            {
                return m_projectile_distance_offset;
            }

            public void set_projectile_planar_distance_offset( float offset )
            {
                m_projectile_distance_offset = offset;
            }

            public float get_projectile_height_offset()
            {
                return m_projectile_height_offset;
            }

            public void set_projectile_height_offset( float offset )
            {
                m_projectile_height_offset = offset;
            }

            public IFunction get_projectile_speed()
            {
                return m_projectile_speed;
            }

            /// <summary>
            /// A fixed speed is wrapped in a ConstantFunction, so the projectile always receives an
            /// IFunction.
            /// </summary>
            public void set_projectile_speed( float speed )
            {
                m_projectile_speed = new ConstantFunction( speed );
            }

            public void set_projectile_speed( IFunction speed )
            {
                m_projectile_speed = speed;
            }

            public float get_projectile_distance()
            {
                return m_projectile_distance;
            }

            public void set_projectile_distance( float distance )
            {
                m_projectile_distance = distance;
            }

            public float get_projectile_duration()
            {
                return m_projectile_duration;
            }

            public void set_projectile_duration( float duration )
            {
                m_projectile_duration = duration;
            }

            public Vector3 get_projectile_pivot_offset()
            {
                return m_projectile_pivot_offset;
            }

            public void set_projectile_pivot_offset( Vector3 position_offset )
            {
                m_projectile_pivot_offset = position_offset;
            }

            public IMovementPath get_projectile_movement_path()
            {
                return m_projectile_movement_path;
            }

            public void set_projectile_movement_path( IMovementPath movement_path )
            {
                m_projectile_movement_path = movement_path;
            }

            /// <summary>
            /// Leftover time is reported only after the step completes. Before that it is 0, so
            /// Series carries nothing forward from an unfinished step.
            /// </summary>
            public float get_remaining_elapsed_time()
            {
                if( this.is_done_executing() )
                    return m_remaining_elapsed_time;

                return 0;
            }

            /// <summary>
            /// Same delegate equality test as in Update.
            /// </summary>
            public bool is_done_executing()
            {
                return m_current_action == new Action.Function( Action.Complete );
            }

            /// <summary>
            /// Duplicates are ignored, so each state appears once.
            /// </summary>
            public void add_action_state_executable_from( Action.State action_state )
            {
                if( ! m_action_states_executable_from.Contains( action_state ) )
                    m_action_states_executable_from.Add( action_state );
            }

            public void add_cancelable_action_state( Action.State action_state )
            {
                if( ! m_cancelable_action_states.Contains( action_state ) )
                    m_cancelable_action_states.Add( action_state );
            }

            /// <summary>
            /// Assigns the source's list references rather than copies, so the two Infos share
            /// their executable and cancelable state lists afterwards.
            /// </summary>
            public void copy_executable_cancelable_states_and_combo_index( Action.Info source_action_info )
            {
                m_action_states_executable_from = source_action_info.m_action_states_executable_from;
                m_cancelable_action_states = source_action_info.m_cancelable_action_states;
                m_combo_index = source_action_info.m_combo_index;
            }

            public Action.State get_action_state()
            {
                return m_action_state;
            }

            public int get_combo_index()
            {
                return m_combo_index;
            }

            public void set_combo_index( int index )
            {
                m_combo_index = index;
            }
            #endregion
        }

        /// <summary>
        /// Ordered run of Infos. add builds the definition list, and execute expands it into a work
        /// queue with delay entries and arms the head. Update is called each frame to advance the
        /// head and carry leftover time into the next entry until the queue empties.
        /// </summary>
        public class Series
        {
            #region Collections
            public class Collection : OrderedList<Action.Series>
            {
                /// <summary>
                /// Sorts series by the combo index of their current queue head, highest first;
                /// series with no head are placed first.
                /// </summary>
                public void sort_by_combo_index()
                {
                    this.Sort( this.compare_combo_index );
                }

                /// <summary>
                /// Reads the head of each work queue, not the first defined action, so a series
                /// with an empty queue compares as having no head.
                /// </summary>
                private int compare_combo_index( Action.Series a, Action.Series b )
                {
                    Action.Info a_info = a.get_first_action();
                    Action.Info b_info = b.get_first_action();

                    if( a_info == null && b_info == null )
                        return 0;
                    else if( a_info == null )
                        return -1;
                    else if( b_info == null )
                        return 1;

                    return this.compare_combo_index( a_info, b_info );
                }

                /// <summary>
                /// A larger combo index returns -1 and so comes first. Equal indexes fall back to
                /// the difference of hash codes, and only identical hashes give 0.
                /// </summary>
                private int compare_combo_index( Action.Info a, Action.Info b )
                {
                    float comparison = a.get_combo_index() - b.get_combo_index();
                    if( comparison > 0 )
                        return -1;
                    else if( comparison < 0 )
                        return 1;

                    comparison = a.GetHashCode() - b.GetHashCode();
                    if( comparison > 0 )
                        return -1;
                    else if( comparison < 0 )
                        return 1;

                    return 0;
                }
            }
            #endregion

            #region Members
            /// <summary>
            /// m_actions is the definition list; m_current_actions is the work queue rebuilt by
            /// execute, whose head is the running entry.
            /// </summary>
            private List<Action.Info> m_actions;
            private List<Action.Info> m_current_actions;
            private Control.CallState m_call_state;
            /// <summary>
            /// Seconds of follow-up combo window to open after the series finishes; 0 opens none.
            /// </summary>
            private float m_follow_up_combo_duration;

            /// <summary>
            /// Starts true and is cleared when the series chains past its head. After that, later
            /// completions of this object skip the Idle phase reset.
            /// </summary>
            private bool m_is_first_time_executing = true;
            #endregion

            #region Constructors
            public Series()
            {
                m_actions = new List<Action.Info>();
                m_current_actions = new List<Action.Info>();
                m_call_state = Control.CallState.NEW;
            }
            #endregion

            #region Update
            /// <summary>
            /// Updates only the queue head with this frame's seconds, and drops the whole queue if
            /// the head could not run. Each time the head finishes, it is removed and the next
            /// entry is armed, marked as chained and updated with the leftover time, so a long
            /// frame can finish several short entries. Example: a 0.1 s frame that finishes an
            /// entry with 0.03 s left gives the next one 0.07 s. When the last entry finishes, the
            /// entity states are reset and a follow-up combo window may open.
            /// </summary>
            public void Update( GameTime game_time, Entity entity )
            {
                if( m_current_actions.Count > 0 )
                {
                    Action.Info action = m_current_actions[ 0 ];
                    action.Update( (float)game_time.ElapsedGameTime.TotalSeconds, entity );

                    bool entityHasSuccessfullyExecuted = action.has_successfully_executed();
                    if( ! entityHasSuccessfullyExecuted )
                    {
                        this.HandleActionExecutionFailure( entity );
                        return;
                    }

                    // The loop repeats while the newly updated entry has also finished within the
                    // leftover time.
                    while( action.is_done_executing() )
                    {
                        m_current_actions.Remove( action );

                        if( m_current_actions.Count > 0 )
                        {
                            float remainingElaspedTime = action.get_remaining_elapsed_time();

                            action = m_current_actions[ 0 ];
                            action.execute( entity, m_call_state );
                            action.set_as_continuing_action_series();

                            if( remainingElaspedTime >= 0 )
                                action.Update( remainingElaspedTime, entity );
                        }
                        else
                        {
                            if( entityHasSuccessfullyExecuted )
                            {
                                entity.reset_states();

                                if( m_is_first_time_executing )
                                    entity.set_current_action_phase( Action.Phase.Idle );

                                // A zero duration breaks out without opening a window. Otherwise
                                // the entity gets a window of that many seconds, keyed to the last
                                // entry's action state.
                                if( m_follow_up_combo_duration == 0 )
                                    break;
                                else
                                    entity.set_follow_up_combo( m_follow_up_combo_duration, action.get_entity_action_change_state() );
                            }
                            else
                            {
                                this.HandleActionExecutionFailure( entity );
                            }

                            return;
                        }

                        m_is_first_time_executing = false;
                    }
                }
            }

            /// <summary>
            /// Failure handling only empties the work queue; the entity's states are left as they
            /// are.
            /// </summary>
            private void HandleActionExecutionFailure( Entity entity )
            {
                m_current_actions.Clear();
            }
            #endregion

            #region Functions
            public void add( Action.Info action )
            {
                m_actions.Add( action );
            }

            /// <summary>
            /// Copies the call state and follow-up duration, and copies each Info in both lists.
            /// The copied queue holds fresh copies rather than the definition entries, and the
            /// first-time flag starts true again.
            /// </summary>
            public Action.Series copy()
            {
                Action.Series copy = new Action.Series();
                copy.m_call_state = m_call_state;
                copy.m_follow_up_combo_duration = m_follow_up_combo_duration;

                foreach( Action.Info action in m_actions )
                    copy.m_actions.Add( action.copy() );

                foreach( Action.Info action in m_current_actions )
                    copy.m_current_actions.Add( action.copy() );

                return copy;
            }

            /// <summary>
            /// Rebuilds the queue from the definitions. Each action may get a leading and a
            /// trailing delay entry, both running the delay step for their configured seconds. Only
            /// the head is armed here; Update arms later entries when it reaches them. Example: a
            /// beginning delay of 0.2 and an ending delay of 0.1 on one action give three entries:
            /// a 0.2 s delay, the action, then a 0.1 s delay.
            /// </summary>
            public void execute( Entity entity, Control.CallState call_state )
            {
                m_call_state = call_state;
                m_current_actions.Clear();

                for( int i = 0; i < m_actions.Count; ++i )
                {
                    Action.Info action = m_actions[ i ];
                    float beginningDelay = action.get_beginning_delay();

                    if( beginningDelay > 0 )
                    {
                        // The leading delay takes over the action's gating, combo index and facing
                        // handler. It runs before the action, so at the head of the queue it is
                        // the entry that faces the start checks and turns the entity, and the
                        // action then runs as a chained entry.
                        Action.Info delayedAction = new Action.Info( Action.delay, action.get_entity_action_change_state(),
                                                                     Animation.State.Delaying );
                        delayedAction.set_duration( beginningDelay );
                        delayedAction.copy_executable_cancelable_states_and_combo_index( action );

                        if( action.get_face_direction_handler() != null )
                            delayedAction.set_face_direction_handler( action.get_face_direction_handler() );

                        m_current_actions.Add( delayedAction );
                    }

                    // The stored definition object itself is queued, not a copy, so state left in
                    // it by an earlier run carries over, except what Info.execute resets.
                    m_current_actions.Add( action );

                    float endingDelay = action.get_ending_delay();

                    if( endingDelay > 0 )
                    {
                        // The trailing delay keeps the action's action and animation states, so
                        // the entity keeps them through the pause.
                        Action.Info endDelayedAction = new Action.Info( Action.delay, action.get_entity_action_change_state(),
                                                                        action.get_entity_animation_change_state() );
                        endDelayedAction.set_duration( endingDelay );
                        m_current_actions.Add( endDelayedAction );
                    }
                }

                if( m_current_actions.Count > 0 )
                    m_current_actions[ 0 ].execute( entity, call_state );
            }

            public void cancel()
            {
                m_current_actions.Clear();
            }

            /// <summary>
            /// Checks the first defined action, not any delay entry; an empty series is never
            /// executable.
            /// </summary>
            public bool is_executable( Entity entity )
            {
                if( m_actions.Count == 0 )
                    return false;

                return m_actions[ 0 ].is_executable( entity );
            }

            /// <summary>
            /// A queued head that has not yet passed its start checks does not count as executing.
            /// </summary>
            public bool is_executing()
            {
                return this.m_current_actions.Count > 0 && this.m_current_actions[ 0 ].has_successfully_executed();
            }

            public bool is_done_executing()
            {
                return this.m_current_actions.Count == 0;
            }

            public Action.Info get_current_executing_action()
            {
                if( this.is_executing() )
                    return this.m_current_actions[ 0 ];

                return null;
            }

            private Action.Info get_first_action()
            {
                if( this.m_current_actions.Count > 0 )
                    return this.m_current_actions[ 0 ];

                return null;
            }

            public float get_follow_up_combo_duration()
            {
                return m_follow_up_combo_duration;
            }

            public void set_follow_up_combo_duration( float duration_after_action_series_finishes_execution )
            {
                this.m_follow_up_combo_duration = duration_after_action_series_finishes_execution;
            }
            #endregion
        }

        public delegate bool Event( GameTime game_time, Tangible tangible );

        /// <summary>
        /// Pairs a Tangible with the event that updates it; process returns the event's result,
        /// where true means finished.
        /// </summary>
        private class Cause
        {
            #region Members
            public Tangible tangible;
            public Action.Event e;
            #endregion

            #region Constructors
            public Cause( Tangible tangible, Action.Event e )
            {
                this.tangible = tangible;
                this.e = e;
            }
            #endregion

            #region Functions
            public bool process( GameTime game_time )
            {
                return this.e( game_time, this.tangible );
            }
            #endregion
        }

        /// <summary>
        /// Shared by Draw and Update; entries stay until their event returns true.
        /// </summary>
        private static List<Action.Cause> causes = new List<Action.Cause>();
        #endregion

        #region Draw
        /// <summary>
        /// Draws the tangible of every cause still in the list.
        /// </summary>
        public static void Draw( Camera.Info camera, SpriteBatch sprite_batch )
        {
            foreach( Action.Cause cause in causes )
                cause.tangible.Draw( camera, sprite_batch );
        }
        #endregion

        #region Update
        /// <summary>
        /// Processes every cause once per frame and removes those that report done. Stepping i back
        /// after a removal keeps the element that shifted into this slot from being skipped.
        /// </summary>
        public static void Update( GameTime game_time )
        {
            for( int i = 0; i < causes.Count; ++i )
            {
                Action.Cause cause = causes[ i ];
                
                if( cause.process( game_time ) )
                {
                    causes.Remove( cause );
                    --i;
                }
            }
        }
        #endregion

        #region Process
        /// <summary>
        /// Event for projectiles: it advances the tangible one frame and reports it finished once
        /// it is no longer visible.
        /// </summary>
        public static bool process_projectile( GameTime game_time, Tangible tangible )
        {
            tangible.Update( game_time );
            return !tangible.is_visible();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Stores the content manager in the static field shared by all callers.
        /// </summary>
        public static void initialize( ContentManager content_manager )
        {
            m_content_manager = content_manager;
        }

        /// <summary>
        /// Replaces whatever the entity is doing with the given Info, then parks the caller on
        /// Incomplete, so the caller ends only when its own duration runs out.
        /// </summary>
        private static Action.Function cancel_and_execute( Entity entity, Action.Info action )
        {
            entity.cancel_actions();
            entity.execute_action( action );

            return new Action.Function( Action.Incomplete );
        }

        /// <summary>
        /// Counts down the Info's own action delay by each call's elapsed time and stays in this
        /// step while time remains. Example: a 0.2 s delay and a 0.05 s call leave 0.15 s. When the
        /// delay runs out, it clears the entity's damaging volume and completes.
        /// </summary>
        private static Action.Function delay_action_completion( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            float action_delay = action.get_action_delay();

            if( action_delay > elapsed_time )
            {
                action.set_action_delay( action_delay - elapsed_time );
                return new Action.Function( Action.delay_action_completion );
            }

            entity.clear_damaging_volume();
            return new Action.Function( Action.Complete );
        }

        /// <summary>
        /// Only NEW starts the wait; any other call state completes at once.
        /// </summary>
        public static Action.Function delay( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    return Action.setup_delay( entity, call_state, elapsed_time, action );
                default:
                    break;
            }

            return new Action.Function( Action.Complete );
        }

        /// <summary>
        /// Stops the entity's movement, then hands over to process_delay in the same call.
        /// </summary>
        public static Action.Function setup_delay( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            entity.reset_move_direction();
            return Action.process_delay( entity, call_state, elapsed_time, action );
        }

        /// <summary>
        /// Waits by returning itself; the surrounding Info's duration ends the delay.
        /// </summary>
        public static Action.Function process_delay( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            return new Action.Function( Action.process_delay );
        }
        #endregion

        #region Movement
        /// <summary>
        /// NEW sets the y direction to up. REPEAT sets it only when the y axis is stopped, so a
        /// held key takes the axis back after the opposite key releases it. RELEASE stops y only if
        /// it is still moving up, which leaves a pressed down key in effect, and it switches to the
        /// Idle animation once every axis is zero. The step completes after one call.
        /// </summary>
        public static Action.Function move_up( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    Action.move_up( entity, action );
                    break;
                case Control.CallState.REPEAT:
                    if( entity.get_move_direction_y() == Action.STOP )
                        Action.move_up( entity, action );
                    break;
                case Control.CallState.RELEASE:
                    if( entity.get_move_direction_y() == Action.MOVE_UP )
                        entity.set_move_direction_y( Action.STOP );

                    if( entity.get_move_direction() == Vector3.Zero )
                        entity.set_animation_state( Animation.State.Idle );

                    break;
            }

            return new Action.Function( Action.Complete );
        }

        private static void move_up( Entity entity, Action.Info action )
        {
            entity.set_move_direction_y( Action.MOVE_UP );
        }

        /// <summary>
        /// Same pattern as move_up, on the y axis with the down sign.
        /// </summary>
        public static Action.Function move_down( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    Action.move_down( entity, action );
                    break;
                case Control.CallState.REPEAT:
                    if( entity.get_move_direction_y() == Action.STOP )
                        Action.move_down( entity, action );
                    break;
                case Control.CallState.RELEASE:
                    if( entity.get_move_direction_y() == Action.MOVE_DOWN )
                        entity.set_move_direction_y( Action.STOP );

                    if( entity.get_move_direction() == Vector3.Zero )
                        entity.set_animation_state( Animation.State.Idle );

                    break;
            }

            return new Action.Function( Action.Complete );
        }

        private static void move_down( Entity entity, Action.Info action )
        {
            entity.set_move_direction_y( Action.MOVE_DOWN );
        }

        /// <summary>
        /// Same pattern as move_up, on the x axis with the left sign.
        /// </summary>
        public static Action.Function move_left( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    Action.move_left( entity, action );
                    break;
                case Control.CallState.REPEAT:
                    if( entity.get_move_direction_x() == Action.STOP )
                        Action.move_left( entity, action );
                    
                    break;
                case Control.CallState.RELEASE:
                    if( entity.get_move_direction_x() == Action.MOVE_LEFT )
                        entity.set_move_direction_x( Action.STOP );

                    if( entity.get_move_direction() == Vector3.Zero )
                        entity.set_animation_state( Animation.State.Idle );

                    break;
            }

            return new Action.Function( Action.Complete );
        }

        private static void move_left( Entity entity, Action.Info action )
        {
            entity.set_move_direction_x( Action.MOVE_LEFT );
        }

        /// <summary>
        /// Same pattern as move_up, on the x axis with the right sign.
        /// </summary>
        public static Action.Function move_right( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    Action.move_right( entity, action );
                    break;
                case Control.CallState.REPEAT:
                    if( entity.get_move_direction_x() == Action.STOP )
                        Action.move_right( entity, action );

                    break;
                case Control.CallState.RELEASE:
                    if( entity.get_move_direction_x() == Action.MOVE_RIGHT )
                        entity.set_move_direction_x( Action.STOP );

                    if( entity.get_move_direction() == Vector3.Zero )
                        entity.set_animation_state( Animation.State.Idle );

                    break;
            }

            return new Action.Function( Action.Complete );
        }

        private static void move_right( Entity entity, Action.Info action )
        {
            entity.set_move_direction_x( Action.MOVE_RIGHT );
        }

        /// <summary>
        /// Only NEW starts a dash; other call states complete immediately.
        /// </summary>
        public static Action.Function dash( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    return Action.setup_dash( entity, call_state, elapsed_time, action );
                default:
                    break;
            }

            return new Action.Function( Action.Complete );
        }

        /// <summary>
        /// Stops input-driven movement, then takes the first dash step within the same call.
        /// </summary>
        private static Action.Function setup_dash( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            entity.reset_move_direction();
            return Action.process_dash( entity, call_state, elapsed_time, action );
        }

        /// <summary>
        /// Moves along the Info's movement path by elapsed time times speed ratio times entity
        /// speed, and reduces the distance stored on the Info. When less than one frame's worth
        /// remains, it moves only the rest, zeroes the distance and completes. Example: 100 units
        /// left at speed 160 with ratio 1.5 in a 0.5 s frame gives 120, so it moves 100 and
        /// finishes.
        /// </summary>
        private static Action.Function process_dash( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            float remaining_distance = action.get_distance();
            float change_in_distance = ( elapsed_time * action.get_speed_ratio_modifier() * entity.get_attributes().get_speed() );
            
            if( remaining_distance >= change_in_distance )
            {
                entity.move( action.get_movement_path().get_next_move_vector( change_in_distance ) );
                action.set_distance( remaining_distance - change_in_distance );
            }
            else
            {
                change_in_distance = remaining_distance;
                entity.move( action.get_movement_path().get_next_move_vector( change_in_distance ) );
                action.set_distance( 0 );

                return new Action.Function( Action.Complete );
            }
            return new Action.Function( Action.process_dash );
        }
        #endregion

        #region Attack
        public static Action.Function attack( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    return Action.setup_attack( entity, call_state, elapsed_time, action );
                default:
                    break;
            }

            return new Action.Function( Action.Complete );
        }

        /// <summary>
        /// Builds the hitbox offset by scaling the planar collision offset along the entity's
        /// planar facing, using the height offset as z. It moves the Info's collision volume by
        /// that offset, makes the volume the entity's damaging volume, then takes the first
        /// movement step in the same call.
        /// </summary>
        private static Action.Function setup_attack( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            entity.reset_move_direction();

            Vector2 collisionPlanarDistanceOffset = action.get_collision_planar_distance_offset() * entity.get_planar_face_direction();
            Vector3 collisionPositionOffset = new Vector3( collisionPlanarDistanceOffset.X, 
                                                           collisionPlanarDistanceOffset.Y, 
                                                           action.get_collision_height_offset() );

            CollisionVolume collision_volume = action.get_collision_volume();
            collision_volume.move( collisionPositionOffset );
            entity.set_damaging_volume( collision_volume );
            
            return Action.process_attack( entity, call_state, elapsed_time, action );
        }

        /// <summary>
        /// Lunges the same way as process_dash. When the distance runs out and the action delay is
        /// positive, the hitbox stays active and the frame time left after covering the rest of the
        /// distance goes to delay_action_completion. Without a delay, it zeroes the distance,
        /// clears the hitbox and completes.
        /// </summary>
        private static Action.Function process_attack( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            float remaining_distance = action.get_distance();
            float change_in_distance = ( elapsed_time * action.get_speed_ratio_modifier() * entity.get_attributes().get_speed() );

            if( remaining_distance >= change_in_distance )
            {
                action.set_distance( remaining_distance - change_in_distance );
                Vector3 move_direction = action.get_movement_path().get_next_move_vector( change_in_distance );
                entity.move( move_direction );
            }
            else
            {
                change_in_distance = remaining_distance;
                Vector3 move_direction = action.get_movement_path().get_next_move_vector( change_in_distance );
                entity.move( move_direction );

                if( action.get_action_delay() > 0 )
                {
                    float speed = action.get_speed_ratio_modifier() * entity.get_attributes().get_speed();
                    // The time spent covering the last stretch is the distance divided by speed,
                    // and the rest of the frame counts toward the delay. Example: 20 units left at
                    // speed 160 in a 0.25 s frame take 0.125 s, leaving 0.125 s.
                    float additional_elapsed_time = elapsed_time - ( remaining_distance / speed );
                    return delay_action_completion( entity, call_state, additional_elapsed_time, action );
                }

                action.set_distance( 0 );

                entity.clear_damaging_volume();

                return new Action.Function( Action.Complete );
            }

            return new Action.Function( Action.process_attack );
        }
        #endregion

        #region Projectile
        public static Action.Function shoot_projectile( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    return Action.setup_shoot_projectile( entity, call_state, elapsed_time, action );
                default:
                    break;
            }

            return new Action.Function( Action.Complete );
        }

        /// <summary>
        /// Without a map nothing is spawned. With one, the projectile is built from the Info's
        /// projectile settings, placed in front of the entity, and given attributes built from the
        /// shooter's. Its hitbox is offset the same way as an attack's, and it is then queued for
        /// spawning. The step completes in the same call either way.
        /// </summary>
        private static Action.Function setup_shoot_projectile( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            IMap map = entity.get_map();

            if( map != null )
            {
                entity.reset_move_direction();

                // PROJECTILE STARTING POINT & DIRECTION:
                // first, find the front side of the entity
                Vector2 faceDirection = entity.get_planar_face_direction();
                Vector2 projectilePlanarDistanceOffset = action.get_projectile_planar_distance_offset() * faceDirection;
                Vector3 projectilePositionOffset = new Vector3( projectilePlanarDistanceOffset.X,
                                                                projectilePlanarDistanceOffset.Y,
                                                                action.get_projectile_height_offset() );

                // PROJECTILE ATTRIBUTES & GRAPHICS:
                Projectile projectile = new Projectile( null, action.get_projectile_model_3D() );

                // PROJECTILE ATTRIBUTES:
                // first, add a copy of the entity's attributes to the projectile
                projectile.set_attributes( new Attributes( entity.get_attributes() ) );
                // then read the projectile creator's action info properties into the projectile
                projectile.set_animation( action.get_projectile_animation_info() );
                projectile.set_pivot_offset( action.get_projectile_pivot_offset() );
                projectile.set_scale( action.get_projectile_scale() );
                // place the projectile at the entity, then move it to its starting point
                projectile.set_position( entity.get_position() );
                projectile.move( projectilePositionOffset );

                // PROJECTILE PROPERTIES:
                Vector3 faceDirectionIn3D = new Vector3( faceDirection, 0 );
                // The planar facing is lifted to 3D with a zero z component before it is handed to
                // the projectile.
                projectile.set_properties( faceDirectionIn3D, entity.get_up_direction(), action.get_projectile_movement_path(),
                                           action.get_projectile_duration(), action.get_projectile_distance(), action.get_projectile_speed() );

                // PROJECTILE COLLISION:
                // find the starting point of the collision volume
                Vector2 collisionPlanarDistanceOffset = action.get_collision_planar_distance_offset() * faceDirection;
                Vector3 collisionPositionOffset = new Vector3( collisionPlanarDistanceOffset.X,
                                                               collisionPlanarDistanceOffset.Y,
                                                               action.get_collision_height_offset() );
                
                CollisionVolume collision_volume = action.get_collision_volume();
                collision_volume.move( collisionPositionOffset );

                // could be use to ignore collision volumes of the entity that created this projectile
                collision_volume.log_ignored_collision_volume( entity.get_damagable_volume() );
                
                // set the modified/offset collision volume
                projectile.set_damaging_volume( collision_volume );
                // don't forget to set collision handler so that the projectile can avoid DAMAGING the entity that created it
                projectile.get_damaging_volume().set_collision_handler( CollisionHandler.projectile );

                // GENERATE PROJECTILE: 
                // finally, mark the projectile to spawn in the next update iteration
                String map_name = map.get_singleton_wrapped_map_name( entity );
                Vector2 local_map_position = map.get_local_map_position( entity );
                // Spawning is left to the map, keyed by the map name and the entity's local
                // position there.
                map.mark_to_spawn( projectile, map_name, local_map_position );
            }
            
            return new Action.Function( Action.Complete );
        }
        #endregion

        #region Jumping
        /// <summary>
        /// NEW points the z direction outward and checks for the apex in the same call; other call
        /// states complete at once.
        /// </summary>
        public static Action.Function jump( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    entity.set_move_direction_z( Action.MOVE_OUT );
                    return Action.process_jump( entity, call_state, elapsed_time, action );
                default:
                    break;
            }

            return new Action.Function( Action.Complete );
        }

        /// <summary>
        /// These steps only poll height and flip the z direction; the position itself changes
        /// elsewhere. At or above the jump height, the direction turns inward and the fall check
        /// runs in the same call.
        /// </summary>
        private static Action.Function process_jump( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            if( entity.get_position_z() >= entity.get_jump_height() )
            {
                entity.set_move_direction_z( Action.MOVE_IN );
                return Action.process_fall( entity, call_state, elapsed_time, action );
            }

            return new Action.Function( Action.process_jump );
        }

        /// <summary>
        /// On reaching z 0 or below, it clamps z to 0, clears all three move axes and completes;
        /// until then it keeps waiting.
        /// </summary>
        private static Action.Function process_fall( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            if( entity.get_position_z() <= 0 )
            {
                entity.set_position_z( 0 );
                entity.set_move_direction( 0, 0, 0 );
                return new Action.Function( Action.Complete );
            }

            return new Action.Function( Action.process_fall );
        }
        #endregion

        #region Frost Mode
        /// <summary>
        /// Toggles between two attribute sets on NEW, using infinite health as the marker of the
        /// boosted set. From finite health it switches to infinite health, strength 5 and speed
        /// 500; from infinite health it switches back to health 500, strength 1 and speed 160.
        /// Other call states do nothing, and the step completes in one call.
        /// </summary>
        public static Action.Function frost_mode( Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action )
        {
            switch( call_state )
            {
                case Control.CallState.NEW:
                    if( entity.get_attributes().get_health() != float.PositiveInfinity )
                    {
                        entity.get_attributes().set_health( float.PositiveInfinity );
                        entity.get_attributes().set_strength( 5 );
                        entity.get_attributes().set_speed( 500 );
                    }
                    else
                    {
                        entity.get_attributes().set_health( 500 );
                        entity.get_attributes().set_strength( 1 );
                        entity.get_attributes().set_speed( 160 );
                    }
                    break;
                case Control.CallState.REPEAT:
                    break;
                case Control.CallState.RELEASE:
                    break;
            }

            return new Action.Function( Action.Complete );
        }
        #endregion
    }
}
