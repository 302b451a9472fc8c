/*
 * Draws a laser beam from this object along its local down direction. The beam grows after a short
 * delay, stops at the first obstacle, and kills the player on contact once a warm-up has ended.
 * OnEnable resets the timers. LateUpdate then runs the phases in order: a 0.2 s invisible delay,
 * then a 0.75 s warm-up in which the beam is harmless while its alpha rises, then a white flash
 * that eases to the configured color. Each frame the end point of the raycast places both the line
 * and the impact particles.
 */
using static Level;


using UnityEngine;

using TELMEVIO;

using Miremex;


public class SpiderBossLaser : MonoBehaviour
{

    [UnityEngine.Serialization.FormerlySerializedAs("renderer")]
    public LineRenderer lineRenderer;
    public LayerMask raycastLayerMask;
    public LayerMask playerLayerMask;
    float disabledTimer = 0.0f;
    float length;
    float delay;
    public ParticleSystem hit;
    public Color color;

    void OnEnable()
    {
        disabledTimer = 0.75f;
        delay = 0.2f;
        this.length = 0.0f;
        lineRenderer.useWorldSpace = true;
    }


    void OnDisable()
    {
        hit.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }



    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    static void DrawPoint(Vector2 point)
    {
        for (int i = 0; i < 100; i++)
            Debug.DrawLine(point, point + UnityEngine.Random.insideUnitCircle * 0.05f, Color.red);
    }

    void LateUpdate()
    {
        // Starts from last frame's color, so the alpha ramp and the lerp carry on between frames.
        Color actualColor = lineRenderer.startColor;
        if (delay > 0.0f)
        {
            delay -= Utilities.deltaTime;
            this.length = 0.0f;
            actualColor = color;
            // The beam is fully transparent and has zero length until the delay runs out.
            actualColor.a = 0.0f;
        }
        else
        {
            this.length = Utilities.Approach(this.length, 5.0f, 0.075f);
            if (this.disabledTimer > 0.0f)
            {
                this.disabledTimer -= Utilities.deltaTime;
                actualColor.a = Utilities.Approach(actualColor.a, 1.0f, 0.05f);
                if (this.disabledTimer <= 0.0f)
                {
                    // This happens only on the frame the warm-up runs out. The else branch below
                    // then eases this white toward color at ten times deltaTime per frame.
                    actualColor = Color.white;
                }
            }
            else
                actualColor = Color.Lerp(actualColor, color, Utilities.deltaTime * 10.0f);
        }

        lineRenderer.startColor = lineRenderer.endColor = actualColor;

        Vector2 from = this.transform.position;
        // Local (0, -length) means that rotating the object aims the beam.
        Vector2 to = this.transform.TransformPoint(new Vector3(0.0f, -this.length));

        var rayHit = Physics2D.Raycast(from, to - from, length, raycastLayerMask);
        if (rayHit.collider != null)
        {
            to = rayHit.point;
            // Storing the clipped distance makes next frame's growth resume from the obstacle, so
            // the beam does not pass it.
            length = (to - from).magnitude;
            if (hit.isStopped)
            {
                hit.Play(true);
            }
        }
        else
        {
            if (!hit.isStopped)
            {
                hit.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            }
        }

        lineRenderer.SetPosition(0, from);
        lineRenderer.SetPosition(1, to);
        hit.transform.position = to;

        if (Application.isEditor)
            Debug.DrawLine(from, to, Color.magenta);

        // A thin 0.02 radius cast along the clipped segment only, so an obstacle between laser and
        // player shields the player.
        if (this.disabledTimer <= 0.0f && !(Miremex.LevelManager.instance.player.state is TELMEVIO.PlatformActor.StateDeath))
        {
            var playerHit = Physics2D.CircleCast(from, 0.02f, to - from, (to - from).magnitude, playerLayerMask);
            if (playerHit.collider != null)
            {
                Miremex.LevelManager.instance.player.Die(PlatformActor.DeathMode.ElectricBlue);
            }
        }
    }
}
