/// <summary>
/// Only Once is handled specially by PathFollower; other values follow the closed loop.
/// </summary>
public enum LoopMode
{
	PingPong,
	Once,
	Overshoot
}

// Straight (the level data's default) draws the path through its points, as None does
public enum CurveMode
{
	None,
	Straight = None,
	Bezier,
	Disabled
}

public enum LerpMode
{
	Linear,
	SmoothStep,
	SmootherStep,
	InOutCircular
}

// Manual: the owner calls DoUpdate (EntityBase does for entity paths)
public enum UpdateMode
{
	Manual,
	Update
}
