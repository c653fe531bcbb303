/*
 * Runs per-frame behaviours as a chain of delegates. Each Function step does one frame of work and
 * returns the step to run next, and Complete marks the end by returning itself. Info holds a step
 * together with its state: movement path, speed curve, remaining distance and time limit.
 * Info.Update calls the current step once per frame, cuts it off when a finite duration runs out
 * and then calls the completion handler. The move steps turn a speed curve into per-frame
 * distances by differencing its integral.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public static class Task
    {
        /// <summary>
        /// Each step returns the step for the next frame: returning itself continues, and returning
        /// Complete finishes.
        /// </summary>
        public delegate Function Function(Tangible tangible, float elapsed_time, Info task);

        /// <summary>
        /// is_done_executing compares against this method, and returning itself keeps a finished
        /// task finished if it is called again.
        /// </summary>
        public static Function Complete(Tangible tangible, float elapsed_time, Info task)
        {
            return Complete;
        }

        /// <summary>
        /// Resets an entity's states and keeps running until the task's duration runs out; without
        /// a duration it finishes the same frame. Non-entities are left untouched.
        /// </summary>
        public static Function delay(Tangible tangible, float elapsed_time, Info task)
        {
            if (tangible.is_entity())
            {
                ((Entity)tangible).reset_states();
            }

            // With a finite duration, delay keeps returning itself and Info.Update ends it when
            // the time runs out.
            return float.IsPositiveInfinity(task.get_duration()) ? Complete : delay;
        }

        /// <summary>
        /// Gets this frame's step by taking the speed integral at the new total time minus the
        /// total stored last frame; totals of 30 then 40 give a step of 10. With 25 units left it
        /// moves 10 and keeps 15, and when only 5 remain it moves just those 5 and completes; zero
        /// or less completes without moving.
        /// </summary>
        public static Function move(Tangible tangible, float elapsed_time, Info task)
        {
            task.set_total_elapsed_time(elapsed_time + task.get_total_elapsed_time());

            float distance_to_travel = task.get_speed().GetIntegral(task.get_total_elapsed_time());

            float distance_traveled = task.get_previous_distance();
            // Stores the full cumulative total before subtracting, so next frame's difference is
            // taken against the integral and not against this frame's step.
            task.set_previous_distance(distance_to_travel);
            distance_to_travel -= distance_traveled;

            float distance = task.get_distance();
            if (distance > distance_to_travel)
            {
                Vector3 offset = task.get_movement_path().get_next_move_vector(distance_to_travel);
                tangible.move(offset);
                task.set_distance(distance - distance_to_travel);
                return move;
            }
            else if (distance > 0)
            {
                Vector3 offset = task.get_movement_path().get_next_move_vector(distance);
                tangible.move(offset);
            }

            return Complete;
        }

        /// <summary>
        /// Handles distance the same way as move, and after each step also turns the tangible to
        /// face along the path's current tangent.
        /// </summary>
        public static Function projectile_move(Tangible tangible, float elapsed_time, Info task)
        {
            task.set_total_elapsed_time(elapsed_time + task.get_total_elapsed_time());

            float distance_to_travel = task.get_speed().GetIntegral(task.get_total_elapsed_time());

            float distance_traveled = task.get_previous_distance();
            task.set_previous_distance(distance_to_travel);
            distance_to_travel -= distance_traveled;

            float distance = task.get_distance();
            if (distance > distance_to_travel)
            {
                Vector3 offset = task.get_movement_path().get_next_move_vector(distance_to_travel);
                tangible.move(offset);
                Vector3 tangent = task.get_movement_path().get_tangent();
                tangible.set_face_direction(tangent);
                task.set_distance(distance - distance_to_travel);
                return projectile_move;
            }
            else if (distance > 0)
            {
                Vector3 offset = task.get_movement_path().get_next_move_vector(distance);
                tangible.move(offset);
                Vector3 tangent = task.get_movement_path().get_tangent();
                tangible.set_face_direction(tangent);
            }

            return Complete;
        }

        public class Info
        {
            private Function m_task;
            private float m_distance;
            private float m_prev_distance;
            private float m_total_elapsed_time;
            
            /// <summary>
            /// Defaults kept by the one-argument constructor: a default path, zero speed and a
            /// completion handler that does nothing.
            /// </summary>
            private IMovementPath m_movement_path = new MovementPath();
            private Duration m_duration = new Duration();
            private IFunction m_speed = new ConstantFunction(0);
            private Function m_task_completion_handler = Complete;

            public Info(Function task)
            {
                m_task = task;
                m_duration.set_infinite();
            }

            public Info(Function task, Vector3 direction, Vector3 up_direction,
                        IMovementPath movement_path, float duration, float distance, IFunction speed)
            {
                m_task = task;
                direction = MathExt.get_normal(direction); // Directions are always normal.
                up_direction = MathExt.get_normal(up_direction); // Up directions are always normal.

                // Copies the path so this task's progress along it is its own, then orients the
                // copy along the normalized direction and up vector.
                m_movement_path = movement_path.copy();
                m_movement_path.setup_movement_path(direction, up_direction);

                // A negative duration means no time limit.
                if (duration >= 0)
                {
                    m_duration.Value = duration;
                }
                else
                {
                    m_duration.set_infinite();
                }

                m_distance = distance;

                m_speed = speed;
            }

            public Info(Function task, Vector3 direction, Vector3 up_direction,
                        IMovementPath movement_path, float duration, float distance, float speed)
                : this(task, direction, up_direction, movement_path, duration, distance, new ConstantFunction(speed))
            {
            }

            /// <summary>
            /// On the frame that uses up a finite duration, the step runs once more with only the
            /// time that was left and is then forced to Complete, whatever it returns. For example,
            /// 0.01 s left and a 0.016 s frame leaves -0.006, so the step gets 0.01 s. The
            /// completion handler runs, with zero elapsed time, on each Update that ends at
            /// Complete.
            /// </summary>
            public void Update(GameTime game_time, Tangible tangible)
            {
                float elapsed_time;
                if (m_duration.is_infinite())
                {
                    m_task = m_task(tangible, (float)game_time.ElapsedGameTime.TotalSeconds, this);
                }
                else if (m_duration.Value > 0)
                {
                    m_duration.Value -= (float)game_time.ElapsedGameTime.TotalSeconds;
                    if (m_duration.Value <= 0)
                    {
                        elapsed_time = (float)game_time.ElapsedGameTime.TotalSeconds + m_duration.Value;
                        m_task(tangible, elapsed_time, this);
                        m_task = Complete;
                    }
                    else
                    {
                        m_task = m_task(tangible, (float)game_time.ElapsedGameTime.TotalSeconds, this);
                    }
                }
                else
                {
                    // A duration already at zero ends the task without running its step.
                    m_task = Complete;
                }

                if (m_task == Complete)
                {
                    m_task_completion_handler(tangible, 0, this);
                }
            }

            public bool is_done_executing()
            {
                return m_task == Complete;
            }

            public IMovementPath get_movement_path()
            {
                return m_movement_path;
            }

            public float get_duration()
            {
                return m_duration.Value;
            }
            
            public void set_duration(float duration)
            {
                if (duration >= 0)
                {
                    m_duration.Value = duration;
                }
                else
                {
                    m_duration.set_infinite();
                }
            }

            public float get_total_elapsed_time()
            {
                return m_total_elapsed_time;
            }
            public void set_total_elapsed_time(float time)
            {
                m_total_elapsed_time = time;
            }

            public float get_previous_distance()
            {
                return m_prev_distance;
            }
            public void set_previous_distance(float distance)
            {
                m_prev_distance = distance;
            }

            public float get_distance()
            {
                return m_distance;
            }
            public void set_distance(float distance)
            {
                m_distance = distance;
            }

            public IFunction get_speed()
            {
                return m_speed;
            }
            public void set_speed(IFunction speed)
            {
                m_speed = speed;
            }

            public void set_task_completion_handler(Function task_handler)
            {
                m_task_completion_handler = task_handler;
            }

            public class Collection : List<Info> { } // Allow for easy Task.Info list name.
        }
    }
}
