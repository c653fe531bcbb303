/*
 * An AI enemy that fades in and then, whenever it is idle, chooses a dash, a jump-slam or a run
 * based on its distance to the target, random rolls and a dash cooldown. Its constructor sets up
 * the model, bounds and attributes, then calls Setup_Animation_And_Actions. That method registers
 * the animations and builds each attack as a BasicActionInfoSeries stored by action state. The
 * dash builder also keeps its shake step, so update_AI can aim the shake before every dash.
 * Collision handlers on the damage volumes knock targets back, and die() cancels actions and runs
 * a fade-out that ends by terminating the entity. Nested action types supply the alpha fade, the
 * death step and a ram that stops once its damaging volume logs an ignored volume.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public class Cyclop : AIEntity
    {
        /// <summary>
        /// Height of the collision cylinder given to the projectile built in
        /// create_shoot_action_series.
        /// </summary>
        internal const float COLLISION_HEIGHT = 0.0f;

        /// <summary>
        /// Attack series keyed by action state. They are filled in Setup_Animation_And_Actions and
        /// looked up by update_AI, so every state it executes must be added there.
        /// </summary>
        protected Dictionary<Action.State, BasicActionInfoSeries> mActions;
        /// <summary>
        /// Seconds left before an attack can be picked again. update_AI reads the Dashing entry
        /// through the indexer, which throws if Setup_Animation_And_Actions did not add it.
        /// </summary>
        protected Dictionary<Action.State, double> mActionCoolDownTimes;

        /// <summary>
        /// The dash series' shake step, kept so update_AI can set its sideways direction just
        /// before each dash. It stays null until create_dash_action_series runs.
        /// </summary>
        private Timed_1DMoveActionInfo mDash_Shake_ActionInfo;


        public Cyclop(ContentManager Content) : this(Content, Vector3.Zero) { }
        public Cyclop(ContentManager Content, float scale) : this(Content, Vector3.Zero, scale) { }
        public Cyclop(ContentManager Content, Vector3 position) : this(Content, position, "3D Assets\\Models\\PracticeModel-Enemy") { }
        public Cyclop(ContentManager Content, Vector3 position, float scale) : this(Content, position, "3D Assets\\Models\\PracticeModel-Enemy", scale) { }
        /// <summary>
        /// The default scale is 0.9; other methods divide get_scale() by 0.9, so lengths tuned at
        /// that scale grow with the model.
        /// </summary>
        protected Cyclop(ContentManager Content, Vector3 position, string modelName) : this(Content, position, modelName, 0.9f) { }
        protected Cyclop(ContentManager Content, Vector3 position, string modelName, float scale) : base(null, new Model3D(Content.Load<Model>(modelName)))
        {
            get_model_3D().set_rotation_about_y_offset(MathHelper.PiOver2);
            get_model_3D().set_rotation_about_x(MathHelper.PiOver4);

            set_face_direction(Animation.Direction.Down);
            get_model_3D().set_pivot_offset(0, -17);
            set_frame_dimensions(120, 170);
            // The pivot scales with the sprite: at scale 0.9 it is (54, 121.5).
            set_pivot_offset(scale * new Vector2(60, 135));
            set_scale(scale);

            set_position(position);

            // One cylinder acts as both the physics solid and the volume that can take damage.
            ParallelCylinder cylinder_bounds = new ParallelCylinder(38, 45, Vector3.Zero);

            add_physics_solid(cylinder_bounds);
            add_damagable_solid(cylinder_bounds);

            float speed = 160;
            float health = 240;
            float strength = 1;
            float defense = 0;

            set_attributes(new Attributes(speed, health, strength, defense));

            // Must come after set_scale, because the action builders read get_scale().
            Setup_Animation_And_Actions(Content);

            // Starts invisible; the FadeIn task added next raises Alpha.
            Alpha = 0;
            add_task(new Task.Info(FadeIn));
        }

        /// <summary>
        /// Adds elapsed_time to Alpha on each call and returns itself while Alpha is below 1. Then
        /// it clamps Alpha to exactly 1 and completes. Steps of 0.4 give 0.4, 0.8, 1.2, and the
        /// next call clamps 1.2 to 1.
        /// </summary>
        public Task.Function FadeIn(Tangible tangible, float elapsed_time, Task.Info task)
        {
            float delta = elapsed_time;
            if (tangible.Alpha < 1)
            {
                tangible.Alpha += delta;
                return FadeIn;
            }
            else
            {
                tangible.Alpha = 1;
                return Task.Complete;
            }
        }

        protected virtual void Setup_Animation_And_Actions(ContentManager Content)
        {
            Animation.Info animation_info;

            // This same Info instance is registered for Running, Jumping and Dashing, so a change
            // to it affects all three.
            animation_info = new Animation.Info(6, 11, true).set_frame_duration(0.1f);

            add_animation(Animation.State.Running, animation_info);
            add_animation(Animation.State.Jumping, animation_info);
            add_animation(Animation.State.Dashing, animation_info);

            // Idle and Delaying share one Info instance.
            animation_info = new Animation.Info(0, 0, false);

            add_animation(Animation.State.Idle, animation_info);
            add_animation(Animation.State.Delaying, animation_info);

            RotationAnimation.Info sprite_rotation_info = new RotationAnimation.Info(0);
            RotationAnimation.Info attachment_rotation_info = null;
            // An attachment with no texture, placed at (50, 0, 0) relative to the parent; the
            // fireball sprite below hangs from it.
            TangibleAttachment.Info attachment_info = new TangibleAttachment.Info(null, 0, 0, false, sprite_rotation_info, attachment_rotation_info);
            attachment_info.set_position_relative_to_parent(50, 0, 0);
            attachment_info.set_scale_relative_to_parent(1);
            attachment_info.set_pivot_offset(Vector3.Zero);


            animation_info = new Animation.Info(10, 12, false).set_frame_duration(0.05f).add_attachment(attachment_info);


            Texture2D attack_orb = Content.Load<Texture2D>("AttackOrb-Enemy");
            TangibleAttachment.Info fireball = new TangibleAttachment.Info(attack_orb, 0, 3, false, null, null).set_frame_duration(0.025f);
            fireball.set_position_relative_to_parent(0, 0, 0);
            fireball.set_scale_relative_to_parent(1);
            fireball.set_pivot_offset(new Vector3((attack_orb.Width / 2f) + 25, attack_orb.Height / 2f, 0));

            // Fireball hits push the target along the planar part of the collision overlap, not
            // directly away from the Cyclop.
            ParallelCylinder damage_bounds = new ParallelCylinder(37, 0, Vector3.Zero);
            CollisionVolume damage_volume = new CollisionVolume();
            damage_volume.add(damage_bounds);

            damage_volume.set_damage(30);
            damage_volume.add_audio(new AudioCue("Small Fireball"));
            damage_volume.set_knock_back_distance(150);
            damage_volume.set_knock_back_speed(800.0f);

            damage_volume.set_collision_handler(this.planar_knock_back_from_solid_handler);
            fireball.set_damaging_volume(damage_volume);

            attachment_info.add_attachment(fireball);

            // Countering and Shooting share this animation, so both show the fireball attachment.
            add_animation(Animation.State.Countering, animation_info);
            add_animation(Animation.State.Shooting, animation_info);

            // The infinite frame duration holds one frame for the whole slam.
            animation_info = new Animation.Info(0, 0, false).set_frame_duration(float.PositiveInfinity);
            // Five orbs spaced 2π/5 apart, at offsets 0, 0.4π, 0.8π, 1.2π and 1.6π.
            for (int i = 0; i < 5; ++i)
            {
                animation_info.add_attachment(get_slamming_animation_attachment(attack_orb, ((i * 2.0f) / 5.0f) * MathHelper.Pi));
            }

            add_animation(Animation.State.Slamming, animation_info);

            // Building the dash series also sets mDash_Shake_ActionInfo. Only Dashing and Shooting
            // get cooldown entries.
            mActions = new Dictionary<Action.State, BasicActionInfoSeries>();
            mActionCoolDownTimes = new Dictionary<Action.State, double>();
            mActions.Add(Action.State.Dashing, create_dash_action_series());
            mActionCoolDownTimes.Add(Action.State.Dashing, 0.0);
            mActions.Add(Action.State.Running, create_run_action_series());
            mActions.Add(Action.State.Jumping, create_jump_action_series());
            mActions.Add(Action.State.Shooting, create_shoot_action_series());
            mActionCoolDownTimes.Add(Action.State.Shooting, 0.0);
        }

        private TangibleAttachment.Info get_slamming_animation_attachment(Texture2D attack_orb, float rotation_angle_offset)
        {
            // Equals 1 at the default scale 0.9, so the orbit radius of 69 becomes 69 × scale /
            // 0.9, or about 76.7 at scale 1.0.
            float scale_factor = get_scale() / 0.9f;

            float initial_rotation = 0;
            float lower_limit = float.NegativeInfinity;
            float upper_limit = float.PositiveInfinity;

            IFunction rotation_func = new LinearFunction(-50, 18);

            LoopingBoundedValueManager attachment_rotation = new LoopingBoundedValueManager(initial_rotation, lower_limit, upper_limit, rotation_func);
            RotationAnimation.Info attachment_rotation_info = new RotationAnimation.Info(attachment_rotation);
            RotationAnimation.Info sprite_rotation_info = null;

            TangibleAttachment.Info slam_sphere_info = new TangibleAttachment.Info(null, 0, 0, false, attachment_rotation_info, sprite_rotation_info);
            float position_x_offset = 69 * scale_factor;
            slam_sphere_info.set_position_relative_to_parent(position_x_offset, 0, 0);
            // Each orb's starting angle around the Cyclop is the offset passed in.
            slam_sphere_info.set_rotation_relative_to_parent(rotation_angle_offset);
            slam_sphere_info.set_scale_relative_to_parent(0.8f);
            slam_sphere_info.set_pivot_offset(Vector3.Zero);

            TangibleAttachment.Info fireball = new TangibleAttachment.Info(attack_orb, 0, 0, false, null, null);
            fireball.set_position_relative_to_parent(0, 0, 0);
            fireball.set_rotation_relative_to_parent(MathHelper.Pi / 2);
            fireball.set_scale_relative_to_parent(1f);
            fireball.set_pivot_offset(new Vector3(attack_orb.Width / 2f + 27, attack_orb.Height / 2f + 25, 0));

            slam_sphere_info.add_attachment(fireball);
            return slam_sphere_info;
        }

        /// <summary>
        /// Only the Idle state picks an attack; in every other state this method only counts down
        /// the dash cooldown. The chosen series starts through execute_action, and break leaves the
        /// switch.
        /// </summary>
        protected override void update_AI(GameTime game_time, Entity target, IMap map)
        {
            float scale_factor = get_scale() / 0.9f;

            double elapsed_seconds = game_time.ElapsedGameTime.TotalSeconds;

            // Counts down only while positive, so the timer stops at or just below zero: 0.01 −
            // 0.016 = −0.006.
            if (mActionCoolDownTimes[Action.State.Dashing] > 0)
            {
                mActionCoolDownTimes[Action.State.Dashing] -= elapsed_seconds;
            }
            

            // On a plain map the target's own position is the closest one.
            Vector3 closest_target_position = map is WrappedMap ? (map as WrappedMap).get_closest_target_position(this, target) : target.get_position();
            Vector2 closest_target_planar_position = new Vector2(closest_target_position.X, closest_target_position.Y);
            
            switch (get_action_state())
            {
                case Action.State.Idle:
                    {
                        // Removes any damaging volume left over from the previous attack before
                        // the next one is chosen.
                        clear_damaging_volume();
                        // Faces the nearest copy of the target first, so the shake direction below
                        // comes from the new facing.
                        set_face_direction(closest_target_planar_position - this.get_planar_position());                        
                        Vector2 current_planar_position = this.get_planar_position();
                        // The dash band runs from 175 to 300 at the default scale (about 194 to
                        // 333 at scale 1.0), and applies only once the cooldown has run out.
                        if (mActionCoolDownTimes[Action.State.Dashing] <= 0 && is_within_distance_range(175 * scale_factor, 300 * scale_factor, current_planar_position, closest_target_planar_position))
                        {
                            double chance = Randomizer.NumGen.NextDouble();
                            // The 4 s cooldown starts whether or not the 60% roll picks the dash;
                            // a failed roll falls through to the jump check.
                            mActionCoolDownTimes[Action.State.Dashing] = 4.0;

                            if (chance <= 0.60)
                            {
                                Vector2 face_direction = get_planar_face_direction();
                                // Sideways to the facing, on the opposite side from the right
                                // vector Timed_MoveActionInfo builds: a facing of (1, 0) gives (0,
                                // 1, 0).
                                Vector3 shake_direction = new Vector3(-face_direction.Y, face_direction.X, 0);
                                mDash_Shake_ActionInfo.Direction = shake_direction;

                                execute_action(mActions[Action.State.Dashing]);
                                break;
                            }
                        }
                        // Within 110 (about 122 at scale 1.0), a 50% roll starts the jump-slam;
                        // otherwise the Cyclop runs.
                        if (is_within_distance_range(0, 110 * scale_factor, current_planar_position, closest_target_planar_position))
                        {
                            double chance = Randomizer.NumGen.NextDouble();
                            if (chance <= 0.50)
                            {
                                execute_action(mActions[Action.State.Jumping]);
                                break;
                            }
                        }
                        execute_action(mActions[Action.State.Running]);
                        break;
                    }
            }
        }

        /// <summary>
        /// A single 0.4 s step forward along the facing, with its distance scaled by the speed
        /// attribute, followed by a 0.05 s ending delay.
        /// </summary>
        protected virtual BasicActionInfoSeries create_run_action_series()
        {
            IFunction3 move_func = new LinearFunction3();
            IFunction speed = new LinearFunction(0.5f, 1f);

            float time_duration = 0.4f;
            BasicActionInfo ai = new Timed_MoveActionInfo(move_func, speed, time_duration, Action.State.Running, Animation.State.Running);
            ai.set_face_direction_handler(Direction.current_direction);
            ai.add_action_state_executable_from(Action.State.Running);
            ai.set_ending_delay(0.05f);

            BasicActionInfoSeries action_series = new BasicActionInfoSeries();
            action_series.add(ai);
            return action_series;
        }
        /// <summary>
        /// Rise, fall, set the height to 0, slam with a damaging area, then a 0.45 s recovery.
        /// </summary>
        protected BasicActionInfoSeries create_jump_action_series()
        {
            BasicActionInfoSeries action_series = new BasicActionInfoSeries();
            float initial_speed = 2.0f;
            float deceleration = -4.0f;

            IFunction speed = new LinearFunction(deceleration, initial_speed);
            Vector3 move_direction = new Vector3(0, 0, 1);
            // The rise lasts until the speed line reaches zero: −2 / −4 = 0.5 s.
            float time_duration = -initial_speed / deceleration;
            // The height gained by the rise, used to time the fall.
            float integrated_distance = speed.GetIntegral(time_duration);
            BasicActionInfo ai = new Timed_1DMoveActionInfo(speed, move_direction, time_duration, Action.State.Jumping, Animation.State.Jumping);
            ai.set_face_direction_handler(Direction.current_direction);
            ai.add_action_state_executable_from(Action.State.Running);
            ai.set_beginning_delay(0.5f);
            ai.set_ending_delay(0.05f);

            action_series.add(ai);

            initial_speed = 0.0f;
            deceleration = -12.0f;

            speed = new LinearFunction(deceleration, initial_speed);
            move_direction = new Vector3(0, 0, 1);
            // Time to fall a height d from rest at acceleration 12 is sqrt(2d/12); a height of 0.5
            // gives about 0.29 s.
            time_duration = (float)Math.Sqrt(-2 * integrated_distance / deceleration);
            ai = new Timed_1DMoveActionInfo(speed, move_direction, time_duration, Action.State.Jumping, Animation.State.Jumping);
            ai.set_face_direction_handler(Direction.current_direction);
            action_series.add(ai);

            // Sets the height to 0 no matter where the fall ended, using no time, before the slam.
            Action.Info zero_z_action = new Action.Info(zero_z_position, Action.State.Jumping, Animation.State.Jumping);
            action_series.add(zero_z_action);

            time_duration = 0.35f;
            // With speed 0 the slam stays in place for 0.35 s while its damage volume is on the
            // entity.
            ai = new Timed_MoveActionInfo(0, time_duration, Action.State.Jumping, Animation.State.Slamming);
            ai.add_audio(new AudioCue("thump"));
            ai.set_face_direction_handler(Direction.current_direction);
            ai.add_action_state_executable_from(Action.State.Running);

            ParallelCylinder damage_bounds = new ParallelCylinder(115, 0, Vector3.Zero);
            CollisionVolume damage_volume = new CollisionVolume();

            damage_volume.set_damage(50f);
            damage_volume.add(damage_bounds);
            damage_volume.add_audio((new AudioCue("jab")));

            damage_volume.set_knock_back_distance(200);
            damage_volume.set_knock_back_speed(800f);

            // Each target hit is knocked away from the Cyclop and logged as ignored on the
            // Cyclop's current damaging volume.
            damage_volume.set_collision_handler(this.planar_knock_back_from_attacker_and_ignore_handler);
            ai.set_damaging_volume(damage_volume);

            action_series.add(ai);

            time_duration = 0.45f;
            // Recovery: 0.45 s at speed 0 with the default empty damage volume.
            ai = new Timed_MoveActionInfo(0, time_duration, Action.State.Jumping, Animation.State.Jumping);

            action_series.add(ai);

            return action_series;
        }
        /// <summary>
        /// Shake in place, then ram forward along the facing.
        /// </summary>
        protected virtual BasicActionInfoSeries create_dash_action_series()
        {

            float scale_factor = get_scale() / 0.9f;


            BasicActionInfoSeries action_series = new BasicActionInfoSeries();

            float initial_value = 0;
            // Sizes the shake: 1.2 at the default scale. It is then reused as the ram's speed
            // parameter, 2.5 at the default scale.
            float upper_limit = 1.2f * scale_factor;
            float multiplier = 60.0f;

            IFunction shake_function = new SineFunction(upper_limit, multiplier, initial_value);
            upper_limit = 2.5f * scale_factor;
            Vector3 move_direction = new Vector3(1, 0, 0);
            float time_duration = 0.68f;
            BasicActionInfo ai = new Timed_1DMoveActionInfo(shake_function, move_direction, time_duration, Action.State.Dashing, Animation.State.Dashing);
            ai.set_face_direction_handler(Direction.current_direction);
            ai.add_action_state_executable_from(Action.State.Running);
            // Beginning delay of 0.68 + 0.12 = 0.8 s.
            float beginning_delay = time_duration + 0.12f;
            ai.set_beginning_delay(beginning_delay);
            ai.set_combo_index(0);
            // The cast holds because ai was created as a Timed_1DMoveActionInfo just above;
            // update_AI sets its Direction before each dash.
            mDash_Shake_ActionInfo = (Timed_1DMoveActionInfo)ai;
            action_series.add(ai);

            IFunction3 move_func = new LinearFunction3();
            IFunction speed = new LinearFunction(15, upper_limit);
            // This QuadraticFunction is the speed the ram uses.
            speed = new QuadraticFunction(27, 0.2f, upper_limit);
            time_duration = 0.53f;
            // When applied, the ram's damage volume is moved 15 units ahead along the facing.
            float distance_offset = 15;
            ai = new Timed_RamActionInfo(move_func, speed, time_duration, Action.State.Dashing, Animation.State.Dashing, distance_offset);
            ai.set_face_direction_handler(Direction.current_direction);
            ai.add_action_state_executable_from(Action.State.Running);
            ai.set_ending_delay(1f);

            ParallelCylinder damage_bounds = new ParallelCylinder(38, 0, Vector3.Zero);
            CollisionVolume damage_volume = new CollisionVolume();

            damage_volume.set_damage(70);
            damage_volume.add_audio(new AudioCue("jab"));
            damage_volume.add(damage_bounds);

            damage_volume.set_knock_back_distance(200);
            damage_volume.set_knock_back_speed(800f);

            // Timed_RamActionInfo ends the ram early once the entity's damaging volume reports any
            // ignored volume.
            ai.set_damaging_volume(damage_volume);

            action_series.add(ai);
            return action_series;
        }

        /// <summary>
        /// Bob on a sine along z, drop to ground height, fire a projectile, then a 0.5 s move in
        /// the Dashing state.
        /// </summary>
        protected BasicActionInfoSeries create_shoot_action_series()
        {
            float scale_factor = get_scale() / 0.9f;

            BasicActionInfoSeries action_series = new BasicActionInfoSeries();

            float initial_value = 0;
            float lower_limit = 0 * scale_factor;
            float upper_limit = 70;

            IFunction shake_function = new SineFunction(lower_limit, upper_limit, initial_value);
            Vector3 move_direction = new Vector3(0, 0, 1);
            float time_duration = 0.70f;

            Action.Info ai = new Timed_1DMoveActionInfo(shake_function, move_direction, time_duration, Action.State.Shooting, Animation.State.Shooting);
            ai.set_face_direction_handler(Direction.current_direction);
            ai.set_combo_index(0);

            action_series.add(ai);

            // Returns to ground height at once, using no time, before the shot.
            ai = new Action.Info(zero_z_position, Action.State.Shooting, Animation.State.Idle);
            action_series.add(ai);

            // Content comes from the global manager because this builder is not given a
            // ContentManager.
            ContentManager Content = Global.get_content_manager();

            Texture2D attack_orb = Content.Load<Texture2D>("AttackOrb-Enemy");
            Animation.Info animation_info = new Animation.Info(0, 3, true);
            animation_info.set_sprite_texture(attack_orb);
            Vector3 origin = new Vector3(5, 0, 0);
            Vector3 direction = new Vector3(1, 0, 0);

            // A straight path from the origin (5, 0, 0) along +X.
            IFunction3 function_path = new LinearFunction3(origin, direction);
            IMovementPath movement_path = new DeprecatedMovementPath(function_path);
            // The projectile scale is 1.2 times the relative scale, so 1.2 at the default scale
            // 0.9.
            ai = CreateProjectile(animation_info, COLLISION_HEIGHT, movement_path, scale_factor * 1.2f);
            action_series.add(ai);

            function_path = new LinearFunction3();

            initial_value = -2.5f;
            lower_limit = 5.0f;

            shake_function = new LinearFunction(lower_limit, initial_value);
            // After these reassignments lower_limit is −2.5 and upper_limit is 2.5 / 5 = 0.5. The
            // last step is therefore a 0.5 s move with speed QuadraticFunction(−0.5, 0.5, −2.5),
            // in the Dashing action state.
            lower_limit = initial_value;
            upper_limit = -initial_value / 5;
            shake_function = new QuadraticFunction(-upper_limit, upper_limit, lower_limit);
            ai = new Timed_MoveActionInfo(function_path, shake_function, upper_limit, Action.State.Dashing, Animation.State.Dashing);
            ai.set_face_direction_handler(Direction.current_direction);
            ai.set_ending_delay(1f);

            action_series.add(ai);

            return action_series;
        }

        /// <summary>
        /// Builds the firing step. The projectile's path, look, collision cylinder of height
        /// collisionSolidHeight, and damage of 45 with knock-back are all stored on the returned
        /// Action.Info, whose function is Action.shoot_projectile.
        /// </summary>
        private Action.Info CreateProjectile(Animation.Info animation_info, float collisionSolidHeight, IMovementPath movementPath, float scale)
        {
            Action.Info action = new Action.Info(Action.shoot_projectile, Action.State.Shooting, Animation.State.Idle);
            action.add_audio(new AudioCue("Baseball Bat Swing"));
            action.set_projectile_movement_path(movementPath);
            action.set_projectile_scale(scale);
            action.set_projectile_height_offset(0.0f);
            action.set_projectile_planar_distance_offset(50.0f);
            action.set_projectile_speed(320.0f);
            IFunction speed = new LinearFunction(150.0f, 1000);
            action.set_projectile_speed(speed);
            action.set_projectile_animation_info(animation_info);
            // The pivot is centred on one frame and shifted 27 along x.
            action.set_projectile_pivot_offset(new Vector3((float)animation_info.get_frame_width() / 2 + 27, (float)animation_info.get_frame_height() / 2, 0.0f));
            action.set_projectile_distance(float.PositiveInfinity);
            action.set_projectile_distance(650.0f);
            action.set_projectile_duration(1.5f);

            ParallelCylinder collision_bounds = new ParallelCylinder(37, collisionSolidHeight, Vector3.Zero);

            action.add_collision_solid(collision_bounds);
            CollisionVolume collision_volume = action.get_collision_volume();
            collision_volume.set_damage(45.0f);
            collision_volume.add_audio(new AudioCue("Small Fireball"));
            collision_volume.set_knock_back_distance(150);
            collision_volume.set_knock_back_speed(800.0f);

            action.set_combo_index(-1);

            return action;
        }

        /// <summary>
        /// Stops the Cyclop from hitting or being hit. It cancels actions through
        /// base.cancel_actions, skipping this class's Jumping/Dashing/Dying guard, then enters
        /// Dying so later cancels are ignored, and runs the fade-out.
        /// </summary>
        public override void die()
        {
            base.die();
            get_damagable_volume().clear();
            get_damaging_volume().clear();
            base.cancel_actions();
            // Grows by 10%, e.g. from 0.9 to 0.99.
            set_scale(get_scale() * 1.1f);
            set_action_state(Action.State.Dying);

            float slope = -3.0f;
            float start_alpha = 1.0f;
            IFunction alpha_function = new LinearFunction(slope, start_alpha);
            // 1/3 s, when an alpha starting at 1 with slope −3 reaches 0.
            float time_duration = -start_alpha / slope;
            Action.Info ai = new Timed_DeathAction(alpha_function, time_duration, Action.State.Dying, Animation.State.Idle);
            ai.add_action_state_executable_from(Action.State.Dying);
            execute_action(ai);
        }

        /// <summary>
        /// The jump, dash and death cannot be interrupted: cancel_actions calls, including those
        /// from the knock-back handlers, do nothing in those states.
        /// </summary>
        public override void cancel_actions()
        {
            switch (get_action_state())
            {
                case Action.State.Jumping:
                case Action.State.Dashing:
                case Action.State.Dying:
                    return;
                default:
                    base.cancel_actions();
                    break;
            }
        }

        /// <summary>
        /// Completes in the same call and hands back all of elapsed_time as remaining duration, so
        /// the step uses no time. It sets this Cyclop's height, not the height of the entity
        /// argument.
        /// </summary>
        protected Action.Function zero_z_position(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
        {
            set_position_z(0);
            action.set_remaining_duration(elapsed_time);
            return Action.Complete;
        }

        /// <summary>
        /// Knocks the target directly away from the attacker on the plane, toward its nearest
        /// wrapped copy on a WrappedMap. The distance and speed come from the attacker's damaging
        /// volume.
        /// </summary>
        private void planar_knock_back_from_attacker_and_ignore_handler(Tangible attacker, Tangible target, CollisionInfo collisionInfo)
        {
            if (target is Entity)
            {
                Entity t = (Entity)target;
                t.cancel_actions();
            }

            CollisionVolume attacker_damagingVolume = attacker.get_damaging_volume();
            IMap map = attacker.get_map();
            if (map is WrappedMap)
            {
                Vector3 closest_target_position = (map as WrappedMap).get_closest_target_position(attacker, target);
                Vector2 closest_target_planar_position = new Vector2(closest_target_position.X, closest_target_position.Y);
                Vector2 knock_back_direction = closest_target_planar_position - attacker.get_planar_position();

                // A target at exactly the attacker's position is pushed along +X instead of in a
                // zero direction.
                if (knock_back_direction == Vector2.Zero)
                {
                    knock_back_direction.X = 1;
                }

                target.add_task(new Task.Info(Task.move, new Vector3(knock_back_direction.X, knock_back_direction.Y, 0), attacker.get_up_direction(), new MovementPath(), float.PositiveInfinity, attacker_damagingVolume.get_knock_back_distance(), attacker_damagingVolume.get_knock_back_speed()));
            }
            else
            {
                Vector2 knock_back_direction = target.get_planar_position() - attacker.get_planar_position();
                if (knock_back_direction == Vector2.Zero)
                {
                    knock_back_direction.X = 1;
                }

                target.add_task(new Task.Info(Task.move, new Vector3(knock_back_direction.X, knock_back_direction.Y, 0), attacker.get_up_direction(), new MovementPath(), float.PositiveInfinity, attacker_damagingVolume.get_knock_back_distance(), attacker_damagingVolume.get_knock_back_speed()));
            }
            // Adds the target's damagable volume to the attacker's ignore log; Timed_RamActionInfo
            // checks the count of these entries.
            attacker_damagingVolume = attacker.get_damaging_volume();
            attacker_damagingVolume.log_ignored_collision_volume(target.get_damagable_volume());
        }

        /// <summary>
        /// Pushes along the planar part of the collision overlap instead of away from the attacker,
        /// and logs nothing as ignored.
        /// </summary>
        private void planar_knock_back_from_solid_handler(Tangible attacker, Tangible target, CollisionInfo collisionInfo)
        {
            if (target is Entity)
            {
                Entity t = (Entity)target;
                t.cancel_actions();
            }

            CollisionVolume attacker_damagingVolume = attacker.get_damaging_volume();
            Vector3 knock_back_direction_3 = collisionInfo.get_overlap_extent();
            Vector2 knock_back_direction_2 = new Vector2(knock_back_direction_3.X, knock_back_direction_3.Y);

            target.add_task(new Task.Info(Task.move, new Vector3(knock_back_direction_2.X, knock_back_direction_2.Y, 0), attacker.get_up_direction(), new MovementPath(), float.PositiveInfinity, attacker_damagingVolume.get_knock_back_distance(), attacker_damagingVolume.get_knock_back_speed()));
        }

        /// <summary>
        /// Each step sets the entity's Alpha from mAlphaFunc at the clamped elapsed time, and
        /// completes when the duration is reached. Unlike Timed_MoveActionInfo, it calls Complete
        /// virtually, so Timed_DeathAction's override runs.
        /// </summary>
        protected class Timed_ChangeAlphaAction : BasicActionInfo
        {
            private IFunction mAlphaFunc;
            protected float mEndTime;
            protected float mTotalElapsedTime;


            public Timed_ChangeAlphaAction(IFunction alphaFunc, float timeDuration, Enum actionState, Enum animationState) : base(actionState, animationState)
            {
                mAlphaFunc = alphaFunc;
                mEndTime = timeDuration;
                mTotalElapsedTime = 0;
            }

            protected override Action.Function Setup(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
            {
                base.Setup(entity, call_state, elapsed_time, action);
                entity.reset_move_direction();
                ResetData();

                return Process(entity, call_state, elapsed_time, action);
            }
            protected virtual Action.Function Process(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
            {
                mTotalElapsedTime += elapsed_time;
                float remaining_duration = 0;

                // Clamping makes the last alpha exactly the function's value at the duration, e.g.
                // 1 − 3 × (1/3) = 0 for the death fade.
                if (mTotalElapsedTime > mEndTime)
                {
                    remaining_duration = mTotalElapsedTime - mEndTime;
                    mTotalElapsedTime = mEndTime;
                }

                float current_alpha = mAlphaFunc.GetValue(mTotalElapsedTime);
                entity.Alpha = current_alpha;

                if (mTotalElapsedTime == mEndTime)
                {
                    return Complete(entity, call_state, remaining_duration, action);
                }

                return Process;
            }

            private void ResetData()
            {
                mTotalElapsedTime = 0;
            }
        }

        protected class Timed_DeathAction : Timed_ChangeAlphaAction
        {
            public Timed_DeathAction(IFunction alphaFunc, float timeDuration, Enum actionState, Enum animationState) : base(alphaFunc, timeDuration, actionState, animationState) { }
            protected override Action.Function Complete(Entity entity, Control.CallState call_state, float remaining_duration, Action.Info action)
            {
                // Terminates the entity before the base clears its damaging volume and completes.
                entity.terminate();
                return base.Complete(entity, call_state, remaining_duration, action);
            }
        }

        /// <summary>
        /// A forward move whose damage volume sits ahead of the entity and which stops once that
        /// volume has logged an ignored volume.
        /// </summary>
        internal class Timed_RamActionInfo : Timed_MoveActionInfo
        {
            /// <summary>
            /// Distance the damage volume is moved along the facing each time it is applied.
            /// </summary>
            private float mForwardDamageCollisionDistOffset;

            public Timed_RamActionInfo(IFunction3 moveFunction, IFunction speed, float timeDuration, Enum actionState, Enum animationState, float damageCollisionFowardDistOffset) : base(moveFunction, speed, timeDuration, actionState, animationState)
            {
                mForwardDamageCollisionDistOffset = damageCollisionFowardDistOffset;
            }
            public Timed_RamActionInfo(float speed, float timeDuration, Enum actionState, Enum animationState, float damageCollisionFowardDistOffset) : this(new LinearFunction3(), new ConstantFunction(speed), timeDuration, actionState, animationState, damageCollisionFowardDistOffset) { }
            /// <summary>
            /// Facing (0, 1, 0) with an offset of 15 moves the copy by (0, 15, 0).
            /// </summary>
            protected override void apply_damaging_volume(Entity entity)
            {
                Vector3 face_direction = entity.get_face_direction();
                CollisionVolume damaging_volume = mDamageVolume.copy();
                damaging_volume.move(face_direction * mForwardDamageCollisionDistOffset);
                entity.set_damaging_volume(damaging_volume);
            }
            protected override Action.Function Process(Entity entity, Control.CallState call_state, float elapsed_time, Action.Info action)
            {
                // Ends at once and passes all of this step's time on as remaining duration.
                if (entity.get_damaging_volume().get_num_ignored_collision_volumes() > 0)
                {
                    set_remaining_duration(elapsed_time);
                    return base.Complete(entity, call_state, elapsed_time, action);
                }

                // Steps the path like the base Process, but without the base speed modifier and
                // without the Dying check.
                Vector3 delta_pos = entity.get_position() - mPrevPos;
                mPosOffset += delta_pos;
                mTotalElapsedTime += elapsed_time;
                float remaining_duration = 0;

                if (mTotalElapsedTime > mEndTime)
                {
                    remaining_duration = mTotalElapsedTime - mEndTime;
                    mTotalElapsedTime = mEndTime;
                }

                float integrated_distance = mSpeed.GetIntegral(mTotalElapsedTime) * entity.get_attributes().get_speed();
                Vector3 new_position = mMoveFunction.GetPositionByX(integrated_distance) + mPosOffset;
                mPrevPos = new_position;

                entity.set_position(new_position);

                if (mTotalElapsedTime == mEndTime)
                {
                    return base.Complete(entity, call_state, remaining_duration, action);
                }

                return Process;
            }

        }
    }
}
