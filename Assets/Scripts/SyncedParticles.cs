/*
 * Each time the object is enabled, gives every particle system in a group one shared fresh random
 * seed, so systems within a group share random sequences while groups get independent seeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SyncParticles : MonoBehaviour {
    
    public List<Sync> syncs;

    void OnEnable() {
        for (int i = 0; i < syncs.Count; i++) {
            var sync = syncs[i];
            // Range(0, int.MaxValue) is never negative, so the uint cast keeps the value
            // unchanged.
            var seed = (uint) UnityEngine.Random.Range(0, int.MaxValue);
            for (int j = 0; j < sync.particles.Count; j++) {
                sync.particles[j].randomSeed = seed;
            }
        }
    }

    [Serializable] public class Sync {
        public List<ParticleSystem> particles;
    }

}
