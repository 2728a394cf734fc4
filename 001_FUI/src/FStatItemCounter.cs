using Newtonsoft.Json;

// This is an abstract class used for tracking an integer value in a few ways:
// It stores the total value for the installed version ("Lifetime level total")
// It stores the total value for the current version ("Lifetime session max")
// It stores the total value for the current session ("Session total")
// It stores the max value for any one level ("Lifetime level max")
// It stores the max value for any one level in this session ("Session level max")
// It stores the current value
// It stores the number of levels played ("Lifetime level count")
// It stores the number of levels played in this session ("Session level count")

public abstract class FStatItemCounter<T> : FStatItem
{
    protected T mLifetimeTotal;   // all time max on current device
    protected T mLifetimeLevelMax;    // max for a single level
    protected T mLifetimeSessionMax;  // max played on the current build
    protected T mSessionTotal;    // total for session
    protected T mSessionLevelMax; // max for level on session
    protected T mCurrent;         // current value
    protected int mLifetimeLevelCount; // number of levels played
    protected int mLifetimeSessionCount;   // number of levels played in this build
    protected int mSessionLevelCount; // number of levels played in this session

    [JsonProperty]
    public T LifetimeTotal
    {
        get { return mLifetimeTotal; }
        protected set { mLifetimeTotal = value; }
    }

    [JsonProperty]
    public T LifetimeLevelMax
    {
        get { return mLifetimeLevelMax; }
        protected set { mLifetimeLevelMax = value; }
    }

    [JsonProperty]
    public T LifetimeSessionMax
    {
        get { return mLifetimeSessionMax; }
        protected set { mLifetimeSessionMax = value; }
    }

    [JsonProperty]
    public T SessionTotal
    {
        get { return mSessionTotal; }
        protected set { mSessionTotal = value; }
    }

    [JsonProperty]
    public T SessionLevelMax
    {
        get { return mSessionLevelMax; }
        protected set { mSessionLevelMax = value; }
    }

    [JsonProperty]
    public T Current
    {
        get { return mCurrent; }
        protected set { mCurrent = value; }
    }

    [JsonProperty]
    public int LifetimeLevelCount
    {
        get { return mLifetimeLevelCount; }
        protected set { mLifetimeLevelCount = value; }
    }

    [JsonProperty]
    public int LifetimeSessionCount
    {
        get { return mLifetimeSessionCount; }
        protected set { mLifetimeSessionCount = value; }
    }

    [JsonProperty]
    public int SessionLevelCount
    {
        get { return mSessionLevelCount; }
        protected set { mSessionLevelCount = value; }
    }


    public abstract void Add( T amount );

    public abstract void Clear();

    public abstract void InternalLevelStart();

    public abstract void InternalSessionStart();

    public override void LevelStart()
    {
        mLifetimeLevelCount++;
        mSessionLevelCount++;
        InternalLevelStart();
    }

    public override void SessionStart()
    {
        mLifetimeSessionCount++;
        InternalSessionStart();
    }
};
