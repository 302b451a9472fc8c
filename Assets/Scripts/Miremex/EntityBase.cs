/*
 * Base component for pooled level entities. Prepare caches sibling components once. Init places
 * the entity from its level data and resets those components. HandleUpdate moves the entity each
 * frame and passes the resulting displacement on to its children. Return detaches the entity from
 * the parent/child tree and hands it back to the LevelManager. Prepare must run before Init,
 * because Init reads the cached trigger, box, path follower, script actor and attachment array,
 * and the attachment loop fails on a null array. The file also declares concrete serializable pool
 * types for several pooled components.
 */
using LightsOut;
using System;
using System.Collections.Generic;
using Triggered;
using UnityEngine;
using TELMEVIO;

namespace Miremex
{
    public class EntityBase : MonoBehaviour
    {
        /// <summary>
        /// Stored by Init; InitPath later reads the path points and path settings from it.
        /// </summary>
        internal Level.Entity entityData;
        /// <summary>
        /// Set by the first Prepare so later calls on a reused object skip fetching the components
        /// again.
        /// </summary>
        internal bool prepared;
        internal Trigger trigger;
        public SpriteRenderer sprite;
        internal Body body;
        internal Box box;
        public PathFollower pathFollower;
        internal ScriptActor scriptActor;
        /// <summary>
        /// Filled by Prepare; Init and UpdateEntity both loop over it, so it must be set before
        /// either runs.
        /// </summary>
        private IEnityAttachment[] attachments;
        public int poolSize = 5;
        public List<int> poolInChapters = new List<int>();
        public bool scaleUp;
        public bool fadeIn;
        /// <summary>
        /// Overwritten from the level data on every Init, so an inspector value only lasts until
        /// the first Init.
        /// </summary>
        public int persistence = 0;
        /// <summary>
        /// Chooses in Return between handing this object back through LevelManager.Return and
        /// calling LevelManager.Recreate.
        /// </summary>
        public bool destroyAfterUsing = false;
        public MapMode mapMode = MapMode.SizeFromFiles;
        public Vector2Int mapSize = new Vector2Int(0, 0);
        public Color mapColor = Color.white;
        public ColorMode colorMode = ColorMode.Custom;
        public Vector2Int mapOffset = new Vector2Int(0, 0);
        public LightSource lightSource;
        /// <summary>
        /// Changed only through SetParent in this class, which keeps each child's parent field and
        /// this list in step.
        /// </summary>
        public List<EntityBase> children = new List<EntityBase>(10);
        public EntityBase parent;
        /// <summary>
        /// Counted down by frame time in HandleUpdate before scale-up begins; Init does not reset
        /// it here.
        /// </summary>
        internal float scaleUpDelay = 0f;
        /// <summary>
        /// Used by UpdateEntity only when there is no enabled path follower: the transform then
        /// shifts by the carrier's movement.
        /// </summary>
        public bool moveAlong = false;
        public bool sorted = false;
        public bool sortedBack = false;
        /// <summary>
        /// Rumble moves the sprite only when this is set.
        /// </summary>
        public bool rumbleAlong = false;

        /// <summary>
        /// The base class returns false; subclasses may override it.
        /// </summary>
        public virtual bool updateFirst
        {
            get
            {
                return false;
            }
        }

        public virtual void Become(Level.Entity entityData)
        {

        }

        public enum MapMode
        {
            None,
            SizeFromFiles,
            CustomSize
        }

        public enum ColorMode
        {
            Custom, TileColor, MultiplyWithTileColor
        }

        /// <summary>
        /// Detaches all children and the parent before handing the object back, so no other entity
        /// keeps a reference to it through the children lists.
        /// </summary>
        internal virtual void Return()
        {
            // The update runs i-- then i++, so the index stays at 0. Each SetParent(null) removes
            // that child from this list, so the loop keeps taking the first entry until the list
            // is empty.
            for(int i = 0; i < children.Count; i--, i++)
            {
                children[i].SetParent(null);
            }

            SetParent(null);

            if(destroyAfterUsing == false)
            {
                LevelManager.instance.Return(this);
                
            }
            else
            {
                LevelManager.instance.Recreate(this);
            }
            
            // Unity's bool conversion is false for a destroyed object. The light is re-attached
            // only if both it and this entity still exist after Return or Recreate.
            if (lightSource && this)
            {
                lightSource.transform.parent = transform;
            }

            // Moves the entity to the top level of the scene hierarchy, so a former carrier's
            // transform no longer moves it.
            transform.parent = null;

            if(scriptActor != null)
            {
                scriptActor.Unregister();
            }
        }

