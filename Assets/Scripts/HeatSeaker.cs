/*
 * Enemy that homes in on the player while the player is in the fireball state and kills the player
 * on contact in any state. UpdateEntity chooses between chasing and resetting, runs the contact
 * test, and turns the sprite and light to face the player. Seekers share the static heatSeakers
 * list. Init adds to it, OnDisable removes from it, and Seak reads it so that no seeker steps
 * within 0.28 of another.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using Miremex;
using System.Collections.Generic;
using UnityEngine;

public class HeatSeaker : EntityBase
{
	public override void UpdateEntity(Vector2Int movement)
	{
		base.UpdateEntity(movement);
		// The OR makes this a latch. Once the player is seen in the regular state, canActivate
		// stays true. A seeker spawned during a fireball therefore waits for the player to return
		// to regular first.
		canActivate = Miremex.LevelManager.instance.player.state == Miremex.LevelManager.instance.player.states.regular || canActivate;

		Player player = Miremex.LevelManager.instance.player;
		Vector2 playerPos = (Vector2)player.transform.position + new Vector2(0, 0.15f);
		Vector2 thisPos = transform.position;
		if(player.state == player.states.fireball && player.states.fireball.inputDelay <= 0f && canActivate == true)
		{
			thisPos = Seak(playerPos, thisPos);
		}
		else
		{
			// These resets mean the next chase begins with the sound, the flash and a 0.12 second
			// pause.
			delay = 0.12f;
			speed = 0;
			showFlash = true;
		}

		if(player.state == player.states.fireball)
		{
			// A fireball uses one 0.22 circle, 0.2 above the player's pivot. Otherwise the player
			// is hit through two 0.18 circles, at 0.05 and 0.25 above the pivot.
			if(Vector2.Distance(thisPos, player.transform.position + new Vector3(0, 0.2f)) <= 0.22f)
			{
				player.Die(TELMEVIO.PlatformActor.DeathMode.Normal);
			}
		}
		else
		{
			if(Vector2.Distance(thisPos, player.transform.position + new Vector3(0, 0.05f)) <= 0.18f ||
				Vector2.Distance(thisPos, player.transform.position + new Vector3(0, 0.25f)) <= 0.18f)
			{
				player.Die(TELMEVIO.PlatformActor.DeathMode.Normal);
			}
		}
		flash.color = new Color(1, 1, 1, Mathf.Lerp(flash.color.a, 0, Utilities.deltaTime * 10f));
		flash.transform.localScale = Vector2.Lerp(flash.transform.localScale, Vector2.one, Utilities.deltaTime * 10f);

		bool isFlipped = player.transform.position.x < transform.position.x;
		// On a facing change, the turn animation restarts from frame 0.
		if (isFlipped != sprite.flipX)
		{
			animTimer = 0;
			sprite.flipX = isFlipped;
			sprite.sprite = turnFrames[0];
			flash.sprite = sprite.sprite;
		}
		light.localPosition = Vector3.Lerp(light.localPosition, new Vector3(isFlipped ? -0.1f : 0.1f, 0), Utilities.deltaTime * 5f);
		Animate();
	}

	Vector2 Seak(Vector2 playerPos, Vector2 thisPos)
	{
		if(showFlash == true)
		{
			FMOD.Studio.PLAYBACK_STATE state;
			FmodSoundPlayer.heatSeekerActivated.getPlaybackState(out state);
			// The sound is started only when it is not already playing or starting, so a running
			// instance is left alone.
			switch(state)
            {
                case FMOD.Studio.PLAYBACK_STATE.PLAYING:
                case FMOD.Studio.PLAYBACK_STATE.STARTING:
					break;
				default:
					FmodSoundPlayer.heatSeekerActivated.start();
					break;
			}
			
			flash.color = new Color(1, 1, 1, 0.75f);
			flash.transform.localScale = new Vector2(1.4f, 1.4f);
			showFlash = false;
		}
		if(delay > 0)
		{
			delay -= Utilities.deltaTime;
			return thisPos;
		}
		Vector2 direction = playerPos - thisPos;
		// speed is 0 on the first step after the delay, so the seeker does not move on that frame.
		thisPos += direction.normalized * speed;
		speed = Utilities.Approach(speed, 0.02f, 0.005f);
		bool collideWithAnother = false;
		for (int i = 0; i < heatSeakers.Count; i++)
		{
			HeatSeaker other = heatSeakers[i];
			if(other != this)
			{
				if(Vector2.Distance(thisPos, other.transform.position) <= 0.28f)
				{
					collideWithAnother = true;
				}
			}
		}
		// The whole step is discarded if it lands within 0.28 of any other seeker. Returning
		// transform.position makes the contact test use the position actually held.
		if(!collideWithAnother)
		{
			transform.position = thisPos;
		}
		return transform.position;
	}

	public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
	{
		base.Init(entityData, immediate, referencePosition);
		// Removing before adding keeps a single entry when Init runs again.
		if(heatSeakers.Contains(this))
		{
			heatSeakers.Remove(this);
		}
		heatSeakers.Add(this);

		flash.color = new Color(1, 1, 1, 0);
		flash.transform.localScale = new Vector2(1, 1);
		canActivate = Miremex.LevelManager.instance.player.state == Miremex.LevelManager.instance.player.states.regular;

		// At 12 frames per second, 10 seconds clamps to the last turn frame, so a fresh seeker
		// shows the finished turn.
		animTimer = 10;
		bool flip = Miremex.LevelManager.instance.player.transform.position.x < transform.position.x;
		sprite.flipX = flip;
		Animate();
	}

	public override void OnDisable()
	{
		base.OnDisable();

		heatSeakers.Remove(this);
	}

	void Animate()
	{
		// For example, animTimer 0.1 gives index 1. Large timers clamp to the last frame.
		int index = Mathf.FloorToInt(animTimer * 12);
		index = Mathf.Min(turnFrames.Count - 1, index);
		sprite.sprite = turnFrames[index];
		flash.sprite = sprite.sprite;
		animTimer += Utilities.deltaTime;
	}

	float delay;
	float speed;

	public static List<HeatSeaker> heatSeakers = new List<HeatSeaker>();

	bool showFlash;

	public SpriteRenderer flash;
	bool canActivate;
	public List<Sprite> turnFrames;
	float animTimer;
	public Transform light;
}
