using Libs.Util.Container;


namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// Unknown is 0, so a zero-initialized status means the awards must be requested.
	/// </summary>
	public enum AwardStatus
	{
		Unknown,
		Waiting,
		Ready,
	}

	public enum AwardVersion
	{
		/// <summary>
		/// Versions start at 1, so 0 is not a valid version.
		/// </summary>
		V1 = 1,
	}

	/// <summary>
	/// Per-connection award view handed out by IAwardInfoMgr.GetInfo.
	/// </summary>
	public interface IAwardInfo
	{
		// Get ConnId
		byte ConnId { get; }

		// User has a certain award
		bool HasUnlockedAward(int awardId);

		// received from "highest to lowest"
		IConstArray<int> Awards { get; }

		// When the array of awards is not there, it will be requested to the service
		// This field will be set to the status of the request
		// Unknown Status: I dont know, get a new one!
		// Downloaded: current awards are in AwardArray
		AwardStatus Status { get; }

		// For app use only. Heres where the app would announce the player info, etc
		object Tag { get; set;}
	}

	/// <summary>
	/// User code reads from this; the SYS_ members are for the facade, which ends each cycle with
	/// SYS_UploadCompleted.
	/// </summary>
	public interface IAwardInfoMgr
	{
		// Used by facade
		AwardVersion VersionId { get; }

		// Award has been unlocked, so total NoUnlockedAwards++
		event DOnAwardUnlocked OnAwardUnlocked;

		// Returns an object containing a list of unlocked achievements
		// These are requested the "first" time (service stat requests..), and send a notification upon the server obtaining them
		// If the awards are not available for the server (their "fetch" requests have not been sent
		// or they got delayed), the server will queue them automatically (once delayed), and send them
		// upon retrieval succesful!
		IAwardInfo GetInfo(byte connId);

		// Unknown : Dont know.. Got to ask them. You should update yourself when this function is called
		// Waiting : We're still asking them
		// Ready : We're sure about these
		AwardStatus GetStatus(byte connId);

		// Cross-Referenced to GetInfo
		bool HasUnlockedAward(byte connId, int awardId);

		// Unlocks a (to be used in realtime...) award : OnAwardUnlocked will be called during Update stage!
		// This SYS_ stuff are methods intended for IFacade, not the user
		void SYS_UnlockAward(int awardId);

		// Uploads an award to the backend, so it's appended to the list of awards..
		// It may be needed to refresh local list of awards...
		void SYS_UploadAward(int awardId);

		// Called by IFacade. Marks the end of the service/upload cycle...
		// Ready ~ OnAwardUnlocked~
		void SYS_UploadCompleted();

		// For app use only. Heres where the app would announce the player info, etc
		// u might use this tag at the IFacade on DOnAwardUnlocked
		object Tag { get; set;}
	}

	/// <summary>
	/// Carries the unlocked award id and the connection it belongs to.
	/// </summary>
	public delegate void DOnAwardUnlocked(object sender, int awardId, byte connId);
}
