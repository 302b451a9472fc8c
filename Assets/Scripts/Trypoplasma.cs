/*
 * Hazard that hits any activator entering its trigger and loops a frame animation on two stacked
 * sprites. Init seeds Unity's random generator from the spawn position, so the start frame and
 * tint repeat each time the level loads. It then restores the earlier random state so other random
 * draws are unaffected.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class Trypoplasma : Miremex.EntityBase, IThreat
{
	public List<Sprite> frames;

	public List<Sprite> framesFront;

	private float animTimer;

	public SpriteRenderer spriteFront;

	public Material materialRegular;

	public Material materialAttached;

	public Color color1;

	public Color color2;

	public override void Prepare()
	{
		base.Prepare();
		trigger.OnEnter += Trigger_OnEnter;
	}

	private void OnDestroy()
	{
		if (trigger != null)
		{
			trigger.OnEnter -= Trigger_OnEnter;
		}
	}

	private void Trigger_OnEnter(Triggered.Trigger trigger, Triggered.Activator activator)
	{
		activator.Hit(this, PlatformActor.DeathMode.Normal);
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		Random.State state = Random.state;
		Random.InitState(Mathf.FloorToInt((entityData.position.x + entityData.position.y) * 2f));
		animTimer = Random.Range(0f, 10f);
		// Grows by one per 3 units of distance from referencePosition, minus 3; e.g. 15 units away
		// gives 2.
		scaleUpDelay = Vector2.Distance(base.transform.position, referencePosition) / 3f - 3f;
		// Negative values blend color1 toward white and positive values blend color2 toward white,
		// by the value's magnitude; e.g. -0.25 keeps color1 at three-quarters strength.
		float tint = Random.Range(-1f, 1f);
		if (tint < 0f)
		{
			Color color = Color.Lerp(color1, new Color(1f, 1f, 1f, 1f), 0f - tint);
			spriteFront.color = color;
			sprite.color = color;
		}
		else
		{
			Color color = Color.Lerp(color2, new Color(1f, 1f, 1f, 1f), tint);
			spriteFront.color = color;
			sprite.color = color;
		}
		Random.state = state;
		Rumble(Vector2.zero);
	}

	public override void InitCompleted()
	{
		base.InitCompleted();
		// Both sprites get materialAttached when parent is set, otherwise materialRegular.
		spriteFront.material = (sprite.material = ((parent == null) ? materialRegular : materialAttached));
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		Animate();
	}

	private void Animate()
	{
		// Runs at 15 frames per second; framesFront needs at least as many entries as frames.
		int index = Mathf.FloorToInt(animTimer * 15f) % frames.Count;
		sprite.sprite = frames[index];
		spriteFront.sprite = framesFront[index];
		animTimer += Utilities.deltaTime;
	}

	internal override void Rumble(Vector2 rumbleOffset)
	{
		sprite.transform.localPosition = rumbleOffset;
	}

	public bool IsThreatTo(PlatformActor actor)
	{
		return true;
	}

	public bool PlaySpikeJumpSound()
	{
		return false;
	}
}
