/*
 * Classifies XNA network session types as online or offline.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Libs.Util
{
    public class NetworkUtil
    {

        public static bool IsOnlineSessionType(NetworkSessionType sessionType)
        {
            // Local and SystemLink count as offline and PlayerMatch and Ranked as online; any
            // other value throws NotSupportedException.
            switch (sessionType)
            {
                case NetworkSessionType.Local:
                case NetworkSessionType.SystemLink:
                    return false;
                    
                case NetworkSessionType.PlayerMatch:
                case NetworkSessionType.Ranked:
                    return true;

                default:
                    throw new NotSupportedException();
            }
        }

    }
}
