using System;
using System.Linq;

using Microsoft.Xna.Framework.Audio;

namespace Windows_Game_2010_01_23 {
    #region class AudioCue

    /// <summary>
    /// An intermediate class this not only makes it easier and less cluttered
    /// to play an audio cue, but also prevents an audio cue from being played over
    /// itself.
    /// </summary>
    public class AudioCue {
        #region Statics

        static public void set_sound_bank (SoundBank sound_bank) {
            m_sounds = sound_bank;
        }
        #endregion

        #region Constructors
        public AudioCue (String audio_cue_name) {
            // The sound bank must be set before any cue is created, otherwise this throws on the
            // null static field.
            m_audio_cue = m_sounds.GetCue (audio_cue_name);
        }

        /// <summary>
        /// A copy gets its own new cue of the same name, so the two play independently.
        /// </summary>
        public AudioCue (AudioCue audio_cue)
            : this (audio_cue.m_audio_cue.Name) {
        }
        #endregion

        #region Functions
        public void pause () {
            m_audio_cue.Pause ();
        }

        public void play () {
            try {
                // A cue instance plays once, so a fresh one is fetched for each play; the playing
                // instance is what later pause, resume and stop act on.
                m_audio_cue = m_sounds.GetCue (m_audio_cue.Name);
                m_audio_cue.Play ();
            } catch (Exception e) {
                // Playback failures are written to the console and swallowed so a sound problem
                // does not stop the game.
                Console.WriteLine (e);
            }
        }

        public void resume () {
            m_audio_cue.Resume ();
        }

        public void set_variable (String name, float value) {
            m_audio_cue.SetVariable (name, value);
        }

        public void stop (AudioStopOptions stop_option) {
            m_audio_cue.Stop (stop_option);
            // A stopped cue cannot be replayed, so a fresh instance replaces it.
            m_audio_cue = m_sounds.GetCue (m_audio_cue.Name);
        }

        public override String ToString () {
            return (m_audio_cue.ToString ());
        }
        #endregion

        #region fields
        private static SoundBank m_sounds;
        private Cue m_audio_cue;

        #endregion

        #region class Collection
        public class Collection : UnorderedList<AudioCue> {
            public Collection () {
            }

        }
        #endregion
    }
    #endregion
}