        public virtual void OnDisable()
        {

        }

        /// <summary>
        /// Positions the entity from its level data and resets its pooled parts. When immediate is
        /// false, scale-up or fade-in start from zero and are finished by HandleUpdate.
        /// </summary>
        public virtual void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
        {
            this.entityData = entityData;
            persistence = entityData.persistence;

            if (trigger != null)
            {
                // The grid position is scaled to world units and then shifted by 0.08 on both
                // axes. With a trigger, the trigger's position is set instead of the transform's.
                trigger.position = entityData.position * PixelGrid.UnitsInAPixel - new Vector2(0.08f, 0.08f);
            }
            else
            {
                transform.position = entityData.position * PixelGrid.UnitsInAPixel - new Vector2(0.08f, 0.08f);

                // The box is registered only in this branch, when the entity has no trigger.
                if (box != null)
                {
                    box.Register();
                }
            }

            if(immediate == false)
            {
                if (scaleUp)
                {
                    transform.localScale = Vector3.zero;
                }

                if (fadeIn && sprite != null)
                {
                    var col = sprite.color;
                    col.a = 0;
                    sprite.color = col;
                }
            }

            if(pathFollower != null)
            {
                InitPath();
            }

            if(scriptActor != null)
            {
                scriptActor.Init(entityData.name);
            }

            if(trigger != null)
            {
                trigger.Reset();
            }

            // Clears any rumble offset left on the sprite by an earlier use of this pooled object.
            Rumble(Vector2.zero);
            
            for(int i = 0; i < attachments.Length; i++)
            {
                attachments[i].Init(entityData, immediate);
            }
        }
        
        /// <summary>
        /// Rebuilds the follower's point list from the entity's path, converting each point from
        /// grid units to world units.
        /// </summary>
        void InitPath()
        {
            pathFollower.ClearPath();
            for(int i = 0; i < entityData.path.Count; i++)
            {
                Vector2 dest = entityData.path[i] * PixelGrid.UnitsInAPixel;

                pathFollower.points.Add(dest);
            }
            pathFollower.mode = entityData.loopMode;
            pathFollower.curveMode = entityData.curveMode;
            pathFollower.cycleScale = entityData.cycleScale;
            pathFollower.waitPerStop = entityData.waitPerStop;
            pathFollower.lerpMode = LerpMode.Linear;

            // Curved paths never pause at stops and use circular in-out easing in place of linear
            // easing.
            if(pathFollower.curveMode != CurveMode.Disabled)
            {
                pathFollower.waitPerStop = 0;
                pathFollower.lerpMode = LerpMode.InOutCircular;
            }

            pathFollower.InitPath();
        }

        /// <summary>
        /// Applies a per-frame grid movement, usually passed down from a carrier. The body is used
        /// when enabled; otherwise the box's pixel position is shifted. Skipped entirely while the
        /// component or its object is inactive.
        /// </summary>
        public void HandleUpdate(Vector2Int movement)
        {
            if(isActiveAndEnabled == false)
            {
                return;
            }

            Vector3 prevPos = transform.position;
            
            if(movement != Vector2Int.zero)
            {
                if(body != null && body.enabled)
                {
                    body.Move(body.FromPixelGrid(movement));
                }
                else if(box != null)
                {
                    box.pixelPosition += movement;
                }
            }

            UpdateEntity(movement);

            // Measured after UpdateEntity, so children also receive motion from the path follower
            // or from moveAlong, not just the movement passed in.
            Vector2 posDiff = transform.position - prevPos;

            for (int i = 0; i < children.Count; i++)
            {
                // Recursion: each child applies the same displacement and then passes its own
                // displacement on to its own children.
                children[i].HandleUpdate(TELMEVIO.Environment.defaultInstance.ToPixelGrid(posDiff));
            }
            
            if(scaleUp)
            {
                if (scaleUpDelay > 0)
                {
                    scaleUpDelay -= Utilities.deltaTime;
                }
                else
                {
                    // Eases toward full scale by a fraction of deltaTime*10 of the remaining gap
                    // each frame. At deltaTime 0.016, a scale of 0 becomes 0.16 after one frame.
                    transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Utilities.deltaTime * 10);
                }
            }

