// The story entity templates (J12, J13): the cutscene actors the level scripts speak to, show and hide (GiantHead
// with its eyes, DadStanding, DadGlitch, Unicorn, Bed), the script and tutorial triggers, and the cat level's playable
// cat and small spider. Children of LevelManager, named after their entities in the level project; an actor's script
// name is its entity's name in the map. StoryUi adds the story popups to the canvas.
using Miremex;
using TELMEVIO;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void StoryEntities(LevelManager lm)
        {
            var t = lm.transform;
            var head = StoryActor<GiantHead>("GiantHead", t, 0.5f);
            head.material = new Material();
            head.eyes = Add<Eyes>("Eyes", head.transform);
            head.eyes.leftPupil = Add<SpriteRenderer>("LeftPupil", head.eyes.transform);
            head.eyes.rightPupil = Add<SpriteRenderer>("RightPupil", head.eyes.transform);

            var dad = StoryActor<DadStanding>("DadStanding", t, 0.4f);
            dad.animator = Clips(dad.gameObject, ("DadStanding", 1f, null), ("DadStandingHug", 1f, null), ("DadSpooked", 0.5f, null));
            dad.blood = Go("Blood", dad.transform);
            StoryActor<DadGlitch>("DadGlitch", t, 0.4f).material = new Material();
            var unicorn = StoryActor<Unicorn>("Unicorn", t, 0.3f);
            unicorn.material = new Material();
            Clips(unicorn.gameObject, ("Sparkles", 1f, null), ("SparklesTurn", 0.3f, null));

            // The bed: a low solid the player lands on, with the trigger above it that tells the player so.
            var bed = Add<Bed>("Bed", t, false);
            bed.sprite = bed.gameObject.AddComponent<SpriteRenderer>();
            PixelBody(bed.gameObject, new Vector2(0.48f, 0.08f)).offset = new Vector2(0f, -0.04f);
            bed.normal = new Sprite();
            bed.lower = new Sprite();
            bed.board = Go("Board", bed.transform);
            bed.bedTrigger = Add<Triggered.Trigger>("Top", bed.transform);
            bed.bedTrigger.size = new Vector2(0.48f, 0.16f);
            bed.bedTrigger.offset = new Vector2(0f, 0.08f);
            bed.poolSize = 1;

            StoryTrigger<ScriptTrigger>("ScriptTrigger", t).poolSize = 4;
            StoryTrigger<ClimbTutorialTrigger>("ClimbTutorialTrigger", t);
            StoryTrigger<ZigZagTutorialTrigger>("ZigZagTutorialTrigger", t);

            // The cat level: a cat played from the keys (a PlatformActor as an entity) and the spider it hunts.
            var kitty = StoryActor<EntityBase>("PlayableCat", t, 0.25f);
            var cat = kitty.gameObject.AddComponent<PlayableCatController>();
            PixelBody(cat.gameObject, new Vector2(0.16f, 0.16f), Body.Types.Actor).offset = new Vector2(0f, 0.08f);
            cat.gravity = lm.player.gravity;
            cat.terminalVelocity = lm.player.terminalVelocity;
            cat.normalHeight = cat.crouchingHeight = 0.16f;
            cat.walkSpeed = 0.02f;
            cat.attackBox = PlayerCheck("Attack", cat.transform, new Vector2(0.1f, 0.08f), new Vector2(0.12f, 0.12f));
            Clips(cat.gameObject, ("CatIdle", 1f, null), ("CatWalk", 0.5f, null), ("CatJump", 0.3f, null), ("CatFall", 0.3f, null),
                ("CatSleep", 1f, null), ("CatMaul", 0.4f, null));

            var spider = Add<SmallSpider>("SmallSpider", t, false);
            spider.sprite = spider.gameObject.AddComponent<SpriteRenderer>();
            spider.gameObject.AddComponent<ScriptActor>();
            spider.placeholder = Go("Placeholder", spider.transform);
            spider.hitBox = PlayerCheck("HitBox", spider.transform, new Vector2(0f, 0.06f), new Vector2(0.16f, 0.12f));
            spider.animator = Clips(spider.gameObject,
                ("SmallSpiderEnter", 1f, new[] { Event(0f, "TriggerFootsteps"), Event(0.8f, "StopFootsteps"), Event(1f, "TriggerDangerMusic") }),
                ("SmallSpiderIdle", 1f, null), ("SmallSpiderStartle", 0.5f, null), ("SmallSpiderStartleIdle", 1f, null), ("SmallSpiderDeath", 0.5f, null));
            spider.poolSize = 1;
        }

        // An actor of the scripts: sprite, script actor (named by the map) and the bubble's place above it.
        static T StoryActor<T>(string name, Transform parent, float bubbleHeight) where T : EntityBase
        {
            var e = Add<T>(name, parent, false);
            e.sprite = e.gameObject.AddComponent<SpriteRenderer>();
            e.gameObject.AddComponent<ScriptActor>().dialogOffset = new Vector2(0f, bubbleHeight);
            e.poolSize = 1;
            return e;
        }

        // A trigger entity, sized by its map entity.
        static T StoryTrigger<T>(string name, Transform parent) where T : EntityBase
        {
            var e = Add<T>(name, parent, false);
            e.gameObject.AddComponent<Triggered.Trigger>();
            e.poolSize = 2;
            return e;
        }

        // The story popups of the Game canvas: the hug, and the climb and zig-zag instruction bubbles. Built before the
        // canvas' own instruction widget, so that one stays InstructionWidget.instance.
        static void StoryUi(Transform c)
        {
            var hug = AddUi<Hug>("Hug", c);
            hug.canvasGroup = hug.gameObject.AddComponent<CanvasGroup>();
            hug.instructions = InstructionsUi(hug.transform);
            var climb = AddUi<ClimbInstructions>("ClimbInstructions", c);
            climb.bubble = climb.GetComponent<RectTransform>();
            climb.label = Label("Label", climb.transform, "climb_instructions");
            climb.scaleCurve = new AnimationCurve(new Vector2(0f, 0f), new Vector2(1f, 1f));
            var zigzag = AddUi<ZigZagInstructions>("ZigZagInstructions", c);
            zigzag.bubble = zigzag.GetComponent<RectTransform>();
            zigzag.label = Label("Label", zigzag.transform, "zigzag_instructions");
            zigzag.scaleCurve = climb.scaleCurve;
        }
    }
}
