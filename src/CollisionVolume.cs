using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// A group of collision solids that share one position offset, plus the damage, knock-back,
    /// handler and sounds applied when it hits.
    /// </summary>
    public class CollisionVolume
    {
        private List<CollisionSolid> m_solids = new List<CollisionSolid>();
        private Vector3 m_position_offset = Vector3.Zero;
        private float m_knock_back_distance;
        private float m_knock_back_speed;
        private float m_damage;
        private CollisionVolume.Collection m_ignored_collision_volumes = new Collection();
        private CollisionHandler.Function m_collision_handler;
        private AudioCue.Collection m_audio_cues;

        public void add(CollisionSolid solid)
        {
            this.m_solids.Add(solid);
        }

        public void clear()
        {
            this.m_solids.Clear();
        }

        public CollisionVolume copy()
        {
            CollisionVolume copy = new CollisionVolume();
            // The solid list itself is shared, not duplicated, so add or clear on the copy also
            // changes the original.
            copy.m_solids = this.m_solids;
            copy.m_position_offset = this.m_position_offset;
            // The ignore list is rebuilt per copy, so resetting it on one copy leaves the
            // original's list intact.
            foreach (CollisionVolume ignored_collision_volume in this.m_ignored_collision_volumes)
            {
                copy.log_ignored_collision_volume(ignored_collision_volume);
            }
            copy.m_knock_back_distance = this.m_knock_back_distance;
            copy.m_knock_back_speed = this.m_knock_back_speed;
            copy.m_damage = this.m_damage;
            copy.m_collision_handler = this.m_collision_handler;
            // The audio cue list is shared by reference as well, so add_audio on either volume
            // affects both.
            copy.m_audio_cues = this.m_audio_cues;
            return copy;
        }

        public float get_knock_back_distance()
        {
            return this.m_knock_back_distance;
        }

        public void set_knock_back_distance(float distance)
        {
            this.m_knock_back_distance = distance;
        }

        public float get_knock_back_speed()
        {
            return this.m_knock_back_speed;
        }

        public void set_knock_back_speed(float speed)
        {
            this.m_knock_back_speed = speed;
        }

        /// <summary>
        /// Logs a collision volume that this collision volume will not collide with.
        /// </summary>
        /// <param name="collision_volume">The given collision volume to ignore.</param>
        public void log_ignored_collision_volume(CollisionVolume collision_volume)
        {
            this.m_ignored_collision_volumes.Add(collision_volume);
        }

        /// <summary>
        /// Returns the number of collision volumes that this collision volume will avoid collisions with.
        /// </summary>
        /// <returns>The length of the ignored collision volume list.</returns>
        public int get_num_ignored_collision_volumes()
        {
            return this.m_ignored_collision_volumes.Count;
        }

        /// <summary>
        /// Clears the ignored collision volume logger.
        /// </summary>
        public void reset_ignored_collision_volume()
        {
            this.m_ignored_collision_volumes.Clear();
        }

        public CollisionHandler.Function get_collision_handler()
        {
            return this.m_collision_handler;
        }

        public void set_collision_handler(CollisionHandler.Function collision_handler)
        {
            this.m_collision_handler = collision_handler;
        }

        /// <summary>
        /// Moves the collidiion volume by the given amount.
        /// </summary>
        /// <param name="position_offset">The move amount.</param>
        public void move(Vector3 position_offset)
        {
            this.m_position_offset += position_offset;
        }

        public float get_damage()
        {
            return m_damage;
        }

        public void set_damage(float damage)
        {
            this.m_damage = damage;
        }

        public List<CollisionSolid> get_collision_solids()
        {
            return this.m_solids;
        }

        /// <summary>
        /// Determines whether this instance intersects this other instance.
        /// </summary>
        /// <param name="a_position">The position of this volume.</param>
        /// <param name="a_scale">The scale of this volume.</param>
        /// <param name="a_volume">This volume.</param>
        /// <param name="b_position">The position of the other volume.</param>
        /// <param name="b_scale">The scale of the other volume.</param>
        /// <param name="b_volume">The other volume.</param>
        /// <returns></returns>
        public static bool intersects(
            Vector3 a_position,
            float a_scale,
            CollisionVolume a_volume,
            Vector3 b_position,
            float b_scale,
            CollisionVolume b_volume)
        {
            // Ignoring is checked in both directions, so one side logging the other is enough to
            // suppress the hit.
            if (a_volume.m_ignored_collision_volumes.Contains(b_volume)
             || b_volume.m_ignored_collision_volumes.Contains(a_volume))
            {
                return false;
            }

            // Returns on the first overlapping pair of solids; a volume with no solids never
            // intersects.
            foreach (CollisionSolid a_solid in a_volume.m_solids)
            {
                foreach (CollisionSolid b_solid in b_volume.m_solids)
                {
                    if (CollisionSolid.intersects(
                        a_position + a_volume.m_position_offset,
                        a_scale, a_solid,
                        b_position + b_volume.m_position_offset,
                        b_scale, b_solid))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether this instance intersects this other instance.
        /// </summary>
        /// <param name="a_position">The position of this volume.</param>
        /// <param name="a_scale">The scale of this volume.</param>
        /// <param name="a_volume">This volume.</param>
        /// <param name="b_position">The position of the other volume.</param>
        /// <param name="b_scale">The scale of the other volume.</param>
        /// <param name="b_volume">The other volume.</param>
        /// <returns></returns>
        public static bool intersects(
            Vector3 a_position,
            float a_scale,
            CollisionVolume a_volume,
            Vector3 b_position,
            float b_scale,
            CollisionVolume b_volume,
            out CollisionInfo collisionInfo)
        {
            // Stays null whenever false is returned, including when the pair is ignored.
            collisionInfo = null;

            if (a_volume.m_ignored_collision_volumes.Contains(b_volume)
             || b_volume.m_ignored_collision_volumes.Contains(a_volume))
            {
                return false;
            }

            foreach (CollisionSolid a_solid in a_volume.m_solids)
            {
                foreach (CollisionSolid b_solid in b_volume.m_solids)
                {
                    if (CollisionSolid.intersects(
                        a_position + a_volume.m_position_offset,
                        a_scale, a_solid,
                        b_position + b_volume.m_position_offset,
                        b_scale, b_solid,
                        out collisionInfo))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static float get_overlap_extent(
            Vector3 a_position,
            float a_scale,
            CollisionVolume a_volume,
            Vector3 b_position,
            float b_scale,
            CollisionVolume b_volume)
        {
            // -1 marks no overlap, the same value the solid-level test returns, so any real
            // overlap of zero or more beats it.
            if (a_volume.m_ignored_collision_volumes.Contains(b_volume)
             || b_volume.m_ignored_collision_volumes.Contains(a_volume))
            {
                return -1;
            }

            float overlap_extent = -1;
            float solid_overlap_extent;

            foreach (CollisionSolid a_solid in a_volume.m_solids)
            {
                foreach (CollisionSolid b_solid in b_volume.m_solids)
                {
                    solid_overlap_extent = CollisionSolid.get_overlap_extent(
                        a_position + a_volume.m_position_offset,
                        a_scale, a_solid,
                        b_position + b_volume.m_position_offset,
                        b_scale, b_solid);
                    // Keeps the largest overlap among all solid pairs, since the deepest pair
                    // decides which volume most needs to be pushed apart.
                    if (solid_overlap_extent > overlap_extent)
                    {
                        overlap_extent = solid_overlap_extent;
                    }
                }
            }

            return overlap_extent;
        }

        /// <summary>
        /// Plays all audio cues in the list.
        /// </summary>
        public void play_audio_cues()
        {
            if (m_audio_cues != null)
            {
                foreach (AudioCue a in m_audio_cues)
                {
                    a.play();
                }
            }
        }

        /// <summary>
        /// Adds an audio cue to the list of audio cues this attachment will automatically play
        /// </summary>
        /// <param name="audio">The audio cue to add.</param>
        public void add_audio(AudioCue audio)
        {
            // The cue list is created on first use so volumes without sounds carry no list.
            if (m_audio_cues == null)
            {
                m_audio_cues = new AudioCue.Collection();
            }
            m_audio_cues.Add(audio);
        }

        public class Collection : List<CollisionVolume> { }
    }
}
