/*
 * A single spike cell: a tile-following sprite with a trigger that calls Hit on an activator that
 * touches it from its pointed side. Init runs on each reuse from the pool; it creates the trigger
 * and the blood sprite only the first time, then sizes the trigger for the direction and theme.
 * Stay decides for each overlap whether to hit, using the trigger's counter, the player's current
 * state and the motion of the activator relative to the spike. LateUpdate keeps the trigger
 * enabled in step with the sprite, records recent spike movement in superDeadlyCounter, and shows
 * the blood sprite once the player dies.
 */
using System;
using UnityEngine;
using TELMEVIO;

namespace Miremex
{
    public class Spike : TileFollower, IThreat
    {
        internal global::Triggered.Trigger trigger;
        public Spikes.Directions direction;
        public EntityBase entityBase;
        private Vector2Int prevPos;
        /// <summary>
        /// Set to 3 whenever the spike's pixel position changes, then lowered by one per
        /// LateUpdate. While it is positive, Stay treats the counter as 10.
        /// </summary>
        private int superDeadlyCounter = 0;

        public SpriteRenderer blood;
        /// <summary>
        /// Cleared only in Init, so the blood is revealed at most once per use.
        /// </summary>
        private bool bloodVisible;
        internal float height;
        private float bloodTimer;
        
        internal void Init(Spikes.Directions direction, ThemeManager.Theme theme)
        {
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<global::Triggered.Trigger>();
                trigger.expandShapeWhileMoving = false;
                // The trigger expands only along the axis the spike points on.
                trigger.expandShapeWhileMovingVertically = (direction == Spikes.Directions.Up || direction == Spikes.Directions.Down);
                trigger.expandShapeWhileMovingHorizontally = (direction == Spikes.Directions.Left || direction == Spikes.Directions.Right);
                // Subscribed only when the trigger is created, so reusing the object from the pool
                // never adds a second handler.
                trigger.OnStay += Stay;
            }

            this.direction = direction;
            
            if(blood == null)
            {
                blood = new GameObject("Blood").AddComponent<SpriteRenderer>();                
            }
            
            blood.transform.parent = transform;
            blood.transform.localPosition = Vector3.zero;
            // Drawn one sorting step above the spike and fully transparent until LateUpdate sets
            // its alpha.
            blood.sortingOrder = sprite.sortingOrder + 1;
            blood.color = new Color(1f,1f,1f,0);
            bloodVisible = false;
            
            height = theme.spikeBoxHeight;

            if (direction == Spikes.Directions.Up)
            {
                trigger.size = new Vector2(0.22f, height);
                // The box is height tall and its offset moves it down by half that height, away
                // from the point; Left and Right do the same along x.
                trigger.offset = new Vector2(0, -height/2);
                blood.sprite = theme.spikesUpBlood;
                sprite.sprite = theme.spikesUp;
            }
            else if (direction == global::Miremex.Spikes.Directions.Right)
            {
                trigger.size = new Vector2(height, 0.2f);
                trigger.offset = new Vector2(-height/2, 0);
                blood.sprite = theme.spikesRightBlood;
                sprite.sprite = theme.spikesRight;
            }
            else if (direction == global::Miremex.Spikes.Directions.Left)
            {
                trigger.size = new Vector2(height, 0.2f);
                trigger.offset = new Vector2(height/2, 0);
                blood.sprite = theme.spikesLeftBlood;
                sprite.sprite = theme.spikesLeft;
            }
            else if (direction == global::Miremex.Spikes.Directions.EdgeLeft)
            {
                trigger.size = new Vector2(0.04f, 0.08f);
                trigger.offset = new Vector2(0.05f, -0.04f);
                sprite.sprite = theme.spikeEdgeLeft;
                blood.sprite = null;
            }
            else if (direction == global::Miremex.Spikes.Directions.EdgeRight)
            {
                trigger.size = new Vector2(0.04f, 0.08f);
                trigger.offset = new Vector2(-0.05f, -0.04f);
                sprite.sprite = theme.spikeEdgeRight;
                blood.sprite = null;
            }

            trigger.Register();
        }

