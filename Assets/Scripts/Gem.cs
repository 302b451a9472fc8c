/*
 * Runs a collectible gem that bobs in place and loops a 20 fps animation. Touches are ignored for
 * the first 5 updates after Init or re-enable, counted by frameCount. Collecting adds the gem's
 * original ID to LevelManager.gems, plays the collected frames once and then deactivates. In Init,
 * an ID found in the chapter's gems calls Return(); an ID only in the saved gems gets the
 * collected material.
 */
using Miremex;
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class Gem : EntityBase
{
	public List<Sprite> frames;
	public List<Sprite> framesCollected;

	private float animTimer;

	private bool collected;

	public Material regularMaterial;

	public Material collectedMaterial;

	private int frameCount = 0;

	public override void Prepare()
	{
        base.Prepare();
		trigger.OnStay += delegate (Triggered.Trigger trigger, Triggered.Activator activator, int frames)
		{
			if (collected)
			{
				return;
			}
            if (frameCount < 5)
            {
                return;
            }
            collected = true;
			animTimer = 0f;
			sprite.sprite = framesCollected[0];
			sprite.sortingOrder = 25;
			transform.parent = LevelManager.instance.entityContainer;
			// The ID recorded is the original entity's ID.
			LevelManager.instance.gems.Add(entityData.original.ID);
            FmodSoundPlayer.collect.start();
        };
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		frameCount = 0;
        sprite.sortingOrder = -1;
		if (State.Current.chapter.gems.Contains(entityData.original.ID))
		{
			Return();
		}
		else if (State.Current.gems.Contains(entityData.original.ID))
		{
			sprite.material = collectedMaterial;
		}
		else
		{
			sprite.material = regularMaterial;
		}
		collected = false;
		animTimer = 0f;
	}

	public override void OnDisable()
	{
		base.OnDisable();
		frameCount = 0;
    }

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
        frameCount++;
		sprite.transform.localPosition = new Vector3(0f, Mathf.Sin(LevelManager.instance.cycleTimer * 3f) * 0.02f);
		if (collected)
		{
			Animate(framesCollected, false);
			return;
		}
		Animate(frames);
	}

	private void Animate(List<Sprite> frames, bool loop = true)
	{
		int frame = Mathf.FloorToInt(animTimer * 20f);
		if (loop)
		{
			frame %= frames.Count;
		}
		else
		{
			if (frame >= frames.Count)
			{
				// The light source is parented back under the gem before it is deactivated.
				lightSource.transform.parent = transform;
				gameObject.SetActive(false);
			}
			// Clamps to the last frame, so the index stays valid on the update where the gem is
			// deactivated.
			frame = Mathf.Min(frame, frames.Count - 1);
		}
		sprite.sprite = frames[frame];
		animTimer += Utilities.deltaTime;
	}
}
