using System.Linq;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// Room "cutscenes" (LiteScripts.INTRO and its closure CutsceneScript): the intro and its skip to the title, the ending with
    /// its credits roll, the bad end, and the notification pop-up Global.update opens there.
    /// </summary>
    [Collection("game")]
    public class IntroTests
    {
        readonly GameFixture game;
        public IntroTests(GameFixture game) { this.game = game; }

        static LiteEntity Cutscene() =>
            Game1.scene._update.OfType<LiteEntity>().FirstOrDefault(e => e.typelabel == "intro");

        /// <summary>The intro/ending state, read from the update the script handed to the entity.</summary>
        static T Field<T>(string name)
        {
            object state = Cutscene().Update.Target;
            return (T)state.GetType().GetField(name).GetValue(state);
        }

        /// <summary>
        /// Room "cutscenes" as the code reaches it at the end: after the last boss, level select's intro moves on to the
        /// list's last entry; a bad end of the finale (low ranks) goes there straight from the fight.
        /// </summary>
        void StartEnding(bool good)
        {
            saved = (LBRecord[])Level.temp.Clone();
            for (int i = 1; i < 9; i++)
                Level.temp[i] = good ? new LBRecord(i, 0, 0, 1, Global.LevelList[i].BestScore, Cheevo.NONE) : LBRecord.Empty();
            Global.MenuIndex = good ? MenuState.levelselect : MenuState.none;
            Global.CurrentLevelIndex = good ? Global.LevelList.Length - 1 : Global.LevelList.Length - 2;
            Assert.True(game.Goto("cutscenes"));
            Assert.True(game.Until(() => Cutscene() != null, 10));
            Assert.True(Field<bool>("end"));
            Assert.Equal(!good, Field<bool>("badend"));
        }

        LBRecord[] saved;

        void BackToStart()
        {
            if (saved != null) Level.temp = saved;
            game.Hold();
            Global.Notifs.Clear();
            Global.CurrentLevelIndex = 0;
            Global.MenuIndex = MenuState.splash;
            game.Goto("cutscenes");
        }

        [Fact]
        public void EnterSkipsTheIntroToTheTitle()
        {
            BackToStart();
            Assert.True(Field<bool>("intro"));
            game.Frames(30);
            game.Press(Keys.Enter);
            Assert.True(game.Until(() => Scene.LevelRoomName == "menus" && Scene.newLevel == "", 120));
            Assert.Equal(MenuState.start, Global.MenuIndex);
            Assert.True(game.Until(() => Game1.scene._update.OfType<LiteEntity>().Any(e => e.typelabel == "menu"), 5));
            BackToStart();
        }

        [Fact]
        public void TheEndingCannotBeSkippedAndRollsTheCredits()
        {
            StartEnding(good: true);
            game.Press(Keys.Enter);
            game.Frames(60);
            Assert.Equal("cutscenes", Scene.LevelRoomName);
            Assert.Equal("", Scene.newLevel);
            Assert.True(game.Until(() => Field<int>("creditsindex") > 0, 1200));
            Assert.Equal("cutscenes", Scene.LevelRoomName);
            BackToStart();
        }

        [Fact]
        public void TheBadEndGoesToGameOverDuringTheCredits()
        {
            StartEnding(good: false);
            Assert.True(game.Until(() => Scene.newLevel == "menus", 3000));
            Assert.True(Field<int>("creditsindex") > 0);
            Assert.Equal(MenuState.gameover, Global.MenuIndex);
            Assert.True(game.Until(() => Scene.LevelRoomName == "menus" && Scene.newLevel == "", 120));
            BackToStart();
        }

        [Fact]
        public void ANotificationShowsInTheCutscenesRoomAndClosesOnConfirm()
        {
            StartEnding(good: false);
            Global.Notifs.Enqueue("Unlocked!");
            Assert.True(game.Until(() => Button.Current != null && Button.Current.label == "notif", 10));
            Assert.Equal(MenuState.notif, Global.MenuIndex);
            Assert.Empty(Global.Notifs);
            game.Frames(40);
            game.Press(Keys.Enter);
            Assert.True(game.Until(() => Button.Current == null, 60));
            Assert.DoesNotContain(Game1.scene._update.OfType<LiteEntity>(), e => e.typelabel == "menu");
            Assert.Equal("cutscenes", Scene.LevelRoomName);
            BackToStart();
        }
    }
}
