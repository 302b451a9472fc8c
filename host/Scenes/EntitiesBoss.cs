// The boss entity templates (J10): HeadBoss with its power cells, blockers and orbs, SpiderBoss with its lasers, eyes
// and power cell, Bomber with its lid, power cell and side spikes, LargeSandworm, and the IndicatorArrows the head
// and the bomber show. Children of LevelManager, named after their entities in the level project. Each boss's clips
// hand over the animation events its code waits for; the 2D colliders are the ones its code tests against the
// player's. A boss keeps its fight in private fields, so it is made afresh for each load (destroyAfterUsing).
using System.Collections.Generic;
using Miremex;
using TELMEVIO;
using UnityEngine;
using UnityEngine.Rendering;

namespace Host
{
    public static partial class Scenes
    {
        static void BossEntities(LevelManager lm)
        {
            var t = lm.transform;
            HeadBossTemplate(t);
            SpiderBossTemplate(t);
            BomberTemplate(t);
            LargeSandwormTemplate(t);
            var arrows = Add<IndicatorArrows>("IndicatorArrows", t, false);
            arrows.gameObject.AddComponent<SpriteRenderer>();
            arrows.poolSize = 2;

            var orb = lm.orbPool.template;
            orb.gameObject.AddComponent<SpriteRenderer>();
            orb.box = orb.gameObject.AddComponent<Box>();
            orb.box.size = new Vector2(0.08f, 0.08f);
        }

        // The head falls into the arena, then shoots orbs from its eyes once a power cell is hit; four dashed-into
        // cells kill it, and the revive clip ends the level.
        static void HeadBossTemplate(Transform t)
        {
            var head = Add<HeadBoss>("HeadBoss", t, false);
            var h = head.transform;
            head.poolSize = 1;
            head.destroyAfterUsing = true;
            head.sprite = Add<SpriteRenderer>("Sprite", h);
            head.animator = Clips(head.gameObject,
                ("HeadFall", 1f, new[] { Event(1f, "FallenDown") }),
                ("Dead", 1.5f, new[] { Event(1.5f, "DeathAnimationEnded") }),
                ("Revived", 1.5f, new[] { Event(1.5f, "ReviveAnimationEnded") }));
            head.frame = Go("Frame", h);
            head.material = new Material();
            head.hitCurve = new AnimationCurve(new Vector2(0f, 0f), new Vector2(1f, 1f));
            head.leftEyePosition = Go("LeftEye", h).transform;
            head.leftEyePosition.localPosition = new Vector3(-0.2f, 0.2f);
            head.rightEyePosition = Go("RightEye", h).transform;
            head.rightEyePosition.localPosition = new Vector3(0.2f, 0.2f);
            head.flashLeft = Add<ParticleSystem>("Flash", head.leftEyePosition);
            head.flashRight = Add<ParticleSystem>("Flash", head.rightEyePosition);
            head.beam = Add<LineRenderer>("Beam", h);
            head.electricity = Add<SpriteRenderer>("Electricity", h);
            head.playerCollider = Add<BoxCollider2D>("PlayerCollider", h);
            head.deadlyColliders = new List<Collider2D> { BossCollider("Face", h, Vector2.zero, new Vector2(0.96f, 0.96f)) };

            // Four cells standing on the floor to the head's left; the middle two each open the blocker before the next.
            head.powercells = new List<HeadBossPowercell>();
            foreach (float x in new[] { -2.24f, -1.76f, -1.28f, -0.8f })
            {
                var cell = Add<HeadBossPowercell>("Powercell", h);
                cell.transform.localPosition = new Vector3(x, -0.24f);
                PixelBody(cell.gameObject, new Vector2(0.16f, 0.48f));
                cell.gameObject.AddComponent<SpriteRenderer>();
                cell.headBoss = head;
                cell.wireRegular = Go("Wire", h);
                cell.wireBroken = Go("WireBroken", h, false);
                cell.capRegular = Go("Cap", h);
                cell.capBroken = Go("CapBroken", h, false);
                cell.explosion = Go("Explosion", h, false);
                head.powercells.Add(cell);
            }
            for (int i = 1; i <= 2; i++)
            {
                var blocker = head.powercells[i].disableBlocker = Add<HeadBossBlocker>("Blocker", h);
                blocker.sprite = blocker.gameObject.AddComponent<SpriteRenderer>();
                blocker.collider2d = BossCollider("Field", blocker.transform, new Vector2(-1.52f + (i - 1) * 0.48f, 1.2f), new Vector2(0.04f, 3.2f));
                head.deadlyColliders.Add(blocker.collider2d);
            }
        }

