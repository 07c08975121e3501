/*
 * Server-side award record that adds each award id at most once and is marked Ready when its
 * upload finishes, with storage and serialization inherited from AwardInfoBase.
 */
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Shadow;
using Libs.Util.Container;

namespace Libs.Services.Net.Concepts.Server
{
	public class AwardInfo : AwardInfoBase
	{

		//
		// Construct with no values, for de-serialization
		//
		public AwardInfo(ShadowConstructorOnly v)
		: base(v)
		{
		}

		//
		// Construct with id
		//
		public AwardInfo(byte connId)
		: base(connId)
		{
		}


		public void Add(int awardId)
		{
			if (!m_awardDict.ContainsKey(awardId))
			{
				m_awards.Add(awardId);
				// The stored flag is false here, but HasUnlockedAward tests only key presence, so
				// the id counts as unlocked at once.
				m_awardDict[awardId] = false;
			}
		}



		public void UploadCompleted()
		{
			Status = AwardStatus.Ready;
		}

	}

}
