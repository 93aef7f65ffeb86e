/*
 * Loads rooms from compressed XML level files and runs a room's per-frame update and render,
 * including pause, time stop, screen shake, palette shader, mouse mapping and fades. GotoLevel
 * stores the target room and adds a Fader whose callback raises the reset flag. update then calls
 * Reset, which clears global state and the world's entity lists and calls begin again. begin calls
 * Load, which registers tilesets via AddTileEntry and searches for the room with FindRoom.
 * FindRoom decompresses the room with Uncompress and builds entities (AddEntity), terrain and tile
 * layers. Most fields are static, so the player, spawn request, palette and flags are shared with
 * other classes and outlive each reload.
 */
using System;
using meta = System.Func<Microsoft.Xna.Framework.Graphics.Effect, object>;
using entity = NowherePatrol.Engine.Entity;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using lua = NowherePatrol.Scene;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using gfx = NowherePatrol.Engine.graphics;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework.Audio;
using g = NowherePatrol.Entities.Global;

namespace NowherePatrol
{
    /// <summary>
    /// Reset reuses the same instance by calling begin again, so instance fields such as pauseent,
    /// bgtest and patterntest persist across room reloads unless code here replaces them.
    /// </summary>
    public class Scene : World
    {
        public static entity Selected;
        #region Additions
        #endregion
        #region Data
        /// <summary>
        /// While true, update advances only the pause menu entity, and the flag is also copied into
        /// the emitter and scene-event pause switches; begin clears it on every load.
        /// </summary>
        public static bool PAUSE = false;
        public static bool RenderPause = true;
        /// <summary>
        /// XML file under Content/ that Load reads; it changes only when a room string carries a
        /// bracketed prefix.
        /// </summary>
        public static string LevelName = "Levels";
        /// <summary>
        /// Room that FindRoom searches for, and the room begin loads when no newLevel is pending;
        /// update also refuses pausing in the "menus" and "cutscenes" rooms.
        /// </summary>
        public static string RoomName = "cutscenes";
        /// <summary>
        /// The whole string last passed to Load, prefix included; compared with oldroomname to
        /// count respawns and with fixed room names for skipping, dithering and music.
        /// </summary>
        public static string LevelRoomName = "(default)";
        /// <summary>
        /// One-shot room request set by GotoLevel; begin prefers it over RoomName, and Load empties
        /// it so a later reset reloads RoomName.
        /// </summary>
        public static string newLevel = "";
        /// <summary>
        /// Link password used by begin to place the player at an entity whose parentID equals it or
        /// whose childIDs contain it; cleared once used.
        /// </summary>
        public static string levelID = "";
        /// <summary>
        /// Player spawn override applied after loading; Vector2.Zero means no override, so a spawn
        /// at exactly the origin cannot be requested this way.
        /// </summary>
        public static Vector2 newPosition = new Vector2();
        /// <summary>
        /// Raised by the GotoLevel fader callback; update then calls Reset at the end of that
        /// frame.
        /// </summary>
        public static bool reset = false;

        /// <summary>
        /// Tileset name to asset path, filled by AddTileEntry; Reset keeps it when the same room is
        /// reloaded and clears it otherwise.
        /// </summary>
        public static Dictionary<string, string> tilesets = new Dictionary<string, string>();
        /// <summary>
        /// Set by AddEntity from the first Player node of a room; begin clears it before loading so
        /// the new room's Player is accepted.
        /// </summary>
        public static Player player = null;
        /// <summary>
        /// Keyed by upper-cased name, matching GetCreate's lookup; an unregistered name throws
        /// KeyNotFoundException there.
        /// </summary>
        public static Dictionary<string, entity.CREATE> Initializers = new Dictionary<string, entity.CREATE>();
        /// <summary>
        /// Pause menu entity labelled "MENU", present only while paused; it is the only entity
        /// updated during a pause.
        /// </summary>
        private entity pauseent = null;
        /// <summary>
        /// Camera restraint flag saved on pausing and restored on unpausing.
        /// </summary>
        private bool oldrestain = false;
        private bool shaked = false;
        /// <summary>
        /// Static, so the script systems start only once per process even though begin runs on
        /// every reload.
        /// </summary>
        private static bool started = false;
        /// <summary>
        /// Starts as newLevel's initial empty string; begin compares it with LevelRoomName to tell
        /// a reload of the same room from a new room.
        /// </summary>
        private static string oldroomname = newLevel;
        /// <summary>
        /// When true, update skips the base world update and runs its own loop over entities with
        /// positive priority.
        /// </summary>
        public static bool timeStop;
        #endregion

        #region Graphics
        /// <summary>
        /// The emitters and after-image layers are recreated by begin on each load; the static
        /// references let other code reach the current room's instances.
        /// </summary>
        public static gfx.Emitter Emit;
        public static gfx.Emitter BackEmit;
        public GraphicEntity EmitTop, EmitBack;
        public GraphicEntity BAEnt, FAEnt;
        public static AfterImage BackAfterimages, FrontAfterimages;
        private TrailGraphicEntity worm;
        private Fader f;
        /// <summary>
        /// Background image built lazily in render and moved with the camera in update.
        /// </summary>
        private gfx.Image bgtest;
        private gfx.Image patterntest;
        #endregion
        #region Shader
        /// <summary>
        /// Created on the first compile step and kept for later rooms.
        /// </summary>
        private ScriptManager sm;
        #endregion
        #region LUTS
        public static gfx.SpriteText TEXT;
        /// <summary>
        /// Wraps the LUT effect with a callback that sets no parameters and returns null.
        /// </summary>
        public static ShaderArg LUTS;
        /// <summary>
        /// ChangeSong stops the previous instance before replacing it, so at most one song instance
        /// is tracked here.
        /// </summary>
        public static SoundEffectInstance CurrentSong;
        /// <summary>
        /// False until the first load's alarm fires 0.1 seconds after begin, so the first-run setup
        /// in begin happens once.
        /// </summary>
        public static bool LOADED = false;
        /// <summary>
        /// Reloaded by begin, which also reapplies the selected palette to its MaskTexture
        /// parameter.
        /// </summary>
        public static Effect lut;

