/*
 * Maps an animation state, and optionally one of eight directions, to a description of a sprite
 * animation. Collection keeps a list indexed by the integer value of State. Each filled slot holds
 * a private Manager that stores either one Info or a list indexed by the integer value of
 * Direction, and unset slots are padded with null. get_direction turns a vector into one of the
 * eight Direction values, which can then be passed to get(State, Direction). Info holds a frame
 * range, frame timing, looping, a sprite texture and frame size, a pivot offset, optional
 * attachments and two optional rotation infos.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public static class Animation
    {
        /// <summary>
        /// Idle has value 0, so its entry sits in the first slot of a Collection.
        /// </summary>
        public const State DEFAULT_ANIMATION_STATE = State.Idle;

        // This constant is private because I dont want the user thinking they can
        // disable direction dependency by setting the number of directions to one.
        private const uint NUMBER_OF_DIRECTIONS = 8;

        /// <summary>
        /// Returns the direction in which the given vector points.
        /// </summary>
        /// <param name="vector">The given vector.</param>
        /// <returns>The direction in which the given vector points.</returns>
        public static Direction get_direction(Vector2 vector)
        {
            // Forwards the components to the float overload, so both overloads classify a vector
            // the same way.
            return get_direction(vector.X, vector.Y);
        }

        /// <summary>
        /// Returns the direction in which the given vector points.
        /// </summary>
        /// <param name="x">The x component of the given vector.</param>
        /// <param name="y">The y component of the given vector.</param>
        /// <returns>The direction in which the given vector points.</returns>
        public static Direction get_direction(float x, float y)
        {
            // get_angle gives acos(x / length), negated when y < 0, so the angle lies in [-π, π];
            // a zero-length vector yields 0 and is classified as Right.
            float angle = MathExt.get_angle(x, y);

            // up
            if (angle < 0)
            {
                // right
                if (angle >= -MathHelper.Pi / NUMBER_OF_DIRECTIONS)
                {
                    // Sectors are π/4 wide and centred on multiples of π/4, so their edges fall at
                    // odd multiples of π/8; here the angle is in [-π/8, 0).
                    return Direction.Right;
                }
                // up-right
                else if (angle >= -3 * MathHelper.Pi / NUMBER_OF_DIRECTIONS)
                {
                    // Example: (1, -1) gives -acos(1/√2) = -π/4 ≈ -0.785, which lies between -3π/8
                    // ≈ -1.178 and -π/8 ≈ -0.393, so it is Up_Right.
                    return Direction.Up_Right;
                }
                // up
                else if (angle >= -5 * MathHelper.Pi / NUMBER_OF_DIRECTIONS)
                {
                    // Negative angles come only from y < 0, which this code treats as up.
                    return Direction.Up;
                }
                // up-left
                else if (angle >= -7 * MathHelper.Pi / NUMBER_OF_DIRECTIONS)
                {
                    return Direction.Up_Left;
                }
                // left
                else
                {
                    // Below -7π/8, down to -π; a vector along negative x with a tiny negative y
                    // ends up here.
                    return Direction.Left;
                }
            }
            // down
            else
            {
                // Any vector with y = 0 and x > 0 lands here; the edge π/8 itself goes to
                // Down_Right because this test is strict, while -π/8 went to Right above.
                if (angle < MathHelper.Pi / NUMBER_OF_DIRECTIONS)
                {
                    return Direction.Right;
                }
                // down-right
                else if (angle < 3 * MathHelper.Pi / NUMBER_OF_DIRECTIONS)
                {
                    return Direction.Down_Right;
                }
                // down
                else if (angle < 5 * MathHelper.Pi / NUMBER_OF_DIRECTIONS)
                {
                    // Example: (0, 1) gives acos(0) = π/2 ≈ 1.571, between 3π/8 ≈ 1.178 and 5π/8 ≈
                    // 1.963, so it is Down.
                    return Direction.Down;
                }
                // down-left
                else if (angle < 7 * MathHelper.Pi / NUMBER_OF_DIRECTIONS)
                {
                    return Direction.Down_Left;
                }
                // left
                else
                {
                    // Example: (-1, 0) gives acos(-1) = π, not negated because y is 0, so it falls
                    // through to Left.
                    return Direction.Left;
                }
            }
        }

        //--- Internal class: Collection ---------------------------------------------

        public class Collection
        {
            /// <summary>
            /// Indexed by (int)State; slots for states never set hold null, and each non-null slot
            /// holds the Manager built for that state.
            /// </summary>
            private List<Manager> m_animation_managers;

            public Collection()
            {
                this.m_animation_managers = new List<Manager>();
            }

            public Collection(int capacity)
            {
                this.m_animation_managers = new List<Manager>(capacity);
            }

            public Info get(State state)
            {
                // A state past the end or a padded slot that is null returns null.
                if (this.m_animation_managers != null
                 && this.m_animation_managers.Count > (int)state
                 && this.m_animation_managers[(int)state] != null)
                {
                    // On a direction-dependent manager this returns direction slot 0, the Left
                    // entry, which may be a null pad.
                    return this.m_animation_managers[(int)state].get_animation();
                }
                return null;
            }

            public void set(State state, Info animation)
            {
                // Always builds a fresh single-animation manager, so an earlier
                // direction-dependent entry for this state is replaced and its directions are
                // dropped.
                Manager manager = new Manager(false);
                manager.add(animation);

                if (this.m_animation_managers.Count > (int)state)
                {
                    this.m_animation_managers[(int)state] = manager;
                }
                else
                {
                    // Example: on an empty list, set(Attack1, ...) adds nulls at slots 0 to 2,
                    // because Attack1 is 3, and then adds the manager at slot 3.
                    while (this.m_animation_managers.Count < (int)state)
                    {
                        this.m_animation_managers.Add(null);
                    }
                    this.m_animation_managers.Add(manager);
                }
            }

            public Info get(State state, Direction direction)
            {
                // A padded null slot returns null, as a state past the end does.
                if (this.m_animation_managers.Count > (int)state
                 && this.m_animation_managers[(int)state] != null)
                {
                    // A manager that is not direction dependent ignores the direction and returns
                    // its single animation.
                    return this.m_animation_managers[(int)state].get_animation(direction);
                }
                return null;
            }

            /// <summary>
            /// Adds the direction to the state's direction-dependent manager, so earlier directions
            /// for the state are kept; a state without one gets a new manager.
            /// </summary>
            public void set(State state, Direction direction, Info animation)
            {
                Manager manager = this.m_animation_managers.Count > (int)state ? this.m_animation_managers[(int)state] : null;
                if (manager == null || !manager.is_direction_dependent())
                {
                    // A single-animation manager already in this slot is replaced here, and its
                    // animation is dropped.
                    manager = new Manager(true);
                }
                manager.add(animation, direction);

                if (this.m_animation_managers.Count > (int)state)
                {
                    this.m_animation_managers[(int)state] = manager;
                }
                else
                {
                    // Same null padding as the single-animation set, so the manager lands at index
                    // (int)state.
                    while (this.m_animation_managers.Count < (int)state)
                    {
                        this.m_animation_managers.Add(null);
                    }
                    this.m_animation_managers.Add(manager);
                }
            }

            /// <summary>
            /// The state must already have a slot below the list's Count; a padded null slot
            /// reports false.
            /// </summary>
            public bool is_direction_dependent(State state)
            {
                return this.m_animation_managers[(int)state] != null
                    && this.m_animation_managers[(int)state].is_direction_dependent();
            }
        }

        //--- Internal class: Manager ------------------------------------------------

        /// <summary>
        /// Not meant to be used outside the class.
        /// </summary>
        private class Manager
        {
            /// <summary>
            /// Fixed at construction; decides whether get_animation(Direction) indexes by direction
            /// or returns the single entry.
            /// </summary>
            private bool m_is_direction_dependent;
            private List<Info> m_animations;

            public Manager(bool is_direction_dependent)
            {
                this.m_is_direction_dependent = is_direction_dependent;

                if (is_direction_dependent)
                {
                    // Room for one entry per Direction value, eight in all.
                    this.m_animations = new List<Info>((int)NUMBER_OF_DIRECTIONS);
                }
                else
                {
                    this.m_animations = new List<Info>(1);
                }
            }

            /// <summary>
            /// Appends; Collection calls this once on a fresh single-animation manager, so the
            /// animation lands at index 0.
            /// </summary>
            public void add(Info animation)
            {
                this.m_animations.Add(animation);
            }

            public void add(Info animation, Direction direction)
            {
                // Replaces an existing direction slot, or pads with null up to it; for example,
                // Down (3) on an empty list adds nulls at 0 to 2 and then the animation at 3.
                if (this.m_animations.Count > (int)direction)
                {
                    this.m_animations[(int)direction] = animation;
                }
                else
                {
                    while (this.m_animations.Count < (int)direction)
                    {
                        this.m_animations.Add(null);
                    }
                    this.m_animations.Add(animation);
                }
            }

            public Info get_animation()
            {
                // Index 0 is the only entry of a single-animation manager, or the Left slot of a
                // direction-dependent one. Collection adds an entry before any read, so the list
                // is not empty when reached through it.
                return m_animations[0];
            }

            public Info get_animation(Direction direction)
            {
                if (m_is_direction_dependent)
                {
                    // A direction that was never set returns null, also when it lies past the end.
                    return m_animations.Count > (int)direction ? m_animations[(int)direction] : null;
                }
                else
                {
                    // Without direction dependency, every direction maps to the one stored
                    // animation.
                    return get_animation();
                }
            }

            public bool is_direction_dependent()
            {
                return m_is_direction_dependent;
            }
        }

        //--- Internal class: Animation_Info -----------------------------------------

        public class Info
        {
            /// <summary>
            /// Seconds per frame used until set_frame_duration is called.
            /// </summary>
            private const float DEFAULT_FRAME_DURATION = 0.5f;

            private float m_frame_duration;
            private uint m_start_frame;
            private uint m_end_frame;
            private bool m_loop;
            private bool m_rotate_independent_of_parent;
            private Vector3 m_pivot_offset = Vector3.Zero;
            private Texture2D m_sprite_texture;
            /// <summary>
            /// Null until a non-null texture is set; from then on it starts at the full texture
            /// size.
            /// </summary>
            private Dimension2D m_frame_dimensions;
            private AnimationAttachment.Info.Collection m_attachments;
            /// <summary>
            /// Set only by the protected constructor; the public constructor leaves both null.
            /// </summary>
            private readonly RotationAnimation.Info m_planar_rotation;
            private readonly RotationAnimation.Info m_rotation_about_planar_rotation_direction;

            public Info(uint start_frame, uint end_frame, bool loop)
            {
                this.m_frame_duration = DEFAULT_FRAME_DURATION;
                this.m_start_frame = start_frame;
                this.m_end_frame = end_frame;
                this.m_loop = loop;
                // Independent rotation is off until the setter overload turns it on.
                this.m_rotate_independent_of_parent = false;
            }

            /// <summary>
            /// Lets subclasses supply the two rotation infos; the frame range, looping and defaults
            /// go through the public constructor first.
            /// </summary>
            protected Info(
                uint start_frame,
                uint end_frame,
                bool loop,
                RotationAnimation.Info planar_rotation_animation_info,
                RotationAnimation.Info vertical_rotation_animation_info
            ) : this(start_frame, end_frame, loop)
            {
                this.m_planar_rotation = planar_rotation_animation_info;
                this.m_rotation_about_planar_rotation_direction = vertical_rotation_animation_info;
            }

            /// <summary>
            /// Returns this, so the call can be chained onto construction.
            /// </summary>
            public Info set_frame_duration(float seconds)
            {
                this.m_frame_duration = seconds;
                return this;
            }

            public float get_frame_duration()
            {
                return m_frame_duration;
            }

            public uint get_start_frame()
            {
                return m_start_frame;
            }

            public uint get_end_frame()
            {
                return m_end_frame;
            }

            public bool loops()
            {
                return m_loop;
            }

            public bool rotates_independent_of_parent()
            {
                return this.m_rotate_independent_of_parent;
            }

            public void rotates_independent_of_parent(bool value)
            {
                this.m_rotate_independent_of_parent = value;
            }

            public void set_sprite_texture(Texture2D texture)
            {
                this.m_sprite_texture = texture;
                // Frame size is derived from the first non-null texture only. Later textures keep
                // the existing size, and a null texture leaves it unset.
                if (m_frame_dimensions == null
                 && m_sprite_texture != null)
                {
                    this.m_frame_dimensions = new Dimension2D((uint)m_sprite_texture.Width, (uint)m_sprite_texture.Height);
                }
            }

            public Texture2D get_sprite_texture()
            {
                return m_sprite_texture;
            }

            /// <summary>
            /// Needs the frame dimensions to exist, which is the case only once a non-null texture
            /// has been set; the same holds for the other width and height accessors.
            /// </summary>
            public uint get_frame_width()
            {
                return this.m_frame_dimensions.Width;
            }

            public void set_frame_width(uint width)
            {
                // Changes the dimension object in place; for example, a 256×64 texture starts with
                // 256×64 frames, and set_frame_width(64) makes them 64×64.
                this.m_frame_dimensions.Width = width;
            }

            public uint get_frame_height()
            {
                return this.m_frame_dimensions.Height;
            }

            public void set_frame_height(uint height)
            {
                this.m_frame_dimensions.Height = height;
            }

            public Vector3 get_pivot_offset()
            {
                return this.m_pivot_offset;
            }

            public void set_pivot_offset(Vector3 pivot_offset)
            {
                this.set_pivot_offset(pivot_offset.X, pivot_offset.Y, pivot_offset.Z);
            }

            public void set_pivot_offset(float x, float y, float z)
            {
                // Writes the struct field's components in place; get_pivot_offset hands back a
                // copy, so changing that copy does not reach this field.
                this.m_pivot_offset.X = x;
                this.m_pivot_offset.Y = y;
                this.m_pivot_offset.Z = z;
            }

            public virtual AnimationAttachment.Info.Collection get_attachments()
            {
                return m_attachments;
            }

            public virtual Info add_attachment(AnimationAttachment.Info attachment)
            {
                // Created on first use, so get_attachments returns null and has_attachments
                // returns false until an attachment has been added.
                if (m_attachments == null)
                {
                    m_attachments = new AnimationAttachment.Info.Collection();
                }
                m_attachments.Add(attachment);
                // Returns this, so several attachments can be added in one chained expression.
                return this;
            }

            public bool has_attachments()
            {
                return m_attachments != null;
            }

            public RotationAnimation.Info get_planar_rotation()
            {
                return m_planar_rotation;
            }

            public RotationAnimation.Info get_rotation_about_planar_rotation_direction()
            {
                return m_rotation_about_planar_rotation_direction;
            }
        }

        //--- State ------------------------------------------------------------------

        public enum State
        {
            /// <summary>
            /// Each value is a slot index in Collection, so reordering or inserting values moves
            /// which stored animation a state finds.
            /// </summary>
            Idle,
            Running,
            Dashing,
            Attack1,
            Attack2,
            Delaying,
            Countering,
            Jumping,
            Ducking,
            Slamming,
            Shooting
        }

        //--- Direction --------------------------------------------------------------

        public enum Direction
        {
            /// <summary>
            /// Each value is an index into a direction-dependent Manager's list, and get_direction
            /// returns these values.
            /// </summary>
            Left,
            Right,
            Up,
            Down,
            Up_Left,
            Up_Right,
            Down_Left,
            Down_Right
        }
    }
}
