/*
 * Looks up shadowed objects by id, optionally also returning their class id.
 */
using Libs.Services.Net.Shadow.Server;

namespace Libs.Services.Net.Shadow
{
	interface IShadowObjectManager
	{
		IShadowable GetObject(int objectId);
		IShadowable GetObject(int objectId, out int rClassId);
	}
}