        #endregion
        #region LevelHandler

        #endregion
        #region Pallets

        /// <summary>
        /// Index-aligned with LowColor and Palettes; each name is a texture asset under
        /// graphics/shader/palettes/. Adding a palette needs a matching LowColor entry, because fg
        /// indexes LowColor with PaletteIndex.
        /// </summary>
        public static String[] PaletteNames = new String[] {
            "nowhere",
            "gb",
            "c64",
            "nes",
            "msx",
            "microsoft-windows",
            "matriax8c",
            "vine2d",
            "monolith",
            "fantasy-24",
            "DB32",
            "db16",
            "grayscale4",
            "grayscale8"
        };
        /// <summary>
        /// Both arrays hold 14 entries. A true entry turns on the dither overlay in fg while
        /// RENDERDITHER is set.
        /// </summary>
        public static bool[] LowColor = new bool[] {
            false,
            true,
            true,
            false,
            true,
            true,
            true,
            false,
            false,
            false,
            false,
            false,
            true,
            false
        };
        /// <summary>
        /// Survives reloads because begin reapplies Palettes[PaletteIndex] to the LUT.
        /// </summary>
        public static int PaletteIndex = 0;

        /// <summary>
        /// Loaded once, on the first begin, in PaletteNames order.
        /// </summary>
        public static Texture2D[] Palettes;
        #endregion
        #region Mouse Control
        public static MouseState mouse;
        /// <summary>
        /// Cleared whenever the left button is up, together with PointMass.grab.
        /// </summary>
        public static bool pressed;
        /// <summary>
        /// Mouse position in world space, recomputed each unpaused frame.
        /// </summary>
        public static Vector2 MousePos = new Vector2();
        #endregion
        public static bool failed = false;
        /// <summary>
        /// Set by begin so the next unpaused update runs the script manager step once.
        /// </summary>
        public static bool doCompile = true;
        /// <summary>
        /// Number of frames render covers the screen in black; starts at 5 for the first room and
        /// Reset sets 30.
        /// </summary>
        public static int fadeOut = 5;

        /// <summary>
        /// Static field initializers have already loaded the charge image and shader, so the
        /// constructor only centers the image origin and attaches the shader.
        /// </summary>
        public Scene() : base()
        {
            Scene.charge.centerOrigin();
            Scene.charge.shader = chargeshader;
        }

        /// <summary>
        /// Runs for the first room and again from Reset for every reload. The order matters:
        /// FP.world must point at this world before scripts start and entities are added, and Load
        /// must run before the spawn override, because the link lookup searches entities queued by
        /// Load.
        /// </summary>
        public override void begin()
        {
            PAUSE = false;
            Game1.cheevohandler.CheckCheevos();
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            base.begin();
            #region Reset
            // Characters must exist before the weapon slots read CurChar.
            if (Global.Characters == null)
                Global.InitChar();
            // Slot 0 takes the item chosen by WeaponIndex and slot 1 the current character's sub
            // weapon.
            Global.Weapons[0] = Global.Items[Global.WeaponIndex];
            Global.Weapons[1] = Global.CurChar.Sub;

            FP.world = this;
            // started is static, so these script systems start only on the first begin.
            if (!started)
            {
                EntityScripts es = new EntityScripts();
                es.Start();
                LiteScripts les = new LiteScripts();
                les.Start();
                started = true;
            }
            Global.TestEnt = LiteScripts.ScriptedTest();

            TEXT = new gfx.SpriteText(g.fontBasic);

            // Clearing reset stops update from reloading again, and nulling player lets AddEntity
            // take the new room's Player.
            reset = false;
            player = null;
            #endregion
            #region Loading
            // A pending GotoLevel target wins over the current room; Load then empties newLevel.
            Load(newLevel != string.Empty ? newLevel : RoomName);
            if (newPosition != Vector2.Zero)
            {
                // If the lookup throws, the exception is swallowed, levelID keeps its value, and
                // newPosition is used unchanged.
                try
                {
                    if (levelID != string.Empty)
                    {
                        Entity edv = null;

                        // _add still holds the entities queued by Load this frame. Example: with
                        // levelID "door2", an entity with parentID "door2" wins; otherwise the
                        // first whose childIDs contain "door2"; its x and y become the spawn.
                        var parents = _add.Where(x => x.parentID == levelID).ToList();
                        if (parents.Count == 0) parents = _add.Where(x => x.childIDs.Contains(levelID)).ToList();
                        if (parents.Count > 0) edv = parents.First();

                        if (edv != null)
                        {
                            newPosition.X = edv.x;
                            newPosition.Y = edv.y;
                        }
                        levelID = string.Empty;
                    }
                }
                catch { }

                // A room without a Player node leaves player null, and the position is then
                // dropped.
                if (player != null)
                {
                    player.x = newPosition.X;
                    player.y = newPosition.Y;
                }
                // Cleared so the next begin does not reuse a spawn meant for this load.
                newPosition = Vector2.Zero;
            }

            #endregion
            #region Graphics Init
            // Reset removed all entities, so fresh emitter and after-image holders are added on
            // each load.
            this.add(EmitTop = new GraphicEntity(Emit = new gfx.Emitter(), 0));
            this.add(EmitBack = new GraphicEntity(BackEmit = new gfx.Emitter(), 0));
            
            this.add(BAEnt = new GraphicEntity(BackAfterimages = new AfterImage(),0));
            this.add(FAEnt = new GraphicEntity(FrontAfterimages = new AfterImage(), 0));

            // The front emitter and after-images share layer -13, and the back pair share layer 0.
            BAEnt.layer = 0;
            FAEnt.layer = -13;
            EmitTop.layer = -13;
            EmitBack.layer = 0;
            #endregion

            #region Shaders
            doCompile = true;

            lut = Game1.Request<Effect>("graphics/shader/LUT");
            // Palettes load once, but the LUT effect is fetched on each begin and gets the current
            // palette again.
            if (Palettes == null)
            {
                Palettes = PaletteNames.Select(x => Game1.Request<Texture2D>("graphics/shader/palettes/" + x)).ToArray();
            }
            lut.Parameters["MaskTexture"].SetValue(Palettes[PaletteIndex]);
            LUTS = new ShaderArg(lut, ef => null);
            var default_ = new ShaderArg(Game1.defaultEffect, ef => null);
            #endregion

            #region Renderers

            // Layer -998 entity whose render script is fg, which draws the scanline edges and the
            // dither overlay.
            GraphicEntity FGEnt = new GraphicEntity(null, 0, -998);
            FGEnt.RenderScript = fg;
            FP.world.add(FGEnt);

            FP.world.add(new GraphicEntity(null, 0, -1000));

            this.add(new Fader(false, null, 30f, 0f, false));

            // First run only. It loads the level script, registers the pillar_bouncelaser script,
            // adds a bullet that uses it and creates a Player. After 0.1 seconds an alarm removes
            // that bullet and sets LOADED so this block does not run again.
            if (!LOADED) {
                g.LoadLevel();
                g.AddScript("pillar_bouncelaser", "", "Content/Scripts/pillar_bouncelaser.bum", true);
                #region Level One Trailer Bullet
                Bullet trailer = new Bullet(0, 0, null, "pillar_bouncelaser");
                FP.world.add(trailer);
                player = new Player();
                Alarm.add(() =>
                {
                    FP.world.remove(trailer);
                    LOADED = true;
                }, 0.1f);
                #endregion
            }
            #endregion

            // Reloading the same room counts up; e.g. loading "boss" three times in a row leaves
            // respawns at 2, and loading any other room resets it to 0.
            if (oldroomname == LevelRoomName) g.respawns++;
            else { g.respawns = 0; }
            oldroomname = LevelRoomName;
            RunSong();
            // Only ever switched on here; begin never turns it off.
            if (LevelRoomName == "tutorial") g.enableskip = true;
        }
        public void RunSong()
        {
            MusicSound.RunSong();
        }
        #region Functions