        /// <summary>
        /// Filters each overlap before calling Hit. The counter is the value the trigger supplies,
        /// and the thresholds below require it to reach 2 or 6 first.
        /// </summary>
        private void Stay(global::Triggered.Trigger trigger, global::Triggered.Activator activator, int counter)
        {
            activator.UpdateDelta();
            Vector2Int dist = activator.delta - this.trigger.delta;
            
            if (superDeadlyCounter > 0)
            {
                // A spike that moved during the last few LateUpdates skips both counter
                // thresholds.
                counter = 10;
            }
            
            if (direction == Spikes.Directions.Up)
            {
                if (counter < 2)
                    return;
            }
            else 
            {
                Player player = LevelManager.instance.player;

                // For spikes other than Up, a player who recently waved into a wall, or a
                // regular-state player with horizontal extra velocity of at least 0.085, needs a
                // counter of 6 unless the shootBlockBounce modifier is active.
                if (player.wavedIntoWallCountDown > 0 || (player.state == player.states.regular && Mathf.Abs(player.states.regular.extraVelocity.x) >= 0.085f))
                {
                    if (player.states.regular.modifier != player.states.regular.modifiers.shootBlockBounce)
                    {
                        if (counter < 6)
                            return;
                    }
                }
            }
            
            // dist is the activator's delta minus the spike's own delta. For an Up spike at rest
            // and a player with delta (0,-2), dist.y is -2 and the check continues; with delta
            // (0,1) it returns without a hit.
            if (direction == Spikes.Directions.Up && dist.y > 0) 
            {
                return;
            }

            if (direction == Spikes.Directions.Down && dist.y < 0)
            {
                return;
            }

            if (direction == Spikes.Directions.Right && dist.x > 0)
            {
                return;
            }

            if (direction == Spikes.Directions.Left && dist.x < 0)
            {
                return;
            }
            
            if(direction == Spikes.Directions.EdgeLeft && dist.x < 0)
            {
                return;
            }
            
            if(direction == Spikes.Directions.EdgeRight && dist.x > 0)
            {
                return;
            }

            // Hit receives the owning Spikes entity, not this spike.
            activator.Hit(entityBase);
        }

        public override void LateUpdate()
        {
            base.LateUpdate();

            // Keeps the trigger enabled exactly while the sprite is enabled.
            if (trigger.enabled)
            {
                if (!sprite.enabled)
                {
                    trigger.enabled = false;
                }
            }
            else
            {
                if (sprite.enabled)
                {
                    trigger.enabled = true;
                }
            }

            // Compares against the position saved at the end of the previous LateUpdate.
            if (trigger.pixelPosition != prevPos)
            {
                superDeadlyCounter = 3;
            }
            else if(superDeadlyCounter > 0)
            {
                superDeadlyCounter--;
            }

            prevPos = trigger.pixelPosition;
            
            var player = LevelManager.instance.player;

            if (bloodVisible == false && player.state == player.states.death)
            {
                bloodVisible = true;
                bloodTimer = 0f;
            }

            if (bloodVisible)
            {
                if (bloodTimer < 0.1f)
                {
                    bloodTimer += Utilities.deltaTime;

                    if (bloodTimer >= 0.1f)
                    {
                        // Alpha is twice the amount by which the distance to a point 0.2 above the
                        // player falls short of 0.5. A distance of 0.2 gives 0.6, and 0.5 or more
                        // gives 0. It is set once, 0.1 s after death.
                        float alpha = Mathf.Clamp(0.5f - Vector2.Distance(transform.position, player.transform.position + new Vector3(0,0.2f)), 0, 0.5f) * 2;
                        if (UserSettings.blood == false)
                        {
                            alpha = 0;
                        }
                        blood.color = new Color(1, 1, 1, alpha);
                    }
                }
            }
        }

        /// <summary>
        /// Every actor is treated as threatened.
        /// </summary>
        public bool IsThreatTo(PlatformActor actor)
        {
            return true;
        }

        /// <summary>
        /// True only for upward spikes.
        /// </summary>
        public bool PlaySpikeJumpSound()
        {
            return direction == Spikes.Directions.Up;
        }
    }
}
