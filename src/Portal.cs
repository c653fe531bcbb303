/*
 * Runs a portal into the second level. The constructor builds twelve orbs as rotating attachments
 * on one shared animation, starts the portal at zero alpha behind a fade-in task and plays two
 * audio cues. Each AI update first hides the orbs once all twelve attachments exist. While Idle,
 * it pushes the orbs outward by growing one shared radius and fades them in. That same radius is
 * the entry range: once the target is inside it and the orbs sit past 240 units, the portal loads
 * the level 2 map, makes it the root node and gives the target new attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Windows_Game_2010_01_23
{
    public class Portal : AIEntity
    {
        /// <summary>
        /// Holds each orb attachment the constructor builds, in creation order.
        /// </summary>
        private List<AnimationAttachment.Info> mOrbs = new List<AnimationAttachment.Info>();
        /// <summary>
        /// Grows each frame and is also the radius used for the player entry check.
        /// </summary>
        private float mOrbRadius = 10;
        /// <summary>
        /// Set once the orbs have been hidden, so the hiding pass runs only once and the Idle
        /// expansion waits for it.
        /// </summary>
        private bool mAddedOrbAttachments = false;
        /// <summary>
        /// Rotation rate handed to every orb's rotation manager; field initializers run before the
        /// constructor body, so it is already set when the orbs are built.
        /// </summary>
        private float mNormalOrbSpeed = .75f;
        private const float DEFAULT_ORB_SCALE = .6f;
        private const float ORB_EXPANDED_RADIUS = 300;
        private const int NUM_ORBS = 12;

        /// <summary>
        /// Chains to the parameterless constructor, so animations, fade-in and audio are set up
        /// before the position is applied.
        /// </summary>
        public Portal(Vector3 position) : this()
        {
            set_position(position);
        }

        // PLEASE USE THIS CONSTRUCTOR
        public Portal()
            : base(null, null)
        {
            Animation.Info animation = new Animation.Info(0,0,false);
            // One animation object is registered for Delaying, Idle and Running, so all three
            // states share the same orb attachments.
            add_animation(Animation.State.Delaying, animation);
            ContentManager contentManager = Global.get_content_manager();
            Texture2D orbTexture = contentManager.Load<Texture2D>("PortalOrb");
            animation.set_frame_duration(Single.PositiveInfinity);
            for (int i = 0; i < NUM_ORBS; i++)
            {
                // Spaces the orbs evenly around a full turn: the offset is i times 2π/12, so orb 3
                // starts at π/2 and neighbours sit π/6 apart.
                float orbRotationAngleOffset = (i*2 / (float)NUM_ORBS) * (float)Math.PI;
                AnimationAttachment.Info att = get_orb_animation_attachment(orbTexture, orbRotationAngleOffset);
                animation.add_attachment(att);
                mOrbs.Add(att);
            }

            add_animation(Animation.State.Idle, animation);
            add_animation(Animation.State.Running, animation);
            
            // Starts the portal invisible; the FadeIn task then raises alpha each frame until it
            // reaches one.
            Alpha = 0;
            // Add Portal Task to Fade In
            add_task(new Task.Info(FadeIn));

            // add opening noise
            AudioCue openingAudio = new AudioCue("signature-22");
            openingAudio.play();

            // add background music
            AudioCue backgroundMusic = new AudioCue("Snake Hips");
            backgroundMusic.play();
        }


        protected override void update_AI(GameTime game_time, Entity target, IMap map)
        {
            // On a plain map the target's own position is the closest one.
            Vector3 wrapTarget = map is WrappedMap ? (map as WrappedMap).get_closest_target_position(this, target) : target.get_position();
            // Only X and Y are kept, to match the planar position used in the entry check.
            Vector2 targetPosition = new Vector2(wrapTarget.X, wrapTarget.Y);
            
            Action.State actionState = get_action_state();
            // Waits until all twelve orb attachments are reported, then zeroes each orb's first
            // child alpha so the Idle fade-in starts from nothing.
            if (!mAddedOrbAttachments && get_attached_animations() != null && get_attached_animations().Count == NUM_ORBS)
            {
                IEnumerable<Sprite> orbs = get_attached_animations();
                foreach(Sprite orb in orbs)
                {
                    if((orb.get_children().First.Value is Tangible)) 
                            ((Tangible)orb.get_children().First.Value).Alpha = 0f;
                }
                mAddedOrbAttachments = true;
            }

            switch (actionState)
            {
                case (Action.State.Idle):
                    if (mAddedOrbAttachments)
                    {
                        IEnumerable<Sprite> orbs = get_attached_animations();
                        // Expand orbs to be outside of portal when target1 enters portal.
                        foreach (var orb in orbs)
                        {
                            // Each orb raises the shared radius before taking it, so with twelve
                            // orbs the radius climbs about 120 units per second and later orbs sit
                            // slightly further out within a frame; from 10 it passes 240 after
                            // roughly 1.9 seconds, and once it reaches 300 no orb is moved again.
                            if (mOrbRadius < ORB_EXPANDED_RADIUS)
                            {
                                mOrbRadius += 10 * (float)game_time.ElapsedGameTime.TotalSeconds;
                                if (mOrbRadius > ORB_EXPANDED_RADIUS)
                                {
                                    mOrbRadius = ORB_EXPANDED_RADIUS;
                                }
                                orb.set_fundamental_position(new Vector3(mOrbRadius, 0, 0));
                            }
                        }

                        // Fade outside of the portal in
                        foreach (var orb in orbs)
                        {
                            // FadeIn is called directly here, so its returned step is dropped;
                            // each orb gains 0.2 alpha per second until it holds at one.
                            if ((orb.get_children().First.Value is Tangible))
                                FadeIn((Tangible)orb.get_children().First.Value, (float)game_time.ElapsedGameTime.TotalSeconds, null);
                        }
                    }

                    // Check collision with player.
                    if (is_within_distance_range(0, mOrbRadius, get_planar_position(), targetPosition))
                    {
                        // If we have entered the level.
                        IEnumerable<Sprite> orbs = get_attached_animations();
                        // The first orb's distance out serves as the readiness test, so entering
                        // only works after the expansion has passed 240 units.
                        if (orbs.First().get_fundamental_position().X > 240)
                        {
                            String[] maps = new String[1];
                            maps[0] = "Content/Level2/Level2_Map1.xml";
                            List<TiledMap> tileMaps = new List<TiledMap>();
                            foreach (String mapPath in maps)
                            {
                                // The map is taken from the program's folder, as the content is;
                                // without it there is no level to enter.
                                String mapFile = System.IO.Path.Combine(AppContext.BaseDirectory, mapPath);
                                if (System.IO.File.Exists(mapFile))
                                {
                                    tileMaps.Add(new TiledMap(mapFile, Global.get_content_manager()));
                                }
                                else
                                {
                                    throw new System.IO.FileNotFoundException("A level 2 map is missing: " + mapPath);
                                }
                            }
                            // The new level receives the loaded tile maps and the same target
                            // object.
                            GameWrappedMap_Level_2 level = new GameWrappedMap_Level_2(tileMaps, target);
                            Game1.set_root_node(level);
                            float speed = 160;
                            float health = 500;
                            float strength = 1f;
                            float defense = 0f;
                            Attributes playerStats = new Attributes(speed, health, 
                                                                    strength, defense);
                            target.set_attributes(playerStats);
                        }
                    
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds 0.2 alpha per second of elapsed time while alpha is below one and returns itself to
        /// run again. A step may overshoot, as 0.99 plus 0.02 gives 1.01, and the next call snaps
        /// alpha to one and returns Complete. The task argument is not read, so update_AI passes
        /// null.
        /// </summary>
        public Task.Function FadeIn(Tangible tangible, float elapsed_time, Task.Info task)
        {
            float alphaChange = .2f * elapsed_time;
            if (tangible.Alpha < 1f)
            {
                tangible.Alpha += alphaChange;
                return FadeIn;
            }
            tangible.Alpha = 1f;
            return Task.Complete;
        }

        /// <summary>
        /// Builds an orb from two nested attachments: an outer arm placed mOrbRadius out along X
        /// and turned by the orb's angle offset, spun at a constant rate, and an inner attachment
        /// that draws the texture.
        /// </summary>
        private AnimationAttachment.Info get_orb_animation_attachment(Texture2D attack_orb, float rotation_angle_offset)
        {
            float initialRotation = 0;
            float minVal = float.NegativeInfinity;
            float maxVal = float.PositiveInfinity;
            IFunction velocityRamp = new ConstantFunction(mNormalOrbSpeed);
            LoopingBoundedValueManager boundedValueManager = new LoopingBoundedValueManager(initialRotation, minVal, maxVal, velocityRamp);

            RotationAnimation.Info rotationalAnimInfo = new RotationAnimation.Info(boundedValueManager);
            RotationAnimation.Info rotationAttachedAnimInfo = null;

            AnimationAttachment.Info animAtt = new AnimationAttachment.Info(null, 0, 0, false, rotationalAnimInfo, rotationAttachedAnimInfo);
            // Read at construction, while mOrbRadius is still 10; update_AI later moves the orbs
            // out with set_fundamental_position.
            float attackDist = mOrbRadius;
            animAtt.set_position_relative_to_parent(attackDist, 0.0f, 0.0f);   // Pos relative to parent.
            animAtt.set_rotation_relative_to_parent(rotation_angle_offset);
            animAtt.set_scale_relative_to_parent(1.0f);
            animAtt.rotates_independent_of_parent(true);

            Vector3 pivotOffset = Vector3.Zero; // Spin around the parent not around the attachment's "pivot".
            animAtt.set_pivot_offset(pivotOffset);

            TangibleAttachment.Info orbAtt = new TangibleAttachment.Info(attack_orb, 0, 0, false, null, null);
            orbAtt.set_position_relative_to_parent(0, 0, 0);
            orbAtt.set_rotation_relative_to_parent(MathHelper.PiOver2);

            // Note that scale is relative to parent. Since the animation of attack_orb is already 8x the size of the player, 
            // it is not wise to scale it up just as high. 
            orbAtt.set_scale_relative_to_parent(DEFAULT_ORB_SCALE);
            pivotOffset = new Vector3(attack_orb.Width / 2f + 27, attack_orb.Height / 2f, 0);    // Spin around the "pivot" of the attachment.
            orbAtt.set_pivot_offset(pivotOffset);

            animAtt.add_attachment(orbAtt);
            return animAtt;
        }
    }
}
