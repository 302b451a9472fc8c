/*
 * Hides a decoration on an entity until the map tiles in the row at its position plus yOffset have
 * settled, then fades it in and optionally cycles its sprite through frames. Init either shows it
 * at once or records the tiles to wait for. UpdateAttachment drops settled tiles each update and
 * fades and animates only once none remain.
 */
using System.Collections.Generic;
using UnityEngine;
using Miremex;
public class Decoration : MonoBehaviour, IEnityAttachment
{
	private void Awake()
	{
		this.entityBase = base.GetComponent<EntityBase>();
	}

	/// <summary>
	/// Alpha is routed by entity type: lanterns and both box entity kinds keep their own alpha, and
	/// other entities use the base sprite.
	/// </summary>
	private float alpha
	{
		get
		{
			if (this.entityBase is Lantern)
			{
				return (this.entityBase as Lantern).alpha;
			}
			if (this.entityBase is BoxEntityDefault)
			{
				return (this.entityBase as BoxEntityDefault).boxSprite.color.a;
			}
			if (this.entityBase is BoxEntity2)
			{
				return (this.entityBase as BoxEntity2).boxSprite.Color.a;
			}
			return this.entityBase.sprite.color.a;
		}
		set
		{
			if (this.entityBase is Lantern)
			{
				(this.entityBase as Lantern).alpha = value;
				return;
			}
			if (this.entityBase is BoxEntityDefault)
			{
				var boxEntity = (this.entityBase as BoxEntityDefault);
				var col = boxEntity.boxSprite.color;
				col.a = value;
				boxEntity.boxSprite.color = col;
				return;
			}
			if (this.entityBase is BoxEntity2)
			{
				var boxEntity = (this.entityBase as BoxEntity2);
				var col = boxEntity.boxSprite.Color;
				col.a = value;
				boxEntity.boxSprite.Color = col;
				return;
			}
			Color color = this.entityBase.sprite.color;
			color.a = value;
			this.entityBase.sprite.color = color;
		}
	}

	public void Init(Level.Entity entityData, bool immediate)
	{
		this.waitingOn.Clear();
		if (immediate)
		{
			this.alpha = 1f;
			if (this.entityBase.lightSource != null)
			{
				this.entityBase.lightSource.dim = false;
				return;
			}
		}
		else
		{
			Vector2 position = this.entityBase.entityData.position;
			int span = this.width;
			if (this.entityBase is BoxEntityDefault || this.entityBase is BoxEntity2)
            {
				span = this.entityBase.entityData.size.x;
            }
			if(this.entityBase is Lantern)
            {
				// For lanterns, yOffset is overwritten with half the height and keeps that value
				// afterwards.
				yOffset = this.entityBase.entityData.size.y / 2f;
            }
			// Columns run from floor(x - span/2) up to, but not including, floor(x + span/2): x
			// 5.5 with span 3 checks columns 4, 5 and 6.
			int startX = Mathf.FloorToInt(position.x - span / 2f);
			int endX = Mathf.FloorToInt(position.x + span / 2f);
			int row = Mathf.FloorToInt(position.y + yOffset);
			if (row >= 0 && row < LevelManager.mapHeight)
			{
				for (int i = startX; i < endX; i++)
				{
					if (i >= 0 && i < LevelManager.mapWidth)
					{
						TileRenderer tileRenderer = LevelManager.instance.grid[i, row];
						// A tile is waited on while it is moving, has a waitFor, or is below 0.9
						// alpha; out-of-range rows and columns are skipped.
						if (tileRenderer != null && (tileRenderer.moving || tileRenderer.waitFor != null || tileRenderer.sprite.color.a < 0.9f))
						{
							this.waitingOn.Add(tileRenderer);
						}
					}
				}
			}
			if (this.waitingOn.Count > 0)
			{
				this.alpha = 0f;
				if (this.entityBase.lightSource != null)
				{
					this.entityBase.lightSource.dim = true;
					// The light is dimmed and its sprite made fully transparent, so it does not
					// show before the decoration.
					this.entityBase.lightSource.sprite.color = new Color(this.entityBase.lightSource.sprite.color.r, this.entityBase.lightSource.sprite.color.g, this.entityBase.lightSource.sprite.color.b, 0f);
				}
			}
			else
			{
				this.alpha = 1f;
				if (this.entityBase.lightSource != null)
				{
					this.entityBase.lightSource.dim = false;
				}
			}
			this.animTimer = 0f;
		}
	}

    public void UpdateAttachment()
    {
		if (this.waitingOn.Count > 0)
		{
			for (int i = 0; i < this.waitingOn.Count; i++)
			{
				TileRenderer tileRenderer = this.waitingOn[i];
				if (!tileRenderer.moving && tileRenderer.waitFor == null && tileRenderer.sprite.color.a >= 0.9f)
				{
					// Stepping i back after RemoveAt keeps the next tile from being skipped.
					this.waitingOn.RemoveAt(i);
					i--;
				}
			}
			return;
		}
		// Fading starts on the update after the last tile settles, because the waiting branch
		// returns.
		this.alpha = Mathf.Lerp(this.alpha, 1f, Utilities.deltaTime * 10f);
		if (this.entityBase.lightSource != null && this.alpha > 0.5f)
		{
			this.entityBase.lightSource.dim = false;
		}
		if (this.fps > 0f)
		{
			this.Animate();
		}
	}

	private void Animate()
	{
		// The frame index wraps by the frame count: fps 8 at 0.6 seconds gives 4, which is frame 1
		// of 3. frames must be non-empty whenever fps is positive.
		int frame = Mathf.FloorToInt(this.animTimer * this.fps);
		frame %= this.frames.Count;
		this.entityBase.sprite.sprite = this.frames[frame];
		this.animTimer += Utilities.deltaTime;
	}

	private EntityBase entityBase;

	public List<TileRenderer> waitingOn = new List<TileRenderer>(8);

	public int width = 1;

	public float yOffset = 1f;
	public List<Sprite> frames;
	public float fps;
	private float animTimer;
}
