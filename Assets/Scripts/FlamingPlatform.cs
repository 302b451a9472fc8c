/*
 * Runs a platform made of tile parts that each carry a flame, and lowers it while the player rides
 * it. Riding an Idle platform at its rest spot makes it rumble for 0.1 s with flames off, then
 * fall slowly. After 15 updates with no rider it becomes Idle, relights its flames and drifts back
 * up to idlePos. When displaced, it waits for 15 consecutive riding updates before falling again.
 * An optional lower limit, max, comes from a two-point path, and FallingBlock bodies block its
 * motion.
 */
using Miremex;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class FlamingPlatform : BoxEntity<FlamingPlatformPart>
{
	public enum States
	{
		Idle,
		Rumbling,
		Falling
	}

	private States state;

	private float rumbleTimer;

	private Vector2 idlePos;

	private float dropSpeed;

	private float movebackSpeed;

	public FlamingPlatformFlame flame;

	public List<Body> results;

	public int moveBackCount;

	private bool _flamesOn = true;

	/// <summary>
	/// Only the y of this lower limit is used; null means the platform can sink without limit.
	/// </summary>
	private Vector2? max;

	private int ridingTimer;
	
	public bool flamesOn
	{
		get
		{
			return _flamesOn;
		}
		set
		{
			if (_flamesOn != value)
			{
				_flamesOn = value;
				foreach (var keyValuePair in boxSprite.parts)
				{
					(keyValuePair.Value as FlamingPlatformPart).flame.isOn = value;
				}
			}
		}
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		if (entityData.path.Count == 2)
		{
			// The second path point is in tiles; (0, -5) gives an offset of (-0.08, -0.88) from
			// the start position.
			max = (Vector2)transform.position + (entityData.path[1] * 0.16f - new Vector2(0.08f, 0.08f));
		}
		else
		{
			max = null;
		}
		idlePos = transform.position;
		state = States.Idle;
		// The flame here acts only as a template; each part makes its own copy in
		// FlamingPlatformPart.Init.
		flame.gameObject.SetActive(false);
		foreach (var keyValuePair in boxSprite.parts)
		{
			(keyValuePair.Value as FlamingPlatformPart).Init(this);
		}
		flamesOn = true;
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		if (state == States.Idle)
		{
			UpdateIdle();
		}
		else if (state == States.Rumbling)
		{
			UpdateRumble();
		}
		else if (state == States.Falling)
		{
			UpdateFalling();
		}
		base.UpdateEntity(movement);
	}

	private void UpdateIdle()
	{
		if (ShouldActivate())
		{
			RumbleAndFall();
			return;
		}
		// The return speed grows by 0.001 per update up to 0.02.
		movebackSpeed += 0.001f;
		movebackSpeed = Mathf.Min(movebackSpeed, 0.02f);
		Vector2 desired = Utilities.Approach(body.position, idlePos, movebackSpeed);
		if (body.OverlapsAt(body.environment.ToPixelGrid(desired), results))
		{
			for (int i = 0; i < results.Count; i++)
			{
				Body result = results[i];
				if (result.GetComponent<FallingBlock>() != null)
				{
					// Keeps the platform top no higher than the bottom of any FallingBlock it
					// would run into on the way up.
					desired.y = Mathf.Min(desired.y, this.body.environment.FromPixelGrid(result.boundingBox.bottom - this.body.boundingBox.halfSize.y));
				}
			}
		}
		this.body.MoveTo(desired);
	}

	internal void RumbleAndFall()
	{
		if (state == States.Falling)
		{
			return;
		}
		if (state == States.Rumbling)
		{
			return;
		}
		state = States.Rumbling;
		flamesOn = false;
		rumbleTimer = 0f;
	}

	private bool ShouldActivate()
	{
		// At the rest spot, riding starts the rumble at once; when displaced, ridingTimer needs 15
		// riding updates, shaking meanwhile.
		if (body.position == idlePos)
		{
			ridingTimer = 0;
			return IsPlayerRiding();
		}
		if (IsPlayerRiding())
		{
			ridingTimer++;
			Rumble(UnityEngine.Random.insideUnitCircle * 0.01f);
			if (ridingTimer >= 15)
			{
				return true;
			}
		}
		else
		{
			ridingTimer = 0;
		}
		return false;
	}

	private bool IsPlayerRiding()
	{
		Player player = LevelManager.instance.player;
		if (player.state == player.states.death)
		{
			return false;
		}
		// In the regular state, standing on any body other than this one means not riding; an
		// empty list passes.
		if (player.state == player.states.regular)
		{
			for (int i = 0; i < player.states.regular.standingOn.Count; i++)
			{
				if (player.states.regular.standingOn[i] != this.body)
				{
					return false;
				}
			}
		}
		if (player.body.IsRiding(body, Axes.Vertical, -1, 1) || player.grazedWith == body)
		{
			return true;
		}
		for (int j = 0; j < children.Count; j++)
		{
			var child = children[j];
			if (player.state == player.states.railHanging && player.states.railHanging.climbRail == child)
			{
				return true;
			}
		}
		if (player.states.regular.velocity.y > 0f)
		{
			return false;
		}
		BoundingBox other = body.boundingBox;
		int playerBottom = player.body.GetEdge(Axes.Vertical, -1, other, false);
		int ourTop = body.GetEdge(Axes.Vertical, 1, other);
		if (playerBottom < ourTop || playerBottom > ourTop + 2)
		{
			return false;
		}
		if (player.body.GetEdge(Axes.Horizontal, -1, other, false) >= body.GetEdge(Axes.Horizontal, 1, other))
		{
			return false;
		}
		if (player.body.GetEdge(Axes.Horizontal, 1, other, false) <= body.GetEdge(Axes.Horizontal, -1, other))
		{
			return false;
		}
		return true;
	}

	private void UpdateRumble()
	{
		if (Time.timeScale == 0f)
		{
			return;
		}
		rumbleTimer += Utilities.deltaTime;
		// The rumble lasts a fixed 0.1 s with a shake of up to 0.01 units.
		if (rumbleTimer < 0.1f)
		{
			Rumble(UnityEngine.Random.insideUnitCircle * 0.01f);
		}
		else
		{
			Rumble(Vector2.zero);
			state = States.Falling;
			flamesOn = false;
			moveBackCount = 0;
			dropSpeed = 0.01f;
			movebackSpeed = 0.01f;
		}
	}

	private void Rumble(Vector2 rumbleOffset)
	{
		foreach (var keyValuePair in boxSprite.parts)
		{
			// Places each part at its tile centre, relative to the platform centre; in a 3-wide
			// platform the keys 0, 1 and 2 give x of -0.16, 0 and 0.16.
			keyValuePair.Value.transform.localPosition = new Vector2(keyValuePair.Key.x * 0.16f, keyValuePair.Key.y * 0.16f) - ((Vector2)boxSprite.size - Vector2.one) * 0.08f + rumbleOffset;
		}
	}

	private void UpdateFalling()
	{
		if (!IsPlayerRiding())
		{
			ridingTimer = 0;
			moveBackCount++;
			// From the fifth update without a rider the speed drops by 0.001 each update, and at
			// 15 the platform becomes Idle.
			if (moveBackCount >= 5)
			{
				dropSpeed -= 0.001f;
			}
			if (moveBackCount >= 15)
			{
				state = States.Idle;
				movebackSpeed = 0.01f;
				flamesOn = true;
				return;
			}
        }
        else
        {
			// A rider speeds the descent by 0.0005 per update; the speed is clamped to between 0
			// and 0.02.
			dropSpeed += 0.0005f;
			moveBackCount = 0;
        }
        dropSpeed = Mathf.Clamp(dropSpeed, 0f, 0.02f);

		Vector2 desired = body.position + new Vector2(0f, -dropSpeed);
        if (max.HasValue)
        {
            desired.y = Mathf.Max(max.Value.y, desired.y);
        }
        if (body.OverlapsAt(body.environment.ToPixelGrid(desired), results))
		{
			for (int i = 0; i < results.Count; i++)
			{
				Body result = results[i];
				if (result.GetComponent<FallingBlock>() != null)
				{
					// Keeps the platform bottom no lower than the top of any FallingBlock below
					// it.
					desired.y = Mathf.Max(desired.y, this.body.environment.FromPixelGrid(result.boundingBox.top + this.body.boundingBox.halfSize.y));
				}
			}
		}
		this.body.MoveTo(desired);
	}
}
