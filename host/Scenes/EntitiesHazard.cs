// The hazard entity templates (J8): spikes, traps, lasers, flames, saws, shooters and their bullets, explosives,
// blobs, waterfalls, seekers, drones, the sandworm, electric blocks and beams. Children of LevelManager, named after
// their entities in the level project; a template whose code takes its direction from the prefab comes once per direction.
using System;
using System.Collections.Generic;
using Miremex;
using TELMEVIO;
using Triggered;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Completes the bullet, explosive bullet and impact templates that lm already holds
        /// instead of adding new ones; every other template here is added under lm's transform with
        /// false passed to Add, the same flag Hazard uses.
        /// </summary>
        static void HazardEntities(LevelManager lm)
        {
            var t = lm.transform;
            // One template for each listed direction, named from the enum value's name, so the
            // loop gives "SpikesLeft", "SpikesRight", "SpikesEdgeLeft" and "SpikesEdgeRight".
            foreach (var d in new[] { Spikes.Directions.Left, Spikes.Directions.Right, Spikes.Directions.EdgeLeft, Spikes.Directions.EdgeRight })
            {
                var spikes = Add<Spikes>("Spikes" + d, t, false);
                spikes.gameObject.AddComponent<SpriteRenderer>();
                spikes.direction = d;
                spikes.bloodSprite = new Sprite();
                spikes.poolSize = 2;
            }

            // A floor plate whose spikes come up under a player who stays on it; the sprite is a child (it rumbles).
            var plate = Hazard<SpikesTrap>("SpikesTrap", t, new Vector2(0.16f, 0.08f));
            plate.sprite = Add<SpriteRenderer>("Sprite", plate.transform);
            plate.mask = Add<SpriteMask>("Mask", plate.transform);
            plate.spikeContainer = Go("Container", plate.transform).transform;
            // The spikes and the blood are both children of the container, so moving the container
            // moves them together; the spikes are created with false, the blood without it.
            plate.spikes = Add<SpriteRenderer>("Spikes", plate.spikeContainer, false);
            plate.blood = Add<SpriteRenderer>("Blood", plate.spikeContainer);

            // A brick on a ledge (placed at the tile's top edge) whose spike stabs sideways at a player hanging there.
            foreach (Trap.Direction d in Enum.GetValues(typeof(Trap.Direction)))
            {
                var trap = Add<Trap>("Trap" + d, t, false);
                trap.spikeDirection = d;
                trap.brick = Go("Brick", trap.transform).transform;
                trap.brickSprite = trap.brick.gameObject.AddComponent<SpriteRenderer>();
                trap.spike = Add<Box>("Spike", trap.transform);
                trap.spike.size = new Vector2(0.16f, 0f);          // a blade: meets a hanging player, not the feet of one on the ledge
                trap.sprites = new List<SpriteRenderer> { trap.brickSprite, trap.spike.gameObject.AddComponent<SpriteRenderer>() };
                // The blood is a child of the spike, so it follows the spike wherever the spike is
                // moved.
                trap.blood = Go("Blood", trap.spike.transform);
            }

            // Each tuple gives the name suffix, the axis and a sign: Right and Up take +1, Left
            // and Down -1, and both the LaserShooter and the LaserShooterNew templates of that
            // suffix get the same axis and sign.
            foreach (var (d, axis, dir) in new[] { ("Right", Axes.Horizontal, 1), ("Left", Axes.Horizontal, -1), ("Up", Axes.Vertical, 1), ("Down", Axes.Vertical, -1) })
            {
                bool h = axis == Axes.Horizontal;
                // The trigger is 0.16 along the axis and 0.04 across it; a vertical shooter swaps
                // the two, so Up and Down get 0.04 by 0.16.
                var old = Hazard<LaserShooter>("LaserShooter" + d, t, h ? new Vector2(0.16f, 0.04f) : new Vector2(0.04f, 0.16f));
                old.axis = axis;
                old.direction = dir;
                old.collisionCheck = Add<Box>("CollisionCheck", old.transform);
                // The collision check is twice the trigger's long side (0.32) and only 0.02
                // across, following the same swap between the axes.
                old.collisionCheck.size = h ? new Vector2(0.32f, 0.02f) : new Vector2(0.02f, 0.32f);
                old.laser = Add<SpriteRenderer>("Beam", old.transform);
                old.sparks = Add<ParticleSystem>("Sparks", old.transform);
                old.trail = Add<ParticleSystem>("Trail", old.transform);
                old.flash = Add<ParticleSystem>("Flash", old.transform);
                old.lr1 = Add<LineRenderer>("Line1", old.transform);
                old.lr2 = Add<LineRenderer>("Line2", old.transform);

                var laser = Add<LaserShooterNew>("LaserShooterNew" + d, t, false);
                laser.gameObject.AddComponent<SpriteRenderer>();
                laser.axis = axis;
                laser.direction = dir;
                laser.flash = Add<ParticleSystem>("Flash", laser.transform);
                laser.hit = Add<ParticleSystem>("Hit", laser.transform);
                laser.line = Add<LineRenderer>("Line", laser.transform);
                laser.moveAlong = true;                                  // carried by a parent (the laser boss)
                laser.poolSize = 3;
            }

            // Added directly rather than through Hazard, so it has no trigger; its pool size is
            // set to 1 by hand.
            var boss = Add<LaserBoss>("LaserBoss", t, false);
            boss.gameObject.AddComponent<SpriteRenderer>();
            PixelBody(boss.gameObject, new Vector2(0.32f, 0.32f));
            boss.poolSize = 1;

            // The flame gets a 0.1 by 0.14 trigger from Hazard and a PathFollower, as the saw, the
            // drone and the circle beam do too.
            var flame = Hazard<Flame>("Flame", t, new Vector2(0.1f, 0.14f));
            flame.gameObject.AddComponent<PathFollower>();
            flame.glow = Add<SpriteRenderer>("Glow", flame.transform);
            flame.frames = Frames(3);

            // A platform burning underneath: each of its parts gets a copy of the flame (a trigger below it).
            var platform = Add<FlamingPlatform>("FlamingPlatform", t, false);
            platform.gameObject.AddComponent<SpriteRenderer>();
            platform.gameObject.AddComponent<BoxSpriteRenderer>().boxSprite = BoxSlices();
            PixelBody(platform.gameObject, new Vector2(0.16f, 0.16f));
            // The flame child is created with false and given a 0.14 by 0.1 trigger, slightly
            // narrower than the platform's 0.16 body.
            platform.flame = Add<FlamingPlatformFlame>("Flame", platform.transform, false);
            platform.flame.gameObject.AddComponent<Trigger>().size = new Vector2(0.14f, 0.1f);
            platform.flame.particles = new List<ParticleSystem> { Add<ParticleSystem>("Particles", platform.flame.transform) };
            platform.poolSize = 2;

            // Hazard made a 0.28 square trigger; it is switched to a circle with radius 0.14, half
            // that width, so the circle fits the same box.
            var saw = Hazard<BuzzSaw>("BuzzSaw", t, new Vector2(0.28f, 0.28f));
            saw.GetComponent<Trigger>().shape = Trigger.Shape.Circle;
            saw.GetComponent<Trigger>().radius = 0.14f;
            saw.gameObject.AddComponent<PathFollower>();
            saw.frames = Frames(2);
            saw.framesBlood = Frames(2);

            // One template for each ShootDirection value, named BulletShooter plus that value.
            foreach (BulletShooter.ShootDirection d in Enum.GetValues(typeof(BulletShooter.ShootDirection)))
            {
                var shooter = Add<BulletShooter>("BulletShooter" + d, t, false);
                shooter.gameObject.AddComponent<SpriteRenderer>();
                shooter.shootDirection = d;
                shooter.gameObject.AddComponent<PathFollower>();             // carried by a parent (the bomber's missile launcher)
                shooter.topSprite = Add<SpriteRenderer>("Top", shooter.transform);
                Clips(shooter.gameObject, ("BulletShooterIdle", 0.1f, null), ("BulletShooterShoot", 0.3f, null));
                shooter.poolSize = 2;
            }
            // The three pool templates already exist on lm: the H template is wide (0.08 by 0.04),
            // the V template tall (0.04 by 0.08) and the explosive one a 0.08 square; each gets a
            // renderer and two frames.
            foreach (var (bullet, size) in new[] { (lm.bulletPoolH.template, new Vector2(0.08f, 0.04f)), (lm.bulletPoolV.template, new Vector2(0.04f, 0.08f)), (lm.explosiveBulletPool.template, new Vector2(0.08f, 0.08f)) })
            {
                bullet.size = size;
                bullet.gameObject.AddComponent<SpriteRenderer>();
                bullet.frames = Frames(2);
            }
            // Only the explosive pool's template has explosive set; the H and V templates do not
            // set it.
            lm.explosiveBulletPool.template.explosive = true;
            lm.bulletImpactPool.template.gameObject.AddComponent<SpriteRenderer>();
            lm.bulletImpactPool.template.frames = Frames(3);

            // Explosives: a crate that blows up after being touched, a block the blast sends flying.
            var tnt = Add<TNT>("TNT", t, false);
            PixelBody(tnt.gameObject, new Vector2(0.16f, 0.16f));
            tnt.sprite = Add<SpriteRenderer>("Sprite", tnt.transform);
            tnt.hit = Add<SpriteRenderer>("Hit", tnt.transform);
            tnt.poolSize = 2;
            // Block is given BlockBody.Solid here and for the glow block, while the waterfall and
            // the electric blocks get BlockBody.None and a Trigger instead.
            var mine = Block<MineBlock>("MineBlock", t, BlockBody.Solid);
            mine.arrow = Add<SpriteRenderer>("Arrow", mine.transform).transform;

            var blob = Hazard<Trypoplasma>("Trypoplasma", t, new Vector2(0.12f, 0.12f));
            blob.sprite = Add<SpriteRenderer>("Sprite", blob.transform);
            // Front is a child of the Sprite child, not of the root, so it follows the sprite's
            // position.
            blob.spriteFront = Add<SpriteRenderer>("Front", blob.sprite.transform);
            blob.frames = Frames(2);
            blob.framesFront = Frames(2);
            blob.materialRegular = new Material();
            blob.materialAttached = new Material();
            blob.color1 = new Color(0.9f, 0.3f, 0.5f, 1f);
            blob.color2 = new Color(0.6f, 0.2f, 0.8f, 1f);
            // Overwrites the pool size of 2 that Hazard set, with 8 for this template.
            blob.poolSize = 8;

            var fall = Block<Waterfall>("Waterfall", t, BlockBody.None);
            fall.gameObject.AddComponent<Trigger>();
            // This Trigger is added without a size, unlike the ones Hazard creates; the two frames
            // are separate BoxSlices results.
            fall.frames = new List<BoxSprite> { BoxSlices(), BoxSlices() };

            // Added directly rather than through Hazard, so the seeker has a root renderer but no
            // trigger.
            var seeker = Add<HeatSeaker>("HeatSeaker", t, false);
            seeker.gameObject.AddComponent<SpriteRenderer>();
            seeker.flash = Add<SpriteRenderer>("Flash", seeker.transform);
            seeker.light = Go("Light", seeker.transform).transform;
            seeker.turnFrames = Frames(3);
            seeker.poolSize = 2;

            var drone = Hazard<SimpleDrone>("SimpleDrone", t, new Vector2(0.16f, 0.14f));
            drone.gameObject.AddComponent<PathFollower>();
            // The drone's own size field (0.2 by 0.16) is set apart from the 0.16 by 0.14 trigger
            // that Hazard gave it.
            drone.size = new Vector2(0.2f, 0.16f);
            drone.particles = Add<ParticleSystem>("Particles", drone.transform);
            drone.frames = new List<SimpleDrone.Frame>();
            // Four frames, each with its own new sprite; flipX is false for i 0 and 1 and true for
            // i 2 and 3.
            for (int i = 0; i < 4; i++) drone.frames.Add(new SimpleDrone.Frame { sprite = new Sprite(), flipX = i >= 2 });

            // A long, thin 0.36 by 0.04 trigger; its pool size is later cut from Hazard's 2 to 1.
            var worm = Hazard<Sandworm>("Sandworm", t, new Vector2(0.36f, 0.04f));
            worm.headSprite = Add<SpriteRenderer>("Head", worm.transform);
            worm.bodySprite = Add<SpriteRenderer>("Body", worm.transform);
            worm.dust = Go("Dust", worm.transform);
            worm.gameObject.AddComponent<ScriptActor>();                 // withdrawn by name from the bomber's script
            worm.poolSize = 1;

            // Electricity: blocks that switch on and off with the level's cycle, the boss room's barriers and rings.
            foreach (bool alt in new[] { false, true })
            {
                var block = Block<ElectricBlock>(alt ? "ElectricBlockAlt" : "ElectricBlock", t, BlockBody.None);
                block.gameObject.AddComponent<Trigger>();
                block.alt = alt;
                block.outline1 = Outline("Outline1", block.transform);
                block.outline2 = Outline("Outline2", block.transform);
                block.onSprite = Add<SpriteRenderer>("On", block.transform);
            }
            // Overwrites Hazard's pool size of 2 with 4; the trigger is a thin 0.08 by 0.64 strip.
            var blocker = Hazard<ElectricBlocker>("ElectricBlocker", t, new Vector2(0.08f, 0.64f));
            blocker.lr = Add<LineRenderer>("Line", blocker.transform);
            blocker.poolSize = 4;
            var ring = Hazard<CircleBeam>("CircleBeam", t, new Vector2(0.48f, 0.48f));
            ring.GetComponent<Trigger>().shape = Trigger.Shape.Circle;
            // The same radius, 0.24 (half the 0.48 box Hazard made), is written to both the
            // trigger and the beam component.
            ring.GetComponent<Trigger>().radius = ring.radius = 0.24f;
            ring.gameObject.AddComponent<PathFollower>();
            ring.container = Go("Points", ring.transform).transform;
            ring.pointCount = 8;
            ring.points = new List<Transform>();
            // The loop runs to pointCount, so the list holds exactly eight point children, all
            // under the Points container.
            for (int i = 0; i < ring.pointCount; i++) ring.points.Add(Go("Point", ring.container).transform);
            ring.lineRenderer = Add<LineRenderer>("Line", ring.transform);

            var glow = Block<GlowBlock>("GlowBlock", t, BlockBody.Solid);
            glow.flash = Add<SpriteRenderer>("Flash", glow.transform);
            glow.glow = Add<SpriteRenderer>("Glow", glow.transform);
            glow.boxSpriteOn = Add<BoxSpriteRenderer2>("On", glow.transform);
            // The slices go in through SetField by the field name "boxSprite", whereas the flaming
            // platform's BoxSpriteRenderer has its boxSprite assigned directly.
            SetField(glow.boxSpriteOn, "boxSprite", BoxSlices());
        }

        // A hazard template: its trigger (the area it hurts in) and its sprite on the root.
        static T Hazard<T>(string name, Transform parent, Vector2 size) where T : EntityBase
        {
            var hazard = Add<T>(name, parent, false);
            hazard.gameObject.AddComponent<Trigger>().size = size;
            hazard.gameObject.AddComponent<SpriteRenderer>();
            hazard.poolSize = 2;
            return hazard;
        }

        /// <summary>
        /// Each electric block gets two of these, Outline1 and Outline2, each with a LineRenderer
        /// on its own object and a segment size of 0.04.
        /// </summary>
        static ElectricOutline Outline(string name, Transform parent)
        {
            var outline = Add<ElectricOutline>(name, parent);
            outline.line = outline.gameObject.AddComponent<LineRenderer>();
            outline.segmentSize = 0.04f;
            return outline;
        }

        /// <summary>
        /// Returns a new list of n new Sprite objects, one for each i, so Frames(3) gives three
        /// separate sprites and Frames(0) an empty list.
        /// </summary>
        static List<Sprite> Frames(int n)
        {
            var frames = new List<Sprite>();
            for (int i = 0; i < n; i++) frames.Add(new Sprite());
            return frames;
        }
    }
}
