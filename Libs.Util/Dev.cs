/*
 * Decides whether a developer is present. With Config.DebugEnabled set, any check passes;
 * otherwise a player must be signed in to Xbox LIVE under a gamertag from a fixed list.
 * IsValidDeveloperMachine asks IsValidDeveloper about each of the four controller slots and passes
 * if any one qualifies. Each method catches its own exceptions, logs them as Info entries with a
 * short comment, and returns false.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Libs.Util
{
    public class Dev
    {
        private static PlayerIndex[] g_playerIndices = { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };
        private static readonly string[] g_developers = { "DevGamerOne", "DevGamerTwo", "StudioTag", "StudioTag1", "StudioTag2", "StudioTag3", "PublisherTag" };

        public static bool IsValidDeveloper(PlayerIndex playerIndex)
        {
            try
            {
                // The debug flag short-circuits before any gamer lookup, so no sign-in is needed
                // while debugging.
                if (Config.DebugEnabled)
                {
                    return true;
                }

                SignedInGamer signedInGamer = Gamer.SignedInGamers[playerIndex];
                // A null entry is rejected before the gamertag is read, and a player who is signed
                // in locally but not to LIVE does not qualify.
                if ((signedInGamer != null) && (signedInGamer.IsSignedInToLive) && (IsValidDeveloperName(signedInGamer.Gamertag)))
                {
                    return true;
                }       
            }
            catch(Exception e)
            {
                Util.DebugEx.ExceptionLog.Add(Util.DebugEx.LogEntryType.Info, e, "IsValidDeveloper check failed");
            }

            return false;
        }
        
        public static bool IsValidDeveloperName(string strName)
        {
            try
            {
                for (int idxName = 0; idxName < g_developers.Length; idxName++)
                {
                    // InvariantCulture comparison is case-sensitive, so a gamertag that differs
                    // only in case does not match; a null name throws, is logged, and gives false.
                    if (strName.Equals(g_developers[idxName], StringComparison.InvariantCulture))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Util.DebugEx.ExceptionLog.Add(Util.DebugEx.LogEntryType.Info, e, "IsValidDeveloperName check failed");
            }

            return false;
        }

        public static bool IsValidDeveloperMachine()
        {
            try
            {
                for (int idxIndex = 0; idxIndex < g_playerIndices.Length; idxIndex++)
                {
                    if (IsValidDeveloper(g_playerIndices[idxIndex]))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Util.DebugEx.ExceptionLog.Add(Util.DebugEx.LogEntryType.Info, e, "IsValidDeveloperMachine check failed");
            }

            return false;
        }
    }
}
