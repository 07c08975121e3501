/*
 * Static access point to network debug and transport settings, read from the ConfigData given to
 * SYS_Init or from a default ConfigData created on first read.
 */
using System;

namespace Libs.Services.Net
{
	public class Config
	{

		private static ConfigData g_configData;

		/*--- Public Util/Config.SubclassInit ------------------------------------*/
		public static void SYS_Init(ConfigData data)
		{
			g_configData = data;
		}

		private static ConfigData GetConfigData()
		{
			// If SYS_Init has not run yet, a default object is created here; a later SYS_Init
			// replaces it, so reads before and after may differ.
			if (g_configData == null)
			{
				g_configData = new ConfigData();
			}
			return g_configData;
		}


	
		public static bool DebugSimulateLatency
		{
			get
			{
				return GetConfigData().DebugSimulateLatency;
			}
		}

		public static TimeSpan DebugTheSimulatedLatency
		{
			get
			{
				return GetConfigData().DebugTheSimulatedLatency;
			}
		}

		public static bool DebugSimulatePacketLoss
		{
			get
			{
				return GetConfigData().DebugSimulatePacketLoss;
			}
		}

		public static bool UseXNANetworking
		{
			get
			{
				return GetConfigData().UseXNANetworking;
			}
		}



	} // class Config
}
