using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void BossEntities(Miremex.LevelManager lm)
        {
        }
    }
}