        /// <summary>
        /// Stops any tracked instance, then creates, plays and loops a new one from the given
        /// sound.
        /// </summary>
        public static void ChangeSong(SoundEffect s)
        {
            if (CurrentSong != null)
                CurrentSong.Stop();

            CurrentSong = s.CreateInstance();
            CurrentSong.Play();
            CurrentSong.IsLooped = true;
        }
        /// <summary>
        /// Wraps the index with FP.mod so stepping past the end cycles, e.g. 14 becomes 0. lut and
        /// Palettes must already be set, so begin has to have run first.
        /// </summary>
        public static int ChangePallete(int index)
        {
            index = FP.mod(index, PaletteNames.Length);
            PaletteIndex = index;
            lut.Parameters["MaskTexture"].SetValue(Palettes[PaletteIndex]);
            return PaletteIndex;
        }

        /// <summary>
        /// The level does not change at once: the Fader's callback raises reset, and the next
        /// update calls Reset, which reloads through begin using newLevel.
        /// </summary>
        public static void GotoLevel(string levelname)
        {
            newLevel = levelname;
            FP.world.add(new Fader(true, delegate
            {
                reset = true;
                return null;
            }, 30f, 0.5f, true));
        }

        /// <summary>
        /// Tears the room down before calling begin again. Queued adds and removes are dropped,
        /// scores, HP, timers, shaders, alarms and camera state are reset, and every entity except
        /// Game1.global and the graze sensor is removed. Game1.global is then disposed, and update
        /// adds it back whenever it is missing from the update list.
        /// </summary>
        void Reset()
        {
            if (g.TestEnt != null)
                FP.world.remove(g.TestEnt);
            Game1.TimeScale = 1;
            Sound.StopAll();
            _add.Clear();
            _remove.Clear();
            g.MPGainer = 0;
            g.Absorbed = 0;
            // Run totals are cleared only in level-select mode; other modes keep them across
            // rooms.
            if (g.Mode == GameMode.LevelSelect)
            {
                g.ResetTotals();
            }
            g.HP = g.MAXHP;
            g.MP = 0;
            g.CLOCK = null;
            g.current = 0;
            g.bonusing = false;
            g.SCORE = 0;
            g.currenthits = 0;
            Bullet.THRESHOLD = 32;
            g.Bonused = false;
            if (Game1.Shader != null) Game1.Shader.Clear();
            Alarm.ClearAll();
            DOPATTERN = false;
            Game1.cam.state = CameraState.Free;
            g.RenderHUD = true;

            // Uses the same expression as begin's room choice, so tilesets survive only when the
            // tile layers' recorded room is the room about to load.
            if (tilesets != null && TileContainer.LEVEL != (newLevel != string.Empty ? newLevel : RoomName)) tilesets.Clear();
            SceneEventHandler.ClearAll = true;
            var retain = FP.world.removeAll(new entity[] { Game1.global, Bullet.RayGrazeSensor });
            DoShake = Vector3.Zero;
            Camera.RestrainCameraToLevelBoundary = true;
            Bullet.ambientspeed = Bullet.ambientspeedy = 0;
            g.AmbientSpeed = g.AmbientSpeedY = 0;
            timeStop = false;
            g.TimeSlow = false;
            g.BOSSHP = 0;
            g.Hammer = null;
            g.notifqueue.Clear();
            // Longer black cover than the first room's 5 frames, drawn by render after the reload.
            fadeOut = 30;

            Game1.global.Dispose();

            Button.Current = null;
            Button.Host = null;
            // Forces a generation 0 collection after the old room's objects have been dropped.
            GC.Collect(0, GCCollectionMode.Forced);

            begin();
        }

        public void test()
        {
            throw new System.Exception("cock");
        }


