/*
 * Answers whether a game player is backed by a gamer signed in on this machine and which
 * controller index that gamer uses. GetLocalGamer is the shared step: it resolves the player's
 * connection id to a gamer through the notification manager and keeps the gamer only if it is
 * local. The other methods build on it, and the index checks also map the gamer's name back to a
 * PlayerIndex.
 */
using Libs.Services.Net.Concepts.Facade;
using Libs.Util.Container;
using Libs.Util.Xna;
using Microsoft.Xna.Framework;


namespace Libs.Services.Net.Concepts.Client.Util
{
    public class GenericPlayerUtil
    {
        public static bool IsPlayerIndex(IVirtualSessionNotificationMgr netNotificationMgr, 
            IGenericPlayer player, 
            PlayerIndex playerIndex)
        {
            IVirtualGamer gamer = GetLocalGamer(netNotificationMgr, player);
            PlayerIndex gamerIndex;

            // All three conditions must hold, so a remote or AI player, or a gamer name with no
            // index mapping, gives false.
            return gamer != null && PlayerIndexEx.FindIndexFromGamertag(gamer.GamerName, out gamerIndex) && gamerIndex == playerIndex;
        }

        public static bool IsPlaying(IVirtualSessionNotificationMgr netNotificationMgr, IGenericGame game, PlayerIndex playerIndex)
        {
            // Check all game's players and see if there is a gamer which has our playerIndex
            IConstArray<IGenericPlayer> players = game.PlayerArray;
            // Returns on the first matching player; an empty player array gives false.
            for (int i = 0; i < players.Count; ++i)
            {
                IVirtualGamer gamer = GetLocalGamer(netNotificationMgr, players[i]);
                PlayerIndex gamerIndex;

                if(gamer != null && PlayerIndexEx.FindIndexFromGamertag(gamer.GamerName, out gamerIndex) && gamerIndex == playerIndex)
                {
                    return true;
                }

            }

            return false;
        }

        public static bool IsLocal(IVirtualSessionNotificationMgr netNotificationMgr, IGenericPlayer player)
        {
            return GetLocalGamer(netNotificationMgr, player) != null;
        }

        
        public static IVirtualGamer GetLocalGamer(IVirtualSessionNotificationMgr netNotificationMgr, IGenericPlayer player)
        {
            // A null manager or player, an AI-controlled player, a player without a connection, an
            // unknown connection id and a remote gamer all yield null.
            if (netNotificationMgr != null && player != null)
            {
                IConnectionRecord conn = player.Conn;
                if (!player.IsAIControlled && conn != null)
                {
                    IVirtualGamer gamer = netNotificationMgr.FindGamer(conn.ConnId);
                    if (gamer != null && gamer.IsLocal)
                    {
                        return gamer;
                    }
                }
            }

            return null;
        }
    }
}
