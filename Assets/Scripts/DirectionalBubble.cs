/*
 * Bubble that launches the player into the fireball state, centred on the trigger and heading in
 * direction, while they stay inside it. It fires once per visit and is re-armed on exit. When it
 * redirects a fireball already under way, it raises the FMOD fireball sound's
 * FireballDirectionChanged parameter and resets it two Update calls later.
 */
using Miremex;
using UnityEngine;

public class DirectionalBubble : EntityBase
{
    public Vector2Int direction;
    private bool inputDisabled;
    private bool disabled;
    private int unsetDirectionChangedIn;

    public override void Prepare()
    {
        base.Prepare();

        trigger.OnExit += delegate (Triggered.Trigger trigger, Triggered.Activator actor, int frames)
        {
            disabled = false;
        };

        trigger.OnStay += delegate (Triggered.Trigger trigger, Triggered.Activator actor, int frames)
        {
            var player = LevelManager.instance.player;

            if (player.state == player.states.death)
            {
                return;
            }

            if (disabled)
            {
                return;
            }

            if (player.state == player.states.fireball)
            {
                FmodSoundPlayer.fireball.setParameterByName("FireballDirectionChanged", 1);
                unsetDirectionChangedIn = 2;
            } 
            else if (Utilities.frameCount - player.states.fireball.lastFrame < 3)
            {
                return;
            }

            disabled = true;

            player.states.fireball.center = trigger.position;
            player.states.fireball.direction = direction;
            player.SetState(player.states.fireball);

            // Input is disabled only on the first capture, and only when the entity asks for it;
            // later captures leave input enabled.
            if (entityData.disableInput && !inputDisabled)
            {
                player.states.fireball.inputDisabled = true;
                inputDisabled = true;
            }
            else
            {
                player.states.fireball.inputDisabled = false;
            }
        };
    }

    private void Update()
    {
        if (unsetDirectionChangedIn > 0)
        {
            unsetDirectionChangedIn--;
            if (unsetDirectionChangedIn == 0)
            {
                FmodSoundPlayer.fireball.setParameterByName("FireballDirectionChanged", 0);
            }
        }
    }
}
