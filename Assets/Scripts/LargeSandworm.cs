/*
 * Runs a boss sandworm that shoots through the level between two path points. It bursts up from
 * path[0], waits, then bursts down from path[1], and repeats. It kills the player on contact and
 * loses hp to bullets. UpdateEntity dispatches on state. Each frame it then builds a pixel-grid
 * box from protruded and dir, moves the two dust effects toward their shown or hidden positions,
 * handles player and bullet overlaps and shakes the worm by rumbler. Show activates the entity
 * after Init has left it inactive. A skipped script jumps past the intro.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Miniscript;

public class LargeSandworm : Miremex.EntityBase
{
	public static LargeSandworm instance;

	public GameObject worm;
	public GameObject dust;
	public GameObject dust2;
	public ParticleSystem dustParticles1;
	public ParticleSystem dustParticles2;

	public int dir = 1;
	/// <summary>
	/// Five bullet hits kill the worm.
	/// </summary>
	private int hp = 5;

	public State state;
	Animator animator;
	public Animator teethAnimator;

	int explosionCounter;
	Vector2 deathPosition;
	float delay;
	/// <summary>
	/// How far the worm has emerged; the worm's local y is (protruded - 1.6)·dir, so 0 leaves it
	/// 1.6 inside its anchor.
	/// </summary>
	float protruded;
	/// <summary>
	/// The script callback, invoked with null when the intro finishes and again when the worm
	/// starts moving up, or once on skip.
	/// </summary>
	Script.IntrinsicCallback callback;

	/// <summary>
	/// Ranges from 0 to 1 and scales a random shake of up to 0.04 applied to the worm.
	/// </summary>
	float rumbler;
	bool hideDust;
	bool hideTopDust;

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		FmodSoundPlayer.sandwormLoop.setVolume(1);
		instance = this;
		worm.transform.localPosition = new Vector2(0, -1.6f);
		delay = 1;
		animator = GetComponent<Animator>();
		dust.SetActive(true);
		dust2.SetActive(true);
		worm.SetActive(true);
		// The worm stays inactive until Show is called.
		gameObject.SetActive(false);
		hp = 5;
		rumbler = 0;
		protruded = 0;
		dir = 1;
		state = State.Appearing;
		hideDust = false;
		hideTopDust = true;
		explosionCounter = 0;
		Vector2 position = this.entityData.position + this.entityData.path[0];
		// Path points are in tiles of 0.16 units, shifted back half a tile: (10, 5) becomes (1.52,
		// 0.72).
		transform.position = position * 0.16f - new Vector2(0.08f, 0.08f);
		dust.transform.localPosition = new Vector2(0, -1.28f);
		dust.transform.localEulerAngles = new Vector2(0, 0);
		dust2.transform.localPosition = new Vector2(0, 2.3999999f);
		dust2.transform.localEulerAngles = new Vector3(0, 0, 180);
		worm.transform.localEulerAngles = new Vector2(0, 0);
		protruded = 0;
		rumbler = 0;
		worm.transform.localPosition = new Vector2(0, (protruded - 1.6f) * dir);
		if (gameObject.activeInHierarchy)
		{
			animator.Play("SandwormLargeNoHit", -1, 0f);
		}
		teethAnimator.speed = 1.25f;
		appearLerper = 0;
		dustParticles1.Stop(true);
		dustParticles2.Stop(true);
	}

	internal void Show(Script.IntrinsicCallback callback)
	{
		this.callback = callback;
		gameObject.SetActive(true);
		CameraManager.instance.rumbleConstant = 0.03f;
		if (Miremex.LevelManager.instance.skippingScript) {
			this.SkipIntro();
		} else {
			FmodSoundPlayer.mineBossRumble.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			FmodSoundPlayer.sandwormAppear.start();
		}
	}

	/// <summary>
	/// Jumps straight to PrepareToMoveUp fully emerged, with the intro's side effects (callback,
	/// debris loop, sounds) applied at once.
	/// </summary>
	private void SkipIntro()
	{
		callback?.Invoke(null);
		protruded = 1.6f;
		CameraManager.instance.rumbleConstant = 0f;
		delay = 1f;
		state = LargeSandworm.State.PrepareToMoveUp;
		Miremex.LevelManager.instance.debrisLoop.gameObject.SetActive(true);
		teethAnimator.speed = 0.3f;
		FmodSoundPlayer.sandwormAppear.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		FmodSoundPlayer.sandwormRespawn.start();
	}

	public override void UpdateEntity(Vector2Int movement)
	{
		switch (this.state)
		{
			case State.Appearing:
				this.UpdateAppearing();
				break;
			case State.PrepareToMoveUp:
				this.UpdatePrepareToMoveUp();
				break;
			case State.MovingUp:
				this.UpdateUp();
				break;
			case State.Waiting:
				this.UpdateWaiting();
				break;
			case State.AlmostDead:
				this.UpdateAlmostDead();
				break;
			case State.Dead:
				this.UpdateDead();
				break;
			case State.MovingDown:
				this.UpdateDown();
				break;
		}

		var player = Miremex.LevelManager.instance.player;
		// For dir 1 and a worm at y 0 with protruded 1.6, the box runs from -20.48 up to 0.48. For
		// dir -1 the box is mirrored, and it is always 0.84 wide.
		int top = dir == 1 ? Environment.defaultInstance.ToPixelGrid(this.transform.position.y + 0.48f + protruded - 1.6f) : Environment.defaultInstance.ToPixelGrid(this.transform.position.y + 20.48f - protruded + 1.6f);
		int bottom = dir == 1 ? Environment.defaultInstance.ToPixelGrid(this.transform.position.y - 20.48f + protruded - 1.6f) : Environment.defaultInstance.ToPixelGrid(this.transform.position.y - 0.48f - protruded + 1.6f);
		int left = Environment.defaultInstance.ToPixelGrid(this.transform.position.x - 0.42f);
		int right = Environment.defaultInstance.ToPixelGrid(this.transform.position.x + 0.42f);
		BoundingBox boundingBox = new BoundingBox(left, right, bottom, top);
		// The lower dust lerps toward ±1.28 when hidden and ±0.96 when shown, with the sign set by
		// dir.
		if (this.hideDust)
		{
			this.dustParticles1.Stop(true);
			if (this.dir == 1)
			{
				this.dust.transform.localPosition = Vector2.Lerp(this.dust.transform.localPosition, new Vector2(0, -1.28f), Utilities.deltaTime * 5);
			}
			else
			{
				this.dust.transform.localPosition = Vector2.Lerp(this.dust.transform.localPosition, new Vector2(0, 1.28f), Utilities.deltaTime * 5);
			}
		}
		else
		{
			if (!this.dustParticles1.isPlaying)
				this.dustParticles1.Play(true);
			if (this.dir == 1)
			{
				this.dust.transform.localPosition = Vector2.Lerp(this.dust.transform.localPosition, new Vector2(0, -0.96f), Utilities.deltaTime * 5);
			}
			else
			{
				this.dust.transform.localPosition = Vector2.Lerp(this.dust.transform.localPosition, new Vector2(0, 0.96f), Utilities.deltaTime * 5);
			}
		}

		// The top dust lerps toward ±2.4 when hidden and ±2.08 when shown, a little faster than
		// the lower dust.
		if (this.hideTopDust)
		{
			this.dustParticles2.Stop(true);
			if (this.dir == 1)
			{
				this.dust2.transform.localPosition = Vector2.Lerp(this.dust2.transform.localPosition, new Vector2(0, 2.3999999f), Utilities.deltaTime * 5);
			}
			else
			{
				this.dust2.transform.localPosition = Vector2.Lerp(this.dust2.transform.localPosition, new Vector2(0, -2.3999999f), Utilities.deltaTime * 5);
			}
		}
		else
		{
			if (!this.dustParticles2.isPlaying)
				this.dustParticles2.Play(true);
			if (this.dir == 1)
			{
				this.dust2.transform.localPosition = Vector2.Lerp(this.dust2.transform.localPosition, new Vector2(0, 2.08f), Utilities.deltaTime * 8);
			}
			else
			{
				this.dust2.transform.localPosition = Vector2.Lerp(this.dust2.transform.localPosition, new Vector2(0, -2.08f), Utilities.deltaTime * 8);
			}
		}

		// Contact kills the player in every state except Dead, including AlmostDead.
		if (state != State.Dead)
		{
			if (player.body.boundingBox.Overlaps(boundingBox))
			{
				player.Die(PlatformActor.DeathMode.Normal, false);
			}
		}
		// Dead and AlmostDead set rumbler themselves, so the decay applies only in the other
		// states.
		if (state != State.Dead && state != State.AlmostDead)
		{
			rumbler = Utilities.Approach(rumbler, 0, 0.01f);
		}

		// Each overlapping bullet is returned and sets off the hit animation, sound and a rumble
		// of 0.5, even after death; hp drops only while not Dead.
		for (int i = 0; i < Bullet.bullets.Count; i++)
		{
			var bullet = Bullet.bullets[i];
			if (bullet.boundingBox.Overlaps(boundingBox))
			{
				bullet.Return();
				rumbler = 0.5f;
				animator.Play("SandwormLargeHit", -1, 0f);
				FmodSoundPlayer.bulletHitSandworm.start();
				if (state != State.Dead)
				{
					hp--;
					i--;
					if (hp == 0)
					{
						// If the player is already dying, the loop exits here and the worm does
						// not enter Dead.
						if (player.state == player.states.death)
						{
							break;
						}
						else
						{
							// Otherwise every remaining bullet is returned and removed, and every
							// BulletShooter entity is paused.
							while (Bullet.bullets.Count > 0)
							{
								var remBullet = Bullet.bullets[Bullet.bullets.Count - 1];
								remBullet.Return();
								Bullet.bullets.Remove(remBullet);
							}
							foreach (Miremex.EntityBase entity in Miremex.LevelManager.instance.entities)
							{
								if (entity is BulletShooter)
									(entity as BulletShooter).paused = true;
							}
						}
						state = State.Dead;
						animator.Play("SandWormLargeFlicker", -1, 0f);
						delay = 1;
						break;
					}
					else
					{
						// A non-lethal hit moves the worm to AlmostDead, which only a later lethal
						// hit leaves.
						state = State.AlmostDead;
						CameraManager.instance.rumbleConstant = 0;
						CameraManager.instance.Rumble(0, 0.05f);
					}
				}
			}
		}

		var rumble = Random.insideUnitCircle * Mathf.Lerp(0, 0.04f, rumbler);
		this.worm.transform.localPosition = new Vector2(0, (protruded - 1.6f) * this.dir) + rumble;
	}

	private void UpdateDead()
	{
		// As the one-second flicker delay runs out, rumbler climbs from 0 to 1.
		rumbler = 1 - delay;
		hideDust = true;
		if (delay > 0)
		{
			delay -= Utilities.deltaTime;
			if (delay <= 0)
			{
				// Once the delay ends, the death position is captured, the entity's script runs
				// and the worm body is hidden.
				deathPosition = worm.transform.position;
				Miremex.LevelManager.instance.ExecuteScript(entityData.script);
				worm.SetActive(false);
			}
			Miremex.LevelManager.instance.debrisLoop.gameObject.SetActive(false);
		}
		else
		{
			// Counts frames after the delay: explosions fire on frames 1, 5 and 10, stepping 0.32
			// further into the opening each time, and the entity is deactivated on frame 15.
			explosionCounter++;
			if (this.dir == 1)
			{
				if (explosionCounter == 1)
				{
					this.AddExplosion(new Vector3(0, 0));
				}
				if (explosionCounter == 5)
				{
					this.AddExplosion(new Vector3(0, -0.32f));
				}
				if (explosionCounter == 10)
				{
					this.AddExplosion(new Vector3(0, -0.64f));
				}
				if (explosionCounter == 15)
				{
					this.gameObject.SetActive(false);
				}
			}
			else
			{
				if (explosionCounter == 1)
				{
					this.AddExplosion(new Vector3(0, 0));
				}
				if (explosionCounter == 5)
				{
					this.AddExplosion(new Vector3(0, 0.32f));
				}
				if (explosionCounter == 10)
				{
					this.AddExplosion(new Vector3(0, 0.64f));
				}
				if (explosionCounter == 15)
				{
					this.gameObject.SetActive(false);
				}
			}
		}
	}

	private void AddExplosion(Vector2 offset)
	{
		var explosion = Miremex.LevelManager.instance.explosionPool.Get();
		FmodSoundPlayer.explosion.start();
		explosion.Init(deathPosition + offset);
	}

	private void UpdateAlmostDead()
	{
		hideDust = false;
		rumbler = Utilities.Approach(rumbler, 0, Utilities.fs * 0.05f);
		// Settles toward 1.6 when anchored at path[0] and toward 2.5 when anchored at path[1].
		protruded = Mathf.Lerp(protruded, dir == 1 ? 1.6f : 2.5f, Utilities.deltaTime * 3);
		teethAnimator.speed = Utilities.Approach(teethAnimator.speed, 0.3f, 0.01f);
		// Stops the loop sound and hides the top dust once the worm is less than 3.5 out.
		if (protruded < 3.5f)
		{
			FmodSoundPlayer.sandwormLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			hideTopDust = true;
		}
	}

	float appearLerper;
	public AnimationCurve appearCurve;

	private float SmootherStep(float t)
	{
		// The smootherstep curve 6t⁵ - 15t⁴ + 10t³, with zero slope at 0 and 1; for example, t =
		// 0.5 gives 0.5.
		return t * t * t * (t * (6.0f * t - 15.0f) + 10.0f);
	}

	private void UpdateAppearing()
	{
		if (Miremex.LevelManager.instance.skippingScript) {
			this.SkipIntro();
			return;
		}
		teethAnimator.speed = Utilities.Approach(teethAnimator.speed, 0.3f, 0.01f);
		if (delay > 0)
		{
			delay -= Utilities.deltaTime;
		}
		else {
			float lastProtruded = protruded;
			// A step of 0.01 per frame makes the rise from 0 to 1.6 take about 100 frames once the
			// one-second delay is over.
			appearLerper += 0.01f;
			protruded = Mathf.Lerp(0, 1.6f, SmootherStep(appearLerper));
			// Crossing 0.4 on this frame sets off the debris burst, starts the debris loop and
			// startles the player, once per rise.
			if(lastProtruded < 0.4f && protruded >= 0.4f) {
				Miremex.LevelManager.instance.debrisBurst.Emit(20);
				Miremex.LevelManager.instance.debrisLoop.gameObject.SetActive(true);
				Miremex.LevelManager.instance.player.Startle();
			}
			if (Mathf.Abs(protruded - 1.6f) < 0.01f) {
				this.callback?.Invoke(null);
				CameraManager.instance.rumbleConstant = 0;
				delay = 1;
				protudeSpeed = 0.04f;
				appearLerper = 0;
				// The callback fires, a one-second pause starts and appearLerper resets for
				// PrepareToMoveUp.
				state = State.PrepareToMoveUp;
			}
		}
	}

	private void UpdatePrepareToMoveUp()
	{
		if (delay > 0)
		{
			teethAnimator.speed = Utilities.Approach(teethAnimator.speed, 0.3f, 0.01f);
			delay -= Utilities.deltaTime;
		}
		else
		{
			teethAnimator.speed = Utilities.Approach(teethAnimator.speed, 1.25f, 0.1f);
			appearLerper += 0.05f;
			// Pulls back from 1.6 to 1.5 over about 20 frames before the charge, speeding the
			// teeth back up to 1.25.
			protruded = Mathf.Lerp(1.6f, 1.5f,SmootherStep(appearLerper));
			if (Mathf.Approximately(protruded, 1.5f))
			{
				FmodSoundPlayer.sandwormLoop.start();
				Miremex.LevelManager.instance.debrisBurst.Emit(20);
				protudeSpeed = 0;
				this.callback?.Invoke(null);
				delay = 0.1f;
				CameraManager.instance.rumbleConstant = 0;
				state = State.MovingUp;
				Miremex.LevelManager.instance.debrisBurst.Emit(20);
			}
		}
	}

	float protudeSpeed;
	private void UpdateUp()
	{
		if (delay > 0)
		{
			this.delay -= Utilities.deltaTime;
			return;
		}
		bool halfEmerged = this.protruded >= 0.4f;
		bool fullyEmerged = this.protruded >= 3.0f;
		CameraManager.instance.rumbleConstant = 0.01f;
		// The speed ramps by 0.005 per frame up to 0.12 while protruded heads for 25.
		protudeSpeed = Utilities.Approach(protudeSpeed, 0.12f, 0.005f);
		this.protruded = Utilities.Approach(this.protruded, 25f, protudeSpeed);
		// Both threshold checks compare against values taken before the step, so each sound and
		// burst plays only on the frame the threshold is crossed.
		if (!halfEmerged && this.protruded >= 0.4f)
		{
			FmodSoundPlayer.sandwormAppearQuick.start();
			Miremex.LevelManager.instance.debrisBurst.Emit(20);
		}
		if (!fullyEmerged && this.protruded >= 3.0f)
		{
			FmodSoundPlayer.sandwormDisappear.start();
			Miremex.LevelManager.instance.debrisBurst.Emit(20);
		}
		if (this.protruded >= 20f)
		{
			this.hideDust = true;
			FmodSoundPlayer.sandwormLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}
		// The top dust shows only while protruded is between 2.8 and 24.
		if(this.protruded > 2.8f)
			this.hideTopDust = false;
		if (this.protruded >= 24f)
		{
			this.hideTopDust = true;
		}
		// At full length the worm is moved to path[1], flipped 180 degrees and reset to protruded
		// 0, and it waits 2 seconds before the downward pass.
		if (Mathf.Approximately(protruded, 25))
		{
			hideDust = true;
			CameraManager.instance.rumbleConstant = 0;
			this.delay = 2;
			this.state = State.Waiting;
			this.dir = -1;

			Vector2 position = this.entityData.position + this.entityData.path[1];
			transform.position = position * 0.16f - new Vector2(0.08f, 0.08f);
			dust.transform.localPosition = new Vector2(0, 1.28f);
			dust.transform.localEulerAngles = new Vector3(0, 0, 180);
			dust2.transform.localPosition = new Vector2(0, -2.3999999f);
			dust2.transform.localEulerAngles = new Vector2(0, 0);
			worm.transform.localEulerAngles = new Vector3(0, 0, 180);
			protruded = 0;
		}
	}

	private void UpdateWaiting()
	{
		if (delay > 0)
		{
			this.delay -= Utilities.deltaTime;
		}
		else
		{
			this.dust.SetActive(true);
			hideDust = false;
			FmodSoundPlayer.sandwormLoop.start();
			// dir chooses the next pass: dir 1 goes up from path[0], and dir -1 goes down from
			// path[1].
			if (this.dir == 1)
			{
				this.dust.transform.localPosition = new Vector2(0, -1.28f);
				this.dust2.transform.localPosition = new Vector2(0, 2.3999999f);
				this.state = State.MovingUp;
			}
			else
			{
				this.dust.transform.localPosition = new Vector2(0, 1.28f);
				this.dust2.transform.localPosition = new Vector2(0, -2.3999999f);
				this.state = State.MovingDown;
			}
			CameraManager.instance.rumbleConstant = 0.01f;
			delay = 1;
		}
	}
	private void UpdateDown()
	{
		if (delay > 0)
		{
			this.delay -= Utilities.deltaTime;
			return;
		}
		CameraManager.instance.rumbleConstant = 0.01f;
		bool halfEmerged = this.protruded >= 0.4f;
		bool fullyEmerged = this.protruded >= 3.0f;
		// Unlike UpdateUp, the step is a constant 0.12 with no speed ramp.
		this.protruded = Utilities.Approach(this.protruded, 25f, 0.12f);
		if (!halfEmerged && this.protruded >= 0.4f)
		{
			FmodSoundPlayer.sandwormAppearQuick.start();
			Miremex.LevelManager.instance.debrisBurst.Emit(20);
		}
		if (!fullyEmerged && this.protruded >= 3.0f)
		{
			FmodSoundPlayer.sandwormDisappear.start();
			Miremex.LevelManager.instance.debrisBurst.Emit(20);
		}
		if (this.protruded >= 20f)
		{
			this.hideDust = true;
			FmodSoundPlayer.sandwormLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}
		if (this.protruded > 2.8f)
			this.hideTopDust = false;
		if (this.protruded >= 24f)
		{
			this.hideTopDust = true;
		}
		// At full length the worm returns to path[0], unflipped, and waits before rising again.
		if (Mathf.Approximately(this.protruded, 25))
		{
			this.hideDust = true;
			CameraManager.instance.rumbleConstant = 0;
			this.delay = 2;
			this.state = State.Waiting;
			this.dir = 1;


			Vector2 position = this.entityData.position + this.entityData.path[0];
			this.transform.position = position * 0.16f - new Vector2(0.08f, 0.08f);
			this.dust.transform.localPosition = new Vector2(0, -1.28f);
			this.dust.transform.localEulerAngles = new Vector2(0, 0);
			this.dust2.transform.localPosition = new Vector2(0, 2.3999999f);
			this.dust2.transform.localEulerAngles = new Vector3(0, 0, 180);
			this.worm.transform.localEulerAngles = new Vector2(0, 0);
			this.protruded = 0;
		}
	}

	public enum State
	{
		Appearing,
		MovingUp,
		Waiting,
		PrepareToMoveUp,
		MovingDown,
		AlmostDead,
		Dead
	}

	/// <summary>
	/// Stops every sandworm sound event when the entity is disabled.
	/// </summary>
	public override void OnDisable()
	{
		base.OnDisable();
		FmodSoundPlayer.sandwormAppear.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		FmodSoundPlayer.sandwormAppearQuick.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		FmodSoundPlayer.sandwormDisappear.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		FmodSoundPlayer.sandwormLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
	}
}
