/*
 * A Body with one extra flag, wrecking, which defaults to true.
 */
using UnityEngine;
using TELMEVIO;

public class WreckingBody : Body
{
	public bool wrecking = true;
}
