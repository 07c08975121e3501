namespace Libs.Services.Net.Shadow.Shared
{
	// a shadow manager (the client side is ShadowManagerClient)
	internal interface IShadowManager
	{
	}
}
