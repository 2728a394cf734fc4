/// <summary>
/// Lists ways an effect can attach to a target, with None at 0 and the others counting up in order.
/// </summary>
public enum FAttachMode {
	None = 0,
	PositionOnly,
	InitialPositionOnly,
	InitialPositionOrientationOnly,
	CenteredOnTarget,
	NoAutoDestroy,
	Full,
	ImpactOnTarget,
	PositionAlignToCam,
	PositionConstantAlignToCam,
	CenteredOnTargetGround,
	Ground,
	TileGround,
	AtTarget = ImpactOnTarget,
	Centered = CenteredOnTarget,
}
