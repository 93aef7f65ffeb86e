/*
 * Drives boss 5 ("GIANT") to a win or to a failed encore through the Fight helpers, then steps
 * through the results menus by pressing keys on a timer until the scene reaches the expected room.
 * Each test saves the globals it changes and puts them back in finally, where Fight.Leave also
 * restores the weapon and time scale and returns to "tutorial". The tests share the "game"
 * collection, so xUnit runs them one at a time on one game instance.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    [Collection("game")]
    public class Boss5WinTests
    {
        readonly GameFixture game;
        public Boss5WinTests(GameFixture game) { this.game = game; }

        /// <summary>Boss 5's win in Endurance: the results fade out in the room, the PREMURKY cut-in plays, and its end
        /// leaves for level select, which goes on to the next stage (good end), or for the ending (bad end).</summary>
        [Theory]
        [InlineData(true, "boss ex1")]
        [InlineData(false, "cutscenes")]
        public void MurkysWinBridgesThroughTheCutInToTheNextStageOrTheEnding(bool good, string next)
        {
            // Clone is a shallow copy of the array, so assigning it back in finally undoes the
            // slot assignments below.
            var saved = (LBRecord[])Level.temp.Clone();
            var mode = Global.Mode; var done = Global.TutorialDone;
            try
            {
                Global.Mode = GameMode.Endurance; Global.TutorialDone = true; Global.CurrentLevelIndex = 8;
                // Slots 1 to 8 get a record carrying each level's BestScore for the good end, or
                // LBRecord.Empty for the bad end; this choice alone sends the win to "boss ex1" or
                // to "cutscenes".
                for (int i = 1; i < 9; i++)
                    Level.temp[i] = good ? new LBRecord(i, 0, 0, 1, Global.LevelList[i].BestScore, Cheevo.NONE) : LBRecord.Empty();
                var boss = Fight.Enter(game, "boss 5", "GIANT");
                Fight.Kill(game, boss);
                // PREMURKY must already exist as soon as the kill ends the level, before any
                // results menu is answered.
                Assert.Contains(FP.world._update, e => e.label == "PREMURKY");
                // Through the results and their menus (badge, then "no" on the leaderboard overwrite).
                Assert.True(game.Until(() =>
                {
                    // Holding the player's HP at 100 every frame keeps a stray hit from ending the
                    // run while the menus are being worked through.
                    if (Scene.player != null) Global.HP = 100;
                    // Pressing only on every 20th value of Scene.t gives each menu time to open,
                    // and checking the room stops presses from reaching menus after the room
                    // changes.
                    if (Scene.t % 20 == 0 && Scene.LevelRoomName == "boss 5")
                    {
                        // On the overwrite prompt, Right moves to "no" before A confirms it.
                        if (Button.Current != null && Button.Current.label == "overwrite") game.Press(Keys.Right);
                        game.Press(Keys.A);
                    }
                    return Scene.LevelRoomName == next;
                }, 2400), "boss 5's win never went on to " + next);
            }
            finally
            {
                Level.temp = saved; Global.Mode = mode; Global.TutorialDone = done;
                Fight.Leave(game);
            }
        }

        /// <summary>In Level Select the win prompt answered "no" after the cut-in has ended still leaves for level select.</summary>
        [Fact]
        public void MurkysWinPromptAnsweredAfterTheCutInLeavesForLevelSelect()
        {
            var mode = Global.Mode; var send = Global.SaveSetting;
            try
            {
                Global.Mode = GameMode.LevelSelect; Global.SaveSetting = Lbsend.No; Global.CurrentLevelIndex = 8;
                var boss = Fight.Enter(game, "boss 5", "GIANT");
                Fight.Kill(game, boss);
                // Among the "event" entities, the persistent handler with the longest SceneLength
                // is taken as the cut-in; OrderBy followed by Last picks the largest, and Last
                // throws if none match.
                var cutin = FP.world._update.Where(e => e.label == "event").Select(e => e.UpdateAction.Target).OfType<SceneEventHandler>()
                    .Where(h => h.Persistent).OrderBy(h => h.SceneLength).Last();
                Assert.True(game.Until(() =>
                {
                    if (Scene.player != null) Global.HP = 100;
                    // A is held back while the win prompt is up, so the prompt stays open until
                    // the cut-in has run out.
                    if (Button.Current?.label != "win" && Scene.t % 20 == 0) game.Press(Keys.A);
                    return cutin.SceneLength <= 0 && Button.Current?.label == "win";
                }, 2400), "the cut-in and the win prompt never met");
                // Right then A answers the win prompt "no".
                game.Press(Keys.Right);
                game.Press(Keys.A);
                Assert.True(game.Until(() => Scene.LevelRoomName == "menus" && Button.Current?.label == "level select", 600));
            }
            finally
            {
                Global.Mode = mode; Global.SaveSetting = send;
                Fight.Leave(game);
            }
        }

        /// <summary>Dying in MURKY's encore ends the stage with MURKY alive (no cut-in); the results, their win prompt
        /// answered "no", fade out and leave for level select.</summary>
        [Fact]
        public void DyingInMurkysEncoreLeavesThroughTheResultsForLevelSelect()
        {
            var mode = Global.Mode; var send = Global.SaveSetting; bool bonused = Global.Bonused;
            try
            {
                Global.Mode = GameMode.LevelSelect; Global.SaveSetting = Lbsend.No; Global.CurrentLevelIndex = 8;
                var boss = Fight.Enter(game, "boss 5", "GIANT");
                // One real hit on the first weak point comes first; currenthits is then reset to 0
                // so the kill counts as no-hit, which together with Bonused false starts the
                // encore.
                Fight.Shoot(game, boss, 120, ((List<ScriptFoe>)Fight.Field(boss, "weakness"))[0]);
                Global.currenthits = 0;
                Global.Bonused = false;
                boss.HP = 0;
                Assert.True(game.Until(() => { Global.HP = 100; return Global.Bonused; }, 30), "no encore");
                // Zeroing the player's HP during the encore is the death that should end the stage
                // with MURKY alive.
                Global.HP = 0;
                Assert.True(game.Until(() => FP.GetEntity("manualLEVELEND") != null, 600), "the failed encore never ended the level");
                Assert.True(game.Until(() =>
                {
                    if (Scene.t % 20 == 0 && Scene.LevelRoomName == "boss 5")
                    {
                        if (Button.Current?.label == "win") game.Press(Keys.Right);
                        game.Press(Keys.A);
                    }
                    return Scene.LevelRoomName == "menus" && Button.Current?.label == "level select";
                }, 2400), "the results of the failed encore never left boss 5");
            }
            finally
            {
                Global.Mode = mode; Global.SaveSetting = send; Global.Bonused = bonused;
                Fight.Leave(game);
            }
        }
    }
}
