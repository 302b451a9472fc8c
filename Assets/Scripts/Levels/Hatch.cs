/*
 * Trapdoor of two boards with a solid body and two light-blocking surfaces that follow marker
 * transforms on the boards. Open either snaps to the final pose or sets a flag that UpdateEntity
 * turns into an animated swing. While closed, the boards dip slightly when the player rides the
 * hatch. Init registers the surfaces with the lighting manager and OnDisable removes them.
 */
using LightsOut;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class Hatch : EntityBase
{
    private int delay;

    private bool open;

    public Transform board1;

    public Transform board2;

    public Transform ls1p1;

    public Transform ls1p2;

    public Transform ls2p1;

    public Transform ls2p2;

    private LightingManager.Surface surface1;

    private LightingManager.Surface surface2;

    public void Open(bool immediately)
    {
        // The snap path applies at once the same end pose that the animated path eases toward,
        // then syncs the surfaces.
        if (immediately)
        {
            open = true;
            body.enabled = false;
            board1.transform.localPosition = new Vector2(-0.31f, 0.03f);
            board2.transform.localPosition = new Vector2(0.31f, 0.03f);
            board1.transform.eulerAngles = new Vector3(0f, 0f, 270f);
            board2.transform.eulerAngles = new Vector3(0f, 0f, 90f);
            UpdateSurfaces();
        }
        else
        {
            open = true;
            // Sets only the flag and the sound. The body is disabled and the boards rotated on the
            // first update after the start delay.
            FmodSoundPlayer.hatchOpen.start();
        }
    }

    public override void Prepare()
    {
        base.Prepare();
        // Endpoints start at zero and are filled by UpdateSurfaces from the marker transforms.
        surface1 = new LightingManager.Surface(Vector2.zero, Vector2.zero, true);
        surface2 = new LightingManager.Surface(Vector2.zero, Vector2.zero, true);
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        // UpdateEntity skips its first five calls after Init, base update included.
        delay = 5;
        open = false;
        body.offset = Vector2.zero;
        body.enabled = true;
        board1.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        board2.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        board1.transform.localPosition = new Vector2(-0.3f, 0.03f);
        board2.transform.localPosition = new Vector2(0.31f, 0.03f);
        UpdateSurfaces();
        LevelManager.instance.lightingManager.AddSurface(surface1);
        LevelManager.instance.lightingManager.AddSurface(surface2);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        if (delay > 0)
        {
            delay--;
            return;
        }
        if (open)
        {
            body.enabled = false;
            board1.transform.localPosition = new Vector2(-0.31f, 0.03f);
            board2.transform.localPosition = new Vector2(0.31f, 0.03f);
            // LerpAngle takes the short way round. It eases board1 toward 270 and board2 toward 90
            // by a fraction deltaTime * 10 of the remaining angle on each call.
            board1.transform.eulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(board1.transform.eulerAngles.z, 270f, Utilities.deltaTime * 10f));
            board2.transform.eulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(board2.transform.eulerAngles.z, 90f, Utilities.deltaTime * 10f));
        }
        else if (LevelManager.instance.player.body.IsRiding(body, Axes.Horizontal))
        {
            // The boards drop 0.01 while the player stands on the closed hatch.
            board1.transform.localPosition = new Vector2(-0.3f, 0.02f);
            board2.transform.localPosition = new Vector2(0.31f, 0.02f);
        }
        else
        {
            board1.transform.localPosition = new Vector2(-0.3f, 0.03f);
            board2.transform.localPosition = new Vector2(0.31f, 0.03f);
        }
        UpdateSurfaces();
        base.UpdateEntity(movement);
    }

    private void UpdateSurfaces()
    {
        surface1.P1 = ls1p1.transform.position;
        surface1.P2 = ls1p2.transform.position;
        surface2.P1 = ls2p1.transform.position;
        surface2.P2 = ls2p2.transform.position;
    }

    public override void OnDisable()
    {
        // The surfaces exist only after Prepare, hence the null checks.
        if (surface1 != null)
        {
            LevelManager.instance.lightingManager.RemoveSurface(surface1);
        }
        if (surface2 != null)
        {
            LevelManager.instance.lightingManager.RemoveSurface(surface2);
        }
    }
}
