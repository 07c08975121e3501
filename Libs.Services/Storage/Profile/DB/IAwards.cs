namespace Libs.Services.Storage.Profile.DB
{
	// called for both, home unlocks and hall of fame unlocks
	// there is no flag how it was obtained - maybe that will change

	public delegate void DOnAwardObtained(int awardId);

	public interface IAwards
	{
		/// <summary>
		/// Handlers get only the award id, which works with IAwardsInfo.IsUnlocked.
		/// </summary>
		event DOnAwardObtained OnAwardObtained;
	}
}
