// The block entity templates (J9): moving, conveyor, crumbling, falling, notice and shoot blocks, target shapes,
// deflectors, springs, jump-through tiles, rails and teleporters. Children of LevelManager, named after their
// entities in the level project; a template whose code takes its direction from the prefab comes once per direction.
using System;
using System.Collections.Generic;
using Miremex;
using TELMEVIO;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the block templates under the LevelManager's transform. Block gives each
        /// box-sprite block its renderer, outline, pool size and chosen body, and the rest are
        /// assembled by hand below.
        /// </summary>
        static void BlockEntities(LevelManager lm)
        {
            var t = lm.transform;
            Block<MovingBlock>("MovingBlock", t, BlockBody.Solid).useLight = true;
            // Jump-through tiles get a solid body whose _edgeMode field is set to Top through
            // SetField.
            SetField(Block<JumpThroughTile>("JumpThroughTile", t, BlockBody.Solid).GetComponent<Body>(), "_edgeMode", Body.EdgeModes.Top);
            Block<Chapter6Rail>("Chapter6Rail", t, BlockBody.None);
            var thwompRail = Block<ThwompRail>("ThwompRail", t, BlockBody.None);
            // Four blank materials fill the rail's theme slots.
            thwompRail.regular = new Material();
            thwompRail.powerRoom = new Material();
            thwompRail.theme3 = new Material();
            thwompRail.theme3b = new Material();

            // One belt template per Direction value, named ConveyorBelt followed by the value's
            // name. Each belt gets three blank box-sprite frames.
            foreach (ConveyorBelt.Direction d in Enum.GetValues(typeof(ConveyorBelt.Direction)))
            {
                var belt = Block<ConveyorBelt>("ConveyorBelt" + d, t, BlockBody.Solid);
                belt.direction = d;
                belt.frames = new List<BoxSprite> { BoxSlices(), BoxSlices(), BoxSlices() };
            }

            // Crumbling and falling blocks use wrecking bodies. The crumbling block adds a fog
            // particle child, and the falling block adds a hit sprite and an underlay sprite.
            var crumbling = Block<CrumblingBlock>("CrumblingBlock", t, BlockBody.Wrecking);
            crumbling.fog = Add<ParticleSystem>("Fog", crumbling.transform);

            var falling = Block<FallingBlock>("FallingBlock", t, BlockBody.Wrecking);
            falling.hit = Add<SpriteRenderer>("Hit", falling.transform);
            falling.underlaySprite = new Sprite();

            // Notice blocks also come once per direction. Each has a face renderer, three blank
            // face states, two materials, a hit sprite and a light built from the level's lighting
            // manager.
            foreach (NoticeBlock.Direction d in Enum.GetValues(typeof(NoticeBlock.Direction)))
            {
                var notice = Block<NoticeBlock>("NoticeBlock" + d, t, BlockBody.Solid);
                notice.direction = d;
                notice.face = Add<SpriteRenderer>("Face", notice.transform);
                notice.faceIdle = new Sprite();
                notice.faceNoticed = new Sprite();
                notice.faceMoveBack = new Sprite();
                notice.materialNormal = new Material();
                notice.materialEvil = new Material();
                notice.hit = Add<SpriteRenderer>("Hit", notice.transform);
                notice.lightSource = GameLight(notice.transform, lm.lightingManager);
            }

            // Shoot boxes come one per direction with a wrecking body. Their arrow child links
            // back to its box and holds left and right sprites plus alternates.
            foreach (ShootBox.Direction d in Enum.GetValues(typeof(ShootBox.Direction)))
            {
                var shoot = Block<ShootBox>("ShootBox" + d, t, BlockBody.Wrecking);
                shoot.direction = d;
                shoot.hit = Add<SpriteRenderer>("Hit", shoot.transform);
                var arrow = shoot.arrow = Add<ShootBoxArrow>("Arrow", shoot.transform);
                arrow.shootBox = shoot;
                arrow.arrowLeft = Add<SpriteRenderer>("Left", arrow.transform);
                arrow.arrowLeftAlt = Add<SpriteRenderer>("LeftAlt", arrow.transform);
                arrow.arrowRight = Add<SpriteRenderer>("Right", arrow.transform);
                arrow.arrowRightAlt = Add<SpriteRenderer>("RightAlt", arrow.transform);
                arrow.color = Color.white;
                // The arrow tint while moving is orange (1, 0.6, 0.2).
                arrow.colorMoving = new Color(1f, 0.6f, 0.2f, 1f);
            }

            // Target shapes take a plain Box area rather than a solid body.
            var target = Block<TargetShape>("TargetShape", t, BlockBody.Box);
            target.glow = Add<SpriteRenderer>("Glow", target.transform);
            target.fullGlow = Add<SpriteRenderer>("FullGlow", target.transform);

            // A deflector turns lasers by its open sides (its body) and, given a path, slides along it when touched.
            foreach (int v in new[] { 1, -1 })
            foreach (int h in new[] { -1, 1 })
            {
                // The loops make four deflectors, Up before Down and Left before Right:
                // DeflectorUpLeft, DeflectorUpRight, DeflectorDownLeft, DeflectorDownRight.
                var deflector = Add<Deflector>("Deflector" + (v > 0 ? "Up" : "Down") + (h < 0 ? "Left" : "Right"), t, false);
                // The body is one cell square and carries both directions, each +1 or -1.
                var body = PixelBody<DeflectingBody>(deflector.gameObject, new Vector2(0.16f, 0.16f));
                body.deflector = deflector;
                body.verticalDirection = v;
                body.horizontalDirection = h;
                deflector.sprite = Add<SpriteRenderer>("Sprite", deflector.transform);
                deflector.hit = Add<SpriteRenderer>("Hit", deflector.transform);
                deflector.onSprite = Add<SpriteRenderer>("On", deflector.transform);
                deflector.poolSize = 2;
            }

            var spring = Add<SpringUp>("SpringUp", t, false);
            // The spring's trigger covers one 0.16 cell, and its sprite gets an Idle clip of 0.1
            // and a Spring clip of 0.25.
            spring.gameObject.AddComponent<Triggered.Trigger>().size = new Vector2(0.16f, 0.16f);
            spring.sprite = Add<SpriteRenderer>("Sprite", spring.transform);
            spring.animator = Clips(spring.sprite.gameObject, ("Idle", 0.1f, null), ("Spring", 0.25f, null));
            spring.dust = Add<ParticleSystem>("Dust", spring.transform);
            spring.poolSize = 2;

            // Background rails: the line is a child turned along the rail, the connectors sit at its ends.
            foreach (BackgroundRail.Mode m in Enum.GetValues(typeof(BackgroundRail.Mode)))
            {
                var rail = Add<BackgroundRail>("BackgroundRail" + m, t, false);
                rail.mode = m;
                // Rails sort to the back and draw their line sprite tiled.
                rail.sortedBack = true;
                rail.poolSize = 2;
                rail.sprite = Add<SpriteRenderer>("Line", rail.transform);
                rail.sprite.drawMode = SpriteDrawMode.Tiled;
                // The angle is indexed by mode value, so modes 0 to 3 get 0, 90, 45 and -45
                // degrees. Mode can have at most four values.
                rail.sprite.transform.localEulerAngles = new Vector3(0f, 0f, new[] { 0f, 90f, 45f, -45f }[(int)m]);
                rail.connector1 = Add<SpriteRenderer>("Connector1", rail.transform);
                rail.connector2 = Add<SpriteRenderer>("Connector2", rail.transform);
            }

            var tele = Add<Teleporter>("Teleporter", t, false);
            // The teleporter trigger is one cell wide and two cells tall (0.16 × 0.32).
            tele.gameObject.AddComponent<Triggered.Trigger>().size = new Vector2(0.16f, 0.32f);
            tele.sprite = tele.gameObject.AddComponent<SpriteRenderer>();
            tele.glow = Add<SpriteRenderer>("Glow", tele.transform);
            // The exit is a child named Target with its own sprite and glow.
            tele.target = Go("Target", tele.transform).transform;
            tele.targetSprite = tele.target.gameObject.AddComponent<SpriteRenderer>();
            tele.targetGlow = Add<SpriteRenderer>("Glow", tele.target);
            // Four entry and four exit frames, three materials and three glow colours, all with
            // blank sprites and materials.
            tele.frames = new List<Sprite> { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
            tele.framesExit = new List<Sprite> { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
            tele.materials = new List<Material> { new Material(), new Material(), new Material() };
            tele.glowColors = new List<Color> { Color.cyan, Color.magenta, Color.green };
            // Every template built here has a pool size of 2, set by Block for box-sprite blocks
            // and directly for the rest.
            tele.poolSize = 2;
        }

        /// <summary>
        /// The collision kind Block adds, chosen per template.
        /// </summary>
        enum BlockBody { None, Box, Solid, Wrecking }

        // A box-sprite block (BoxEntity2): the 9-slice renderer, an outline for the invincibility pass-through and
        // its collision: none (scenery), a plain box (an area), a solid body, or a wrecking one (it breaks glass).
        static T Block<T>(string name, Transform parent, BlockBody kind) where T : BoxEntity2
        {
            // BoxSpriteRenderer2's boxSprite field is filled through SetField with nine blank
            // slices. None adds no collider at all.
            var block = Add<T>(name, parent, false);
            var g = block.gameObject;
            SetField(g.AddComponent<BoxSpriteRenderer2>(), "boxSprite", BoxSlices());
            block.outlineSprite = new Sprite();
            block.poolSize = 2;
            // Box adds a Box component. Solid and Wrecking add one-cell (0.16) pixel bodies, the
            // plain kind or a WreckingBody.
            if (kind == BlockBody.Box) g.AddComponent<Box>();
            else if (kind == BlockBody.Solid) PixelBody(g, Vector2.one * 0.16f);
            else if (kind == BlockBody.Wrecking) PixelBody<WreckingBody>(g, Vector2.one * 0.16f);
            return block;
        }

        // A 9-slice box sprite of blank slices.
        static BoxSprite BoxSlices() => new BoxSprite { sprites = Frames(9) };
    }
}
