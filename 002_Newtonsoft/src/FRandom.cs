using System;
using System.Collections.Generic;
using System.Linq;
using NPack;

/// <summary>Wraps a deterministic Mersenne Twister.</summary>
[SaveVersion(0)]
public class FRandom
{
    protected MersenneTwister           mMT;

    [ThreadStatic]
    private static FRandom              sGeneric;

    public static FRandom Generic
    {
        get
        {
            if (sGeneric == null)
            {
                sGeneric = new FRandom();
            }

            return sGeneric;
        }
    }

    protected Fix64                     FixRangeFactor = Fix64.One / (Fix64)2147483647L;
    
    /// <summary>Initalizes the random engine with a default seed.</summary>
    public FRandom()
    {
        mMT = new MersenneTwister();
    }
    
    /// <summary>Initalizes the random engine with the requested seed.  If negative it uses the default seed.</summary>
    public FRandom(int seed)
    {
        SetSeed(seed);
    }

    /// <summary>Seeds the random engine with a given number.  A negative seed means to use the default seed.</summary>
    public void SetSeed(int seed)
    {
        if (seed < -1)
        {
            mMT = new MersenneTwister();
            return;
        }

        if (seed == -1)
        {
            mMT = new MersenneTwister();
            return;
        }

        mMT = new MersenneTwister(seed);
    }

    /// <summary>Returns a random number in range. Uses the same inclusive logic as xna (Random is exclusive)</summary>
    /// <param name="minInclusive">The inclusive minimum result.</param>
    /// <param name="maxInclusive">The inclusive maximum result.  MaxInclusive Must Be Greater Than Or Equal To MinInclusive</param>
    /// <returns>The resulting random integer</returns>
    public virtual uint RangeUInt(uint minInclusive, uint maxInclusive)
    {
        return mMT.NextUInt32(minInclusive, maxInclusive + 1u);
    }

    /// <summary>Returns a random number in range. Uses the standard inclusive logic.</summary>
    /// <param name="minInclusive">The inclusive minimum result.</param>
    /// <param name="maxInclusive">The inclusive maximum result.  MaxInclusive Must Be Greater Than Or Equal To MinInclusive</param>
    /// <returns>The resulting random integer</returns>
    public virtual int RangeInt(int minInclusive, int maxInclusive)
    {
        return mMT.Next(minInclusive, maxInclusive + 1);
    }

    /// <summary>Returns a random number in range.  Uses a non-standard exclusive logic, to mimic the logic used by arrays and such.</summary>
    /// <param name="minInclusive">The inclusive minimum result.</param>
    /// <param name="maxExclusive">The exclusive maximum result.  MaxExclusive Must Be Greater Than MinInclusive</param>
    /// <returns>A random integer, ranging from minInclusive to (but not including) maxExclusive</returns>
    public virtual int RangeIntExclusive(int minInclusive, int maxExclusive)
    {
        return mMT.Next(minInclusive, maxExclusive);
    }

    /// <summary>Returns a deterministic float within the specified range (range might be inclusive? [min,max])</summary>
    public virtual float RangeFloat(float min, float max)
    {
        float factor = ((float)mMT.NextUInt32() / (float)UInt32.MaxValue);
        float result = min + ((max - min) * factor);

        return result;
    }

    public virtual Fix64 RangeFix64(Fix64 min, Fix64 max)
    {
        Fix64 factor = (Fix64)(long)(mMT.NextUInt32() & Int32.MaxValue) * FixRangeFactor;
        Fix64 result = min + ((max - min) * factor);

        return result;
    }

    public virtual double RangeDouble(double min, double max)
    {
        double factor = mMT.NextDouble(true);
        double result = min + ((max - min) * factor);

        return result;
    }

    public virtual FixVector3 RangeFixVector3(Fix64 min, Fix64 max)
    {
        FixVector3 result = new FixVector3(RangeFix64(min, max), RangeFix64(min, max), RangeFix64(min, max));

        return result;
    }