        // The spider waits for the player to step in, then runs its phases of blade and laser attacks, each ending
        // down on the floor with its power cell out; three dashes into the cell kill it.
        static void SpiderBossTemplate(Transform t)
        {
            var spider = Add<SpiderBoss>("SpiderBoss", t, false);
            var s = spider.transform;
            spider.poolSize = 1;
            spider.destroyAfterUsing = true;
            spider.sprite = Add<SpriteRenderer>("Sprite", s);
            spider.sortingGroup = spider.gameObject.AddComponent<SortingGroup>();
            spider.frame = Go("Frame", s);
            spider.faces = new List<GameObject> { Go("Face", s), Go("FaceDamaged", s, false) };
            spider.facePieces1 = Go("FacePieces1", s, false);
            spider.facePieces2 = Go("FacePieces2", s, false);
            spider.electricFaces = BossRenderers("ElectricFace", s, 4);
            spider.electricFacesSpider = BossRenderers("ElectricFaceSpider", s, 4);
            spider.electricBladesLeft = BossRenderers("ElectricBladeLeft", s, 4);
            spider.electricBladesRight = BossRenderers("ElectricBladeRight", s, 4);
            spider.laserHitLeft = Add<ParticleSystem>("LaserHitLeft", s);
            spider.laserHitRight = Add<ParticleSystem>("LaserHitRight", s);
            spider.followEyes = BossEyes("Eyes", s);
            spider.followEyesSmall = BossEyes("EyesSmall", s);

            // The body, low over where the cell comes up, and the legs on the walls are deadly; the player's collider
            // follows the player (layer 8).
            spider.playerCollider = Add<BoxCollider2D>("PlayerCollider", s);
            spider.playerCollider.gameObject.layer = 8;
            spider.deadlyColliders = new List<Collider2D>
            {
                BossCollider("Body", s, new Vector2(0f, -1.2f), new Vector2(1.28f, 0.64f)),
                BossCollider("LegLeft", s, new Vector2(-2.8f, 0f), new Vector2(0.16f, 0.96f)),
                BossCollider("LegRight", s, new Vector2(2.8f, 0f), new Vector2(0.16f, 0.96f)),
            };
            // The lasers under its body when it is up, off until a laser clip switches one on.
            foreach (var side in new[] { "LaserLeft", "LaserRight" })
            {
                var laser = Add<SpiderBossLaser>(side, s, false);
                laser.transform.localPosition = new Vector3(side == "LaserLeft" ? -0.4f : 0.4f, -0.32f);
                laser.lineRenderer = laser.gameObject.AddComponent<LineRenderer>();
                laser.lineRenderer.positionCount = 2;
                laser.raycastLayerMask = 1 << 9;
                laser.playerLayerMask = 1 << 8;
                laser.hit = Add<ParticleSystem>("Hit", laser.transform);
                laser.color = new Color(0.4f, 0.8f, 1f, 1f);
            }

            // The power cell rises from the floor under the spider (2.48 below it) while the spider is down; hidden,
            // its body stays off until the first down phase shows it.
            var cell = Add<SpiderBossPowerCell>("PowerCell", s, false);
            cell.transform.localPosition = new Vector3(0f, -2.48f);
            cell.body = PixelBody(cell.gameObject, new Vector2(0.32f, 0f));
            cell.body.enabled = false;
            cell.sprite = Add<SpriteRenderer>("Sprite", cell.transform);
            cell.spider = spider;
            cell.framesNormal = Frames(2);
            cell.framesDamaged = Frames(2);
            cell.framesVeryDamaged = Frames(2);
            spider.powercell = cell;

            (float, string, object) Sound(float at, SpiderBoss.Sound sound) => Event(at, "TriggerSound", sound);
            (float, string, object) Done(float at) => Event(at, "AnimationCompleted");
            spider.animator = Clips(spider.gameObject,
                ("SpiderAppear", 1.5f, new[] { Sound(0f, SpiderBoss.Sound.LegsAppear), Sound(0.4f, SpiderBoss.Sound.LegWallLeft), Sound(0.6f, SpiderBoss.Sound.LegWallRight), Event(0.8f, "ShowImpactParticles"), Done(1.5f) }),
                ("Idle", 1f, null),
                ("UpIdle", 1f, null),
                ("LaserAttackLeft", 1.25f, new[] { Done(1.25f) }),
                ("LaserAttackRight", 1.25f, new[] { Done(1.25f) }),
                ("AttackLeft", 0.75f, new[] { Sound(0f, SpiderBoss.Sound.PreSingleBladeAttack), Sound(0.4f, SpiderBoss.Sound.SingleBladeAttack), Done(0.75f) }),
                ("AttackRight", 0.75f, new[] { Sound(0f, SpiderBoss.Sound.PreSingleBladeAttack), Sound(0.4f, SpiderBoss.Sound.SingleBladeAttack), Done(0.75f) }),
                ("AttackBoth", 0.9f, new[] { Sound(0f, SpiderBoss.Sound.PreDualBladeAttack), Sound(0.5f, SpiderBoss.Sound.DualBladeAttack), Done(0.9f) }),
                ("MoveUp", 0.6f, new[] { Sound(0f, SpiderBoss.Sound.JumpUp), Done(0.6f) }),
                ("MoveDown", 0.6f, new[] { Sound(0.2f, SpiderBoss.Sound.FallDown), Event(0.4f, "ShowImpactParticles"), Done(0.6f) }),
                ("Hit", 0.4f, new[] { Sound(0f, SpiderBoss.Sound.HitPowerCell), Sound(0.2f, SpiderBoss.Sound.ShakeFree) }),
                ("Dead", 1.5f, new[] { Sound(0f, SpiderBoss.Sound.Death), Event(0.4f, "DisappearEyes"), Sound(1f, SpiderBoss.Sound.DeathFlash), Event(1.5f, "DeathAnimComplete") }));

            // A blade strikes the floor on its side and goes back to the wall; the body rises for the lasers and comes
            // back down; up, the attack triggers fire the laser on their side past the code's 1 s blocker time.
            void Blade(string state, float side, float at, float end)
            {
                Vector3 wall = new Vector3(2.8f * side, 0f), floor = new Vector3(1.6f * side, -2f);
                spider.animator.AddKeys(state, side < 0 ? "LegLeft" : "LegRight", (at - 0.1f, wall), (at, floor), (at + 0.2f, floor), (end, wall));
            }
            Blade("AttackLeft", -1f, 0.4f, 0.75f);
            Blade("AttackRight", 1f, 0.4f, 0.75f);
            Blade("AttackBoth", -1f, 0.5f, 0.9f);
            Blade("AttackBoth", 1f, 0.5f, 0.9f);
            Vector3 up = Vector3.zero, down = new Vector3(0f, -1.2f);
            spider.animator.AddKeys("MoveUp", "Body", (0f, down), (0.4f, up));
            spider.animator.AddKeys("MoveDown", "Body", (0.2f, up), (0.4f, down));
            spider.animator.AddTransition("MoveUp", "Idle", "UpIdle");
            foreach (var side in new[] { "Left", "Right" })
            {
                spider.animator.AddKeys("LaserAttack" + side, "Laser" + side, (0f, true), (1.25f, false));
                spider.animator.AddTransition("UpIdle", "Attack" + side, "LaserAttack" + side);
                spider.animator.AddTransition("LaserAttack" + side, "Idle", "UpIdle");
            }
        }

