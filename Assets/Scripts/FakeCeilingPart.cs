/*
 * Drives one ceiling piece. Once told to fall, it waits longer the farther it sits from its
 * parent's centre, emits a debris burst, then speeds up downward while fading until it passes
 * below world y 0 and deactivates. Reset makes it ready for reuse.
 */
using UnityEngine;

public class FakeCeilingPart : MonoBehaviour
{
	internal SpriteRenderer sprite;
	internal bool falling;
	float delay;
	float speed;

	private void Awake()
	{
		sprite = GetComponent<SpriteRenderer>();
	}

	internal void Fall()
	{
		falling = true;
		// The delay grows with horizontal distance: a piece at x = 2 waits 2/4 + 0.5 = 1 second.
		delay = Mathf.Abs(transform.localPosition.x) / 4f + 0.5f;
	}

	private void Update()
	{
		
		if(falling)
		{
			if (delay > 0)
			{
				delay -= Utilities.deltaTime;
				if (delay <= 0)
					Miremex.LevelManager.instance.debrisBurst.Emit(3);
			}
			else
			{
				// Speed gains 0.002 per frame and is capped at 0.08, both scaled by timeScale.
				speed += 0.002f * Time.timeScale;
				if (speed > 0.08f)
					speed = 0.08f;
				transform.localPosition += new Vector3(0, -speed * Time.timeScale);
				sprite.color = Color.Lerp(sprite.color, new Color(1, 1, 1, 0), Utilities.deltaTime * 8);
				if (transform.position.y < 0)
					gameObject.SetActive(false);
			}
		}
	}

	internal void Reset()
	{
		falling = false;
		speed = 0;
		sprite.color = Color.white;
	}
}
