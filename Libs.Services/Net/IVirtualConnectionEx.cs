using BeltaRo.Container;

namespace Libs.Services.Net
{
	public interface IVirtualConnectionEx : IVirtualConnection
	{
		// This was internal while designing, however with WinPhone, in order to fetch data
		// (and additionally, Background thread), it's needed
		// only reliable data is received
		// sender must be null
		// Data is put into array and made sure that:
		// No data is lost (wont fit in available space), I
		// f there's not enough space, return true
		// On return false, and data available, the else is fine, but sender needs to retry!
		bool IsDataAvailable { get; }
		/// <summary>
		/// Fills the caller's array and returns a connection id in rConnId.
		/// </summary>
		void ReceiveData(FixedSerializedArray array, out byte rConnId);
	}
}
