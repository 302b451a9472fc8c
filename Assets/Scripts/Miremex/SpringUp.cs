/*
 * Spring entity that launches the player upward when its trigger is entered. Prepare hooks Enter
 * onto the trigger's OnEnter event, OnDestroy removes it again, and Init resets the animation and
 * sprite offset on each reuse. Enter puts the player into the regular state with the bounce-up
 * modifier, places the player on the spring, plays effects and, when the spring rides on a falling
 * block or deflector, sets that parent moving.
 */
using Miremex;
using System.Collections.Generic;
using Triggered;
using UnityEngine;
using TELMEVIO;

namespace Miremex
{
    public class SpringUp : EntityBase
    {
        public Animator animator;
        public ParticleSystem dust;

        public override void Prepare()
        {
            base.Prepare();

            // Requires a Trigger component on this object, since base.Prepare leaves trigger null
            // without one.
            trigger.OnEnter += Enter;
        }

        void OnDestroy()
        {
            if (trigger != null)
                trigger.OnEnter -= Enter;
        }

        public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
        {
            base.Init(entityData, immediate, referencePosition);

            animator.Play("Idle");
            // Clears any rumble offset left on the sprite.
            sprite.transform.localPosition = Vector2.zero;
        }

        void Enter(Trigger trigger, Activator activator)
        {
            var player = LevelManager.instance.player;

            // Read before SetState below replaces the player's state.
            bool upsideDown = player.state == player.states.fireball || player.state == player.states.fromFireball;
                        
            if (player.state == player.states.death)
                return;
            
            var regular = player.states.regular;
            player.ResetBody();
            player.SetState(regular);

            regular.ActivateModifier(regular.modifiers.bounceUp);
            
            dust.Emit(4);

            if (upsideDown)
            {
                // When the player overlaps solids, the largest vertical edge found among them is
                // taken. For example, with an edge of 40 and a player bottom of 35, the player is
                // raised by 5.
                if (player.body.Overlaps(results, player.solidFilter))
                {
                    int maxTop = int.MinValue;
                    for (int i = 0; i < results.Count; i++)
                    {
                        int top = results[i].boundingBox.GetEdge(Axes.Vertical);
                        if (top > maxTop)
                        {
                            maxTop = top;
                        }
                    }
                    
                    // Covers the case where Overlaps reports true but the list holds no bodies.
                    if (maxTop != int.MinValue)
                    {
                        int diff = maxTop - player.body.boundingBox.bottom;
                        player.body.pixelPosition += new Vector2Int() {x = 0, y = diff};
                    }
                }
            }
            
            // Keeps the player's x and sets y to 0.04 below the trigger position.
            player.body.MoveTo(new Vector2(player.body.position.x, trigger.position.y - 0.04f));
            
            CameraManager.instance.Rumble(0f, 0.04f);
            animator.Play("Spring");
            FmodSoundPlayer.spring.start();
            LevelManager.instance.player.dust.Play(transform.position + new Vector3(0, -0.1f));

            // Only a FallingBlock or Deflector parent reacts; other parents are left alone.
            if (parent != null)
            {
                if (parent is FallingBlock)
                {
                    (parent as FallingBlock).RumbleAndFall(0.37f);
                }
                else if (parent is Deflector)
                {
                    (parent as Deflector).RumbleAndMove(0.42f);
                }
            }
        }

        /// <summary>
        /// Unlike the base method, this always moves the sprite, whether or not rumbleAlong is set.
        /// </summary>
        internal override void Rumble(Vector2 rumbleOffset)
        {
            base.Rumble(rumbleOffset);
            sprite.transform.localPosition = rumbleOffset;
        }

        
        /// <summary>
        /// Reused on each Enter as the output list of Overlaps.
        /// </summary>
        List<Body> results = new List<Body>();
    }
}
