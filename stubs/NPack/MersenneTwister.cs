// Stands in for NPack's MersenneTwister: the MT19937 generator (Matsumoto & Nishimura), written from the algorithm's description.
using System;

namespace NPack
{
    public class MersenneTwister
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MatrixA = 0x9908b0dfu;
        private const uint UpperMask = 0x80000000u;
        private const uint LowerMask = 0x7fffffffu;

        private readonly uint[] mt = new uint[N];
        private short mti;

        /// <summary>Seeds from the clock.</summary>
        public MersenneTwister()
            : this(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks)
        {
        }

        public MersenneTwister(int seed)
        {
            Init((uint)seed);
        }

        /// <summary>Restores a state taken with GetState (its first 624 words) and GetIndex.</summary>
        public MersenneTwister(uint[] state, short index)
        {
            Array.Copy(state, mt, N);
            mti = index;
        }

        public uint[] GetState()
        {
            return mt;
        }

        public short GetIndex()
        {
            return mti;
        }

        private void Init(uint seed)
        {
            mt[0] = seed;
            for (int i = 1; i < N; i++)
            {
                mt[i] = unchecked(1812433253u * (mt[i - 1] ^ (mt[i - 1] >> 30)) + (uint)i);
            }
            mti = N;
        }

        /// <summary>The next 32-bit output of MT19937.</summary>
        public uint NextUInt32()
        {
            if (mti >= N)
            {
                int k;
                uint y;
                for (k = 0; k < N - M; k++)
                {
                    y = (mt[k] & UpperMask) | (mt[k + 1] & LowerMask);
                    mt[k] = mt[k + M] ^ (y >> 1) ^ ((y & 1u) * MatrixA);
                }
                for (; k < N - 1; k++)
                {
                    y = (mt[k] & UpperMask) | (mt[k + 1] & LowerMask);
                    mt[k] = mt[k + (M - N)] ^ (y >> 1) ^ ((y & 1u) * MatrixA);
                }
                y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
                mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1u) * MatrixA);
                mti = 0;
            }

            uint x = mt[mti++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680u;
            x ^= (x << 15) & 0xefc60000u;
            x ^= x >> 18;
            return x;
        }

        /// <summary>A number in [minValue, maxValue).</summary>
        public uint NextUInt32(uint minValue, uint maxValue)
        {
            ulong range = unchecked(maxValue - minValue);
            return unchecked(minValue + (uint)((NextUInt32() * range) >> 32));
        }

        /// <summary>A number in [0, int.MaxValue).</summary>
        public int Next()
        {
            int result;
            do
            {
                result = (int)(NextUInt32() >> 1);
            }
            while (result == int.MaxValue);
            return result;
        }

        /// <summary>A number in [minValue, maxValue).</summary>
        public int Next(int minValue, int maxValue)
        {
            if (maxValue <= minValue)
            {
                return minValue;
            }
            ulong range = (ulong)((long)maxValue - minValue);
            return (int)(minValue + (long)((NextUInt32() * range) >> 32));
        }

        /// <summary>A number in [0, 1], or [0, 1) when includeOne is false.</summary>
        public double NextDouble(bool includeOne)
        {
            return includeOne ? NextUInt32() * (1.0 / 4294967295.0) : NextUInt32() * (1.0 / 4294967296.0);
        }

        /// <summary>Writes the state words and index. The writer is the program's FBinWriter, which this assembly cannot name.</summary>
        public void Save(dynamic writer)
        {
            writer.Write(mt);
            writer.Write((int)mti);
        }

        /// <summary>Reads what Save wrote from the program's FBinReader.</summary>
        public bool Load(dynamic reader)
        {
            uint[] state = reader.ReadUIntArray();
            if (state == null || state.Length != N)
            {
                return false;
            }
            Array.Copy(state, mt, N);
            mti = (short)(int)reader.ReadInt();
            return true;
        }
    }
}
