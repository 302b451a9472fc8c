/*
 * Block that heats up when the player stands on it or jumps above it, then kills a player who
 * keeps touching it. The state runs Off, TurningOn, On and never goes back until Init. Init also
 * resets the visuals, the sound parameter and the warm-up timer, which is longer in easy mode.
 */
using LightsOut;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class GlowBlock : BoxEntity2, IActivateWhenJumpedAbove
{
    public enum States
    {
        Off,
        TurningOn,
        On
    }

    public States state;

    private float turnOnTimer;

    public SpriteRenderer flash;

    public SpriteRenderer glow;

    public BoxSpriteRenderer2 boxSpriteOn;

    public int killCount;

    private Color blinkColor = Color.white;

    private FMOD.Studio.EventInstance sound;

    private bool easy;

    public override void Prepare()
    {
        base.Prepare();
        sound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/HeatBlock");
        boxSpriteOn.Init();
    }

    private void OnDestroy()
    {
        if (sound.hasHandle())
        {
            sound.release();
            sound.clearHandle();
        }
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        state = States.Off;
        boxSpriteOn.Size = entityData.size;
        boxSpriteOn.Color = new Color(1f, 1f, 1f, 0f);
        flash.size = (Vector2)entityData.size * PixelGrid.UnitsInAPixel;
        flash.color = new Color(1f, 1f, 1f, 0f);
        glow.size = (Vector2)entityData.size * PixelGrid.UnitsInAPixel + new Vector2(0.32f, 0.32f);
        glow.color = new Color(1f, 1f, 1f, 0f);
        sound.setParameterByName("HeatBlockCharged", 0f);
        easy = State.Current.EasyMode;
        turnOnTimer = (easy ? 1.2f : 0.85f);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        sound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);
        // The blink alpha swings between 0.8 and 1.0. Sprite and glow share it in the On state.
        blinkColor.a = 0.9f + Mathf.Sin(Time.time * 8f) * 0.1f;
        if (state == States.Off)
        {
            UpdateOff();
        }
        else if (state == States.TurningOn)
        {
            UpdateTurningOn();
        }
        else if (state == States.On)
        {
            UpdateOn();
        }
    }

    private void UpdateOff()
    {
        // Raising the top by one pixel lets a player standing on the block count as touching.
        if (IsPlayerTouching(1))
        {
            state = States.TurningOn;
            sound.start();
        }
    }

    private void UpdateTurningOn()
    {
        turnOnTimer -= Utilities.deltaTime;
        // Sprite and glow ease toward half alpha while the 0.85 s warm-up (1.2 s in easy mode)
        // runs down.
        boxSpriteOn.Color = Color.Lerp(boxSpriteOn.Color, new Color(1f, 1f, 1f, 0.5f), Utilities.deltaTime * 5f);
        glow.color = Color.Lerp(glow.color, new Color(1f, 1f, 1f, 0.5f), Utilities.deltaTime * 5f);
        if (turnOnTimer <= 0f)
        {
            state = States.On;
            sound.setParameterByName("HeatBlockCharged", 1f);
            flash.color = new Color(1f, 1f, 1f, 0.65f);
        }
    }

    private void UpdateOn()
    {
        boxSpriteOn.Color = blinkColor;
        glow.color = blinkColor;
        flash.color = Color.Lerp(flash.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 10f);
        // No enlargement here, so only real contact counts. killCount is checked before it is
        // incremented, so the player dies on the third touching update in a row (counts 0, 1, 2).
        // Any update without contact resets the count.
        if (IsPlayerTouching(0))
        {
            if (killCount >= 2)
            {
                LevelManager.instance.player.Die(PlatformActor.DeathMode.Normal, false);
            }
            killCount++;
        }
        else
        {
            killCount = 0;
        }
    }

    /// <summary>
    /// Raises only the top edge of the block's box by enlarge pixels before the test.
    /// </summary>
    private bool IsPlayerTouching(int enlarge)
    {
        BoundingBox playerBox = LevelManager.instance.player.body.boundingBox;
        BoundingBox blockBox = body.boundingBox;
        blockBox.top += enlarge;
        return playerBox.Touches(blockBox);
    }

    public void JumpedAbove()
    {
        if (state == States.Off)
        {
            state = States.TurningOn;
            sound.start();
        }
    }
}
