/*
 * Watches the player's grounded state each LateUpdate and plays dust where the player lands or
 * takes off. It also emits double-jump particles and head-bump particles. The first frame after
 * Start or Reset only records state, so stale values trigger nothing.
 */
using UnityEngine;

public class DustManager : MonoBehaviour
{
	public ParticleSystem dustParticles;

	public ParticleSystem headBumpParticles;

	public Miremex.Player player;

	private bool prevGrounded;

	private Vector2 prevPos;

	public ParticleSystem particlesDoubleJump;

	private bool skipFrame = true;

	private void Start()
	{
		// Detached so the particle systems stay where they were placed instead of following the
		// player.
		dustParticles.transform.parent = null;
		headBumpParticles.transform.parent = null;
		dustParticles.Stop();
		headBumpParticles.Stop();
		prevGrounded = player.state == player.states.regular && player.states.regular.grounded;
	}

	private void LateUpdate()
	{
		// jumpedBeforeLanding counts as grounded here, but prevGrounded is stored without it, so
		// this flag can register a landing against the stored state.
		bool grounded = (player.state == player.states.regular && player.states.regular.grounded) || player.jumpedBeforeLanding;
		if (player.state == player.states.petting)
		{
			grounded = true;
		}
		// Returns before prevGrounded and prevPos are stored, so they keep their values from
		// before death.
		if (player.state == player.states.death)
		{
			return;
		}
		if (!skipFrame)
		{
			// A grounded change takes priority; a double jump or head bump in the same frame plays
			// nothing.
			if (grounded != prevGrounded)
			{
				dustParticles.Play();
				if (grounded)
				{
					if (player.jumpedBeforeLanding)
					{
						dustParticles.transform.position = player.body.environment.FromPixelGrid(player.jumpedBeforeLandingPos);
					}
					else
					{
						dustParticles.transform.position = base.transform.position;
					}
				}
				else
				{
					// Takeoff dust goes at last frame's position, where the player left the
					// ground.
					dustParticles.transform.position = prevPos;
				}
			}
			else if (player.doubleJumpedThisFrame)
			{
				particlesDoubleJump.Emit(8);
			}
			else if (player.bumpedHeadThisFrame)
			{
				headBumpParticles.Play();
				headBumpParticles.transform.position = base.transform.position + new Vector3(0f, 0.36f);
			}
		}
		else
		{
			skipFrame = false;
		}
		prevGrounded = (player.state == player.states.regular && player.states.regular.grounded);
		if (player.state == player.states.petting)
		{
			prevGrounded = true;
		}
		prevPos = base.transform.position;
	}

	public void Play(Vector2? position = null)
	{
		dustParticles.Play();
		if (!position.HasValue)
		{
			dustParticles.transform.position = base.transform.position;
		}
		else
		{
			dustParticles.transform.position = position.Value;
		}
	}

	internal void Reset()
	{
		dustParticles.Clear();
		dustParticles.Stop();
		headBumpParticles.Clear();
		headBumpParticles.Stop();
		// Treats the player as grounded and skips the next frame, so a reset cannot spawn takeoff
		// dust.
		prevGrounded = true;
		prevPos = base.transform.position;
		particlesDoubleJump.Clear();
		skipFrame = true;
	}
}
