// The Game scene: LevelManager with its pools, containers and entity templates, the physics environment, the
// camera, theme, background, timer and the effect managers the level code calls. The player is in GamePlayer.cs,
// the canvas (transition, pause menu, HUD, dialogs) in GameUi.cs.
using System.Collections.Generic;
using System.Reflection;
using Miremex;
using TELMEVIO;
using UnityEngine;
using UnityEngine.Rendering;

namespace Host
{
    public static partial class Scenes
    {
        // ---- Game ----
        static void Game()
        {
            // The environment's private _isDefault flag is set through SetField, which throws if
            // no class in the Environment hierarchy declares that field.
            SetField(Add<TELMEVIO.Environment>("Environment"), "_isDefault", true);
            // The camera comes first: its CameraManager owns the LightingManager that LevelManager
            // takes over a few lines down, and GameUi later fills in that same CameraManager.
            var cam = GameCamera();
            Add<InputRecorder>("InputRecorder"); // wakes before LevelManager, which readies the replay's save it selects
            var lm = Add<LevelManager>("LevelManager");
            var t = lm.transform;
            // LevelManager and the camera share one LightingManager instance, and the gem light
            // built by GameLight is tied to that same manager.
            lm.lightingManager = cam.GetComponent<CameraManager>().lightingManager;
            lm.tileContainer = Go("Tiles").transform;
            lm.entityContainer = Go("Entities").transform;
            lm.clusterContainer = Go("Clusters").transform;
            lm.backContainer = Go("Back").transform;
            // Only the back and cluster containers get a SortingGroup; the tile and entity
            // containers stay plain transforms.
            lm.backSorting = lm.backContainer.gameObject.AddComponent<SortingGroup>();
            lm.clusterSorting = lm.clusterContainer.gameObject.AddComponent<SortingGroup>();
            lm.debrisLoop = Add<ParticleSystem>("DebrisLoop", t);
            lm.debrisBurst = Add<ParticleSystem>("DebrisBurst", t);
            lm.forceRenderRate = Add<ForceRenderRate>("ForceRenderRate", t);
            lm.thankyouSprite = new Sprite();

            // The level's single tile asset: body and lights enabled, and a sprite list of one.
            var block = new TileAsset { name = "Block", bodyEnabled = true, lightsEnabled = true, sprites = new List<Sprite> { new Sprite() } };
            lm.tileAssets = new List<TileAsset> { block };
            var tile = Add<TileRenderer>("Tile", lm.tileContainer, false);
            tile.sprite = tile.gameObject.AddComponent<SpriteRenderer>();
            // Tiles get a 0.16 by 0.16 solid body; the gem trigger in GameEntities uses the same
            // 0.16 size.
            tile.body = PixelBody(tile.gameObject, new Vector2(0.16f, 0.16f));
            // Each pool here keeps the pool object LevelManager already holds and only gets its
            // template, built with false as the third argument of Add and parented to
            // LevelManager.
            lm.tilePool.template = tile;
            lm.spikePool.template = Add<Spike>("Spike", t, false);
            // The spike template gets its SpriteRenderer after Add, reached back through the
            // pool's template field.
            lm.spikePool.template.sprite = lm.spikePool.template.gameObject.AddComponent<SpriteRenderer>();
            lm.bulletPoolH.template = Add<Bullet>("BulletH", t, false);
            lm.bulletPoolV.template = Add<Bullet>("BulletV", t, false);
            lm.explosiveBulletPool.template = Add<Bullet>("ExplosiveBullet", t, false);
            lm.explosionPool.template = Add<Explosion>("Explosion", t, false);
            lm.blastRadiusPool.template = Add<BlastRadius>("BlastRadius", t, false);
            lm.bulletImpactPool.template = Add<BulletImpact>("BulletImpact", t, false);
            // Unlike the pools above, the orb pool is replaced by a new OrbPool that carries its
            // template.
            lm.orbPool = new OrbPool { template = Add<HeadBossOrb>("Orb", t, false) };

            var themes = Add<ThemeManager>("ThemeManager");
            themes.letterboxes = new List<SpriteRenderer>();
            themes.tileMaterial = new Material();
            themes.bgMaterial = new Material();
            themes.themeAsset = new ThemeAsset { themes = new List<ThemeManager.Theme>() };
            // Enum.GetNames lists names in order of their values, so themes are appended in value
            // order with Automatic left out; each GameTheme call parses its name back to that
            // value.
            foreach (var name in System.Enum.GetNames(typeof(Level.Theme)))
                if (name != "Automatic") themes.themeAsset.themes.Add(GameTheme(name));

            lm.bg = Add<Background>("Background");
            lm.bg.sprite1 = Add<SpriteRenderer>("Sprite1", lm.bg.transform);
            lm.bg.sprite2 = Add<SpriteRenderer>("Sprite2", lm.bg.transform);
            var fog = Add<FogManager>("Fog");
            fog.particles = Add<ParticleSystem>("Particles", fog.transform);
            Add<GameTimer>("GameTimer");
            var blood = Add<BloodManager>("BloodManager");
            blood.bloodSprite = Add<SpriteRenderer>("Splatter", blood.transform);
            blood.sprites = new List<Sprite> { new Sprite(), new Sprite(), new Sprite() };
            var flash = Add<BackgroundFlash>("BackgroundFlash");
            flash.sprite = Add<SpriteRenderer>("Sprite", flash.transform);
            // SpecialEffectManager starts with an empty effect list.
            Add<SpecialEffectManager>("SpecialEffects").effects = new List<Behaviour>();
            var shock = Add<ShockwaveManager>("Shockwaves");
            // One shockwave system, named Dash, is the list's only entry.
            shock.shockwaves = new List<ParticleSystem> { Add<ParticleSystem>("Dash", shock.transform) };
            Add<MultiSpriteTrail>("MultiSpriteTrail").material = new Material();
            // The impact template is given a null parent where the pool templates above pass
            // LevelManager's transform.
            Add<ImpactManager>("ImpactManager").impactPool = new ImpactPool { template = Add<Impact>("Impact", null, false) };

            // The entity and UI builders run only after every container, pool and manager above is
            // in place, since they receive the finished LevelManager; GameUi also gets the camera
            // whose CameraManager it fills in.
            GamePlayer(lm);
            GameEntities(lm);
            HazardEntities(lm);
            BlockEntities(lm);
            SpecialEntities(lm);
            BossEntities(lm);
            StoryEntities(lm);
            GameUi(lm, cam);
            GameEffects(lm, cam);
        }

