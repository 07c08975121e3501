/*
 * Reports a gamer as a developer only for a non-null gamer in a PlayerMatch or Ranked session
 * whose name passes Libs.Util.Dev.IsValidDeveloperName.
 */
using Microsoft.Xna.Framework.Net;
using Libs.Util;
using Libs.Util.DebugEx;

namespace Libs.Services.Net
{
	public class Dev
	{

		public static bool IsValidDeveloper(IVirtualConnection conn, IVirtualGamer gamer)
		{
			try
			{
				if (null != gamer)
				{
					if ((NetworkSessionType.PlayerMatch == conn.SessionType) ||
                        (NetworkSessionType.Ranked == conn.SessionType))
					{
						if (Libs.Util.Dev.IsValidDeveloperName(gamer.GamerName))
						{
							return true;
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// Exceptions from the session or name lookup are logged as a warning, and the
				// check answers false.
				ExceptionLog.Add(LogEntryType.Warning, e, "Valid developer check failed");
			}

			return false;
		}

	} // class Dev
}
