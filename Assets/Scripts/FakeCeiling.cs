/*
 * Handles a breakable ceiling that drops its parts and then sinks and fades its child entities one
 * after another. Prepare records each part's starting local position once. Init restores the parts
 * to those positions, reactivates and resets them, makes the children opaque again and publishes
 * the static instance. Break either hides everything at once or sets the parts falling and
 * schedules a lantern reaction half a second later. Update runs that timer and the staggered
 * sinking of the children.
 */
using System.Collections.Generic;
using UnityEngine;

public class FakeCeiling : Miremex.EntityBase
{
	public static FakeCeiling instance;

	/// <summary>
	/// Kept in the same order as parts, so Init can pair each part with its position by index.
	/// </summary>
	private List<Vector2> initPositions = new List<Vector2>();

	private List<FakeCeilingPart> parts;
	private bool broken;
	private float delay;
	private float moveLantersIn;
	public override void Prepare()
	{
		base.Prepare();
		// Inactive children are included, so parts that were deactivated after falling are still
		// found and restored.
		this.parts = new List<FakeCeilingPart>(this.GetComponentsInChildren<FakeCeilingPart>(true));
		for (int i = 0; i < this.parts.Count; i++)
		{
			FakeCeilingPart part = this.parts[i];
			this.initPositions.Add(part.transform.localPosition);
		}
	}
	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);

		instance = this;
		broken = false;
		for (int i = 0; i < this.parts.Count; i++)
		{
			FakeCeilingPart part = this.parts[i];
			part.gameObject.SetActive(true);
			part.transform.localPosition = this.initPositions[i];
			part.Reset();
		}
		moveLantersIn = 0;
		for(int i = 0; i < children.Count; i++)
		{
			children[i].sprite.color = Color.white;
		}
	}

	public void Break(bool immediate)
	{
		// The rumble sound stops on both the immediate and the animated path.
		FmodSoundPlayer.mineBossRumble.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		if (immediate)
		{
			gameObject.SetActive(false);
			for (int i = 0; i < this.children.Count; i++)
			{
				this.children[i].gameObject.SetActive(false);
			}
		}
		else
		{
			// No ceiling sound plays while a script is being skipped.
			if(!Miremex.LevelManager.instance.skippingScript)
				FmodSoundPlayer.mineBossCeiling.start();
			broken = true;
			for (int i = 0; i < this.parts.Count; i++)
			{
				FakeCeilingPart part = this.parts[i];
				part.Fall();
				brokenTimer = 0;
			}
			// The lanterns react 0.5 seconds after the break; Update counts this down.
			moveLantersIn = 0.5f;
		}
	}

	float brokenTimer;
	private void Update()
	{
		if(moveLantersIn>0)
		{
			moveLantersIn -= Utilities.deltaTime;
			if(moveLantersIn<=0)
			{
				foreach (Lantern lantern in Lantern.lanterns)
				{
					lantern.React(transform.position, 0.4f, 4, 0);
				}
			}
		}

		if(broken)
		{
			brokenTimer += Utilities.deltaTime;
			for (int i = 0; i < children.Count; i++)
			{
				// Child i starts at 0.2 + 0.05·i seconds. For example, child 2 starts sinking at
				// 0.3 seconds, begins fading at 0.8 and is deactivated at 1.3.
				float myTimer = i * 0.05f + 0.2f;
				if (brokenTimer < myTimer)
					continue;
				var child = children[i];
				if (brokenTimer-myTimer >= 0.5f)
					child.sprite.color = Color.Lerp(child.sprite.color, new Color(1, 1, 1, 0), Utilities.deltaTime * 20);
				if (brokenTimer-myTimer >= 1.0f)
					child.gameObject.SetActive(false);
				// Sinks 0.05 per frame, scaled by timeScale rather than deltaTime, so the speed
				// depends on the frame rate.
				child.transform.localPosition += new Vector3(0, -0.05f * Time.timeScale);
			}
		}
	}
}