        // One theme of the theme asset (one per Level.Theme): placeholder art, blood shown, tiles with shadows; its
        // colours run from warm (Home) to cold, a blank LUT grades every theme but Home.
        static ThemeManager.Theme GameTheme(string name) => GameTheme(name, (int)System.Enum.Parse(typeof(Level.Theme), name));

        /// <summary>
        /// With i as the theme's enum value: Color.Lerp clamps i / 17f to 0..1, so i = 0 gives
        /// light (1, 0.8, 0.5) and i = 17 or more gives (0.5, 0.8, 1); fog follows the same ramp at
        /// half alpha, and the overlay's bottom alpha i / 34f reaches 0.5 at i = 17. Only i = 0 has
        /// a null LUT with amount 0; every other value gets a 1x1 RGB24 texture at full amount.
        /// </summary>
        static ThemeManager.Theme GameTheme(string name, int i) => new ThemeManager.Theme
        {
            lightColor = Color.Lerp(new Color(1f, 0.8f, 0.5f, 1f), new Color(0.5f, 0.8f, 1f, 1f), i / 17f),
            fogColor = Color.Lerp(new Color(1f, 0.8f, 0.5f, 0.5f), new Color(0.5f, 0.8f, 1f, 0.5f), i / 17f),
            letterBoxColor = Color.black,
            overlayGradient = new ThemeManager.Gradient { colorTop = new Color(0f, 0f, 0f, 0f), colorBottom = new Color(0f, 0f, 0f, i / 34f) },
            lut = i == 0 ? null : new Texture2D(1, 1, TextureFormat.RGB24, false), lutAmount = i == 0 ? 0f : 1f,
            name = name, background = new Sprite(), showBlood = true, tileShadows = true, spikeBoxHeight = 0.08f,
            tileSettings = new ThemeManager.HSBESettings(), bgSettings = new ThemeManager.HSBESettings(),
            spikesUp = new Sprite(), spikesUpBlood = new Sprite(), spikesLeft = new Sprite(), spikesLeftBlood = new Sprite(),
            spikesRight = new Sprite(), spikesRightBlood = new Sprite(), spikeEdgeLeft = new Sprite(), spikeEdgeRight = new Sprite(),
            trapBrickSprite = new Sprite(), tileDecoration = new Sprite(), fallingBoxMaterial = new Material(),
            railMateral = new Material(), bgRailMateral = new Material(), vineMaterial = new Material(),
            fallingBox = BoxSlices(), startBlock = BoxSlices(), bridgeBox = BoxSlices(),
        };

