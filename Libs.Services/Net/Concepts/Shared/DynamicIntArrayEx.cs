using System;

using Libs.Util.Container;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Exception;


namespace Libs.Services.Net.Concepts.Shared
{
	/*
	 * Variable-Length Integer Array
	 * 
	 * This is an extension to the [DynamicArray] class. For your convenience, calling this [DynamicIntArrayEx] instead
	 * of [DynamicIntArray].
	 * 
	 * Unlike C/C++ or Java, variable-length array does not exit natively in C#.
	 * With the help of [FixedArray] and persistence mode designation, we are able to give this to you.
	 * 
	 * To use `DynamicIntArrayEx` with [Shadow.Server], you *must* derive from it.
	 * Derivation application form looks like this:
	 * 
	 * [YourClass].[YourDynArray] = new [YourClass].DynamicIntArrayEx(ShadowConstructorOnly.DUMMY);
	 *  
	 */
	public class DynamicIntArrayEx : DynamicArray<Int32>, IShadowable
	{
		private Boolean m_bResizeOnDeserialize;
		private ShadowTag m_shadowTag;


		//
		// NOTE: DO NOT BLOAT YOUR SIZE DEFINITION! USING THIS CLASS INCURS A COST OF 8 BYTES!
		// 


		public DynamicIntArrayEx(ShadowConstructorOnly v) : base(32)
		{
			m_bResizeOnDeserialize = false;
		}

		public DynamicIntArrayEx() : base(32) { }


		/*---------------------------------------------------------------------*/
		/*  [Impl: IShadowable]  */
		/*---------------------------------------------------------------------*/

		public ShadowTag SYS_Tag
		{
			get
			{
				return m_shadowTag;
			}
			set
			{
				m_shadowTag = value;
			}
		}

		public void Serialize(IShadowWriter writer, Boolean bIsClassFieldScan)
		{
			// Every slot of the backing array is written, not just Count. With capacity 32 and
			// count 5 that is 2 + 32 ints.
			writer.Write(m_array.Length);
			writer.Write(Count);

			for (int i = 0; i < m_array.Length; ++i)
			{
				writer.Write(m_array[i]);
			}
		}

		public void Deserialize(IShadowReader reader)
		{
			//
			// When Client is reading this, it doesn't yet know the precise length.
			// Therefore the default `new Array()' constructor is called by Client.
			//

			int rlength;
			reader.Read(out rlength);

			int rcount;
			reader.Read(out rcount);

			if (m_bResizeOnDeserialize)
			{
				m_array = new int[rlength];
				m_bResizeOnDeserialize = false;
			}

			// The sent length must equal the local capacity, which is 32 unless the array was
			// reallocated above.
			if (rlength != Capacity || rcount < 0 || rcount > rlength)
				throw new ShadowException();

			// All rlength values are read to match Serialize, then slots from rcount onward are
			// zeroed.
			for (int i = 0; i < rlength; ++i)
			{
				reader.Read(out m_array[i]);
			}

			for (int i = rcount; i < rlength; ++i)
			{
				m_array[i] = 0;
			}

			m_count = rcount;
		}

		public void DeserializationComplete()
		{
			// Nothing to do
		}

	} // public class DynamicIntArrayEx
}
