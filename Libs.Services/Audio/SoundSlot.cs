/*
 * Holds one sound slot for a fixed sound id, tracking the Cue playing in it, whether it is music,
 * and whether the slot is occupied.
 */
using Microsoft.Xna.Framework.Audio;

namespace Libs.Services.Audio
{
    public class SoundSlot
    {
        private Cue m_cue;
        private int m_soundID;
        private bool m_bIsMusic;
        private bool m_bIsUsed;

        public SoundSlot(int soundID)
        {
            m_bIsUsed = false;
            m_soundID = soundID;
            m_cue = null;
        }

        public bool bInUse { get { return m_bIsUsed; } }
        public int soundId { get { return m_soundID; } }
        public Cue cue
        {
            get { return m_cue; }
            set 
            { 
                m_cue = value;
                // Occupancy is derived from the cue: assigning null frees the slot, and any
                // non-null cue marks it used.
                m_bIsUsed = ( m_cue == null ? false : true );
            }
        }
        public bool bIsMusic
        {
            get { return m_bIsMusic; }
            set { m_bIsMusic = value; }
        }
    }
}
