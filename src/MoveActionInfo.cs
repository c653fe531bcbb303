/*
 * Abstract action that moves an entity along a path function. Setup records the start position and
 * facing, aims the path along the facing, and runs the first Process step. Process then returns
 * itself as the next action step until IsComplete is true. Distance travelled is the speed
 * function's integral over total time, times the entity's speed attribute. Displacement from other
 * sources is carried in an offset, and each step is scaled per axis by the entity's base speed
 * modifier.
 */
using System;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
    public abstract class MoveActionInfo : BasicActionInfo
    {
        protected IFunction mSpeed;
        protected IFunction3 mMoveFunction;
        protected Vector3 mPosOffset;
        protected Vector3 mPrevPos;
        protected float mTotalElapsedTime;

        protected abstract bool IsComplete(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action);

        public MoveActionInfo(IFunction3 moveFunction, IFunction speed, Enum actionState, Enum animationState)
             : base(actionState, animationState)
        {
            mSpeed = speed;
            mMoveFunction = moveFunction;
            mPosOffset = Vector3.Zero;
            mTotalElapsedTime = 0;
        }

        /// <summary>
        /// Straight path at a constant speed, so the distance is speed * time.
        /// </summary>
        public MoveActionInfo(float speed, Enum actionState, Enum animationState)
            : this(new LinearFunction3(), new ConstantFunction(speed), 
            actionState, animationState)
        {
        }

        protected override Action.Function Setup(Entity entity, Control.CallState call_state, 
            float elapsed_time, Action.Info action)
        {
            base.Setup(entity, call_state, elapsed_time, action);
            entity.reset_move_direction();
            // Resetting here lets the same info object start a fresh move each time it is set up.
            ResetData();
            mPrevPos = entity.get_position();
            mMoveFunction.StartPosition = entity.get_position();
            Vector3 direction = entity.get_face_direction();
            // The normal is the facing turned in the xy plane; facing (1, 0, 0) gives (0, -1, 0).
            Vector3 normal = new Vector3(direction.Y, -direction.X, 0);
            mMoveFunction.SetDirection(
                direction,
                normal);
            // The first step runs in the same call, so movement begins on the setup frame.
            return Process(entity, call_state, elapsed_time, action);
        }

        private Action.Function Process(Entity entity, Control.CallState call_state,
            float elapsed_time, Action.Info action)
        {
            // Completion is checked before moving, so the completing frame makes no step.
            if (IsComplete(entity, call_state, elapsed_time, action))
            {
                return base.Complete(entity, call_state, elapsed_time, action);
            }
            else
            {
                // Anything that moved the entity since this action last placed it is added to the
                // offset, so the path shifts with it instead of pulling the entity back.
                Vector3 deltaPos = entity.get_position() - mPrevPos;
                mPosOffset += deltaPos;
                mTotalElapsedTime += elapsed_time;
                // With ConstantFunction(2), 3 seconds elapsed and a speed attribute of 1.5, the
                // range is 2 * 3 * 1.5 = 9.
                float range = mSpeed.GetIntegral(mTotalElapsedTime) * entity.get_attributes().get_speed();
                Vector3 pos = mMoveFunction.GetPositionByX(range) + mPosOffset;
                Vector3 posOffset = pos - entity.get_position();
                Vector3 speedModifier = entity.get_base_speed_modifier();
                // Scales the step per axis; a modifier of (1, 1, 1) leaves it unchanged and (0.5,
                // 0.5, 1) halves the planar step.
                Vector3.Multiply(ref posOffset, ref speedModifier, out posOffset);
                // The part of the step the modifier removed is kept off the path, so the next step
                // does not make it up.
                mPosOffset -= pos - (entity.get_position() + posOffset);
                pos = entity.get_position() + posOffset;
                mPrevPos = pos;
                entity.set_position(pos);
                // Returning Process makes it the action's function for the next frame.
                return Process;
            }
        }

        /// <summary>
        /// Only time and offset are reset; mPrevPos and the path start are set by Setup afterwards.
        /// </summary>
        private void ResetData()
        {
            mTotalElapsedTime = 0;
            mPosOffset = Vector3.Zero;
        }
    }
}
