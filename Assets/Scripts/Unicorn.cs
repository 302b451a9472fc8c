/*
 * Script-driven entity that hovers around its spawn point on the level cycle timer and turns to
 * face the player. It fades by driving the material's _FadeAmount together with its scale, where
 * fade 1 is hidden and 0 is shown. When the script actor raises Disappearing, it fades out, then
 * deactivates and calls scriptActor.OnEnable.
 */
using UnityEngine;

public class Unicorn : Miremex.EntityBase
{
	private Vector2 center;

	public Material material;

	private float fade;

	private bool disappearing;

	private Animator animator;

	public override void Prepare()
	{
		base.Prepare();
		scriptActor.Disappearing += ScriptActor_Disappearing;
		animator = GetComponent<Animator>();
	}

	private void OnDestroy()
	{
		if (scriptActor != null)
		{
			scriptActor.Disappearing -= ScriptActor_Disappearing;
		}
	}

	private void ScriptActor_Disappearing()
	{
		disappearing = true;
		FmodSoundPlayer.unicornDisappear.start();
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		center = base.transform.position;
		// immediate starts it fully shown; otherwise it starts hidden and fades in through
		// UpdateEntity, with _FadeAmount peaking at 0.6 and scale at 1.5.
		fade = (immediate ? 0f : 1f);
		material.SetFloat("_FadeAmount", fade * 0.6f);
		base.transform.localScale = Vector2.one * Mathf.Lerp(1f, 1.5f, fade);
		disappearing = false;
		sprite.flipX = Miremex.LevelManager.instance.player.transform.position.x > base.transform.position.x;
	}

	/// <summary>
	/// Each re-enable resets it to fully faded so it fades in again.
	/// </summary>
	private void OnEnable()
	{
		fade = 1f;
		disappearing = false;
		material.SetFloat("_FadeAmount", fade * 0.6f);
		base.transform.localScale = Vector2.one * Mathf.Lerp(1f, 1.5f, fade);
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		bool playerIsRight = Miremex.LevelManager.instance.player.transform.position.x > base.transform.position.x;
		if (sprite.flipX != playerIsRight)
		{
			animator.Play("SparklesTurn");
			sprite.flipX = playerIsRight;
		}
		// Halving the timer gives a horizontal sine with a period of 2 units of cycleTimer and a
		// vertical one of 4, both with 0.05 amplitude, tracing a figure-eight.
		float timer = Miremex.LevelManager.instance.cycleTimer / 2f;
		Vector2 drift = new Vector2(Mathf.Sin(timer * 360f * Mathf.Deg2Rad) * 0.05f, Mathf.Sin(timer * 180f * Mathf.Deg2Rad) * 0.05f);
		base.transform.position = center + drift;
		if (disappearing)
		{
			fade = Utilities.Approach(fade, 1f, 0.025f);
			// Skipping the script ends the fade immediately.
			if (Miremex.LevelManager.instance.skippingScript || fade == 1f)
			{
				base.gameObject.SetActive(false);
				scriptActor.OnEnable();
			}
		}
		else
		{
			fade = Utilities.Approach(fade, 0f, 0.025f);
		}
		material.SetFloat("_FadeAmount", fade * 0.6f);
		base.transform.localScale = Vector2.one * Mathf.Lerp(1f, 1.5f, fade);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		FmodSoundPlayer.unicornAppear.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		FmodSoundPlayer.unicornDisappear.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
	}

	internal void ShowFromScript()
	{
		if (!Miremex.LevelManager.instance.skippingScript)
		{
			FmodSoundPlayer.unicornAppear.start();
		}
	}
}
