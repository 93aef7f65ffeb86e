/*
 * Walks the menus room through key presses on the shared game fixture and checks what each step
 * shows: the button tree under Button.Current, Global's values and the comma-separated save file.
 * Each test opens a menu by setting Global.MenuIndex and going to the room, then presses keys one
 * at a time through the fixture. Several tests restore shared state in finally blocks and rewrite
 * the save with SaveLevel, because the fixture and Global are shared by every test in the "game"
 * collection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// The menus as the game joins them: room "menus" runs MENU, which shows Global.MenuIndex through
    /// ShowMenu; every step below is a key press.
    /// </summary>
    [Collection("game")]
    public class MenuTests
    {
        /// <summary>
        /// The one fixture shared through the "game" collection; whatever these tests leave in
        /// Global carries into the next test.
        /// </summary>
        readonly GameFixture game;
        public MenuTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// The menu state is set before the room loads so the menus room opens on it; the assert
        /// fails the test if the load never settles.
        /// </summary>
        void Open(MenuState menu)
        {
            Global.MenuIndex = menu;
            Assert.True(game.Goto("menus"));
        }

        /// <summary>
        /// Each fixture press holds the key 3 frames and releases it for 2, so Press(Keys.Up, 5)
        /// steps the menu five times over 25 frames.
        /// </summary>
        void Press(Keys key, int times = 1)
        {
            for (int i = 0; i < times; i++) game.Press(key);
        }

        /// <summary>
        /// Child labels in order; selected indexes the same list, so 2 in the mode menu is Return.
        /// </summary>
        static string[] Labels(Button b) => b.children.Select(c => c.label).ToArray();

        /// <summary>
        /// The tests read per-level values at level * 5 + slot (slot 4 of level 3 is its play
        /// count) and settings from index 60 on.
        /// </summary>
        static int[] SaveFile() => File.ReadAllText("saves/savedata.sav").Split(',').Select(int.Parse).ToArray();

        [Fact]
        public void TitleConfirmsThroughMainToModeSelectAndBackOutToTheIntro()
        {
            Open(MenuState.splash);
            Button title = Button.Current;
            Assert.Equal(new[] { "press start!" }, Labels(title));
            Press(Keys.Enter);                      // still in the title's intro: ignored
            Assert.Same(title, Button.Current);
            // Waiting out the title's intro so the next Enter is taken and opens main.
            game.Frames(30);
            Press(Keys.Enter);
            Assert.Equal(MenuState.main, Global.MenuIndex);
            Assert.Equal(new[] { "start", "options", "exit" }, Labels(Button.Current));
            Press(Keys.Enter);
            Assert.Equal(new[] { "Boss rush", "Level Select", "Return" }, Labels(Button.Current));
            Press(Keys.Back);                       // the first back only jumps to Return
            Assert.Equal(2, Button.Current.selected);
            Press(Keys.Back);
            Assert.Equal(new[] { "start", "options", "exit" }, Labels(Button.Current));
            // From main, back goes to the start state, then to splash, which leaves for the
            // cutscenes room.
            Press(Keys.Back);
            Assert.Equal(MenuState.start, Global.MenuIndex);
            Press(Keys.Back);
            Assert.Equal(MenuState.splash, Global.MenuIndex);
            // The menu changed rooms itself, so the test only waits for that load to settle.
            Assert.True(game.Until(() => Scene.LevelRoomName == "cutscenes" && Scene.newLevel == ""));
        }

        [Fact]
        public void ALockedWeaponIsRefusedAndAnOpenOneLeadsToProceed()
        {
            // Kept so the finally block can put the unlock flags back for later tests.
            var unlocks = Global.UNLOCKS;
            Global.UNLOCKS = Unlocks.NONE;
            try
            {
                Open(MenuState.modeselect);
                Press(Keys.Enter);                  // Boss rush
                Assert.Equal("char select", Button.Current.label);
                Press(Keys.Enter);                  // Wick Waxy
                Button weapons = Button.Current;
                // Six weapon entries, opening on the first.
                Assert.Equal(6, weapons.children.Count);
                Assert.Equal(0, weapons.selected);
                Press(Keys.Right);                  // ricochet: a no-hit clear as Wick Waxy
                Press(Keys.Enter);
                // Confirming a locked weapon leaves the same menu open.
                Assert.Same(weapons, Button.Current);
                Press(Keys.Left);
                Press(Keys.Enter);
                // An open weapon moves on to a child of the weapon menu and records index 0 as the
                // choice.
                Assert.Same(weapons, Button.Current.Parent);
                Assert.Equal(0, Global.WeaponIndex);
            }
            finally { Global.UNLOCKS = unlocks; }
        }

        [Fact]
        public void BossRushStartsAtTheFirstLevelThroughTheTutorialPromptToTheFirstStage()
        {
            // A later level, so the assert after proceed shows that boss rush resets it to 0.
            Global.CurrentLevelIndex = 5;
            Open(MenuState.modeselect);
            Press(Keys.Enter);                      // Boss rush
            Press(Keys.Enter);                      // Wick Waxy
            Press(Keys.Enter);                      // his weapon
            Press(Keys.Enter);                      // proceed
            Assert.Equal(0, Global.CurrentLevelIndex);
            Assert.Equal(MenuState.levelselect, Global.MenuIndex);
            // Proceeding leaves the menus room for the story cutscene.
            Assert.True(game.Until(() => Scene.LevelRoomName == "cutscenes" && Scene.newLevel == ""));
            Press(Keys.Enter);                      // skips the story before the run
            // After the story, the tutorial prompt opens back in the menus room.
            Assert.True(game.Until(() => Button.Current != null && Button.Current.label == "Tutorial?", 120));
            Assert.Equal("menus", Scene.LevelRoomName);
            game.Frames(30);
            Press(Keys.Back, 2);                    // No
            Assert.Equal("level select", Button.Current.label);
            string first = Global.LevelList[1].InitRoom;
            // Declining the tutorial goes through level select to stage 1's first room, allowing
            // 400 frames for the fade and load.
            Assert.True(game.Until(() => Scene.LevelRoomName == first && Scene.newLevel == "", 400));
            Assert.Equal(1, Global.CurrentLevelIndex);
        }

        [Fact]
        public void LevelSelectSkipsLockedLevelsAndCharactersAndGoesToTheChosenLevel()
        {
            Global.CurrentLevelIndex = 0;
            Global.CharacterIndex = 0;
            // A copy of the flags, since the lines below change the array in place and the finally
            // block restores the copy.
            var cheevos = Global.LevelList[3].Cheevos.ToArray();
            Global.LevelList[3].Cheevos[0] |= Cheevo.Played;    // only Wick Waxy has played level 3
            Global.LevelList[3].Cheevos[1] &= ~Cheevo.Played;
            Global.LevelList[3].Cheevos[2] &= ~Cheevo.Played;
            // Kept so the finally block can undo the play the proceed adds.
            int plays = Global.LevelList[3].plays;
            try
            {
                Open(MenuState.modeselect);
                Press(Keys.Down);
                Press(Keys.Enter);                  // Level Select
                Button map = Button.Current;
                Assert.Equal("level select", map.label);
                // Choosing Level Select sets the mode.
                Assert.Equal(GameMode.LevelSelect, Global.Mode);
                Press(Keys.Right);                  // panel 1 is locked
                Assert.Equal(0, map.selected);
                Press(Keys.Down);                   // panel 3
                Assert.Equal(3, map.selected);
                Press(Keys.Enter);
                Button level = Button.Current;
                Assert.Equal("Level Selected", level.label);
                Press(Keys.Down);                   // Brisky Brumal has not played it
                game.Frames(15);                    // the card flip, which sets the lock
                Press(Keys.Enter);
                // The locked character refuses the confirm, and the level card stays open.
                Assert.Same(level, Button.Current);
                Press(Keys.Up);
                game.Frames(15);
                Press(Keys.Enter);
                Assert.Equal("proceed", Button.Current.label);
                Press(Keys.Enter);
                // Proceeding writes the save with level 3's play count one higher, at 3 * 5 + 4 =
                // 19.
                Assert.Equal(plays + 1, SaveFile()[3 * 5 + 4]);
                string room = Global.LevelList[3].InitRoom;
                Assert.True(game.Until(() => Scene.LevelRoomName == room && Scene.newLevel == ""));
            }
            finally
            {
                // Restores the flags, play count, level index and mode, then SaveLevel writes them
                // so the save file matches again.
                Global.LevelList[3].Cheevos = cheevos;
                Global.LevelList[3].plays = plays;
                Global.CurrentLevelIndex = 0;
                Global.Mode = GameMode.Endurance;
                Global.SaveLevel();
            }
        }

        [Fact]
        public void OptionsSaveOnReturnButNotOnBackingOut()
        {
            Global.MusicVolume = 0.5f;
            Global.SoundVolume = 0.6f;
            Global.SaveSetting = Lbsend.No;
            Game1.ChangeScale(4);
            // Known values are written first, so save[62] reads 50 (music 0.5 as a percent) before
            // any change.
            Global.SaveLevel();
            try
            {
                Open(MenuState.main);
                Press(Keys.Down);
                Press(Keys.Enter);
                Button options = Button.Current;
                Assert.Equal("Options", options.label);
                Assert.Equal(7, options.selected);  // opens on Return
                // Index 3 is Sound Volume (four Ups from Return at 7), and its first child holds
                // the slider value 0.6.
                Assert.Equal(0.6f, options.children[3].children[0].value);
                Press(Keys.Up, 5);                  // Music Volume
                Press(Keys.Left);
                // One Left step lowers the volume by 0.01: 0.5 becomes 0.49, compared to three
                // decimals.
                Assert.Equal(0.49f, Global.MusicVolume, 3);
                Press(Keys.Back, 2);                // leaves without saving
                // The save still holds 50, so backing out applied the volume but did not write it.
                Assert.Equal(50, SaveFile()[62]);
                Assert.Equal(new[] { "start", "options", "exit" }, Labels(Button.Current));
                // Main reopens with options selected, so one Enter goes back into Options.
                Assert.Equal(1, Button.Current.selected);
                Press(Keys.Enter);
                Press(Keys.Up, 4);                  // Sound Volume
                Press(Keys.Right);
                Assert.Equal(0.61f, Global.SoundVolume, 3);
                // The music change made before backing out is still in effect.
                Assert.Equal(0.49f, Global.MusicVolume, 3);
                Press(Keys.Down, 2);                // Send Leaderboard
                Press(Keys.Left);                   // No wraps to Always
                Press(Keys.Up, 5);                  // Screen Scale
                Press(Keys.Right);                  // 5 x 320 is wider than the display: 1
                Assert.Equal(1, Game1.SCALE);
                Press(Keys.Up);                     // Return
                Press(Keys.Enter);
                int[] save = SaveFile();
                // Return wrote all four: scale 1 at 60, music 49 and sound 61 as percents at 62
                // and 63, and the send setting at 65.
                Assert.Equal(new[] { 1, 49, 61, (int)Lbsend.Always }, new[] { save[60], save[62], save[63], save[65] });
                Assert.Equal(new[] { "start", "options", "exit" }, Labels(Button.Current));
            }
            finally
            {
                // Restores scale 3 and Ask and writes the save.
                Game1.ChangeScale(3);
                Global.SaveSetting = Lbsend.Ask;
                Global.SaveLevel();
            }
        }

        [Fact]
        public void PalettesWrapOverTheFourteenAndTheChoiceIsSaved()
        {
            // Starts on palette 13, so one Right wraps to 0 and two Lefts go 0, 13, 12.
            Scene.ChangePallete(13);
            try
            {
                Open(MenuState.main);
                Press(Keys.Down);
                Press(Keys.Enter);                  // options
                Press(Keys.Up, 3);                  // Select Palette
                Press(Keys.Enter);
                Assert.Equal("palette", Button.Current.label);
                Press(Keys.Right);
                Assert.Equal(0, Scene.PaletteIndex);
                Press(Keys.Left, 2);
                Assert.Equal(12, Scene.PaletteIndex);
                Press(Keys.Enter);
                Assert.Equal("Options", Button.Current.label);
                // Confirming a palette returns to Options on Select Palette, index 4, three above
                // Return.
                Assert.Equal(4, Button.Current.selected);
                Press(Keys.Down, 3);                // Return
                Press(Keys.Enter);
                // Index 64 of the save holds the palette.
                Assert.Equal(12, SaveFile()[64]);
            }
            finally
            {
                Scene.ChangePallete(0);
                Global.SaveLevel();
            }
        }

        [Fact]
        public void RebindRefusesEscapeAndBackspaceClearsOnlyAnAltSlot()
        {
            // Gives the alt jump slot a key so the test can see backspace clear it.
            Controls.keys[1] = Keys.Q;
            try
            {
                Open(MenuState.main);
                Press(Keys.Down);
                Press(Keys.Enter);                  // options
                Press(Keys.Up);                     // Rebind Controls
                Press(Keys.Enter);
                Button controls = Button.Current;
                Assert.Equal("controls", controls.label);
                // Jump's main binding is keys[0] and its alt keys[1], as the asserts below read
                // them.
                Press(Keys.Down, 3);                // Jump
                Press(Keys.Enter);
                Assert.Equal("rebind", Button.Current.label);
                game.Frames(20);                    // the 0.25 s guard
                Press(Keys.Escape);
                Press(Keys.Back);
                // Escape and backspace are both refused for a main slot, so rebind stays open.
                Assert.Equal("rebind", Button.Current.label);
                Press(Keys.Z);
                // Any other key binds and returns to the controls list.
                Assert.Same(controls, Button.Current);
                Assert.Equal(Keys.Z, Controls.keys[0]);
                Press(Keys.Down);                   // Alt Jump
                Press(Keys.Enter);
                game.Frames(20);
                Press(Keys.Back);
                Assert.Same(controls, Button.Current);
                // On an alt slot, backspace clears the binding to Keys.None.
                Assert.Equal(Keys.None, Controls.keys[1]);
                Press(Keys.Up, 3);                  // Save and Return
                Press(Keys.Enter);
                Assert.Equal("Options", Button.Current.label);
                // Save and Return goes back to Options with Rebind Controls, index 6, selected.
                Assert.Equal(6, Button.Current.selected);
                int[] save = SaveFile();
                // The bound Z is saved as -(int)Keys.Z and the cleared slot as 0.
                Assert.Equal(new[] { -(int)Keys.Z, 0 }, new[] { save[66], save[67] });
            }
            finally
            {
                // Puts back the whole 13-entry binding table and saves it, so later tests press
                // the default keys.
                Controls.keys = new object[] { Keys.A, Keys.None, Keys.S, Keys.None, Keys.D, Keys.None, Keys.RightControl, Keys.None, Keys.Left, Keys.Right, Keys.Up, Keys.Down, Keys.P };
                Controls.Save();
                Global.SaveLevel();
            }
        }

        [Fact]
        public void ExitFadesOutAndThenClosesTheProgramAndSteam()
        {
            // Game1.Exit makes MonoGame raise Exiting (Steam shut down) and set the platform's exit flag, which ends
            // the run loop of a real run; the test steps frames itself, so it can look at both and undo them.
            object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Game);
            // Read as an int: 0 before the exit is requested, 1 after.
            FieldInfo exiting = platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(Game1.isSteamRunning);
            try
            {
                Open(MenuState.main);
                Press(Keys.Down, 2);
                Press(Keys.Enter);                  // exit
                // Right after the press it is still 0, because exit waits for the fade.
                Assert.Equal(0, (int)exiting.GetValue(platform));
                Assert.True(game.Until(() => (int)exiting.GetValue(platform) == 1, 90));
                // By then Exiting has run and Steam is marked as down.
                Assert.False(Game1.isSteamRunning);
            }
            finally
            {
                // Clearing the flag lets the shared game keep stepping frames, and Steam is
                // started again for later tests.
                exiting.SetValue(platform, 0);
                Game1.isSteamRunning = Steamworks.SteamAPI.Init();
            }
        }
    }
}
