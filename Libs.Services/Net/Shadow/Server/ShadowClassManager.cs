/*
 * Server-side registry that maps each runtime Type to its class id. A type is registered the first
 * time it is looked up, which appends its field layout to the shared definition table. The DEBUG
 * helpers turn a Type or an object into its id and query the stored field layout.
 */
using System;
using System.Collections.Generic;

using BeltaRo.Container;

using Libs.Services.Net.Exception;
using Libs.Services.Net.Shadow.Shared;

namespace Libs.Services.Net.Shadow.Server
{
	public class ShadowClassManager : ShadowClassManagerState, IShadowWriter
	{
		#region begin member vars

		private Dictionary<Type, int> m_dict = new Dictionary<Type, int>(256);

		#endregion

		public ShadowClassManager(IShadowRegistry registry) : base(registry) { }

		public int GetClassId(IShadowable obj)
		{
			Type type = obj.GetType();
			// An unknown type is registered on the spot. After construction the base class accepts
			// only IShadowableEx objects, so any other new type throws.
			if (m_dict.ContainsKey(type))
			{
				return m_dict[type];
			}
			else
			{
				return RegisterClass(obj);
			}
		}

		#region RegisterXXX

		protected override int RegisterClass(IShadowable obj)
		{
			Type type = obj.GetType();
			int classId = base.RegisterClass(obj);
			// Types registered from the base constructor are cached here too, because m_dict's
			// field initializer runs before the base constructor. If the base call throws, the
			// type stays unregistered.
			m_dict[type] = classId;

			return classId;
		}
		#endregion

		#region DEBUG_...
		public bool DEBUG_IsKnownType(Type type)
		{
			return m_dict.ContainsKey(type);
		}
		public int DEBUG_GetFieldCount(Type type)
		{
			if (m_dict.ContainsKey(type))
			{
				return DEBUG_GetFieldCount(m_dict[type]);
			}
			return 0;
		}

		public bool DEBUG_CheckFieldType(IShadowable obj, int fieldIdx, NetSerializedDataTypes type)
		{
			return (DEBUG_GetFieldType(obj, fieldIdx) == type);
		}
		public bool DEBUG_CheckFieldType(Type classType, int fieldIdx, NetSerializedDataTypes type)
		{
			return (DEBUG_GetFieldType(classType, fieldIdx) == type);
		}
		public NetSerializedDataTypes DEBUG_GetFieldType(IShadowable obj, int fieldIdx)
		{
			ShadowTag tag = obj.SYS_Tag;
			// Looks up the type of the tag's object, not of obj itself; an unregistered type
			// throws KeyNotFoundException.
			return DEBUG_GetFieldType(m_dict[tag.Obj.GetType()], fieldIdx);
		}
		public NetSerializedDataTypes DEBUG_GetFieldType(Type classType, int fieldIdx)
		{
			if (DEBUG_IsKnownType(classType))
			{
				return DEBUG_GetFieldType(m_dict[classType], fieldIdx);
			}
			else
			{
				return NetSerializedDataTypes.Invalid;
			}
		}
		#endregion
	}
}
