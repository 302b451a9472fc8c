/*
 * Runs a flame hazard that follows a path with a small wobble and burns any activator that stays
 * in its trigger. While the player is in the fireball state, the flame fades to 20% and its glow
 * fades out. It also stays harmless for 20 updates after that state ends, counted by deadlyDelay.
 * A looping 15 fps animation and a pulsing glow are driven from UpdateEntity.
 */
using Miremex;
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class Flame : EntityBase
{
	private float glowAlpha = 1f;
	private int deadlyDelay;

	public SpriteRenderer glow;

	private float timerOffset;

	public List<Sprite> frames;

	private float animTimer;

	public override void Prepare()
	{
		base.Prepare();
		trigger.OnStay += delegate (Triggered.Trigger trigger, Triggered.Activator activator, int frame)
		{
			Player player = LevelManager.instance.player;
			// The burn is skipped while the player is a fireball or deadlyDelay is still counting
			// down.
			if (player.state != player.states.fireball && deadlyDelay <= 0)
			{
				activator.Hit(this, PlatformActor.DeathMode.Burn);
			}
		};
		pathFollower.Modify = ModifyPosition;
	}

	/// <summary>
	/// Adds a figure-eight offset of up to 0.03 units; x runs one full sine per cycle and y half of
	/// one, so at a progress of 0.25 x is 0.03 and y about 0.021.
	/// </summary>
	public Vector2 ModifyPosition(Vector2 pathPosition)
	{
		float cycleProgress = (timerOffset + LevelManager.instance.cycleTimer) / LevelManager.instance.cycleLength;
		Vector2 offset = new Vector2(Mathf.Sin(cycleProgress * 360f * Mathf.Deg2Rad) * 0.03f, Mathf.Sin(cycleProgress * 180f * Mathf.Deg2Rad) * 0.03f);
		pathPosition += offset;
		return pathPosition;
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		// Set before base.Init so the path follower is built with overshoot looping.
		entityData.loopMode = LoopMode.Overshoot;
		base.Init(entityData, immediate, referencePosition);
		deadlyDelay = 0;
		// Only y is divided by 40; a position of (10, 20) gives an offset of 10.5, so flames at
		// different spots wobble out of step.
		timerOffset = entityData.position.x + entityData.position.y / 40f;
		glowAlpha = 1f;
	}

	public bool shouldHide
	{
		get
		{
			Player player = LevelManager.instance.player;
			return player.state == player.states.fireball;
		}
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		bool shouldHide = this.shouldHide;
		sprite.color = Color.Lerp(sprite.color, new Color(1f, 1f, 1f, shouldHide ? 0.2f : 1f), Utilities.deltaTime * 5f);
		if (shouldHide)
		{
			// Held at 20 during the fireball state, so it counts down only after that state ends.
			deadlyDelay = 20;
		}
		else if (deadlyDelay > 0)
		{
			deadlyDelay--;
		}
		Animate();
		Color color = glow.color;
		// The glow fades out fast (factor 10) and back in slowly (factor 2), and pulses between
		// 0.6 and 0.8 times glowAlpha.
		glowAlpha = Mathf.Lerp(glowAlpha, shouldHide ? 0f : 1f, Utilities.deltaTime * (shouldHide ? 10f : 2f));
		color.a = (0.7f + Mathf.Sin(Time.time * 10f) / 10f) * glowAlpha;
		glow.color = color;
	}

	private void Animate()
	{
		// Steps at 15 frames per second and loops; the frames list must not be empty.
		int frame = Mathf.FloorToInt(animTimer * 15f);
		frame %= frames.Count;
		sprite.sprite = frames[frame];
		animTimer += Utilities.deltaTime;
	}
}
