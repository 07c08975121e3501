/*
 * Provides PlayerIndex helpers: a lookup from a gamertag to the controller slot where that gamer
 * is signed in, and extension methods that convert between PlayerIndex and zero-based integers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using DebugLog = Libs.Util.DebugEx.ExceptionLog;

namespace Libs.Util.Xna
{
    public static class PlayerIndexEx
    {
        static readonly PlayerIndex[] g_playerIndices = { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };

        public static bool FindIndexFromGamertag(string strGamertag, out PlayerIndex rPlayerIndex)
        {
            try
            {
                SignedInGamerCollection gamers = Gamer.SignedInGamers;
                Gamer gamer;
                PlayerIndex idx;
                // Scans slots One to Four in order and returns the first match; the == comparison
                // is ordinal and case-sensitive.
                for (int idxIdx = 0; idxIdx < g_playerIndices.Length; idxIdx++)
                {
                    idx = g_playerIndices[idxIdx];
                    gamer = gamers[idx];
                    if ((gamer != null) && (gamer.Gamertag == strGamertag))
                    {
                        rPlayerIndex = idx;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure inside the lookup is logged as an Error entry and handled like no
                // match.
                DebugLog.Add(Util.DebugEx.LogEntryType.Error, e);
            }

            // The out value must be assigned on every path, so a miss reports One alongside false;
            // callers should check the return value, not the index.
            rPlayerIndex = PlayerIndex.One;
            return false;
        }

        public static int Convert(this PlayerIndex index)
        {
            switch (index)
            {
                case PlayerIndex.One: return 0;
                case PlayerIndex.Two: return 1;
                case PlayerIndex.Three: return 2;
                case PlayerIndex.Four: return 3;
            }

            // Any value outside the four defined players maps to 0.
            return 0;
        }

        public static PlayerIndex Convert(this int playerId)
        {
            switch (playerId)
            {
                case 0: return PlayerIndex.One;
                case 1: return PlayerIndex.Two;
                case 2: return PlayerIndex.Three;
                case 3: return PlayerIndex.Four;
            }

            // Any number outside 0 to 3 maps to One; for example, 7.Convert() and 0.Convert() both
            // give PlayerIndex.One.
            return PlayerIndex.One;
        }
    }
}
