/*
 * Creates one FMOD event instance per named sound effect at startup and keeps them in public
 * static fields, so gameplay and UI code start a shared instance instead of creating one per play.
 * Init runs from both the static constructor and a Unity load-time hook, and a flag turns the
 * second call into a no-op. Init first builds a persistent FMODSoundHelper object, which lets
 * callers queue a start for a later frame and cancel it before it happens. Play maps UI button
 * values to instances. The string constants keep event paths that this class mostly does not load
 * itself.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

// Alternative to SFX class, as we need to set event parameters in some cases.
public static class FmodSoundPlayer
{
    // Sucker
    public static EventInstance jump;
    /// <summary>
    /// Each of these fields holds the default EventInstance value until Init assigns it; the static
    /// constructor makes that happen before any field is read.
    /// </summary>
    public static EventInstance spikeJump;
    public static EventInstance doubleJump;
    public static EventInstance land;
    public static EventInstance footsteps;
    public static EventInstance dash;
    public static EventInstance death;
    public static EventInstance deathAlt;
    public static EventInstance electrocuted;
    public static EventInstance hangLedge;
    public static EventInstance climbOverLedge;
    public static EventInstance railHangStart;
    public static EventInstance railHangMove;
    public static EventInstance wallGlide;
    public static EventInstance fireball;
    public static EventInstance wallJump;
    public static EventInstance megaWallJump;
    
    public static EventInstance landBed;
    public static EventInstance fallDeath;
    public static EventInstance cornerBoost;
    public static EventInstance appleBite;

    // Entities
    public static EventInstance spring;

    /// <summary>
    /// Only the event path is kept for this and the other string constants; no instance is created
    /// for them here, except EXPLOSION, which Init also loads into explosion.
    /// </summary>
    public const string FALLING_BLOCK = "event:/SFX/Entities/FallingBlock";
    public static EventInstance collect;
    public static EventInstance shatter;
    public static EventInstance shatterLoop;

    public const string DRONE_DESTROY = "event:/SFX/Entities/DroneDestroy";
    public const string EXPLOSION = "event:/SFX/Entities/Explosion";
    public static EventInstance explosion;

    public const string THWOMP = "event:/SFX/Entities/Thwomp";
    public const string DIRECTIONALBLOCK = "event:/SFX/Entities/DirectionalBlock";
    public const string DIRECTIONALBLOCK_IMPACT = "event:/SFX/Entities/DirectionalBlockImpact";
    public const string DIRECTIONALBLOCK_HIT = "event:/SFX/Entities/DirectionalBlockHit";
    public const string SLIME = "event:/SFX/Entities/Slime";
    public const string HEATBLOCK = "event:/SFX/Entities/HeatBlock";
    public static EventInstance breakerBoxBreak;
    public static EventInstance breakerBoxBounce;
    public static EventInstance electricityOn;
    public static EventInstance laser;
    /// <summary>
    /// Nothing in this class reads or sets this flag, so it stays false until other code changes
    /// it.
    /// </summary>
    public static bool laserPlaying;
    public static EventInstance hatchOpen;
    public static EventInstance droneDoorOpen;
    public static EventInstance moveZone;
    public static EventInstance movingBlock;

    public static EventInstance barrel;
    public static EventInstance waterfall;

    public static EventInstance shooter;

    public static EventInstance mineBossCeiling;
    public static EventInstance mineBossRumble;
    public static EventInstance mineBossSideImpact;
    public static EventInstance mineBossFallen;
    public static EventInstance mineBossMissile;
    public static EventInstance mineBossSwitchSides;
    public static EventInstance mineBossLidClose;

    public static EventInstance sandwormSmall;
    public static EventInstance sandwormAppear;
    public static EventInstance sandwormAppearQuick;
    public static EventInstance sandwormRespawn;
    public static EventInstance sandwormDisappear;
    public static EventInstance sandwormLoop;
    public static EventInstance bulletImpact;
    public static EventInstance bulletHitSandworm;

    public static EventInstance smallSpiderBreak;

    public static EventInstance unicornAppear;
    public static EventInstance unicornDisappear;

    public static EventInstance dadGlitch;
    public static EventInstance headAppear;
    public static EventInstance headDisappear;
    public static EventInstance smallSpiderWalking;

    // Spider boss
    public static EventInstance spiderLegsAppear;
    public static EventInstance spiderFrontLegLeft;
    public static EventInstance spiderFrontLegRight;
    public static EventInstance spiderBackLegLeft;
    public static EventInstance spiderBackLegRight;
    public static EventInstance spiderSingleBladeAttack;
    public static EventInstance spiderDualBladeAttack;
    public static EventInstance spiderLaserSweep1;
    public static EventInstance spiderLaserSweep2;
    public static EventInstance spiderLaserSweep3;
    public static EventInstance spiderDeath;
    public static EventInstance spiderDeathFlash;
    public static EventInstance spiderBlueOrbAppears;
    public static EventInstance spiderHitPowerCell;
    public static EventInstance spiderJumpUp;
    public static EventInstance spiderFallDown;
    public static EventInstance spiderShakeFree;
    public static EventInstance spiderLegWallLeft;
    public static EventInstance spiderLegWallRight;
    public static EventInstance spiderPreSingleBladeAttack;
    public static EventInstance spiderPreDualBladeAttack;
    public static EventInstance spiderPreLaserSweep1;
    public static EventInstance spiderPreLaserSweep2;
    public static EventInstance spiderPreLaserSweep3;


    // Head Boss
    public static EventInstance headEyesCharge;
    public static EventInstance headEyesShoot;
    public static EventInstance headEyesHit;
    public static EventInstance headFall;
    public static EventInstance headRevive;
    public static EventInstance headBlueOrbUp;

    public static EventInstance cutsceneLaserAppear;
    public static EventInstance cutsceneBlockAppear;

    public static EventInstance deflectorActivateAndMove;
    public static EventInstance mineBlockBreaking;
    public static EventInstance heatSeekerActivated;

    public static EventInstance teleporter;

    // UI
    public static EventInstance buttonClick;
    public static EventInstance dialogClick;
    public static EventInstance dialogAppear;
    public static EventInstance startGame;
    public static EventInstance backButton;

    public static EventInstance toggle;
    public static EventInstance volumeUp;
    public static EventInstance volumeDown;
    public static EventInstance selection;
    public static EventInstance chapterSelection;
    public static EventInstance click1;
    public static EventInstance click2;
    public static EventInstance click3;
    public static EventInstance click4;
    public static EventInstance pause;
    public static EventInstance unpause;
    public static EventInstance chapterComplete;
    public static EventInstance popupAppear;
    public static EventInstance goal;
    public static EventInstance transition;

    // Other
    public static EventInstance meow;
    public static EventInstance purr;
    public static EventInstance dadSnoring;
    public static EventInstance josieSnoring;
    public static EventInstance catWalk;
    public static EventInstance catJump;
    public static EventInstance catLand;
    public static EventInstance catAttack;
    public static EventInstance mysteriousVoice;

    /// <summary>
    /// Queues the instance on the helper instead of starting it, so the start happens in a later
    /// frame; FMODSoundHelper.Update decides how many. The static constructor has run Init, and so
    /// created the helper, before this body executes.
    /// </summary>
    public static void PlayEndOFFrame(EventInstance eventInstance)
    {
        helper.Add(eventInstance);
    }
    /// <summary>
    /// Drops the first queued entry equal to the instance if it has not started yet; once Update
    /// has started it, this has no effect and the sound keeps playing.
    /// </summary>
    public static void CancelEndOfFrame(EventInstance eventInstance)
    {
        helper.Cancel(eventInstance);
    }

    /// <summary>
    /// Any first use of a static member runs Init through this constructor, so the fields are
    /// filled even if the load-time hook has not fired yet; the initialized flag makes the other
    /// call return at once.
    /// </summary>
    static FmodSoundPlayer()
    {
        Init();
    }

    // UI specific, because they have Select and Back
    public enum ButtonSounds
    {
        None,
        Click,
        Toggle,
        Click1,
        Click2,
        Click3,
        Click4,
        Back,

    }
    // Use this to play UI sound. Should be played on same frame for all of the listed ones
    public static void Play(ButtonSounds buttonSound)
    {
        switch (buttonSound) {
            case ButtonSounds.Click:
                buttonClick.start();
                break;
            case ButtonSounds.Toggle:
                toggle.start();
                break;

            case ButtonSounds.Click1:
                click1.start();
                break;
            case ButtonSounds.Click2:
                click2.start();
                break;
            case ButtonSounds.Click3:
                click3.start();
                break;
            case ButtonSounds.Click4:
                click4.start();
                break;
            case ButtonSounds.Back:
                PlayBackSound();
                break;
        }
    }

    /// <summary>
    /// Logs only when running inside the editor, then starts the shared back instance, so
    /// Play(ButtonSounds.Back) and direct calls behave the same.
    /// </summary>
    public static void PlayBackSound()
    {
        if(Application.isEditor)
            Debug.Log("SFX:: back");
        backButton.start();
    }

    private static bool initialized;

    /// <summary>
    /// Unity calls this once at startup; together with the static constructor it can be reached
    /// twice, which is why it begins with the initialized check.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        if (initialized)
            return;

        // The helper is created before any sound so PlayEndOFFrame works as soon as Init returns;
        // DontDestroyOnLoad keeps it, and its pending queue, alive across scene loads.
        helper = new GameObject("SoundHelper").AddComponent<FMODSoundHelper>();
        Object.DontDestroyOnLoad(helper);

        // Each field gets one instance created here and reused for every play, so a sound started
        // again while still playing uses that same instance rather than layering a second copy.
        jump = LoadSound("event:/SFX/Player/Jump");
        spikeJump = LoadSound("event:/SFX/Player/SpikeJump");
        doubleJump = LoadSound("event:/SFX/Player/DoubleJump");
        land = LoadSound("event:/SFX/Player/Land");
        footsteps = LoadSound("event:/SFX/Player/Footsteps");
        dash = LoadSound("event:/SFX/Player/Dash");
        death = LoadSound("event:/SFX/Player/Death");
        deathAlt = LoadSound("event:/SFX/Player/DeathAlt");
        electrocuted = LoadSound("event:/SFX/Player/DeathElectrocuted");
        hangLedge = LoadSound("event:/SFX/Player/HangLedge");
        climbOverLedge = LoadSound("event:/SFX/Player/ClimbOverLedge");
        railHangStart = LoadSound("event:/SFX/Player/RailHangStart");
        railHangMove = LoadSound("event:/SFX/Player/RailHangMove");
        wallGlide = LoadSound("event:/SFX/Player/WallGlide");
        fireball = LoadSound("event:/SFX/Player/Fireball");
        wallJump = LoadSound("event:/SFX/Player/WallJump");
        megaWallJump = LoadSound("event:/SFX/Player/MegaWallJump");

        landBed = LoadSound("event:/SFX/Player/LandBed");
        cornerBoost = LoadSound("event:/SFX/Player/CornerBoost");
        fallDeath = LoadSound("event:/SFX/Player/FallDeath");
        appleBite = LoadSound("event:/SFX/Player/AppleBite");

        spring = LoadSound("event:/SFX/Entities/SpringBounce");
        collect = LoadSound("event:/SFX/Entities/Collect");

        shatter = LoadSound("event:/SFX/Entities/GlassShatter");
        shatterLoop = LoadSound("event:/SFX/Entities/ShatterLoop");

        // The EXPLOSION constant serves both as a public path and as the source of this shared
        // instance.
        explosion = LoadSound(EXPLOSION);

        breakerBoxBreak = LoadSound("event:/SFX/Entities/BreakerBoxBreak");
        breakerBoxBounce = LoadSound("event:/SFX/Entities/BreakerBoxBounce");

        electricityOn = LoadSound("event:/SFX/Entities/ElectricityActivate");

        laser = LoadSound("event:/SFX/Entities/LaserLoop");

        hatchOpen = LoadSound("event:/SFX/Entities/HatchOpen");
        droneDoorOpen = LoadSound("event:/SFX/Entities/DroneDoorOpen");

        moveZone = LoadSound("event:/SFX/Entities/SpeedZone");
        movingBlock = LoadSound("event:/SFX/Entities/MovingBlock");

        barrel = LoadSound("event:/SFX/Entities/Barrel");
        waterfall = LoadSound("event:/SFX/Entities/Waterfall");

        shooter = LoadSound("event:/SFX/Entities/Shooter");

        mineBossCeiling = LoadSound("event:/SFX/Entities/MineBossCeiling");
        mineBossRumble = LoadSound("event:/SFX/Entities/MineBossRumble");
        mineBossSideImpact = LoadSound("event:/SFX/Entities/MineBossSideImpact");
        mineBossFallen = LoadSound("event:/SFX/Entities/MineBossFallen");
        mineBossMissile = LoadSound("event:/SFX/Entities/MineBossMissile");
        mineBossSwitchSides = LoadSound("event:/SFX/Entities/MinebossSwitchSides");
        mineBossLidClose = LoadSound("event:/SFX/Entities/MineBossLidClose");

        sandwormSmall = LoadSound("event:/SFX/Entities/SandwormSmall");
        sandwormAppear = LoadSound("event:/SFX/Entities/SandwormAppear");
        sandwormAppearQuick = LoadSound("event:/SFX/Entities/SandwormAppearQuick");
        sandwormRespawn = LoadSound("event:/SFX/Entities/SandwormRespawn");
        sandwormDisappear = LoadSound("event:/SFX/Entities/SandwormDisappear");
        sandwormLoop = LoadSound("event:/SFX/Entities/SandwormLoop");
        bulletImpact = LoadSound("event:/SFX/Entities/BulletImpact");
        bulletHitSandworm = LoadSound("event:/SFX/Entities/BulletHitSandworm");

        smallSpiderBreak = LoadSound("event:/SFX/Entities/SmallSpiderBreak");

        unicornAppear = LoadSound("event:/SFX/Entities/UnicornAppear");
        unicornDisappear = LoadSound("event:/SFX/Entities/UnicornPoof");
        dadGlitch = LoadSound("event:/SFX/Entities/DadGlitch");
        headAppear = LoadSound("event:/SFX/Entities/HeadAppear");
        headDisappear = LoadSound("event:/SFX/Entities/HeadDisappear");
        smallSpiderWalking = LoadSound("event:/SFX/Entities/SmallSpiderWalking");

        spiderLegsAppear = LoadSound("event:/SFX/Entities/SpiderBoss/LegsAppear");
        spiderFrontLegLeft = LoadSound("event:/SFX/Entities/SpiderBoss/FrontLegLeft");
        spiderFrontLegRight = LoadSound("event:/SFX/Entities/SpiderBoss/FrontLegRight");
        spiderBackLegLeft = LoadSound("event:/SFX/Entities/SpiderBoss/BackLegLeft");
        spiderBackLegRight = LoadSound("event:/SFX/Entities/SpiderBoss/BackLegRight");
        spiderSingleBladeAttack = LoadSound("event:/SFX/Entities/SpiderBoss/SingleBladeAttack");
        spiderDualBladeAttack = LoadSound("event:/SFX/Entities/SpiderBoss/DualBladeAttack");
        spiderLaserSweep1 = LoadSound("event:/SFX/Entities/SpiderBoss/LaserSweep1");
        spiderLaserSweep2 = LoadSound("event:/SFX/Entities/SpiderBoss/LaserSweep2");
        spiderLaserSweep3 = LoadSound("event:/SFX/Entities/SpiderBoss/LaserSweep3");
        spiderDeath = LoadSound("event:/SFX/Entities/SpiderBoss/Death");
        spiderDeathFlash = LoadSound("event:/SFX/Entities/SpiderBoss/DeathFlash");
        spiderBlueOrbAppears = LoadSound("event:/SFX/Entities/SpiderBoss/BlueOrbAppears");
        spiderHitPowerCell = LoadSound("event:/SFX/Entities/SpiderBoss/HitPowerCell");
        spiderJumpUp = LoadSound("event:/SFX/Entities/SpiderBoss/JumpUp");
        spiderFallDown = LoadSound("event:/SFX/Entities/SpiderBoss/FallDown");
        spiderShakeFree = LoadSound("event:/SFX/Entities/SpiderBoss/ShakeFree");
        spiderLegWallLeft = LoadSound("event:/SFX/Entities/SpiderBoss/LegWallLeft");
        spiderLegWallRight = LoadSound("event:/SFX/Entities/SpiderBoss/LegWallRight");
        spiderPreSingleBladeAttack = LoadSound("event:/SFX/Entities/SpiderBoss/PreSingleBladeAttack");
        spiderPreDualBladeAttack = LoadSound("event:/SFX/Entities/SpiderBoss/PreDualBladeAttack");
        spiderPreLaserSweep1 = LoadSound("event:/SFX/Entities/SpiderBoss/PreLaserSweep1");
        spiderPreLaserSweep2 = LoadSound("event:/SFX/Entities/SpiderBoss/PreLaserSweep2");
        spiderPreLaserSweep3 = LoadSound("event:/SFX/Entities/SpiderBoss/PreLaserSweep3");

        headEyesCharge = LoadSound("event:/SFX/Entities/HeadBoss/EyesCharge");
        headEyesShoot = LoadSound("event:/SFX/Entities/HeadBoss/EyesShoot");
        headEyesHit = LoadSound("event:/SFX/Entities/HeadBoss/Hit");
        headFall = LoadSound("event:/SFX/Entities/HeadBoss/FallDown");
        headRevive = LoadSound("event:/SFX/Entities/HeadBoss/HeadRevive");
        headBlueOrbUp = LoadSound("event:/SFX/Entities/HeadBoss/BlueOrbUp");

        cutsceneLaserAppear = LoadSound("event:/SFX/Entities/CutsceneLaserAppear");
        cutsceneBlockAppear = LoadSound("event:/SFX/Entities/CutsceneBlockAppear");

        deflectorActivateAndMove = LoadSound("event:/SFX/Entities/DeflectorActivateAndMove");
        mineBlockBreaking = LoadSound("event:/SFX/Entities/MineBlockBreaking");
        heatSeekerActivated = LoadSound("event:/SFX/Entities/HeatSeekerActivated");

        teleporter = LoadSound("event:/SFX/Entities/Teleporter");

        buttonClick = LoadSound("event:/SFX/UI/ButtonClick");
        dialogClick = LoadSound("event:/SFX/UI/DialogClick");
        dialogAppear = LoadSound("event:/SFX/UI/DialogAppear");
        startGame = LoadSound("event:/SFX/UI/StartGame");
        backButton = LoadSound("event:/SFX/UI/Back");
        toggle = LoadSound("event:/SFX/UI/Toggle");
        volumeUp = LoadSound("event:/SFX/UI/VolumeUp");
        volumeDown = LoadSound("event:/SFX/UI/VolumeDown");
        selection = LoadSound("event:/SFX/UI/MenuSelection");
        chapterSelection = LoadSound("event:/SFX/UI/ChapterSelection");
        chapterComplete = LoadSound("event:/SFX/UI/ChapterComplete");
        click1 = LoadSound("event:/SFX/UI/Click1");
        click2 = LoadSound("event:/SFX/UI/Click2");
        click3 = LoadSound("event:/SFX/UI/Click3");
        click4 = LoadSound("event:/SFX/UI/Click4");
        // This chained assignment replaces the four instances loaded just above, leaving click1 to
        // click4 all holding the buttonClick instance, so starting any of them starts the same
        // sound.
        click1 = click2 = click3 = click4 = buttonClick;
        pause = LoadSound("event:/SFX/UI/Pause");
        unpause = LoadSound("event:/SFX/UI/Unpause");
        popupAppear = LoadSound("event:/SFX/UI/PopupAppear");
        goal = LoadSound("event:/SFX/Other/Goal");
        transition = LoadSound("event:/SFX/Other/Transition1");

        meow = LoadSound("event:/SFX/Other/Meow");
        purr = LoadSound("event:/SFX/Other/Purr");
        dadSnoring = LoadSound("event:/SFX/Other/DadSnoring");
        josieSnoring = LoadSound("event:/SFX/Other/JosieSnoring");
        catWalk = LoadSound("event:/SFX/Other/CatWalk");
        catJump = LoadSound("event:/SFX/Other/CatJump");
        catLand = LoadSound("event:/SFX/Other/CatLand");
        catAttack = LoadSound("event:/SFX/Other/CatAttack");
        mysteriousVoice = LoadSound("event:/SFX/Other/MysteriousVoice");

        // Set only after every instance exists, so a later call to Init cannot return early with
        // fields still unfilled.
        initialized = true;
    }

    /// <summary>
    /// Thin wrapper over RuntimeManager.CreateInstance; each call creates a new instance, so
    /// calling it per play instead of using the fields gives independent, overlapping copies.
    /// </summary>
    public static EventInstance LoadSound(string name) 
    {
        return RuntimeManager.CreateInstance(name);
    }

    /// <summary>
    /// Assigned by Init; PlayEndOFFrame and CancelEndOfFrame both route through it.
    /// </summary>
    public static FMODSoundHelper helper;
}

// Small script to play sound at end of frame
// Usefull in case you destroy object in
// current frame but still want sound to be played.
public class FMODSoundHelper : MonoBehaviour
{
    /// <summary>
    /// Add sets delay to 1, so the first Update after it only lowers delay to 0 and returns, and
    /// the next one starts every queued instance in order and empties the queue. If Add runs in
    /// frame 10 before this Update, frame 10 just counts down and frame 11 plays; if it runs after,
    /// frame 11 counts down and frame 12 plays.
    /// </summary>
    private void Update()
    {
        if (delay > 0) {
            delay--;
            // Returning here means nothing queued plays during the countdown frame, including
            // sounds added before the latest Add.
            return;
        }
        // An instance queued twice is started twice in this loop, and both calls act on the same
        // instance.
        for (int i = 0; i < nextFrameSounds.Count; i++) {
            nextFrameSounds[i].start();
        }
        // Clearing after the loop keeps indices stable while starting; a cancelled instance is
        // simply absent from the list by now.
        nextFrameSounds.Clear();
    }
    /// <summary>
    /// Resets the shared countdown for every queued sound, not just this one, so a steady stream of
    /// adds keeps putting off the whole queue.
    /// </summary>
    public void Add(EventInstance eventInstance) 
    {
        delay = 1;
        nextFrameSounds.Add(eventInstance);
    }
    public void Cancel(EventInstance eventInstance) 
    {
        nextFrameSounds.Remove(eventInstance);
    }
    /// <summary>
    /// Discards all pending starts; sounds already started keep playing.
    /// </summary>
    public void CancelAll() 
    {
        nextFrameSounds.Clear();
    }
    /// <summary>
    /// Frames left to skip before the queue is played; only Add sets it above zero.
    /// </summary>
    private int delay;
    /// <summary>
    /// Pending instances in the order they were added; Update starts them all and then clears the
    /// list in one step.
    /// </summary>
    List<EventInstance> nextFrameSounds = new List<EventInstance>();
}
