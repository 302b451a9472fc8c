using Level;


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
            case Level.Theme.ThackerHotel: boxSprite.Material = theme3; break;
            case Level.Theme.Theme3b: boxSprite.Material = theme3b; break;
            default: boxSprite.Material = regular; break;
        }
    }
}
