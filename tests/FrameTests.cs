using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Steamworks;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// The stage's frame: the banner a stage opens with, the level end a boss's Global.TestEnt.Proxy(1) starts (results,
    /// records, prompts), boss rush moving on, game over.
    /// </summary>
    [Collection("game")]
    public class FrameTests
    {
        readonly GameFixture game;
        public FrameTests(GameFixture game) { this.game = game; }

        const string Board = "saves/localleaderboard.sav";

        /// <summary>Enters stage 01 (KNIFEHOOF) as a run of the given mode does.</summary>
        void EnterStage(GameMode mode)
        {
            Global.Mode = mode;
            Global.CurrentLevelIndex = 1;
            Assert.True(game.Goto(Global.Current.InitRoom));
        }

        /// <summary>Ends the stage as the boss scripts do, with a run at par score, over par time, combo lost.</summary>
        void BeatTheBoss()
        {
            Global.SCORE = Global.Current.BestScore;
            Global.PRESCORE = 0;
            Global.current = Global.Current.BestTime + 600;
            Global.HP = 0.5f;
            Global.LostCombo = true;
            Global.TestEnt.Proxy(1);
        }

        /// <summary>Confirms through the results (skip, badges) until the given prompt opens.</summary>
        bool ConfirmUntil(string prompt) =>
            game.Until(() =>
            {
                if (Button.Current?.label == prompt) return true;
                game.Press(Keys.A);
                return false;
            }, 400);

        /// <summary>The results screen's shown values (time, best, score, best, rank).</summary>
        static string[] Shown()
        {
            object results = Game1.scene._update.OfType<LiteEntity>().First(e => e.label == "manualLEVELEND").Update.Target;
            return (string[])results.GetType().GetField("ScoreValues").GetValue(results);
        }

        [Fact]
        public void AStageOpensWithItsBannerAndGivesTheHudBack()
        {
            EnterStage(GameMode.LevelSelect);
            // "vs KNIFEHOOF" over "-stage 01-", faded in.
            Assert.True(game.Until(() => Global.ScoreText.text == "-stage 01-" && Global.LevelText.color.A == 255, 60));
            Assert.False(Global.RenderHUD);
            Assert.True(game.Until(() => Global.RenderHUD, 300));
            Assert.Equal(0, Global.LevelText.color.A);
        }

        [Fact]
        public void BeatingTheBossShowsTheResultsWritesTheRecordAndAsksBeforeSending()
        {
            EnterStage(GameMode.LevelSelect);
            Global.SaveSetting = Lbsend.Ask;
            // Steam up as the program starts it (Game1.LoadContent); a quit elsewhere shuts it down.
            Game1.isSteamRunning = SteamAPI.Init();
            Level level = Global.Current;
            int records = level.Record.Count, wins = level.wins;
            long board = File.Exists(Board) ? new FileInfo(Board).Length : 0;
            BeatTheBoss();

            Assert.True(game.Until(() => level.Record.Count == records + 1, 120));
            // Par score alone is 9/11 of a rank: S-.
            Assert.Equal("S-", Shown()[4]);
            Assert.Equal(wins + 1, level.wins);
            Assert.Equal(board + 9, new FileInfo(Board).Length);
            int[] save = File.ReadAllText("saves/savedata.sav").Split(',').Select(int.Parse).ToArray();
            Assert.Equal(level.wins, save[1 * 5 + 3]);
            Assert.True(((Cheevo)save[1 * 5 + Global.CharacterIndex]).HasFlag(Cheevo.Played));

            // Ask (with Steam up): "Send this level record to Steam?" yes queues and sends it.
            Assert.True(ConfirmUntil("overwrite"));
            Global.CurrentLBIndex = -1;
            game.Press(Keys.Down);
            game.Press(Keys.A);
            Assert.Equal(1, Global.CurrentLBIndex);

            // Then "Retry for higher rank?": no goes back to level select.
            Assert.True(ConfirmUntil("win"));
            game.Press(Keys.Right);
            game.Press(Keys.A);
            Assert.True(game.Until(() => Scene.LevelRoomName == "menus" && Button.Current?.label == "level select", 120));
        }

        [Fact]
        public void RanksRunFromSPlusAtParWithBothBadgesToCMinusWithoutScore()
        {
            // The results screen's table and lookup (src/LiteScripts.LevelEnd.cs LEVELEND, src/LiteScripts.LevelResultsRender.cs) over
            // LBRecord.GetRank.
            string[] ranks = "S+,S,S-,A+,A,A-,B+,B,B-,C+,C,C-".Split(',');
            string Rank(int level, int score, Cheevo badges)
            {
                float rank = new LBRecord(level, 0, 0, Global.LevelList[level].BestTime, score, badges).GetRank(level);
                return ranks[(int)Math.Floor(11 * (1 - FP.clamp(rank, 0, 1)))];
            }
            int par = Global.LevelList[1].BestScore;
            Assert.Equal("S+", Rank(1, par, Cheevo.Bonus | Cheevo.Perfect));
            Assert.Equal("S", Rank(1, par, Cheevo.Perfect));
            Assert.Equal("S-", Rank(1, par * 3, Cheevo.NONE));
            Assert.Equal("B+", Rank(1, par / 2, Cheevo.NONE));
            Assert.Equal("C", Rank(1, par / 50, Cheevo.NONE));
            Assert.Equal("C-", Rank(1, 0, Cheevo.Bonus | Cheevo.Perfect));
            // The finale's perfect combo counts twice.
            Assert.Equal("S+", Rank(11, Global.LevelList[11].BestScore, Cheevo.Perfect));
        }

        /// <summary>
        /// Fights stage 01 to its results and gives the rank they show: quick and clean (no hit, the knight downed
        /// as its entrance ends, the encore this plays, the knight downed again) or slow with a hit (the clock a
        /// minute past par time, half a million points from grazes and evades, as the measured slow clears had).
        /// </summary>
        string ClearStage01(bool quickAndClean)
        {
            Global.Mode = GameMode.LevelSelect;
            Global.CurrentLevelIndex = 1;
            Global.SaveSetting = Lbsend.No;
            Level level = Global.Current;
            int records = level.Record.Count;
            try
            {
                var boss = Fight.Enter(game, level.InitRoom, "KNIGHT");
                Player.invincible = quickAndClean;
                Fight.Entrance(game, boss);
                if (quickAndClean)
                {
                    boss.HP = 0;
                    Assert.True(game.Until(() => Global.Bonused && boss.visible && !boss.IGNOREBULLETS, 900), "no encore");
                }
                else
                {
                    Scene.player.getHit(boss);
                    Global.current = level.BestTime + 3600;
                    Global.AddScore(500000);
                }
                boss.HP = 0;
                Assert.True(game.Until(() => level.Record.Count == records + 1, 900));
                return Shown()[4];
            }
            finally { Player.invincible = false; Fight.Leave(game); }
        }

        [Fact]
        public void ASlowClearWithHitsRanksBelowAQuickCleanOne()
        {
            var ranks = "S+,S,S-,A+,A,A-,B+,B,B-,C+,C,C-".Split(',').ToList();
            string quick = ClearStage01(true), slow = ClearStage01(false);
            Assert.StartsWith("S", quick);
            Assert.StartsWith("C", slow);
            Assert.True(ranks.IndexOf(slow) > ranks.IndexOf(quick), quick + " vs " + slow);
        }

        [Fact]
        public void InBossRushAWinMovesOnToTheNextStage()
        {
            Global.TutorialDone = true;
            EnterStage(GameMode.Endurance);
            Global.SaveSetting = Lbsend.No;
            BeatTheBoss();
            Assert.True(game.Until(() =>
            {
                if (Scene.LevelRoomName == "boss 1") return true;
                if (Scene.LevelRoomName == "miniboss 1") game.Press(Keys.A);
                return false;
            }, 700));
            Assert.Equal(2, Global.CurrentLevelIndex);
        }

        [Fact]
        public void GameOverShowsTheRunAndConfirmReturnsToTheMainMenu()
        {
            // As the credits' bad end does.
            Global.MenuIndex = MenuState.gameover;
            Assert.True(game.Goto("menus"));
            Assert.Equal("gameover", Button.Host.label);
            // The notice pops up over it.
            Assert.True(game.Until(() => Button.Current?.label == "notif", 30));
            object notice = Button.Current.Render.Target;
            Assert.StartsWith("C+ ranks", (string)notice.GetType().GetField("msg").GetValue(notice));
            if (Game1.UseAudio) Assert.Same(MusicSound.songs[7].sound, MusicSound.CurrentSong);
            Assert.True(game.Until(() =>
            {
                if (Global.MenuIndex == MenuState.main) return true;
                if (Button.Current != null) game.Press(Keys.Enter);
                return false;
            }, 300));
            Assert.Equal("start", Button.Current.children[0].label);
            Assert.Equal(0, Global.CurrentLevelIndex);
        }
    }
}
