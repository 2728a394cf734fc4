/// <summary>
/// Holds one layout rule: which Side of a node is tied to which ConstraintSide of the Constraint
/// node, and the ConstraintOffset between them.
/// </summary>
public class FConstraint
{
    public FConstraint(FNode.Sides _side, FNode _constraint, FNode.Sides _constraintSide, float _constraintOffset)
    {
        Side = _side;
        Constraint = _constraint;
        ConstraintSide = _constraintSide;
        ConstraintOffset = _constraintOffset;
    }

    public FNode.Sides Side
    {
        get;
        set;
	}

    public FNode Constraint
    {
        get;
        set;
	}

    public FNode.Sides ConstraintSide
    {
        get;
        set;
    }

    public float ConstraintOffset
    {
        get;
        set;
    }
}
