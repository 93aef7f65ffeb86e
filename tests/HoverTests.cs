/*
 * Drives the finale in room "boss 6" through the shared fixture. It waits out the cut-in, checks
 * that hover switches on, then holds arrow keys frame by frame and measures the player's
 * displacement for each of eight directions.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    [Collection("game")]
    public class HoverTests
    {
        readonly GameFixture game;
        public HoverTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// The finale: the PREMURKY cut-in plays on foot; its end brings CORRUPTMURKY and the INITFINALE trigger
        /// (LiteScripts.FinaleHoverTrigger), which turns hover on. A jump lifts the player off the ground, then the arrows fly
        /// them in eight directions.
        /// </summary>
        [Fact]
        public void TheFinalesTriggerTurnsHoverOnAndThePlayerFliesInEightDirections()
        {
            int level = Global.CurrentLevelIndex;
            try
            {
                // Level 11 is the finale's index; its "boss 6" room opens with the cut-in.
                Global.CurrentLevelIndex = 11;
                Assert.True(game.Goto("boss 6"));
                Player p = Scene.player;
                // HP is refilled every frame so damage during up to 1500 frames of cut-in cannot
                // end the run.
                Assert.True(game.Until(() => { Global.HP = 100; return Global.ENABLE == ControlState.enabled && FP.world._update.Any(e => e.label == "CORRUPTMURKY"); }, 1500),
                    "the cut-in never ended");
                Assert.False(p.hover);
                // Within 3 frames the trigger must have turned hover on and left the world.
                Assert.True(game.Until(() => p.hover && !FP.world._update.Any(e => e.label == "INITFINALE"), 3), "the trigger did not turn hover on");
                game.Press(Keys.A);
                // After the jump, 30 frames of Up lift the player clear of the ground before any
                // direction is measured.
                Fly(30, Keys.Up);
                foreach (var (dx, dy) in new[] { (0, -1), (1, -1), (1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0), (-1, -1) })
                {
                    float x = p.x, y = p.y;
                    // Keys.None is held for an axis that should not move.
                    Fly(8, dx < 0 ? Keys.Left : dx > 0 ? Keys.Right : Keys.None, dy < 0 ? Keys.Up : dy > 0 ? Keys.Down : Keys.None);
                    Assert.True(Moved(p.x - x, dx) && Moved(p.y - y, dy), $"({dx},{dy}) moved ({p.x - x},{p.y - y})");
                }
            }
            finally
            {
                // Restores the level index, since Global is shared with later tests.
                Global.CurrentLevelIndex = level;
                Fight.Leave(game);
            }
        }

        /// <summary>
        /// A moving axis must pass 6 pixels in the sign's direction and a still one stay within 4.
        /// With sign 1, d = 7 passes; with sign 0, d = -5 fails.
        /// </summary>
        static bool Moved(float d, int sign) => sign == 0 ? Math.Abs(d) < 4 : d * sign > 6;

        void Fly(int frames, params Keys[] keys)
        {
            game.Hold(keys);
            for (int i = 0; i < frames; i++) { Global.HP = 100; game.Frames(1); }
            game.Hold();
        }
    }
}
