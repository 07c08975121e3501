using System;

namespace BeltaRo.Math2
{
	/// <summary>
	/// Random number generator using the Mersenne Twister algorithm (MT19937).
	/// </summary>
	public class MersenneTwister
	{
		/// <summary>
		/// MT19937 generator. N is the state size and M the offset of the word mixed in during
		/// regeneration. The masks and shifts must stay unchanged, or a given seed no longer yields
		/// the same sequence.
		/// </summary>
		const int		N					= 624;
		const int		M					= 397;
		const uint		MATRIX_A			= 2567483615u;
		const uint		UPPER_MASK			= 2147483648u;
		const uint		LOWER_MASK			= 2147483647u;
		const uint		TEMPERING_MASK_B	= 2636928640u;
		const uint		TEMPERING_MASK_C	= 4022730752u;

		static private uint TEMPERING_SHIFT_U(uint y) { return (y >> 11); }
		static private uint TEMPERING_SHIFT_S(uint y) { return (y << 7); }
		static private uint TEMPERING_SHIFT_T(uint y) { return (y << 15); }
		static private uint TEMPERING_SHIFT_L(uint y) { return (y >> 18); }

		uint[] m_mt							= new uint[N]; // array for the state vector
		/// <summary>
		/// Starting at N forces a full regeneration on the first Random call.
		/// </summary>
		int m_mti							= N;


		/// <summary>
		/// Random number generator using the Mersenne Twister algorithm
		/// </summary>
		public MersenneTwister()
		{
			// Same value Seed substitutes for zero, so new MersenneTwister() and Seed(0) give the
			// same sequence.
			Seed(0x1105u);
		}

		/// <summary>
		/// Random number generator using the Mersenne Twister algorithm
		/// </summary>
		public MersenneTwister(uint seed)
		{
			Seed(seed);
		}

		/// <summary>
		/// Initializes m_mt[N] with a seed
		/// </summary>
		public void Seed(uint seed)
		{
			// A zero seed is replaced by the default so the state never starts from zero.
			m_mt[0]= ((seed != 0u) ? seed : 0x1105u) & 0xFFFFFFFF;
			for (m_mti=1; m_mti<N; m_mti++) 
			{
				// uint multiplication wraps modulo 2^32 in the default unchecked context. With
				// seed 1, word 1 is 69069 and word 2 is 475559465. The loop ends with m_mti == N,
				// so the next Random call regenerates.
				m_mt[m_mti] = (69069 * m_mt[m_mti-1]) & 0xFFFFFFFF;
			}
		}

		/// <summary>
		/// Indexed by the low bit of y, so a 1 bit XORs in MATRIX_A without a branch.
		/// </summary>
		static uint[] g_mag01				= new uint[2] {0x0u, MATRIX_A};
		/* mag01[x] = x * MATRIX_A  for x=0,1 */

		/// <summary>
		/// generates a random number on [0,0xffffffff]-interval
		/// </summary>
		public uint Random()
		{
			uint y;

			if (m_mti >= N) 
			{ // generate N words at one time
				int kk;

				for (kk=0;kk<N-M;kk++) 
				{
					// Joins the top bit of one word with the low 31 bits of the next.
					y = (m_mt[kk]&UPPER_MASK)|(m_mt[kk+1]&LOWER_MASK);
					m_mt[kk] = m_mt[kk+M] ^ (y >> 1) ^ g_mag01[y & 0x1];
				}
				// kk + M would pass the end here, so kk + (M - N) wraps to the start of the array.
				for (;kk<N-1;kk++) 
				{
					y = (m_mt[kk]&UPPER_MASK)|(m_mt[kk+1]&LOWER_MASK);
					m_mt[kk] = m_mt[kk+(M-N)] ^ (y >> 1) ^ g_mag01[y & 0x1];
				}
				// The last word pairs with word 0 to close the cycle.
				y = (m_mt[N-1]&UPPER_MASK)|(m_mt[0]&LOWER_MASK);
				m_mt[N-1] = m_mt[M-1] ^ (y >> 1) ^ g_mag01[y & 0x1];

				m_mti = 0;
			}

			y = m_mt[m_mti++];

			/* Tempering */
			y ^= TEMPERING_SHIFT_U(y);
			y ^= TEMPERING_SHIFT_S(y) & TEMPERING_MASK_B;
			y ^= TEMPERING_SHIFT_T(y) & TEMPERING_MASK_C;
			y ^= TEMPERING_SHIFT_L(y);

			return y;
		}

		/// <summary>
		/// generates a random number on [0,max)-interval
		/// </summary>
		public uint Random(uint max)
		{
			// Weirdly written so it doesn't hit the divide-by-zero case.
			return (max > 0) ? Random() % max : max;
		}

		/// <summary>
		/// generates a random number on [min,max)-interval
		/// </summary>
		public uint Random(uint min, uint max)
		{
			// Weirdly written so it doesn't hit the divide-by-zero case.
			uint range = (max - min);
			// A zero range returns min.
			return (range > 0) ? Random() % range + min : min;
		}

		/// <summary>
		/// generates a random number on [0,max)-interval
		/// </summary>
		public int RandomS(int max)
		{
			// Weirdly written so it doesn't hit the divide-by-zero case.
			return (max != 0) ? (int)(Random() % max) : max;
		}

		/// <summary>
		/// generates a random number on [-1,1]-interval. Guaranteed to hit the interval in the center (-0.0f). 
		/// Can also hit 1f or 0f, but not 0.99994f or 0.00006f
		/// </summary>
		public float RandomF()
		{
			// The remainder is 0..20000, shifted to -10000..10000 and scaled by 1/10000. So 0
			// gives -1, 10000 gives 0, and 20000 gives 1, in steps of 0.0001.
			return (float)((double)(Random() % 20001u) - 10000.0) / 10000f;
		}

		/// <summary>
		/// generates a random number on [min,max)-interval
		/// </summary>
		public int RandomS(int min, int max)
		{
			// Weirdly written so it doesn't hit the divide-by-zero case.
			int range = (max - min);
			return (range != 0) ? (int)(Random() % range + min) : min;
		}
	}
}
