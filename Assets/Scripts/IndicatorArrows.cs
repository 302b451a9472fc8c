/*
 * Entity that runs base initialization and then deactivates its own game object.
 */
using Miremex;
using UnityEngine;

public class IndicatorArrows : EntityBase
{
	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		gameObject.SetActive(false);
	}
}
