/*
 * Plays a particle-system shockwave, chosen by name, at a world position. Deserialization
 * publishes the static instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShockwaveManager : MonoBehaviour, ISerializationCallbackReceiver
{
    public static ShockwaveManager instance;

    // one effect per shockwave, named after it ("Dash")
    public List<ParticleSystem> shockwaves;

    public void OnAfterDeserialize()
    {
        instance = this;
    }

    public void OnBeforeSerialize()
    {
    }

    public void DoShockWave(string name, Vector3 worldPos)
    {
        // Matches on the GameObject name, and Find returns null when nothing matches.
        ParticleSystem shockwave = shockwaves.Find(s => s.gameObject.name == name);
        shockwave.transform.position = worldPos;
        shockwave.Play();
    }
}
