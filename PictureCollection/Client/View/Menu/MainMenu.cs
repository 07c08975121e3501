/*
 * Main menu view with start, options and exit entries, plus a buy entry while in trial mode.
 * Update keeps the buy entry in step with the trial flag, releases the controlling player after
 * focus returns, and closes the view once the exit dialog is confirmed. Selections push the
 * slideshow, options, confirmation or purchase views onto the view manager. The State values block
 * selections while the exit dialog is open and let the close happen once.
 */
using System.Collections.Generic;

using PictureCollection.EngineBridge;

using PictureCollection.Client.View.Game;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BeltaRo.UI;
using BeltaRo.UI.Widgets;

using Libs.Core.WindowManager;
using Libs.UI.Stack;
using Libs.UI.Stack.Dialogs;
using Libs.UI.Stack.View;

using Libs.Util;
using Libs.Util.Xna;

using PictureCollection.Properties;
using Config = PictureCollection.EngineBridge.Config;

namespace PictureCollection.Client.View.Menu
{
    class MainMenu : GameViewMenu
    {
        IListBoxItem m_itemStartShow;
        IListBoxItem m_itemOptions;
        IListBoxItem m_itemExit;
        IListBoxItem m_itemBuy;

        /// <summary>
        /// OnExitResult sets BeginExit, and Update turns it into Exited after closing. Focus events
        /// reset the state to InMenu only when not exiting.
        /// </summary>
        enum State
        {
            InMenu,
            InExitDialog,
            BeginExit,
            Exited,
        }

        /// <summary>
        /// This is set when the slideshow starts and the menu music stops. The next focus gain
        /// restarts the music and clears it.
        /// </summary>
        bool m_bMusicPending;
        /// <summary>
        /// This records that SetControllingPlayer has run since the last reset, so later selections
        /// do not call the view manager again.
        /// </summary>
        bool m_bHasControllingPlayer;
        /// <summary>
        /// This is set on focus gain and consumed by ResetControllingPlayer during the next Update.
        /// </summary>
        bool m_bResetControllingPlayer;

        State m_state;

        public MainMenu(GameBaseServices baseServices) : base(baseServices) 
        {
            m_state = State.InMenu;

            ListBox listBox = ListBox;

            m_itemStartShow = listBox.Add(Strings.StartShow);
            m_itemOptions = listBox.Add(Strings.Options);
            m_itemExit = listBox.Add(Strings.Exit);

            // Constructing the menu resets the music and sound-effect volumes in the options to
            // the config defaults.
            GameServices.Options.MusicVolume = Config.DefaultMusicVolume;
            GameServices.Options.SoundFxVolume = Config.DefaultSoundFxVolume;

            // Menu music starts here and is stopped when the slideshow is started.
            baseServices.AudioMgr.Play(baseServices.SoundEffects.MusicMenuId);

            AutoCenterX = true;

            Position = new Point(0, Position.Y);   // display in center

            

            MenuSelectionEffect = SelectionEffect.ColoredBar;
            MenuBarTexture = GameServices.TexMgr.MenuBar;
            MenuBarColor = new Vector4(0, 0, 1, 1);
            // This grey, along with the bar settings above, is copied onto each child menu this
            // view opens.
            MenuColor = new Vector4(.6f, .6f, .6f, 1);

        }

        public override void Update(IViewMgr viewMgr)
        {
            // reset last control player is handled here because the 
            // profiles cant change while hidden. this avoids visible
            // playerindex changes
            ResetControllingPlayer(viewMgr);

            // Trial Mode
            ListBox list = ListBox;

            if (GuideEx.IsTrialMode)
            {
                if (m_itemBuy == null)
                {
                    // Exit is removed and added again after Buy so that it stays last. m_itemBuy
                    // doubles as the flag that the buy entry is present.
                    list.Remove(m_itemExit);
                    m_itemBuy = list.Add(Strings.BuyNow);
                    m_itemExit = list.Add(Strings.Exit);
                }
            }
            else
            {
                // Leaving trial mode removes only the buy entry, and Exit keeps its place.
                if (m_itemBuy != null)
                {
                    list.Remove(m_itemBuy);
                    m_itemBuy = null;
                }
            }


            // The close happens on the Update after the dialog confirms. Moving to Exited stops a
            // later focus event from reviving the menu.
            if (m_state == State.BeginExit)
            {
                m_state = State.Exited;
                viewMgr.Close(this);
            }

            base.Update(viewMgr);

        }

        public override void Draw()
        {
            base.Draw();
        }