        /// <summary>
        /// A room string "[Stage2]boss" sets LevelName "Stage2" and RoomName "boss". Text after a
        /// second ']' is ignored, and a plain "boss" keeps the previous LevelName. An empty string
        /// throws at lvl[0].
        /// </summary>
        private void Load(string lvl)
        {
            g.ENABLE = ControlState.enabled;
            Engine.graphics.SpriteText.activatedFunctions.Clear();
            Scene.LevelRoomName = lvl;
            if (lvl[0] == '[')
            {
                Console.WriteLine("WHY");
                Scene.LevelName = lvl.Split(']')[0].Replace("[", String.Empty);
                Scene.RoomName = lvl.Split(']')[1];
            }
            else
            {
                Scene.RoomName = lvl;
            }
            newLevel = String.Empty;
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            // Root element is the document's LastChild; its attributes hold map-wide settings such
            // as cameraWidth and cameraHeight.
            xd.Load("Content/" + Scene.LevelName + ".XML");

            Dictionary<string, string> MapProp = Node2Dict(xd.LastChild.Attributes);
            //Tilesets
            foreach (XmlNode xn in xd.LastChild)
            {
                // Children are handled in file order, so an Image block placed after a Level block
                // is registered only after FindRoom has already built that room's tile layers.
                if (xn.Name == "Image")
                {
                    AddTileEntry((XmlElement)xn);
                }
                if (xn.Name == "Level")
                {
                    FindRoom((XmlElement)xn, MapProp, Scene.RoomName);
                }
            }

            // finished is static and FindRoom leaves it true, so it must be cleared here or the
            // next Load would find nothing; layerstack goes back to its starting value.
            finished = false;
            layerstack = -3;
        }
        /// <summary>
        /// Walks nested elements recursively; each needs name and path attributes. The first path
        /// for a name wins, and children of a duplicate entry are not visited.
        /// </summary>
        public void AddTileEntry(XmlElement le)
        {
            Dictionary<string, string> Attr;
            foreach (XmlElement xn in le.ChildNodes){
                Attr = Node2Dict(xn.Attributes);
                if (!tilesets.ContainsKey(Attr["name"]))
                {
                    tilesets.Add(Attr["name"], Attr["path"]);
                    Console.WriteLine("Readying {0}", Attr["name"]);
                    AddTileEntry(xn);
                }
            }
        }


        /// <summary>
        /// Stops the recursive room search at every nesting depth once the room has been built.
        /// </summary>
        private static bool finished = false;
        /// <summary>
        /// Per-layer step added to layerstack: -3 for layers before the room's entity group, +3
        /// after it.
        /// </summary>
        public static int baselayer = 0;
        public static int layerstack = -3;
        /// <summary>
        /// Depth-first search over nested elements, each needing a Name attribute. Matching uses
        /// Scene.RoomName; the name parameter is only stored as TileContainer.LEVEL.
        /// </summary>
        public void FindRoom(XmlElement le, Dictionary<string, string> MapProp, string name)
        {
            Dictionary<string, string> Attr;
            foreach (XmlElement xn in le.ChildNodes)
            {
                if (finished)
                {
                    break;
                }
                Attr = Node2Dict(xn.Attributes);
                if (Attr["Name"] != Scene.RoomName)
                {
                    FindRoom(xn, MapProp, Scene.RoomName);
                }
                else
                {
                    finished = true;
                    // Room size is in camera units: Width 3 with cameraWidth 320 gives a
                    // 960-pixel-wide level, which also sets the world bounds.
                    Game1.cam.LevelWidth = Convert.ToInt32(Attr["Width"]) * int.Parse(MapProp["cameraWidth"]);
                    Game1.cam.LevelHeight = Convert.ToInt32(Attr["Height"]) * int.Parse(MapProp["cameraHeight"]);
                    bounds = FP.getRect(0, 0, Game1.cam.LevelWidth, Game1.cam.LevelHeight);
                    XmlDocument xd = new XmlDocument();
                    xd.XmlResolver = null;
                    xd.LoadXml(xn.OuterXml);
                    // DATA holds the room's content compressed and base64-encoded; after replacing
                    // the document, its root's children are the entity, terrain and layer groups.
                    xd.InnerXml = Scene.Uncompress(Attr["DATA"]);
                    // Only the first entity group adds entities, and count also drives layering.
                    // With layerstack at -3, two layers before the entities get -6 and -9. The
                    // entity group resets layerstack to -3, so the next two layers get 0 and 3.
                    int count = 0;
                    foreach (XmlNode xml in xd.LastChild.ChildNodes)
                    {
                        if (xml.Name == "entity")
                        {
                            if (count >= 1) continue;
                            count++;
                            layerstack = -3;
                            foreach (XmlNode o in xml.ChildNodes)
                            {
                                this.add(AddEntity(o));
                            }
                        }
                        Console.WriteLine(count);
                        // Each terrain node needs x, y, points and type; its children are curve
                        // controls with index, CurveAspect, x and y. A control at index n bends
                        // the segment that ends at point n, wrapping from the last point to the
                        // first.
                        if (xml.Name == "terrain")
                        {
                            foreach (XmlNode o in xml.ChildNodes)
                            {
                                Dictionary<string, string> ent = Node2Dict(o.Attributes);
                                Vector2 Pos = new Vector2(Convert.ToInt32(ent["x"]), Convert.ToInt32(ent["y"]));
                                Vector2[] Trac = Ground.fromString(ent["points"]);

                                BezierContainer?[] curves = new BezierContainer?[Trac.Length];

                                foreach (XmlNode curvenodes in o.ChildNodes)
                                {
                                    Dictionary<string, string> nodeattr = Node2Dict(curvenodes.Attributes);

                                    BezierContainer bc = new BezierContainer();
                                    bc.Aspect = float.Parse(nodeattr["CurveAspect"]);
                                    bc.Pos = new Vector2(int.Parse(nodeattr["x"]), int.Parse(nodeattr["y"]));

                                    curves[int.Parse(nodeattr["index"])] = bc;
                                }


                                List<Vector2> newTrac = new List<Vector2>();
                                for (int i = 0; i < Trac.Length; i++)
                                {
                                    Vector2 pos = Trac[i];
                                    int nexti = ((i + 1) % Trac.Length);
                                    Vector2 nextpos = Trac[(i + 1) % Trac.Length];
                                    // A straight segment contributes only its start point; the end
                                    // point comes from the next segment.
                                    if (curves[nexti] == null) newTrac.Add(pos);
                                    else
                                    {
                                        // Samples the curve at t = 0, A, 2A and so on, clamped to
                                        // 1. With Aspect 0.25 this gives t = 0, 0.25, 0.5, 0.75
                                        // and 1, five points. The control position is made
                                        // relative to the terrain's x and y.
                                        float asp = -curves[nexti].Value.Aspect;
                                        while (asp < 1)
                                        {

                                            newTrac.Add(entity.Bezier(pos, curves[nexti].Value.Pos - Pos, nextpos, Math.Min(1, asp += curves[nexti].Value.Aspect)));
                                        }

                                    }
                                }
                                // Built from the expanded point list, then added and extruded.
                                Ground GBod = new Ground(new Vector2(Convert.ToInt32(ent["x"]), Convert.ToInt32(ent["y"])), newTrac.ToArray(), ent["type"]);

                                this.add(GBod);
                                GBod.Extrude();
                                
                                
                            }
                        }
                        if (xml.Name == "layer")
                        {

                            // The tileset attribute must name a key already in tilesets, and alias
                            // becomes the layer's label. The tile data is itself compressed inner
                            // text.
                            if (count == 0) baselayer = -3;
                            else baselayer = 3;
                            Attr = Node2Dict(xml.Attributes);
                            Console.WriteLine("layer");
                            TileContainer tile = new TileContainer(tilesets[Attr["tileset"]]);
                            this.add(tile);
                            tile.label = Attr["alias"];
                            TileContainer.LEVEL = name;
                            tile.layer = layerstack = layerstack + baselayer;
                            tile.loadXML(xml, Scene.Uncompress(xml.InnerText));
                        }
                    }
                }
            }
        }
        public void addLayer()
        {
        }
        #endregion
        #region Entity Serializer
        /// <summary>
        /// Records the name as typelabel and runs the initializer registered under its upper-cased
        /// form.
        /// </summary>
        public static void GetCreate(entity e, string func)
        {
            e.typelabel = func;
            Initializers[func.ToUpper()](e);
        }

