using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void BlockEntities(Miremex.LevelManager lm)
        {
        }
    }
}
