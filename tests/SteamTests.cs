/*
 * Tests achievements, leaderboard upload and download, the level select leaderboard pop-up, and
 * the overlay, all through the Steamworks API. Results arrive on later frames, so each test polls
 * with game.Until, which advances frames up to a limit and reports whether the condition came
 * true. The tests change Global, Level and Cheevo state that every test in the "game" collection
 * shares. Each test puts that state back in finally so the next one starts from the same room and
 * records.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Steamworks;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// Achievements, leaderboards and the overlay, run through the Steamworks stand-in (stubs/Steamworks), which the
    /// game's own Game1.update drives with SteamAPI.RunCallbacks each frame.
    /// </summary>
    [Collection("game")]
    public class SteamTests
    {
        readonly GameFixture game;
        public SteamTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// GetAchievement reports through its out parameter, and only that flag is returned.
        /// </summary>
        static bool Achieved(string name)
        {
            bool achieved;
            SteamUserStats.GetAchievement(name, out achieved);
            return achieved;
        }

        [Fact]
        public void ParTimeOnEveryStageWithOneCharacterUnlocksItsAchievementAtTheNextRoom()
        {
            // Cheevos arrays are cloned here, and finally assigns the clones back over whatever
            // the test flagged.
            var saved = Global.LevelList.Select(l => (Cheevo[])l.Cheevos.Clone()).ToArray();
            try
            {
                // Levels 1-11 (not the tutorial, not the ending) need the Time flag; one character is enough for
                // ACH_PAR_TIME, all three for ACH_PAR_TIME_ALL.
                for (int level = 1; level < Global.LevelList.Length - 1; level++)
                    Global.LevelList[level].Cheevos[1] |= Cheevo.Time;
                // Any room's Scene.begin runs CheckCheevos; this one is where the program starts.
                Assert.True(game.Goto("cutscenes"));
                // Entering the room should set ACH_PAR_TIME within 10 frames, because slot 1 holds
                // Time on every stage 1 to 11.
                Assert.True(game.Until(() => Achieved("ACH_PAR_TIME"), 10));
                // Only slot 1 was flagged, so the all-characters achievement must stay unset.
                Assert.False(Achieved("ACH_PAR_TIME_ALL"));
            }
            finally
            {
                for (int level = 0; level < saved.Length; level++) Global.LevelList[level].Cheevos = saved[level];
            }
        }

        [Fact]
        public void UploadedRecordsComeBackKeepingTheBestTimeAndTheBestScoreInTheNextDownload()
        {
            const int level = 9;
            var lv = Global.LevelList[level];
            // Two wins go up one after the other (the second sent while the first is still sending), each to its time
            // board then its score board; the boards keep the best of each (the first win's score, the second's time).
            Game1.cheevohandler.uploadqueue.Enqueue(new LBRecord(level, 1, 2, 600, 9999999, Cheevo.Bonus));
            Game1.cheevohandler.uploadentry();
            // A nonzero uploadstate shows that the first upload is still in progress when the
            // second is queued.
            Assert.NotEqual(0, SteamStatsAndAchievements.uploadstate); // Scene.render shows "Sending Leaderboard..."
            Game1.cheevohandler.uploadqueue.Enqueue(new LBRecord(level, 2, 1, 6, 5, Cheevo.Perfect));
            Game1.cheevohandler.uploadentry();
            // The queue must drain as well, since the second record waits behind the first.
            Assert.True(game.Until(() => SteamStatsAndAchievements.uploadstate == 0 && Game1.cheevohandler.uploadqueue.Count == 0, 30));
            game.Frames(2);

            // Emptying both lists means any entries found afterwards came from the download.
            lv.GlobalRecordScore.Clear();
            lv.GlobalRecordTime.Clear();
            Game1.cheevohandler.GetLeaderBoards(level, false);
            // LBIndex going back to 0 or above is the sign that the download has finished. The
            // second request waits for the same sign.
            Assert.True(game.Until(() => SteamStatsAndAchievements.LBIndex >= 0, 10));
            Game1.cheevohandler.GetLeaderBoards(level, true);
            Assert.True(game.Until(() => SteamStatsAndAchievements.LBIndex >= 0, 10));

            var best = lv.GlobalRecordScore[0];
            // The first upload's score 9999999 beats 5, and the second's time 6 beats 600, so the
            // two boards lead with different records.
            Assert.Equal((level, 1, 2, 600, 9999999, Cheevo.Bonus), (best.level, best.character, best.weapon, best.time, best.score, best.cheevos));
            var fastest = lv.GlobalRecordTime[0];
            Assert.Equal((level, 2, 1, 6, 5, Cheevo.Perfect), (fastest.level, fastest.character, fastest.weapon, fastest.time, fastest.score, fastest.cheevos));
            // Downloaded entries carry the uploading user's name.
            Assert.Equal(System.Environment.UserName, fastest.name);
        }

        [Fact]
        public void TheLevelSelectLeaderboardOpensOnTheSelectedStagesLocalRecordsBestScoreFirst()
        {
            // Stages 1 and 2, played, each with three local records; the pop-up is built once and reopened.
            var levels = new[] { Global.LevelList[1], Global.LevelList[2] };
            var saved = levels.Select(l => (Cheevo[])l.Cheevos.Clone()).ToArray();
            // Stage 1 gets scores 1100, 1300 and 1200, with times 800, 600 and 700. Stage 2 gets
            // the same set plus 1000.
            var records = Enumerable.Range(1, 2).SelectMany(l => new[] { 100, 300, 200 }.Select(s => new LBRecord(l, 0, 0, 900 - s, l * 1000 + s, Cheevo.NONE))).ToArray();
            // Level caches its best rank, score and time by record count; they are put back with the records.
            var cache = new[] { "lastcheck", "rank", "score", "time" }.Select(n => typeof(Level).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance)).ToArray();
            var cached = levels.Select(l => cache.Select(f => f.GetValue(l)).ToArray()).ToArray();
            try
            {
                foreach (var r in records) Global.LevelList[r.level].Record.Add(r);
                foreach (var l in levels) l.Cheevos[0] |= Cheevo.Played;
                // These three settings make the "menus" room open on the level select button with
                // stage 1 selected.
                Global.CurrentLevelIndex = 1;
                Global.Mode = GameMode.LevelSelect;
                Global.MenuIndex = MenuState.levelselect;
                Assert.True(game.Goto("menus"));
                Assert.True(game.Until(() => Button.Current != null && Button.Current.label == "level select"));
                game.Frames(40);
                for (int level = 1; level <= 2; level++)
                {
                    // Right moves the selection from stage 1 to stage 2 before the pop-up opens
                    // again.
                    if (level == 2) game.Press(Keys.Right);
                    // RightControl opens the leaderboard pop-up for the selected stage.
                    game.Press(Keys.RightControl);
                    Assert.True(game.Until(() => Button.Current.label == "leaderboards", 10));
                    game.Frames(5);

                    var lb = Button.Current;
                    // Stage numbers take two digits, so stage 1 is labelled "stage 01 - local
                    // score".
                    Assert.Equal("stage 0" + level + " - local score", lb.children[0].label);
                    // The pop-up's render delegate targets an object with a public Record field,
                    // and the test reads the list from there.
                    var shown = (List<LBRecord>)lb.Render.Target.GetType().GetField("Record").GetValue(lb.Render.Target);
                    // The shown list is the level's own list, not a copy.
                    Assert.Same(Global.LevelList[level].Record, shown);
                    // Only the test's records are compared, in best-score-first order: 1300, 1200,
                    // 1100 on stage 1.
                    Assert.Equal(new[] { 300, 200, 100 }.Select(s => level * 1000 + s), shown.Where(records.Contains).Select(r => r.score));

                    game.Press(Keys.Back);
                    Assert.True(game.Until(() => Button.Current.label == "level select", 30));
                }
            }
            finally
            {
                for (int i = 0; i < levels.Length; i++)
                {
                    // Only the records this test added are removed, and the cached fields then get
                    // their earlier values back.
                    levels[i].Record.RemoveAll(records.Contains);
                    for (int f = 0; f < cache.Length; f++) cache[f].SetValue(levels[i], cached[i][f]);
                    levels[i].Cheevos = saved[i];
                }
                Global.CurrentLevelIndex = 0;
                Global.Mode = GameMode.Endurance;
                Global.MenuIndex = MenuState.splash;
                game.Goto("cutscenes");
            }
        }

        [Fact]
        public void TheSteamOverlayFreezesTheSceneWithoutThePauseMenuAndLowersTheMusic()
        {
            try
            {
                game.Frames(2);
                SteamAPI.RaiseOverlayActivated(true);
                game.Frames(1);
                Assert.True(Game1.SteamOverlay);
                // Scene.t staying the same over 30 frames shows that the scene does not advance
                // while the overlay is up.
                int t = Scene.t;
                game.Frames(30);
                Assert.Equal(t, Scene.t);
                // The scene is frozen, yet the pause menu is not raised.
                Assert.False(Scene.PAUSE);
                Assert.Equal(0.25f, Global.OVERLAYDAMPEN, 3);

                SteamAPI.RaiseOverlayActivated(false);
                game.Frames(2);
                Assert.False(Game1.SteamOverlay);
                // Once the overlay closes, the scene's frame count moves on again.
                Assert.True(Scene.t > t);
            }
            finally
            {
                // The overlay is closed again even when an assert above fails, so later tests run
                // unfrozen.
                SteamAPI.RaiseOverlayActivated(false);
                game.Frames(1);
            }
        }
    }
}
