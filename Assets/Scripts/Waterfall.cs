/*
 * Animated waterfall area that extinguishes a fireball player staying inside it. The static list
 * counts enabled waterfalls, and one shared looping sound plays while any are active.
 */
using System.Collections.Generic;
using UnityEngine;


public class Waterfall : BoxEntity2
{
	public static List<Waterfall> waterfalls = new List<Waterfall>();

	private static bool soundStarted = false;

	public List<BoxSprite> frames;

	private float animTimer;

	/// <summary>
	/// Starts or stops the sound only when the count crosses between zero and nonzero, so repeated
	/// calls don't restart it.
	/// </summary>
	public static void CheckSound()
	{
		if (waterfalls.Count > 0)
		{
			if (!soundStarted)
			{
				FmodSoundPlayer.waterfall.start();
				soundStarted = true;
			}
		}
		else if (soundStarted)
		{
			FmodSoundPlayer.waterfall.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			soundStarted = false;
		}
	}

	public override void Prepare()
	{
		base.Prepare();
		trigger.OnStay += delegate(Triggered.Trigger trigger, Triggered.Activator activator, int frames)
		{
			// The player must stay at least 5 frames before being put out.
			if (frames < 5)
			{
				return;
			}
			Miremex.Player player = Miremex.LevelManager.instance.player;
			if (player.state == player.states.fireball)
			{
				player.Die(TELMEVIO.PlatformActor.DeathMode.Extinguish, false);
			}
		};
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		// Converts the entity size in 16-pixel tiles to world units at 100 pixels per unit.
		trigger.size = new Vector2(entityData.size.x, entityData.size.y) * 16f / 100f;
		animTimer = 0f;
		waterfalls.Add(this);
		CheckSound();
	}

	public override void OnDisable()
	{
		base.OnDisable();
		waterfalls.Remove(this);
		CheckSound();
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		Animate();
	}

	private void Animate()
	{
		int index = Mathf.FloorToInt(animTimer * 20f) % frames.Count;
		boxSprite.BoxSprite = frames[index];
		animTimer += Utilities.deltaTime;
	}
}
