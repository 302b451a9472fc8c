/*
 * Draws a background rail as one sprite stretched horizontally, vertically or diagonally across
 * the entity's grid size, with optional connector sprites at its two ends. Init themes the
 * material, sizes the sprite and places the connectors, and UpdateEntity then eases the shared
 * alpha toward 1.
 */
using Miremex;
using UnityEngine;
public class BackgroundRail : EntityBase
{
	/// <summary>
	/// Alpha is read from the main sprite but written both to it and to whichever connectors exist.
	/// </summary>
	public float alpha
	{
		get
		{
			return this.sprite.color.a;
		}
		set
		{
			this.sprite.color = new Color(this.sprite.color.r, this.sprite.color.g, this.sprite.color.b, value);
			if (this.connector1)
			{
				this.connector1.color = new Color(this.connector1.color.r, this.connector1.color.g, this.connector1.color.b, value);
			}
			if (this.connector2)
			{
				this.connector2.color = new Color(this.connector2.color.r, this.connector2.color.g, this.connector2.color.b, value);
			}
		}
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		ThemeManager.Theme theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);
		if (theme.bgRailMateral != null)
		{
			this.sprite.material = theme.bgRailMateral;
			if (this.connector1)
			{
				this.connector1.material = theme.bgRailMateral;
			}
			if (this.connector2)
			{
				this.connector2.material = theme.bgRailMateral;
			}
		}
		Vector2Int size = entityData.size;
		if (this.shorten)
		{
			// Shortening trims one unit from each axis before the straight lengths and connector
			// offsets are computed.
			size -= new Vector2Int(1, 1);
		}
		switch (this.mode)
		{
		case BackgroundRail.Mode.Horizontal:
			// Each size unit is 0.16 world units, so a horizontal rail 5 units wide is 0.8 long.
			this.sprite.size = new Vector2(size.x * 0.16f, 0.16f);
			break;
		case BackgroundRail.Mode.Vertical:
			this.sprite.size = new Vector2(size.y * 0.16f, 0.16f);
			break;
		case BackgroundRail.Mode.Diagonal1:
		case BackgroundRail.Mode.Diagonal2:
		{
			// The diagonal length runs between the centres of the two corner cells: size (4,4)
			// gives a (0.48,0.48) offset and a length of about 0.68.
			float magnitude = new Vector2(size.x * 0.16f - 0.16f, size.y * 0.16f - 0.16f).magnitude;
			this.sprite.size = new Vector2(magnitude, 0.16f);
			break;
		}
		}
		if (this.mode == BackgroundRail.Mode.Horizontal)
		{
			if (this.connector1)
			{
				// Each connector sits half the length from the centre, size.x*0.08 to either side.
				this.connector1.transform.localPosition = new Vector2(-size.x * 0.08f, 0f);
			}
			if (this.connector2)
			{
				this.connector2.transform.localPosition = new Vector2(size.x * 0.08f, 0f);
			}
		}
		else if (this.mode == BackgroundRail.Mode.Vertical)
		{
			if (this.connector1)
			{
				this.connector1.transform.localPosition = new Vector2(0f, size.y * 0.08f);
			}
			if (this.connector2)
			{
				this.connector2.transform.localPosition = new Vector2(0f, -size.y * 0.08f);
			}
		}
		else if (this.mode == BackgroundRail.Mode.Diagonal1)
		{
			// Diagonal modes use the unshortened size and move each connector half a cell inward
			// onto a corner cell centre. Diagonal1 joins top-right to bottom-left, and Diagonal2
			// joins top-left to bottom-right.
			this.connector1.transform.localPosition = new Vector2(entityData.size.x * 0.08f, entityData.size.y * 0.08f) + new Vector2(-0.08f, -0.08f);
			this.connector2.transform.localPosition = new Vector2(-entityData.size.x * 0.08f, -entityData.size.y * 0.08f) + new Vector2(0.08f, 0.08f);
		}
		else if (this.mode == BackgroundRail.Mode.Diagonal2)
		{
			this.connector1.transform.localPosition = new Vector2(-entityData.size.x * 0.08f, entityData.size.y * 0.08f) + new Vector2(0.08f, -0.08f);
			this.connector2.transform.localPosition = new Vector2(entityData.size.x * 0.08f, -entityData.size.y * 0.08f) + new Vector2(-0.08f, 0.08f);
		}
		this.alpha = (immediate ? 1 : 0);
		this.delay = 0f;
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		if (this.delay > 0f)
		{
			this.delay -= Utilities.deltaTime;
			return;
		}
		// A lerp with rate 8*deltaTime closes a fixed fraction of the gap each update, so alpha
		// approaches 1 without ever reaching it exactly.
		this.alpha = Mathf.Lerp(this.alpha, 1f, Utilities.deltaTime * 8f);
	}

	public BackgroundRail.Mode mode;

	public SpriteRenderer connector1;

	public SpriteRenderer connector2;

	public bool shorten;

	private float delay;

	public enum Mode
	{
		Horizontal,
		Vertical,
		Diagonal1,
		Diagonal2
	}
}