        public static entity AddEntity(XmlNode obj)
        {
            return AddEntity(obj, Node2Dict(obj.Attributes));
        }

        /// <summary>
        /// A name like "boss.Turret" builds NowherePatrol.Entities.Turret and adds "$boss" to the
        /// label. Only the parts before and after the first dot are used. The caller's dictionary
        /// is changed to hold the short name. The type must exist and have a public (int, int)
        /// constructor.
        /// </summary>
        public static entity AddEntity(XmlNode obj, Dictionary<string, string> ent)
        {
            string namespacebase = "";
            string temp = ent["name"];
            if (ent["name"].Contains('.'))
            {
                var splitted = ent["name"].Split('.');
                namespacebase = splitted[0];
                ent["name"] = splitted[1];
            }
            Type type = Type.GetType("NowherePatrol.Entities." + ent["name"]);
            Console.WriteLine("Room:{0} Entity:{1}", RoomName, ent["name"]);
            var m = type.GetConstructor(new Type[2] { typeof(Int32), typeof(Int32)});
            object o = m.Invoke(new object[2] { Convert.ToInt32(ent["x"]), Convert.ToInt32(ent["y"])});
            // The object is constructed before this check, so a room's second Player is built,
            // discarded, and null is returned.
            if (ent["name"] == "Player" && player != null) return null;
            else if (ent["name"] == "Player") player = (Player)o;
            Dictionary<string, string> prop = new Dictionary<string, string>();
            PathLine linepath = null;
            List<EntityLink> links = new List<EntityLink>();
            List<string> childIDs = new List<string>();
            string parentID = "";
            foreach (XmlNode xn in obj)
            {
                if (xn.Name == "link")
                {
                    var linkattr = Node2Dict(xn.Attributes);
                    links.Add(
                        new EntityLink(
                            bool.Parse(linkattr["parent"]), 
                            linkattr["password"], 
                            linkattr["level"], 
                            linkattr["x"], 
                            linkattr["y"]
                            )
                        );
                    // A parent link puts its password in childIDs, and a child link sets parentID,
                    // the last one winning; begin's levelID lookup searches both.
                    if (bool.Parse(linkattr["parent"])) childIDs.Add(linkattr["password"]);
                    else {
                        parentID = linkattr["password"];
                    }
                }
                // Text is stored compressed; a second text node or a property named "text" makes
                // Dictionary.Add throw.
                if (xn.Name == "text") prop.Add("text", Scene.Uncompress(xn.InnerText)); 
                if (xn.Name == "path")
                {
                    List<Vector2> path = new List<Vector2>();
                    List<bool> hascurve = new List<bool>();
                    List<Vector2> controlLines = new List<Vector2>();
                    List<float> curveAspect = new List<float>();
                    var pathattr = Node2Dict(xn.Attributes);
                    foreach (XmlNode xn2 in xn.ChildNodes)
                    {
                        var pronode = Node2Dict(xn2.Attributes);
                        Vector2 p = new Vector2(int.Parse(pronode["x"]), int.Parse(pronode["y"]));
                        path.Add(p);
                        hascurve.Add((pronode.ContainsKey("HasCurve")? bool.Parse(pronode["HasCurve"]) : false));
                        // Points without HasCurve, or with it false, get a zero control point and
                        // aspect 0.1; curved points read CurveX, CurveY and CurveAspect.
                        controlLines.Add(!pronode.ContainsKey("HasCurve")? Vector2.Zero : (!bool.Parse(pronode["HasCurve"])? Vector2.Zero : new Vector2(int.Parse(pronode["CurveX"]), int.Parse(pronode["CurveY"]))));
                        curveAspect.Add(pronode.ContainsKey("HasCurve")? (bool.Parse(pronode["HasCurve"]) ? float.Parse(pronode["CurveAspect"]) : 0.1f) : 0.1f);
                    }

                    linepath = new PathLine(path, hascurve, controlLines, curveAspect, bool.Parse(pathattr["closed"]), int.Parse(pathattr["start"]), int.Parse(pathattr["direction"]));
                }
                if (xn.Name == "property")
                {
                    var propattr = Node2Dict(xn.Attributes);
                    prop.Add(propattr["name"], propattr["value"]);
                }
                
            }
            var ret = (entity)o;
            ret.Serial = obj;
            ret.LinkContainers = links;
            ret.property = prop;
            ret.Pathline = linepath;
            ret.parentID = parentID;
            ret.childIDs = childIDs;
            // width, height and angle attributes are required; angle is parsed as decimal and
            // narrowed to float.
            ret.levelWidth = Convert.ToInt32(ent["width"]);
            ret.levelHeight = Convert.ToInt32(ent["height"]);
            ret.levelAngle = (float)Convert.ToDecimal(ent["angle"]);
            ret.label = ent["label"] + (namespacebase != ""? "$"+namespacebase.ToLower() : "");
            return ret;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Per frame: music upkeep, pause toggling, then either the pause menu alone or the full
        /// world step with shake, mouse mapping and a pending reset last.
        /// </summary>
        public override void update(float elapsed)
        {
            if (g.DecrementLives && !Player.spawned)
            {
                g.DecrementLives = false;
            }
            // A missing song is started each frame. A stopped song restarts only in the "menus"
            // room, and not on the game-over or continue menus.
            if (MusicSound.CurrentSong != null)
            {
                if (MusicSound.CurrentSong.State == SoundState.Stopped && LevelRoomName == "menus" && g.MenuIndex != MenuState.gameover && g.MenuIndex != MenuState.continuemenu) RunSong();
            }
            else
            {
                RunSong();
            }
            if (Game1.UseAudio)
            {
                if (MusicSound.CurrentSong != null)
                {
                    // Volume is the product of the music setting, the overlay damping and the fade
                    // factor, each scaling the others.
                    MusicSound.CurrentSong.Volume = g.MusicVolume * g.OVERLAYDAMPEN * g.FADEVOLUME;
                }
            }
            // globalt counts every frame, paused or not; t counts only frames where time is not
            // stopped.
            globalt++;
            // Removes the menu entity when the pause was cleared from outside, e.g. by begin.
            if (!PAUSE && pauseent != null)
            {
                FP.world.remove(pauseent);
                pauseent = null;
            }
            // Pausing needs a player, a room other than "menus" or "cutscenes", no level ending,
            // and no current button labelled "controls".
            if ((Input.pressed(Controls.pause) || Input.pressed(Keys.Escape)) && player != null && RoomName != "menus" && !g.LEVELENDING && RoomName != "cutscenes" && ((Button.Current == null || Button.Current.label != "controls") || Button.Current == null))
            {
                // While paused, the pause control unpauses only when Button.isnotdir reports true
                // for it; Escape toggles regardless.
                if (!(Input.pressed(Controls.pause) && !Button.isnotdir(Controls.pause) && PAUSE))
                {
                    PAUSE = !PAUSE;

                    Sound.PauseAll();
                    if (PAUSE)
                    {

                        Sound.menuselect.Pitch = 0.5f;
                        Sound.menuselect.Play();
                        oldrestain = Camera.RestrainCameraToLevelBoundary;

                        pauseent = new LiteEntity();
                        g.MenuIndex = MenuState.pause;
                        pauseent.label = "MENU";
                        FP.world.add(pauseent);
                    }
                    else
                    {
                        Sound.menuselect.Pitch = -0.5f;
                        Sound.menuselect.Play();
                        Camera.RestrainCameraToLevelBoundary = oldrestain;

                        FP.world.remove(pauseent);
                        pauseent = null;
                    }
                }
            }
            // Emitters and scene events freeze while paused or while the Steam overlay is shown.
            gfx.Emitter.PAUSE = SceneEventHandler.PAUSEALL = (PAUSE || Game1.SteamOverlay);
            if (PAUSE || Game1.SteamOverlay)
            {
                if (pauseent != null) pauseent.update();
            }
            else
            {
                // FADEVOLUME climbs back toward 1 by the frame's elapsed time.
                g.FADEVOLUME = FP.approach(g.FADEVOLUME, 1, World.Elapsed);
                if (!_update.Contains(Game1.global)) add(Game1.global);
                // Frames since time stop was last active; held at 0 for as long as it is active.
                LastTimeStopped++;
                if (timeStop == true)
                    LastTimeStopped = 0;

                // Decays toward 0 by 0.1 per frame.
                chargevalue = FP.approach(chargevalue, 0, 0.1f);
                #region Shader Update

                if (doCompile)
                {
                    // The script manager starts with the first room and compiles Scripts/ once;
                    // later rooms only ask whether scripts are loaded.
                    if (sm == null) sm = new ScriptManager();
                    ScriptManager.LOADED();
                    doCompile = false;
                }

                #endregion
                
                #region Screen Shake
                // DoShake holds X and Y magnitudes and Z frames left. A shake is applied when the
                // remaining count is even, so Z = 4 shakes at 2 and 0, twice in all.
                if (DoShake.Z > 0)
                {
                    if (!shaked)
                    {
                        shaked = true;
                    }
                    DoShake.Z--;
                    if (DoShake.Z%2 == 0)
                    ScreenShake(new Vector2( FP.randrange((uint)DoShake.X), FP.randrange((uint)DoShake.Y)));

                }
                else
                {
                    shaked = false;
                }
                #endregion
                #region Level Updates
                // timeStopCheck is 1 for a normal step and 0 during time stop.
                if (!timeStop)
                {
                    timeStopCheck = 1;
                    base.update(elapsed);
                    t++;
                }
                else
                {
                    timeStopCheck = 0;
                    QuadTree.clear();
                    for (int i = 0; i < _update.Count; i++)
                    {
                        QuadTree.insert(_update[i]);
                    }
                    List<entity> tmp = new List<entity>();
                    foreach (entity e in _update)
                    {
                        if (e.priority > 0)
                        {
                            if (e.mask != null)
                            {
                                QuadTree.retrieve(ref tmp, e);
                                e.retrieve = tmp;
                            }
                            e.update();
                            if (e.graphic != null && e.graphic.active)
                                e.graphic.update();
                        }
                    }
                    // Keeps the player among the entities that move while time is stopped.
                    player.priority = 1;
                }
                if (FP.world.TICK) delta_t++;
                #endregion

                #region Mouse Update
                mouse = Mouse.GetState();
                // Screen pixels are divided by the window scale, then mapped through the inverse
                // camera matrix. With SCALE 3, a cursor at (300, 150) becomes (100, 50) before the
                // camera inverse.
                MousePos = Vector2.Transform(new Vector2((float)mouse.X / Game1.SCALE, (float)mouse.Y / Game1.SCALE), Matrix.Invert(Game1.cam.Transform));
                if (mouse.LeftButton == ButtonState.Released)
                {
                    pressed = false;
                    PointMass.grab = null;
                }

                #endregion
                #region Some Other Nonsense

                // Runs after the rest of the frame; Reset ends by calling begin, so the new room
                // loads before the next update.
                if (reset)
                {
                    Reset();
                    Console.WriteLine("reset");
                }

                #endregion
                // The background follows the camera, and its source rectangle moves at half the
                // camera's speed, giving parallax.
                if (bgtest != null)
                {
                    bgtest.x = (Game1.cam.UnCentered.X);
                    bgtest.y = (Game1.cam.UnCentered.Y);
                    bgtest.clippingRect.X = (int)(Game1.cam.UnCentered.X / (2));
                    bgtest.clippingRect.Y = (int)(Game1.cam.UnCentered.Y / (2));
                }
            }

        }
        /// <summary>
        /// Defaults t to 1 and size to 1.5.
        /// </summary>
        public static void ShotWarn(Vector2 P, SpriteBatch T)
        {
            ShotWarn(P, 1f, 1.5f, T);
        }
        public static void ShotWarn(Vector2 P, float size, SpriteBatch T)
        {
            ShotWarn(P, 1f, size, T);
        }
        /// <summary>
        /// t = 0 draws nothing. Threshold is 1 - clamp(|t|·0.45, 0, 0.45), so t = 1 gives 0.55 and,
        /// with size 1.5, a scale of 0.825. The ring turns 10 degrees per tick of t.
        /// </summary>
        public static void ShotWarn(Vector2 P, float t, float size, SpriteBatch T)
        {
            if (t == 0) return;
            Scene.charge.x = P.X;
            Scene.charge.y = P.Y;

            float spin = 0.1f - (float)Math.Abs(Math.Cos(Scene.t * 0.5f) * 0.2f);
            float threshold = 1 - FP.clamp((float)Math.Abs(t * 0.45f), 0, 0.45f);
            Scene.charge.angle = Scene.t * -0.017453292f * 10f;
            Scene.chargeshader.Parameters["threshold"].SetValue(threshold);
            Scene.chargeshader.Parameters["hueu"].SetValue(spin);
            Scene.charge.color.A = (byte)(64);
            Scene.charge.shader = chargeshader;
            Scene.charge.scale = threshold * size;
            Scene.charge.render(T);
        }
        /// <summary>
        /// Both are loaded by static initializers, so content must be available when Scene is first
        /// touched.
        /// </summary>
        public static gfx.Image charge = new gfx.Image(Game1.Request<Texture2D>("graphics/effect/charge"));
        public static Effect chargeshader = Game1.Request<Effect>("graphics/shader/Threshold");
        public static float chargevalue = 0;
        /// <summary>
        /// After the base world draws, a separate batch draws the background setup, an optional
        /// moving pattern, the black fade cover and the leaderboard notice.
        /// </summary>
        public override void render(SpriteBatch spritebatch, Matrix viewmatrix)
        {
            // a is always null, so the ?? below always uses the inline delegate.
            entity.RENDER a = null;
            base.render(spritebatch, viewmatrix);

            
                beginBatch();
               
                if (bgtest == null)
                {
                    bgtest = new gfx.Image(Game1.BG, new Rectangle(0, 0, Game1.WIDTH, Game1.HEIGHT));
                    bgtest.shader = Game1.ripple;
                }
                
                    // Built once, the first time DOPATTERN is set; later frames skip this block
                    // because patterntest is no longer null.
                    if (patterntest == null && DOPATTERN)
                {   
                    patterntest = new gfx.Image(Game1.Request<Texture2D>("graphics/patterntest"));
                    patterntest.blend = PSBlendState.Screen;
                    patterntest.color.A = (byte)64;
                    patterntest.shader = Game1.ripple;
                    patterngraphic = new GraphicEntity(null, 0, 6);
                    
                    patterngraphic.RenderScript = a ?? delegate (SpriteBatch T)
                    {
                        patterntest.x = (Game1.cam.UnCentered.X);
                        patterntest.y = (Game1.cam.UnCentered.Y);
                            // Floor(3.5) is 3, so the pattern is scaled 3x and clipped to 384 by
                            // 384 pixels.
                            patterntest.scaleX = (float)(Math.Floor(3.5) * 128d) / (128f);
                            patterntest.scaleY = (float)(Math.Floor(3.5) * 128d) / (128f);
                            patterntest.clippingRect.Width = (int)(128 * patterntest.scaleX);
                            patterntest.clippingRect.Height = (int)(128 * patterntest.scaleY);
                        // The pattern scrolls one pixel per five ticks of t; the third pass
                        // mirrors the X offset.
                        int speedfac = (int)(Scene.t * 0.2f);
                        patterntest.clippingRect.X = speedfac;
                        patterntest.clippingRect.Y = speedfac;
                        
                        patterntest.render(spritebatch);
                        patterntest.render(spritebatch);
                        patterntest.clippingRect.X = -speedfac;
                        patterntest.clippingRect.Y = speedfac;
                        patterntest.render(spritebatch);

                        Primitives2D.FillRectangle(spritebatch, Game1.cam.UnCentered, new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(0, 0, 0, 64));
                    };
                        this.add(patterngraphic);
                    }

                // Each frame draws full-screen black and counts down. From 30 that gives 30 black
                // frames, and when the count reaches 1 a 90-step fade-in Fader is added.
                if (fadeOut > 0)
                {
                    Primitives2D.FillRectangle(spritebatch, new Rectangle((int)Game1.cam.UnCentered.X, (int)Game1.cam.UnCentered.Y, Game1.WIDTH, Game1.HEIGHT), Color.Black);
                    fadeOut--;
                    if (fadeOut == 1) this.add(f = new Fader(false, null, 90f, 0f, false));
                }
                
                // Any nonzero upload state shows the notice at the screen's bottom-right corner.
                if (SteamStatsAndAchievements.uploadstate != 0)
                {
                    g.ALIGNTEXT.alignment = gfx.Align.right;
                    g.ALIGNTEXT.text = "Sending Leaderboard...";
                    g.ALIGNTEXT.DropShadow = true;
                    g.ALIGNTEXT.x = (Game1.cam.UnCentered.X + Game1.WIDTH);
                    g.ALIGNTEXT.y = (Game1.cam.UnCentered.Y + Game1.HEIGHT - 16);
                    g.ALIGNTEXT.render(spritebatch);
                }
            endbatch();

            
        }
        

        public static void ScreenShake(Vector2 direction)
        {
            // Offsets add up in the camera's shake accumulator.
            Game1.cam.Shake += direction;
        }

        /// <summary>
        /// The effect's callback recomputes its parameters each time it runs, and an alarm removes
        /// it after 1 second. rippleTimer is assigned after the lambda is created; the lambda
        /// captures the variable, so it reads the live alarm.
        /// </summary>
        public static void Ripple(Vector2 pos, float radius = 0.25f, float distortion = 2.5f)
        {
            Effect wave = g.Wave;
            alarmArg rippleTimer = default(alarmArg);
            ShaderArg ripple = default(ShaderArg);
            ripple = new ShaderArg(wave, ef =>
            {
                // time is 0.2 + 0.12·(1 - timer). centerCoord is the position relative to the
                // camera corner, divided by the screen size; 160 pixels across a 320-wide screen
                // gives 0.5.
                float progress = 1 - rippleTimer.timer;
                float start = 0.2f;
                ef.Parameters["time"].SetValue(start + progress * 0.12f);
                ef.Parameters["centerCoord"].SetValue((pos - Game1.cam.UnCentered) / new Vector2(Game1.WIDTH, Game1.HEIGHT));
                ef.Parameters["radius"].SetValue(radius);
                ef.Parameters["distortion"].SetValue(distortion);
                return null;
            });
            rippleTimer = Alarm.add(() => Game1.Shader.Remove(ripple), 1f);
            Game1.Shader.Add(ripple);
        }

        /// <summary>
        /// Decodes base64, skips the two-byte zlib header that DeflateStream cannot read, inflates
        /// the raw deflate data and reads it as UTF-8 text.
        /// </summary>
        public static string Uncompress(string compressedData)
        {
            MemoryStream stream = new MemoryStream(Convert.FromBase64String(compressedData));
            stream.ReadByte();
            stream.ReadByte();
            DeflateStream deflate = new DeflateStream(stream, CompressionMode.Decompress);
            string result = new StreamReader(deflate, Encoding.UTF8).ReadToEnd();
            return result;
        }

        /// <summary>
        /// Copies an element's attributes into a dictionary; with trace set, each pair is also
        /// printed.
        /// </summary>
        public static Dictionary<string, string> Node2Dict(XmlAttributeCollection node, bool trace = false)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (XmlAttribute attr in node)
            {
                if (trace) Console.WriteLine("{0} : {1}", attr.Name, attr.Value);
                dict.Add(attr.Name, attr.Value);
            }
            return dict;
        }

