using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // ---- Menus ----
        static void Menus()
        {
        }
    }
}
