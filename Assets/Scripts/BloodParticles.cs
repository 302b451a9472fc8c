/*
 * Each time this object is enabled, draws the newest recorded splatter at 1.5× opacity.
 */
using UnityEngine;
using Miremex;

public class BloodParticles : MonoBehaviour
{

    void OnEnable()
    {
        // Requires BloodManager.instance to be set and the state's splatter list to be non-empty.
        BloodManager.instance.AddSplatter(State.Current.bloodSplatters[State.Current.bloodSplatters.Count - 1], 1.5f);
    }
}
