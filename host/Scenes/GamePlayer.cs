// The Game scene's actors: the player (body, checks, activator, animator, hair, effects), the exit, the cat and Boomer.
using System.Collections.Generic;
using Miremex;
using TELMEVIO;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Each name gets a 0.5 s clip that shows the idle placeholder sprite; MiremexClimb is not
        /// in this list because GamePlayer adds it separately with its own frames.
        /// </summary>
        static readonly string[] playerStates =
        {
            "MiremexIdle", "MiremexStretch", "MiremexDrinkIdle", "MiremexToCrouch", "MiremexCrouchIdle", "MiremexCrouchWalk",
            "MiremexToRun", "MiremexRun", "MiremexTurn", "MiremexDash", "MiremexJumpLoop", "MiremexDoubleJump", "MiremexJumpToFall",
            "MiremexFall", "MiremexFastFallStart", "MiremexFastFallLoop", "MiremexPush", "MiremexBalance", "MiremexWallglide",
            "MiremexHang", "MiremexCeilingHang", "MiremexCeilingHangMove", "MiremexDeath", "MiremexDeathSquished",
            "MiremexElectrocuted", "MiremexElectrocutedBlue", "MiremexExtinguish", "MiremexToFireball", "MiremexFireball",
            "MiremexFromFireball", "MiremexSlimed", "MiremexTeleporting", "MiremexReappearing", "MiremexPet",
        };

        /// <summary>
        /// Stores the player in lm.player before building the rest. StoryEntities and GameEffects
        /// both read lm.player, so this method must run before them, and GameLight needs
        /// lm.lightingManager to exist already.
        /// </summary>
        static void GamePlayer(LevelManager lm)
        {
            var p = Add<Player>("Player");
            var g = p.gameObject;
            var t = p.transform;
            lm.player = p;
            // This one idle sprite is used by the player's renderer, by every listed animator
            // state and by the hair's only sprite setting.
            var idle = new Sprite();
            var sprite = g.AddComponent<SpriteRenderer>();
            sprite.sprite = idle;
            sprite.sharedMaterial = new Material();
            // The body offset is half of the 0.36 height, and the hitbox and fireball box below
            // use the same 0.18 offset.
            PixelBody(g, new Vector2(0.16f, 0.36f), Body.Types.Actor).offset = new Vector2(0f, 0.18f);
            // Terminal velocity (-0.055) is about 11.5 times the gravity value (-0.0048).
            p.gravity = -0.0048f;
            p.terminalVelocity = -0.055f;
            p.canClimb = true;
            // normalHeight matches the 0.36 body height; crouching lowers it to 0.22.
            p.normalHeight = 0.36f;
            p.crouchingHeight = 0.22f;
            // The two balance checks mirror each other at x = ±0.06, just below y = 0.
            p.balanceCheckFront = PlayerCheck("BalanceFront", t, new Vector2(0.06f, -0.01f), new Vector2(0.04f, 0.02f));
            p.balanceCheckBack = PlayerCheck("BalanceBack", t, new Vector2(-0.06f, -0.01f), new Vector2(0.04f, 0.02f));
            p.hangCheck = PlayerCheck("HangCheck", t, new Vector2(0.1f, 0.26f), new Vector2(0.06f, 0.04f));
            // The climb-over checks stack in front at heights 0.08 and 0.24, below the hang check
            // at 0.26.
            p.climbOverCheckBottom = PlayerCheck("ClimbOverBottom", t, new Vector2(0.12f, 0.08f), new Vector2(0.06f, 0.06f));
            p.climbOverCheckTop = PlayerCheck("ClimbOverTop", t, new Vector2(0.12f, 0.24f), new Vector2(0.06f, 0.06f));
            p.fireballBox = PlayerCheck("FireballBox", t, new Vector2(0f, 0.18f), new Vector2(0.16f, 0.16f));
            // The hitbox is 0.1 wide, narrower than the 0.16 body, and 0.3 tall against the body's
            // 0.36.
            var hitbox = Add<Triggered.Activator>("Hitbox", t);
            hitbox.size = new Vector2(0.1f, 0.3f);
            hitbox.offset = new Vector2(0f, 0.18f);
            p.hitbox = hitbox;
            p.lightSource = GameLight(t, lm.lightingManager);
            p.dashParticles = Add<ParticleSystem>("DashParticles", t);
            p.bloodParticles = Add<ParticleSystem>("BloodParticles", t);
            p.bloodlessParticles = Add<ParticleSystem>("BloodlessParticles", t);
            p.wallGlideParticles = Add<ParticleSystem>("WallGlideParticles", t);
            // The dust manager is a child of the player but still gets an explicit back reference
            // to it.
            p.dust = Add<DustManager>("Dust", t);
            p.dust.player = p;
            p.dust.dustParticles = Add<ParticleSystem>("DustParticles", p.dust.transform);
            p.dust.headBumpParticles = Add<ParticleSystem>("HeadBump", p.dust.transform);
            p.dust.particlesDoubleJump = Add<ParticleSystem>("DoubleJumpDust", p.dust.transform);
            // This effect is created without a parent, so it does not move with the player's
            // transform; it reaches the player only through the player field.
            p.doubleJumpEffect = Add<DoubleJumpEffect>("DoubleJumpEffect");
            p.doubleJumpEffect.player = p;
            p.doubleJumpEffect.sprite = p.doubleJumpEffect.gameObject.AddComponent<SpriteRenderer>();
            p.doubleJumpEffect.frames = new List<Sprite> { new Sprite(), new Sprite(), new Sprite() };
            // "miremex" is the name the level scripts use for the player.
            var actor = g.AddComponent<ScriptActor>();
            actor.actorName = "miremex";
            actor.dialogOffset = new Vector2(0f, 0.45f);

            // The animator: every state shows the placeholder frame; the ledge climb moves the body by its frames.
            var animator = Clips(g);
            // Every state gets a 0.5 s clip with the shared idle sprite.
            foreach (var state in playerStates) { animator.AddClip(state, 0.5f, false); animator.SetSprites(state, idle); }
            var anim = g.AddComponent<PlatformActorAnimator>();
            anim.climbFrameInfo = new List<PlatformActorAnimator.ClimbFrameInfo>();
            var climb = new List<Sprite>();
            // Each climb sprite goes both into climbFrameInfo, with its offset, and into the
            // MiremexClimb clip in the same order, so frame n of the clip matches entry n of the
            // offset list.
            foreach (var offset in new[] { new Vector2(0f, 0.16f), new Vector2(0f, 0.16f), new Vector2(0.16f, 0f), Vector2.zero })
            {
                climb.Add(new Sprite());
                // climb[climb.Count - 1] is the sprite added on the line above.
                anim.climbFrameInfo.Add(new PlatformActorAnimator.ClimbFrameInfo { sprite = climb[climb.Count - 1], positionOffset = offset });
            }
            animator.AddClip("MiremexClimb", 0.3f, false);
            animator.SetSprites("MiremexClimb", climb.ToArray());
            anim.flash = Add<SpriteRenderer>("Flash", t);
            anim.fireball = Add<SpriteRenderer>("Fireball", t);
            anim.fireballPoof = Go("FireballPoof", t);
            anim.fireballParticleContainer = Go("FireballParticles", t).transform;
            anim.fireballParticles = Add<ParticleSystem>("Particles1", anim.fireballParticleContainer);
            anim.fireballParticles2 = Add<ParticleSystem>("Particles2", anim.fireballParticleContainer);
            // The fireball filters go on the main camera's object, not on the player, so a main
            // camera must already exist when this runs.
            var cam = UnityEngine.Camera.main.gameObject;
            anim.fireballEffect = cam.AddComponent<CameraFilterPack_Lut_TestModeDuplicate>();
            anim.fireballAnomaly = cam.AddComponent<CameraFilterPack_3D_Anomaly>();

            // The hair renderer is created at the root and follows the player only through target.
            p.hair = Add<HairRenderer>("Hair");
            var hair = p.hair;
            hair.target = t;
            hair.meshFilter = hair.gameObject.AddComponent<MeshFilter>();
            var hairRenderer = hair.gameObject.AddComponent<MeshRenderer>();
            hair.meshFilterShadow1 = Add<MeshFilter>("Shadow1", hair.transform);
            hair.meshFilterShadow2 = Add<MeshFilter>("Shadow2", hair.transform);
            hair.meshFilterShadow3 = Add<MeshFilter>("Shadow3", hair.transform);
            hair.meshFilterShadow4 = Add<MeshFilter>("Shadow4", hair.transform);
            foreach (var shadow in new[] { hair.meshFilterShadow1, hair.meshFilterShadow2, hair.meshFilterShadow3, hair.meshFilterShadow4 })
                shadow.gameObject.AddComponent<MeshRenderer>();
            hair.points = new List<HairRenderer.Point>();
            var strand = new List<HairRenderer.Transformation>();
            // The point widths narrow from 0.04 by 0.008 each (0.04, 0.032, 0.024, 0.016), and the
            // strand steps back from x = -0.02 by 0.04 each (down to -0.14), all at height 0.3.
            for (int i = 0; i < 4; i++)
            {
                hair.points.Add(new HairRenderer.Point { width = 0.04f - i * 0.008f });
                strand.Add(new HairRenderer.Transformation(new Vector2(-0.02f - i * 0.04f, 0.3f), 0f));
            }
            // There is one sprite setting, keyed to the idle sprite and carrying the four-step
            // strand.
            hair.spriteSettings = new List<HairRenderer.SpriteSettings> { new HairRenderer.SpriteSettings { sprite = idle, transformations = strand } };
            hair.carriedPlaceholder = new Sprite();
            hair.lerpCurve = new AnimationCurve(new Vector2(0f, 0f), new Vector2(1f, 1f));
            // The swapper works on the player's own sprite and on the hair's MeshRenderer, with
            // separate normal and flash hair materials.
            var swapper = g.AddComponent<ColorSwapper>();
            swapper.sprite = sprite;
            swapper.hairRenderer = hairRenderer;
            swapper.materialHair = new Material();
            swapper.materialHairFlash = new Material();

            // The exit
            var goal = Add<Goal>("Goal");
            // The goal's 0.16 × 0.32 trigger is its only collider.
            goal.gameObject.AddComponent<Triggered.Trigger>().size = new Vector2(0.16f, 0.32f);
            goal.sprite = goal.gameObject.AddComponent<SpriteRenderer>();
            goal.frames = new List<Sprite> { new Sprite(), new Sprite() };
            goal.particles = Go("GoalParticles", goal.transform);
            goal.collected = Add<GoalCollected>("GoalCollected", goal.transform);
            goal.collected.sprite = goal.collected.gameObject.AddComponent<SpriteRenderer>();
            goal.collected.frames = new List<Sprite> { new Sprite(), new Sprite() };
            lm.goal = goal;

            // The cat at home, and Boomer at his desk
            var cat = Add<CatController>("Cat");
            lm.cat = cat;
            // The cat is placed by world position, and the next line gives it an actor body half
            // the player's width.
            cat.transform.position = new Vector3(1.12f, 0.24f);
            PixelBody(cat.gameObject, new Vector2(0.16f, 0.16f), Body.Types.Actor).offset = new Vector2(0f, 0.08f);
            cat.sprite = cat.gameObject.AddComponent<SpriteRenderer>();
            cat.regularMaterial = new Material();
            cat.lastChapterMaterial = new Material();
            // The cat copies the player's gravity values, so it must come after they are set
            // above.
            cat.gravity = p.gravity;
            cat.terminalVelocity = p.terminalVelocity;
            cat.normalHeight = cat.crouchingHeight = 0.16f;
            cat.walkSpeed = 0.01f;
            cat.lightSource = GameLight(cat.transform, lm.lightingManager);
            // The animator is created with no clips.
            Clips(cat.gameObject);
            cat.gameObject.AddComponent<ScriptActor>().actorName = "cat";

            var boomer = Add<Boomer>("Boomer");
            lm.boomer = boomer;
            boomer.transform.position = new Vector3(1.2f, 0.4f);
            // BoomerCat is created at the root, not as a child of Boomer.
            boomer.cat = Go("BoomerCat");
            boomer.animator = Clips(boomer.gameObject);
            boomer.lightSource = GameLight(boomer.transform, lm.lightingManager);
            var boomerActor = boomer.gameObject.AddComponent<ScriptActor>();
            boomerActor.actorName = "boomer";
            // Boomer's dialog bubble sits at 0.4, just below the player's 0.45.
            boomerActor.dialogOffset = new Vector2(0f, 0.4f);
        }

        // A check box of the player, placed in front of it (the player turns by its scale).
        static Box PlayerCheck(string name, Transform parent, Vector2 at, Vector2 size)
        {
            // The box is a child of parent, so at is relative to it and follows it.
            var box = Add<Box>(name, parent);
            box.transform.localPosition = at;
            box.size = size;
            return box;
        }
    }
}
