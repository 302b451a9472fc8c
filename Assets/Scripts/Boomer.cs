/*
 * Shows or hides the Boomer and its cat by mode, and its light source follows the Boomer's enabled
 * state. Gone hides both objects, and Body hides only the Boomer. Any other mode restarts the idle
 * animation and shows both.
 */
using UnityEngine;
using static Level;
using LightsOut;

public class Boomer : MonoBehaviour
{
    public GameObject cat;
    public Animator animator;
    public LightSource lightSource;

    public void SetMode(BoomerMode mode)
    {
        if(mode == BoomerMode.Gone)
        {
            this.gameObject.SetActive(false);
            cat.SetActive(false);
        }
        else if(mode == BoomerMode.Body)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            animator.Play("BoomerIdle");
            this.gameObject.SetActive(true);
            cat.SetActive(true);
        }
    }

    private void OnDisable()
    {
        // The light may already be gone when this runs, so it is checked here but not in OnEnable.
        if (lightSource != null)
        {
            lightSource.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        lightSource.gameObject.SetActive(true);
    }
}
