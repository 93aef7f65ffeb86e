using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// Input replay (src/Controls.cs Replay, run by Game1.update each frame): Replay.Record writes the seed and the
    /// control bits to Replay.FilePath; Replay.Playing reseeds FP's random generator and feeds the bits back as the
    /// keyboard.
    /// </summary>
    [Collection("game")]
    public class ReplayTests
    {
        readonly GameFixture game;
        public ReplayTests(GameFixture game) { this.game = game; }

        // Control keys held from each frame on: walk right, jump while walking, shoot, then let go. The last
        // change comes after frame 256, so its frame number takes two bytes.
        static readonly (int from, Keys[] keys)[] run =
        {
            (0, new Keys[0]), (5, new[] { Keys.Right }), (60, new[] { Keys.Right, Keys.A }), (80, new[] { Keys.S }),
            (265, new[] { Keys.Left, Keys.A }), (275, new Keys[0]),
        };
        const int frames = 285;

        /// <summary>Starts the tutorial room afresh, then records the run's keys held, or plays them back with none
        /// held; returns the keys the game read and the player's position each frame, then a random draw.</summary>
        List<string> Run(bool record)
        {
            game.Goto("cutscenes");
            game.Goto("tutorial");
            if (record) Replay.Record = true; else Replay.Playing = true;
            var seen = new List<string>();
            for (int f = 0; f < frames; f++)
            {
                if (record) game.Hold(run.Last(r => r.from <= f).keys);
                game.Frames(1);
                seen.Add(string.Join("+", Game1.Input.GetPressedKeys().OrderBy(k => k)) + " " + Scene.player.x + "," + Scene.player.y);
            }
            Replay.Record = false;
            game.Hold();
            game.Frames(1);
            seen.Add("draw " + FP._random.Next());
            return seen;
        }

        [Fact]
        public void ARecordedRunPlaysBackTheSameKeysRandomDrawsAndPositions()
        {
            string file = Path.Combine(Path.GetTempPath(), "replay-" + Guid.NewGuid().ToString("N") + ".rep");
            string old = Replay.FilePath;
            try
            {
                Replay.FilePath = file;
                FP.randseed = -123456789; // a negative seed must survive the seed record too
                List<string> recorded = Run(true);

                byte[] data = File.ReadAllBytes(file);
                // Seed record, then [bits, frame high, mid, low]: the first frame, and each change of the held keys.
                Assert.Equal(BitConverter.GetBytes(-123456789).Reverse(), data.Take(4));
                Assert.Equal(new byte[] { 0x00, 0, 0, 0 }, data.Skip(4).Take(4));
                Assert.Equal(new byte[] { (byte)(CKey.left | CKey.jump), 0, 1, 9 }, data.Skip(data.Length - 8).Take(4));
                Assert.Equal(new byte[] { 0x00, 0, 1, 19 }, data.Skip(data.Length - 4));

                FP.randseed = 42;
                FP._random = new Random(42);
                List<string> played = Run(false);

                Assert.False(Replay.Playing);
                Assert.Equal(-123456789, FP.randseed);
                Assert.Equal(recorded, played);
                Assert.NotEqual(recorded[4].Split(' ')[1], recorded[frames - 1].Split(' ')[1]); // the player did move
            }
            finally
            {
                Replay.Record = Replay.Playing = false;
                Replay.FilePath = old;
                game.Hold();
                game.Goto("cutscenes");
                File.Delete(file);
            }
        }
    }
}