    public virtual FixVector3 RandomDirectionFixVector3()
    {
        // Torus Method - https://stackoverflow.com/questions/5408276/python-uniform-spherical-distribution#answer-5408843
        // 1. Random azimuth (direction angle between x-axis), range [0,360)
        Fix64 Azimuth = RangeFix64(Fix64.Zero,Fix64.TwoPi);

        // 2. Random elevation (out of xy plane), range [-1,1]
        Fix64 Elevation = RangeFix64(Fix64.MinusOne,Fix64.One);

        // 3. Convert to Cartesian coordinates
        Fix64 Radius = Fix64.Sqrt(Fix64.One-(Elevation*Elevation));

        FixVector3 Direction = new FixVector3(Radius*Fix64.Cos(Azimuth),
                                            Radius*Fix64.Sin(Azimuth),
                                            Elevation);

        return Direction;
    }

    /// <summary>Returns a random true or false.</summary>
    /// <returns>True (meaning a result of 1) or False (meaning a result of 0)</returns>
    public virtual bool RandBool()
    {
        return RangeInt(0, 1) == 1;
    }

    /// <summary>Given a list of items, returns one element at random from the list. If the list is empty, returns the default value.</summary>
    public T GetRandomElement<T>(IList<T> list)
    {
        if (list == null)
        {
            return default(T);
        }

        int count = list.Count();
        if (count == 0)
        {
            return default(T);
        }

        int index = RangeIntExclusive(0, count);
        return list[index];
    }

    /// <summary>Returns a copy of the entire state of the Random generator</summary>
    /// <returns>A Copy of the state</returns>
    public uint[] CopyState()
    {
        int stateLength = mMT.GetState().Length;
        uint[] result = new uint[stateLength + 1];

        Array.Copy(mMT.GetState(), result, stateLength);
        result[stateLength] = (uint)mMT.GetIndex();

        return result;
    }

    /// <summary>Restores the internal Random state to the requested state</summary>
    /// <param name="state"></param>
    public void SetState(uint[] state)
    {
        mMT = new MersenneTwister(state, (short)state[state.Length-1]);
    }

    public virtual uint NextUInt32()
    {
        return mMT.NextUInt32();
    }

    /// <summary>Returns a 32bit unsigned random integer from the random engine</summary>
    public virtual uint RangeUInt(uint minInclusive, uint maxInclusive, string infoString)
    {
        return RangeUInt(minInclusive, maxInclusive);
    }

    /// <summary>Returns a 32 bit signed integer from the engine.</summary>
    /// <returns></returns>
    public virtual int RangeInt(int minInclusive, int maxInclusive, string infoString)
    {
        return RangeInt(minInclusive, maxInclusive);
    }

    /// <summary>Returns a random 32 bit signed integer, as if the maximum value was exclusive.</summary>
    public virtual int RangeIntExclusive(int minInclusive, int maxExclusive, string infoString)
    {
        return RangeIntExclusive(minInclusive, maxExclusive); 
    }

    public virtual Fix64 RangeFix64(Fix64 min, Fix64 max, string infoString)
    {
        return RangeFix64(min, max);
    }

    public virtual FixVector3 RangeFixVector3(Fix64 min, Fix64 max, string infoString)
    {
        return RangeFixVector3(min, max);
    }

    /// <summary>Returns a random integer [0,MaxInt) 
    /// This function exists for porting reasons, since Random.Next() wasn't nicely wrappable.</summary>
    public virtual int NextInt()
    {
        return mMT.Next();
    }

    /// <summary>Perhaps unsafe guid generator</summary>
    /// <returns>A Guid built from four consecutive 32 bit random values.</returns>
    public Guid NextGuid()
    {
        string text = "";

        for (int i=0; i<4; i++)
        {
            int part = NextInt();
            text += string.Format("{0:X8}", part);
        }

        return new Guid(text);
    }

    /// <summary>Returns a random 64 bit integer.</summary>
    public ulong NextUInt64()
    {
        return ((ulong)NextUInt32() << 32) | NextUInt32();
    }

    /// <summary>Returns a 16bit random unsigned integer number.</summary>
    public virtual ushort NextUInt16()
    {
        return (ushort)mMT.NextUInt32();
    }

    public ulong NextRightAlignedUInt64()
    {
        return ulong.Parse(string.Format("{0}{1}{2}", DateTime.Now.ToString("yyMM"), NextUInt32(), NextUInt16()));
    }

