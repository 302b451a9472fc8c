using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void HazardEntities(Miremex.LevelManager lm)
        {
        }
    }
}
