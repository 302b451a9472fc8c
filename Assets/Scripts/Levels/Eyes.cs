/*
 * Draws a pair of pupils that look toward the player. They fade in after a half-second delay once
 * enabled, or fade out when disappearing is set. Both pupils always share one color and one
 * offset.
 */
using Miremex;
using UnityEngine;

public class Eyes : MonoBehaviour
{
    public float width = 0.025f;

    public SpriteRenderer leftPupil;

    public SpriteRenderer rightPupil;

    internal bool disappearing;

    private float delay;

    private void OnEnable()
    {
        leftPupil.color = (rightPupil.color = new Color(1f, 1f, 1f, 0f));
        delay = 0.5f;
    }

    private void LateUpdate()
    {
        Vector3 toPlayer = LevelManager.instance.player.transform.position - base.transform.position;
        // The offset points at the player with length width, then its vertical part is halved. A
        // player straight above gives (0, 0.0125) with the default width.
        Vector3 pupilOffset = toPlayer.normalized * width;
        pupilOffset.y /= 2f;
        if (disappearing)
        {
            // Disappearing cancels any remaining delay, so the fade-out starts at once.
            delay = 0f;
        }
        if (delay > 0f)
        {
            delay -= Utilities.deltaTime;
        }
        else
        {
            rightPupil.color = (leftPupil.color = new Color(1f, 1f, 1f, Utilities.Approach(leftPupil.color.a, disappearing ? 0f : 1f, disappearing ? 0.025f : 0.05f)));
        }
        leftPupil.transform.localPosition = (rightPupil.transform.localPosition = pupilOffset);
    }
}
