/*
 * Feeds a generic player HUD panel from a networked player. Each Update looks up the player's
 * gamer by connection id through the session notification manager. It turns the talking, muted,
 * ready and AI state into overlay and icon colours, a name string and an icon texture, and then
 * runs the base update. A missing connection or gamer gives hidden voice overlays, an empty name
 * and the fallback icon. Subclasses plug in through virtual hooks for the name, custom textures,
 * AI tags, pending lobby commands and ready-state changes; here those hooks return empty defaults.
 */
#region Using Statements
using Libs.UI.Stack.Render;
using Libs.Services.Net;
using Libs.Services.Net.Concepts.Facade;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
#endregion

namespace Libs.UI.Stack.Render
{
    public class NetGenericPlayerHUD : GenericPlayerHUD
    {
        #region Constants
        public const int GAMERTAG_WIDTH = 64;
        public const int GAMERTAG_HEIGHT = 64;
        #endregion

        #region Field declarations
         private ViewBaseServices m_baseServices;
        private IVirtualSessionNotificationMgr m_notificationMgr;
        
        private IGenericGameState m_gameState;
        private IGenericPlayer m_player;
        private bool m_bIsAFK;
        private string m_strPlayerName;
        
        #endregion

        #region Propeties

        public Vector4 TextNameColor { get { return Field1TextColor; } set { Field1TextColor = value; } }
        public Vector4 TextPointsColor { get { return Field2TextColor; } set { Field2TextColor = value; } }
        #endregion

        #region Initialization Methods
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ownerId">Player that owns this object - used for assigning ui</param>
        public NetGenericPlayerHUD(ViewBaseServices baseServices, IVirtualSessionNotificationMgr notificationMgr, IGenericGameState gameState, IGenericPlayer player, Texture2D texFrame, int transitionSteps, int ownerId)
            : base(baseServices, texFrame, ownerId, transitionSteps)
        {
            m_baseServices = baseServices;
            m_notificationMgr = notificationMgr;
            m_gameState = gameState;
            m_player = player;

            SetTransitionSteps(transitionSteps);
        }

        public IGenericPlayer GenericPlayer
        {
            get { return m_player; }
            set { m_player = value; }
        }

        protected bool IsLocal
        {
            get
            {
                // Player, connection and gamer must all be present; if any is missing the player
                // counts as not local.
                IVirtualGamer gamer = (m_player != null && m_player.Conn != null) ? m_notificationMgr.FindGamer(m_player.Conn.ConnId) : null;
                if (gamer == null)
                {
                    return false;
                }
                return gamer.IsLocal;
            }
        }
        #endregion

        #region Update and Draw
        public override void  Update()
        {
            // Runs first so that Field1Text below gets this frame's name.
            GenerateNameString();
            Vector4 colorHide = new Vector4(0, 0, 0, 0);
            Vector4 colorWhite = new Vector4(1, 1, 1, 1);

            // With no player, the overlay and icon colours keep their previous values; only the
            // name and icon texture are refreshed.
            if (m_player != null)
            {
                bool bIsTalking = false;
                bool bIsReady = false;
                if (m_player.IsAIControlled == false)
                {
                    IVirtualGamer gamer = (m_player.Conn != null) ? m_notificationMgr.FindGamer(m_player.Conn.ConnId) : null;
                    if (gamer != null)
                    {
                        // Ready shows only in the lobby or while playing, and only for a human
                        // player whose gamer is found.
                        bIsReady = ((m_gameState.State == GameState.Lobby) || (m_gameState.State == GameState.Playing)) && (gamer.IsReady);
                        bool bIsTalkingInternal = gamer.IsTalking;
                        bool bIsMuted = gamer.IsMutedByLocalUser;

                        // Muted takes priority over talking: the muted icon shows at alpha 1 while
                        // the gamer speaks and 0.8 when silent, and the talking icon is hidden.
                        if (bIsMuted)
                        {
                            ColorTalking = colorHide;
                            float alpha = (bIsTalkingInternal) ? 1f : .8f;
                            ColorMuted = new Vector4(1, 1, 1, alpha);
                            // Here bIsTalking means a voice overlay was set, so the reset below is
                            // skipped.
                            bIsTalking = true;    
                        }
                        else if (bIsTalkingInternal)
                        {
                            ColorTalking = new Vector4(1, 1, 1, .8f);
                            ColorMuted = colorHide;
                            bIsTalking = true;
                        }
                    }
                }
                // Hides both voice overlays for AI players, unresolved gamers and silent, unmuted
                // gamers.
                if (bIsTalking == false)
                {
                    ColorTalking = colorHide;
                    ColorMuted = colorHide;
                }

                // A pending command counts only in the lobby. It or readiness turns the frame
                // yellow and the icon white; otherwise both are greyed.
                bool bHasCommand = (m_gameState.State == GameState.Lobby) && (HasPendingCommand(m_player));
                if (bHasCommand || bIsReady)
                {
                    ColorIconFrame = new Vector4(.9f, .9f, 0, 1);
                    ColorIcon = colorWhite;
                    OnStatePlayerReady(true);
                }
                else
                {
                    OnStatePlayerReady(false);
                    ColorIconFrame = new Vector4(.2f, .2f, .2f, 1);
                    ColorIcon = new Vector4(.6f, .6f, .6f, 1);
                }
                // The third overlay shows only for AI players in the lobby.
                if ((m_gameState.State == GameState.Lobby) && (m_player.IsAIControlled))
                {
                    ColorUnknown = colorWhite;
                }
                else
                {
                    ColorUnknown = colorHide;
                }
            }

            Field1Text = m_strPlayerName;

            UpdateGamerTagTextures();
            base.Update();
        }

