/*
 * Client-side table that maps class ids to content class ids and offsets; each state update calls
 * EnumerateClasses, which reports definitions back through DefineClass to fill the dictionary that
 * IsValidId and GetContentClassId read.
 */
using System.Collections.Generic;
using Libs.Services.Net.Shadow.Shared;


namespace Libs.Services.Net.Shadow.Client
{
	public class ShadowClientClassManager : ShadowClassManagerState, IShadowClassDefReceiver
	{
		/// <summary>
		/// Pre-sized to 256 * 8 = 2048 entries; it can still grow beyond that.
		/// </summary>
		private Dictionary<int, ClassRecordEx> m_dict2 = new Dictionary<int, ClassRecordEx>(ShadowSystemConfig.MAX_CLASS_CAPACITY * 8);

		private struct ClassRecordEx
		{
			public int ContentClassId;
			public int Offset;
			public ClassRecordEx(int contentClassId, int offset)
			{
				ContentClassId = contentClassId;
				Offset = offset;
			}
		}


		public ShadowClientClassManager(IShadowRegistry registry) : base(registry) { }

		public bool IsValidId(int classId)
		{
			return m_dict2.ContainsKey(classId);
		}

		public int GetContentClassId(int classId)
		{
			// An unknown id throws KeyNotFoundException; IsValidId avoids that.
			return m_dict2[classId].ContentClassId;
		}

		protected override void OnStateUpdated()
		{
			EnumerateClasses(this);
		}



		/*------------------------------------------------------------------*/
		/* [Impl: IShadowClassDefReceiver] */
		/*------------------------------------------------------------------*/
		
		public void DefineClass(int classId, int contentClassId, int offset)
		{
			ClassRecordEx record = new ClassRecordEx(contentClassId, offset);
			// Assigning through the indexer overwrites a repeated id instead of throwing, so
			// re-enumerating after each update refreshes existing records.
			m_dict2[classId] = record;
		}


	}
}
