/*
 * Builds the options menu: a list of pictures, picture delay, sound effects, music and back, drawn
 * over a full-screen options window that its own window manager hosts. Settings are read from and
 * written to the IGameOptions of the last controlling player's profile. Selecting an item opens
 * the pictures submenu, toggles a volume between zero and its default, cycles the picture delay
 * through a fixed table, or starts closing. OnChanged resyncs the delay index, captions and menu
 * music from the stored options. Update refreshes the delay caption and performs the deferred
 * close, and closing pushes a save dialog.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Libs.Core;
using Libs.Core.WindowManager;
using Libs.UI.Stack;
using Libs.Util;
using Libs.Services.Storage;
using Libs.Services.Storage.Profile;
using Libs.Services.Storage.Profile.DB;
using PictureCollection.EngineBridge;
using PictureCollection.Client.Profile.DB;
using BeltaRo.UI.Widgets;
using Libs.Services.Audio;
using Libs.Services.Storage.DB;

using PictureCollection.Properties;

namespace PictureCollection.Client {


    internal class OptionsMenu : GameViewMenu {

        /// <summary>
        /// Ready accepts input, BeginClose asks Update to close the view on the next frame, and
        /// Closed ignores all widget events.
        /// </summary>
        private enum State { Ready, BeginClose, Closed }

        private State m_state;
        private WindowMgr m_windowMgr;
        private IGameOptions m_options;
        private IListBoxItem m_itemPictures, m_itemMusic, m_itemSoundFx,
                             m_itemPictureDelay,
                             m_itemExit;
		/// <summary>
		/// Picture delays in seconds; the final -1 is shown as the unlimited caption in Update, and
		/// index order is the order Left and Right step through.
		/// </summary>
		private static readonly int[] g_delay = { 5, 10, 15, 20, 25, 30, 60, 120, 180, 300, -1 };
		/// <summary>
		/// Starts at -1, which is never a valid index, so the first Ready Update always writes the
		/// delay caption.
		/// </summary>
		private int m_oldDelayIdx = -1;
        private int m_delayIdx = 1; // 10s

        public OptionsMenu( GameBaseServices baseServices )
            : base( baseServices ) {

            
            IWindow winOptions = new WinOptionsPics( baseServices );
            winOptions.Rect = new Rectangle( 0, 0, 
                    baseServices.Device.Viewport.Width, 
                    baseServices.Device.Viewport.Height );


            // The options window has its own manager, updated and drawn by this menu in Update and
            // Draw.
            m_windowMgr = new WindowMgr( baseServices, true );
            m_windowMgr.SecureAdd( winOptions );
            m_windowMgr.SYS_DumpDebugInfo = true;

            ListBox listbox = this.ListBox;
            // The list is built in this order, and the fields keep each item so event handling and
            // captions can compare and look it up by reference.
            m_itemPictures = listbox.Add( Strings.Options_Pictures );
            m_itemPictureDelay = listbox.Add( Strings.Options_PictureDelay );
            m_itemSoundFx = listbox.Add( Strings.Options_Soundfx_On );
            m_itemMusic = listbox.Add( Strings.Options_Music_On );
            m_itemExit = listbox.Add( Strings.Back );
            MenuSelectionEffect = SelectionEffect.Popup;
            MenuBarTexture = GameServices.TexMgr.MenuBar;
            MenuBarColor = new Vector4( 0, 0, 1, 1 );
            AutoCenterX = true;

			// With no stored options the menu never reaches Ready, so every widget event is
			// ignored.
			m_options = ( (IPlayerProfileMgr)baseServices.StorageMgr ).GetPlayerProfile( InputConfig.LastControllingPlayer ).Get<IGameOptions>();

            if ( m_options != null ) {
			    m_options.OnChanged += new DPersistentContentChanged( OnChanged );
                // Called once at once so the delay index, audio captions and music match the
                // stored options before the first Update.
                OnChanged();
            }

            m_state = (m_options != null) ? State.Ready : State.Closed;

		}

		public override void Dispose() {
			base.Dispose();
			if ( m_options != null ) {
				// Removing the handler stops the options object from keeping a reference to this
				// disposed menu.
				m_options.OnChanged -= new DPersistentContentChanged( OnChanged );
				m_options = null;
			}

            if ( m_windowMgr != null ) {
                m_windowMgr.Dispose();
                m_windowMgr = null;
            }
		}

		/// <summary>
		/// Select on the pictures, music, sound or back item is handled in the first block, while
		/// the delay item is handled in the second block for Left, Right and Select.
		/// </summary>
		protected override bool OnWidgetEvent( IViewMgr viewMgr, object sender, WidgetEvent widgetEvent ) {
            if ( m_state != State.Ready )
                return false;


            if ( widgetEvent == WidgetEvent.Select ) {

                if ( ListBox.Selected == m_itemPictures ) {
                    // The submenu copies this menu's selection effect, bar texture and colors so
                    // both look the same.
                    ViewMenu2 picsOptions = new OptionsPicMenu( GameServices );
                    picsOptions.MenuSelectionEffect = MenuSelectionEffect;
                    picsOptions.MenuBarTexture = MenuBarTexture;
                    picsOptions.MenuBarColor = MenuBarColor;
                    picsOptions.MenuColor = MenuColor;

                    viewMgr.Push( picsOptions );
				} else
            	if ( ListBox.Selected == m_itemMusic ) {
				    // Toggles between off and the default: a volume of 0 becomes
				    // DefaultMusicVolume (200), and any other value, such as 200 or 150, becomes
				    // 0.
				    m_options.MusicVolume = ( m_options.MusicVolume == 0 ) ? PictureCollection.EngineBridge.Config.DefaultMusicVolume : 0;

				} else
				if ( ListBox.Selected == m_itemSoundFx ) {
					m_options.SoundFxVolume = ( m_options.SoundFxVolume == 0 ) ? PictureCollection.EngineBridge.Config.DefaultSoundFxVolume : 0;

				} else
				if ( ListBox.Selected == m_itemExit ) {
					// Closing is deferred to Update so that it happens outside the event handler.
					m_state = State.BeginClose;

				}
            }

            // Select on this item has no match in the first block, so it reaches the Right case
            // and steps the delay forward.
            if ( ListBox.Selected == m_itemPictureDelay ) {

                switch ( widgetEvent ) {
                case WidgetEvent.Left:
                    // Wraps backwards: from index 0 (5 s), Left goes to index 10, the unlimited
                    // -1.
                    m_delayIdx--;
                    if ( m_delayIdx < 0 )
                        m_delayIdx = g_delay.Length - 1;

                    m_options.PictureDelay = g_delay[m_delayIdx];

                    break;
                case WidgetEvent.Right:
                case WidgetEvent.Select:
                
                    // Wraps forwards: from index 10 (unlimited), the next step returns to index 0
                    // (5 s).
                    m_delayIdx++;
                    if ( m_delayIdx >= g_delay.Length )
                        m_delayIdx = 0;

                    m_options.PictureDelay = g_delay[m_delayIdx];

                    break;

                }


            }


            return false;
        }

		protected override void DoOnClose( IViewMgr viewMgr ) {
			// The save dialog goes on the view stack before the base close logic runs.
			viewMgr.Push( new Libs.UI.Stack.Dialogs.SaveDialog( m_baseServices ) );
			base.DoOnClose( viewMgr );
		}


		public override void Update( IViewMgr viewMgr ) {

            if ( m_state == State.BeginClose ) {
                m_state = State.Closed;
                viewMgr.Close( this );
            }

            if ( m_state == State.Ready ) {
                // Formats the caption only when the index has moved; for example index 1 gives 10
                // put into SecDelay, then into the delay item caption, while -1 uses the unlimited
                // text.
                if ( m_delayIdx != m_oldDelayIdx ) {
                    m_oldDelayIdx = m_delayIdx;
                    int delay = g_delay[m_delayIdx];
                    string delayStr = ( delay >= 0 ) ? string.Format( Strings.SecDelay, delay ) : Strings.Unlimited;
                    m_itemPictureDelay.Caption = string.Format( Strings.Options_PictureDelay, delayStr );

                }
            }

            // The window manager updates before the menu, and in Draw it is drawn first so the
            // list appears over the window.
            m_windowMgr.Update();
            
            base.Update( viewMgr );
        }

		public override void Draw() {
            m_windowMgr.Draw();
            
            base.Draw();
        }

		private void OnChanged() {
            m_delayIdx = LocateDelayValueIdx( m_options.PictureDelay );
			UpdateAudioSettings();
		}

        /// <summary>
        /// Returns the index of the table value nearest to the stored delay. For 12 the differences
        /// are 7, 2 and 3, so it picks index 1 (10 s). Ties keep the earlier index because the test
        /// is strict: 45 is 15 from both 30 and 60, so it picks 30. A stored 0 is 1 away from -1
        /// and 5 away from 5, so it maps to unlimited.
        /// </summary>
        private int LocateDelayValueIdx( int delay ) {
            int delayIdx = 0;

            int minDiff = int.MaxValue;
            int i;
            for ( i = 0; i < g_delay.Length; i++ ) {
                int diff = Math.Abs( delay - g_delay[i] );
                if ( diff < minDiff ) {
                    minDiff = diff;
                    delayIdx = i;
                }
            }

            return delayIdx;
        }
        
		/// <summary>
		/// Sets the music and sound captions to on or off from whether each volume is above zero,
		/// then starts the menu music if music is on and not playing, or stops it if music is off
		/// and playing.
		/// </summary>
		private void UpdateAudioSettings() {
			bool bMusic = GameServices.Options.MusicVolume > 0;
			bool bSoundFx = GameServices.Options.SoundFxVolume > 0;

			// start/stop game music here
			AudioMgr audioMgr = m_baseServices.AudioMgr;
			int menuMusic = GameServices.SoundEffects.MusicMenuId;


            int itemIdx = ListBox.IndexOf( m_itemMusic );
            ListBox.At( itemIdx ).Caption = bMusic 
                ? Strings.Options_Music_On
                : Strings.Options_Music_Off;
            
            itemIdx = ListBox.IndexOf( m_itemSoundFx );
            ListBox.At( itemIdx ).Caption = bSoundFx
                ? Strings.Options_Soundfx_On
                : Strings.Options_Soundfx_Off;

			if ( bMusic && !audioMgr.IsPlaying( menuMusic ) )
				audioMgr.PlayStopping( menuMusic );
			if ( !bMusic && audioMgr.IsPlaying( menuMusic ) )
				audioMgr.Stop( menuMusic );

		}

	}

}
