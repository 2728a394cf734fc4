/*
 * Abstract base storing an animator parameter name, a value of type T and a recursive flag (true
 * unless given), all read-only; applying them is left to subclasses.
 */
using GameLib.Util;

public abstract class FEntityActionSetAnimatorParam<T> : FEntityAction
{
    protected string mParameterName;
    protected T mParameterValue;
    protected bool mRecursive;

    public FEntityActionSetAnimatorParam(string parameterName, T parameterValue, bool recursive = true)
    {
        mParameterName = parameterName;
        mParameterValue = parameterValue;
        mRecursive = recursive;
    }

    public string ParameterName { get { return mParameterName; } }

    public T ParameterValue { get { return mParameterValue; } }

    public bool Recursive { get { return mRecursive; } }
}
