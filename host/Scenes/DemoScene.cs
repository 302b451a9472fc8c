/*
 * Builds the Demo scene in code: a camera, an environment marked as the default with a 0.16
 * minimum body size, a solid 1.28 by 0.16 platform carrying MovingPlatform, and a 0.32 square
 * crate whose DemoCrate component gets its gravity and terminal velocity.
 */
using TELMEVIO;
using TELMEVIO.Demo;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // ---- Demo: the physics library's example, a crate dropped onto a platform moving up and down ----
        static void Demo()
        {
            Camera("Main Camera", null, 3f);
            var environment = Add<TELMEVIO.Environment>("Environment");
            environment.minBodySize = new Vector2(0.16f, 0.16f);
            environment.isDefault = true;

            var platform = Add<Body>("MovingPlatform");
            platform.transform.position = new Vector3(0, -1, 0);
            platform.size = new Vector2(1.28f, 0.16f);
            platform.type = Body.Types.Solid;
            platform.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite();
            platform.gameObject.AddComponent<MovingPlatform>();

            // The crate starts at x 0 like the platform, three units above it (y 2 against y -1),
            // and at 0.32 wide it is narrower than the 1.28 platform.
            var crate = Add<Body>("DemoCrate");
            crate.transform.position = new Vector3(0, 2, 0);
            crate.size = new Vector2(0.32f, 0.32f);
            crate.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite();
            var c = crate.gameObject.AddComponent<DemoCrate>();
            c.gravity = -0.01f;
            c.terminalVelocity = -0.1f;
        }
    }
}
