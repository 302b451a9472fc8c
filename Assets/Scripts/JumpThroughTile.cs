/*
 * Box entity that takes its box sprite from the current level theme's bridge box before base
 * initialization runs.
 */
using Miremex;
using UnityEngine;

public class JumpThroughTile : BoxEntity2
{
	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		ThemeManager.Theme t = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);
		boxSprite.BoxSprite = t.bridgeBox;

		base.Init(entityData, immediate, referencePosition);
	}
}
