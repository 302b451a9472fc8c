/*
 * Runs a scripted head that fades in after Init and fades out when its script actor raises
 * Disappearing. The fade value is sent to the material's "_FadeAmount" every update, stepping by
 * 0.015 toward 0 while showing and toward 1 while disappearing. The appear sound plays on the
 * second update after Init. The head is deactivated once the fade reaches 1, or at once when the
 * script is being skipped.
 */
using Miremex;
using UnityEngine;
using TELMEVIO;

public class GiantHead : EntityBase
{
	public Material material;

	private float fade;

	private bool disappearing;

	private int playStartSoundIn;

	public Eyes eyes;

	public override void Prepare()
	{
		base.Prepare();
		scriptActor.Disappearing += ScriptActor_Disappearing;
	}

	private void OnDestroy()
	{
		// Unsubscribes the handler added in Prepare.
		if (scriptActor != null)
		{
			scriptActor.Disappearing -= ScriptActor_Disappearing;
		}
	}

	private void ScriptActor_Disappearing()
	{
		disappearing = true;
		FmodSoundPlayer.headDisappear.start();
		eyes.disappearing = true;
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		fade = 1f;
		material.SetFloat("_FadeAmount", fade);
		disappearing = false;
		playStartSoundIn = 2;
		eyes.disappearing = false;
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		if (playStartSoundIn > 0)
		{
			playStartSoundIn--;
			if (playStartSoundIn == 0)
			{
				FmodSoundPlayer.headAppear.start();
			}
		}
		if (disappearing)
		{
			fade = Utilities.Approach(fade, 1f, 0.015f);
			if (LevelManager.instance.skippingScript || fade == 1f)
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			fade = Utilities.Approach(fade, 0f, 0.015f);
		}
		material.SetFloat("_FadeAmount", fade);
	}
}
