/*
 * Profile option table built on IDBTable, with music volume, effects volume and rumble setting.
 */
using Libs.Services.Storage.DB;

namespace Libs.Services.Storage.Profile.DB
{
	public interface IBaseOptions : IDBTable
	{
		int MusicVolume { get; set; }
		int SoundFxVolume { get; set; }
		Datatypes.GameOptionRumbleSetting RumbleSettings { get; set; }
	}
}
