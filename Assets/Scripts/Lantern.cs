/*
 * Lantern hung on a pendulum that is sized from the entity height. The pendulum swings when the
 * player dashes nearby, or when the player or the Bomber moves through its points. Enabled
 * lanterns are kept in the static lanterns list. The renderers are hidden in Init and shown on the
 * first UpdateEntity.
 */
using System;
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class Lantern : EntityBase
{
	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		// For example, a height of 3 passes (3-1)*2+1 = 5.
		pendulum.Init((entityData.size.y - 1) * 2 + 1);
		pendulum.transform.localPosition = new Vector3(0.0f, entityData.size.y * 0.08f);
		particles.Clear();
		// Only an immediate init emits 4 particles.
		if (immediate)
		{
			particles.Emit(4);
		}
		pendulum.meshRenderer.enabled = false;
		pendulum.lantern.enabled = false;
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		Player player = Miremex.LevelManager.instance.player;
		if (player.dashedThisFrame)
		{
			this.React(player.transform.position, 0.65f, 2f, 0);
		}
		for (int i = 1; i < this.pendulum.segments; i++)
		{
			// Contact checks stop once startAngle is more than 20 degrees away from -90.
			if (Mathf.Abs(this.pendulum.startAngle + 90f) > 20f)
			{
				break;
			}
			Transform point = this.pendulum.points[i];
			bool isLast = i == this.pendulum.segments - 1;

			// The last point uses a 12 by 16 pixel box, and the other points use 6 by 6.
			BoundingBox pointBox = new BoundingBox(TELMEVIO.Environment.defaultInstance.ToPixelGrid(point.position), new Vector2Int(isLast ? 12 : 6, isLast ? 16 : 6));
			if(player.body.delta.magnitude >= 1 && pointBox.Overlaps(player.body.boundingBox))
			{
				// Purely vertical motion leaves forceSign at 0, so React falls back to pushing
				// away from the mover's side.
				int forceSign = 0;
				if(player.body.delta.x > 0)
				{
					forceSign = 1;
				}
				if (player.body.delta.x < 0)
				{
					forceSign = -1;
				}
				this.React(player.body.position, 0.65f, 2f, forceSign);
				break;
			}

			if(Bomber.instance != null && Bomber.instance.body.delta.magnitude >= 1 && Bomber.instance.isActiveAndEnabled && pointBox.Overlaps(Bomber.instance.body.boundingBox))
			{
				int forceSign = 0;
				if (Bomber.instance.body.delta.x > 0)
				{
					forceSign = 1;
				}
				if (Bomber.instance.body.delta.x < 0)
				{
					forceSign = -1;
				}
				this.React(Bomber.instance.body.position, 0.65f, 2f, forceSign);
				break;
			}
		}
		pendulum.meshRenderer.enabled = true;
		pendulum.lantern.enabled = true;
	}

	/// <summary>
	/// The push falls off linearly to zero at distance. For example, 1 unit away with distance 2
	/// gives (1 - 0.5) * 0.65 = 0.325.
	/// </summary>
	public void React(Vector2 position, float strength, float distance, int forceSign = 0)
	{
		int sign = (position.x > base.transform.position.x) ? -1 : 1;
		if (forceSign != 0)
		{
			sign = forceSign;
		}
		float lanternDistance = Vector2.Distance(position, (Vector2)this.pendulum.lantern.transform.position);
		float force = Mathf.Clamp01(1f - lanternDistance / distance);
		force *= strength;
		this.pendulum.Move(force * sign);
	}

	private void OnEnable()
	{
		Lantern.lanterns.Add(this);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Lantern.lanterns.Remove(this);
	}

	/// <summary>
	/// The lantern is removed here as well as in OnDisable. Remove on a list does nothing when the
	/// item is already gone.
	/// </summary>
	private void OnDestroy()
	{
		Lantern.lanterns.Remove(this);
	}

	internal float alpha
	{
		get
		{
			return this.pendulum.alpha;
		}
		set
		{
			this.pendulum.alpha = value;
		}
	}

	public Pendulum pendulum;
	public ParticleSystem particles;

	public static List<Lantern> lanterns = new List<Lantern>();
}
