using System;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23 {
    #region class Distanced_MoveActionInfo

    /// <summary>
    /// ActionInfo that allows an Entity to move a specific distance
    /// towards the direction it's facing.
    /// </summary>
    public class Distanced_MoveActionInfo : BasicActionInfo {
        /// <summary>
        /// Constructor.  Takes into account the speed of the entity.
        /// </summary>
        public Distanced_MoveActionInfo(IFunction3 moveFunction,
                                        IFunction speed,
                                        float distanceToTravel,
                                        Enum actionState,
                                        Enum animationState)
            : base (actionState, animationState) {
            mSpeed = speed;
            mMoveFunction = moveFunction;
            mPosOffset = Vector3.Zero;
            mTotalElapsedTime = 0;
            mEndDistance = distanceToTravel;
        }

        /// <summary>
        /// Constructor for Non-Function speed attribute -- a constant value.
        /// </summary>
        public Distanced_MoveActionInfo(float speed,
                                        float distanceToTravel,
                                        Enum actionState,
                                        Enum animationState)
            : this (new LinearFunction3 (), new ConstantFunction (speed), distanceToTravel,
                      actionState, animationState) {
        }

        #region implementations

        /// <summary>
        /// Function that sets up the entity for the move action.
        /// Calls process to execute the move action.
        /// </summary>
        protected override Action.Function Setup (Entity entity,
                                                   Control.CallState call_state,
                                                   float elapsed_time,
                                                   Action.Info action) {
            base.Setup (entity, call_state, elapsed_time, action);

            entity.reset_move_direction ();
            ResetData ();
            mPrevPos = entity.get_position ();

            mMoveFunction.StartPosition = entity.get_position ();

            // Get entity forward and right vector
            Vector3 forward = entity.get_face_direction ();
            // Right is the forward vector turned a quarter turn clockwise in the XY plane; forward
            // (1,0,0) gives right (0,-1,0).
            Vector3 right = new Vector3 (forward.Y, -forward.X, 0);
            mMoveFunction.SetDirection (forward, right);

            return Process (entity, call_state, elapsed_time, action);
        }

        /// <summary>
        /// Basic move action function.  Calculates offsets, and sets entity
        /// to new position.
        /// </summary>
        private Action.Function Process (Entity entity,
                                          Control.CallState call_state,
                                          float elapsed_time,
                                          Action.Info action) {
            // Movement applied to the entity by anything other than this action since the last
            // step is collected here and carried into every later target position.
            Vector3 delta = entity.get_position () - mPrevPos;
            mPosOffset += delta;
            mTotalElapsedTime += elapsed_time;

            // Distance is the integral of the speed function scaled by the entity's speed
            // attribute; a constant speed 2 with attribute 1.5 after 3 seconds gives 9.
            float distance =
                mSpeed.GetIntegral (mTotalElapsedTime) * entity.get_attributes ().get_speed ();

            // Clamping lets the final step land exactly on the end distance, which the equality
            // test below relies on.
            if (distance > mEndDistance) {
                distance = mEndDistance;
            }

            Vector3 pos = mMoveFunction.GetPositionByX (distance)
                          + mPosOffset;

            // Incorporate speed modifiers, if any
            Vector3 delta2 = (pos - entity.get_position ());
            // The speed modifier scales only this step's displacement per axis, so a modifier of
            // zero on an axis freezes movement on it.
            Vector3 scale = entity.get_base_speed_modifier ();
            Vector3.Multiply (ref delta2, ref scale, out delta2);
            // The part of the step the modifier removed is kept off the path, so the next step
            // does not make it up.
            mPosOffset -= pos - (entity.get_position () + delta2);
            pos = entity.get_position () + delta2;

            // The stored position is the one written here, so the next delta picks up only outside
            // changes.
            mPrevPos = pos;
            entity.set_position (pos);

            // Completion passes zero elapsed time since this step has already consumed the frame's
            // time.
            if (distance == mEndDistance) {
                return Complete (entity, call_state, 0, action);
            }

            // Returning itself keeps the action running on following updates until the end
            // distance is reached.
            return new Action.Function (Process);
        }

        #endregion

        /// <summary>
        /// Resets variables for starting a move action. 
        /// </summary>
        private void ResetData () {
            mTotalElapsedTime = 0;
            mPosOffset = Vector3.Zero;
        }

        #region fields

        protected IFunction mSpeed;
        protected IFunction3 mMoveFunction;
        protected Vector3 mPosOffset;
        protected Vector3 mPrevPos;
        protected float mTotalElapsedTime;
        protected float mEndDistance;
        #endregion
    }

    #endregion
}
