using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void StoryEntities(Miremex.LevelManager lm)
        {
        }
    }
}
