/*
 * Tutorial trigger that shows the zigzag instructions once the player is inside it as a fireball
 * meeting its requirement, then deactivates itself.
 */
using UnityEngine;

public class ZigZagTutorialTrigger : Miremex.EntityBase
{
	private bool inside;

	public override void Prepare()
	{
		base.Prepare();
		trigger.OnStay += delegate(Triggered.Trigger trigger, Triggered.Activator activator, int frames)
		{
			inside = true;
		};
		trigger.OnExit += delegate(Triggered.Trigger trigger, Triggered.Activator activator, int time)
		{
			inside = false;
		};
	}

	/// <summary>
	/// Only the two ZIGZAG requirements check the fireball's vertical direction; any other
	/// requirement needs just the fireball state.
	/// </summary>
	private bool CheckRequirements()
	{
		Miremex.Player player = Miremex.LevelManager.instance.player;
		if (player.state != player.states.fireball)
		{
			return false;
		}
		switch (entityData.requirements)
		{
		case Level.Entity.Requirements.ZIGZAG_DownRight:
			if (player.states.fireball.direction.y != 1)
			{
				return false;
			}
			break;
		case Level.Entity.Requirements.ZIGZAG_DownLeft:
			if (player.states.fireball.direction.y != -1)
			{
				return false;
			}
			break;
		}
		return true;
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		if (inside)
		{
			if (!CheckRequirements())
			{
				// Clearing inside means the check runs again only after the next OnStay.
				inside = false;
				return;
			}
			ZigZagInstructions.Show();
			base.gameObject.SetActive(false);
		}
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		// Sizes the trigger from the entity's pixel size converted to world units.
		trigger.size = new Vector2(entityData.size.x, entityData.size.y) * TELMEVIO.PixelGrid.UnitsInAPixel;
		inside = false;
	}
}
