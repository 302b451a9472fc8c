/*
 * Data asset holding a tile set's sprites and flags for body, lights, grass and laser particles.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class TileAsset : ScriptableObject
{
	public bool bodyEnabled;
	public bool lightsEnabled;
    public bool hasGrass;
    public bool laserParticlesEnabled = true;
    public List<Sprite> sprites;
}
