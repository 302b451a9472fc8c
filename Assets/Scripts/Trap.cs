/*
 * Runs a spike trap tied to the grid tile it sits on. While the player hangs on that tile, the
 * trap arms and shakes its spike for a warning delay. It then thrusts the spike out and back over
 * several cycles before resetting. Any overlap between the spike's box and the player's hitbox
 * kills the player and, when the blood setting is on, shows blood. The trap's sprites fade in only
 * while the tile's waitFor is null.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class Trap : Miremex.EntityBase
{
	public enum Direction
	{
		Left,
		Right
	}

	public enum TrapState
	{
		Idle,
		Active
	}

	/// <summary>
	/// +1 for a right-facing spike and -1 otherwise; the spike's rest position sits 0.15 units
	/// opposite that direction.
	/// </summary>
	private int dir
	{
		get
		{
			if (spikeDirection != Direction.Right)
			{
				return -1;
			}
			return 1;
		}
	}

	public Direction spikeDirection;

	private Body tileBody;

	public Transform brick;

	public SpriteRenderer brickSprite;

	public Box spike;

	private TrapState state;

	private float delay;

	public List<SpriteRenderer> sprites;

	private bool killedPlayer;

	public GameObject blood;

	private float timer;

	private Miremex.TileRenderer tile;

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		// The tile is one row below the entity's cell, and one column to the left for right-facing
		// traps.
		Vector2Int tilePosition = new Vector2Int(Mathf.FloorToInt(entityData.position.x), Mathf.FloorToInt(entityData.position.y) - 1);
		if (spikeDirection == Direction.Right)
		{
			tilePosition.x--;
		}
		tile = Miremex.LevelManager.instance.grid[tilePosition.x, tilePosition.y];
		if (tile == null)
		{
			Debug.LogError("REEEE " + tilePosition);
		}
		else
		{
			tileBody = tile.body;
			state = TrapState.Idle;
			brick.transform.localPosition = new Vector2(brick.transform.localPosition.x, -0.03f);
			spike.position = (Vector2)base.transform.position + new Vector2(dir * -0.15f, 0.03f);
			delay = 0.01f;
			// Except on the first level after loading, the sprites start transparent and fade in
			// through Update.
			if (!Miremex.LevelManager.instance.firstLevelSinceLoad)
			{
				for (int i = 0; i < sprites.Count; i++)
				{
					sprites[i].color = new Color(1f, 1f, 1f, 0f);
				}
			}
			killedPlayer = false;
			blood.SetActive(false);
			ThemeManager.Theme theme = ThemeManager.instance.GetTheme(Miremex.LevelManager.instance.level.theme);
			brickSprite.sprite = theme.trapBrickSprite;
		}
	}

	private void Update()
	{
		Miremex.Player player = Miremex.LevelManager.instance.player;
		bool playerOn = (player.state == player.states.hanging && player.hangingOn == tileBody) || player.hangingOnPrev == tileBody;
		if (state == TrapState.Idle)
		{
			UpdateIdle(playerOn);
		}
		else
		{
			UpdateActive(playerOn);
		}
		if (spike.boundingBox.Overlaps(player.hitbox.boundingBox))
		{
			player.Die(PlatformActor.DeathMode.Normal, false);
			killedPlayer = true;
		}
		if (tile.waitFor == null)
		{
			for (int i = 0; i < sprites.Count; i++)
			{
				SpriteRenderer spriteRenderer = sprites[i];
				Color color = spriteRenderer.color;
				float a = Utilities.Approach(color.a, 1f, 0.02f);
				spriteRenderer.color = new Color(1f, 1f, 1f, a);
			}
		}
		blood.SetActive(killedPlayer && UserSettings.blood);
	}

	private void UpdateIdle(bool playerOn)
	{
		brick.transform.localPosition = new Vector2(brick.transform.localPosition.x, Utilities.Approach(brick.transform.localPosition.y, -0.03f, 0.01f));
		spike.position = Utilities.Approach(spike.position, (Vector2)base.transform.position + new Vector2(dir * -0.15f, 0.03f), 0.02f);
		if (delay > 0f)
		{
			delay -= Utilities.deltaTime;
		}
		else if (playerOn)
		{
			state = TrapState.Active;
			// Warning delay before the first thrust: 1 s in easy mode, 0.5 s otherwise.
			delay = (State.Current.EasyMode ? 1f : 0.5f);
			timer = 0f;
			CameraManager.instance.Rumble(0f, 0.02f);
		}
	}

	private void UpdateActive(bool playerOn)
	{
		brick.transform.localPosition = new Vector2(brick.transform.localPosition.x, Utilities.Approach(brick.transform.localPosition.y, -0.05f, 0.01f));
		if (delay > 0f)
		{
			delay -= Utilities.deltaTime;
			spike.position = (Vector2)base.transform.position + new Vector2(dir * -0.15f, 0.03f) + Random.insideUnitCircle * 0.02f;
			return;
		}
		// timer advances 2.2 per second, and each whole unit is one thrust that extends in its
		// first half and retracts in its second. At 3.8, about 1.7 s, the trap returns to Idle
		// during the fourth retract.
		timer += Utilities.deltaTime * 2.2f;
		if (timer % 1f < 0.5f)
		{
			spike.position = Utilities.Approach(spike.position, (Vector2)base.transform.position + new Vector2(0f, 0.03f), 0.04f);
		}
		else
		{
			spike.position = Utilities.Approach(spike.position, (Vector2)base.transform.position + new Vector2(dir * -0.15f, 0.03f), 0.02f);
		}
		if (timer >= 3.8f)
		{
			state = TrapState.Idle;
		}
	}
}
