/*
 * An enemy Cyclop whose attack is five orbs circling its body. Setup_Animation_And_Actions builds
 * the orbs as attachments on one animation info, each with its own looping rotation manager, and
 * registers only a Running action. update_AI adds the orb-expand action and two mirrored dash
 * actions once all five attachments exist, then on each Idle tick picks a dash, an expand or a run
 * by distance and chance. These actions drive orb offset, spin speed and orb scale over time
 * through Timed_ExpandOrbs. The orbs' damaging volumes knock targets back, and Countering and
 * Dashing ignore cancel_actions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Windows_Game_2010_01_23.SceneGraph;

namespace Windows_Game_2010_01_23
{
    /**
     * @brief Enemy unit that uses "attack-orb" to attack
     */
    public class RedCyclop : Cyclop
    {
        /// <summary>
        /// Sets how many orbs the setup loop builds, and update_AI waits until exactly this many
        /// attached animations exist.
        /// </summary>
        private const int NUM_ORBS = 5;

        private const float DEFAULT_ORB_SCALE = 0.6f;
        private const float EXPANDED_ORB_SCALE = 1.2f;
        /// <summary>
        /// Makes the three extra actions register only once; a second mActions.Add with the same
        /// key would throw.
        /// </summary>
        private bool mAddedOrbAttachments = false;

        List<AnimationAttachment.Info> mOrbs = new List<AnimationAttachment.Info>();
        List<LoopingBoundedValueManager> mOrbSpeedManagers = new List<LoopingBoundedValueManager>();
        /// <summary>
        /// The base spin speed. Every orb's ConstantFunction and every action's spin
        /// CombinationFunction starts from this value.
        /// </summary>
        private float mNormalOrbSpeed = 1.0f;              

        /**
         * @brief Constructor requiring that all basic parameters be specefied
         */
        public RedCyclop(ContentManager Content) : base(Content)
        {
            setup_attributes();
        }


        public RedCyclop(ContentManager Content, float scale): this(Content, Vector3.Zero, scale)
        {
            setup_attributes();
        }

        public RedCyclop(ContentManager Content, Vector3 position): base(Content, position, "3D Assets\\Models\\PracticeModel-Enemy-Red")
        {
            setup_attributes();
        }

        public RedCyclop(ContentManager Content, Vector3 position, float scale) : base(Content, position, "3D Assets\\Models\\PracticeModel-Enemy-Red", scale)
        {
            setup_attributes();
        }

        /// <summary>
        /// Speed 160 also sets the dash timing, because create_dash_action_series divides by
        /// get_speed.
        /// </summary>
        private void setup_attributes()
        {
            float speed = 160.0f;

            float health = 320.0f;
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
            add_animation(Animation.State.Delaying, no_anim_info);

            Texture2D attack_orb = Content.Load<Texture2D>("AttackOrb-Enemy");

            // Gives the single keyframe an infinite frame duration.
            no_anim_info.set_frame_duration(float.PositiveInfinity);
            // The five attack orbs
            for (int i = 0; i < NUM_ORBS; i++)
            {
                // Spaces the orbs evenly around the body: i/5·2π gives 0, 1.257, 2.513, 3.770 and
                // 5.027 radians. Casting i to float first avoids integer division to zero.
                float rotation_angle_offset = (float)i / (NUM_ORBS) * 2.0f * (float)Math.PI;
                TangibleAttachment.Info orb_anim_info = get_orb_animation_attachment(attack_orb, rotation_angle_offset);

                // The same no_anim_info is registered for Idle, Running, Countering and Dashing,
                // so the orbs stay attached across those states.
                no_anim_info.add_attachment(orb_anim_info);
                mOrbs.Add(orb_anim_info);
            }


            add_animation(Animation.State.Idle, no_anim_info);
            add_animation(Animation.State.Running, no_anim_info);
            add_animation(Animation.State.Countering, no_anim_info);
            add_animation(Animation.State.Dashing, no_anim_info);

            // Only Running is registered here. The expand and dash builders read
            // get_attached_animations()[0], so update_AI adds them later.
            mActions = new Dictionary<Action.State, BasicActionInfoSeries>();
            mActions.Add(Action.State.Running, create_run_action_series());
        }


        protected override void update_AI(GameTime game_time, Entity target, IMap map) 
        {
            // Ranges and distances scale against a base scale of 0.9. At scale 1.35 the ratio is
            // 1.5, which turns the 400 and 285 ranges into 600 and 427.5.
            double scale_ratio = get_scale() / 0.9f;

            WrappedMap wrapped_map = map as WrappedMap;

            // On a plain map the target's own position is the closest one.
            Vector3 target_pos_3d = wrapped_map != null ? wrapped_map.get_closest_target_position(this, target) : target.get_position();

            Vector2 target_pos = new Vector2(target_pos_3d.X, target_pos_3d.Y);

            Action.State action_state = get_action_state();

            // Checked on every AI tick until the five orb attachments are reported; after that the
            // flag skips it.
            if (!mAddedOrbAttachments && get_attached_animations() != null && get_attached_animations().Count == NUM_ORBS)
            {

                mActions.Add(Action.State.Countering, create_expand_orb_action_series());

                mActions.Add(Action.State.Dashing, create_dash_action_series(false));

                mActions.Add(Action.State.Dashing2, create_dash_action_series(true));

                mAddedOrbAttachments = true;

            }

            switch (action_state)
            {
                case Action.State.Idle:

                    clear_damaging_volume();

                    // While Idle, any damaging volume is cleared and the cyclop turns to face the
                    // target on every tick.
                    set_face_direction(target_pos - get_planar_position());

                    
                    if (mAddedOrbAttachments)
                    {

                        // Within 400·ratio there is a 10% chance per tick of a dash, split evenly
                        // between Dashing, which bends its path by +230 in y, and Dashing2, which
                        // bends it by -230.
                        if (is_within_distance_range(0.0f, (400.0f) * (float)scale_ratio, get_planar_position(), target_pos))
                        {
                            double rand_x = Randomizer.NumGen.NextDouble();

                            if (rand_x <= 0.1)
                            {
                                double rand_y = Randomizer.NumGen.NextDouble();

                                if (rand_y <= 0.5)
                                {
                                    execute_action(mActions[Action.State.Dashing]);
                                }
                                else
                                {
                                    execute_action(mActions[Action.State.Dashing2]);
                                }
                                return;
                            }
                        }

                        // Reached only when no dash was picked. Inside 285 at ratio 1, the chances
                        // per tick come to dash 0.1, expand 0.9·1/9 = 0.1 and run 0.8.
                        if (is_within_distance_range(0.0f, (285.0f) * (float)scale_ratio, get_planar_position(), target_pos))
                        {
                            double rand_x = Randomizer.NumGen.NextDouble();

                            if (rand_x <= 1.0/9.0)
                            {

                                execute_action(mActions[Action.State.Countering]);

                                return;
                            }

                        }

                    }

                    // Also reached before the orbs are attached and when the target is out of
                    // range. States other than Idle do nothing.
                    execute_action(mActions[Action.State.Running]);

                    break;


                default:
                    break;
            }

        }

        /**
         * @brief Get the attachment of the orb
         * @note attack_orb is a separate parameter to allow an already-loaded attack_orb to be 
         *          re-positioned
         */
        private TangibleAttachment.Info get_orb_animation_attachment(Texture2D attack_orb, float rotation_angle_offset)
        {
            // Each orb has two levels: an untextured outer attachment that carries the rotation
            // animation and the offset from the body, and a textured child that carries the
            // damaging volume.
            float  initial_rotation = 0.0f;
            float lower_bound = float.NegativeInfinity;
            float upper_bound = float.PositiveInfinity;
            IFunction rotation_speed = new ConstantFunction(mNormalOrbSpeed);
            // With infinite bounds, LoopingBoundedValueManager.set_value never wraps, so the angle
            // keeps accumulating.
            LoopingBoundedValueManager orb_speed_manager = new LoopingBoundedValueManager(initial_rotation, lower_bound, upper_bound, rotation_speed);

            RotationAnimation.Info rotation_animation_manager = new RotationAnimation.Info(orb_speed_manager);
              
            RotationAnimation.Info scale_rotation_manager = null;

            TangibleAttachment.Info orb_info = new TangibleAttachment.Info(null, 0, 0, false, rotation_animation_manager, scale_rotation_manager);
            

            // 43 units at scale 0.9, and in proportion at other scales; at 1.8 it is 86.
            float parent_offset_distance = (35.0f + 8.0f) * get_scale() / 0.9f;
            
            orb_info.set_position_relative_to_parent(parent_offset_distance, 0.0f, 0.0f);
            // Gives this orb its starting angle, from the evenly spaced offsets computed by the
            // caller.
            orb_info.set_rotation_relative_to_parent(rotation_angle_offset);
            orb_info.set_scale_relative_to_parent(1.0f);

            
            orb_info.rotates_independent_of_parent(true);
            Vector3 pivot_offset = Vector3.Zero;
            orb_info.set_pivot_offset(pivot_offset);


            TangibleAttachment.Info child_orb_info = new TangibleAttachment.Info(attack_orb, 0, 0, false, null, null);
            child_orb_info.set_position_relative_to_parent(0,0,0);
            child_orb_info.set_rotation_relative_to_parent(MathHelper.PiOver2); // rotate so its flat

            child_orb_info.set_scale_relative_to_parent(DEFAULT_ORB_SCALE);
            // Places the pivot 27 pixels to the right of the texture's centre; a 64-pixel-wide
            // texture gives a pivot x of 59.
            pivot_offset = new Vector3((attack_orb.Width / 2.0f) + 27.0f, (attack_orb.Height / 2.0f), 0);
            child_orb_info.set_pivot_offset(pivot_offset);



            CollisionVolume displacement_armor_volume = new CollisionVolume();
            

            displacement_armor_volume.set_damage(30.0f);
            displacement_armor_volume.add_audio(new AudioCue("jab"));
                
            // planar_knock_back_from_solid_handler reads these knock-back values back through the
            // attacker's damaging volume.
            displacement_armor_volume.set_knock_back_distance(175.0f);
            displacement_armor_volume.set_knock_back_speed(800.0f);

            CollisionSolid volume = new ParallelCylinder(35.0f, 0, Vector3.Zero);
            displacement_armor_volume.add(volume);

            displacement_armor_volume.set_collision_handler(planar_knock_back_from_solid_handler);
            child_orb_info.set_damaging_volume(displacement_armor_volume);

            orb_info.add_attachment(child_orb_info);

            return orb_info;
        }

        protected override BasicActionInfoSeries create_run_action_series()
        {

            IFunction3 direction_function = new LinearFunction3();
            IFunction speed_function = new LinearFunction(0.5f, 0.6f);

            // A single 0.4 s timed move in the Running state.
            BasicActionInfo basic_move = new Timed_MoveActionInfo(direction_function, speed_function, 0.4f, Action.State.Running, Animation.State.Running);
            basic_move.set_face_direction_handler(Direction.current_direction);
            // Allows this move to start again while the cyclop is still Running.
            basic_move.add_action_state_executable_from(Action.State.Running);
            basic_move.set_ending_delay(0.05f);

            BasicActionInfoSeries run_action = new BasicActionInfoSeries();
            run_action.add(basic_move);
            return run_action;

        }

        /**
         * @brief The action series to move the orb slightly farther, and speed up the spin
         *          of the orb while it is away. This is done to differentiate between Dash and
         *          Down+ Special.
         */
        protected BasicActionInfoSeries create_expand_orb_action_series()
        {

            double scale_ratio = get_scale() / 0.9f;

            BasicActionInfoSeries combo_one = new BasicActionInfoSeries();

            // 1. Move Up and come down to original position
            float s_frequency_z = 70;
            // A larger amplitude makes larger cyclops move farther over the fixed 1.5 s.
            float s_amplitude_z = 2 * (float)scale_ratio;
            float s_phase_shift_z = 0;
            IFunction speed = new SineFunction(s_amplitude_z, s_frequency_z, s_phase_shift_z);
            Vector3 direction_z = new Vector3(0, 0, 1);
            // A 1.5 s sine move along z with combo index 0, followed by a zero_z_position step in
            // the same Countering state.
            float action_length_z = 1.5f;
            BasicActionInfo move_in_z = new Timed_1DMoveActionInfo(speed, direction_z, action_length_z, Action.State.Countering, Animation.State.Countering);
            move_in_z.set_face_direction_handler(Direction.current_direction);
            move_in_z.set_combo_index(0);
            combo_one.add(move_in_z);
            Action.Info zero_out_z_position = new Action.Info(zero_z_position, Action.State.Countering, Animation.State.Countering);
            combo_one.add(zero_out_z_position);


            // 2. Move orb outward
            IFunction3 direction_function;
            direction_function = new LinearFunction3();
            // A speed of 0 means Timed_ExpandOrbs.Process always evaluates the path at the same
            // point, so the body stays put while the orbs move.
            speed = new ConstantFunction(0);

            Action.Info move_in_orb;

            // orb offset X and speed
            Sprite.Collection cyclop_attached_sprites = get_attached_animations();
            // The offset starts from the X of the first orb as it is when this series is built. A
            // QuadraticFunction is added whose third argument is 300·scale_ratio, which is 300 at
            // scale 0.9.
            Vector3 orig_offset_vector = cyclop_attached_sprites[0].get_fundamental_position();
            CombinationFunction new_orb_offset = new CombinationFunction(orig_offset_vector.X);
            double distance_to_move = 300.0 * scale_ratio;
            new_orb_offset.Add(new QuadraticFunction(0, 1.4f, distance_to_move));
            CombinationFunction orb_speed = new CombinationFunction(mNormalOrbSpeed);
            // Spin speed is mNormalOrbSpeed plus a quadratic term with 25 as its third argument,
            // over the same 1.4 s.
            orb_speed.Add(new QuadraticFunction(0, 1.4f, 25));
            // Orbs grow to 1.2 while the action runs and go back to 0.6 when it completes.
            move_in_orb = new Timed_ExpandOrbs(direction_function, speed, 1.4f, Action.State.Countering, Animation.State.Countering, cyclop_attached_sprites, new_orb_offset, orb_speed, EXPANDED_ORB_SCALE, DEFAULT_ORB_SCALE);
            move_in_orb.add_audio(new AudioCue("spinning"));
            move_in_orb.set_face_direction_handler(Direction.current_direction);
            move_in_orb.add_action_state_executable_from(Action.State.Running);
            // Holds the Countering state for 1.0 s after the expansion.
            move_in_orb.set_ending_delay(1.0f);
            combo_one.add(move_in_orb);



            return combo_one;
        }

        /**
        * @brief The dash special aligns the orbs, sweeps them outward along a curved path
        *          and then brings them back in
        */
        protected BasicActionInfoSeries create_dash_action_series(bool neg_amplitude)
        {

            double scale_ratio = get_scale() / 0.9f;

            // + == left, - == right
            float direction_modifier = 1;
            // Flips the sign of the path's sideways bulge, giving +230 or -230 in y.
            if (neg_amplitude)
            {
                direction_modifier = -1;
            }
            BasicActionInfoSeries dash_action = new BasicActionInfoSeries();

            //Align attack orbs once again
            double align_x_offset = (50) * scale_ratio;
            // At scale 0.9, the orbs align out by 50 and then sweep a further 117; step 3 brings
            // the full 167 back.
            double max_x_offset = (117) * scale_ratio; 

            IFunction3 direction_function;
            direction_function = new LinearFunction3();
            IFunction speed = new ConstantFunction(0);


            Action.Info move_in_orb;
            Sprite.Collection cyclop_attached_sprites;
            // orb offset X and speed
            cyclop_attached_sprites = get_attached_animations();
            Vector3 orig_offset_vector;
            CombinationFunction new_orb_offset;
            CombinationFunction orb_speed;
            float attack_time;


            // 1. Align the orbs before dashing
            attack_time = 0.3f;
            // Step 1 lasts 0.3 s and passes 0.6 as the quadratic's second argument. Orbs are
            // scaled to 0.9 both during and after the step.
            orig_offset_vector = cyclop_attached_sprites[0].get_fundamental_position();
            new_orb_offset = new CombinationFunction(orig_offset_vector.X);
            new_orb_offset.Add(new QuadraticFunction(0, 2 * attack_time, align_x_offset));
            orb_speed = new CombinationFunction(mNormalOrbSpeed);
            orb_speed.Add(new QuadraticFunction(0, 2 * attack_time, 4 * mNormalOrbSpeed));
            move_in_orb = new Timed_ExpandOrbs(direction_function, speed, attack_time, Action.State.Dashing, Animation.State.Dashing, cyclop_attached_sprites, new_orb_offset, orb_speed, DEFAULT_ORB_SCALE + 0.3f, DEFAULT_ORB_SCALE + 0.3f);
            move_in_orb.add_audio(new AudioCue("spinning"));
            move_in_orb.set_face_direction_handler(Direction.current_direction);
            // Waits 0.5 s before aligning and 1.65 s after.
            move_in_orb.set_beginning_delay(0.5f);
            move_in_orb.set_ending_delay(1.65f);
            dash_action.add(move_in_orb);


            // 2. Move orb outward
            Vector3 initial_vector = Vector3.Zero;
            float attack_distance = 550.0f * (float)scale_ratio;
            float max_y_distance = 230 * direction_modifier;
            Vector3 final_destination = new Vector3(attack_distance, 0, 0);
            // The body follows a QuadraticFunction3 path from the origin to (550·ratio, 0, 0),
            // with a y bulge of ±230.
            direction_function = new QuadraticFunction3(initial_vector, final_destination, 0, 0, new Vector3(0, 1, 0), max_y_distance);
            float speed_value = 4.0f;
            speed = new ConstantFunction(speed_value);
            // At scale 0.9: 550 / 160 / 4 × 1.1 = 0.9453 s. Process multiplies the speed integral
            // by the entity's speed of 160.
            attack_time = attack_distance / get_attributes().get_speed() / speed_value * 1.1f;
            // orb offset X and speed
            cyclop_attached_sprites = get_attached_animations();
            orig_offset_vector = cyclop_attached_sprites[0].get_fundamental_position();
            // Both steps read the first orb's X when the series is built, so this step starts
            // 50·ratio beyond step 1's base and adds 117·ratio more.
            new_orb_offset = new CombinationFunction(orig_offset_vector.X + (float)align_x_offset);
            new_orb_offset.Add(new QuadraticFunction(0, 2 * attack_time, max_x_offset));
            orb_speed = new CombinationFunction(2 * mNormalOrbSpeed);
            orb_speed.Add(new QuadraticFunction(0, attack_time, (mNormalOrbSpeed * 23)));
            // Orbs are at scale 1.02 during the sweep and 0.9 after it.
            move_in_orb = new Timed_ExpandOrbs(direction_function, speed, attack_time, Action.State.Dashing, Animation.State.Dashing, cyclop_attached_sprites, new_orb_offset, orb_speed, 1.02f, DEFAULT_ORB_SCALE + 0.3f);
            move_in_orb.add_audio(new AudioCue("spinning"));
            move_in_orb.set_face_direction_handler(Direction.current_direction);
            move_in_orb.add_action_state_executable_from(Action.State.Running);
            dash_action.add(move_in_orb);



            // 3. Move orb opposite direction of the one described in step 2 (to come back)
            direction_function = new LinearFunction3();
            speed = new ConstantFunction(0);

            // Step 3 lasts 2 s, with the quadratic arguments -2, 2 and 167·ratio. The orbs end at
            // the default scale of 0.6.
            attack_time = 2.0f;
            // orb offset X and speed
            cyclop_attached_sprites = get_attached_animations();

            orig_offset_vector = cyclop_attached_sprites[0].get_fundamental_position();
            new_orb_offset = new CombinationFunction(orig_offset_vector.X);
            new_orb_offset.Add(new QuadraticFunction(-attack_time, attack_time, align_x_offset + max_x_offset));
            orb_speed = new CombinationFunction(mNormalOrbSpeed);
            orb_speed.Add(new QuadraticFunction(-attack_time, attack_time, 4 * mNormalOrbSpeed));
            move_in_orb = new Timed_ExpandOrbs(direction_function, speed, attack_time, Action.State.Dashing, Animation.State.Dashing, cyclop_attached_sprites, new_orb_offset, orb_speed, DEFAULT_ORB_SCALE + 0.3f, DEFAULT_ORB_SCALE);
            move_in_orb.set_face_direction_handler(Direction.current_direction);
            move_in_orb.add_action_state_executable_from(Action.State.Running);
            move_in_orb.set_ending_delay(0.5f);
            dash_action.add(move_in_orb);


            return dash_action;
        }

        /*
        Ignores cancellation while countering or dashing
         */
        public override void cancel_actions()
        {

            // Countering and Dashing return without cancelling; every other state goes to the base
            // cancel.
            Action.State action_state = get_action_state();

            switch (action_state)
            {

                case Action.State.Countering:
                    break;

                case Action.State.Dashing:

                    break;

                default:
                    base.cancel_actions();
                    break;

            }

        }

        private void planar_knock_back_from_solid_handler(Tangible attacker, Tangible target, CollisionInfo collisionInfo)
        {

            // An Entity target has its current actions interrupted before the push. Other
            // Tangibles are only pushed.
            if (target is Entity)
            {
                Entity entity = (Entity)target;
                entity.cancel_actions();
            }

            CollisionVolume dv = attacker.get_damaging_volume();
            Vector3 overlap_extent = collisionInfo.get_overlap_extent();
            // The push direction is the collision's overlap extent with z dropped. Distance and
            // speed come from the attacker's damaging volume, which is 175 and 800 for the orbs.
            Vector2 planar_distance = new Vector2(overlap_extent.X, overlap_extent.Y);


            target.add_task(new Task.Info(
                Task.move,
                new Vector3(planar_distance.X, planar_distance.Y, 0),
                attacker.get_up_direction(),
                new MovementPath(),
                float.PositiveInfinity,
                dv.get_knock_back_distance(), //apply knock back
                dv.get_knock_back_speed()
                ));
        }


        /**
        * @brief The action state to move back out while using an animation, and also slow down the
        *          spin rate of individual orbs
        */
        internal class Timed_ExpandOrbs : Timed_MoveActionInfo
        {
            /// <summary>
            /// The cyclop's attached sprites, captured when the action was built. Setup and Process
            /// rescale each sprite's first child.
            /// </summary>
            private Sprite.Collection mOrbs;
            private IFunction mOrbExpandDist;
            private IFunction mRotationalSpeed;

            /// <summary>
            /// The orb scale applied in Setup.
            /// </summary>
            private float mOrbScaleDuringAction;
            /// <summary>
            /// The orb scale applied once the elapsed time reaches mEndTime.
            /// </summary>
            private float mOrbScaleAfterCompletion;

            public Timed_ExpandOrbs(IFunction3 moveFunction, IFunction speed, float timeDuration, System.Enum actionState, System.Enum animationState, Sprite.Collection orbs, IFunction orbExpandDist, IFunction rotationalSpeed, float orb_scale_during_action, float orb_scale_after_completion)
                : base(moveFunction, speed, timeDuration, actionState, animationState)
            {
                mOrbs = orbs;
                mOrbExpandDist = orbExpandDist;
                mRotationalSpeed = rotationalSpeed;

                mOrbScaleDuringAction = orb_scale_during_action;
                mOrbScaleAfterCompletion = orb_scale_after_completion;
            }



            /// <summary>
            /// Each orb's first child is rescaled only if it is a Tangible, and then the base setup
            /// runs.
            /// </summary>
            protected override Action.Function Setup(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
            {

                // Change orb scale
                foreach (Sprite orb in mOrbs)
                {
                    LinkedListNode<Node> node = orb.get_children().First;

                    if (node.Value is Tangible)
                    {
                        ((Tangible)node.Value).set_scale(mOrbScaleDuringAction);
                    }
                }


                return base.Setup(entity, call_state, elapsed_time, action);


            }

            protected override Action.Function Process(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
            {

                // move the Cyclop Entity first
                Vector3 offset = entity.get_position() - mPrevPos;
                // Any movement made by something else since the last tick, such as a knock-back,
                // is added into mPosOffset, so the path is laid on top of it rather than
                // overwriting it.
                mPosOffset += offset;

                mTotalElapsedTime += elapsed_time;


                // cap time elapsed, remainder is leftover elapsed time. 
                float remainder = 0;
                // With an end time of 0.3 and a total of 0.35, the time is capped at 0.3 and the
                // 0.05 remainder goes to Complete.
                if (mTotalElapsedTime > mEndTime)
                {
                    remainder = mTotalElapsedTime - mEndTime;
                    mTotalElapsedTime = mEndTime;
                }

                // The speed integral times the entity's speed gives the distance along the path;
                // for example, an integral of 2 at speed 160 is 320.
                Vector3 new_position = mMoveFunction.GetPositionByX(mSpeed.GetIntegral(mTotalElapsedTime) * entity.get_attributes().get_speed()) + mPosOffset;
                mPrevPos = new_position;

                entity.set_position(new_position);



                // expand orbs
                float orb_offset_x_position = mOrbExpandDist.GetValue(mTotalElapsedTime);

                // Every orb gets the same X offset and the same spin speed, read from the
                // functions at the capped elapsed time.
                Vector3 orb_offset_vector = new Vector3(orb_offset_x_position, 0, 0);
                foreach (Sprite orb in mOrbs)
                {
                    orb.set_fundamental_position(orb_offset_vector);

                    orb.get_planar_rotation_animation().set_rotational_speed(mRotationalSpeed.GetValue(mTotalElapsedTime));
                    
                }


                

                // Exact equality is reliable here because the cap above sets mTotalElapsedTime to
                // mEndTime.
                if (mTotalElapsedTime == mEndTime)
                {

                    // Change orb scale
                    foreach (Sprite orb in mOrbs)
                    {
                        LinkedListNode<Node> node = orb.get_children().First;

                        if (node.Value is Tangible)
                        {
                            ((Tangible)node.Value).set_scale(mOrbScaleAfterCompletion);
                        }
                    }


                    // Passes the remainder on, so leftover time is not lost.
                    return Complete(entity, call_state, remainder, action);
                }

                // Returns Process so that it runs again on the next tick.
                return Process;
            }


        }
    }
}
