/// <summary>
/// Evaluation of the cubic stored by Set(): value = c0 + t(c1 + t(c2 + t c3)), t in [0, 1].
/// </summary>
public partial class FFixHermiteCurve<T> where T : IFixSplineInterp<T>
{
    public T Evaluate(Fix64 t)
    {
        return mControls[3].MultiplyScalar(t).Add(mControls[2]).MultiplyScalar(t).Add(mControls[1]).MultiplyScalar(t).Add(mControls[0]);
    }

    /// <summary>First derivative: c1 + 2t c2 + 3t^2 c3.</summary>
    public T EvaluateTangent(Fix64 t)
    {
        return mControls[3].MultiplyScalar(Three * t).Add(mControls[2].MultiplyScalar(Fix64.Two)).MultiplyScalar(t).Add(mControls[1]);
    }

    /// <summary>Second derivative: 2 c2 + 6t c3.</summary>
    public T EvaluateSecondDerivative(Fix64 t)
    {
        return mControls[3].MultiplyScalar(Six * t).Add(mControls[2].MultiplyScalar(Fix64.Two));
    }
}
