// The special blocks of the Game scene (J9): slime, bubbles, hatch, glass, fake ceiling, monster door, breaker box,
// placeholders, lanterns, temporary platforms, plain boxes and the attachments (Decoration, SpriteDrifter) that ride
// on their entities. Templates are children of LevelManager, named after their entities in the level project.
using System.Collections.Generic;
using Miremex;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds each special template under the level manager and wires its parts into the
        /// entity's fields; the effect children (sprites, outlines, particles) are separate child
        /// objects so each has its own transform under the entity.
        /// </summary>
        static void SpecialEntities(LevelManager lm)
        {
            var t = lm.transform;
            // The slime blob uses a 0.32 square trigger, twice the 0.16 used by the bubble and by
            // the box entities' bodies.
            var slime = SpecialTouch<SlimeBlob>("SlimeBlob", t, new Vector2(0.32f, 0.32f));
            slime.sprite = Add<SpriteRenderer>("Sprite", slime.transform);
            slime.outline = Add<SpriteRenderer>("Outline", slime.transform);
            slime.particles = Add<ParticleSystem>("Particles", slime.transform);
            slime.frames = Frames(4);

            var bubble = SpecialTouch<DirectionalBubble>("DirectionalBubble", t, new Vector2(0.16f, 0.16f));
            bubble.sprite = bubble.gameObject.AddComponent<SpriteRenderer>();
            // The template's direction starts with both axes positive.
            bubble.direction = new Vector2Int(1, 1);

            // Built directly rather than through SpecialTouch, so the hatch gets a solid 0.64 ×
            // 0.16 body instead of a trigger, plus a ScriptActor.
            var hatch = Add<Hatch>("Hatch", t, false);
            PixelBody(hatch.gameObject, new Vector2(0.64f, 0.16f));
            hatch.gameObject.AddComponent<ScriptActor>();
            // The out parameters write each board's two end points straight into the hatch's
            // ls1p1/ls1p2 and ls2p1/ls2p2 fields.
            hatch.board1 = HatchBoard(hatch.transform, out hatch.ls1p1, out hatch.ls1p2);
            hatch.board2 = HatchBoard(hatch.transform, out hatch.ls2p1, out hatch.ls2p2);
            hatch.poolSize = 1;

            // The BoxEntityDefault constraint on SpecialBox means GlassDoor gets the same 0.16
            // body and 9-slice box as the plain box entity.
            var glass = SpecialBox<GlassDoor>("GlassDoor", t);
            glass.shineHorizontal = new Sprite();
            glass.shineVertical = new Sprite();
            glass.particles = Add<ParticleSystem>("Particles", glass.transform);
            // ParticlesB and ParticlesC are children of the first particle system, not of the
            // door, so they move with it.
            glass.particlesB = Add<ParticleSystem>("ParticlesB", glass.particles.transform);
            glass.particlesC = Add<ParticleSystem>("ParticlesC", glass.particles.transform);

            var ball = SpecialTouch<GlassBall>("GlassBall", t, new Vector2(0.12f, 0.12f));
            ball.sprite = ball.gameObject.AddComponent<SpriteRenderer>();
            ball.blood = Add<SpriteRenderer>("Blood", ball.transform);
            ball.sprites = Frames(4);
            ball.bloodSprites = Frames(4);
            ball.particles = Go("Particles", ball.transform);
            ball.poolSize = 12;

            // The ceiling of the mine boss' room: a row of parts that fall when the boss breaks through.
            var ceiling = Add<FakeCeiling>("FakeCeiling", t, false);
            // Places twelve parts 0.32 apart, centred on the ceiling: i = 0 gives x = -5.5 × 0.32
            // = -1.76, and i = 11 gives +1.76.
            for (int i = 0; i < 12; i++)
            {
                var part = Add<FakeCeilingPart>("Part", ceiling.transform);
                part.gameObject.AddComponent<SpriteRenderer>();
                part.transform.localPosition = new Vector3((i - 5.5f) * 0.32f, 0f);
            }
            ceiling.poolSize = 1;

            // Uses the same box setup as GlassDoor, with two pooled copies.
            SpecialBox<MonsterDoor>("MonsterDoor", t).poolSize = 2;

            // A solid 0.16 × 0.32 body with two four-frame sets, one in frames and one in
            // framesBroken.
            var breaker = Add<BreakerBox>("BreakerBox", t, false);
            PixelBody(breaker.gameObject, new Vector2(0.16f, 0.32f));
            breaker.sprite = breaker.gameObject.AddComponent<SpriteRenderer>();
            breaker.frames = Frames(4);
            breaker.framesBroken = Frames(4);
            breaker.particles = Add<ParticleSystem>("Particles", breaker.transform);

            var placeholder = Add<Placeholder>("Placeholder", t, false);
            PixelBody(placeholder.gameObject, new Vector2(0.16f, 0.16f));
            placeholder.gameObject.AddComponent<ScriptActor>();
            placeholder.poolSize = 2;

            var lantern = Add<Lantern>("Lantern", t, false);
            // The chained assignment stores the pendulum both in lantern.pendulum and in the local
            // used below.
            var pendulum = lantern.pendulum = Add<Pendulum>("Pendulum", lantern.transform);
            pendulum.pivot = Go("Pivot", pendulum.transform).transform;
            pendulum.segmentLength = 0.08f;
            pendulum.width = 0.02f;
            pendulum.meshFilter = pendulum.gameObject.AddComponent<MeshFilter>();
            pendulum.meshRenderer = pendulum.gameObject.AddComponent<MeshRenderer>();
            // One renderer serves as pendulum.lantern and lantern.sprite; it is a child of the
            // pendulum, and the half-transparent glow is a child of that renderer.
            pendulum.lantern = lantern.sprite = Add<SpriteRenderer>("Lantern", pendulum.transform);
            pendulum.glow = Add<SpriteRenderer>("Glow", pendulum.lantern.transform);
            pendulum.glow.color = new Color(1f, 1f, 1f, 0.5f);
            lantern.particles = Add<ParticleSystem>("Particles", lantern.transform);
            lantern.gameObject.AddComponent<Decoration>();

            // TemporaryPlatform takes the SpecialBox2 setup but, unlike the two boxes below, gets
            // no Decoration attachment.
            SpecialBox2<TemporaryPlatform>("TemporaryPlatform", t);
            SpecialBox<BoxEntityDefault>("BoxEntity", t).gameObject.AddComponent<Decoration>();
            SpecialBox2<BoxEntity2>("BoxEntity2", t).gameObject.AddComponent<Decoration>();

            // The Decoration template is a bare EntityBase, and its animation comes from the
            // Decoration component: four frames at 8 fps span half a second.
            var decoration = Add<EntityBase>("Decoration", t, false);
            decoration.sprite = decoration.gameObject.AddComponent<SpriteRenderer>();
            var attachment = decoration.gameObject.AddComponent<Decoration>();
            attachment.frames = Frames(4);
            attachment.fps = 8f;

            var drifter = Add<EntityBase>("SpriteDrifter", t, false);
            // A single child renderer is assigned both to the SpriteDrifter's sprite and to the
            // entity's own sprite field.
            drifter.gameObject.AddComponent<SpriteDrifter>().sprite = drifter.sprite = Add<SpriteRenderer>("Sprite", drifter.transform);
        }

        // A touch-activated entity: a trigger of the given size (also its box).
        static T SpecialTouch<T>(string name, Transform parent, Vector2 size) where T : EntityBase
        {
            // The entity's size comes only from the trigger; no body is added here.
            var e = Add<T>(name, parent, false);
            e.gameObject.AddComponent<Triggered.Trigger>().size = size;
            return e;
        }

        // One board of the hatch with the two ends of its light-blocking surface.
        static Transform HatchBoard(Transform hatch, out Transform p1, out Transform p2)
        {
            // The board is a SpriteRenderer child of the hatch; only its transform is returned.
            var board = Add<SpriteRenderer>("Board", hatch).transform;
            p1 = Go("P1", board).transform;
            // P1 and P2 sit at -0.16 and +0.16, so the two ends are 0.32 apart and centred on the
            // board.
            p1.localPosition = new Vector3(-0.16f, 0f);
            p2 = Go("P2", board).transform;
            p2.localPosition = new Vector3(0.16f, 0f);
            return board;
        }

        // A solid box drawn by BoxSpriteRenderer from 9 slices (BoxEntity<T>: the sprite is hidden, the parts show).
        static T SpecialBox<T>(string name, Transform parent) where T : BoxEntityDefault
        {
            // Every box made here gets a 0.16 square body and useLight set to true.
            var e = Add<T>(name, parent, false);
            PixelBody(e.gameObject, new Vector2(0.16f, 0.16f));
            // A plain SpriteRenderer is added alongside the BoxSpriteRenderer; SpecialBox2 does
            // not add one.
            e.gameObject.AddComponent<SpriteRenderer>();
            e.gameObject.AddComponent<BoxSpriteRenderer>().boxSprite = BoxSlices();
            e.useLight = true;
            return e;
        }

        // The same with BoxSpriteRenderer2 and the outline shown while the box gives way to an invincible player.
        static T SpecialBox2<T>(string name, Transform parent) where T : BoxEntity2
        {
            var e = Add<T>(name, parent, false);
            PixelBody(e.gameObject, new Vector2(0.16f, 0.16f));
            // Here boxSprite is set through SetField by its name, not by direct assignment as in
            // SpecialBox.
            SetField(e.gameObject.AddComponent<BoxSpriteRenderer2>(), "boxSprite", BoxSlices());
            e.outlineSprite = new Sprite();
            e.useLight = true;
            return e;
        }
    }
}
