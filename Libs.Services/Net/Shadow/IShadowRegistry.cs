using System.Collections.Generic;

namespace Libs.Services.Net.Shadow
{
    public interface IShadowRegistry
    {
		/// <summary>
		/// The classes listed here are the set that ModelVersion tracks.
		/// </summary>
		List<ShadowRegistryEntry> GetClasses();

		/// <summary>
		/// Incremented when the archive constellation has changed since last version (class removed or new classes added)
		/// </summary>
		int ModelVersion { get; }
    }
}
