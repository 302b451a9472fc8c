using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // ---- Game ----
        static void Game()
        {
        }
    }
}
