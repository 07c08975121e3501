using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Libs.Services.Net.Shadow.Shared;
using BeltaRo.Container;

namespace Libs.Services.Net.Shadow.Server
{
	/// <summary>Holds shadow objects and their ids</summary>
	public class ShadowObjectManagerState
	{
		/// <summary> Null object id </summary>
		public const int NULL_ID = 0;
		/// <summary> Constructs a new state holder </summary>
		public ShadowObjectManagerState()
		{
			// Create shadow tag for null object
			this.m_hNullObjectId = this.m_objectList.Add(null);
		}

		/// <summary> Last touch stamp </summary>
		protected int LastTouch
		{
			get { return this.m_lastTouch; }
		}

		/// <summary>All the serialized shadow objects as a single array</summary>
		protected FixedSerializedArray m_objectContent = new FixedSerializedArray(40960);

		byte[] m_scratchPad;

		int m_lastTouch = 1;

		// Handles for null object
		int m_hNullObjectId;
		FixedHandleArrayEx<ShadowTag> m_objectList = new FixedHandleArrayEx<ShadowTag>(256);
		internal void StateDiff(ShadowObjectManagerState newState, ServerCmdWriter writer)
		{
			FixedHandleArrayEx<ShadowTag> shadowState1 = newState.m_objectList;

			// For each entry we have send difference if it is in the other object
			for (int i = 1; i < this.m_objectList.Count; i++)
			{
				ShadowTag p1 = this.m_objectList.At(i);

				// Handles missing from newState get a remove message, and the object's tag is
				// cleared so it is no longer tracked.
				if (!shadowState1.IsValidHandle(p1.ObjectId))
				{
					// Other no longer has the object
					writer.SendRemoveObject(p1.ObjectId);

					// We dont need to track it any more
					p1.Obj.SYS_Tag = null;
				}
			}

			for (int i = 1; i < shadowState1.Count; i++)
			{
				ShadowTag p2 = shadowState1.At(i);

				// A handle present in both states was already sent, so only differing serialized
				// bytes produce an update, compared over newState's length.
				if (this.m_objectList.IsValidHandle(p2.ObjectId))
				{
					ShadowTag p1 = this.m_objectList.Get(p2.ObjectId);

					// Object already registered, compare serialized data
					if (!this.m_objectContent.IsEqual(p1.StartOffset, newState.m_objectContent, p2.StartOffset, p2.Length))
					{
						writer.SendUpdatedObject(newState.m_objectContent, p2.StartOffset, p2.Length);
					}
				}
				else
				{
					// Object is missing, send new
					writer.SendNewObject(newState.m_objectContent, p2.StartOffset, p2.Length);
				}
			}
		}

		bool IsEqualContent(BinaryReader r1, BinaryReader r2, int length)
		{
			int i;
			for (i = 0; i < length; i++)
			{
				if (r1.ReadByte() != r2.ReadByte())
				{
					break;
				}
			}

			return i >= length;
		}

		/// <summary> Copy the other into this </summary>
		public void StateCopy(ShadowObjectManagerState obj)
		{
			if (m_scratchPad == null)
			{
				m_scratchPad = new byte[40960];
			}

			if (m_cachedShadowTags == null)
			{
				m_cachedShadowTags = new ShadowTag[256];
				for (int i = 0; i < m_cachedShadowTags.Length; i++)
				{
					m_cachedShadowTags[i] = new ShadowTag(null, 0, 0, 0);
				}
			}

			// Copy all data
			this.m_objectContent.Copy(obj.m_objectContent);
			this.m_objectList.Copy(obj.m_objectList);

			// Fix all pointers, could be optimized quite a bit
			for (int i = 0; i < m_cachedShadowTags.Length; i++)
			{
				// Drop object references left from the previous copy, including slots that are no
				// longer in use.
				m_cachedShadowTags[i].Obj = null;
			}

			for (int i = 0; i < this.m_objectList.Count; i++)
			{
				ShadowTag tag = this.m_objectList.At(i);

				if (tag != null)
				{
					// Entry i takes cached tag i, so this state holds its own tag copies instead
					// of sharing obj's, and the tags are reused across copies rather than
					// allocated.
					ShadowTag cachedTag = m_cachedShadowTags[i];
					cachedTag.Copy(tag);
					this.m_objectList.Set(i, cachedTag);
				}
			}
		}
		ShadowTag[] m_cachedShadowTags;
		#region Protected members
		/// <summary> Registers the object as a shadow object, no network communication is done </summary>
		/// <param name="classId"> Identifier for the static type </param>
		/// <param name="obj"> The object </param>
		/// <returns> The assigned object id </returns>
		protected ShadowTag RegisterObject(int classId, IShadowable obj)
		{
			ShadowTag tag = new ShadowTag(obj, classId, 0, 0);
			int lHandle = this.m_objectList.Add(tag);
			tag.ObjectId = lHandle;
			obj.SYS_Tag = tag;

			return tag;
		}

		/// <summary> Start of serialization and update of object content / references </summary>
		protected void BufferUpdateBegin()
		{
			this.m_objectContent.Clear();
			this.m_lastTouch++;

			// Wrapping the touch stamp will store shadows not updated 
			// during whole life time of the touch stamp, so non
			// dead shadows. We prevent this to happen until much later.
			if (this.m_lastTouch >= 255)
			{
				// The stamp stays in 1..254: a stamp of 254 increments to 255 and wraps back to 1.
				this.m_lastTouch = 1;
			}
		}

		/// <summary> End of serialization and update of object content / references </summary>
		protected void BufferUpdateEnd()
		{
			// Only update if not the Null object
			int lastTouch = m_lastTouch;
			for (int i = 1; i < this.m_objectList.Count; i++)
			{
				ShadowTag p = this.m_objectList.At(i);
				if (p.LastTouch != lastTouch)
				{
					// Entries not touched since BufferUpdateBegin are dropped; i-- rechecks the
					// same index after the removal.
					this.m_objectList.RemoveAt(i);
					i--;
				}
			}
		}
		#endregion
	}
}
