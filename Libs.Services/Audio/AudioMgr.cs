using System;
using Microsoft.Xna.Framework.Audio;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Profile.DB;
using Libs.Util;
using Libs.Util.DebugEx;

namespace Libs.Services.Audio
{
	/**
	 * Interface to the audio subsystem (XAct)
	 *
	 * Acts as an abstraction layer to the XAct middleware, no other class should talk to XAct directly
	 * except this one.
	 *
	 * Methods achieved by choosing SoundSlot-Instance from a pool and provide an identifier for compatiblity.
	 * Max SoundSlots are determined by the number set in AudioMgr.m_maxID, do not overpass this number.
	 */

	public class AudioMgr
	{
		/// <summary>
		/// Valid IDs are 0 to 31. Every public method checks ID &lt; m_maxID &amp;&amp; ID &gt;
		/// m_invalidID before indexing m_soundArray.
		/// </summary>
		public const Int32 m_maxID = 32;

		public const Int32 m_invalidID = -1;

		SoundSlot[] m_soundArray;

		AudioEngine m_audioEngine;
		WaveBank m_waveBank;
		WaveBank m_waveBank2; // This one should in fact work in streaming mode
		SoundBank m_soundBank;
		AudioCategory m_musicCategory;
		AudioCategory m_soundFxCategory;

		/// <summary>
		/// Set only as the constructor's last step. Any exception leaves it false, and every method
		/// then does nothing or returns m_invalidID or false.
		/// </summary>
		bool m_bIsReady = false;
		
		IBaseOptions m_baseOptions;
		IPlayerProfileMgr m_playerProfileMgr; // To obtain the base options for the current control player




		public AudioMgr(IPlayerProfileMgr playerProfileMgr)
		{
                    try
                    {
                        // NOTE: The Base Options section of the player profiles use the existing
                        // audio category sound volume controls - they are not stored or propogated
                        // in any other way or manner

                        m_playerProfileMgr = playerProfileMgr;

                        // Grab the base options for the current control player, so we can handle updates
                        if (null != m_playerProfileMgr)
                        {
                            IDBTableMgr dbTableMgr = playerProfileMgr.GetPlayerProfile(InputConfig.LastControllingPlayer);
                            m_baseOptions = dbTableMgr.Get<IBaseOptions>();
                        }

                        // Register for notification if the base options change
                        // for the player assigned as the current control player
                        if (null != m_baseOptions)
                        {
                            m_baseOptions.OnChanged += new DPersistentContentChanged(BaseOptions_OnChanged);
                        }

                        // Register to receive the notification when the control player changes
                        InputConfig.OnChanged += new DOnInputConfigChanged(InputConfig_OnChanged);

                        // These paths are relative to the working directory, not loaded through a
                        // ContentManager.
                        m_audioEngine = new AudioEngine("Content\\Audio\\GameAudio.xgs");
                        m_waveBank = new WaveBank(m_audioEngine, "Content\\Audio\\WaveBank.xwb");
                        // The offset 0 and packet size 16 arguments select the streaming WaveBank
                        // constructor.
                        m_waveBank2 = new WaveBank(m_audioEngine, "Content\\Audio\\WaveBank2.xwb", 0, 16); // Streaming wave bank
                        m_soundBank = new SoundBank(m_audioEngine, "Content\\Audio\\SoundBank.xsb");
                        m_musicCategory = m_audioEngine.GetCategory("Music");
                        m_soundFxCategory = m_audioEngine.GetCategory("Default");

                        // Need to begin an initial update or else the wave bank will never get prepared,
                        // and subsequently we will never be able to prepare any cues that might
                        // reference the wave bank
                        m_audioEngine.Update();

                        // Give the streaming wave bank a limited number of updates to get prepared
                        if (m_waveBank2 != null)
                        {
                            // At most 128 updates. If the bank is still not prepared, construction
                            // carries on anyway.
                            for (var prepareAttempts = 0; prepareAttempts < 128; ++prepareAttempts)
                            {
                                if (m_waveBank2.IsPrepared) break;
                                m_audioEngine.Update();
                            }
                        }

                        // The slots must exist before m_bIsReady is set, since every method
                        // indexes them once it is true.
                        m_soundArray = new SoundSlot[m_maxID];

                        for (Int32 i = 0; i < m_maxID; i++)
                        {
                            m_soundArray[i] = new SoundSlot(i);
                        }

                        m_bIsReady = true;
                    }
                    catch (Exception ex)
                    {
                        // If we are unable to load the audio engine components for any reason,
                        // the audio manager stays inactive, but the rest of the program keeps running.

                        ExceptionLog.Add(LogEntryType.Error, ex);
                    }
		}



