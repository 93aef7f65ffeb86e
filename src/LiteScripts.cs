/*
 * Loads the menu art once in the constructor; Start then registers each public static method of
 * the runtime type that binds to Entity.CREATE into Scene.Initializers under its upper-cased name.
 * Entities spawned through add are tracked in Added and removed from FP.world on Dispose. Static
 * helpers draw pulsing highlights and arrows timed by Scene.globalt, build menu Buttons (level
 * panels, proceed, weapons, notifications, leaderboards) whose callbacks live on small per-menu
 * state objects, and answer level and weapon unlock questions. MENU prepares the host entity,
 * opens the menu picked by Global.MenuIndex and renders whatever Button.Host holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Console = System.Console;
using Image = NowherePatrol.Engine.graphics.Image;

namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        /// <summary>
        /// Both are set in Start from the script's Name and PathName.
        /// </summary>
        static string NAME;
        static string PATH;

        public static NowherePatrol.Engine.graphics.Particle SmokeMedium;
        public static Animation SmokeMediumAnim;

        /// <summary>
        /// Created in Start, so Start must run before add or Dispose use it.
        /// </summary>
        static List<Entity> Added;
        public static NowherePatrol.Engine.graphics.Image selector;
        public static NowherePatrol.Engine.graphics.Spritemap badges;
        public static NowherePatrol.Engine.graphics.Image LOGO, titletop, titlebot;
        public static Spritemap CARD, WARD, PLAYERSPRITE, KEY;
        public static string[,] WeaponInfo;
        public static Image Panel;
        public static Rectangle[] CRects;
        /// <summary>
        /// Replaced by a fresh Button on every GeneratePanels call.
        /// </summary>
        public static Button LevSelected;
        public static Texture2D lockedtex;

        public static Spritemap deadplayer, charicons, minicheevo;
        public static Image readystrip,
            selectstrip,
            rainbowstrip,
            slash,
            leaderboardBG;

        public static Texture2D selecttex,
            checktex;

        public static int SelectedLevel;

        /// <summary>
        /// The weapon menu's confirm focuses this button when the chosen weapon is unlocked.
        /// </summary>
        public static Button Proc;
        public static Image
            TITLESCREEN,
            c_one,
            c_star;

        public static Spritemap c_mon;

        public static Image
            c_hill,
            c_tower,
            c_castlebg,
            c_crew;

        public static Spritemap c_char, c_base;

        public static NowherePatrol.Engine.graphics.Image c_faller, 
            c_endcard;

        public static Spritemap c_cloud, c_murk;
        public static Image c_bgstar;

        public static Spritemap c_catcher, 
            c_pimg;

        public static BasicEffect effect;

        static Microsoft.Xna.Framework.Vector3
            startPoint,
            endPoint;

        public   LiteScripts()
        {
            // The menu art is loaded once, when Scene.begin first creates the scripts.
            selector = new Image(Game1.Request<Texture2D>("graphics/ui/selector"));
            LOGO = new Image(Game1.Request<Texture2D>("graphics/ui/logo"));
            titletop = new Image(Game1.Request<Texture2D>("graphics/ui/titletop"));
            titlebot = new Image(Game1.Request<Texture2D>("graphics/ui/titlebot"));
            TITLESCREEN = new Image(Game1.Request<Texture2D>("graphics/ui/titlescreen"));
            slash = new Image(Game1.Request<Texture2D>("graphics/ui/slash"));
            rainbowstrip = new Image(Game1.Request<Texture2D>("graphics/ui/rainbowstrip"));
            readystrip = new Image(Game1.Request<Texture2D>("graphics/ui/readystrip"));
            leaderboardBG = new Image(Game1.Request<Texture2D>("graphics/ui/leaderboardbg"));
            Panel = new Image(Game1.Request<Texture2D>("graphics/ui/panels"));
            selecttex = Game1.Request<Texture2D>("graphics/ui/selectstrip");
            checktex = Game1.Request<Texture2D>("graphics/ui/checkstrip");
            selectstrip = new Image(selecttex);
            // Frame sizes follow the frames the menus draw: badges 0-23, CARD 0-7 (4 = locked
            // offset), WARD 0-8, charicons 0-9 (3 + weapon), KEY and minicheevo 0-1.
            badges = new Spritemap(Game1.Request<Texture2D>("graphics/ui/badges"), 24, 24);
            CARD = new Spritemap(Game1.Request<Texture2D>("graphics/ui/card"), 80, 112);
            WARD = new Spritemap(Game1.Request<Texture2D>("graphics/ui/ward"), 64, 96);
            PLAYERSPRITE = new Spritemap(Game1.Request<Texture2D>("graphics/ui/playersprite"), 64, 64);
            KEY = new Spritemap(Game1.Request<Texture2D>("graphics/ui/key"), 16, 16);
            deadplayer = new Spritemap(Game1.Request<Texture2D>("graphics/ui/deadplayer"), 64, 64);
            charicons = new Spritemap(Game1.Request<Texture2D>("graphics/ui/charicons"), 16, 16);
            minicheevo = new Spritemap(Game1.Request<Texture2D>("graphics/ui/minicheevo"), 8, 8);
            // GeneratePanels fills one rectangle per level panel.
            CRects = new Rectangle[12];
            // Per character: name, special, mode; the proceed strip shows rows 1 and 2.
            WeaponInfo = new string[Global.Characters.Length, 3];
            // Row i of WeaponInfo matches Global.Characters[i], so both share one index.
            for (int i = 0; i < Global.Characters.Length; i++)
            {
                WeaponInfo[i, 0] = Global.Characters[i].Name;
                WeaponInfo[i, 1] = Global.Characters[i].Sub.name;
                WeaponInfo[i, 2] = Global.Characters[i].Mode;
            }
        }


        /// <summary>
        /// Removing an existing entry first means the Add below never meets the key already
        /// present; the latest registration under a name wins.
        /// </summary>
        public void ReplaceOrAddFunction(string name, NowherePatrol.Engine.Entity.CREATE func)
        {
            if (Scene.Initializers.ContainsKey(name)) { Scene.Initializers.Remove(name); }
            Scene.Initializers.Add(name, func);
            Console.WriteLine("ADDING {0}", name);
        }
        /// <summary>
        /// base.Start runs before Name is assigned, and NAME and PATH copy the values afterwards.
        /// </summary>
        public override void  Start( )
        { 
            base.Start();
            NAME = Name = "Lite Scripts";
            PATH = PathName;

            // The timer covers only the reflection scan and registration, which the message below
            // reports.
            var timer = new Stopwatch(); timer.Start();
             
             // GetMethods with Public and Static returns public static methods, so helpers such as
             // parse or movecam are tried as well.
             var e = GetType().GetMethods(BindingFlags.Public | BindingFlags.Static);
             foreach (var func in e)
             {
                 // With throwOnBindFailure false, a method whose signature does not fit
                 // Entity.CREATE yields null and is skipped; its name is still printed on the next
                 // lines.
                 var meth = (Entity.CREATE)Delegate.CreateDelegate(typeof(Entity.CREATE), func, false);
                 if( meth != null) ReplaceOrAddFunction(func.Name.ToUpper(), meth);
                 Console.WriteLine(func.Name.ToUpper());
             }
            Console.WriteLine("Lite Scripts Compiled.\nPopulated in {0}", timer.Elapsed);

            // The list starts empty on each Start.
            Added = new List<Entity>();

            Global.TestEnt = ScriptedTest();

        }


        
        public override void Dispose()
        {
            base.Dispose(  );
            Console.WriteLine("Dispose.");
            // Only entities that went through add are removed; ones added to FP.world directly
            // stay.
            FP.world.removeList(Added.ToArray());
        }

        /// <summary>
        /// Spawning through here instead of FP.world.add lets Dispose remove the entity later.
        /// </summary>
        public static void add(Entity e)
        {
            FP.world.add(e);
            Added.Add(e);
        }


        /// <summary>
        /// Draws a rectangle around the button that widens and narrows horizontally while fading
        /// between white and grey.
        /// </summary>
        public static void renderselected(Microsoft.Xna.Framework.Graphics.SpriteBatch T, Button B, Vector2 Offset)
        {
            // A missing button draws nothing.
            if (B == null) return;
            float tt = Scene.globalt;
            tt *= 0.05f;


            // globalt * 0.05 taken mod 2, minus 1, then made absolute gives a triangle wave:
            // globalt 0 gives 1, 20 gives 0, 40 gives 1 again, so one cycle spans 40 units of
            // globalt.
            tt %= 2;
            tt--;
            tt = (float)Math.Abs(tt);
            tt = Easing.quadInOut(tt);


            // Widening is cos(tt) * 32 + 6: eased tt 0 gives 38 pixels and tt 1 about 23.3. Half
            // is subtracted from the position so the rectangle grows evenly on both sides.
            var off = new Vector2((float)Math.Abs((Math.Cos(tt)) * 32) + 6, 0);
            Primitives2D.DrawRectangle(T, B.Position + Offset - off / 2 - new Vector2(0, 0), B.Size + off, Color.Lerp(Color.White, Color.Black, tt * 0.5f));
        }
        /// <summary>
        /// Same pulse as the Button overload, for a plain Rectangle; a struct cannot be null, so
        /// there is no guard.
        /// </summary>
        public static void renderselected(Microsoft.Xna.Framework.Graphics.SpriteBatch T, Rectangle B, Vector2 Offset)
        {
            float tt = Scene.globalt;
            tt *= 0.05f;


            tt %= 2;
            tt--;
            tt = (float)Math.Abs(tt);
            tt = Easing.quadInOut(tt);


            var off = new Vector2((float) Math.Abs((Math.Cos(tt)) * 32) + 6, 0);
            Primitives2D.DrawRectangle(T,  new Vector2(B.X, B.Y) + Offset - off / 2 - new Vector2(0, 0), new Vector2(B.Width, B.Height) + off, Color.Lerp(Color.White, Color.Black, tt * 0.5f));
        }
        /// <summary>
        /// Draws two bobbing selector arrows on either side of the button, left and right by
        /// default or above and below when vertical is set.
        /// </summary>
        public static void selectionarrows(Microsoft.Xna.Framework.Graphics.SpriteBatch T, Button B, Vector2 Offset, bool vertical = false)
        {
            if (B == null) return;
            float tt = Scene.globalt;
            tt *= 0.05f;


            tt %= 2;
            tt--;
            tt = (float)Math.Abs(tt);
            tt = Easing.quadInOut(tt);

            

            // Each call resets angle, flip and shader before drawing, because the shared selector
            // Image keeps them between renders.
            if (vertical)
            {
                selector.angle = -(float) Math.PI;
                selector.flip(1, 1);
                selector.y = B.y - B.Size.Y / 2 + (float) Math.Cos(tt) * 4 - 16 + 7 + Offset.Y;
                selector.x = B.x;
                selector.shader = Global.Outline;
                Global.Outline.Parameters["outlinecolor"].SetValue(Color.White.ToVector4());
                selector.render(T);
                selector.flip(1, -1);
                selector.y = B.y + B.Size.Y / 2 - (float) Math.Cos(tt) * 4 + 8 + 7;

                selector.render(T); 
                return;
            }


            var off = new Vector2((float) Math.Abs((Math.Cos(tt)) * 32) + 6, 0);
            // The Offset argument is not applied in this branch; positions come from the button
            // alone.
            selector.angle = -(float) Math.PI * 1.5f;
            selector.flip(1, 1);
            selector.x = B.x - B.Size.X / 2 + (float) Math.Cos(tt) * 4 - 16;
            selector.y =  B.y  + 7;
            selector.shader = Global.Outline;
            Global.Outline.Parameters["outlinecolor"].SetValue(Color.White.ToVector4());
            selector.render(T);
            // The second copy is flipped before it is drawn.
            selector.flip(1, -1);
            selector.x = B.x + B.Size.X / 2 - (float)Math.Cos(tt) * 4 + 8;
            selector.render(T);

        }
        /// <summary>
        /// Int32.Parse throws on text that is not an integer; here it reads the panel tables below.
        /// </summary>
        public static int parse(string s)
        {
            return Int32.Parse(s);
        }


        /// <summary>
        /// Builds the level-select state, its proceed button and the LevSelected button, then
        /// returns twelve panel Buttons whose Select callbacks share that state.
        /// </summary>
        public static Button[] GeneratePanels()
        {
            var state = new PanelsState();
            state.M = Global.Mode == GameMode.Endurance;

            state.menutext = new SpriteText(Global.fontPixelEmulator);
            state.bigtext = new SpriteText(Global.fontQuintet);


            state.menutext.alignment = state.bigtext.alignment = Align.right;
            state.proceed = GenerateProceed(state.bigtext, state.menutext);


            state.selectedcharacter = 0;
            state.nextselected = 0;

            // The character cursor starts on the saved Global.CharacterIndex.
            state.nextselected = state.selectedcharacter = Global.CharacterIndex;
            state.selectedwep = 0;
            state.nextwep = 0;
            state.oldwep = 0;
            // Four choices normally, six once Global.MurkyUnlock is set.
            state.amount = Global.MurkyUnlock ? 6 : 4;

            if (Global.CurrentLevelIndex < 9)
            {
                // selectedwep is still 0 here, so the condition holds and the saved
                // Global.WeaponIndex becomes the current, next and old weapon.
                if (Global.CurrentLevelIndex >= 9 || state.selectedwep != 6)
                    state.oldwep = state.nextwep = state.selectedwep = Global.WeaponIndex;
            }
            else
            {
                state.selectedwep = 6;
                state.nextwep = 6;
            }

            state.selectslot = 0;
            state.locked = false;

            // On cancel the button removes itself from its parent before going back.
            LevSelected = new Button(0, 0, "Level Selected", state.OnLevelSelected, (Button b) =>
            {
                b.Parent.children.Remove(b);
                Button.GoBack(b);
            });
            state.L = LevSelected;
            state.timestring = "";
            state.t = 0f;
            state.wt = 0f;
            // The level-select state starts on the first entry of Global.LevelList.
            state.C = Global.LevelList[0];

            // Update does nothing; drawing and cursor movement go to the state object.
            state.L.update = (Button b) => { };
            state.L.Render = state.DrawSelection;
            state.L.Select = state.MoveSelection;

            var panels = new Button[12];
            // Flat tables read in fixed strides: rects has four values per panel (x, y, width,
            // height), positions two (x, y), links four for UDLR, 48, 24 and 48 entries for twelve
            // panels. Panel 1, for example, gets rect (369, 56, 81, 82), position (93, 0) and
            // links (-1, 4, 0, 2).
            var rects = "0,193,91,82,369,56,81,82,79,0,86,85,183,82,99,64,0,147,69,45,0,86,112,60,113,86,69,78,432,0,69,46,284,0,84,125,183,147,133,46,369,0,62,55,166,0,117,81".Split(',');
            var positions = "0,0,93,0,166,-3,0,84,97,84,0,150,97,131,0,198,168,84,0,246,71,207,135,211".Split(',');
            var links = "-1,3,-1,1,-1,4,0,2,-1,8,1,-1,0,5,-1,4,1,6,3,8,3,7,-1,6,4,10,5,8,5,9,-1,10,2,11,6,-1,7,-1,-1,11,6,9,7,11,8,-1,9,-1".Split(',');

            for (int i = 0; i < 12; i++)
            {
                var panel = new PanelButtonState();
                panel.menu = state;
                int four = i * 4;
                int two = i * 2;

                // The rectangle is kept in CRects, and the button below takes its width and height
                // from it.
                CRects[i] = new Rectangle(parse(rects[four]), parse(rects[four + 1]), parse(rects[four + 2]), parse(rects[four + 3]));
                panel.index = i;

                var button = new Button(parse(positions[two]), parse(positions[two + 1]), i.ToString(), panel.Select);
                // A -1 in the links table goes into UDLR unchanged.
                button.UDLR = new Vector4(parse(links[four]), parse(links[four + 1]), parse(links[four + 2]), parse(links[four + 3]));
                button.value = i;
                button.width = CRects[i].Width;
                button.height = CRects[i].Height;
                panels[i] = button;
            }

            return panels;
        }

        /// <summary>
        /// The float is truncated toward zero, so 2.9 checks level 2.
        /// </summary>
        public static bool levelunlocked(float index)
        {
            return levelunlocked((int)index);
        }

        /// <summary>
        /// Level 0 is always open; any other level counts as unlocked once at least one of its
        /// first three Cheevos has the Played flag. The index must be valid for Global.LevelList
        /// and the level must have at least three Cheevos.
        /// </summary>
        public static bool levelunlocked(int index)
        {
            if (index == 0) return true;

            bool locked = true;
            for (int i = 0; i < 3; i++)
            {
                if (Global.LevelList[index].Cheevos[i].HasFlag(Cheevo.Played)) locked = false;
            }
            return !locked;
        }

        /// <summary>
        /// Returns the highest unlocked index among 0 to 11, not the end of a contiguous run: if
        /// levels 0, 1 and 5 are unlocked the result is 5. With none besides level 0 it returns 0.
        /// </summary>
        public static int lastunlocked()
        {
            int last = 0;
            for (int i = 0; i < 12; i++)
            {
                if (levelunlocked(i)) last = i;
            }
            return last;
        }

        /// <summary>
        /// Builds the proceed Button; confirm, leave, navigation and drawing are all handled by one
        /// ProceedState.
        /// </summary>
        public static Button GenerateProceed(SpriteText bigtext, SpriteText menutext)
        {
            var state = new ProceedState();
            state.menutext = menutext;
            state.menutext.alignment = Align.right;
            state.ct = -1f;
            state.proceed = new Button(0, 0, "proceed", state.Confirm, (Button b) =>
            {
                Button.GoBack(b);
                b.Parent.children.Remove(b);
            });
            state.pt = 0f;
            state.proceed.OnLeave = state.Reset;
            state.proceed.Select = state.Navigate;
            state.proceed.Render = state.Draw;
            // Centring readystrip's origin changes the shared Image for every later user.
            readystrip.centerOrigin();
            return state.proceed;
        }

        /// <summary>
        /// Builds a proceed Button with six child weapon buttons, each tied to its own
        /// WeaponButtonState that points back to one shared WeaponsState.
        /// </summary>
        public static Button GenerateWeapons(SpriteText bigtext, SpriteText menutext)
        {
            var state = new WeaponsState();
            state.bigtext = bigtext;
            state.menutext = menutext;
            state.menutext.alignment = Align.right;
            state.ct = -1f;
            state.amount = 6;

            var buttons = new List<Button>();
            for (int i = 0; i < state.amount; i++)
            {
                var weapon = new WeaponButtonState();
                weapon.menu = state;
                weapon.index = i;
                var button = new Button(0, 0, "char", weapon.Select, (Button b) => { });
                button.value = i;
                buttons.Add(button);
            }

            // The choice is saved to Global.WeaponIndex even when locked; a locked weapon only
            // cancels the sound instead of moving focus to Proc.
            state.proceed = new Button(0, 0, "proceed", (Button b) =>
            {
                Global.WeaponIndex = b.selected;
                if (!lockedwep(b.selected))
                {
                    Button.Focus(Proc);
                }
                else
                {
                    Button.SoundProceedStop();
                    Button.SoundCancel();
                }
            }, (Button b) =>
            {
                Button.GoBack(b);
                b.Parent.children.Remove(b);
            }, buttons);
            state.pt = 0f;
            state.proceed.OnLeave = () => { };
            state.offset = 0f;
            // amount was set to 6 above, so the scroll step here is 102.
            state.scroll = state.amount == 4 ? 128 : 102;
            state.t = 0f;
            state.proceed.selectedchanged = state.ResetTimer;
            state.proceed.update = state.Tick;
            WARD.scaleX = 1f;
            state.proceed.Render = state.Draw;
            readystrip.centerOrigin();
            return state.proceed;
        }

        /// <summary>
        /// Weapons 1, 3, 4 and 5 each require their Unlocks flag; 0, 2 and any other index are
        /// never locked.
        /// </summary>
        public static bool lockedwep(int index)
        {
            switch (index)
            {
                case 1:
                    return !Global.UNLOCKS.HasFlag(Unlocks.Ricochet);
                case 3:
                    return !Global.UNLOCKS.HasFlag(Unlocks.Homing);
                case 4:
                    return !Global.UNLOCKS.HasFlag(Unlocks.Murky);
                case 5:
                    return !Global.UNLOCKS.HasFlag(Unlocks.Bounce);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Draws the unlock hint for a locked weapon on a 320-wide black strip at 80% opacity,
        /// vertically centred on y; an index without a case leaves the text empty.
        /// </summary>
        public static void lockedwep(Microsoft.Xna.Framework.Graphics.SpriteBatch T, SpriteText menutext, float x, float y, int index)
        {
            string text = "";
            switch (index)
            {
                case 1:
                    text = "Beat one boss\\n[color=red]without getting hit[/]\\nas [color=red]Wick Waxy[/].";
                    break;
                case 3:
                    text = "Beat one boss\\n[color=red]without getting hit[/]\\nas [color=red]Brisky Brumal[/].";
                    break;
                case 4:
                    text = "Beat the game.";
                    break;
                case 5:
                    text = string.Format("Beat one boss\\n[color=red]without getting hit[/]\\nas [color=red]{0}[/].", Global.MurkyUnlock ? "Murky Macabre" : "???");
                    break;
            }
            menutext.alignment = Align.center;
            menutext.text = text;
            menutext.GetWidth();
            // Index 4 has a single line, so its strip is 12 tall; the three-line hints get 36.
            float height = index == 4 ? 12 : 36;
            Primitives2D.FillRectangle(T, new Vector2(x, y - height / 2), new Vector2(320, height), new Color(Color.Black, 0.8f));
            // Text is centred at x plus half the screen width and starts at the top edge of the
            // strip.
            menutext.x = x + Game1.HALFWIDTH;
            menutext.y = y - height / 2;
            menutext.render(T);
        }

        /// <summary>
        /// Builds a notification Button with no cancel handler; closing, stepping, navigation and
        /// drawing go to NotifState.
        /// </summary>
        public static Button GenerateNotif(SpriteText menutext, string s = "")
        {
            var state = new NotifState();
            state.menutext = menutext;
            state.gameover = null;
            state.close = false;
            state.gameover = new Button(0, 0, "notif", state.Close, (Action<Button>)null);
            state.tt = 0f;
            state.gameover.update = state.Step;
            state.gameover.Select = state.Navigate;
            // A non-empty s is shown as given; otherwise the next queued Global.Notifs entry is
            // dequeued and consumed, or the message stays empty when the queue is null or empty.
            state.msg = s == "" ? (Global.Notifs != null && Global.Notifs.Count > 0 ? Global.Notifs.Dequeue() : s) : s;
            state.gameover.Render = state.Draw;
            state.menutext.color = Color.White;
            return state.gameover;
        }

        /// <summary>
        /// Builds the leaderboard Button for one level, with child buttons Type and Sort; sort
        /// starts at -1 and the level is also stored in the button's value.
        /// </summary>
        public static Button GenerateLeaderboard(SpriteText menutext, int level)
        {
            var state = new LeaderboardState();
            state.menutext = menutext;
            state.level = level;
            state.main = null;
            state.close = false;
            state.Record = null;
            state.selectedboard = 0;
            state.sort = -1;
            state.label = "";
            state.setboard = state.SetBoard;
            state.main = new Button(0, 0, "leaderboards", state.ConfirmGlobal, state.Close, FP.array<Button>(new Button[]
            {
                new Button(0, 0, "Type", (Button b) => { }),
                new Button(0, 0, "Sort", state.ClearRecords)
            }));
            state.tt = 0f;
            state.main.value = state.level;
            state.main.update = state.Step;
            state.main.Select = state.Navigate;
            // Leaving opens and activating refreshes, both on the same LeaderboardState.
            state.main.OnLeave = state.Open;
            state.main.OnActive = state.Refresh;
            state.main.Render = state.DrawLeaderboard;
            state.menutext.color = Color.White;
            return state.main;
        }

        /// <summary>
        /// Initializer for the menu entity: it prepares shared art origins, turns _E into a reactor
        /// covering the whole level, then opens the menu chosen by Global.MenuIndex.
        /// </summary>
        public static void MENU(Entity _E)
        {
            var state = new MenuScript();
            // The locked texture is requested only the first time a menu is built.
            if (lockedtex == null) lockedtex = Game1.Request<Texture2D>("graphics/ui/lockedtex");
            titletop.origin.X = titlebot.origin.X = 240f;
            slash.centerOrigin();
            rainbowstrip.origin.X = rainbowstrip.width / 2;
            selector.centerOrigin();
            state.E = (LiteEntity)_E;
            CARD.origin.X = CARD.width / 2;
            WARD.origin.X = WARD.width / 2;
            LOGO.centerOrigin();
            state.E.type = CollideType.reactor;
            // The square mask spans levelWidth by levelHeight of the entity.
            state.E.mask = NowherePatrol.Engine.masks.Polygon.Square(state.E.levelWidth, state.E.levelHeight);
            state.E.debugDraw = false;

            state.menutext = new SpriteText(Global.fontPixelEmulator);
            state.bigtext = new SpriteText(Global.fontQuintet);
            state.menutext.alignment = state.bigtext.alignment = Align.center;

            state.t = 0f;
            state.E.Update = state.Update;
            state.E.layer = Game1.@global.layer;
            state.worldmapbg = new Image(Game1.Request<Texture2D>("graphics/ui/worldmapbackground"), null);
            state.mainmenubg = state.DrawMainMenu;
            Button.Confirmed = false;

            // Proxy stays on the entity so the menu can be switched later by index.
            state.E.Proxy = state.ShowMenu;
            state.E.Proxy.Invoke(Global.MenuIndex);
            // Button.Host is read after ShowMenu runs, so it captures whichever button that call
            // made current.
            Button.Host = Button.Current;
            // Rendering draws the whole host button tree, or nothing while Host is null.
            state.E.Render = (T) =>
            {
                if (Button.Host != null) Button.Host.RenderAll(T);
            };
        }

        /// <summary>
        /// Converts a frame count to a per-second rate at 60 frames: c(30) is 2 and c(120) is 0.5.
        /// Zero frames gives float infinity.
        /// </summary>
        public static float c(float frames)
        {
            return 60f / frames;
        }

        /// <summary>
        /// The camera is placed at the given point plus one full WIDTH and HEIGHT.
        /// </summary>
        public static void movecam(float x, float y)
        {
            Game1.cam.Pos = new Vector2(x + Game1.WIDTH, y + Game1.HEIGHT);
        }

        public static void movecam(Vector2 v)
        {
            movecam(v.X, v.Y);
        }

        /// <summary>
        /// Splits s on '|' and deals the pieces in threes into left, middle and right columns.
        /// "a|b|c|d" gives L [a], M [b], R [c]; one or two leftover pieces are dropped, and an
        /// empty s yields three empty arrays.
        /// </summary>
        public static void populatecredits(ref string[] L, ref string[] M, ref string[] R, string s)
        {
            var parts = s.Split('|');
            var left = new List<string>();
            var middle = new List<string>();
            var right = new List<string>();
            for (int i = 0; i < parts.Length / 3; i++)
            {
                left.Add(parts[i * 3]);
                middle.Add(parts[i * 3 + 1]);
                right.Add(parts[i * 3 + 2]);
            }
            L = left.ToArray();
            M = middle.ToArray();
            R = right.ToArray();
        }
    }
}
