/*
 * A solid block that follows a PathFollower object and copies its position each update. Init
 * parents the follower at the block's origin while base initialisation runs, then detaches it so
 * it moves on its own. Return reattaches it, and OnDestroy destroys it. A movement sound plays
 * when the follower reaches a new path index and is not waiting, throttled by a static timestamp
 * to at most once per 0.1 s across all moving blocks.
 */
using UnityEngine;
using TELMEVIO;

public class MovingBlock : BoxEntity2
{
    private int prevIndex;
    public static float lastSoundPlayed;

    private void CreatePathFollower()
    {
        pathFollower = new GameObject("PathFollower::").AddComponent<PathFollower>();
        pathFollower.transform.parent = transform;
    }

    public override void Prepare()
    {
        base.Prepare();
        // Surfaces are updated by hand in UpdateEntity, after the block snaps to the follower.
        autoUpdateSurfaces = false;
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        if (pathFollower == null)
        {
            CreatePathFollower();
        }

        pathFollower.transform.parent = transform;
        pathFollower.transform.localPosition = Vector2.zero;
        base.Init(entityData, immediate, referencePosition);
        pathFollower.transform.parent = null;
        prevIndex = pathFollower.index;
        if (!pathFollower.waiting && Time.unscaledTime - lastSoundPlayed > 0.1f)
        {
            FmodSoundPlayer.movingBlock.start();
            lastSoundPlayed = Time.unscaledTime;
        }
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        // Snaps to the follower's pixel position rather than moving by a velocity.
        Vector2Int pixelPos = body.ToPixelGrid(pathFollower.transform.position);
        body.MoveToPixelGrid(pixelPos);
        UpdateSurfaces();

        if(prevIndex != pathFollower.index)
        {
            if (!pathFollower.waiting && Time.unscaledTime - lastSoundPlayed > 0.1f)
            {
                FmodSoundPlayer.movingBlock.start();
                lastSoundPlayed = Time.unscaledTime;
            }
            prevIndex = pathFollower.index;
        }
    }

    internal override void Return()
    {
        pathFollower.transform.parent = transform;
        base.Return();
    }

    private void OnDestroy()
    {
        if (pathFollower != null)
        {
            Destroy(pathFollower.gameObject);
        }
    }
}