    //Box-Muller method
    //http://de.wikipedia.org/wiki/Zuf%C3%A4llige_Zahlen
    protected double        mGaussianDoubleV;
    protected double        mGaussianDoubleFac;
    protected bool          mGaussianDoubleQueued;
    public double NextGuassianDouble()
    {
        if (mGaussianDoubleQueued)
        {
            mGaussianDoubleQueued = false;
            return mGaussianDoubleV*mGaussianDoubleFac;
		}

		double r, x1, x2;
		int safety = 0;
		do
		{
			x1 = NextUInt32() / 4294967295.0;
			x2 = NextUInt32() / 4294967295.0;
			double u = 2.0*x1-1.0;
			mGaussianDoubleV = 2.0*x2-1.0;

			r = u*u + mGaussianDoubleV*mGaussianDoubleV;
			safety++;
		} while (r >= 1.0 && safety <= 1000);

        mGaussianDoubleFac = Math.Sqrt(-2.0*Math.Log(r)/r);
        mGaussianDoubleQueued = true;

        return (2.0*x1-1.0)*mGaussianDoubleFac;
    }

    public virtual void Save(FBinWriter writer)
    {
        writer.BeginChunk("FRandom");
        mMT.Save(writer);
        writer.EndChunk("FRandom");
    }

    public virtual bool Load(FBinReader reader)
    {
        bool good = true;

        if (!reader.BeginChunk("FRandom", true))
        {
            return false;
        }
        good = mMT.Load(reader);
        good = reader.EndChunk("FRandom", true) && good;

        return good;
    }
}

/// <summary>Wraps FRandom and logs calls to it. Meant to be used with (compiled in) network sync debuugging.</summary>
public class FLoggedRandom : FRandom
{
    protected Action<string, int>           LogInt;
    protected Action<string, uint>          LogUint;
    protected Action<string, Fix64>         LogFix64;
    protected Action<string, FixVector3>    LogFixVector3;
    protected Action<string, float>         LogFloat;
    protected Action<string, double>        LogDouble;

    public string SyncLabel = "FLoggedRandom";

    public FLoggedRandom(
        int seed,
        string label,
        Action<string, int> logInt,
        Action<string, uint> logUint,
        Action<string, Fix64> logFix64,
        Action<string, FixVector3> logFixVector3,
        Action<string, float> logFloat, 
        Action<string, double> logDouble)
        : base(seed)
    {
        SyncLabel = label;
        LogInt = logInt;
        LogUint = logUint;
        LogFix64 = logFix64;
        LogFixVector3 = logFixVector3;
        LogFloat = logFloat;
        LogDouble = logDouble;
    }

    /// <summary>Returns a random number in range. Uses the same inclusive logic as xna (Random is exclusive)</summary>
    /// <param name="minInclusive">The inclusive minimum result.</param>
    /// <param name="maxInclusive">The inclusive maximum result.  MaxInclusive Must Be Greater Than Or Equal To MinInclusive</param>
    /// <returns>The resulting random integer</returns>
    public override uint RangeUInt(uint minInclusive, uint maxInclusive)
    {
        uint result = base.RangeUInt(minInclusive, maxInclusive);
        LogUint(string.Concat(SyncLabel, " RangeUInt [", minInclusive, ", ", maxInclusive, "]"), result);

        return result;
    }

    /// <summary>Returns a random number in range. Uses the standard inclusive logic.</summary>
    /// <param name="minInclusive">The inclusive minimum result.</param>
    /// <param name="maxInclusive">The inclusive maximum result.  MaxInclusive Must Be Greater Than Or Equal To MinInclusive</param>
    /// <returns>The resulting random integer</returns>
    public override int RangeInt(int minInclusive, int maxInclusive)
    {
        int result = base.RangeInt(minInclusive, maxInclusive);
        LogInt(string.Concat(SyncLabel, " RangeInt + [", minInclusive, ", ", maxInclusive, "]"), result);

        return result;
    }

