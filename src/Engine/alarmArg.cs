/*
 * Holds one callback and its seconds left; tick sets destroy only once the timer is already at or
 * below zero before World.Elapsed is subtracted.
 */
using System;

namespace NowherePatrol.Engine
{
	public class alarmArg
	{
		public bool destroy;

		public Action func;

		public float timer = 0;

		public alarmArg(Single timer, Action func)
		{
			this.timer = timer;

			this.func = func;

			this.destroy = false;

		}

		public void tick()
		{
			if (timer <= 0)
				this.destroy = true;
			timer -= World.Elapsed;
		}
	}
}
