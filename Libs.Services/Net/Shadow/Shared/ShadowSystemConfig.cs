namespace Libs.Services.Net.Shadow.Shared
{
	public class ShadowSystemConfig
	{
		//
		// You'll need to tweak these constant values to fit your shadow states.
		//

		public const int MAX_CLASS_CAPACITY = 256;
		public const int MAX_OBJECT_CAPACITY = 256;
		public const int OBJECT_STATE_BUFFER_SIZE = 40960;
		public const int CLASS_DEF_BUFFER_SIZE = 2048;
		public const int PACKET_BUFFER_SIZE = 40960;
		public const int MAX_PROXY_ARRAY_SIZE = 256;
	}
}
