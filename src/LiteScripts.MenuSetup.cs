/*
 * Attaches behaviour to the shared menu Button objects held in Global: confirm and back handlers,
 * per-frame update and render delegates, and OnLeave hooks for the title, pause, controls,
 * palette, options, video, sound, credits, mode select, start, win, death and exit menus. Handlers
 * move between menus by calling E.Proxy with a MenuState, and often set Button.Current.selected
 * afterwards so the cursor lands on the entry that leads back. Closures keep per-menu state in
 * captured locals that persist across frames; the float t is shared by the key-rebind overlay and
 * the credits menu. The handlers index children by fixed position, so each Global button must
 * already hold its children in the expected order when this constructor runs.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using System.Collections.Generic;

namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        /// <summary>
        /// E is the menu entity: E.Proxy switches the active menu, and several exits remove E from
        /// the world to close the menu system entirely.
        /// </summary>
        public LiteScripts(LiteEntity E)
        {
            // Local aliases of the Global buttons; the closures below capture these references, so
            // they act on the same shared objects.
            Button start = Global.startmenu;
            Button charselect = Global.charselect;
            Button options = Global.options;
            Button modeselect = Global.modeselect;
            Button palette = Global.paletteoptions;
            Button video = Global.videooptions;
            Button sound = Global.soundoptions;
            Button pause = Global.pausemenu;
            Button pausemain = Global.pausemain;
            Button exitto = Global.exitto;
            Button died = Global.dieded;
            Button won = Global.wonwon;
            Button credits = Global.creditsmenu;
            var menutext = Global.menutext;
            // Seconds since the rebind overlay opened; the rebind render adds to it each frame and
            // both rebind paths require it to reach 0.25. The credits handlers also reset it to 0.
            float t = 0;
            #region title
            {
                Button main = Global.mainmenu;
                // tt is the title fade-in progress, counting from 1 down to 0; confirm is held
                // back until it reaches 0.
                float tt = 1;
                // The shader entity is created on the first update and configured on the second.
                LiteEntity sparkle = null;
                bool added = false, changed = false;
                main.confirm = b =>
                {
                    // While tt is above 0 a confirm press is dropped, so input during the intro
                    // does nothing.
                    if (tt <= 0)
                        b.selectedChild().confirm(b);
                };
                main.AddUpdate(b =>
                {
                    // The lerp alone only gets closer to 0 and never reaches it; the following
                    // approach step moves by a fixed 0.01 so tt reaches exactly 0 in a finite
                    // number of frames. Example: 1 lerps to 0.9, then approaches to 0.89.
                    tt = FP.lerp(tt, 0, 1 / 10f);
                    tt = FP.approach(tt, 0, 1 / 100f);
                    // sparkle is still null on the first frame because it is created further down
                    // in the same update, so this block first runs on the second frame.
                    if (sparkle != null && sparkle.vars.Length > 1)
                    {
                        // One-time setup: writes the shader parameters, then removes the entity
                        // from the world so it is no longer updated there and is driven only by
                        // the manual update() call below.
                        if (!changed)
                        {
                            changed = true;
                            sparkle.vars[0] = 5;
                            sparkle.vars[1] = 0;
                            sparkle.vars[2] = 2;
                            FP.world.remove(sparkle);
                        }
                        // The time parameter is refreshed every frame from Scene.t at half speed.
                        sparkle.vars[3] = Scene.t * 0.5f;
                        sparkle.update();
                    }
                    // The entity is added to the world only once and is taken out again by the
                    // setup block on the next frame.
                    if (!added)
                    {
                        added = true;
                        FP.world.add(sparkle = new LiteEntity { label = "CUTSCENESHADER" });
                    }
                });
                main.AddRender((T) =>
                {
                    // The background is pinned to the camera's top-left corner so it stays fixed
                    // on screen.
                    TITLESCREEN.x = Game1.cam.UnCentered.X;
                    TITLESCREEN.y = Game1.cam.UnCentered.Y;
                    TITLESCREEN.render(T);
                    // Draws 24 one-pixel rows upward from the bottom edge. Alpha falls from 250 at
                    // i = 0 to 135 at i = 23, so the gradient is darkest at the bottom.
                    for (int i = 0; i < 24; i++)
                    {
                        Primitives2D.FillRectangle(T,
                            Game1.cam.UnCentered +
                            new Vector2(0, Game1.HEIGHT - i), new Vector2(Game1.WIDTH, 1),
                            new Color(0, 0, 0, 255 - 5 * (i + 1)));
                    }
                    LOGO.x = Game1.HALFWIDTH;
                    LOGO.y = 16 * 3;
                    LOGO.render(T);
                    // The highlight is drawn before the label and uses the width stored at the end
                    // of the previous frame's layout.
                    renderselected(T, main.selectedChild(), -new Vector2(main.selectedChild().width / 2, 0));
                    // Only child 0 is laid out and drawn. It sits 20 px above the bottom edge, its
                    // height is fixed at 12, and its width comes from the rendered text.
                    foreach (int j in new[] { 0 })
                    {
                        Button b = main.children[j];
                        menutext.text = b.label;
                        b.Position = new Vector2(Game1.cam.UnCentered.X + Game1.HALFWIDTH, Game1.cam.UnCentered.Y + Game1.HEIGHT - 16 - 4);
                        b.height = 12;
                        menutext.position = b.Position;
                        menutext.color = Color.White;
                        menutext.render(T);
                        b.width = menutext.width;
                    }
                });
                main.children[0].confirm = b => E.Proxy(MenuState.start);
                // Backing out of the title adds a Fader whose callback exits the game.
                main.back = bb =>
                {
                    FP.world.add(new Fader(true, () => { Game1.Reference.Exit(); return null; }, 45, 0, true));
                };
            }
            #endregion
            #region pause
            {
                Button main = Global.pausemenu;
                // x and y hold the camera origin for this frame, and tt is the slide-in progress
                // from 0 to 1.
                float x = 0, y = 0, tt = 0;
                main.AddRender((T) =>
                {
                    // At 10 units per second the slide takes about 0.1 s. It is clamped to 1 on
                    // the frame after it passes 1. Nothing here sets tt back to 0.
                    if (tt < 1)
                        tt += World.Elapsed * 10;
                    else
                        tt = 1;
                    // All drawing depends on RenderPause, but tt keeps advancing while the overlay
                    // is hidden.
                    if (Scene.RenderPause)
                    {
                        x = Game1.cam.UnCentered.X;
                        y = Game1.cam.UnCentered.Y;
                        // Drops 32 one-pixel shadow columns on each side of the 128 px centre
                        // panel. Alpha falls from 1 next to the panel to 1/32 at the outermost
                        // column.
                        for (int i = 0; i < 32; i++)
                        {
                            Primitives2D.FillRectangle(T,
                                new Vector2(x + Game1.HALFWIDTH - 64 - 1 - i, y),
                                new Vector2(1, Game1.HEIGHT), new Color(Color.Black, 1 - i / 32f));
                            Primitives2D.FillRectangle(T,
                                new Vector2(x + Game1.HALFWIDTH + 64 + 1 + i, y),
                                new Vector2(1, Game1.HEIGHT), new Color(Color.Black, 1 - i / 32f));
                        }
                        // White one-pixel borders at -65 and +64 from centre, with the opaque
                        // black panel filling the 128 px between them.
                        Primitives2D.FillRectangle(T, new Vector2(x + Game1.HALFWIDTH - 64 - 1, y),
                            new Vector2(1, Game1.HEIGHT), Color.White);
                        Primitives2D.FillRectangle(T, new Vector2(x + Game1.HALFWIDTH + 64, y),
                            new Vector2(1, Game1.HEIGHT), Color.White);
                        Primitives2D.FillRectangle(T, new Vector2(x + Game1.HALFWIDTH - 64, y),
                            new Vector2(128, Game1.HEIGHT), new Color(Color.Black, 1));
                        // The 30% black veil is drawn last and so also dims the panel and borders
                        // drawn above.
                        Primitives2D.FillRectangle(T, new Vector2(x, y),
                            new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(Color.Black, 0.3f));
                        menutext.x = x + Game1.WIDTH / 2;
                        menutext.y = y + Game1.HEIGHT / 8 - 16;
                        menutext.text = "paused\\n[color=gray]" + Global.Current.SubTitle + "[/]";
                        menutext.render(T);
                        // y is recomputed after the header so only the choices slide. At tt = 0
                        // they start 180 px lower, and at tt = 0.5 they are 90 px lower.
                        y = Game1.cam.UnCentered.Y + (1 - tt) * 180;
                        // When skipping is enabled, the choices are raised by the height of the
                        // 's' glyph.
                        y -= Global.enableskip ? Global.fontPixelEmulator.letters['s'].height : 0;
                        #region menu choices
                        // The highlight waits until the slide finishes so it does not trail the
                        // moving labels.
                        if (tt == 1)
                            renderselected(T, main.selectedChild(), -new Vector2(main.selectedChild().width / 2, 0));
                        int j = 0;
                        foreach (Button b in main.children)
                        {
                            menutext.alignment = Align.center;
                            menutext.text = b.label;
                            menutext.color = Color.White;
                            // Rows are 16 px apart starting 80 px below y, so child 2 lands at y +
                            // 112.
                            b.Position = new Vector2(x + Game1.HALFWIDTH, y + 64 + 16 + j * 16);
                            menutext.position = b.Position;
                            menutext.render(T);
                            // The stored size is what the next frame's highlight uses.
                            b.width = menutext.width;
                            b.height = menutext.height;
                            j++;
                        }
                        #endregion
                    }
                });
            }
            #endregion
            #region controls
            {
                Button main = Global.controloptions;
                bool oldrestrain = false;
                Vector2 oldcam = Vector2.Zero;
                int current = 0;
                // rebind is a temporary overlay button. It is appended to main.children while
                // waiting for a key and removed again once a key is stored.
                Button rebind = new Button(_b => { });
                // key stays null until an acceptable input is captured.
                object key = null;
                float xx = 0, yy = 0;
                // Restores camera restraint and position from the saved values, then returns to
                // options with entry 6 selected, the entry that opens this menu.
                main.back = b =>
                {
                    Camera.RestrainCameraToLevelBoundary = oldrestrain;
                    Game1.cam.Pos = oldcam;
                    E.Proxy(MenuState.options);
                    Button.Current.selected = 6;
                };
                main.children[0].confirm = b =>
                {
                    // Resets all 13 slots of the key table to defaults. The slot order matches
                    // Controls.keynames, which the overlay uses for its prompt.
                    Controls.keys = new object[]
                    {
                        Keys.A, Keys.None, Keys.S, Keys.None, Keys.D, Keys.None, Keys.RightControl, Keys.None,
                        Keys.Left, Keys.Right, Keys.Up, Keys.Down, Keys.P
                    };
                };
                main.children[1].confirm = b => { };
                // Saves the controls and level data, then leaves the menu the same way back does.
                main.children[2].confirm = b =>
                {
                    Controls.Save();
                    Global.SaveLevel();
                    Camera.RestrainCameraToLevelBoundary = oldrestrain;
                    Game1.cam.Pos = oldcam;
                    E.Proxy(MenuState.options);
                    Button.Current.selected = 6;
                };
                rebind.confirm = (bb) =>
                {
                    // Ignored until 0.25 s have passed and a key is captured. It then stores the
                    // key, hands focus back to main, removes the overlay and lowers
                    // ConfirmPriority, which the overlay raised to 1.
                    if (t >= 0.25f && key != null)
                    {
                        Controls.keys[current] = key;
                        Button.Current = main;
                        main.children.Remove(bb);
                        Button.ConfirmPriority = 0;
                    }
                };
                main.confirm = (b) =>
                {
                    // Children 0–2 are actions (defaults, a no-op, save); every index above 2 is a
                    // rebindable slot. current is set from the selection, so child 3 maps to
                    // slot 0.
                    if (b.selected > 2)
                    {
                        // Restarts the timer, picks the slot, gives focus to the overlay and
                        // appends it so it is rendered with main's children. It also clears any
                        // stale key.
                        t = 0;
                        current = b.selected - 3;
                        Button.Current = rebind;
                        b.children.Add(rebind);
                        key = null;
                    }
                    else if (b.selectedChild().confirm != null)
                        b.selectedChild().confirm(b);
                };
                rebind.AddRender((T) =>
                {
                    // ConfirmPriority is raised every frame while the overlay is drawn.
                    Button.ConfirmPriority = 1;
                    // A 66 px white band sits behind a 64 px black box that starts one pixel
                    // lower, which leaves a one-pixel white edge above and below.
                    Primitives2D.FillRectangle(T, new Vector2(xx, yy - 32 + 16 - 1),
                        new Vector2(Game1.WIDTH, 66), Color.White);
                    Primitives2D.FillRectangle(T, new Vector2(xx, yy - 32 + 16),
                        new Vector2(Game1.WIDTH, 64), Color.Black);
                    menutext.alignment = Align.center;
                    // Slots whose name contains "Alt" get a third line about Backspace, and the
                    // text is raised 5 px at the next step to fit it.
                    menutext.text = "Press any key to rebind:\\n" +
                        Controls.keynames[current] +
                        (Controls.keynames[current].Contains("Alt") ? "\\n[[Backspace]] to clear" : "");
                    menutext.x = xx + Game1.HALFWIDTH;

                    menutext.y = (float)Math.Floor(yy + 4 - (Controls.keynames[current].Contains("Alt") ? 5 : 0));
                    menutext.render(T);
                    t += World.Elapsed;
                    // The 0.25 s wait keeps the press that opened the overlay from being read as
                    // the new binding.
                    if (t >= 0.25f)
                    {
                        object pressed = Input.anypressed();
                        if (pressed != null)
                        {
                            // Accepts any non-keyboard input, and any key except Enter, Escape and
                            // Backspace.
                            if ((pressed is Keys && (Keys)pressed != Keys.Enter &&
                                 (Keys)pressed != Keys.Escape && (Keys)pressed != Keys.Back) || pressed is Keys == false)
                                key = pressed;
                            // On an "Alt" slot, Backspace clears the binding to Keys.None instead
                            // of being rejected.
                            if (Controls.keynames[current].Contains("Alt"))
                            {
                                if (pressed is Keys && (Keys)pressed == Keys.Back)
                                {
                                    key = Keys.None;
                                }
                            }
                        }
                    }
                    // A captured key confirms in the same frame, which stores it and closes the
                    // overlay.
                    if (key != null)
                    {
                        rebind.confirm(rebind);
                    }
                });
            }
            #endregion
            #region palette
            // The += adds to the existing confirm delegate. Children 0 and 1 step the palette
            // index up and down by one.
            palette.children[0].confirm += b => Scene.ChangePallete(Scene.PaletteIndex + 1);
            palette.children[1].confirm += b => Scene.ChangePallete(Scene.PaletteIndex - 1);
            // Returns to options with entry 4, the palette entry, selected.
            palette.children[2].confirm = b =>
            {
                E.Proxy(MenuState.options);
                Button.Current.selected = 4;
            };
            palette.children[2].back = bb => { };
            palette.confirm = b =>
            {
                b.selectedChild().confirm(b);
            };
            palette.back = b =>
            {
                E.Proxy(MenuState.options);
                Button.Current.selected = 4;
            };
            #endregion
            #region options
            // Options confirm forwards to the selected child through ConfirmChild.
            options.confirm = b =>
            {
                b.ConfirmChild(b);
            };
            // The first back press jumps to the last entry and a second press leaves. The exit
            // goes to pause if options was opened from there, otherwise to start. Selection 3 is
            // the options entry in pause and 1 is the options entry in start.
            options.back = b =>
            {
                if (b.selected != b.children.Count - 1)
                {
                    b.selected = b.children.Count - 1;
                }
                else
                {
                    E.Proxy(Global.MenuIndex == MenuState.pause ? Global.MenuIndex : MenuState.start);
                    Button.Current.selected = Global.MenuIndex == MenuState.pause ? 3 : 1;
                }
            };
            options.children[0].confirm = bb => { };
            options.children[1].confirm = bb => { };
            options.children[2].confirm = bb => { };
            options.children[3].confirm = bb => { };
            options.children[4].confirm = bb => E.Proxy(MenuState.palette);
            options.children[5].confirm = bb => { };
            options.children[6].confirm = bb => E.Proxy(MenuState.controls);
            // Same exit as back, with the level data saved afterwards.
            options.children[7].confirm = bb =>
            {
                E.Proxy(Global.MenuIndex == MenuState.pause ? Global.MenuIndex : MenuState.start);
                Button.Current.selected = Global.MenuIndex == MenuState.pause ? 3 : 1;
                Global.SaveLevel();
            };
            video.children[0].confirm = b =>
            {
                // Confirm and back step the scale up and down. value keeps whatever ChangeScale
                // returns.
                b.value = Game1.ChangeScale((int)b.value + 1);
            };
            video.children[0].back = b =>
            {
                b.value = Game1.ChangeScale((int)b.value - 1);
            };
            video.children[1].confirm = b =>
            {
                // Both directions toggle between 0 and 1, so (1 + 1) % 2 gives 0.
                Game1.FullScreen = (int)(b.value = (b.value + 1) % 2);
            };
            video.children[1].back = b =>
            {
                Game1.FullScreen = (int)(b.value = (b.value + 1) % 2);
            };
            sound.children[0].confirm = b =>
            {
                // Each press moves the volume by 0.01 toward 1, or toward 0 on back.
                Global.MusicVolume = FP.approach(Global.MusicVolume, 1, 0.01f);
            };
            sound.children[0].back = b =>
            {
                Global.MusicVolume = FP.approach(Global.MusicVolume, 0, 0.01f);
            };
            sound.children[1].confirm = b =>
            {
                Global.SoundVolume = FP.approach(Global.SoundVolume, 1, 0.01f);
            };
            sound.children[1].back = b =>
            {
                Global.SoundVolume = FP.approach(Global.SoundVolume, 0, 0.01f);
            };
            sound.children[2].confirm = b =>
            {
                // Cycles the save setting through three values in either direction using FP.mod.
                Global.SaveSetting = (Lbsend)FP.mod((int)Global.SaveSetting + 1, 3);
            };
            sound.children[2].back = b =>
            {
                Global.SaveSetting = (Lbsend)FP.mod((int)Global.SaveSetting - 1, 3);
            };
            #endregion
            #region credits
            // Both credits handlers reset the shared timer t; confirm also clears the background
            // afterimages.
            credits.confirm = b =>
            {
                t = 0;
                Scene.BackAfterimages.Clear();
            };
            credits.back = b =>
            {
                t = 0;
            };
            credits.children[0].confirm = b => { };
            #endregion
            #region star
            // Draws the MPstar sprite at (x, y), using frame 0 when filled and frame 1 otherwise.
            // It returns null only to fit the Func signature.
            Func<float, float, bool, SpriteBatch, object> drawstar = (x, y, filled, T) =>
            {
                Global.MPstar.x = x;
                Global.MPstar.y = y;
                Global.MPstar.frame = filled ? 0 : 1;
                Global.MPstar.render(T);
                return null;
            };
            #endregion
            #region mode select
            modeselect.confirm = b =>
            {
                b.ConfirmChild(b);
            };
            // Same two-step back as options: jump to the last entry, then return to the main menu
            // with entry 0 selected.
            modeselect.back = b =>
            {
                if (b.selected != b.children.Count - 1)
                {
                    b.selected = b.children.Count - 1;
                }
                else
                {
                    E.Proxy(MenuState.main);
                    Button.Current.selected = 0;
                }
            };
            // Endurance goes through character select before play.
            modeselect.children[0].confirm = bb =>
            {
                Global.Mode = GameMode.Endurance;
                E.Proxy(MenuState.charselect);
            };
            modeselect.children[1].confirm = bb =>
            {
                // If the mode is already LevelSelect, it fades to the level select menu. Otherwise
                // it resets the level index, clears focus and fades; the fade callback restores
                // HP, sets 9 lives and shows the main menu.
                if (Global.Mode == GameMode.LevelSelect)
                {
                    FP.world.add(new Fader(true, () => { Global.MenuIndex = MenuState.levelselect; E.Proxy(Global.MenuIndex); return null; }, 30, 0, false));
                }
                else
                {
                    Global.CurrentLevelIndex = 0;
                    Button.Current = null;
                    FP.world.add(new Fader(true, () =>
                    {
                        Global.HP = Global.MAXHP;
                        Global.LIVES = 9;
                        Global.MenuIndex = MenuState.main;
                        E.Proxy(Global.MenuIndex);
                        Global.CurrentLevelIndex = 0;
                        return null;
                    }, 30, 0, false));
                }
                // HP is also restored right away, before any fade callback runs.
                Global.HP = Global.MAXHP;
            };
            modeselect.children[2].confirm = bb =>
            {
                E.Proxy(MenuState.main);
                Button.Current.selected = 0;
            };
            #endregion
            #region start
            start.confirm = b =>
            {
                // Forwards only while some button has focus. The child gets null as its argument,
                // so child handlers here cannot use it.
                if (Button.Current != null)
                    b.children[b.selected].confirm(null);
            };
            // Backing out returns to main and adds a Fader constructed with false.
            start.back = bb =>
            {
                E.Proxy(MenuState.main);
                FP.world.add(new Fader(false, null, 30, 0, false));
            };
            start.children[1].confirm = (bb) => E.Proxy(MenuState.options);
            start.children[2].confirm = b =>
            {
                // Both entries clear focus and load a fixed level by name.
                Global.MenuIndex = MenuState.splash;
                Scene.GotoLevel("cutscenes");
                Button.Current = null;
            };
            start.children[3].confirm = b =>
            {
                Button.Current = null;
                Scene.GotoLevel("tutorial");
            };
            // Character select leads on to mode select on confirm, and back fades and returns
            // there too.
            charselect.confirm = (bb) => E.Proxy(MenuState.modeselect);
            charselect.back = b =>
            {
                FP.world.add(new Fader(false, null, 30, 0, false));
                E.Proxy(MenuState.modeselect);
            };
            #endregion
            #region died/won
            won.confirm = b =>
            {
                b.selectedChild().confirm(b);
            };
            won.back = b =>
            {
                // The first back press selects child 0 and a second press confirms it.
                if (b.selected != 0)
                    b.selected = 0;
                else
                    b.child(0).confirm(b.child(0));
            };
            // Advances to the next level in LevelList and loads its first room.
            won.OnLeave = () =>
            {
                Global.CurrentLevelIndex++;
                Scene.GotoLevel(Global.LevelList[Global.CurrentLevelIndex].InitRoom);
            };
            // Resets HP and lives, clears focus and the level index, then shows main after a
            // 120-frame fade.
            won.children[0].confirm = bb =>
            {
                Global.HP = Global.MAXHP;
                Global.LIVES = 9;
                FP.world.add(new Fader(true, () =>
                {
                    E.Proxy(MenuState.main);
                    FP.world.add(new Fader(false, null, 30, 0, false));
                    return null;
                }, 120, 0, true));
                Global.CurrentLevelIndex = 0;
                Button.Current = null;
            };
            won.children[1].confirm = bb =>
            {
                // Runs the focused button's OnLeave first, which for the won menu loads the next
                // level. Outside "boss 5" it then goes to the level select in "menus"; in "boss 5"
                // it closes the menu system and removes E.
                if (Button.Current.OnLeave != null)
                    Button.Current.OnLeave();
                if (Scene.LevelRoomName != "boss 5")
                {
                    Global.MenuIndex = MenuState.levelselect;
                    Scene.GotoLevel("menus");
                    Global.MP = 0;
                    Global.HP = Global.MAXHP;
                }
                else
                {
                    Global.MenuIndex = MenuState.none;
                    Button.Host = null;
                    Button.Current = null;
                    FP.world.remove(E);
                }
            };
            died.confirm = b =>
            {
                // Focus is cleared before the child runs, and the child receives null.
                Button.Current = null;
                b.children[b.selected].confirm(null);
            };
            // Retry costs one life, resets MP and HP, reloads the level's first room, counts a
            // play and saves.
            died.children[0].confirm = bb =>
            {
                Global.LIVES--;

                Global.MP = 0;
                Scene.GotoLevel(Global.Current.InitRoom);
                Button.Current = null;
                Global.HP = Global.MAXHP;
                Global.Current.plays++;
                Global.SaveLevel();
            };
            died.back = b =>
            {
                // A non-negative selection confirms that child, as confirm does but without
                // clearing focus first. A negative one stops the select and proceed sounds.
                if (b.selected >= 0)
                {
                    b.children[b.selected].confirm(null);
                }
                else
                {
                    Button.SoundSelectStop();
                    Button.SoundProceedStop();
                }
            };
            // Leaves the menu state and reloads the level. In Endurance it enables skipping, which
            // also raises the pause choices above.
            died.children[4].confirm = bb =>
            {
                Global.MenuIndex = MenuState.none;

                Global.MP = 0;
                Scene.GotoLevel(Global.Current.InitRoom);
                Button.Current = null;
                Global.HP = Global.MAXHP;
                if (Global.Mode == GameMode.Endurance)
                    Global.enableskip = true;
                Global.Current.plays++;
                Global.SaveLevel();
            };
            #endregion
            #region exitto
            exitto.confirm = b =>
            {
                b.selectedChild().confirm(b);
            };
            exitto.children[0].confirm = bb =>
            {
                // Queues Global.temp for upload, and Global.totaltemp as well at level index 11 in
                // Endurance. After uploading it closes the menu system.
                Game1.cheevohandler.uploadqueue.Enqueue(Global.temp);
                if ((Global.CurrentLevelIndex == 11) && (Global.Mode == GameMode.Endurance))
                    Game1.cheevohandler.uploadqueue.Enqueue(Global.totaltemp);
                Game1.cheevohandler.uploadentry();
                FP.world.remove(E);
                Button.Host = null;
                Button.Current = null;
            };
            exitto.children[1].confirm = b => { };
            // Back closes the menu system in the same way but uploads nothing.
            exitto.back = b =>
            {
                FP.world.remove(E);
                Button.Host = null;
                Button.Current = null;
            };
            #endregion
            #region pause
            pause.confirm = b =>
            {
                b.children[b.selected].confirm(null);
            };
            pause.back = b =>
            {
                // Back works in three stages: show the overlay if hidden, otherwise move the
                // selection to 0, and once it is at 0, unpause.
                if (!Scene.RenderPause)
                    Scene.RenderPause = true;
                else if (Button.Current.selected != 0)
                    Button.Current.selected = 0;
                else
                    Scene.PAUSE = false;
            };
            pause.children[0].confirm = b =>
            {
                Scene.RenderPause = true;
            };
            pause.children[0].back = bb =>
            {
                Scene.RenderPause = !Scene.RenderPause;
            };
            pause.children[1].confirm = bb =>
            {
                Scene.PAUSE = false;
            };
            // Restart counts a play, saves and clears focus. In Endurance it also records the
            // current run as failed. A 15-frame fade then resets the scene and unpauses.
            pause.children[2].confirm = bb =>
            {
                Global.Current.plays++;
                Global.SaveLevel();
                Button.Current = null;
                if (Global.Mode == GameMode.Endurance)
                    Global.failedcurrent = Global.current;
                FP.world.add(new Fader(true, () =>
                {
                    Scene.reset = true;
                    Scene.PAUSE = false;
                    return null;
                }, 15, 0, true));
            };
            pause.children[3].confirm = bb => E.Proxy(MenuState.options);
            pause.children[4].confirm = bb => E.Proxy(MenuState.exitto);
            // Records the run as failed, then returns to the level select in "menus" and unpauses.
            pause.children[5].confirm = bb =>
            {
                Global.failedcurrent = Global.current;
                Global.MenuIndex = MenuState.levelselect;
                Scene.GotoLevel("menus");
                Button.Current = null;
                Scene.PAUSE = false;
            };
            pausemain.confirm = b =>
            {
                b.selectedChild().confirm(b);
            };
            pausemain.back = b =>
            {
                // The first back press selects entry 0. The second returns to pause with its last
                // entry selected.
                if (b.selected != 0)
                    b.selected = 0;
                else
                {
                    E.Proxy(MenuState.pause);
                    Button.Current.selected = Button.Current.children.Count - 1;
                }
            };
            pausemain.children[0].confirm = bb =>
             {
                 // Going back to the menus clears alarms and scene events, restores time scale 1
                 // and makes the player invincible. Endurance restarts from level 0, and the next
                 // menu is level select or start depending on the mode.
                 Scene.GotoLevel("menus");
                 Alarm.ClearAll();
                 SceneEventHandler.ClearAll = true;
                 Game1.TimeScale = 1;
                 Player.invincible = true;
                 if (Global.Mode == GameMode.Endurance)
                     Global.CurrentLevelIndex = 0;
                 Global.MenuIndex = Global.Mode == GameMode.LevelSelect ? MenuState.levelselect : MenuState.start;
                 Scene.PAUSE = false;
             };
            // Quit fades out over 45 frames before exiting the game.
            pausemain.children[1].confirm = bb =>
            {
                FP.world.add(new Fader(true, () => { Game1.Reference.Exit(); return null; }, 45, 0, true));
            };
            pausemain.children[2].confirm = bb =>
            {
                E.Proxy(MenuState.pause);
                Button.Current.selected = Button.Current.children.Count - 1;
            };
            #endregion
        }
    }
}
