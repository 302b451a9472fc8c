/*
 * Runs a block that rumbles and then drops once the player stands on, hangs from or rail-climbs
 * it, or jumps beneath it. State moves Idle to Rumbling to Falling; RumbleAndFall starts this only
 * from Idle, and landing sets Idle again at the landing spot. The FMOD "Ended" parameter goes to 1
 * on landing, and resetEndedIn returns it to 0 five entity updates later. Pausing, Return and a
 * fresh rumble each cancel that countdown at once. A squash on trigger and a white hit flash ease
 * back in UpdateEntity every update.
 */
using FMOD.Studio;
using Miremex;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class FallingBlock : BoxEntity2, IActivateWhenJumpedAbove
{
	public enum States
    {
		Idle,
		Rumbling,
		Falling,
		Return
    }

	internal States state;

	private float rumbleTimer;

	private Vector2 initPos;

	private float dropSpeed;

	public SpriteRenderer hit;

	public SpriteRenderer underlay;

	public Sprite underlaySprite;

	private float returnSpeed;

	public List<Body> results;

	private float rumbleDuration;

	private EventInstance sound;

	private WreckingBody wreckingBody;

	private bool easy;
    
	/// <summary>
	/// Countdown in entity updates until the "Ended" parameter is cleared; 0 means nothing is
	/// pending.
	/// </summary>
	private int resetEndedIn;

    public override void Prepare()
	{
		base.Prepare();
		sound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/FallingBlock");
		wreckingBody = body as WreckingBody;
		// The underlay is parented to the sprite container, so it shakes with the box while
		// rumbling.
		underlay = new GameObject("Underlay").AddComponent<SpriteRenderer>();
		underlay.transform.parent = boxSprite.container;
		// Sorting order -3 draws the underlay below sprites with a higher order.
		underlay.transform.localPosition = default; // (0,0,0)
		underlay.sprite = outlineSprite;
		underlay.drawMode = SpriteDrawMode.Tiled;
		underlay.sortingOrder = -3;
		underlay.sprite = underlaySprite;
    }

    private void Update()
	{
		// Runs from Unity's own Update, so the sound reset still happens while entity updates are
		// not running.
		if (!LevelManager.instance || (LevelManager.instance.paused))
		{
			sound.setParameterByName("Ended", 0, false);
			resetEndedIn = 0;
        }
    }

    /// <summary>
    /// Releases the FMOD instance loaded in Prepare once the object is destroyed.
    /// </summary>
    private void OnDestroy()
	{
		if (sound.hasHandle())
		{
			sound.release();
			sound.clearHandle();
		}
	}

    internal override void Return()
	{
		sound.setParameterByName("Ended", 0, false);
		resetEndedIn = 0;
		base.Return();
    }

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		ThemeManager.Theme theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);
		boxSprite.BoxSprite = theme.fallingBox;
		base.Init(entityData, immediate, referencePosition);
		// Captured after base.Init, so this is the position base.Init left the block at.
		initPos = transform.position;
		state = States.Idle;
		boxSprite.Material = theme.fallingBoxMaterial;
		wreckingBody.wrecking = false;
		hit.color = new Color(1f, 1f, 1f, 0f);
		// Sizes are in tiles at 0.16 units each; a 3x2 block gives a hit overlay of 0.48 by 0.32.
		hit.size = (Vector2)entityData.size * 0.16f;
		easy = State.Current.EasyMode;
		// Only blocks wider or taller than 4 tiles get an underlay, inset by 0.02 units; a 5x2
		// block gives 0.78 by 0.30.
		if (entityData.size.x > 4 || entityData.size.y > 4)
		{
			underlay.size = (Vector2)entityData.size * 0.16f - new Vector2(0.02f, 0.02f);
			underlay.gameObject.SetActive(true);
			underlay.color = theme.fallingBlockUnderlayColor;
			underlay.material = theme.fallingBoxMaterial;
        }
        else
        {
            underlay.gameObject.SetActive(false);
        }
		resetEndedIn = 0;
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		// The hit flash fades toward transparent and the squash scale eases back to 1 on every
		// update, whatever the state.
		hit.color = Color.Lerp(hit.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
		transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one, Utilities.deltaTime * 18f);
		hit.transform.localScale = Vector2.Lerp(hit.transform.localScale, Vector2.one, Utilities.deltaTime * 18f);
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
		else if (state == States.Return)
		{
			UpdateReturn();
		}
		// While the squash is still visible (x scale below 0.982) the box sprite is drawn at 1.1.
		boxSprite.Scale = ((transform.localScale.x >= 0.982f)
			? 1f
			: 1.1f);
		// After a landing sets this to 5, the parameter is cleared on the fifth following update.
		if (resetEndedIn > 0)
		{
			resetEndedIn--;
			if (resetEndedIn == 0)
			{
				sound.setParameterByName("Ended", 0, false);
			}
		}
		base.UpdateEntity(movement);
	}

	private void UpdateReturn()
	{
		returnSpeed = Utilities.Approach(returnSpeed, 0.1f, 0.01f);
		Vector2 desired = Utilities.Approach(body.position, initPos, returnSpeed);
		// MoveTo returns the distance actually moved; under 0.001 counts as arrived, including
		// when blocked.
		if (body.MoveTo(desired).magnitude < 0.001f)
		{
			state = States.Idle;
			returnSpeed = 0f;
			// A living rider is put back into the regular state with a small upward velocity of
			// 0.1.
			if (IsPlayerRiding() && LevelManager.instance.player.state != LevelManager.instance.player.states.death)
			{
				LevelManager.instance.player.SetState(LevelManager.instance.player.states.regular);
				LevelManager.instance.player.states.regular.velocity.y = 0.1f;
			}
		}
	}

	private void UpdateIdle()
	{
		wreckingBody.wrecking = false;
		// Discards any sub-pixel leftover while resting, so the next fall starts on the pixel
		// grid.
		body.remainder = Vector2.zero;
		if (IsPlayerRiding())
		{
			Player player = LevelManager.instance.player;
			// Hanging from or climbing on the block gives a longer warning (0.42 s) than standing
			// on it (0.37 s).
			if (player.hangingOn == body || player.climbingOn == body)
			{
				RumbleAndFall(0.42f);
			}
			else
			{
				RumbleAndFall(0.37f);
			}
		}
	}

	/// <summary>
	/// Does nothing unless the block is Idle and nothing solid with a top edge is one pixel below
	/// it.
	/// </summary>
	internal void RumbleAndFall(float rumbleDuration = 0.37f)
	{
		if (state == States.Falling)
		{
			return;
		}
		if (state == States.Rumbling)
		{
			return;
		}
		if (state == States.Return)
		{
			return;
		}
		if (body.OverlapsAt((body.pixelPosition + new Vector2Int(0, -1)), results, new Box.Filter
		{
			topEdge = true,
			isActor = false
		}))
		{
			return;
		}
		if (easy)
		{
			// Easy mode adds 0.05 s, so the default 0.37 becomes 0.42.
			rumbleDuration += 0.05f;
		}
		this.rumbleDuration = rumbleDuration;
		hit.color = Color.white;
		// Squashes the block to 0.65 and scales the hit overlay by 1/0.65 (about 1.54), and both
		// ease back to 1.
		transform.localScale = Vector2.one * 0.65f;
		hit.transform.localScale = Vector2.one / 0.65f;
		// Stops any previous playback and clears "Ended" before restarting, so each fall plays
		// from the start.
		sound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		sound.setParameterByName("Ended", 0, false);
		sound.start();
		state = States.Rumbling;
		CameraManager.instance.Rumble(0f, 0.02f);
		rumbleTimer = 0f;
		wreckingBody.wrecking = true;
		resetEndedIn = 0;
	}

	private bool IsPlayerRiding()
	{
		Player player = LevelManager.instance.player;
		// Direct riding, grazing, or hanging on a rail that is one of the children all count
		// without the geometry test below.
		if (player.body.IsRiding(body, Axes.Vertical, -1, 1) || player.grazedWith == body)
		{
			return true;
		}
		for (int i = 0; i < children.Count; i++)
		{
			var child = children[i];
			if (player.state == player.states.railHanging && player.states.railHanging.climbRail == child)
			{
				return true;
			}
		}
		// A rising player never counts as riding through the geometry test.
		if (player.states.regular.velocity.y > 0f)
		{
			return false;
		}
		BoundingBox other = body.boundingBox;
		int playerBottom = player.body.GetEdge(Axes.Vertical, -1, other, false);
		int ourTop = body.GetEdge(Axes.Vertical, 1, other);
		// Feet must be 0 to 2 pixels above the block top; with the top at 100, a bottom of 100 to
		// 102 passes and 103 fails.
		if (playerBottom < ourTop || playerBottom > ourTop + 2)
		{
			return false;
		}
		// The player's left edge must be left of our right edge, and the player's right edge right
		// of our left edge.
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
		// Skips the timer while time is frozen, so the rumble does not run out during a pause.
		if (Time.timeScale == 0f)
		{
			return;
		}
		rumbleTimer += Utilities.deltaTime;
		Player player = LevelManager.instance.player;
		if (player.crouching && player.downButton && IsPlayerRiding())
		{
			rumbleTimer = rumbleDuration;
		}
		if (rumbleTimer < rumbleDuration)
		{
			// Shakes the sprite container and children by a random offset of up to 0.02 units,
			// then centres them when falling starts.
			Vector2 rumbleOffset = UnityEngine.Random.insideUnitCircle * 0.02f;
			boxSprite.container.localPosition = rumbleOffset;
			RumbleChildren(rumbleOffset);
		}
		else
		{
			boxSprite.container.localPosition = default;
			RumbleChildren(Vector2.zero);
			state = States.Falling;
			dropSpeed = 0f;
		}
	}

	private void UpdateFalling()
	{
		// The speed grows each update up to 0.08; that takes 32 updates at 0.0025, or 40 in easy
		// mode.
		dropSpeed += easy ? 0.002f : 0.0025f;
        dropSpeed = Mathf.Min(dropSpeed, easy ? 0.08f : 0.08f);
		float movement = -dropSpeed;
		Player player = LevelManager.instance.player;
		if (player.crouching && player.downButton && IsPlayerRiding())
		{
			// Crouching and pressing down while riding makes the fall 1.75 times faster.
			movement *= 1.75f;
		}
		// Dividing by 0.01 turns units into pixels (100 per unit) for the grid lookup.
		Vector2Int positionForMovementPixelGrid = body.GetPositionForMovementPixelGrid(new Vector2(0f, movement) / 0.01f);
		if (body.OverlapsAt(positionForMovementPixelGrid, results, new Box.Filter
		{
			topEdge = true,
			isActor = false
		}))
		{
			CameraManager.instance.Rumble(0, 0.1f);
			LevelManager.instance.Boom(body, 66, 1);
			sound.setParameterByName("Ended", 1, false);
			resetEndedIn = 5;
			if (body.OverlapsAt(positionForMovementPixelGrid, results, new Box.Filter
			{
				topEdge = true,
				isActor = false
			}))
			{
				body.remainder = Vector2.zero;
				// Finds the highest top edge among everything hit, so the block rests on the
				// tallest support.
				int highestTop = int.MinValue;
				for (int i = 0; i < results.Count; i++)
				{
					int edge = results[i].boundingBox.GetEdge(Axes.Vertical, 1);
					if (edge > highestTop)
					{
						highestTop = edge;
					}
				}
				ImpactManager.instance.Impact(body, ImpactManager.Side.Bottom, false);
				// Replaces the step with the pixel gap to that top, divided by 100; a top of 200
				// and our bottom at 203 give -0.03.
				movement = (highestTop - body.boundingBox.GetEdge(Axes.Vertical, -1)) / 100f;
				state = States.Idle;
			}
		}
		body.Move(new Vector2(0f, movement));
		// A block that falls below y = -20 without landing is deactivated.
		if (body.position.y < -20f)
		{
			gameObject.SetActive(false);
		}
	}

	public void JumpedAbove()
	{
		// Uses the default 0.37 s rumble.
		RumbleAndFall();
	}

    public override Color GetMapColor(ThemeManager.Theme theme)
    {
		return theme.mapFallingBlockColor;
    }
}
