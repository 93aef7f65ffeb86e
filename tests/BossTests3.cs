using System.Linq;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    [Collection("game")]
    public class BossTests3
    {
        readonly GameFixture game;
        public BossTests3(GameFixture game) { this.game = game; }

        /// <summary>The closure behind THE HANDLER's hooks: it runs in PreUpdateScript (UpdateScript is null).</summary>
        static object Handler(ScriptFoe boss) => boss.PreUpdateScript.Target;

        static object Get(object o, string field) =>
            o.GetType().GetField(field, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// HOT DOG: the head ignores shots; its body segments (linkList) take them and pass the damage to the
        /// worm; phases of one HP (ChangePhase), the entrance (action 5) ending in phase 1; death removes the body and ends the level.
        /// </summary>
        [Fact]
        public void HotDogTakesShotsOnItsBodyChangesPhaseAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss ex1", "WORM");
                Fight.Entrance(game, boss);
                var body = (Entity[])Fight.Field(boss, "linkList");
                Fight.Shoot(game, boss, 120, (ScriptFoe)body[0]);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), "HOT DOG stayed in phase " + phase);
                Fight.Kill(game, boss);
                Assert.All(body, b => Assert.Null(b.world));
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>THE HANDLER: its hand cannons take the shots for it (the left one hides at first); phases of one HP (DieScript); death ends the level.</summary>
        [Fact]
        public void TheHandlerTakesShotsOnItsCannonsChangesPhaseAndEndsTheLevel()
        {
            try
            {
                var boss = Fight.Enter(game, "boss ex3", "HANDLORD");
                var h = Handler(boss);
                Assert.True(game.Until(() => { Global.HP = 100; return (int)Get(h, "Phase") >= 1; }, 600), "THE HANDLER's entrance never ended");
                var cannons = (ScriptFoe[])Get(h, "cannons");
                Fight.Shoot(game, boss, 120, cannons[1]);
                int phase = (int)Get(h, "Phase");
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => (int)Get(h, "Phase") == phase + 1, 10), "THE HANDLER stayed in phase " + phase);
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }

        /// <summary>
        /// Finale MURKY: the PREMURKY cut-in holds the player, and its end brings CORRUPTMURKY and gives the controls
        /// back; the body takes shots; phases of one HP; death ends the level.
        /// </summary>
        [Fact]
        public void FinaleMurkyAfterItsCutInTakesShotsChangesPhaseAndEndsTheLevel()
        {
            try
            {
                Global.WeaponIndex = 5;
                Assert.True(game.Goto("boss 6"));
                Assert.NotEqual(ControlState.enabled, Global.ENABLE);
                ScriptFoe boss = null;
                Assert.True(game.Until(() => (boss = FP.world._update.OfType<ScriptFoe>().FirstOrDefault(e => e.label == "CORRUPTMURKY" && e.INITIALIZED)) != null, 1500),
                    "the cut-in never brought CORRUPTMURKY");
                Assert.Equal(ControlState.enabled, Global.ENABLE);
                Assert.DoesNotContain(FP.world._update, e => e.label == "PREMURKY");
                Fight.Entrance(game, boss);
                Fight.Shoot(game, boss, 120);
                int phase = Fight.Phase(boss);
                boss.HP = boss.OLDHP - 1;
                Assert.True(game.Until(() => Fight.Phase(boss) == phase + 1, 10), "MURKY stayed in phase " + phase);
                Fight.Kill(game, boss);
            }
            finally { Fight.Leave(game); }
        }
    }
}
