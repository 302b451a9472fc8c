/*
 * A pooled marker that returns itself to the blast radius pool on its fifth Update after enabling.
 * It can also spawn an explosion and play its sound.
 */
using UnityEngine;
using Miremex;

public class BlastRadius : MonoBehaviour
{
	int counter;
	[HideInInspector]
	public bool explodeAfter;

	private void OnEnable()
	{
		// Both values are reset on each enable, so a pooled instance starts its countdown again
		// and does not explode unless asked.
		counter = 0;
		explodeAfter = false;
	}

	void Update()
	{
		counter++;
		if(counter >= 5)
		{
			LevelManager.instance.blastRadiusPool.Return(this);

			if (explodeAfter)
			{
				LevelManager.instance.explosionPool.Get(false).Init(transform.position);
				FmodSoundPlayer.explosion.start();
			}
		}
	}
}