        /// <summary>
        /// Picks the icon in priority order: the subclass texture, then the profile picture of a
        /// visible human gamer, then the subclass AI tag for the player id. With no player, the
        /// icon is set to null.
        /// </summary>
        private void UpdateGamerTagTextures()
        {
            Texture2D texAI = null;
            if (m_player != null)
            {
                texAI = GetGamerTexture();
                if ((texAI == null) && (m_player.IsAIControlled == false) && (m_player.IsInvisible == false))
                {
                    IVirtualGamer gamer = (m_player.Conn != null) ? m_notificationMgr.FindGamer(m_player.Conn.ConnId) : null;
                    if (gamer != null)
                        {
                            GamerProfile profile = gamer.GamerProfile;
                            if (profile != null)
                            {
                                texAI  = profile.GamerPicture;
                            }
                        }
                }

                if (texAI == null)
                {
                    texAI = GetAIGamerTags(m_player.Id);
                }

            }

            TextureIcon = texAI;

        }

        private void GenerateNameString()
        {
            string strPlayerName = GetPlayerName(m_player);
            // The cache is refreshed only when the name changes or the player's AFK flag differs
            // from the cache. An invisible player is cached as not AFK, so an invisible AFK player
            // enters this branch every frame.
            if ((m_strPlayerName != strPlayerName) || ((m_player != null) && (m_player.IsAFK != m_bIsAFK)))
            {
                m_bIsAFK = (m_player != null) && (m_player.IsAFK && (m_player.IsInvisible == false));
                m_strPlayerName = strPlayerName;
            }
        }

        /// <summary>
        /// These aliases name the base class's three icon overlays by their role in this HUD.
        /// </summary>
        private Vector4 ColorTalking { get { return ColorIconOverlay1; } set { ColorIconOverlay1 = value; } }
        private Vector4 ColorMuted { get { return ColorIconOverlay2; } set { ColorIconOverlay2 = value; } }
        private Vector4 ColorUnknown { get { return ColorIconOverlay3; } set { ColorIconOverlay3 = value; } }

        protected virtual string GetPlayerName(IGenericPlayer player)
        {
            string strPlayerName = string.Empty;
            // AI players, invisible players and players whose gamer cannot be found all get an
            // empty name.
            if ((player != null) && (player.IsAIControlled == false) && (player.IsInvisible == false))
            {
                IVirtualGamer gamer = (player.Conn != null) ? m_notificationMgr.FindGamer(player.Conn.ConnId) : null;
                if (gamer != null)
                {
                    strPlayerName = gamer.GamerName;
                }
            }
            return strPlayerName;
        }

        /// <summary>
        /// Subclass texture that outranks the profile picture; null means none.
        /// </summary>
        protected virtual Texture2D GetGamerTexture()
        {
            return null;
        }



        /// <summary>
        /// Last fallback icon, looked up by player id; null leaves the icon empty.
        /// </summary>
        protected virtual Texture2D GetAIGamerTags(int playerIdx)
        {
            return null;
        }

        /// <summary>
        /// Lets a subclass flag a pending command; in the lobby this highlights the frame the same
        /// way readiness does.
        /// </summary>
        protected virtual bool HasPendingCommand(IGenericPlayer player)
        {
            return false;
        }
        /// <summary>
        /// Called on every Update that has a player, with the computed highlight state.
        /// </summary>
        protected virtual void OnStatePlayerReady(bool bReady)
        {
        }
        #endregion
    }
}
