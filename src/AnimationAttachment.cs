/*
 * Describes an animation drawn as an attachment: an Animation.Info plus a position, rotation and
 * scale relative to a parent, from which a Sprite can be built. get_attachment_object creates the
 * sprite and calls inherit with the parent. It then applies this info's pivot offset, relative
 * position, scale and rotation, and makes this info the sprite's animation. A subclass can
 * override get_attachment_object and reuse the protected property setter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public static class AnimationAttachment
    {
        public class Info : Animation.Info
        {
            private Vector3 m_position_relative_to_parent = Vector3.Zero;
            private float m_rotation_relative_to_parent;
            /// <summary>
            /// Defaults to 1, while the relative rotation defaults to 0 radians.
            /// </summary>
            private float m_scale_relative_to_parent = 1.0f;

            /// <summary>
            /// Leaves both rotation infos null.
            /// </summary>
            public Info(
                Texture2D sprite_texture,
                uint start_frame,
                uint end_frame,
                bool loop
            ) : this(
                sprite_texture,
                start_frame,
                end_frame,
                loop,
                null, // planar_rotation_animation_info
                null  // vertical_rotation_animation_info
            ) { }

            public Info(
                Texture2D sprite_texture,
                uint start_frame,
                uint end_frame,
                bool loop,
                RotationAnimation.Info planar_rotation_animation_info,
                RotationAnimation.Info vertical_rotation_animation_info
            ) : base(
                start_frame,
                end_frame,
                loop,
                planar_rotation_animation_info,
                vertical_rotation_animation_info
            )
            {
                // When the texture is not null, the frame dimensions come from it, because
                // set_sprite_texture derives them from the first non-null texture.
                this.set_sprite_texture(sprite_texture);
            }

            public Vector3 get_position_relative_to_parent()
            {
                return this.m_position_relative_to_parent;
            }

            public void set_position_relative_to_parent(float x, float y, float z)
            {
                m_position_relative_to_parent.X = x;
                m_position_relative_to_parent.Y = y;
                m_position_relative_to_parent.Z = z;
            }
            public void set_position_relative_to_parent(Vector3 position)
            {
                set_position_relative_to_parent(position.X, position.Y, position.Z);
            }

            public float get_rotation_relative_to_parent()
            {
                return this.m_rotation_relative_to_parent;
            }

            public void set_rotation_relative_to_parent(float radians)
            {
                this.m_rotation_relative_to_parent = radians;
            }

            public float get_scale_relative_to_parent()
            {
                return this.m_scale_relative_to_parent;
            }

            public void set_scale_relative_to_parent(float scale)
            {
                this.m_scale_relative_to_parent = scale;
            }

            public virtual Sprite get_attachment_object(Sprite parent)
            {
                Sprite attachment_object = new Sprite();
                // Runs before the property setter, so the values written there are the last ones
                // set on the new sprite.
                attachment_object.inherit(parent);

                set_attachment_object_properties(attachment_object);

                return attachment_object;
            }

            protected void set_attachment_object_properties(Sprite attachment_object)
            {
                attachment_object.set_pivot_offset(get_pivot_offset());
                attachment_object.set_position(get_position_relative_to_parent());
                attachment_object.set_scale(get_scale_relative_to_parent());
                attachment_object.set_rotation(get_rotation_relative_to_parent());
                // Hands over this Info object itself as the sprite's animation.
                attachment_object.set_animation(this);
            }

            /// <summary>
            /// A linked list that appends attachments in the order they are added; Animation.Info
            /// keeps its attachments in this type.
            /// </summary>
            public class Collection : UnorderedList<Info> { }
        }
    }
}
