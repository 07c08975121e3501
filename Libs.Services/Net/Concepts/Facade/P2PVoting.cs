/*
 * Declares zero as the value that marks a change id as invalid, for client and server.
 */
using System;
using Libs.Services.Net.Shadow;

namespace Libs.Services.Net.Concepts.Facade
{
	//************************************************************************
	// [EXPORTED] for Client/Server
	//************************************************************************

	public class ChangeId
	{
		public const Int32 InvalidValue = 0;
	}


}