        static Eyes BossEyes(string name, Transform parent)
        {
            var eyes = Add<Eyes>(name, parent);
            eyes.leftPupil = Add<SpriteRenderer>("LeftPupil", eyes.transform);
            eyes.rightPupil = Add<SpriteRenderer>("RightPupil", eyes.transform);
            return eyes;
        }

        // The bomber breaks in through the fake ceiling and switches between its two parking places (its path); ridden,
        // it drops, and landing opens its lid over the power cell, which a dash hits; three hits and it explodes.
        static void BomberTemplate(Transform t)
        {
            var bomber = Add<Bomber>("Bomber", t, false);
            var b = bomber.transform;
            bomber.poolSize = 1;
            bomber.destroyAfterUsing = true;
            var body = PixelBody<BomberBody>(bomber.gameObject, new Vector2(0.48f, 0.32f));
            bomber.sprite = Add<SpriteRenderer>("Sprite", b);
            bomber.sprites = Frames(3);
            bomber.spritesLid = Frames(3);
            bomber.positions = new List<Vector2>();
            bomber.results = new List<Body>();
            Clips(bomber.gameObject, ("BomberIdle", 1f, null), ("BomberHit", 0.3f, null));
            bomber.outline = Add<SpriteRenderer>("Outline", b);
            bomber.eyes = Go("Eyes", b).transform;
            bomber.eyeSprites = BossRenderers("Eye", bomber.eyes, 2);
            bomber.eyeFlash = Add<SpriteRenderer>("EyeFlash", b);
            bomber.missileLed = Add<SpriteRenderer>("MissileLed", b);
            bomber.ledsLeft = Add<SpriteRenderer>("LedsLeft", b);
            bomber.ledsRight = Add<SpriteRenderer>("LedsRight", b);
            bomber.spikesLeft = BossSpikes("SpikesLeft", b);
            bomber.spikesRight = BossSpikes("SpikesRight", b);
            bomber.spikesTop = BossSpikes("SpikesTop", b);

            // The lid sits on the body; the power cell hangs under the lid and fills the gap as the lid opens.
            var lid = Go("Lid", b);
            lid.transform.localPosition = new Vector3(0f, 0.2f);
            bomber.lid = bomber.lidBody = PixelBody(lid, new Vector2(0.48f, 0.08f));
            bomber.lidSprite = lid.AddComponent<SpriteRenderer>();
            bomber.outlineLid = Add<SpriteRenderer>("Outline", lid.transform);
            lid.AddComponent<BomberLidNegator>().bomber = bomber;
            var cell = Add<BomberPowerCell>("PowerCell", lid.transform);
            cell.transform.localPosition = new Vector3(0f, -0.04f);
            bomber.powerCellBody = cell.body = PixelBody(cell.gameObject, new Vector2(0.32f, 0f));
            cell.sprite = cell.gameObject.AddComponent<SpriteRenderer>();
            cell.hitSprite = Add<SpriteRenderer>("Hit", cell.transform);
            cell.bomber = bomber;
            cell.framesNormal = Frames(2);
            cell.framesDamaged = Frames(2);
            cell.framesVeryDamaged = Frames(2);
            bomber.powerCell = cell;
        }

