/*
 * Keeps a hair object pinned to a sprite renderer at a per-sprite offset and drives its child
 * HairPart components each frame. Awake builds a sprite-to-entry lookup from the serialized list,
 * measures the starting displacement from the parent, detaches from the parent and initializes the
 * parts from top to bottom. LateUpdate then moves the object to the sprite renderer plus the
 * current sprite's offset, mirrored while the level's player faces left, records how far it moved,
 * and updates every part with the hidden state. In edit mode, OnDrawGizmos adds a list entry for
 * any shown sprite that lacks one and marks its offset.
 */
using UnityEngine;
using System.Collections.Generic;
using Miremex;

public class HairManager : MonoBehaviour {

    [System.Serializable]
    public class FrameOffset {

        public Sprite sprite;
        public Vector2 offset;
        public bool hidden;

    }

    /// <summary>
    /// Filled from frameOffsets in Awake; later edits to the list are not seen here.
    /// </summary>
    public Dictionary<Sprite, FrameOffset> offsetLookup = new Dictionary<Sprite, FrameOffset>();

    internal List<HairPart> parts;

    public List<FrameOffset> frameOffsets;
    public SpriteRenderer sprite;

    /// <summary>
    /// World distance the object moved during the last LateUpdate.
    /// </summary>
    internal float speed;

    /// <summary>
    /// Starting displacement from the parent minus the default (-0.13, 0.30); GetOffset adds it to
    /// every result.
    /// </summary>
    Vector2 offset;

    Color _color;
    public Color color {

        get { return _color; }
        set {

            // Skips the loop over parts when the color is unchanged; parts is set in Awake, so
            // assigning a color needs Awake to have run.
            if (_color == value) return;

            _color = value;

            for (int i = 0; i < parts.Count; i++) {
                parts[i].color = value;
            }

        }

    }

    void Awake() {

        for (int i = 0; i < frameOffsets.Count; i++) {

            FrameOffset offset = frameOffsets[i];

            if (offset.sprite == null) continue;
            
            // Dictionary.Add throws if two entries share a sprite; entries without a sprite are
            // skipped.
            offsetLookup.Add(offset.sprite, offset);
            
        }

        // Example: parent at (0, 0) and hair at (-0.10, 0.35) give (0.03, 0.05) after the next
        // line, so the default branch of GetOffset returns (-0.10, 0.35), the starting
        // displacement; z is dropped by the Vector2 conversion.
        offset = transform.position - transform.parent.position;
        offset -= new Vector2(-0.13f, 0.30f);

        // Detached only after measuring; from here the position is set each frame from the sprite
        // renderer.
        transform.parent = null;

        parts = new List<HairPart>(GetComponentsInChildren<HairPart>());
        // Sorted by world y, highest first, so index 0 goes to the top part.
        parts.Sort((p1, p2) => { return p2.transform.position.y.CompareTo(p1.transform.position.y); });

        int index = 0;

        for (int i = 0; i < parts.Count; i++) {

            parts[i].Init(this, index++);

        }

    }

    void Start() {

        // Advances each part 100 steps, with hidden false, before the first frame is drawn.
        for (int i = 0; i < parts.Count; i++) {
            HairPart part = parts[i];
            for (int j = 0; j < 100; j++) {
                part.DoUpdate(false);
            }
        }

    }

    /// <summary>
    /// Inserts a copy between each vertically adjacent pair of parts: the copy takes the lower
    /// part's sprite, sits halfway between the two and follows the upper part, and the lower part
    /// then follows the copy.
    /// </summary>
    void Double() {

        List<HairPart> ordered = new List<HairPart>(GetComponentsInChildren<HairPart>());
        ordered.Sort((p1, p2) => { return p2.transform.position.y.CompareTo(p1.transform.position.y); });

        for (int i = 0; i < ordered.Count - 1; i++) {

            HairPart doubleSprite = Instantiate(ordered[i]);
            doubleSprite.sprite.sprite = ordered[i + 1].sprite.sprite;
            doubleSprite.transform.parent = transform;
            doubleSprite.transform.position = Vector3.Lerp(ordered[i].transform.position, ordered[i + 1].transform.position, 0.5f);
            doubleSprite.follow = ordered[i];
            ordered[i + 1].follow = doubleSprite;

        }

    }

