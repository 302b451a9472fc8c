/*
 * Trigger box whose Hit kills the level's player with the given death mode, whatever entity is
 * passed in.
 */
using System;
using System.Collections.Generic;
using Miremex;
using TELMEVIO;

namespace Triggered
{
	public class Activator : Box
	{
		public void Hit(EntityBase entity, PlatformActor.DeathMode mode = PlatformActor.DeathMode.Normal)
		{
			LevelManager.instance.player.Die(mode, false);
		}

		private List<Trigger> results = new List<Trigger>();

		private List<Trigger> prevResults = new List<Trigger>();

		private Dictionary<Trigger, int> counters = new Dictionary<Trigger, int>();
	}
}