            if(fadeIn && sprite != null)
            {
                var col = sprite.color;
                // Same easing as the scale, but it has no delay and runs on every frame.
                col.a = Mathf.Lerp(col.a, 1, Utilities.deltaTime * 10);
                sprite.color = col;
            }
        }

        /// <summary>
        /// Custom uses mapColor, TileColor uses the theme's map tile colour, and
        /// MultiplyWithTileColor multiplies the two component by component.
        /// </summary>
        public virtual Color GetMapColor(ThemeManager.Theme theme)
        {
            if(colorMode == ColorMode.Custom)
            {
                return mapColor;
            }
            else if(colorMode == ColorMode.TileColor)
            {
                return theme.mapTileColor;
            }
            else if(colorMode == ColorMode.MultiplyWithTileColor)
            {
                return theme.mapTileColor * mapColor;
            }

            // Reached only for a value outside the three declared modes.
            return Color.white;
        }

        /// <summary>
        /// With an enabled path follower, the carrier movement is added to both its position and
        /// its initialPosition before DoUpdate, so the whole path travels with the carrier.
        /// Attachments are updated in every case.
        /// </summary>
        public virtual void UpdateEntity(Vector2Int movement)
        {
            if (pathFollower != null && pathFollower.enabled)
            {
                if (movement != Vector2Int.zero)
                {
                    Vector2 add = TELMEVIO.Environment.defaultInstance.FromPixelGrid(movement);
                    pathFollower.transform.position += (Vector3)add;
                    pathFollower.initialPosition+= add;
                }
                pathFollower.DoUpdate();
            }
            else if(moveAlong)
            {
                if (movement != Vector2Int.zero)
                {
                    transform.position += (Vector3)TELMEVIO.Environment.defaultInstance.FromPixelGrid(movement);
                }
            }

            for (int i = 0; i < attachments.Length; i++)
            {
                attachments[i].UpdateAttachment();
            }
        }

        /// <summary>
        /// Returns early when the parent is unchanged, so a child is never added twice. Otherwise
        /// it leaves the old parent's list before joining the new one.
        /// </summary>
        internal void SetParent(EntityBase parent)
        {
            if (this.parent == parent)
                return;

            if (this.parent != null)
            {
                this.parent.children.Remove(this);
            }

            this.parent = parent;

            if (parent != null)
            {
                parent.children.Add(this);
            }
        }

        public virtual void Impact(int strength)
        {

        }

        /// <summary>
        /// Sets the sprite's local offset directly, so passing Vector2.zero restores the rest
        /// position.
        /// </summary>
        internal virtual void Rumble(Vector2 rumbleOffset)
        {
            if(rumbleAlong && sprite != null)
            {
                sprite.transform.localPosition = rumbleOffset;
            }
        }

        public virtual void InitCompleted()
        {

        }
        /// <summary>
        /// Reaches direct children only; grandchildren move only if a child's own Rumble override
        /// passes the offset on.
        /// </summary>
        public void RumbleChildren(Vector2 rumbleOffset)
        {
            for (int c = 0; c < children.Count; c++)
            {
                children[c].Rumble(rumbleOffset);
            }
        }

        /// <summary>
        /// Caches components from this GameObject once. A sprite already assigned in the inspector
        /// is kept and not replaced by GetComponent.
        /// </summary>
        public virtual void Prepare()
        {
            if(prepared)
            {
                return;
            }

            prepared = true;
            trigger = GetComponent<Trigger>();
            body = GetComponent<Body>();
            box = GetComponent<Box>();
            if(sprite == null)
            {
                sprite = GetComponent<SpriteRenderer>();
            }
            pathFollower = GetComponent<PathFollower>();
            scriptActor = GetComponent<ScriptActor>();
            attachments = GetComponents<IEnityAttachment>();
        }
    }

    /// <summary>
    /// Concrete non-generic subclasses of Pool, marked Serializable, so each pool type can be used
    /// as a serialized field.
    /// </summary>
    [Serializable]
    public class TilePool : Pool<TileRenderer>
    {

    }

    [Serializable]
    public class BulletPool : Pool<Bullet>
    {

    }

    [Serializable]
    public class EntityPool : Pool<EntityBase>
    {

    }

    [Serializable]
    public class ExplosionPool : Pool<Explosion>
    {

    }

    [Serializable]
    public class BlastRadiusPool : Pool<BlastRadius>
    {

    }

    [Serializable]
    public class BulletImpactPool : Pool<BulletImpact>
    {

    }

    [Serializable]
    public class SpikePool : Pool<Spike>
    {

    }
}
