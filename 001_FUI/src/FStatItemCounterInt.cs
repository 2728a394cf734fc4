/*
 * An int counter that tracks a running per-level value, a per-session total and a lifetime total,
 * and Add keeps the maxima of each up to date. InternalLevelStart and InternalSessionStart reset
 * only their own scope, while Clear resets everything. SaveXml and LoadXml use the same nine
 * attribute names.
 */
using System.Xml;

public class FStatItemCounterInt : FStatItemCounter<int>
{
	public FStatItemCounterInt() { }

	public override void Add(int amount)
	{
		mCurrent += amount;
		// Maxima only ever move upward, so a negative amount lowers the current value and the
		// totals but leaves the maxima as they were. For example, a current value of 4 plus 3
		// gives 7, which raises a level max of 5 to 7.
		if(mCurrent > mSessionLevelMax)
		{
			mSessionLevelMax = mCurrent;
		}
		if(mCurrent > mLifetimeLevelMax)
		{
			mLifetimeLevelMax = mCurrent;
		}
		mSessionTotal += amount;
		if(mSessionTotal > mLifetimeSessionMax)
		{
			mLifetimeSessionMax = mSessionTotal;
		}
		mLifetimeTotal += amount;
		FireChangeEvent();
	}

	public override void InternalLevelStart()
	{
		mCurrent = 0;
	}

	public override void InternalSessionStart()
	{
		mSessionTotal		= 0;
		mSessionLevelMax	= 0;
		mSessionLevelCount	= 0;
	}

	public override void Clear()
	{
		mCurrent			= 0;
		mSessionTotal		= 0;
		mSessionLevelMax	= 0;
		mSessionLevelCount	= 0;
		mLifetimeTotal		= 0;
		mLifetimeLevelMax	= 0;
		mLifetimeSessionMax	= 0;
		mLifetimeLevelCount	= 0;
		mLifetimeSessionCount= 0;
	}

	public override void SaveXml(XmlElement root)
	{
		root.AddAttribute("Current", Current);

		root.AddAttribute("SessionTotal", SessionTotal);
		root.AddAttribute("SessionLevelMax", SessionLevelMax);
		root.AddAttribute("SessionLevelCount", SessionLevelCount);

		root.AddAttribute("LifetimeTotal", LifetimeTotal);
		root.AddAttribute("LifetimeLevelMax", LifetimeLevelMax);
		root.AddAttribute("LifetimeSessionMax", LifetimeSessionMax);
		root.AddAttribute("LifetimeLevelCount", LifetimeLevelCount);
		root.AddAttribute("LifetimeSessionCount", LifetimeSessionCount);
	}

	public override void LoadXml(XmlElement root)
	{
		// Each attribute defaults to the value already held, so a missing attribute keeps it.
		mCurrent			= root.GetAttrib("Current", Current);

		mSessionTotal		= root.GetAttrib("SessionTotal", SessionTotal);
		mSessionLevelMax	= root.GetAttrib("SessionLevelMax", SessionLevelMax);
		mSessionLevelCount	= root.GetAttrib("SessionLevelCount", mSessionLevelCount);

		mLifetimeTotal		= root.GetAttrib("LifetimeTotal", LifetimeTotal);
		mLifetimeLevelMax	= root.GetAttrib("LifetimeLevelMax", LifetimeLevelMax);
		mLifetimeSessionMax	= root.GetAttrib("LifetimeSessionMax", LifetimeSessionMax);
		mLifetimeLevelCount	= root.GetAttrib("LifetimeLevelCount", mLifetimeLevelCount);
		mLifetimeSessionCount= root.GetAttrib("LifetimeSessionCount", mLifetimeSessionCount);
	}

	public override void Log()
	{
	}
}
