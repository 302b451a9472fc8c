/*
 * Fires a grid-aligned laser beam that grows or shrinks each update, stops at the nearest solid
 * body and turns at deflectors, redrawing itself as a jittered line. UpdateEntity first adjusts
 * maxLength. It then repeatedly calls Cast to find where each segment ends, CheckCollisions to
 * kill the player or break drones along it, and DrawBetween to append line points. When the first
 * body hit is a deflector, it follows the beam onto the other axis. The fields results and points
 * carry data between these calls within one update, and the static lasers list and CheckSound
 * drive one shared looping sound from how many beams are registered.
 */
using FMOD.Studio;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Miremex;

public class LaserShooterNew : Miremex.EntityBase
{
    /// <summary>
    /// While true the beam grows and can kill the player; while false it retracts by 32 pixels per
    /// update and can still break drones.
    /// </summary>
    internal bool shooting = true;

    /// <summary>
    /// Beams currently showing a segment; entries change only through AddToList and RemoveFromList,
    /// whose added flag keeps each beam in at most once.
    /// </summary>
    public static List<LaserShooterNew> lasers = new();

    public Axes axis;
    /// <summary>
    /// Pixel budget for the whole beam, shared by every segment including those after a deflection,
    /// and clamped each update to the length actually drawn.
    /// </summary>
    public int maxLength;
    public ParticleSystem flash;
    public ParticleSystem hit;
    public LineRenderer line;
    public int direction = 1;

    private bool added;
    private Vector2Int movement;
    /// <summary>
    /// Bodies found by the last Cast, nearest first; UpdateEntity reads results[0] right after Cast
    /// to decide whether to deflect.
    /// </summary>
    private readonly List<Body> results = new();
    /// <summary>
    /// Line vertices relative to this transform, cleared and rebuilt every update by DrawBetween.
    /// </summary>
    private readonly List<Vector2> points = new();

    /// <summary>
    /// Converts through the default environment's grid; elsewhere this class turns pixels into
    /// world units by multiplying by 0.01.
    /// </summary>
    public Vector2Int ToPixelGrid(Vector2 v)
	{
        return Environment.defaultInstance.ToPixelGrid(v);
	}

    public int ToPixelGrid(float v)
    {
        return Environment.defaultInstance.ToPixelGrid(v);
    }

    public Vector2 FromPixelGrid(Vector2Int v)
    {
        return Environment.defaultInstance.FromPixelGrid(v);
    }

    public float FromPixelGrid(int v)
    {
        return Environment.defaultInstance.FromPixelGrid(v);
    }

