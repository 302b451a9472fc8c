/*
 * Laser that scans along its axis in 31 pixel steps until it finds a body that is neither an actor
 * nor its own trigger. It then sizes its trigger and sprite to reach that body, puts sparks and a
 * trail at the hit point, and draws a jittered beam with lr1. The trigger's OnEnter handler calls
 * Hit with electric death on whatever enters. The handler is subscribed in Prepare and
 * unsubscribed in OnDestroy. Without a hit, the beam runs to a fixed bound: 640 or 0 horizontally,
 * 368 or -48 vertically.
 */
using System;
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class LaserShooter : EntityBase
{
	public override void Prepare()
	{
		base.Prepare();
		this.trigger.OnEnter += OnEnter;
	}

	private void OnDestroy()
	{
		this.trigger.OnEnter -= OnEnter;
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		// The beam line stays hidden until the first UpdateEntity.
		this.lr1.enabled = false;
	}

	private void OnEnter(Triggered.Trigger trigger, Triggered.Activator activator)
	{
		activator.Hit(this, PlatformActor.DeathMode.Electric);
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		lr1.enabled = true;
		if (parent == null)
		{
			sprite.sortingOrder = 1;
		}
		else
		{
			sprite.sortingOrder = -3;
		}
		// The bodies are registered again only on frames when the laser moved.
		if (movement != Vector2Int.zero)
		{
			collisionCheck.Register();
			trigger.Register();
		}
		bool emitTrail = false;
		if (axis == Axes.Horizontal)
		{
			int x = collisionCheck.pixelPosition.x;
			// The sentinels start beyond any real edge, so the first hit edge always replaces
			// them.
			int limit = (direction == 1) ? int.MaxValue : int.MinValue;
			int maxEdge = int.MinValue;
			int minEdge = int.MaxValue;
			Body hitBody = null;

			// x advances before each test, so the first probe is 31 pixels ahead. For example,
			// starting at x 600 with direction 1 tests 631 and 662, then the loop stops.
			while ((direction == 1 && x <= 640) || (direction == -1 && x >= 0))
			{
				x += 31 * direction;
				Vector2Int checkPosition = new Vector2Int(x, collisionCheck.pixelPosition.y);
				collisionCheck.GetBoundingBoxAt(checkPosition);
				if (collisionCheck.OverlapsAt<Body>(checkPosition, results))
				{
					bool overlap = false;
					foreach (Body other in results)
					{
						if (!(other == trigger) && other.type != Body.Types.Actor)
						{
							overlap = true;
							// The edge is the hit body's face that points back at the laser. The
							// nearest such face among the overlapping bodies is kept.
							int edge = other.boundingBox.GetEdge(Axes.Horizontal, -direction);
							if ((direction == 1 && edge < limit) || (direction == -1 && edge > limit))
							{
								limit = edge;
								hitBody = other;
							}
							// These collect the perpendicular extent of the hit bodies, which the
							// trail test uses.
							maxEdge = Mathf.Max(maxEdge, other.boundingBox.GetEdge(Axes.Vertical, 1f));
							minEdge = Mathf.Min(minEdge, other.boundingBox.GetEdge(Axes.Vertical, -1f));
						}
					}
					if (overlap)
					{
						break;
					}
				}
			}
			if (limit == int.MaxValue)
			{
				limit = 640;
			}
			else if (limit == int.MinValue)
			{
				limit = 0;
			}
			// The trail emits only when the end point has not changed since the last frame and the
			// hit bodies span the beam by 2 pixels on both sides. For example, a trigger at y 100
			// needs maxEdge >= 102 and minEdge < 98.
			emitTrail = prevLimit == limit && maxEdge >= trigger.pixelPosition.y + 2 && minEdge < trigger.pixelPosition.y - 2;
			if (hitBody != null)
			{
				TileRenderer tileRenderer = hitBody.GetComponent<TileRenderer>();
				// A tile whose asset disables laser particles suppresses the trail.
				if (tileRenderer != null && !tileRenderer.tileAsset.laserParticlesEnabled)
				{
					emitTrail = false;
				}
			}
			sparks.transform.position = new Vector2(limit * 0.01f, transform.position.y);
			trail.transform.position = new Vector2(limit * 0.01f + 0.005f * direction, transform.position.y);
			// Pixels convert to world units at 0.01. For example, a trigger at x 100 with limit
			// 300 gives 2.0 + 0.08 = 2.08.
			float length = Mathf.Abs((limit - trigger.pixelPosition.x) * 0.01f) + 0.08f;
			if (length != trigger.size.x)
			{
				// The trigger is 0.05 longer than the beam. The offset places its back end 0.08
				// behind the origin.
				trigger.size.x = length + 0.05f;
				if (direction == 1)
				{
					trigger.offset.x = trigger.size.x / 2f - 0.08f;
				}
				else
				{
					trigger.offset.x = -trigger.size.x / 2f + 0.08f;
				}
				Vector2 size = laser.size;
				size.x = length;
				laser.size = size;
			}
			trigger.Register();
			prevLimit = limit;
		}
		else
		{
			int y = collisionCheck.pixelPosition.y;
			int limit = (direction == 1) ? int.MaxValue : int.MinValue;
			int maxEdge = int.MinValue;
			int minEdge = int.MaxValue;
			Body hitBody = null;
			while ((direction == 1 && y <= 368) || (direction == -1 && y >= 0))
			{
				y += 31 * direction;
				Vector2Int checkPosition = new Vector2Int(collisionCheck.pixelPosition.x, y);
				collisionCheck.GetBoundingBoxAt(checkPosition);
				if (collisionCheck.OverlapsAt<Body>(checkPosition, results))
				{
					bool overlap = false;
					foreach (Body other in results)
					{
						if (!(other == trigger) && other.type != Body.Types.Actor)
						{
							overlap = true;
							int edge = other.boundingBox.GetEdge(Axes.Vertical, -direction);
							if ((direction == 1 && edge < limit) || (direction == -1 && edge > limit))
							{
								limit = edge;
								hitBody = other;
							}
							maxEdge = Mathf.Max(maxEdge, other.boundingBox.GetEdge(Axes.Horizontal, 1f));
							minEdge = Mathf.Min(minEdge, other.boundingBox.GetEdge(Axes.Horizontal, -1f));
						}
					}
					if (overlap)
					{
						break;
					}
				}
			}
			if (limit == int.MaxValue)
			{
				limit = 368;
			}
			else if (limit == int.MinValue)
			{
				// The vertical branch matches the horizontal one, but with y bounds, a 0.1 trigger
				// pad, and a horizontal extent for the trail test.
				limit = -48;
			}
			emitTrail = prevLimit == limit && maxEdge >= trigger.pixelPosition.x + 2 && minEdge < trigger.pixelPosition.x - 2;
			if (hitBody != null)
			{
				TileRenderer tileRenderer = hitBody.GetComponent<TileRenderer>();
				if (tileRenderer != null && !tileRenderer.tileAsset.laserParticlesEnabled)
				{
					emitTrail = false;
				}
			}
			sparks.transform.position = new Vector2(transform.position.x, limit * 0.01f);
			trail.transform.position = new Vector2(transform.position.x, limit * 0.01f + 0.005f * direction);
			float length = Mathf.Abs((limit - trigger.pixelPosition.y) * 0.01f) + 0.08f;
			if (length != trigger.size.y)
			{
				trigger.size.y = length + 0.1f;
				if (direction == 1)
				{
					trigger.offset.y = trigger.size.y / 2f - 0.08f;
				}
				else
				{
					trigger.offset.y = -trigger.size.y / 2f + 0.08f;
				}
				Vector2 size = laser.size;
				size.x = length;
				laser.size = size;
			}
			trigger.Register();
			prevLimit = limit;
		}
		// The sine sends the pulse between 0.2 and 1.0, and the 0.6 factor scales it to 0.12 to
		// 0.6.
		float intensity = Mathf.Sin(Time.time * 8f) * 0.4f + 0.6f;
		intensity *= 0.6f;
		// The beam starts 0.03 out from the centre, in the firing direction.
		Vector2 start = Vector2.zero;
		if (axis == Axes.Horizontal)
		{
			if (direction == 1)
			{
				start.x = 0.03f;
			}
			else
			{
				start.x = -0.03f;
			}
		}
		else if (axis == Axes.Vertical)
		{
			if (direction == 1)
			{
				start.y = 0.03f;
			}
			else
			{
				start.y = -0.03f;
			}
		}
		// This is the signed local distance from the start to the sparks along the firing
		// direction. It is negative when the sparks sit behind the start.
		float beamLength;
		if (axis == Axes.Horizontal)
		{
			if (direction == 1)
			{
				beamLength = sparks.transform.localPosition.x - start.x;
			}
			else
			{
				beamLength = -(sparks.transform.localPosition.x - start.x);
			}
		}
		else if (direction == 1)
		{
			beamLength = sparks.transform.localPosition.y - start.y;
		}
		else
		{
			beamLength = -(sparks.transform.localPosition.y - start.y);
		}
		// Beams under 0.02 hide the sparks, the flash, the trail emission and the line together.
		bool visible = beamLength >= 0.02f;
		sparks.gameObject.SetActive(visible);
		flash.gameObject.SetActive(visible);
		ParticleSystem.EmissionModule emission = trail.emission;
		emission.enabled = visible && emitTrail;
		lr1.enabled = visible;
		DrawBetween(lr1, start, sparks.transform.localPosition, 0.25f * intensity, 0.5f);
	}

	internal override void Return()
	{
		base.Return();
		// Passing true also clears the child particle systems.
		this.sparks.Clear(true);
		this.trail.Clear(true);
	}

	private void DrawBetween(LineRenderer line, Vector2 p1, Vector2 p2, float intensity, float segmentSize)
	{
		// A near-zero span empties the line and returns.
		if (Vector2.Distance(p1, p2) <= 0.01f)
		{
			line.positionCount = 0;
			return;
		}
		if (segmentSize == 0f)
		{
			return;
		}
		this.points.Clear();
		float distance = Vector2.Distance(p1, p2);
		if (distance <= 1E-05f)
		{
			return;
		}
		float segmentCount = distance / segmentSize;
		Vector2 step = (p2 - p1) / segmentCount;
		Vector2 current = p1;
		// segmentCount is fractional, and the loop runs to its ceiling. For example, distance 1.2
		// with size 0.5 gives 2.4, so three points plus p2.
		for (int i = 0; i < segmentCount; i++)
		{
			if (i == 0)
			{
				this.points.Add(current);
			}
			else
			{
				// Inner points are jittered within segmentSize * 0.66 * intensity. Casting to
				// Vector2 drops the sphere's z.
				this.points.Add(current + (Vector2)UnityEngine.Random.insideUnitSphere * (segmentSize * 0.66f * intensity));
			}
			current += step;
		}
		this.points.Add(p2);
		line.positionCount = this.points.Count;
		for (int j = 0; j < this.points.Count; j++)
		{
			line.SetPosition(j, this.points[j]);
		}
	}

	/// <summary>
	/// Reused on every probe.
	/// </summary>
	private List<Body> results = new List<Body>();
	public Box collisionCheck;
	public SpriteRenderer laser;
	public ParticleSystem sparks;
	public ParticleSystem trail;
	public ParticleSystem flash;

	public int direction = 1;

	public Axes axis;

	/// <summary>
	/// Holds the end point from the previous frame, used by the trail stability test.
	/// </summary>
	public float prevLimit;

	public LineRenderer lr1;

	public LineRenderer lr2;

	private List<Vector2> points = new List<Vector2>();
}
