using Libs.Services.Net.Concepts.Facade;


namespace Libs.Services.Net.Concepts.Server
{
	/// <summary>
	/// Adds a writable player state for code that changes it.
	/// </summary>
	public interface IGenericPlayerEx : IGenericPlayer
	{
		// Player state can be changed

		PlayerState StateEx { get; set; }
	}
}
