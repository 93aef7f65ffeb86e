using System;
using System.Collections.Generic;
using System.IO;

namespace NowherePatrol.Engine
{
	/// <summary>
	/// Watches the Scripts folder and sends each changed .cs path to the callback.
	/// </summary>
	public class FileWatcher {

		private static List<DateTime> ignore = new List<DateTime>();

		public delegate void callback(string file);

		private callback action;

		public static FileSystemWatcher watcher;

		private DateTime lastRead = DateTime.MinValue;

		public FileWatcher(callback action)
		{
			this.action = action;
			watcher = new FileSystemWatcher();
			// The folder is made if missing, since the watcher refuses a path that does not exist.
			watcher.Path = Directory.CreateDirectory(Environment.CurrentDirectory + "/Scripts/").FullName;
			
			watcher.Filter = "*.cs";
			watcher.NotifyFilter = NotifyFilters.FileName
				| NotifyFilters.Attributes
				| NotifyFilters.Size
				| NotifyFilters.LastWrite
				| NotifyFilters.LastAccess;
			watcher.Changed += new FileSystemEventHandler(watcher_Changed);
			watcher.Created += new FileSystemEventHandler(watcher_Changed);

			watcher.EnableRaisingEvents = true;
		}

		void watcher_Changed(object sender, FileSystemEventArgs e) {
			// One save can raise several events with the same write time; only the first of them
			// is handled.
			DateTime lastWriteTime = File.GetLastWriteTime(e.FullPath);
			try
			{
				if (lastWriteTime != lastRead)
				{
					lastRead = lastWriteTime;
					
					// Events are turned off during a reload and turned back on 30 frames later
					// (half a second), even when the event is skipped. The reload waits those 30
					// frames too, so a save made of several writes (truncate, then write) is
					// compiled once it is whole.
					watcher.EnableRaisingEvents = false;
					Alarm.addFromFrames(() => action(e.FullPath), 30);
					Console.WriteLine(e.FullPath + "\n" + e.ChangeType);
				}
				else return;
			}
			finally{
				Alarm.addFromFrames(delegate {
					watcher.EnableRaisingEvents = true;
				}, 30);
			}
		}

		public void Watch()
		{
		}
	}
}
