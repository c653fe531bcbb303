/*
 * Extends attachment info with an optional damaging collision volume and builds a Tangible instead
 * of a plain Sprite. get_attachment_object creates the Tangible and lets it inherit from the
 * parent. It then runs this class's property setter, which runs the base setter first and then
 * hands over the damaging volume if one is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public static class TangibleAttachment
    {
        public class Info : AnimationAttachment.Info
        {
            private CollisionVolume m_damaging_volume = null;

            public Info(
                Texture2D sprite_texture,
                uint start_frame,
                uint end_frame,
                bool loop,
                RotationAnimation.Info planar_rotation_animation_info,
                RotationAnimation.Info vertical_rotation_animation_info
            ) : base(
                sprite_texture,
                start_frame,
                end_frame,
                loop,
                planar_rotation_animation_info,
                vertical_rotation_animation_info
            )
            {
            }

            /// <summary>
            /// Hides the base method so that chained calls return this type and can go on to
            /// set_damaging_volume.
            /// </summary>
            public new Info set_frame_duration(float seconds)
            {
                base.set_frame_duration(seconds);
                return this;
            }

            public CollisionVolume get_damaging_volume()
            {
                return this.m_damaging_volume;
            }

            public void set_damaging_volume(CollisionVolume damaging_volume)
            {
                this.m_damaging_volume = damaging_volume;
            }

            public override Sprite get_attachment_object(Sprite parent)
            {
                Tangible attachment_object = new Tangible(null, null);
                attachment_object.inherit(parent);

                // Resolves to this class's overload, because attachment_object is declared as a
                // Tangible.
                set_attachment_object_properties(attachment_object);

                return attachment_object;
            }

            protected void set_attachment_object_properties(Tangible attachment_object)
            {
                base.set_attachment_object_properties(attachment_object);
                if (this.m_damaging_volume != null)
                {
                    // The same volume object goes to every Tangible built from this info, and each
                    // build empties its ignored-volume list before handing it over.
                    this.m_damaging_volume.reset_ignored_collision_volume();
                    attachment_object.set_damaging_volume(this.m_damaging_volume);
                }
            }
        }
    }
}
