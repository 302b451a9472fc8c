/*
 * Picks the rail's box material from the current level theme after the base Init. PowerRoom,
 * Chapter3 and Hard3 each have their own material, and every other theme falls back to regular.
 */
using static Level;


using UnityEngine;

using TELMEVIO;

using Miremex;


public class ThwompRail : BoxEntity2
{
    public Material regular;
    public Material powerRoom;
    public Material theme3;
    public Material theme3b;

    public override void Init(Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        switch (LevelManager.instance.level.theme)
        {
            case Level.Theme.PowerRoom: boxSprite.Material = powerRoom; break;
            case Level.Theme.Chapter3: boxSprite.Material = theme3; break;
            case Level.Theme.Hard3: boxSprite.Material = theme3b; break;
            default: boxSprite.Material = regular; break;
        }
    }
}
