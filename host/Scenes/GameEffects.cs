// The Game scene's effects: the lighting buffer under the camera, the themed materials and letterboxes, the
// player's light colour, strand hair and trail, the impact template, the foreground flash.
using Miremex;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void GameEffects(LevelManager lm, Camera cam)
        {
            // LightsOut: the buffer under the lighting manager projects the lights each frame
            var buffer = Camera("Buffer", lm.lightingManager.transform, cam.orthographicSize).gameObject.AddComponent<LightsOut.Buffer>();
            buffer.lightbufferSprite = Add<SpriteRenderer>("Result", buffer.transform);
            lm.player.lightSource.gameObject.AddComponent<LightSourceColorizer>();

            // Theme colours: tiles and background draw with the themed materials, letterboxes left and right
            var themes = Object.FindObjectOfType<ThemeManager>();
            lm.tilePool.template.sprite.sharedMaterial = themes.tileMaterial;
            lm.bg.sprite1.sharedMaterial = lm.bg.sprite2.sharedMaterial = themes.bgMaterial;
            foreach (var side in new[] { -1, 1 })
                themes.letterboxes.Add(Add<SpriteRenderer>(side < 0 ? "LetterboxLeft" : "LetterboxRight", cam.transform));

            // The player's strand hair (sprite parts, each following the one above) and its sprite trail
            var p = lm.player;
            p.spriteTrail = p.gameObject.AddComponent<SpriteTrail>();
            var hair = Add<HairManager>("StrandHair", p.transform);
            hair.transform.localPosition = new Vector2(-0.13f, 0.3f);
            hair.sprite = p.GetComponent<SpriteRenderer>();
            HairPart above = null;
            for (int i = 0; i < 4; i++)
            {
                var part = Add<HairPart>("Part" + i, hair.transform);
                part.transform.localPosition = new Vector2(-0.02f * i, -0.02f * i);
                part.sprite = part.gameObject.AddComponent<SpriteRenderer>();
                part.sprite.sprite = new Sprite();
                part.follow = above;
                part.easeSpeed = 20f;
                part.outlineColor = Color.black;
                above = part;
            }

            // Impacts: dust along the hit side, a ring, debris
            var impact = Object.FindObjectOfType<ImpactManager>().impactPool.template;
            impact.particles1 = Add<ParticleSystem>("Dust", impact.transform);
            impact.particles2 = Add<ParticleSystem>("Ring", impact.transform);
            impact.debris = Go("Debris", impact.transform);

            var flash = Add<ForegroundFlash>("ForegroundFlash", cam.transform);
            flash.sprite = Add<SpriteRenderer>("Sprite", flash.transform);
        }
    }
}
