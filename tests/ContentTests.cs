/*
 * Checks the level file against the code. One test reads every room name from Content/Levels.XML,
 * requires each to be a known scripted room or some level's first room, then enters each room and
 * waits for its expected script entity. A second test builds tile layers by hand: one with no
 * objects, and one holding a nested layer with a single 16-pixel tile.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>Content/Levels.XML: every room the code goes to is there, loads, and starts its script.</summary>
    [Collection("game")]
    public class ContentTests
    {
        readonly GameFixture game;
        public ContentTests(GameFixture game) { this.game = game; }

        /// <summary>The initializer each room's labelled entity runs (stage rooms: their boss).</summary>
        static readonly Dictionary<string, string> scripts = new Dictionary<string, string>
        {
            ["cutscenes"] = "intro", ["menus"] = "menu", ["credits"] = "credits", ["tutorial"] = "tutorial",
            ["miniboss 1"] = "knight", ["boss 1"] = "pillar", ["miniboss 2"] = "kettle", ["boss 2"] = "pawn",
            ["miniboss 3"] = "flyer", ["boss 3"] = "bell", ["boss 4"] = "drum", ["boss 5"] = "giant",
            ["boss ex1"] = "worm", ["boss ex3"] = "handlord", ["boss 6"] = "premurky",
        };

        [Fact]
        public void EveryRoomOfTheLevelFileLoadsAndStartsItsScript()
        {
            var rooms = XDocument.Load("Content/Levels.XML").Descendants("room")
                .Select(r => (string)r.Attribute("Name")).Where(n => n != null).ToList();
            // This fails if the file has a room that neither the scripts map nor any level's
            // InitRoom names.
            Assert.Superset(new HashSet<string>(scripts.Keys.Concat(Global.LevelList.Select(l => l.InitRoom))), new HashSet<string>(rooms));
            try
            {
                foreach (var room in rooms)
                {
                    // The menus room is entered in the start menu state and every other room in
                    // none.
                    Global.MenuIndex = room == "menus" ? MenuState.start : MenuState.none;
                    Assert.True(game.Goto(room), room);
                    // A room that passes the superset check only as a level's InitRoom still needs
                    // its own entry here.
                    Assert.True(scripts.ContainsKey(room), room);
                    // Waits up to 10 frames for an entity whose typelabel matches the room's
                    // script.
                    Assert.True(game.Until(() => Game1.scene._update.Any(e => e.typelabel == scripts[room]), 10), room);
                }
            }
            finally
            {
                // Clears leftover buttons and returns to the splash state and cutscenes, since the
                // shared "game" collection carries this state into later tests.
                Button.Host = Button.Current = null;
                Global.MenuIndex = MenuState.splash;
                game.Goto("cutscenes");
            }
        }

        /// <summary>
        /// A tile layer (TileContainer.loadXML, as Scene loads each layer node) with no objects
        /// draws nothing, and a layer nested in it loads its own objects into its own container.
        /// </summary>
        [Fact]
        public void ATileLayerWithoutTilesDrawsAndANestedLayerLoadsItsTiles()
        {
            Assert.True(game.Goto("tutorial"));
            Scene.tilesets["nested"] = "storybg.png";
            var before = Game1.scene._update.OfType<TileContainer>().ToList();
            var xml = new XmlDocument();
            xml.LoadXml("<layer tileset=\"nested\"><layer tileset=\"nested\"><object x=\"0\" y=\"0\" clipX=\"0\" clipY=\"0\" clipWidth=\"16\" clipHeight=\"16\"/></layer></layer>");
            var empty = new TileContainer("storybg.png");
            var outer = new TileContainer("storybg.png");
            FP.world.add(empty);
            FP.world.add(outer);
            // A childless element with empty inner XML is the layer with no objects.
            empty.loadXML(xml.CreateElement("layer"), "");
            outer.loadXML(xml.DocumentElement, xml.DocumentElement.InnerXml);
            // Two frames let the containers added during loading join the update list.
            game.Frames(2);
            Assert.Empty(empty.tiles);
            Assert.Empty(outer.tiles);
            // The nested layer's container is the only new TileContainer apart from empty and
            // outer.
            var inner = Game1.scene._update.OfType<TileContainer>().Except(before).Single(c => c != empty && c != outer);
            Assert.Equal(16, inner.tiles[0].clipRect.Width);
            // Dropping the test tileset and reloading the tutorial clears these containers out of
            // the room.
            Scene.tilesets.Remove("nested");
            game.Goto("tutorial");
        }
    }
}
