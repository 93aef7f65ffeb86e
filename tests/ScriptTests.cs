using System;
using System.Collections.Generic;
using System.IO;
using NowherePatrol.Engine;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>
    /// Script hot loading: the Scene starts a ScriptManager, whose FileWatcher sends each .cs file dropped or changed
    /// in Scripts/ (under the working directory) to a Roslyn compile; its Script subclasses are swapped in a frame
    /// later, and a broken file logs its errors.
    /// </summary>
    [Collection("game")]
    public class ScriptTests
    {
        /// <summary>What the test scripts' Start and Dispose did, in order.</summary>
        public static readonly List<string> Log = new List<string>();

        readonly GameFixture game;
        readonly string folder = Path.Combine(Environment.CurrentDirectory, "Scripts");

        public ScriptTests(GameFixture game)
        {
            this.game = game;
            Assert.True(game.Until(() => FileWatcher.watcher != null));
            Log.Clear();
        }

        static string Source(string version, string body = "") =>
            "public class Probe : NowherePatrol.Engine.Script\n{\n" + body +
            "    public override void Start() { NowherePatrol.Tests.ScriptTests.Log.Add(\"start " + version + " \" + Name + \" \" + PathName); }\n" +
            "    public override void Dispose() { NowherePatrol.Tests.ScriptTests.Log.Add(\"dispose " + version + "\"); }\n}\n";

        /// <summary>Saves the file as an editor would (written aside, then moved in) once the watcher listens again.</summary>
        void Save(string name, string text)
        {
            Assert.True(game.Until(() => FileWatcher.watcher.EnableRaisingEvents));
            string temp = Path.GetTempFileName();
            File.WriteAllText(temp, text);
            File.Move(temp, Path.Combine(folder, name), true);
        }

        [Fact]
        public void AScriptDroppedIntoScriptsStartsAndAChangedOneIsSwappedIn()
        {
            try
            {
                Save("Probe1.cs", Source("one"));
                Assert.True(game.Until(() => Log.Count == 1, 600));
                Assert.Equal("start one Probe Probe1.cs", Log[0]);

                // Changed in place as an editor saves: emptied, then written a few frames later.
                Assert.True(game.Until(() => FileWatcher.watcher.EnableRaisingEvents));
                File.WriteAllText(Path.Combine(folder, "Probe1.cs"), "");
                game.Frames(5);
                File.WriteAllText(Path.Combine(folder, "Probe1.cs"), Source("two"));
                Assert.True(game.Until(() => Log.Count == 3, 600));
                game.Frames(40);
                Assert.Equal(new[] { "start one Probe Probe1.cs", "dispose one", "start two Probe Probe1.cs" }, Log);
                Assert.Single(ScriptManager.Scripts["Probe1.cs"]);
            }
            finally
            {
                File.Delete(Path.Combine(folder, "Probe1.cs"));
            }
        }

        [Fact]
        public void ABrokenScriptLogsItsLineColumnAndErrorAndTheRunningOneStays()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            try
            {
                Save("Probe2.cs", Source("one"));
                Assert.True(game.Until(() => Log.Count == 1, 600));

                Console.SetOut(output);
                Save("Probe2.cs", Source("broken", "    int x = ;\n"));
                Assert.True(game.Until(() => output.ToString().Contains("Error:"), 600));
                game.Frames(40);
                Assert.Contains("Line: 3 Column: 13\nError: Invalid expression term ';'", output.ToString());
                Assert.Equal(new[] { "start one Probe Probe2.cs" }, Log);
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(Path.Combine(folder, "Probe2.cs"));
            }
        }
    }
}