        static Camera GameCamera()
        {
            var cam = Camera("Main Camera");
            // From here on Camera.main is this camera, before LevelManager or any UI is added.
            UnityEngine.Camera.main = cam;
            var cm = cam.gameObject.AddComponent<CameraManager>();
            cam.gameObject.AddComponent<CameraFilterPack_Lut_TestMode>();
            cm.ppc = cam.gameObject.AddComponent<UnityEngine.U2D.PixelPerfectCamera>();
            cm.pos = new Vector3(3.12f, 1.76f, -10f);
            cm.zoom = 1f;
            // syncCams starts empty; the UI and credits cameras are held in their own fields.
            cm.syncCams = new List<Camera>();
            cm.uiCam = Camera("UI Camera");
            cm.creditsCam = Camera("Credits Camera");
            cm.lightingManager = Add<LightsOut.LightingManager>("Lighting", cam.transform);
            // The lighting manager follows this camera; the field is private and set through
            // reflection.
            SetField(cm.lightingManager, "_followCamera", cam);
            return cam;
        }

        // The entity templates, children of LevelManager, named after their entities in the level project.
        static void GameEntities(LevelManager lm)
        {
            var t = lm.transform;
            // Entrance, Exit and Cat need no component beyond EntityBase, and each pools a single
            // instance.
            foreach (var marker in new[] { "Entrance", "Exit", "Cat" })
                Add<EntityBase>(marker, t, false).poolSize = 1;

            var gem = Add<Gem>("Gem", t, false);
            // The pickup trigger matches the 0.16 tile size.
            gem.gameObject.AddComponent<Triggered.Trigger>().size = new Vector2(0.16f, 0.16f);
            gem.sprite = Add<SpriteRenderer>("Sprite", gem.transform);
            gem.frames = new List<Sprite> { new Sprite(), new Sprite() };
            gem.framesCollected = new List<Sprite> { new Sprite(), new Sprite(), new Sprite() };
            gem.regularMaterial = new Material();
            gem.collectedMaterial = new Material();
            // The gem's light is tied to the lighting manager LevelManager got from the camera.
            gem.lightSource = GameLight(gem.transform, lm.lightingManager);
            // Two gems can be pooled, against one for each marker above.
            gem.poolSize = 2;

            var spikes = Add<Spikes>("SpikesUp", t, false);
            spikes.gameObject.AddComponent<SpriteRenderer>();
            spikes.direction = Spikes.Directions.Up;
            spikes.bloodSprite = new Sprite();

            var rail = Add<ClimbRail>("ClimbRail", t, false);
            rail.gameObject.AddComponent<Box>();
            rail.gameObject.AddComponent<BoxSpriteRenderer2>();
            var slices = new BoxSprite { sprites = new List<Sprite>() };
            // Nine sprites in one list, one per slice of the box.
            for (int i = 0; i < 9; i++) slices.sprites.Add(new Sprite());
            // One BoxSprite instance is shared by the regular, fragile, shake and break states, so
            // editing it for one changes all of them.
            rail.boxSpriteRegular = rail.boxSpriteFragile = slices;
            rail.shakeFrames = new List<BoxSprite> { slices };
            rail.breakFrames = new List<BoxSprite> { slices };
        }

        static LightsOut.LightSource GameLight(Transform parent, LightsOut.LightingManager manager)
        {
            var light = Add<LightsOut.LightSource>("Light", parent);
            light.sprite = Add<SpriteRenderer>("Sprite", light.transform);
            // A 128 by 128 pixel rect at 100 pixels per unit makes the light sprite 1.28 by 1.28
            // world units around a centred pivot.
            light.sprite.sprite = Sprite.Create(null, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
            light.mask = Add<SpriteRenderer>("Mask", light.transform);
            // Ties the light to the given manager through its private _manager field.
            SetField(light, "_manager", manager);
            return light;
        }

        // A body of the given type; the type is a serialized private field, as the scene file holds it.
        static Body PixelBody(GameObject g, Vector2 size, Body.Types type = Body.Types.Solid) => PixelBody<Body>(g, size, type);

        /// <summary>
        /// Generic so a Body subclass gets the same size and type setup; the non-generic overload
        /// forwards here with Body.
        /// </summary>
        static T PixelBody<T>(GameObject g, Vector2 size, Body.Types type = Body.Types.Solid) where T : Body
        {
            var body = g.AddComponent<T>();
            body.size = size;
            // _type is private, so it goes through SetField, which throws MissingFieldException if
            // no class from the runtime type upward declares it.
            SetField(body, "_type", type);
            return body;
        }

        // A serialized private field, set as the scene file would.
        static void SetField(object target, string field, object value)
        {
            // Walks from the runtime type up through each base class, because GetField with
            // DeclaredOnly sees only the fields a class declares itself, and a private field of a
            // base class is not returned when asking a derived type.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                // The first match, in the most derived class declaring the name, is set;
                // FieldInfo.SetValue throws if the value's type does not fit the field.
                if (f != null) { f.SetValue(target, value); return; }
            }
            // Reached when no class in the chain declares the field, for example a misspelt name.
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }
}