        void InputConfig_OnChanged()
        {
            // A null m_baseOptions makes every later call return here, so volume then stops
            // following any profile.
            if (null == m_baseOptions)
            {
                // Exit early, there is nothing to do
                return;
            }

            try
            {
                // Make sure we unregister for change notifications from the old base options instance
                m_baseOptions.OnChanged -= BaseOptions_OnChanged;

                // Grab the base options for the new current control player, so we can handle updates
                IDBTableMgr dbTableMgr = m_playerProfileMgr.GetPlayerProfile(InputConfig.LastControllingPlayer);
                m_baseOptions = dbTableMgr.Get<IBaseOptions>();

                // Register for notification if the base options change
                // for the player newly assigned as the current control player
                if (null != m_baseOptions)
                {
                    m_baseOptions.OnChanged += new DPersistentContentChanged(BaseOptions_OnChanged);

                    // Re-apply the new volume settings, due to the current control player change
                    BaseOptions_OnChanged();
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.Add(LogEntryType.Error, ex);
                return;
            }
        } // InputConfig_OnChanged()


        ~AudioMgr()
        {
            if (null != m_baseOptions)
            {
                // Unregister for change notification from the base options for the player
                // assigned as the current control player
                m_baseOptions.OnChanged -= BaseOptions_OnChanged;
            }

            // Unregister for change notification for the current control player
            InputConfig.OnChanged -= InputConfig_OnChanged;

        } // ~AudioMgr()


        /// <summary>
        /// The audio sound category volume configurations for
        /// The Music and SoundFx categories must be updated
        /// when ever the base options section of the current player's
        /// profile data has pushed an update notification down
        /// </summary>
        void BaseOptions_OnChanged()
        {
            // Both values are on the 0-100 scale that the setters divide by 100.
            SetMusicVolume(m_baseOptions.MusicVolume);
            SetSoundFxVolume(m_baseOptions.SoundFxVolume);

        } // BaseOptions_OnChanged()




        /*
         * Update the audio engine, must be called every frame
         */

        public void Update()
		{
			if (m_bIsReady)
			{
				// Also drives preparation of the streaming wave bank after construction.
				m_audioEngine.Update();
			}
		}

		/*
		 * Find the next free id between 0-31
		 */

		int FindFreeSoundSlot()
		{
			Int32 idx = m_invalidID;

			if (m_bIsReady)
			{
				// Stops at the first free slot, so the lowest free index wins.
				for (Int32 i = 0; i < m_maxID && idx == m_invalidID; i++)
				{
					if (!m_soundArray[i].bInUse)
					{
						// Load indexes m_soundArray with this value, so each slot's soundId must
						// equal its array index.
						idx = m_soundArray[i].soundId;
					}
				}
			}

			return idx;
		}


		//-----------------------------------------------------------------------------
		/// <summary>Preload a cue identified by name into a free sound slot</summary>
		/// <returns>The id of the sound slot on success, m_invalidID on failure</returns>
		/// <param name="cueName">Cue name to load</param>
		/// <param name="bIsMusic">Determines whether the cue is stopped as authored</param>
		//-----------------------------------------------------------------------------
		public Int32 Load(String cueName, Boolean bIsMusic)
		{
			Int32 id = m_invalidID;

			if (m_bIsReady)
			{
				id = FindFreeSoundSlot();

				if (id != m_invalidID)
				{
					// If GetCue throws, the slot keeps this flag but the caller gets m_invalidID.
					m_soundArray[id].bIsMusic = bIsMusic;

					try
					{
						m_soundArray[id].cue = m_soundBank.GetCue(cueName);
					}
					catch (Exception e)
					{
						id = m_invalidID;
						ExceptionLog.Add(LogEntryType.Warning, e, "Failed to load");
					}
				}
			}

			return id;
		}

		/// <summary>
		/// Unload a previosly loaded Cue
		/// </summary>
		/// <param name="ID">ID of Cue</param>
		/// <returns>true on success, false on failure (Cue never loaded in the first place)</returns>
		public Boolean Unload(Int32 ID)
		{
			Boolean bRetVal = false;

			if (m_bIsReady)
			{
				if (ID < m_maxID && ID > m_invalidID && m_soundArray[ID].bInUse)
				{
					// Stops immediately whether or not the slot holds music, because the cue is
					// disposed right after.
					if (m_soundArray[ID].cue.IsPlaying)
					{
						m_soundArray[ID].cue.Stop(AudioStopOptions.Immediate);
					}

					m_soundArray[ID].cue.Dispose();
					// Clears the reference so the disposed cue is not used again.
					m_soundArray[ID].cue = null;
					bRetVal = true;
				}
			}
			return bRetVal;
		}
		

		/// <summary>
		/// Play the file that was loaded with the ID given
		/// </summary>
		/// <param name="ID">ID of music file</param>
		public void Play(Int32 ID)
		{
			if (m_bIsReady)
			{
				if (ID < m_maxID && ID > m_invalidID && m_soundArray[ID].bInUse)
				{
					// A cue instance plays only once, so a fresh cue with the same name replaces
					// it before each Play.
					m_soundArray[ID].cue = m_soundBank.GetCue(m_soundArray[ID].cue.Name);
					m_soundArray[ID].cue.Play();
				}
			}			
		}

		/// <summary>
		/// Play an alerting sound
		/// </summary>
		/// <param name="ID">ID of alert sound file</param>
		public void PlayAlert(Int32 ID)
		{
            // Plays exactly like Play. Alerts get no separate treatment.
            Play(ID);
		}

		/// <summary>
		/// Stop the indicated file from playing
		/// </summary>
		/// <param name="ID">ID of file</param>
		/// <remarks>Stop() will only have an effect if the the SoundSlot is bInUse == true and loaded file is currently playing</remarks>
		public void Stop(Int32 ID)
		{
			Stop(ID, false);
		}

		/// <summary>
		/// Stop the indicated file from playing
		/// </summary>
		/// <param name="ID">ID of file</param>
		/// <param name="bAsAuthored">True stop the sound as authored, false stop it immediately unless it is music</param>
		/// <remarks>Stop() will only have an effect if the the SoundSlot is bInUse == true and loaded file is currently playing</remarks>
		public void Stop(Int32 ID, Boolean bAsAuthored)
		{
			if (m_bIsReady)
			{
				if (ID < m_maxID && ID > m_invalidID && m_soundArray[ID].bInUse && m_soundArray[ID].cue.IsPlaying)
				{
					// Music always stops as authored, even when bAsAuthored is false.
					if (m_soundArray[ID].bIsMusic || bAsAuthored)
					{
						m_soundArray[ID].cue.Stop(AudioStopOptions.AsAuthored);
					}
					else
					{
						m_soundArray[ID].cue.Stop(AudioStopOptions.Immediate);
					}
				}
			}	
		}

		/// <summary>
		/// Stop the indicated file if it is playing and play it again
		/// </summary>
		/// <param name="ID">ID of file</param>
		/// <remarks>PlayStopping() will only have an effect if the the SoundSlot is bInUse == true</remarks>
		public void PlayStopping(Int32 ID)
		{
			if (m_bIsReady)
			{
				if (ID < m_maxID && ID > m_invalidID && m_soundArray[ID].bInUse)
				{
					if (m_soundArray[ID].cue.IsPlaying)
					{
						if (m_soundArray[ID].bIsMusic)
						{
							m_soundArray[ID].cue.Stop(AudioStopOptions.AsAuthored);
						}
						else
						{
							m_soundArray[ID].cue.Stop(AudioStopOptions.Immediate);
						}
					}
					
					// Despite the name of this function, and its attempt to 'play' out any sound effect cues
					// that may be currently playing, we still must reload any requested cue in order to
					// force a re-play of any immediate sound effects within the requested cue

					try
					{
						// Fetches a new cue because a stopped cue cannot be played again.
						m_soundArray[ID].cue = m_soundBank.GetCue(m_soundArray[ID].cue.Name);
						m_soundArray[ID].cue.Play();
					}
					catch (Exception e)
					{
						ExceptionLog.Add(LogEntryType.Error, e);
					}
				}
			}
		}

		/// <summary>
		/// Pause playback of a music file
		/// </summary>
		/// <param name="ID">ID of music file</param>
		/// <remarks>Nothing happens if the music isn't currently playing (deadend function)</remarks>
		public void Pause(Int32 ID)
		{
			if (m_bIsReady)
			{
				// Only a playing cue is paused, so pausing a paused or stopped cue does nothing.
				if (ID < m_maxID && ID > m_invalidID && m_soundArray[ID].bInUse && m_soundArray[ID].cue.IsPlaying)
				{
					m_soundArray[ID].cue.Pause();
				}
			}
		}

		/// <summary>
		/// Resume playback of the indicated file
		/// </summary>
		/// <param name="ID">ID of file</param>
		/// <remarks>Resume() will only have an effect if the the SoundSlot is bInUse == true and loaded file is currently paused</remarks>
		public void Resume(Int32 ID)
		{
			if (m_bIsReady)
			{
				if (ID < m_maxID && ID > m_invalidID && m_soundArray[ID].bInUse && m_soundArray[ID].cue.IsPaused)
				{
					m_soundArray[ID].cue.Resume();
				}
			}
		}

		/// <summary>
		/// Determine whether a file is playing
		/// </summary>
		/// <param name="ID">ID of a loaded file</param>
		/// <returns>true file is playing, false file is not playing</returns>
		public Boolean IsPlaying(Int32 ID)
		{
			Boolean isPlaying = false;
			
			if (m_bIsReady)
			{
				if (ID < m_maxID && ID > m_invalidID && m_soundArray[ID].bInUse)
				{
					if (m_soundArray[ID].cue.IsPlaying)
					{
						isPlaying = true;
					}
				}
			}
			return isPlaying;
		}



		//-----------------------------------------------------------------------------
		/*
		 * Set the volume for the background music
		 * volume 0-100
		 */


		private void SetMusicVolume(int volume)
		{
			if (m_bIsReady)
			{
				// The f keeps the division in floating point, so 75 gives 0.75 where integer
				// division would give 0.
				m_musicCategory.SetVolume(volume / 100f);
			}
		}

		/*
		 * Set the volume for the sound effects
		 * volume 0-100
		 */

		private void SetSoundFxVolume(int volume)
		{
			if (m_bIsReady)
			{
				m_soundFxCategory.SetVolume(volume / 100f);
			}
		}
	}
}
