/*
 * Produces the MT19937 pseudo-random sequence. ResetSeed builds the 624-word state from the
 * standard seed 5489 when given no bytes; otherwise it packs the bytes into key words and mixes
 * them into the state. NextUInt32 refills the whole state through generate once all 624 words have
 * been used, then tempers each word before returning it.
 */
using System;

namespace Plan.Glyph
{
// ======================================================================================================================================
// 		class MersenneTwister
// ======================================================================================================================================
/// <summary>
/// MT19937 pseudo-random source for a <c>GlyphRenderer</c>, seeded from bytes (the same bytes give the same sequence).
/// </summary>
public class MersenneTwister : IRandom
{
	const int		N			= 624;
	const int		M			= 397;
	const uint		kMatrixA	= 0x9908b0dfU;
	const uint		kUpperMask	= 0x80000000U;
	const uint		kLowerMask	= 0x7fffffffU;

	readonly uint[]	_mt			= new uint[N];
	int				_mti;

	public MersenneTwister()
	{
		ResetSeed(null);
	}

	public void ResetSeed(byte[] inEntropy)
	{
		if (inEntropy==null || inEntropy.Length==0)
		{
			initGenRand(5489U);
			return;
		}

		// Key words are the seed bytes read little-endian, the last one zero-padded.
		var key = new uint[(inEntropy.Length + 3) / 4];
		for (int b=0; b<inEntropy.Length; b++)
			key[b >> 2] |= (uint)inEntropy[b] << (8 * (b & 3));

		initGenRand(19650218U);
		int i = 1, j = 0;
		// Runs max(N, key length) times so that every state word and every key word is mixed in at
		// least once, with j wrapping back over the key. For example, 5 bytes give 2 key words,
		// and the loop runs 624 times.
		for (int k = Math.Max(N, key.Length); k > 0; k--)
		{
			_mt[i] = (_mt[i] ^ ((_mt[i-1] ^ (_mt[i-1] >> 30)) * 1664525U)) + key[j] + (uint)j;
			i++; j++;
			if (i>=N) { _mt[0] = _mt[N-1]; i = 1; }
			if (j>=key.Length) j = 0;
		}
		for (int k = N-1; k > 0; k--)
		{
			_mt[i] = (_mt[i] ^ ((_mt[i-1] ^ (_mt[i-1] >> 30)) * 1566083941U)) - (uint)i;
			i++;
			if (i>=N) { _mt[0] = _mt[N-1]; i = 1; }
		}
		// Setting the top bit keeps the state from being all zero, whatever the key.
		_mt[0] = 0x80000000U;
	}

	public uint NextUInt32()
	{
		// initGenRand leaves _mti at N, so the first draw after seeding regenerates the state.
		if (_mti>=N)
			generate();

		uint y = _mt[_mti++];
		y ^= y >> 11;
		y ^= (y << 7) & 0x9d2c5680U;
		y ^= (y << 15) & 0xefc60000U;
		y ^= y >> 18;
		return y;
	}

	void initGenRand(uint s)
	{
		_mt[0] = s;
		for (_mti=1; _mti<N; _mti++)
			_mt[_mti] = 1812433253U * (_mt[_mti-1] ^ (_mt[_mti-1] >> 30)) + (uint)_mti;
	}

	void generate()
	{
		int kk;
		for (kk=0; kk<N-M; kk++)
			_mt[kk] = _mt[kk+M] ^ twist(_mt[kk], _mt[kk+1]);
		for (; kk<N-1; kk++)
			_mt[kk] = _mt[kk+(M-N)] ^ twist(_mt[kk], _mt[kk+1]);
		// The last word pairs with _mt[0], closing the circular state.
		_mt[N-1] = _mt[M-1] ^ twist(_mt[N-1], _mt[0]);
		_mti = 0;
	}

	static uint twist(uint u, uint v)
	{
		uint y = (u & kUpperMask) | (v & kLowerMask);
		return (y >> 1) ^ ((y & 1U)!=0 ? kMatrixA : 0U);
	}
}
}
