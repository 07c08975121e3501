using Libs.Util.Container;


namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// ConnId is a byte, so there are at most 256 distinct connections.
	/// </summary>
	public interface IGenericConnectionMgr
	{
		// Returns constant time sorted ConnId[] array
		// 1st guy is host
		IConstArray<IConnectionRecord> Connections { get; }

		// Returns an equivalent connection, returns null if not connected
		IConnectionRecord GetConnection(byte connId);
	}
}