        protected override bool OnWidgetEvent(IViewMgr viewMgr, object sender, WidgetEvent widgetEvent)
        {
            

            if (widgetEvent == WidgetEvent.Select)
            {
                // Selections are ignored unless the menu is in InMenu, such as while the exit
                // dialog is open.
                if (m_state == State.InMenu)
                {


                    if (ListBox.Selected == m_itemStartShow)
                    {
                        // start slideshow
                        SetControllingPlayer(viewMgr);

                        GameServices.AudioMgr.Stop(GameServices.SoundEffects.MusicMenuId);
                        m_bMusicPending = true;

                        // The music restarts when this view gets focus back, through
                        // m_bMusicPending in OnEvent.
                        viewMgr.Push(new ImageShow(GameServices));
                    }
                    else if (ListBox.Selected == m_itemOptions)
                    {
                        // start options
                        SetControllingPlayer(viewMgr);

                        // The options menu takes this menu's selection effect, bar texture and
                        // colors.
                        ViewMenu2 ms = new OptionsMenu(GameServices);

                        ms.MenuSelectionEffect = MenuSelectionEffect;
                        ms.MenuBarTexture = MenuBarTexture;
                        ms.MenuBarColor = MenuBarColor;
                        ms.MenuColor = MenuColor;

                        viewMgr.Push(ms);
                        // LoadDialog is pushed second, after the options menu.
                        viewMgr.Push(new LoadDialog(m_baseServices));

                       
                    }
                    else if (ListBox.Selected == m_itemExit)
                    {
                        SetControllingPlayer(viewMgr);
                        // show exit dialog
                        m_state = State.InExitDialog;

                        // OnExitResult receives the dialog result, and the state stays
                        // InExitDialog until then.
                        ViewMenu2 ms = new MenuAreYouSure(GameServices, OnExitResult);

                        ms.MenuSelectionEffect = MenuSelectionEffect;
                        ms.MenuBarTexture = MenuBarTexture;
                        ms.MenuBarColor = MenuBarColor;
                        ms.MenuColor = MenuColor;


                        viewMgr.Push(ms);
                    }
                    else if (ListBox.Selected == m_itemBuy)
                    {
                        SetControllingPlayer(viewMgr);
                        // The purchase dialog is opened for the player stored in
                        // InputConfig.LastControllingPlayer.
                        viewMgr.Push(new DlgBuyGame(m_baseServices, InputConfig.LastControllingPlayer, false));
                    }
                }
                
                
            }

            // Special
            if (widgetEvent == WidgetEvent.Back)
            {
                // Back opens the same exit dialog as the Exit entry, but only from InMenu.
                // Returning true here is the only path where this method reports the event as
                // handled.
                if (m_state == State.InMenu)
                {
                    // show exit dialog
                    m_state = State.InExitDialog;


                    ViewMenu2 ms = new MenuAreYouSure(GameServices, OnExitResult);

                    ms.MenuSelectionEffect = MenuSelectionEffect;
                    ms.MenuBarTexture = MenuBarTexture;
                    ms.MenuBarColor = MenuBarColor;
                    ms.MenuColor = MenuColor;

                    viewMgr.Push(ms);

                    return true;
                }
            }


            return false;
        }

        public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            if (viewEvent == ViewEvent.Focus)
            {
                // Only a focus gain does anything here, and the base class still receives every
                // event.
                if (b == true)
                {
                    m_bResetControllingPlayer = true;

                    if (m_state !=  State.Exited && m_state != State.BeginExit)
                    {
                        m_state = State.InMenu;
                    }

                    if (m_bMusicPending)
                    {
                        m_bMusicPending = false;
                        // PlayStopping is used here, unlike the Play call in the constructor.
                        GameServices.AudioMgr.PlayStopping(GameServices.SoundEffects.MusicMenuId);
                    }
                }
            }


            base.OnEvent(viewEvent, b);
        }

        /// <summary>
        /// This calls the view manager at most once until ResetControllingPlayer clears the flag.
        /// </summary>
        private void SetControllingPlayer(IViewMgr viewMgr)
        {
            if(!m_bHasControllingPlayer)
            {
                m_bHasControllingPlayer = true;
                viewMgr.SYS_SetControllingPlayerNow(true);
            }
        }

        private void ResetControllingPlayer(IViewMgr viewMgr)
        {
            // A reset only happens when a player was set and focus has returned since, and it
            // clears both flags.
            if(m_bHasControllingPlayer && m_bResetControllingPlayer)
            {
                m_bResetControllingPlayer = false;
                m_bHasControllingPlayer = false;
                viewMgr.SYS_SetControllingPlayerNow(true);
            }
        }

        /// <summary>
        /// A null result means exit was confirmed and moves to BeginExit. Any other result returns
        /// to InMenu.
        /// </summary>
        private void OnExitResult(object res)
        {
            if (res == null)
            {

                m_state = State.BeginExit;

            }
            else
            {
                m_state = State.InMenu;
            }
        }
    }
}
