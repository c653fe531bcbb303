/*
 * A sprite that moves its scale toward a target at a fixed rate and then ends itself. The
 * constructor queues expand as a task, and each update moves the scale by rate times elapsed time.
 * Once the next step would pass the target, the task clamps the scale to the target, terminates
 * the effect and detaches it from any parent. get_hit_effect uses the shared texture from
 * set_hit_effect_texture to build a centred instance at a position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
    class HitEffect : Tangible
    {
        private float m_end_scale;
        private float m_scale_rate;
        private static Texture2D m_hit_effect_texture;

        public HitEffect(Texture2D sprite_texture
            , float start_scale
            , float end_scale
            , float scale_rate)
            : base(sprite_texture, null)
        {
            set_scale(start_scale);
            m_end_scale = end_scale;
            m_scale_rate = scale_rate;
            
            // Equal start and end scales leave nothing to animate, so the effect ends at once and
            // no task is added.
            if (start_scale != end_scale)
            {
                Task.Info expand_hit_effect = new Task.Info(expand);
                add_task(expand_hit_effect);
            }
            else
            {
                terminate();
            }
        }

        public override void Draw(SpriteBatch sprite_batch)
        {
            base.Draw(sprite_batch);
        }
        
        public float get_end_scale()
        {
            return m_end_scale;
        }

        public float get_scale_rate()
        {
            return m_scale_rate;
        }

        /// <summary>
        /// Returning expand keeps this step for the next update, while Task.Complete ends it. A
        /// tangible that is not a HitEffect ends at once.
        /// </summary>
        public static Task.Function expand(Tangible tangible, float elapsed_time, Task.Info task)
        {
            if (!(tangible is HitEffect))
            {
                return Task.Complete;
            }
            float end_scale = ((HitEffect) tangible).get_end_scale();
            float delta_scale = ((HitEffect) tangible).get_scale_rate() * elapsed_time;
            
            // The sign of the rate sets the direction. A positive rate grows the scale until a
            // step would pass the end scale, and a negative rate shrinks it until a step would
            // fall below. At rate 0.35, growing from 0.01 to 0.05 takes about 0.11 seconds.
            if (((HitEffect) tangible).get_scale_rate() > 0)
            {
                if (tangible.get_scale() + delta_scale > end_scale)
                {
                    tangible.set_scale(end_scale);
                    tangible.terminate();
                    if (tangible.get_parent() != null)
                    {
                        tangible.detach();
                    }

                    return Task.Complete;
                }
                else
                {
                    tangible.set_scale(tangible.get_scale() + delta_scale);
                }
            }
            else
            {
                if (tangible.get_scale() + delta_scale < end_scale)
                {
                    tangible.set_scale(end_scale);
                    tangible.terminate();
                    if (tangible.get_parent() != null)
                    {
                        tangible.detach();
                    }

                    return Task.Complete;
                }
                else
                {
                    tangible.set_scale(tangible.get_scale() + delta_scale);
                }
            }
            return expand;
        }

        public static void set_hit_effect_texture(Texture2D sprite_texture)
        {
            m_hit_effect_texture = sprite_texture;
        }

        public static HitEffect get_hit_effect(Vector3 position)
        {
            HitEffect hit_effect = new HitEffect(m_hit_effect_texture, 0.01f, 0.05f, 0.35f);
            // A task count of zero means the constructor terminated the effect, and then null is
            // returned instead of an instance.
            if (hit_effect.get_tasks().Count == 0)
            {
                return null;
            }
            // The pivot is the texture centre, with half a pixel added for an odd size: a texture
            // 5 pixels wide gives an offset of 2.5.
            float offset_x = m_hit_effect_texture.Width >> 1;
            float offset_y = m_hit_effect_texture.Height >> 1;
            if ((m_hit_effect_texture.Width & 1) == 1)
            {
                offset_x += 0.5f;
            }
            if ((m_hit_effect_texture.Height & 1) == 1)
            {
                offset_y += 0.5f;
            }
            hit_effect.set_pivot_offset(offset_x, offset_y);
            hit_effect.set_position(position);

            return hit_effect;
        }
    }
}
