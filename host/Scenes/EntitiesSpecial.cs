using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void SpecialEntities(Miremex.LevelManager lm)
        {
        }
    }
}
