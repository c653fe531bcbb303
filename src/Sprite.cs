/*
 * Draws a textured, frame-animated sprite that is also a scene-graph node, passing position,
 * rotation and scale down to its child sprites. Update advances the rotation animations,
 * recomputes the position offset they cause (which get_position adds to the stored position),
 * steps the animation frame and recurses into children with the accumulated parent angles and
 * scale. Draw walks the same tree and draws each node's children in two depth-sorted groups, one
 * before the node's own image and one after it. set_animation swaps the texture, frame size,
 * rotation animations and attached child sprites together, detaching the sprites that the previous
 * animation attached. Setters subtract the current rotation offset so that get_position returns
 * the value that was given.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    //-------------------------------------------------------------------------------------------
    public class Sprite : SceneGraph.DataNode<Sprite>
    {
        /// <summary>
        /// Set by both die() and terminate(), and read back through has_died().
        /// </summary>
        private bool m_is_dead;
        /// <summary>
        /// Set only by terminate(), which also sets m_is_dead, so a terminated sprite always
        /// reports has_died() as well.
        /// </summary>
        private bool m_is_terminated;   // is true if sprite data is purged from the simulation
        /// <summary>
        /// A start and end frame of 0 with no looping make the default animation a single frame
        /// that never changes.
        /// </summary>
        private const uint DEFAULT_START_FRAME = 0;
        private const uint DEFAULT_END_FRAME = 0;
        private const bool NO_LOOP = false;

        /// <summary>
        /// Width and height follow the frame size; load_frame moves X and Y to pick the frame
        /// within the texture.
        /// </summary>
        private Rectangle m_draw_region; // region of the texture to draw the sprite from (each individual sprite is an animation frame of the texture)
        private Texture2D m_texture; // texture holds the image responsible for the sprite
        /// <summary>
        /// This sprite's own scale factor: Update and Draw multiply it into the inherited scale,
        /// and get_width, get_height, get_visible_region and intersects use it directly.
        /// </summary>
        private float m_scale = 1.0f;

        /// <summary>
        /// Frame size in texture pixels, and the grid step load_frame uses. A zero width or height
        /// means unset, and set_frame_dimensions fills it from the texture.
        /// </summary>
        private Dimension2D m_frame_dimensions = new Dimension2D(0, 0);

        /// <summary>
        /// Stored without the rotation offset; get_position adds
        /// m_rotation_animation_position_offset on top of it.
        /// </summary>
        private Vector3 m_position = new Vector3(0.0f, 0.0f, 0.0f); // position is in 3-space, this isn't really being used before it gets translated to 2D though!
        /// <summary>
        /// set_pivot_offset shifts m_position by the same change, so changing the pivot does not
        /// move the image itself.
        /// </summary>
        private Vector3 m_pivot_offset = new Vector3(0.0f, 0.0f, 0.0f); // is relative to the image, the point around which the sprite is rotated. note that
                                                                        // rotating does not change the position vector
                                                                        // this can only be screwed up by setting this while the sprite has rotation not zero!!!

        private Vector3 m_rotation_animation_position_offset = Vector3.Zero;

        //-------------------------------------------------------------------------------------------
        Animation.Info m_animation = new Animation.Info(DEFAULT_START_FRAME, DEFAULT_END_FRAME, NO_LOOP);
        /// <summary>
        /// Static planar angle in radians, set by set_rotation and read through get_rotation, which
        /// returns 0 while m_apply_rotation is false.
        /// </summary>
        private float m_planar_rotation;
        /// <summary>
        /// Per-sprite rotation animations, where null means no rotation of that kind. set_animation
        /// replaces both from the animation, and Update advances them every tick.
        /// </summary>
        private RotationAnimation.Info m_planar_rotation_animation = null;
        private RotationAnimation.Info m_vertical_rotation_animation = null;
        //-------------------------------------------------------------------------------------------
        private float m_frame_counter; // holds time passerby to let us know if we should move to the next frame of animation
        /// <summary>
        /// Frame index into the texture grid. animate advances it and loads it into m_draw_region
        /// through load_frame on each Update of a sprite that has a texture.
        /// </summary>
        private uint m_current_frame;   // current

        //-------------------------------------------------------------------------------------------
        public bool IsVisible { get; set; } // whether or not to draw the sprite

        /// <summary>
        /// When false, get_rotation returns 0 and draw_self passes no rotation to Camera.Draw.
        /// Animation angles still feed the position offset.
        /// </summary>
        private bool m_apply_rotation = true; // whether to apply sprite texture rotation when drawing the sprite -
                                              // this is mainly a convenience for debugging - this is not a property!

        //-------------------------------------------------------------------------------------------
        public float Alpha { get; set; } // the alpha (transparency) of the sprite (1 being completely opaque, 0 being totally transparent)
        /// <summary>
        /// Holds the sprites that set_animation attached as children for the current animation.
        /// They are detached and the list is cleared when the animation changes, and
        /// reset_animation resets them together with this sprite.
        /// </summary>
        Collection m_temp_attached_animations = new Collection(); // hack-around for sprites that keep getting attached

        //-------------------------------------------------------------------------------------------
        // CONSTRUCTORS
        //-------------------------------------------------------------------------------------------
        public Sprite() : base()
        {
            // The node's data is the sprite itself, so get_data() on a child node returns the
            // child Sprite that Update and Draw recurse into. Visibility and full opacity are set
            // here because the auto-properties would otherwise start as false and zero.
            set_data(this);
            IsVisible = true;
            Alpha = 1.0f;
        }

        //-------------------------------------------------------------------------------------------
        public Sprite(Texture2D texture) : this()
        {
            m_texture = texture;
            // The frame size is taken from the whole texture, so a sprite built this way shows the
            // entire image as one frame until set_frame_dimensions or set_animation changes it.
            set_frame_dimensions_to_texture_dimensions();
        }

        //-------------------------------------------------------------------------------------------
        public Sprite(GraphicsDevice gdc, string texture_filename) : this()
        {
            // Loading goes through the virtual LoadContentFromFile, so an override in a derived
            // class runs here, after the defaults above have been set.
            LoadContentFromFile(gdc, texture_filename);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void LoadContentFromFile(GraphicsDevice gdc, string texture_filename)
        {
            m_texture = Texture2D.FromFile(gdc, texture_filename);
            // Unlike the texture constructor, this keeps any frame size already set and fills only
            // the dimensions that are still zero from the texture.
            set_frame_dimensions();
        }

        //-------------------------------------------------------------------------------------------
        private void set_frame_dimensions()
        {
            // Each axis is filled separately, so a preset width with a zero height keeps the width
            // and takes the height from the texture.
            if ( m_frame_dimensions.Width == 0)
            {
                m_frame_dimensions.Width = (uint)m_texture.Width;
            }
            if (m_frame_dimensions.Height == 0)
            {
                m_frame_dimensions.Height = (uint)m_texture.Height;
            }
            // The draw region goes back to the top-left frame whatever the current frame is; the
            // next load_frame moves it.
            m_draw_region = new Rectangle(0, 0, (int)m_frame_dimensions.Width, (int)m_frame_dimensions.Height);
        }

        //-------------------------------------------------------------------------------------------
        public bool load_frame(uint frame_number)
        {
            // Frames are read left to right and wrap into rows across the texture width. The
            // linear pixel offset divided by the texture width gives the row, and the remainder
            // gives the column offset. For a 256x128 texture with 64x32 frames, frame 5 gives 320,
            // so row 1, x 64 and y 32.
            int offset_x = (int)(m_frame_dimensions.Width * frame_number);
            int offset_y = offset_x / m_texture.Width;

            offset_x -= m_texture.Width * offset_y;
            offset_y *= (int) m_frame_dimensions.Height;

            // A frame past the last row leaves m_draw_region unchanged and returns false. With the
            // sizes in the example, frame 16 lands on row 4 at y 128, which is not below the
            // height of 128. animate ignores the result, so such a frame keeps the previous
            // region.
            if (offset_y < m_texture.Height)
            {
                m_draw_region.X = offset_x;
                m_draw_region.Y = offset_y;
                return true;
            }
            return false;
        }

        //-------------------------------------------------------------------------------------------
        public override void Update(GameTime game_time)
        {
            // Entry point for a sprite updated directly: it starts with no parent rotation and a
            // scale of one, and its children are reached through the private overload.
            Update(game_time, 0.0f, 0.0f, 1.0f);
        }

        //-------------------------------------------------------------------------------------------
        private void Update(GameTime game_time, float parent_planar_rotation, float parent_vertical_rotation, float parent_scale)
        {
            float elapsed_time = (float)game_time.ElapsedGameTime.TotalSeconds;

            // The rotation animations advance first, so the position offset and the angles passed
            // to children below use this tick's angles.
            update_rotations(elapsed_time);

            // The zeroing matters: get_rotated_position_offset reads get_position(), which adds
            // this field. Clearing it first makes the new offset come from m_position alone, so
            // last tick's offset does not build up.
            m_rotation_animation_position_offset = Vector3.Zero;
            m_rotation_animation_position_offset = get_rotated_position_offset(parent_planar_rotation, 
                                                                                parent_vertical_rotation,
                                                                                parent_scale);

            // animate ends in load_frame, which reads the texture's width and height, so a sprite
            // without a texture skips frame stepping entirely.
            if (m_texture != null) // why is this required?
            {
                animate(elapsed_time);
            }

            float planar_rotation;
            float vertical_rotation;
            float scale;
            // Children receive accumulated values: the parent angle plus this sprite's static
            // rotation plus its planar animation angle, the parent's vertical angle plus its own
            // vertical animation angle, and the product of the scales. A parent angle of 0.5, a
            // rotation of 0.25 and an animation angle of 0.25 pass 1.0 on to the children.
            if (get_children() != null && get_children().Count > 0)
            {
                planar_rotation = parent_planar_rotation + get_rotation();
                if( m_planar_rotation_animation != null )
                {
                    planar_rotation += m_planar_rotation_animation.get_angle();
                }

                vertical_rotation = parent_vertical_rotation;
                if (m_vertical_rotation_animation != null)
                {
                    vertical_rotation += m_vertical_rotation_animation.get_angle();
                }

                scale = parent_scale * get_scale();

                // Every child node is visited through get_data(), whether or not the node itself
                // is a Sprite.
                foreach (SceneGraph.DataNode<Sprite> sprite_node in get_children())
                {
                    sprite_node.get_data().Update(game_time,
                                                  planar_rotation,
                                                  vertical_rotation,
                                                  scale);
                }
            }
        }

        //-------------------------------------------------------------------------------------------
        private void update_rotations(float elapsed_time)
        {
            if( m_planar_rotation_animation != null )
            {
                m_planar_rotation_animation.update(elapsed_time);
            }

            if (m_vertical_rotation_animation != null)
            {
                m_vertical_rotation_animation.update(elapsed_time);
            }
        }

        //-------------------------------------------------------------------------------------------
        private Vector3 get_rotated_position_offset(float parent_planar_rotation, 
                                                    float parent_vertical_rotation,
                                                    float parent_scale)
        {
            // An animation that rotates independently of its parent ignores the inherited angles
            // for this offset, although Update still passes the accumulated angles on to the
            // children.
            if( m_animation.rotates_independent_of_parent() )
            {
                parent_planar_rotation = 0.0f;
                parent_vertical_rotation = 0.0f;
            }

            //// Get any data that we need for caluclations that are independent of rotation   

            Vector3 translate = Vector3.Zero;

            float scale = 1.0f;
            
            //// Rotate each vector data in the required direction

            //// Must rotate all position data and direction vectors
                // rotate the vector from pivot to origin
                // rotate the vector from origin to set plane

            if (m_planar_rotation_animation != null ||
                m_vertical_rotation_animation != null )
            {
                // The vector runs from the pivot to the frame center and is then shifted by the
                // current position. Because Update cleared the rotation offset just before this
                // call, get_position here returns the raw m_position.
                Vector3 vector_from_pivot_to_set_plane = new Vector3(get_unscaled_frame_center(), 0.0f) - m_pivot_offset + get_position();
                Vector3 offset = scale * vector_from_pivot_to_set_plane;

                if (m_planar_rotation_animation != null)
                {
                    float planar_angle = m_planar_rotation_animation.get_angle()
                                        + parent_planar_rotation
                                        + get_rotation();

                    // A zero total angle adds nothing, and neither does a zero offset vector,
                    // since it has nothing to rotate; both leave translate unchanged.
                    if (planar_angle != 0.0f)
                    {
                        Vector2 planar_offset = new Vector2(offset.X, offset.Y);

                        if (planar_offset != Vector2.Zero)
                        {
                            // The rotated offset minus the original offset gives the displacement,
                            // so translate holds how far the rotation moves the center, not where
                            // the center ends up. offset.Z is added to the Z axis unchanged.
                            Vector2 planar_offset_vector = MathExt.get_rotated_vector(planar_offset, planar_angle) - planar_offset;
                            translate += new Vector3(planar_offset_vector, offset.Z );
                        }
                    }
                }
                // The vertical part works in the plane spanned by the planar direction and the Z
                // axis. The length of the offset's Y and Z parts is rotated by the negated
                // vertical angle; the first component is laid along the direction a quarter turn
                // from the planar angle, and the second along Z.
                if (m_vertical_rotation_animation != null)
                {
                    // y component is the magnitude of the vector components that are planar to the damn 
                    // the x component is the magnitude of the vector in the z direction

                    float vertical_angle = m_vertical_rotation_animation.get_angle()
                                          + parent_vertical_rotation;

                    if (vertical_angle != 0.0f)
                    {
                        //----------------------------------------------------------------------
                        // get the planar angle - whether from recently updated animation or from what was set before the animation
                        //----------------------------------------------------------------------
                        float planar_angle = parent_planar_rotation + get_rotation();
                        if (m_planar_rotation_animation != null)
                        {
                            // When a planar animation exists, its angle alone is used here,
                            // without the parent angle and static rotation that the planar branch
                            // above adds.
                            planar_angle = m_planar_rotation_animation.get_angle();
                        }
                        //----------------------------------------------------------------------
                        // get the vector that points in the direction of the planar animation
                        //----------------------------------------------------------------------
                        Vector3 planar_direction_vector = new Vector3( MathExt.get_vector(planar_angle + MathExt.PI_OVER_2), 0.0f );
                        //----------------------------------------------------------------------
                        float planar_vector_magnitude = scale * new Vector2( offset.Y, offset.Z ).Length();
                        // A zero length means the frame center sits on the pivot, so the vertical
                        // rotation has nothing to move.
                        if (planar_vector_magnitude != 0.0f)
                        {
                            Vector2 planar_offset_vector = MathExt.get_rotated_vector( new Vector2(planar_vector_magnitude, 0.0f), -vertical_angle);

                            Vector3 up_vector = new Vector3(0.0f, 0.0f, 1.0f);

                            translate += planar_offset_vector.X * planar_direction_vector + planar_offset_vector.Y * up_vector;
                        }
                    }
                }
            }

            //----------------------------------------------------------------------
            // now for some hackery
            //----------------------------------------------------------------------

            if( scale != 1.0f )
            {
                // this makes sure sprites that are attached to a parent scale around that parent in a standard way! 

                Vector3 rotate_about_center = (1.0f - scale) * (get_position() - m_rotation_animation_position_offset);
                translate -= rotate_about_center;
            }

            // The result becomes m_rotation_animation_position_offset, which get_position adds to
            // m_position until the next Update recomputes it.
            return translate;
        }

        //-------------------------------------------------------------------------------------------
        public override void Draw(SpriteBatch sprite_batch)
        {
            // Draws the whole subtree through the default camera, starting at the screen origin
            // with no inherited rotation and a scale of one.
            Draw(Camera.get_default_camera(), sprite_batch);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void Draw(Camera.Info camera, SpriteBatch sprite_batch)
        {
            Draw(camera, sprite_batch, Vector2.Zero, 0.0f, 0.0f, 1.0f);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void Draw(Camera.Info camera,
                                 SpriteBatch sprite_batch,
                                 Vector2 parent_position,
                                 float parent_planar_rotation,
                                 float parent_vertical_rotation,
                                 float parent_scale)
        {
            // An invisible sprite also skips its children, so hiding a parent hides everything
            // attached to it.
            if (IsVisible)
            {
                // Scale and screen position build up down the tree: each child adds its own screen
                // position to its parent's and multiplies in its own scale.
                float scale = parent_scale * get_scale();
                Vector2 position = parent_position + get_screen_position();

                // This planar angle leaves out the sprite's static rotation. draw_self adds it for
                // this sprite's image, and the calls below add it for the children. Independent
                // animations drop the inherited angles.
                float planar_rotation = 0.0f;
                if (m_animation.rotates_independent_of_parent() == false)
                {
                    planar_rotation += parent_planar_rotation;
                }
                if (m_planar_rotation_animation != null)
                {
                    planar_rotation += m_planar_rotation_animation.get_angle();
                }

                float vertical_rotation = 0.0f;
                if (m_animation.rotates_independent_of_parent() == false)
                {
                    vertical_rotation += parent_vertical_rotation;
                }
                if (m_vertical_rotation_animation != null)
                {
                    vertical_rotation += m_vertical_rotation_animation.get_angle();
                }

                // Vertical rotation grows or shrinks the image by a quarter of the angle's sine, a
                // factor between 0.75 and 1.25. A vertical angle of pi/2 gives 1 + 1/4 = 1.25, and
                // -pi/2 gives 0.75.
                float vertical_rotation_scale_offset = 1.0f;

                float sin_theta = (float)Math.Sin( vertical_rotation );
                vertical_rotation_scale_offset += sin_theta / 4;

                Collection setback_sprites = new Collection(); // sprites that are to be drawn given slight priority (behind this one)
                Collection forward_sprites = new Collection(); // sprites that are forward set priority

                // Children are split by Camera.is_in_front, testing each child's position against
                // the origin. Setback children are drawn before this sprite and forward children
                // after it, so this sprite's image falls between the two groups.
                if (get_children() != null && get_children().Count > 0)
                {
                    foreach (SceneGraph.DataNode<Sprite> sprite_node in get_children())
                    {
                        // Only child nodes that are Sprite instances are drawn here; any other
                        // DataNode<Sprite> child is skipped, even though Update still visits it.
                        if (sprite_node is Sprite)
                        {
                            if (Camera.is_in_front(((Sprite)sprite_node).get_position(), Vector3.Zero))
                            {
                                forward_sprites.Add(sprite_node.get_data());
                            }
                            else
                            {
                                setback_sprites.Add(sprite_node.get_data());
                            }
                        }
                    }
                    // Each group is sorted with the lowest Y first, and ties are broken by Z, then
                    // X, then hash code.
                    forward_sprites.sort_by_position();
                    setback_sprites.sort_by_position();
                }
                // each child draws itself independent of the parent
                foreach (Sprite sprite in setback_sprites)
                {
                    // Children get the parent's planar angle plus this sprite's static rotation,
                    // and a scale that already includes the vertical factor, so the vertical
                    // squash compounds down the tree.
                    sprite.Draw(camera, sprite_batch, position, planar_rotation + get_rotation(), vertical_rotation, scale * vertical_rotation_scale_offset);
                }

                draw_self(camera, sprite_batch, position, planar_rotation, vertical_rotation, vertical_rotation_scale_offset, scale);

                foreach (Sprite sprite in forward_sprites)
                {
                    sprite.Draw(camera, sprite_batch, position, planar_rotation + get_rotation(), vertical_rotation, scale * vertical_rotation_scale_offset);
                }
            }
        }

        //-------------------------------------------------------------------------------------------
        virtual protected void draw_self(Camera.Info camera,
                                         SpriteBatch sprite_batch,
                                         Vector2 position,
                                         float planar_rotation,
                                         float vertical_rotation,
                                         float vertical_rotation_scale_offset,
                                         float scale)
        {
            if (m_texture != null) // there is the possibility that a sprite will not have texture. keep in mind that you cannot draw without texture though
            {
                // The static rotation is added here for this sprite's own image; it is already 0
                // when rotation is disabled.
                planar_rotation += get_rotation();

                //----------------------------------------------------------------------
                // if rotation results in image misposition, take into account the pivot offsets!
                //----------------------------------------------------------------------
                Vector2 pivot_offset = new Vector2(m_pivot_offset.X, m_pivot_offset.Y) * scale;
                // Camera.Draw is given a zero origin, so the image is drawn from its top-left
                // corner, and subtracting the scaled pivot puts the pivot point at position. A
                // pivot of (16, 8) at scale 2 shifts the image by (-32, -16).
                Vector2 position_offset = -pivot_offset;
                // the rotation needs to be applied manually because the screen coordinates assigns 
                // rotation from the top left, which the sprites pivot offset around??
                if (planar_rotation != 0.0f && m_apply_rotation)
                {
                    // With rotation, the pivot offset is laid along the rotated axes: X along the
                    // angle's direction and Y along the direction a quarter turn further, so the
                    // offset turns with the image.
                    Vector2 up_direction = MathExt.get_vector(planar_rotation);
                    Vector2 right_direction = MathExt.get_vector(planar_rotation + MathExt.PI_OVER_2);

                    // make the pivot offset relative to rotation of sprite.... messes a lot of stuff up
                    Vector2 position_offset_from_pivot = (pivot_offset.X * up_direction) + (pivot_offset.Y * right_direction);

                    position_offset = -position_offset_from_pivot;
                }
                //----------------------------------------------------------------------
                Camera.Draw(camera,
                            sprite_batch,
                            m_texture,
                            position + position_offset,
                            m_draw_region,
                            Color.White * Alpha,
                            m_apply_rotation? planar_rotation : 0.0f,
                            Vector2.Zero,
                            scale * vertical_rotation_scale_offset,
                            SpriteEffects.None, 0);
            }
        }

        //-------------------------------------------------------------------------------------------
        public Collection get_attached_animations()
        {
            // Returns the live list rather than a copy; set_animation clears it when the animation
            // changes.
            return m_temp_attached_animations;
        }

        //-------------------------------------------------------------------------------------------
        virtual public void Draw(Camera.Info camera, 
                                 SpriteBatch sprite_batch, 
                                 Vector2 position)
        {
            // Subtracts the image's own screen position from the given point, and the nested Draw
            // adds the sprite's screen position back through get_screen_position. Placement
            // therefore follows the given point rather than the sprite's stored position.
            Draw(camera, sprite_batch, position - get_image_screen_position(), 0.0f, 0.0f, 1.0f);
        }

        //-------------------------------------------------------------------------------------------
        private Vector2 get_unscaled_frame_center()
        {
            // Half the frame size in texture pixels, before any scaling; the rotation offset is
            // measured from the pivot to this point.
            return new Vector2( (m_frame_dimensions.m_width / 2.0f), (m_frame_dimensions.m_height / 2.0f) );
        }

        //-------------------------------------------------------------------------------------------
        private void animate(float elapsed_time)
        {
            float frame_duration = m_animation.get_frame_duration();
            // A negative counter comes from reset_animation. The first update after a reset only
            // sets it to zero, so the start frame shows for that whole update before time begins
            // to count.
            if( m_frame_counter < 0.0f )
            {
                m_frame_counter = 0.0f;
            }
            else if (frame_duration == 0.0f || float.IsInfinity(frame_duration))
            {
                // A zero or infinite frame duration means no timed stepping, and the sprite jumps
                // straight to the end frame.
                m_current_frame = m_animation.get_end_frame();
            }
            else
            {
                m_frame_counter += elapsed_time;

                while (m_frame_counter >= m_animation.get_frame_duration()) // the reason this is a while loop is to catch Update-lag easily!
                {
                    m_frame_counter -= m_animation.get_frame_duration();

                    // A non-looping animation stops at the end frame while the counter keeps
                    // draining; a looping one steps one past the end and wraps to the start. With
                    // a duration of 0.1, a counter of 0 and an elapsed time of 0.25, it advances
                    // two frames and leaves 0.05.
                    if (m_current_frame < m_animation.get_end_frame() || m_animation.loops())
                    {
                        m_current_frame++;
                    }

                    if (m_animation.loops() && (m_current_frame > m_animation.get_end_frame()))
                    {
                        m_current_frame = m_animation.get_start_frame();
                    }
                }
            }
            // Runs on every path, including the update right after a reset, so m_draw_region
            // always matches m_current_frame.
            load_frame(m_current_frame);
        }

        //-------------------------------------------------------------------------------------------
        public Animation.Info get_animation()
        {
            return m_animation;
        }
        //-------------------------------------------------------------------------------------------
        public void set_animation(Animation.Info animation)
        {
            // Setting the same Animation.Info instance again returns early, so the frames and
            // rotation animations do not restart. To restart them, call reset_animation.
            if (m_animation == animation)
            {
                return;
            }

            // The sprites attached by the previous animation are detached before new ones are
            // built, so switching animations does not pile up attachments.
            foreach( Sprite sprite in m_temp_attached_animations )
            {
                sprite.detach();
            }
            m_temp_attached_animations.Clear();

            // A null texture in the animation keeps the current texture and frame size. The
            // texture is set without resizing the frame to the full image, because the animation's
            // frame size is applied right after.
            if (animation.get_sprite_texture() != null)
            {
                set_sprite_texture(animation.get_sprite_texture(), false);
                set_frame_dimensions(animation.get_frame_width(), animation.get_frame_height());
            }

            m_animation = animation;
            // This reset runs after m_animation is assigned because it reads the new start frame.
            // The attached list was just cleared, so only this sprite is reset here.
            reset_animation();

            // The rotation info is stored through copy(), and a null entry clears any rotation
            // animation left over from the previous animation.
            if (animation.get_planar_rotation() != null)
            {
                m_planar_rotation_animation = animation.get_planar_rotation().copy();
            }
            else
            {
                m_planar_rotation_animation = null;
            }

            if (animation.get_rotation_about_planar_rotation_direction() != null)
            {
                m_vertical_rotation_animation = animation.get_rotation_about_planar_rotation_direction().copy();
            }
            else
            {
                m_vertical_rotation_animation = null;
            }

            //----------------------------------------------------------------------
            // attaching must be done after all else is set!!!
            //----------------------------------------------------------------------
            if (animation.has_attachments())
            {
                // get_attachment_object receives this sprite, so the texture, frames and rotations
                // it may read are already in place. Each result is attached as a child and
                // recorded so the next animation change can detach it.
                foreach (AnimationAttachment.Info attachment in animation.get_attachments())
                {
                    Sprite temp_attachment = attachment.get_attachment_object(this);

                    attach(temp_attachment);

                    m_temp_attached_animations.Add(temp_attachment);
                }
            }
        }

        //-------------------------------------------------------------------------------------------
        virtual public void inherit(Sprite parent)
        {
        }

        //-------------------------------------------------------------------------------------------
        public void reset_animation()
        {
            m_frame_counter = -1.0f; // restart by setting it to negative ONE so we give it time to orient
            m_current_frame = m_animation.get_start_frame();

            // The attached sprites restart along with this one, so their frames stay in step with
            // it.
            foreach( Sprite temp_sprite in m_temp_attached_animations )
            {
                temp_sprite.reset_animation();
            }
        }

        //-------------------------------------------------------------------------------------------
        public float get_height()
        {
            // Uses only this sprite's own scale, not the parent scale or the vertical-rotation
            // factor applied while drawing.
            return m_draw_region.Height * m_scale;
        }

        //-------------------------------------------------------------------------------------------
        public float get_width()
        {
            return m_draw_region.Width * m_scale;
        }

        //-------------------------------------------------------------------------------------------
        public uint get_frame_width()
        {
            return m_frame_dimensions.Width;
        }
        public uint get_frame_height()
        {
            return m_frame_dimensions.Height;
        }

        //-------------------------------------------------------------------------------------------
        public void set_frame_dimensions(uint width, uint height)
        {
            // Only the size of the draw region changes here. Its X and Y keep the old frame
            // position until the next load_frame recomputes them with the new frame size.
            m_draw_region.Width = (int)width;
            m_draw_region.Height = (int)height;

            m_frame_dimensions.Width = width;
            m_frame_dimensions.Height = height;
        }

        //-------------------------------------------------------------------------------------------
        public float get_scale()
        {
            return m_scale;
        }

        //-------------------------------------------------------------------------------------------
        virtual public void set_scale( float s )
        {
            // Nothing is recomputed here; the new scale takes effect on the next Update and Draw.
            m_scale = s;
        }

        //-------------------------------------------------------------------------------------------
        public Vector2 get_image_screen_position()
        {
            // Projects the image's top-left corner, which is the position minus the pivot, through
            // the camera.
            return Camera.get_transform_to_2D_screen_representation(get_image_position());
        }

        //-------------------------------------------------------------------------------------------
        public Vector2 get_screen_position()
        {
            // Projects the pivot position, rotation offset included, through the camera.
            return Camera.get_transform_to_2D_screen_representation(get_position());
        }

        //-------------------------------------------------------------------------------------------
        public Vector2 get_planar_position()
        {
            // Drops Z; the X and Y include the current rotation offset.
            Vector3 position = get_position();
            return new Vector2(position.X, position.Y);
        }

        //-------------------------------------------------------------------------------------------
        public Vector2 get_planar_image_top_left_position()
        {
            Vector3 position = get_image_position();
            return new Vector2(position.X, position.Y);
        }

        //-------------------------------------------------------------------------------------------
        private Vector3 get_image_position()
        {
            // The position is the pivot point, so subtracting the pivot offset gives the image's
            // top-left corner.
            return get_position() - m_pivot_offset;
        }

        /// the position of the sprite does not change because of rotation! this function is mainly used to help with
        /// calculations!
        /// 
        public Vector3 get_fundamental_position()
        {
            // The stored position, without the rotation offset that get_position adds.
            return m_position;
        }

        public void set_fundamental_position(Vector3 position)
        {
            // Writes m_position directly, so unlike set_position the current rotation offset is
            // still added on top by get_position.
            m_position = position;
        }

        //-------------------------------------------------------------------------------------------
        public Vector3 get_position()
        {
            // The rotation offset is refreshed on every Update, so this value can change between
            // updates without any setter being called.
            return m_position + m_rotation_animation_position_offset;
        }

        //-------------------------------------------------------------------------------------------
        public float get_position_x()
        {
            return get_position().X;
        }

        //-------------------------------------------------------------------------------------------
        public float get_position_y()
        {
            return get_position().Y;
        }

        //-------------------------------------------------------------------------------------------
        public float get_position_z()
        {
            return get_position().Z;
        }

        
        //-------------------------------------------------------------------------------------------
        virtual public void set_planar_position(Vector2 pos)
        {
            set_planar_position(pos.X, pos.Y);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void set_planar_position(float x, float y)
        {
            // Goes through the virtual per-axis setters, so overrides of set_position_x and
            // set_position_y take effect.
            set_position_x(x);
            set_position_y(y);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void set_position(Vector3 pos)
        {
            set_position(pos.X, pos.Y, pos.Z);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void set_position(float x, float y, float z)
        {
            // Uses the private per-axis setters, so overrides of set_position_x, set_position_y
            // and set_position_z are not called from here.
            set_position_of_x(x);
            set_position_of_y(y);
            set_position_of_z(z);
        }
        
        //-------------------------------------------------------------------------------------------
        virtual public void set_position_x(float x)
        {
            set_position_of_x(x);
        }
        //-------------------------------------------------------------------------------------------
        private void set_position_of_x(float x)
        {
            // Subtracting the current rotation offset makes get_position().X return x right after
            // the call. With an offset X of 5, setting 100 stores 95.
            m_position.X = x - m_rotation_animation_position_offset.X;
        }
        //-------------------------------------------------------------------------------------------
        virtual public void set_position_y(float y)
        {
            set_position_of_y(y);
        }
        //-------------------------------------------------------------------------------------------
        private void set_position_of_y(float y)
        {
            m_position.Y = y - m_rotation_animation_position_offset.Y;
        }
        //-------------------------------------------------------------------------------------------
        virtual public void set_position_z(float z)
        {
            set_position_of_z(z);
        }
        //-------------------------------------------------------------------------------------------
        private void set_position_of_z(float z)
        {
            m_position.Z = z - m_rotation_animation_position_offset.Z;
        }
        
        //-------------------------------------------------------------------------------------------
        virtual public Vector3 get_pivot_offset()
        {
            // This equals m_pivot_offset, because the rotation offset appears in both positions
            // and cancels out.
            return get_position() - get_image_position();
        }

        //-------------------------------------------------------------------------------------------
        virtual public void set_pivot_offset(Vector2 offset)
        {
            set_pivot_offset(offset.X, offset.Y);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void set_pivot_offset(float x, float y)
        {
            set_pivot_offset(x, y, 0.0f);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void set_pivot_offset(Vector3 offset)
        {
            set_pivot_offset(offset.X, offset.Y, offset.Z);
        }

        //-------------------------------------------------------------------------------------------
        virtual public void set_pivot_offset(float x, float y, float z)
        {
            // m_position moves by the change in pivot, so the image's top-left corner stays put
            // while the pivot point moves. With position X 100 and pivot X 0, setting pivot X to
            // 10 makes position X 110, and the image still starts at 100.
            m_position.X += (x - m_pivot_offset.X);
            m_position.Y += (y - m_pivot_offset.Y);
            m_position.Z += (z - m_pivot_offset.Z);
            m_pivot_offset.X = x;
            m_pivot_offset.Y = y;
            m_pivot_offset.Z = z;
        }


        public float get_rotation()
        {
            // Disabling rotation also hides the static angle from Update, Draw and the offset
            // computation, all of which read it through this method.
            if( m_apply_rotation == false )
            {
                return 0.0f;
            }
            return m_planar_rotation;
        }

        public void set_rotation(float radians)
        {
            m_planar_rotation = radians;
        }

        //-------------------------------------------------------------------------------------------
        public Rectangle get_visible_region()
        {
            // Works in scene pixels, where Z lifts the sprite, so the top on screen is Y minus Z.
            // Right and bottom are the last covered pixels, hence the minus one.
            Vector3 pos = get_image_position();

            int left = (int)MathExt.round(pos.X);
            int right = left + (int)MathExt.round( ( m_draw_region.Width - 1) * m_scale );

            int top = (int)MathExt.round(pos.Y - pos.Z);
            int bottom = top + (int)MathExt.round( ( m_draw_region.Height - 1) * m_scale ); 

            int window_width = Global.SCENE_WIDTH;
            int window_height = Global.SCENE_HEIGHT;
            // The sprite gets an empty rectangle when both of its horizontal ends lie outside the
            // scene and it does not span the whole width; the vertical test works the same way.
            // With a width of 800, a left of -50 and right of -10 give an empty rectangle, while a
            // left of -50 and right of 900 go on as larger than the screen.
            if( (left < 0 || left >= window_width) && ( right <= 0 || right > window_width) )
            {
                if (left < 0 && right > window_width)
                {
                    // sprite is bigger than the screen
                }
                else
                {
                    return new Rectangle(0, 0, 0, 0);
                }
            }
            if ((top < 0 || top >= window_height) && (bottom <= 0 || bottom > window_height))
            {
                if (top < 0 && bottom > window_height)
                {
                    // sprite is bigger than the screen
                }
                else
                {
                    return new Rectangle(0, 0, 0, 0);
                }
            }

            // calculate whether portions of the image are out of screen rendering, don't render those regions!
            Rectangle visible_region = m_draw_region;
            // Overhang in scene pixels is turned into texture pixels by dividing by the scale. At
            // scale 2, a left of -10 moves the region's X in by 5 and shrinks its width by 5.
            if (left < 0)
            {
                int correction = (int)MathExt.round(-left / m_scale);
                visible_region.X += correction;
                visible_region.Width -= correction;
            }
            if (right > window_width)
            {
                visible_region.Width -= ( (int)MathExt.round((right - window_width) / m_scale) - 1);
            }
            if (top < 0)
            {
                int correction = (int)MathExt.round(-top / m_scale);
                visible_region.Y += correction;
                visible_region.Height -= correction;
            }
            if (bottom > window_height)
            {
                visible_region.Height -= ((int)MathExt.round((bottom - window_height) / m_scale) - 1);
            }
            // in case the sprite is larger than the field of view
            if (left < 0 && right > window_width)
            {
                // A sprite wider than the scene is cut to the scene width in texture pixels,
                // replacing the width worked out above; the height is handled the same way below.
                visible_region.Width = (int)MathExt.round(window_width / m_scale);
            }
            if (top < 0 && bottom > window_height)
            {
                visible_region.Height = (int)MathExt.round(window_height / m_scale);
            }
            return visible_region;
        }

        //-------------------------------------------------------------------------------------------
        public Rectangle get_rectangle_boundary()
        {
            // The image's top-left on screen, with its scaled size rounded up. The parent scale
            // and the vertical factor are not included.
            Vector2 translated_position = get_image_screen_position();
            return new Rectangle((int)Math.Floor(translated_position.X),
                                 (int)Math.Ceiling(translated_position.Y),
                                 (int)Math.Ceiling(get_width()),
                                 (int)Math.Ceiling(get_height()));
        }

        //-------------------------------------------------------------------------------------------
        public bool intersects(Sprite sprite)
        {
            // Both boxes use the image's top-left with X and Y minus Z. This sprite's edges are
            // measured from the other sprite's top-left, so the other box spans 0 to width2 and 0
            // to height2.
            Vector3 pos = get_image_position();
            float a1 = pos.X;
            float b1 = pos.Y - pos.Z;
            Vector3 sprite_pos = sprite.get_image_position();
            float a2 = sprite_pos.X;
            float b2 = sprite_pos.Y - sprite_pos.Z;

            float left1 = a1 - a2;
            float right1 = left1 + m_draw_region.Width * m_scale;
            float top1 = b1 - b2;
            float bottom1 = top1 + m_draw_region.Height * m_scale;
            float width2 = sprite.m_draw_region.Width * sprite.m_scale;
            float height2 = sprite.m_draw_region.Height * sprite.m_scale;

            // The boxes overlap when, on both axes, either edge of this box falls inside the
            // other's span or this box covers that span entirely. The comparisons are inclusive,
            // so boxes that only touch count as intersecting: with width2 at 32, a left1 of 32
            // passes the horizontal test.
            if ((left1 >= 0 && left1 <= width2) || (right1 >= 0 && right1 <= width2) ||
                (left1 < 0 && right1 > width2))
            {
                if ((top1 >= 0 && top1 <= height2) || (bottom1 >= 0 && bottom1 <= height2) ||
                    (top1 < 0 && bottom1 > height2))
                {
                    return true;
                }
            }
            return false;
        }

        //-------------------------------------------------------------------------------------------
        virtual public void move(Vector2 move_vector)
        {
            move(new Vector3(move_vector.X, move_vector.Y, 0.0f));
        }
        //-------------------------------------------------------------------------------------------
        virtual public void move(Vector3 move_vector)
        {
            // Moves only the stored position; the rotation offset stays as it is and is still
            // added by get_position.
            m_position += move_vector;
        }
        //-------------------------------------------------------------------------------------------
        virtual public void move(Vector2 move_direction, Vector2 directional_speed)
        {
            // The direction goes through MathExt.get_normal and is then multiplied component-wise
            // by the speed, so the X and Y speeds can differ.
            move_direction = MathExt.get_normal(move_direction);
            Vector2 move_vector = move_direction * directional_speed;
            m_position.X += move_vector.X;
            m_position.Y += move_vector.Y;
        }
        //-------------------------------------------------------------------------------------------
        virtual public void move(Vector3 move_direction, Vector3 directional_speed)
        {
            // The direction's Z is capped at 1 and kept out of the planar normalisation, so
            // vertical movement is scaled by the speed's Z apart from the X and Y heading.
            move_direction.Z = Math.Min(move_direction.Z, 1.0f);

            Vector2 planar_move_vector = new Vector2(move_direction.X, move_direction.Y);
            planar_move_vector = MathExt.get_normal(planar_move_vector);

            Vector3 move_vector = new Vector3(planar_move_vector.X, planar_move_vector.Y, move_direction.Z );
            m_position += move_vector * directional_speed;
        }
        //-------------------------------------------------------------------------------------------
        public void set_sprite_texture( Texture2D texture, bool reset_frame_dimensions )
        {
            m_texture = texture;

            // A null texture is stored as given and leaves the frame size and draw region
            // unchanged. With reset_frame_dimensions set, a texture resets the frame to the full
            // image at the top-left.
            if( m_texture != null )
            {
                if (reset_frame_dimensions)
                {
                    set_frame_dimensions_to_texture_dimensions(); // why is this here?
                }
            }
        }
        //-------------------------------------------------------------------------------------------
        private void set_frame_dimensions_to_texture_dimensions()
        {
            // Unlike set_frame_dimensions, this overwrites any frame size already set.
            m_frame_dimensions.Width = (uint)m_texture.Width;
            m_frame_dimensions.Height = (uint)m_texture.Height;
            m_draw_region = new Rectangle(0, 0, (int)m_frame_dimensions.Width, (int)m_frame_dimensions.Height);
        }

        //-------------------------------------------------------------------------------------------
        public bool is_sprite_texture_loaded()
        {
            return (m_texture != null);
        }

        //-------------------------------------------------------------------------------------------
        public bool has_terminated()
        {
            return m_is_terminated;
        }

        //-------------------------------------------------------------------------------------------
        public void terminate()
        {
            // Terminating also marks the sprite dead, so has_died() is true for every terminated
            // sprite, while die() alone leaves has_terminated() false.
            m_is_terminated = true;
            m_is_dead = true;
        }

        //-------------------------------------------------------------------------------------------
        virtual public void die()
        {
            m_is_dead = true;
        }
        public bool has_died()
        {
            return m_is_dead;
        }

        //-------------------------------------------------------------------------------------------
        public RotationAnimation.Info get_planar_rotation_animation()
        {
            // Returns this sprite's stored rotation animation, or null; its angle is the one that
            // Update and Draw read.
            return m_planar_rotation_animation;
        }

        //-------------------------------------------------------------------------------------------
        public RotationAnimation.Info get_vertical_rotation_animation()
        {
            return m_vertical_rotation_animation;
        }

        //-------------------------------------------------------------------------------------------
        protected Vector3 get_rotation_animation_position_offset()
        {
            // The offset from the last Update, exposed to subclasses; get_fundamental_position
            // plus this offset equals get_position.
            return m_rotation_animation_position_offset;
        }

        //-------------------------------------------------------------------------------------------
        public void set_apply_rotation(bool apply)
        {
            // The setting stays in effect across animation changes, since set_animation does not
            // touch it.
            m_apply_rotation = apply;
        }

        //-------------------------------------------------------------------------------------------
        public class Collection : OrderedList<Sprite>
        {
            public Collection()
                : base()
            {
            }
            public Collection(int capacity)
                : base(capacity)
            {
            }

            //-------------------------------------------------------------------------------------------
            public void sort_by_position()
            {
                // Sorts in ascending order by Y, then Z, then X, with the hash code as the last
                // tie-breaker; Draw relies on this to order each group of children.
                Sort(compare_sprite_position_order);
            }
            //-------------------------------------------------------------------------------------------
            private int compare_sprite_position_order(Sprite a, Sprite b)
            {
                // Only the sign of each float difference is used, so the position comparisons
                // return -1, 0 or 1 whatever the distance between the sprites.
                float difference = a.get_position_y() - b.get_position_y();
                if (difference < 0)
                {
                    return -1;
                }
                if (difference > 0)
                {
                    return 1;
                }
                difference = a.get_position_z() - b.get_position_z();
                if (difference < 0)
                {
                    return -1;
                }
                if (difference > 0)
                {
                    return 1;
                }
                difference = a.get_position_x() - b.get_position_x();
                if (difference < 0)
                {
                    return -1;
                }
                if (difference > 0)
                {
                    return 1;
                }
                // use hash-codes which are unique to objects to organize them as by their memory locations
                difference = a.GetHashCode() - b.GetHashCode();     // this option is the backup, 
                if (difference < 0)                                 // the important thing here is that the same sprite object
                {                                                   // will always have the same hash code (C#), and the same hash code won't be shared
                    return -1;
                }                                                   
                if (difference > 0)                                 // with any other memory locations while the program is running
                {                                                   
                    return 1;
                }
                // if there is no difference, sprite a and b are eqivalent on screen! So we can draw either one before the other without worrying
                // that the result would change frame to frame
                return 0;
            }
        }
	}
}
