/*
 * Switches between screen effects by index, keeping at most one enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialEffectManager : MonoBehaviour, ISerializationCallbackReceiver
{
    public static SpecialEffectManager instance;

    // indexed by Level.Effect (Glitch1-3); -1 turns them all off
    public List<Behaviour> effects;

    public void OnAfterDeserialize()
    {
        instance = this;
    }

    public void OnBeforeSerialize()
    {
    }

    public void ActivateEffect(int index)
    {
        // Any out-of-range index, not only -1, leaves every effect disabled.
        for (int i = 0; i < effects.Count; i++)
        {
            effects[i].enabled = i == index;
        }
    }
}