        /// <summary>
        /// delta_t counts world ticks from 100; timeStopCheck is 1 in normal steps and 0 during
        /// time stop.
        /// </summary>
        public static float delta_t = 100, timeStopCheck = 0;
        public static int LastTimeStopped = 0;
        #region Render Fluff
        /// <summary>
        /// Draws 16 one-pixel lines at the top and bottom edges, fading inward: alpha is 0.5 -
        /// (i+1)/32, so 0.46875 at the edge and 0 at i = 15.
        /// </summary>
        private void fg(SpriteBatch T)
        {
            

            #region Scanline
            int linecounts = 16;
            Camera c = Game1.cam;
            for (int i = 0;i < linecounts; i++)
            {
                Primitives2D.FillRectangle(T, 
                    c.UnCentered + new Vector2(0, i), 
                    new Vector2(Game1.WIDTH, 1), new Color(Color.Black, 0.5f - (float)1f / linecounts * (i + 1) * 0.5f));
                Primitives2D.FillRectangle(T,
                    c.UnCentered + new Vector2(0, Game1.HEIGHT-i),
                    new Vector2(Game1.WIDTH, 1), new Color(Color.Black, 0.5f - (float)1f / linecounts * (i + 1) * 0.5f));
            }
            #endregion
            #region Dither
            // && binds before ||, so the "cutscenes" room always dithers, and other rooms dither
            // only when RENDERDITHER is set and the palette is low-color.
            if(RENDERDITHER && LowColor[PaletteIndex] || LevelRoomName == "cutscenes")
            {
                var dither = Game1.Dithertest;
                dither.x = Game1.cam.UnCentered.X;
                dither.y = Game1.cam.UnCentered.Y;
                dither.width = 320;
                dither.height = 180;
                dither.clippingRect.Width = 320;
                dither.clippingRect.Height = 180;
                dither.color.A = 3;
                dither.render(spritebatch);

                dither = Game1.Dithertest2;
                dither.x = Game1.cam.UnCentered.X;
                dither.y = Game1.cam.UnCentered.Y;
                dither.width = 320;
                dither.height = 180;
                dither.clippingRect.Width = 320;
                dither.clippingRect.Height = 180;
                dither.color.A = 2;
                dither.render(spritebatch);
            }
            #endregion
        }
        
        public static VertexPositionColor[,,][] v = null;
        
        private GraphicEntity patterngraphic;
        #endregion

        public static int timeskip = -1;

        /// <summary>
        /// Starts at 100; drives the ShotWarn spin and the pattern scroll.
        /// </summary>
        public static int t = 100;
        public static int globalt = 0;

        #endregion
        public static bool DOPATTERN = false;
        public static bool LETTERBOX = false;
        public static bool RENDERDITHER = true;
        /// <summary>
        /// X and Y are shake magnitudes and Z is the number of frames left; update counts Z down.
        /// </summary>
        public static Vector3 DoShake = Vector3.Zero;
    }
}