    public Vector2 GetOffset() {

        Sprite currentSprite = sprite.sprite;
        FrameOffset frameOffset;

        if (currentSprite != null && offsetLookup.TryGetValue(sprite.sprite, out frameOffset)) {

            // Sprite with an entry: the entry's offset nudged 0.01 to the right, plus the measured
            // offset.
            return frameOffset.offset + new Vector2(0.01f, 0) + offset;
            
        }

        // No sprite or no entry: the default offset, which with the measured offset gives back the
        // starting displacement.
        return new Vector2(-0.13f, 0.30f) + offset;

    }

    public bool hidden;

    /// <summary>
    /// True when the flag is set, the renderer shows no sprite, or the current sprite's entry is
    /// marked hidden; a sprite with no entry counts as shown.
    /// </summary>
    public bool GetHidden() {

        if (hidden) return true;

        Sprite currentSprite = sprite.sprite;
        FrameOffset frameOffset;

        if (currentSprite == null) return true;

        return currentSprite != null && offsetLookup.TryGetValue(sprite.sprite, out frameOffset) && frameOffset.hidden;

    }

    Sprite prevSprite;

    bool selected;

    /// <summary>
    /// Snaps to the sprite renderer plus the measured offset, without mirroring, then resets each
    /// part; before Awake only the position is set and an error is logged.
    /// </summary>
    internal void Reset() {

        transform.position = sprite.transform.position + (Vector3)offset;

        if (parts == null) {
            Debug.LogError("Error : hairmanager not initialized " + name);
            return;
        }

        for (int i = 0; i < parts.Count; i++) {
            parts[i].Reset();
        }

    }

    void LateUpdate() {

        // Unity's overloaded equality makes this true for a destroyed component.
        if (this == null) return;

        Vector2 prevPos = transform.position;

        Vector2 offset = GetOffset();

        bool hidden = GetHidden();

        // Mirrors the horizontal offset while the player faces left (direction -1).
        if (LevelManager.instance.player.direction == -1) offset.x *= -1;
        
        transform.position = sprite.transform.position + (Vector3)offset;
        
        // Measured after the move, so it is this frame's displacement.
        speed = Vector2.Distance(prevPos, transform.position);

        for (int i = 0; i < parts.Count; i++) {

            parts[i].DoUpdate(hidden);

        }

    }

    void OnDrawGizmos() {

        if (Application.isPlaying) return;

        FrameOffset current = null;
        Vector3 offset = new Vector3(-0.13f, 0.30f);

        for (int i = 0; i < frameOffsets.Count; i++) {

            FrameOffset fo = frameOffsets[i];

            if (fo.sprite == sprite.sprite) {

                if (selected && prevSprite != sprite.sprite) {

                    prevSprite = sprite.sprite;
                    
                }

                current = fo;

            }

            // Assigned for every entry, so after the loop this holds the last entry's offset, or
            // the default when the list is empty.
            offset = fo.offset;

        }

        // A sprite without an entry gets one appended to the serialized list, copying that offset.
        if (current == null) {

            current = new FrameOffset() {

                sprite = sprite.sprite,
                offset = offset

            };

            frameOffsets.Add(current);

        }
        
        transform.position += Vector3.one;
        transform.position -= Vector3.one;

        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(sprite.transform.position + (Vector3)current.offset, 0.005f);
        // Cleared on every call; OnDrawGizmosSelected sets it again while the object is selected.
        selected = false;

    }

    private void OnDrawGizmosSelected() {

        selected = true;

    }

}