        static Triggered.Trigger BossSpikes(string name, Transform parent)
        {
            var spikes = Add<Triggered.Trigger>(name, parent, false);
            spikes.size = new Vector2(0.08f, 0.28f);
            spikes.gameObject.AddComponent<SpriteRenderer>();
            return spikes;
        }

        // The large sandworm rises through the level from its entity and comes back down from its path's end; five
        // bullets that hit it kill it.
        static void LargeSandwormTemplate(Transform t)
        {
            var worm = Add<LargeSandworm>("LargeSandworm", t, false);
            var w = worm.transform;
            worm.poolSize = 1;
            worm.destroyAfterUsing = true;
            Clips(worm.gameObject, ("SandwormLargeNoHit", 1f, null), ("SandwormLargeHit", 0.3f, null), ("SandWormLargeFlicker", 1f, null));
            worm.worm = Go("Worm", w);
            worm.sprite = worm.worm.AddComponent<SpriteRenderer>();
            worm.teethAnimator = Clips(Add<SpriteRenderer>("Teeth", worm.worm.transform).gameObject, ("SandwormTeeth", 0.5f, null));
            worm.dust = Go("Dust", w);
            worm.dustParticles1 = Add<ParticleSystem>("Particles", worm.dust.transform);
            worm.dust2 = Go("Dust2", w);
            worm.dustParticles2 = Add<ParticleSystem>("Particles", worm.dust2.transform);
            worm.appearCurve = new AnimationCurve(new Vector2(0f, 0f), new Vector2(1f, 1f));
        }

        static BoxCollider2D BossCollider(string name, Transform parent, Vector2 at, Vector2 size)
        {
            var c = Add<BoxCollider2D>(name, parent);
            c.transform.localPosition = at;
            c.size = size;
            return c;
        }

        static List<SpriteRenderer> BossRenderers(string name, Transform parent, int n)
        {
            var list = new List<SpriteRenderer>();
            for (int i = 0; i < n; i++) list.Add(Add<SpriteRenderer>(name + i, parent));
            return list;
        }
    }
}
