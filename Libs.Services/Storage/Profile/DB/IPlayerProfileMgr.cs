/*
 * Gets the table manager that holds one local gamer's profile.
 */
using Microsoft.Xna.Framework;

using Libs.Services.Storage.DB;

namespace Libs.Services.Storage.Profile.DB
{
	public interface IPlayerProfileMgr
	{
		IDBTableMgr GetPlayerProfile(PlayerIndex gamerIndex);
	}
}