    public override void Prepare()
	{
        base.Prepare();
	}

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
        base.Init(entityData, immediate, referencePosition);
        // An immediate spawn starts at 640 pixels so the beam shows its full reach at once;
        // otherwise it grows from zero.
        if (immediate)
        {
            maxLength = 640;
        }
        else
        {
            maxLength = 0;
        }
        AddToList();
        // Re-evaluates the shared sound after registering; within this class the sound is
        // otherwise checked only in OnDisable.
        CheckSound();
        shooting = true;
    }

    private void AddToList()
    {
        if (added) return;
        added = true;
        lasers.Add(this);
    }

    private void RemoveFromList()
    {
        if (!added) return;
        added = false;
        lasers.Remove(this);
    }

    /// <summary>
    /// Compares the laserPlaying flag with whether any beam is registered, so repeated calls
    /// neither restart a playing sound nor stop a silent one.
    /// </summary>
    public static void CheckSound()
    {
        bool wasPlaying = FmodSoundPlayer.laserPlaying;
        if (!wasPlaying && lasers.Count > 0)
        {
            FmodSoundPlayer.laser.start();
            FmodSoundPlayer.laserPlaying = true;
        }
        if (wasPlaying && lasers.Count == 0)
        {
            FmodSoundPlayer.laser.stop(STOP_MODE.ALLOWFADEOUT);
            FmodSoundPlayer.laserPlaying = false;
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Unregistering before CheckSound lets the last disabled beam see an empty list and fade
        // the sound out.
        RemoveFromList();
        CheckSound();
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        Vector3 p1 = transform.position;
        base.UpdateEntity(movement);
        Vector3 p2 = transform.position;
        // Own movement this update in pixels (world delta times 100, rounded), used by
        // CheckCollisions to stretch its hit box.
        Vector2Int delta = new((int)Mathf.Round((p2.x - p1.x) * 100), (int)Mathf.Round((p2.y - p1.y) * 100));

        Axes nextAxis = axis;
        int nextDirection = direction;

        Vector2Int origin = ToPixelGrid(transform.position);
        int loops = 0;
        int totalLength = 0;

        points.Clear();

        // Pulses between 0.2 and 1.0, then scaled to 0.12..0.6; it only controls how far line
        // points jitter.
        float intensity = Mathf.Sin(Time.time * 8f) * 0.4f + 0.6f;
        intensity *= 0.6f;

        if (shooting)
        {
            // Grows 16 pixels per update, or 128 when the level makes lasers immediate; the clamp
            // at the end of the update cuts it back to the drawn length.
            maxLength += LevelManager.instance.immediateLasers ? 8 * 16 : 16;
        }
        else
        {
            // Retracts 32 pixels per update, never below zero.
            maxLength -= 2 * 16;
            if (maxLength < 0)
            {
                maxLength = 0;
            }
        }

        int segmentIndex = 0;
        while (true)
        {
            // Caps the beam at 101 segments so a chain of deflections cannot keep the loop going
            // forever.
            if (loops++ > 100) break;
            // Each segment may use only what is left of maxLength after the segments before it.
            Vector2Int hit = Cast(origin, nextAxis, nextDirection, maxLength - totalLength);
            // A hit edge behind the origin, possible when the origin sits inside a solid body,
            // collapses to the origin and gives a zero-length segment.
            if (nextAxis == Axes.Vertical)
            {
                if (nextDirection == -1 && hit.y > origin.y) { hit = origin; }
                else if (nextDirection == 1 && hit.y < origin.y) { hit = origin; }
            }
            else
            {
                if (nextDirection == -1 && hit.x > origin.x) { hit = origin; }
                else if (nextDirection == 1 && hit.x < origin.x) { hit = origin; }
            }


            int dist = Mathf.RoundToInt(Vector2Int.Distance(origin, hit));
            // Segments of 2 pixels or less count as empty: the flash hides if this is the first
            // segment, and an empty first segment unregisters the beam while a later one keeps it
            // registered.
            if (dist <= 2)
            {
                if (segmentIndex == 0) this.flash.gameObject.SetActive(false);
                this.hit.gameObject.SetActive(false);
                if (segmentIndex == 0)
                {
                    RemoveFromList();

                }
                else
                {
                    AddToList();
                }
            }
            else
            {
                AddToList();
                if (segmentIndex == 0) this.flash.gameObject.SetActive(true);
                this.hit.gameObject.SetActive(true);
            }
            ++segmentIndex;
            // The running total feeds both the next Cast budget and the final maxLength clamp.
            totalLength += dist;

            CheckCollisions(origin, hit, delta);

            // Pixel points become world units at 0.01 per pixel; the line uses half-unit steps
            // with a jitter factor of 0.25 times intensity.
            DrawBetween((Vector2)origin * 0.01f, (Vector2)hit * 0.01f, 0.25f * intensity, 0.5f);

            // The hit particle ends up at the end of the last segment drawn.
            this.hit.transform.position = (Vector2)hit * 0.01f;

            // Cast leaves results sorted nearest first, so results[0] is the body that stopped
            // this segment; any other kind of body ends the beam.
            if (results.Count > 0 && results[0] is DeflectingBody)
            {
                DeflectingBody deflectingBody = results[0] as DeflectingBody;
                
                if (nextAxis == Axes.Vertical)
                {
                    // Turns only when the beam meets the deflector within 2 pixels of its centre
                    // and the deflector's vertical direction differs from the beam's; the new
                    // segment starts 16 pixels from the deflector centre along its horizontal
                    // direction.
                    if (Mathf.Abs(deflectingBody.pixelPosition.x - hit.x) > 2 || deflectingBody.verticalDirection == nextDirection) break;
                    nextAxis = Axes.Horizontal;
                    nextDirection = deflectingBody.horizontalDirection;
                    deflectingBody.deflector.on = true;
                    origin = deflectingBody.pixelPosition + new Vector2Int(16 * nextDirection, 0);
                }
                else
                {
                    // Same test on the other axis; the new vertical segment starts 16 pixels from
                    // the deflector centre along its vertical direction.
                    if (Mathf.Abs(deflectingBody.pixelPosition.y - hit.y) > 2 || deflectingBody.horizontalDirection == nextDirection) break;
                    nextAxis = Axes.Vertical;
                    nextDirection = deflectingBody.verticalDirection;
                    deflectingBody.deflector.on = true;
                    origin = deflectingBody.pixelPosition + new Vector2Int(0, 16 * nextDirection);
                }
            }
            else
            {
                break;
            }
        }

        // A shooter at or below y = -0.25 world units is unregistered even if its beam is drawn.
        if (transform.position.y <= -0.25)
        {
            RemoveFromList();
        }

        // Copies the points of every segment into the line in one pass.
        this.line.positionCount = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            this.line.SetPosition(i, points[i]);
        }

        // Keeps maxLength from running past what was drawn: blocked at 200 pixels after growing to
        // 216, it drops back to 200, so when the obstacle leaves the beam extends again at the
        // growth rate.
        maxLength = Mathf.Min(maxLength, totalLength);
    }

    /// <summary>
    /// Builds a box around the segment and stretches it back along the shooter's own movement so
    /// anything it swept over this update is still hit.
    /// </summary>
    private void CheckCollisions(Vector2Int p1, Vector2Int p2, Vector2Int delta)
    {
        Vector2Int center = new((p1.x + p2.x) / 2, (p1.y + p2.y) / 2);
        // Half the segment's span on each axis (integer division), raised to at least 3 pixels (16
        // / 5 in integer math) so the straight segment's zero-width axis still has thickness.
        Vector2Int size = new Vector2Int(Mathf.Abs(p2.x - p1.x) / 2, Mathf.Abs(p2.y - p1.y) / 2);
        size.x = Mathf.Max(size.x, 16 / 5);
        size.y = Mathf.Max(size.y, 16 / 5);
        BoundingBox box = new BoundingBox(center, size);

        // Moving right by 5 pixels pushes the left edge back by 10; vertical movement stretches
        // the trailing edge by the delta only once.
        if (delta.x > 0)
        {
            box.left -= delta.x * 2;
        }
        if (delta.x < 0)
        {
            box.right -= delta.x * 2;
        }
        if (delta.y > 0)
        {
            box.bottom -= delta.y;
        }
        if (delta.y < 0)
        {
            box.top -= delta.y;
        }

        Miremex.Player player = LevelManager.instance.player;
        // The player is killed only while shooting; drones below are broken either way.
        if (shooting)
        {
            if (player.hitbox.boundingBox.Overlaps(box))
            {
                player.Die(PlatformActor.DeathMode.Electric, false);
            }
        }

        for (int i = 0; i < LevelManager.instance.enemies.Count; i++)
        {
            Miremex.EntityBase entity = LevelManager.instance.enemies[i];
            if (entity is SimpleDrone)
            {
                if (entity.trigger.boundingBox.Overlaps(box))
                {
                    (entity as SimpleDrone).Break();
                    // Steps the index back so that, if Break takes the drone out of the enemies
                    // list, the entry shifted into slot i is still checked.
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Marches from origin in 16-pixel steps with the probe one pixel ahead of the returned
    /// position. Example: going right from (0,0) with maxLength 40 and nothing in the way, probes
    /// land on x = 1, 17, 33 and 41, and it returns (40,0).
    /// </summary>
    private Vector2Int Cast(Vector2Int origin, Axes axis, int direction, int maxLength)
    {
        results.Clear();

        int step = 16;

        Vector2Int next = Vector2Int.zero;
        switch (axis)
        {
            case Axes.Horizontal: next = Vector2Int.right * direction; break;
            case Axes.Vertical: next = Vector2Int.up * direction; break;
        }

        Vector2Int pos1 = origin + next;
        int loops = 0;
        Vector2Int pos2 = origin;
        int totalLength = 0;
        while (true)
        {
            Environment.Sector sector = Environment.defaultInstance.GetSectorForCoordinates(pos1);
            for (int i = 0; i < sector.bodies.Count; ++i)
            {
                Body sectorBody = sector.bodies[i];
                if (sectorBody.boundingBox.ContainsPoint(pos1) && sectorBody.type == Body.Types.Solid)
                {
                    results.Add(sectorBody);
                }
            }
            // A solid body returns at once, before the budget check, so the final probe position
            // is still tested.
            if (results.Count > 0)
            {
                if (results.Count > 1)
                {
                    // Sorts by the edge facing the beam; multiplying by direction makes the order
                    // ascending when moving positive and descending when moving negative, putting
                    // the nearest body first.
                    results.Sort((Body a, Body b) =>
                    {
                        BoundingBox boundingBox = a.boundingBox;
                        int A_side = boundingBox.GetEdge(axis, -direction);
                        return A_side.CompareTo(b.boundingBox.GetEdge(axis, -direction)) * direction;
                    });
                }
                if (axis == Axes.Vertical)
                {
                    // The returned point keeps origin's other coordinate, so segments stay
                    // axis-aligned.
                    return new Vector2Int(origin.x, results[0].boundingBox.GetEdge(axis, -direction));
                }
                else
                {
                    return new Vector2Int(results[0].boundingBox.GetEdge(axis, -direction), origin.y);
                }
            }
            if (totalLength >= maxLength)
            {
                break;
            }
            // The last step is shortened so the march stops exactly at maxLength.
            int length = Mathf.Min(step, maxLength - totalLength);
            pos1 += next * length;
            pos2 += next * length;
            totalLength += length;

            // Stops once the probe leaves -64..416 vertically or -64..704 horizontally, in pixels.
            if (pos1.y < -4 * 16 || pos1.y > 26 * 16 || pos1.x < -4 * 16 || pos1.x > 44 * 16)
            {
                break;
            }

            if (loops++ > 100)
            {
                break;
            }
        }
        // With no body found, returns the position one pixel behind the last probe.
        return pos2;
    }

    /// <summary>
    /// Appends a jagged run of points from p1 to p2, about segmentSize apart and relative to this
    /// transform; only the first and final points are unjittered.
    /// </summary>
    private void DrawBetween(Vector2 p1, Vector2 p2, float intensity, float segmentSize)
    {
        // Segments of one pixel (0.01 units) or less add no points.
        if (Vector2.Distance(p1, p2) <= 0.01f) return;

        p1 -= (Vector2)transform.position;
        p2 -= (Vector2)transform.position;

        if (segmentSize == 0f)
        {
            return;
        }

        float dist = Vector2.Distance(p1, p2);
        if (dist <= 0.00001f)
        {
            return;
        }

        // The count may be fractional and the loop runs to its ceiling: a 1.2-unit segment with
        // size 0.5 gives 2.4, so three points come before p2.
        float segments = dist / segmentSize;

        Vector2 segment = (p2 - p1) / segments;
        Vector2 pos = p1;
        for (int i = 0; i < segments; ++i)
        {
            if (i == 0)
            {
                points.Add(pos);
                pos += segment;
                continue;
            }
            // insideUnitSphere is flattened to 2D and scaled to at most 0.66 times segmentSize
            // times intensity.
            points.Add(pos + (Vector2)UnityEngine.Random.insideUnitSphere * (segmentSize * 0.66f * intensity));
            pos += segment;
        }
        points.Add(p2);
    }
}
