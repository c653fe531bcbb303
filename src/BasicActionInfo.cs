/*
 * Gives an entity a damaging collision volume for as long as a timed action runs, and moves the
 * entity along a path over a set time. BasicActionInfo puts a copy of its damage-volume template
 * on the entity in Setup and clears it in Complete. Timed_MoveActionInfo builds on that: Setup
 * aims the path from the entity's facing, then Process advances it each step until the duration
 * runs out or the entity is dying. Process returns itself to keep running, and passes any time
 * past the end to Complete as remaining duration.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public abstract class BasicActionInfo : Action.Info
    {
        /// <summary>
        /// Template volume: each Setup gives the entity a copy of it, and Complete resets the
        /// ignored-volume log kept on this template.
        /// </summary>
        protected CollisionVolume mDamageVolume;

        protected BasicActionInfo(Enum actionState, Enum animationState) : base((Action.State)actionState, (Animation.State)animationState)
        {
            mDamageVolume = new CollisionVolume();
        }

        /// <summary>
        /// Replaces the template that later Setup calls copy; `new` hides the inherited member of
        /// the same name instead of overriding it.
        /// </summary>
        new public void set_damaging_volume(CollisionVolume damageVolume)
        {
            mDamageVolume = damageVolume;
        }

        /// <summary>
        /// Subclasses call this first and ignore its null result.
        /// </summary>
        protected override Action.Function Setup(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
        {
            apply_damaging_volume(entity);
            return null;
        }

        /// <summary>
        /// Stores the time left past the end, clears the entity's damaging volume and reports
        /// completion.
        /// </summary>
        protected virtual Action.Function Complete(Entity entity, Control.CallState call_state, float remaining_duration, Action.Info action)
        {
            set_remaining_duration(remaining_duration);
            this.mDamageVolume.reset_ignored_collision_volume();
            clear_damaging_volume(entity);
            return Action.Complete;
        }

        /// <summary>
        /// Virtual so a subclass can place the copy differently; Timed_RamActionInfo moves it
        /// forward.
        /// </summary>
        protected virtual void apply_damaging_volume(Entity entity)
        {
            CollisionVolume damaging_volume = this.mDamageVolume.copy();
            entity.set_damaging_volume(damaging_volume);
        }

        private void clear_damaging_volume(Entity entity)
        {
            entity.clear_damaging_volume();
        }
    }

    #region Timed_MoveActionInfo Action
    public class Timed_MoveActionInfo : BasicActionInfo
    {
        protected IFunction mSpeed;
        protected IFunction3 mMoveFunction;
        /// <summary>
        /// Accumulated shift of the path: moves made by others between steps, minus what the speed
        /// modifier removed from each step.
        /// </summary>
        protected Vector3 mPosOffset;
        /// <summary>
        /// Position this action last set, used to spot moves made by others.
        /// </summary>
        protected Vector3 mPrevPos;
        protected float mEndTime;
        protected float mTotalElapsedTime;


        public Timed_MoveActionInfo(IFunction3 moveFunction, IFunction speed, float timeDuration, Enum actionState, Enum animationState) : base(actionState, animationState)
        {
            mSpeed = speed;
            mMoveFunction = moveFunction;
            mPosOffset = Vector3.Zero;
            mEndTime = timeDuration;
            mTotalElapsedTime = 0;
        }

        public Timed_MoveActionInfo(float speed, float timeDuration, Enum actionState, Enum animationState) : this(new LinearFunction3(), new ConstantFunction(speed), timeDuration, actionState, animationState) { }

        protected override Action.Function Setup(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
        {
            base.Setup(entity, call_state, elapsed_time, action);
            entity.reset_move_direction();
            ResetData();

            mPrevPos = entity.get_position();

            this.mMoveFunction.StartPosition = entity.get_position();

            Vector3 face_direction = entity.get_face_direction();
            // Right-hand perpendicular in the plane: a facing of (1, 0, 0) gives (0, -1, 0).
            Vector3 right = new Vector3(face_direction.Y, -face_direction.X, 0);
            this.mMoveFunction.SetDirection(face_direction, right);

            // Runs the first step at once, with the same elapsed time.
            return Process(entity, call_state, elapsed_time, action);
        }
        protected virtual Action.Function Process(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
        {
            // A move made by others since the last step, such as a knock-back, shifts the whole
            // path, so the entity is not pulled back.
            Vector3 delta_pos = entity.get_position() - mPrevPos;
            mPosOffset += delta_pos;
            mTotalElapsedTime += elapsed_time;
            float remaining_duration = 0;

            // With mEndTime 0.4 and a total of 0.45, 0.05 is passed on and the total becomes
            // exactly 0.4, which the equality check below relies on.
            if (mTotalElapsedTime > mEndTime)
            {
                remaining_duration = mTotalElapsedTime - mEndTime;
                mTotalElapsedTime = mEndTime;
            }

            // The speed curve is scaled by the entity's speed attribute (160 for the Cyclop).
            float integrated_distance = mSpeed.GetIntegral(mTotalElapsedTime) * entity.get_attributes().get_speed();
            Vector3 new_position = mMoveFunction.GetPositionByX(integrated_distance) + mPosOffset;
            Vector3 displacement = new_position - entity.get_position();
            Vector3 new_velocity = entity.get_base_speed_modifier();
            // Component-wise: a step of (4, 2, 0) with a modifier of (0.5, 1, 1) becomes (2, 2,
            // 0).
            Vector3.Multiply(ref displacement, ref new_velocity, out displacement);
            // The part of the step the modifier removed is kept off the path, so the next step
            // does not make it up.
            mPosOffset -= new_position - (entity.get_position() + displacement);

            new_position = entity.get_position() + displacement;



            mPrevPos = new_position;

            entity.set_position(new_position);

            if (mTotalElapsedTime == mEndTime || entity.get_action_state() == Action.State.Dying)
            {
                // This is a non-virtual call, so a subclass's override of Complete is not used
                // here.
                return base.Complete(entity, call_state, remaining_duration, action);
            }

            return Process;
        }


        /// <summary>
        /// Clears progress so a reused instance starts its path over; Setup sets mPrevPos again.
        /// </summary>
        private void ResetData()
        {
            mTotalElapsedTime = 0;
            mPosOffset = Vector3.Zero;
        }

    }
    #endregion
}
