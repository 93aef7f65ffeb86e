/*
 * Runs delayed callbacks from one static list that every Alarm instance shares. add, addFromFrames
 * and addCopy queue an alarmArg in that list. Each call to update ticks every queued alarm, unless
 * Scene.PAUSE or Game1.SteamOverlay is set. Alarms that report destroy are fired and removed in a
 * second pass after the ticking loop, so a callback may queue new alarms without disturbing that
 * loop.
 */
using System;
using System.Collections.Generic;

namespace NowherePatrol.Engine
{
	public class Alarm
	{
		private static List<alarmArg> alarmList = new List<alarmArg>();


		private static List<alarmArg> removeList = new List<alarmArg>();

		public delegate void callback();

		public Alarm()
		{
		}


		/** Clears all of the current alarm functions. */
		public static void ClearAll()
		{
			alarmList.Clear();
		}

		public static alarmArg add(Action f, float seconds)
		{
			alarmArg a = new alarmArg(seconds, f);
			alarmList.Add(a);
			return a;
		}
		
		public static alarmArg addFromFrames(Action f, int ticks)
		{
			// Ticks are converted at 60 per second, so 30 ticks become 0.5 seconds of timer.
			alarmArg a = new alarmArg((ticks/60f), f);
			alarmList.Add(a);
			return a;
		}

		/** Adds an alarmArg to the list */
		public static void add(alarmArg a)
		{
			alarmList.Add(a);
		}


		public static alarmArg addCopy(alarmArg a)
		{
			alarmArg temp = new alarmArg(a.timer, a.func); ;
			alarmList.Add(temp);
			return temp;
		}


		public void update()
		{

			if (!Scene.PAUSE && !Game1.SteamOverlay)
			{
				for (int i = 0; i < alarmList.Count; i++)
				{
					alarmArg a = alarmList[i];

					a.tick();

					if (a.destroy)
					{
						// Destroy
						removeList.Add(a);
					}

				}
			}

			// This pass runs even while paused, but removeList is always empty then, because it is
			// cleared at the end of every update.
			for (int i = 0; i < removeList.Count; i++)
			{
				alarmArg a = removeList[i];
				if (a.func != null)
					a.func();
				alarmList.Remove(a);

			}


			removeList.Clear();
		}
	}
}
