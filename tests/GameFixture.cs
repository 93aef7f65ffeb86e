using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// Starts the program as src/Program.cs does (a real Game1 with Writelogs on, so an exception in a frame fails the
    /// test) in the output folder, and drives it frame by frame. Keys are held through MonoGame's own keyboard list,
    /// which Game1.update reads each frame.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly Game1 Game;
        /// <summary>What the start reached before any test ran: the first room and its entities' labels and scripts.</summary>
        public readonly string FirstRoom;
        public readonly List<(string label, string script)> FirstRoomEntities = new List<(string, string)>();
        static readonly FieldInfo keys = typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);

        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            if (Directory.Exists("saves")) Directory.Delete("saves", true);
            Game1.Writelogs = true;
            Game = new Game1();
            Game.RunOneFrame();
            // Game time is per frame (Game1.delta), so the frames need not wait for the clock; one update a frame
            // also keeps a late frame from running two.
            Game.IsFixedTimeStep = false;
            Frames(30);
            FirstRoom = Scene.LevelRoomName;
            foreach (var e in Game1.scene._update) FirstRoomEntities.Add((e.label, e.typelabel));
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++) Game.RunOneFrame();
        }

        /// <summary>Runs frames until the condition holds; false if it did not within max frames.</summary>
        public bool Until(Func<bool> condition, int max = 600)
        {
            for (int i = 0; i < max; i++)
            {
                if (condition()) return true;
                Game.RunOneFrame();
            }
            return condition();
        }

        public void Hold(params Keys[] held)
        {
            keys.SetValue(null, new List<Keys>(held));
        }

        /// <summary>Holds the keys for a few frames, then lets go for one.</summary>
        public void Press(params Keys[] pressed)
        {
            Hold(pressed);
            Frames(3);
            Hold();
            Frames(2);
        }

        /// <summary>Goes to a room as the game does (Scene.GotoLevel and its fade) and waits until it has loaded.</summary>
        public bool Goto(string room)
        {
            Scene.GotoLevel(room);
            bool loaded = Until(() => Scene.LevelRoomName == room && Scene.newLevel == "" && !Scene.reset);
            Frames(2);
            return loaded;
        }

        public void Dispose()
        {
            Hold();
            Game.Dispose();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
