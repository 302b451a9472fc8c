/*
 * Boss that travels a rectangular pixel path, turning at x 48 and 576 and at y 48 and 304, while
 * firing child lasers. It idles until the player's horizontal span overlaps it. Each turn goes
 * through SetDirection, which enters Rumbling for 0.4 seconds with all lasers off. When Rumbling
 * ends, the boss switches to Moving and turns on the lasers that match its new heading. The route
 * runs Right, Down, Up, then Left or Right depending on which side of x 312 the boss is on.
 */
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class LaserBoss : EntityBase
{
	private const float DELAY = 0.4f;

	Vector2Int dirToVec(Direction direction)
	{
		switch(direction)
		{
			case Direction.Up:
				return new Vector2Int(0, 1);
			case Direction.Down:
				return new Vector2Int(0, -1);
			case Direction.Left:
				return new Vector2Int(-1, 0);
			case Direction.Right:
				return new Vector2Int(1, 0);
		}
		// Any unmatched value is treated as Down.
		return new Vector2Int(0, -1);
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		state = State.Idle;
		direction = Direction.Right;
	}

	public override void InitCompleted()
	{
		base.InitCompleted();
		// The list is rebuilt from the children that are LaserShooterNew, each starting off with
		// maxLength 0.
		lasers.Clear();
		for (int i = 0; i < children.Count; i++)
		{
			LaserShooterNew laser = children[i] as LaserShooterNew;
			if(laser != null)
			{
				lasers.Add(laser);
				laser.shooting = false;
				laser.maxLength = 0;
			}
		}
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);

		switch (state)
		{
			case State.Idle:
				UpdateIdle();
				break;
			case State.Rumbling:
				UpdateRumble();
				break;
			case State.Moving:
				UpdateMove();
				break;
		}
	}

	void UpdateRumble()
	{
		if(delay > 0)
		{
			delay -= Utilities.deltaTime;
		}
		else
		{
			state = State.Moving;

			for (int i = 0; i < lasers.Count; i++)
			{
				LaserShooterNew laser = lasers[i];
				switch(direction)
				{
					case Direction.Left:
					case Direction.Right:
						// Horizontal travel fires the vertical-axis lasers whose direction is -1.
						laser.shooting = laser.axis == Axes.Vertical && laser.direction == -1;
						break;
					case Direction.Up:
					case Direction.Down:
						// Vertical travel picks the horizontal-axis lasers by which side of x 312
						// the boss is on.
						if(body.pixelPosition.x >= 312)
						{
							laser.shooting = laser.axis == Axes.Horizontal && laser.direction == -1;
						}
						else
						{
							laser.shooting = laser.axis == Axes.Horizontal && laser.direction == 1;
						}
						break;
				}
			}
		}
	}

	void UpdateIdle()
	{
		BoundingBox bossBox = body.boundingBox;
		BoundingBox playerBox = LevelManager.instance.player.body.boundingBox;
		// The overlap test is inclusive on the edges. SetDirection moves the boss out of Idle into
		// Rumbling.
		if(playerBox.left <= bossBox.right && playerBox.right >= bossBox.left)
		{
			SetDirection(Direction.Right);
		}
	}

	void UpdateMove()
	{
		speed = Utilities.Approach(speed, 3, 1f);
		Vector2Int dirVec = dirToVec(direction);
		// Each update, the body moves speed * 0.01 along the heading.
		body.Move(new Vector2(speed * dirVec.x * 0.01f, speed * dirVec.y * 0.01f));

		switch(direction)
		{
			case Direction.Right:
				if (body.pixelPosition.x >= 576)
				{
					// The position snaps to the boundary before turning, which removes any
					// overshoot.
					body.pixelPosition = new Vector2Int(576, body.pixelPosition.y);
					SetDirection(Direction.Down);
				}
				break;
			case Direction.Left:
				if (body.pixelPosition.x <= 48)
				{
					body.pixelPosition = new Vector2Int(48, body.pixelPosition.y);
					SetDirection(Direction.Down);
				}
				break;
			case Direction.Down:
				if (body.pixelPosition.y <= 48)
				{
					body.pixelPosition = new Vector2Int(body.pixelPosition.x, 48);
					SetDirection(Direction.Up);
				}
				break;
			case Direction.Up:
				if (body.pixelPosition.y >= 304)
				{
					body.pixelPosition = new Vector2Int(body.pixelPosition.x, 304);
					if(body.pixelPosition.x >= 312)
					{
						SetDirection(Direction.Left);
					}
					else
					{
						SetDirection(Direction.Right);
					}

				}
				break;

		}
	}

	void SetDirection(Direction dir)
	{
		state = State.Rumbling;
		direction = dir;
		delay = DELAY;
		// Speed restarts at 0, so every leg accelerates from rest after the rumble.
		speed = 0;

		for (int i = 0; i < lasers.Count; i++)
		{
			LaserShooterNew laser = lasers[i];
			laser.shooting = false;
		}
	}

	public State state;
	float delay;
	float speed;
	public Direction direction;
	List<LaserShooterNew> lasers = new List<LaserShooterNew>(3);

	public enum State
	{
		Idle,
		Rumbling,
		Moving
	}

	public enum Direction
	{
		Left,
		Right,
		Up,
		Down
	}
}
