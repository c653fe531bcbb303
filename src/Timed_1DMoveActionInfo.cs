/*
 * Moves an entity in a straight line for a fixed time. Setup clears its movement state and runs
 * the first Process step in the same frame. Process then keeps returning itself, stepping the
 * entity by the growth of the speed integral scaled by its speed attribute, until it reaches the
 * end time or the entity is Dying.
 */
using System;

using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public class Timed_1DMoveActionInfo : BasicActionInfo
    {
        protected IFunction       mSpeed;
        protected Vector3                     mDirection;        // Unit vector (external notation)
        protected float                       mPrevDistance;
        protected float                       mEndTime;
        protected float                       mTotalElapsedTime;
        public Vector3 Direction 
        { 
            get { return mDirection; }
            set { mDirection = value; mDirection.Normalize(); }
        }

        public Timed_1DMoveActionInfo(IFunction speed, Vector3 direction, float duration, Enum actionState, Enum animationState)
            : base(actionState, animationState)
        {
            mSpeed = speed;
            Direction = direction;
            mEndTime = duration;
        }

        /// <summary>
        /// Resetting the timers here lets the same info object run again from the start each time
        /// the action begins.
        /// </summary>
        protected override Action.Function Setup(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
        {
            base.Setup(entity, call_state, elapsed_time, action);

            entity.reset_move_direction();

            ResetData();
            mPrevDistance = 0.0f;
            return Process(entity, call_state, elapsed_time, action);
        }

        protected virtual Action.Function Process(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
        {
            mTotalElapsedTime += elapsed_time;
            float extraTime = 0;

            // Clamps to the end time and passes the overshoot on: with an end of 1.0, a total of
            // 0.98 plus a 0.05 frame gives 1.03, so the entity moves only up to 1.0 and Complete
            // receives 0.03.
            if (mTotalElapsedTime > mEndTime)
            {
                extraTime = mTotalElapsedTime - mEndTime;
                mTotalElapsedTime = mEndTime;
            }

            float distance = mSpeed.GetIntegral(mTotalElapsedTime) * entity.get_attributes().get_speed();
            float distanceToMove = (distance - mPrevDistance);
            mPrevDistance = distance;

            Vector3 offset = mDirection * distanceToMove;

            Vector3 base_speed_modifier = entity.get_base_speed_modifier();
            // Scales the step per axis by the entity's base speed modifier.
            Vector3.Multiply(ref offset, ref base_speed_modifier, out offset);
            
            entity.move(offset);

            if (mTotalElapsedTime == mEndTime || entity.get_action_state() == Action.State.Dying)
            {
                return Complete(entity, call_state, extraTime, action);
            }

            return Process;
        }

        private void ResetData()
        {
            mTotalElapsedTime = 0;
        }
    }
}
