/*
 * Client-side lobby that changes no lobby state itself: each seat selection or kick request is
 * queued on the shadow proxy as a numbered method call with its arguments.
 */
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Concepts.Facade;


namespace Libs.Services.Net.Concepts.Client
{
	public class GenericLobbyShadow<T> : GenericLobby<T>
		where T : class, IGenericGame
	{
		private IShadowProxy m_proxy;

		public GenericLobbyShadow(IShadowProxy proxy) : base(ShadowConstructorOnly.DUMMY)
		{
			m_proxy = proxy;
		}

		//---<SELECT SEAT> ---------------------------------------------------------------------
		public override void SelectSeat(byte fromPlayerConnId, int toPlayerIdx)
		{
			// Method id 0 marks a seat request in the proxy buffer; the byte connection id is
			// widened to Int32 as the first parameter.
			m_proxy.Send(this, 0, fromPlayerConnId, toPlayerIdx);
		}

		//--- <KICK PLAYER> ---------------------------------------------------------------------
		public override void KickPlayer(byte kickPlayerConnId)
		{
			// Method id 1 carries a single parameter, the connection id to kick.
			m_proxy.Send(this, 1, kickPlayerConnId);
		}

	} // GenericLobbyShadow
}
