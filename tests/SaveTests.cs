/*
 * Checks that Global.LoadLevel and Global.SaveLevel round-trip saves/savedata.sav. The first test
 * deletes the save and loads, which writes a fresh file with par values from
 * Content/rankdata.file. It then sets level, volume, key and unlock values, saves them, overwrites
 * them in memory and loads them back. The second test feeds in a save with too few fields and
 * follows how it is set aside. Each test restores the shared game state in its finally block and
 * writes the save again.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>saves/savedata.sav as src/Entities/Global.cs writes and reads it (Global() loads it at start).</summary>
    [Collection("game")]
    public class SaveTests
    {
        readonly GameFixture game;
        public SaveTests(GameFixture game) { this.game = game; }

        const string Save = "saves/savedata.sav", Old = "saves/savedata_old.sav";

        /// <summary>
        /// Counts comma-separated fields, so a rewritten full save can be told apart from the
        /// 70-field short one.
        /// </summary>
        static int Fields() => File.ReadAllText(Save).Split(',').Length;

        [Fact]
        public void AMissingSaveIsWrittenAndWhatIsSavedLoadsBack()
        {
            Level level = Global.LevelList[3];
            // Array.Clone is a shallow copy of the binding slots, which is enough for finally to
            // copy them back.
            object[] keys = (object[])Controls.loadedkeys.Clone();
            File.Delete(Save);
            Global.LoadLevel();
            Assert.True(File.Exists(Save));
            // The par values come from the rank file: score (halved), then time, per level.
            int[] ranks = File.ReadAllText("Content/rankdata.file").Split(',').Select(int.Parse).ToArray();
            // Each level has a score then a time in the rank file, so level 3 reads its score at
            // index 6 and its time at index 7.
            Assert.Equal(ranks[3 * 2 + 1], level.BestTime);
            Assert.Equal(ranks[3 * 2] / 2, level.BestScore);
            try
            {
                level.Load(4, 9, level.BestTime, 0, level.BestScore, new[] { Cheevo.Played | Cheevo.Bonus, Cheevo.Perfect, Cheevo.Score });
                Global.MusicVolume = 0.4f;
                Global.SoundVolume = 0.7f;
                Global.SaveSetting = Lbsend.Always;
                Controls.loadedkeys[0] = Keys.Z;
                Controls.loadedkeys[1] = Buttons.A;
                Global.UNLOCKS = Unlocks.Homing | Unlocks.Murky;
                Global.SaveLevel();

                // Every value saved above is overwritten in memory here, so the asserts below can
                // pass only if LoadLevel reads them back from the file.
                level.Load();
                Global.MusicVolume = Global.SoundVolume = 0f;
                Global.SaveSetting = Lbsend.No;
                Controls.loadedkeys[0] = Keys.Q;
                Controls.loadedkeys[1] = Keys.None;
                Global.UNLOCKS = Unlocks.NONE;
                Global.LoadLevel();

                Assert.Equal(new[] { 4, 9 }, new[] { level.wins, level.plays });
                Assert.Equal(new[] { Cheevo.Played | Cheevo.Bonus, Cheevo.Perfect, Cheevo.Score }, level.Cheevos);
                Assert.Equal(0.4f, Global.MusicVolume, 3);
                Assert.Equal(0.7f, Global.SoundVolume, 3);
                Assert.Equal(Lbsend.Always, Global.SaveSetting);
                // Slots 0 and 1 of loadedkeys are checked through Controls.jump and
                // Controls.altjump, which the load fills from them.
                Assert.Equal(Keys.Z, Controls.jump);
                Assert.Equal(Buttons.A, Controls.altjump);
                Assert.Equal(Unlocks.Homing | Unlocks.Murky, Global.UNLOCKS);
            }
            finally
            {
                // Controls.Load reapplies the restored bindings, and SaveLevel then writes the
                // reset state, so later tests read a file that matches memory.
                keys.CopyTo(Controls.loadedkeys, 0);
                Controls.Load();
                level.Load(0, 0, level.BestTime, 0, level.BestScore);
                Global.UNLOCKS = Unlocks.NONE;
                Global.SaveSetting = Lbsend.Ask;
                Global.SaveLevel();
            }
        }

        [Fact]
        public void AShortSaveIsMovedAsideAndRewrittenOnce()
        {
            // Seventy fields of "7", while a full save has more than 76.
            string shortsave = string.Join(",", Enumerable.Repeat("7", 70));
            File.Delete(Old);
            try
            {
                File.WriteAllText(Save, shortsave);
                Global.LoadLevel();
                Assert.Equal(shortsave, File.ReadAllText(Old));
                Assert.True(Fields() > 76);
                // If the short save's sevens had been read, level 1 would show 7 plays rather than
                // 0.
                Assert.Equal(0, Global.LevelList[1].plays);

                // A second short save finds savedata_old.sav taken: it is left as it is and nothing is read.
                File.WriteAllText(Save, shortsave);
                Global.LoadLevel();
                // The save is left as written and is not replaced.
                Assert.Equal(shortsave, File.ReadAllText(Save));
                Assert.Equal(0, Global.LevelList[1].plays);
            }
            finally
            {
                // Removes the moved-aside copy so the first load in this test can move again next
                // run, then rewrites a full save.
                File.Delete(Old);
                Global.SaveLevel();
            }
        }
    }
}
