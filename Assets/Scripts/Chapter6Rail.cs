/*
 * Before the base initialisation runs, the box sprite gets the rail material of the current
 * level's theme.
 */
using UnityEngine;
using static Level;
using Miremex;

public class Chapter6Rail : BoxEntity2
{
    public override void Init(Entity entityData, bool immediate, Vector2 referencePosition)
    {
        ThemeManager.Theme theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);
        boxSprite.Material = theme.bgRailMateral;

        base.Init(entityData, immediate, referencePosition);
    }
}
