/*
 * Controls one flame's particles and its burning trigger: the trigger burns an activator only
 * while isOn is true and easy mode is off. isOn reads the first particle system's emission, so the
 * list must not be empty.
 */
using System.Collections.Generic;
using Triggered;
using UnityEngine;
using TELMEVIO;

public class FlamingPlatformFlame : MonoBehaviour
{
	private Trigger trigger;

	public List<ParticleSystem> particles;

	private void Start()
	{
		trigger = GetComponent<Trigger>();
		trigger.OnStay += delegate (Trigger trigger, Activator activator, int frames)
		{
			if (State.Current.EasyMode)
			{
				return;
			}
			if (isOn)
			{
				activator.Hit(null, PlatformActor.DeathMode.Burn);
			}
		};
	}

	public bool isOn
	{
		get
		{
			return particles[0].emission.enabled;
		}
		set
		{
			foreach (ParticleSystem particleSystem in particles)
			{
				ParticleSystem.EmissionModule emission = particleSystem.emission;
				emission.enabled = value;
			}
		}
	}
}