    /// <summary>Returns a random number in range.  Uses a non-standard exclusive logic, to mimic the logic used by arrays and such.</summary>
    /// <param name="minInclusive">The inclusive minimum result.</param>
    /// <param name="maxExclusive">The exclusive maximum result.  MaxExclusive Must Be Greater Than MinInclusive</param>
    /// <returns>A random integer, ranging from minInclusive to (but not including) maxExclusive</returns>
    public override int RangeIntExclusive(int minInclusive, int maxExclusive)
    {
        int result = base.RangeIntExclusive(minInclusive, maxExclusive);
        LogInt(string.Concat(SyncLabel, " RangeIntExclusive [", minInclusive, ", ", maxExclusive, ")"), result);

        return result;
    }

    /// <summary>Returns a deterministic fixed point value within the specified range.</summary>
    public override Fix64 RangeFix64(Fix64 min, Fix64 max)
    {
        Fix64 result = base.RangeFix64(min, max);
        LogFix64(string.Concat(SyncLabel, " RangeFix64 [", min, ", ", max, "]"), result);

        return result;
    }

    /// <summary>Returns a deterministic vector with components constrained to the specified range.</summary>
    public override FixVector3 RangeFixVector3(Fix64 min, Fix64 max)
    {
        FixVector3 result = base.RangeFixVector3(min, max);
        LogFixVector3(string.Concat(SyncLabel, " RangeFixVector3 [", min, ", ", max, "]"), result);

        return result;
    }

    /// <summary>Returns a random 32 bit unsigned integer.</summary>
    /// <returns></returns>
    public override uint RangeUInt(uint minInclusive, uint maxInclusive, string infoString)
    {
        uint result = base.RangeUInt(minInclusive, maxInclusive);
        LogUint(string.Concat(SyncLabel, " RangeUInt [", minInclusive, ", ", maxInclusive, "] -- ", infoString), result);

        return result;
    }

    /// <summary>Returns a 32 bit signed integer from the engine.</summary>
    /// <returns></returns>
    public override int RangeInt(int minInclusive, int maxInclusive, string infoString)
    {
        int result = base.RangeInt(minInclusive, maxInclusive);
        LogInt(string.Concat(SyncLabel, " RangeInt + [", minInclusive, ", ", maxInclusive, "] -- ", infoString), result);

        return result;
    }

    /// <summary>Returns a random 32 bit signed integer, as if the maximum value was exclusive.</summary>
    public override int RangeIntExclusive(int minInclusive, int maxExclusive, string infoString)
    {
        int result = base.RangeIntExclusive(minInclusive, maxExclusive);
        LogInt(string.Concat(SyncLabel, " RangeIntExclusive [", minInclusive, ", ", maxExclusive, ") -- ", infoString), result);

        return result;
    }

    public override Fix64 RangeFix64(Fix64 min, Fix64 max, string infoString)
    {
        Fix64 result = base.RangeFix64(min, max);
        LogFix64(string.Concat(SyncLabel, " RangeFix64 [", min, ", ", max, "] -- ", infoString), result);

        return result;
    }

    public override FixVector3 RangeFixVector3(Fix64 min, Fix64 max, string infoString)
    {
        FixVector3 result = base.RangeFixVector3(min, max);
        LogFixVector3(string.Concat(SyncLabel, " RangeFixVector3 [", min, ", ", max, "] -- ", infoString), result);

        return result;
    }

    /// <summary>Returns a deterministic float within the specified range (range might be inclusive? [min,max])</summary>
    public override float RangeFloat(float min, float max)
    {
        float result = base.RangeFloat(min, max);
        LogFloat(SyncLabel + " RangeFloat", result);

        return result;
    }

    public override double RangeDouble(double min, double max)
    {
        double result = base.RangeDouble(min, max);
        LogDouble(SyncLabel + " RangeDouble", result);

        return result;
    }

    /// <summary>Returns a random 32 bit signed integer from the random engine</summary>
    public override int NextInt()
    {
        int result = base.NextInt();
        LogInt(SyncLabel + " NextInt", result);

        return result;
    }

    public override uint NextUInt32()
    {
        uint result = base.NextUInt32();
        LogUint(SyncLabel + " NextUInt32", result);

        return result;
    }
}
