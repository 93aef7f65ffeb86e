/*
 * Builds the menu screen for the MenuState passed in and makes that screen the active input
 * target. Each branch creates a small helper object (its owner is set to this script) and a root
 * Button. The root's confirm and back delegates, plus its child Buttons, define how the screen is
 * navigated, and the helper's Render, update and Select methods are hooked onto the root. Screens
 * switch to one another by passing a different MenuState to E.Proxy.Invoke. State is shared
 * through static fields: Global.MenuIndex, Button.Current and Button.Host, Scene flags, and the
 * camera. After the switch, Button.Host is set to the new Button.Current for every state except
 * notif.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        private sealed partial class MenuScript
        {
            /// <summary>
            /// Takes a boxed MenuState and returns null in every case. The object parameter and
            /// return type let this method be used as a general-purpose delegate target.
            /// </summary>
            public object ShowMenu(object o)
            {
                // Clears the after-image trail and re-centres menutext before any screen is built.
                // Later branches only change menutext's colour, so the alignment set here holds
                // for every screen.
                Scene.BackAfterimages.Clear();
                menutext.alignment = Engine.graphics.Align.center;
                // The argument must be a MenuState. Any other type makes this cast throw before
                // any screen is built.
                MenuState state = (MenuState)o;
                Console.WriteLine("MENUSTATE IS {0}", state);
                // Checks Global.MenuIndex as it was before this call, because only some branches
                // overwrite it further down. Coming from the pause or controls screens leaves the
                // camera restraint as it was. The levelselect branch later turns the restraint off
                // again.
                if (Global.MenuIndex != MenuState.pause && Global.MenuIndex != MenuState.controls)
                    Camera.RestrainCameraToLevelBoundary = true;
                switch (state)
                {
                    // splash is the first MenuIndex; reaching the menus with it shows the title.
                    case MenuState.splash:
                    case MenuState.start:
                        {
                            // A new StartMenu is made on every call, so the values set below are
                            // its starting state for Update and Render.
                            StartMenu start = new StartMenu();
                            start.owner = this;
                            start.tt = 1f;
                            start.sparkle = null;
                            start.added = false;
                            start.changed = false;
                            FP.world.add(new Fader(false, null, 30f, 0f, false));
                            Global.MenuIndex = MenuState.start;
                            // Moves the camera to the origin so the title layout is drawn relative
                            // to (0,0).
                            Game1.cam.Pos = Vector2.Zero;
                            // The root's confirm goes to start.Confirm. Its back delegate sets
                            // MenuIndex to splash, loads the "cutscenes" level and sets
                            // Button.Current to null, so no menu takes input afterwards.
                            start.main = new Button(
                                0,
                                0,
                                "gameover",
                                start.Confirm,
                                (b) =>
                                {
                                    Global.MenuIndex = MenuState.splash;
                                    Scene.GotoLevel("cutscenes");
                                    Button.Current = null;
                                },
                                FP.array(
                                    new Button(
                                        Game1.WIDTH / 2,
                                        0,
                                        "press start!",
                                        (bb) =>
                                        {
                                            // "press start!" hands control to the main menu and
                                            // adds a fade.
                                            E.Proxy.Invoke(MenuState.main);
                                            FP.world.add(new Fader(false, null, 30f, 0f, false));
                                        })).ToList());
                            // Stacks the children vertically below the screen middle. Child n
                            // moves down by HALFHEIGHT + 16 + n*16, so child 0 lands at
                            // HALFHEIGHT+16 and child 1 at HALFHEIGHT+32. This offset is added to
                            // whatever y the child was created with.
                            int index = 0;
                            foreach (Button b in start.main.children)
                            {
                                b.Position = b.Position + new Vector2(0, Game1.HALFHEIGHT + 16 + index * 16);
                                index++;
                            }
                            // Hooks the StartMenu's own update and draw routines onto the root
                            // button so they run while it is current.
                            start.main.update = start.Update;
                            start.main.Render = start.Render;
                            Button.Current = start.main;
                        }
                        break;
                    // The pause screen is built over the running level. RenderPause is set first
                    // so the overlay is visible at once.
                    case MenuState.pause:
                        {
                            PauseMenu pause = new PauseMenu();
                            pause.owner = this;
                            Scene.RenderPause = true;
                            // Confirm is forwarded through ConfirmChild. Back works in three
                            // layers. If View Screen has hidden the overlay, back only shows it
                            // again. Otherwise, if the selection is not on the first entry, back
                            // moves it there. Only from the first entry does back unpause.
                            // Example: on View Screen with the overlay hidden, back, back, back
                            // gives overlay shown, selection moved to Continue, then game resumed.
                            pause.main = new Button(
                                0,
                                0,
                                "pause",
                                (b) => b.ConfirmChild(b),
                                (b) =>
                                {
                                    if (!Scene.RenderPause)
                                        Scene.RenderPause = true;
                                    else
                                    {
                                        if (Button.Current.selected != 0)
                                            Button.Current.selected = 0;
                                        else
                                            Scene.PAUSE = false;
                                    }
                                },
                                FP.array(
                                    new Button(Game1.WIDTH / 2, 0, "Continue", (bb) => Scene.PAUSE = false),
                                    new Button(Game1.WIDTH / 2, 0, "Retry", (bb) =>
                                    {
                                        // Retry counts a play and saves before fading. In
                                        // Endurance it also copies the current time into
                                        // failedcurrent.
                                        Global.Current.plays++;
                                        Global.SaveLevel();
                                        // Button.Current is cleared right away, so the pause menu
                                        // stops taking input during the 15-unit fade.
                                        Button.Current = null;
                                        if (Global.Mode == GameMode.Endurance)
                                            Global.failedcurrent = Global.current;
                                        // When the fade finishes, its callback flags a scene reset
                                        // and unpauses. The callback returns null.
                                        FP.world.add(new Fader(true, () =>
                                        {
                                            Scene.reset = true;
                                            Scene.PAUSE = false;
                                            return null;
                                        }, 15f, 0f, true));
                                    }),
                                    new Button(Game1.WIDTH / 2, 0, "View Screen", (bb) => { Scene.RenderPause = !Scene.RenderPause; }),
                                    new Button(Game1.WIDTH / 2, 0, "Options", (bb) => { E.Proxy.Invoke(MenuState.options); }),
                                    new Button(Game1.WIDTH / 2, 0, "Exit", (bb) => { E.Proxy.Invoke(MenuState.exitto); })
                                    ).ToList());
                            if (Global.Mode == GameMode.Endurance && Global.enableskip)
                            {
                                pause.main.children.Insert(1, new Button(Game1.WIDTH / 2, 0, "Skip", (bb) =>
                                {
                                    // Skip records the current time as failed, goes to the "menus"
                                    // level with level select as the target screen, and unpauses.
                                    Global.failedcurrent = Global.current;
                                    Global.MenuIndex = MenuState.levelselect;
                                    Scene.GotoLevel("menus");
                                    Button.Current = null;
                                    Scene.PAUSE = false;
                                }));
                            }
                            int index = 0;
                            foreach (Button b in pause.main.children)
                            {
                                b.Position = b.Position + new Vector2(0, Game1.HALFHEIGHT + 16 + index * 16);
                                index++;
                            }
                            // Resets the helper's position and timer on each build.
                            pause.x = 0;
                            pause.y = 0;
                            pause.tt = 0;
                            // Any movement of the selection brings the pause overlay back. This
                            // undoes View Screen once the player navigates again.
                            pause.main.selectedchanged = (b) => { Scene.RenderPause = true; };
                            pause.main.Render = pause.Render;
                            Button.Current = pause.main;
                        }
                        break;
                    case MenuState.controls:
                        {
                            #region rebindmenu
                            // The key-rebinding screen. It moves the camera, so it first stores
                            // what it will change.
                            ControlsMenu controls = new ControlsMenu();
                            controls.owner = this;
                            controls.oldrestrain = Camera.RestrainCameraToLevelBoundary;
                            controls.oldcam = Game1.cam.Pos;
                            controls.current = 0;
                            controls.rebind = null;
                            controls.key = null;
                            // Confirm is handled by controls.Confirm. Back first moves the
                            // selection to entry 0. From entry 0 it runs child 0's confirm
                            // directly, which is "Return", so two presses of back leave the
                            // screen.
                            controls.main = new Button(
                                0,
                                0,
                                "controls",
                                controls.Confirm,
                                (b) =>
                                {
                                    if (b.selected != 0)
                                    {
                                        b.selected = 0;
                                    }
                                    else
                                    {
                                        b.child(0).confirm.Invoke(b.child(0));
                                    }
                                }
                                );
                            // A separate rebind button that is not among main's children. Its back
                            // delegate does nothing. It is stored on the helper and drawn by
                            // RenderRebind.
                            controls.rebind = new Button(
                                0,
                                0,
                                "rebind",
                                controls.Rebind,
                                (b) => { }
                                );
                            controls.xx = Game1.cam.UnCentered.X;
                            controls.yy = Game1.cam.UnCentered.Y + Game1.HALFHEIGHT - 16;
                            controls.rebind.Render = controls.RenderRebind;

                            // The first three children are Return, Save and Return, and Reset. The
                            // key entries follow, so key i is child i+3, and its value field
                            // carries i.
                            List<Button> butts = new List<Button>();
                            butts.Add(new Button(0, 0, "Return", controls.Return));
                            butts.Add(new Button(0, 0, "Save and Return", controls.SaveAndReturn));
                            // Reset replaces Controls.keys with a new 13-element default array.
                            // The key buttons already built for this screen keep the indices they
                            // were given.
                            butts.Add(new Button(0, 0, "Reset", (b) => Controls.keys = new object[]
                                        { Keys.A, Keys.None, Keys.S, Keys.None, Keys.D, Keys.None, Keys.RightControl, Keys.None, Keys.Left, Keys.Right, Keys.Up, Keys.Down, Keys.P }));
                            // One entry per element of Controls.keys as it is when the menu is
                            // built. Controls.keynames needs at least that many names, or the
                            // index lookup throws.
                            for (int i = 0; i < Controls.keys.Length; i++)
                            {
                                // The key entries' own confirm is empty. Acting on a key entry is
                                // left to the root's controls.Confirm.
                                Button key = new Button(0, 0, Controls.keynames[i], (_b) =>
                                {
                                });
                                butts.Add(key);
                                key.value = i;
                            }
                            controls.main.children = butts;
                            controls.x = 0;
                            controls.y = 0;
                            Game1.cam.Pos = new Vector2(Game1.WIDTH - 1, Game1.HEIGHT);
                            controls.main.Render = controls.Render;
                            Button.Current = controls.main;
                            #endregion
                        }
                        break;
                    case MenuState.palette:
                        {
                            PaletteMenu palette = new PaletteMenu();
                            palette.owner = this;
                            // The shared effect is created only on the first palette visit and
                            // reused afterwards.
                            if (effect == null)
                                effect = Game1.initializeEffect(Game1.basicEffect, null);
                            // Confirm and back do the same thing: open the options screen and
                            // select entry 4, which is "Select Palette" in that list.
                            palette.main = new Button(
                                0,
                                0,
                                "palette",
                                (b) =>
                                {
                                    E.Proxy.Invoke(MenuState.options);
                                    Button.Current.selected = 4;
                                },
                                (b) =>
                                {
                                    E.Proxy.Invoke(MenuState.options);
                                    Button.Current.selected = 4;
                                },
                                FP.array(
                                    new Button(Game1.WIDTH / 2,
                                    0,
                                    "selector",
                                    (bb) =>
                                    {
                                    })).ToList()
                                );
                            int index = 0;
                            foreach (Button b in palette.main.children)
                            {
                                b.Position = b.Position + new Vector2(0, Game1.HALFHEIGHT + 16 + index * 16);
                                index++;
                            }
                            palette.x = 0;
                            palette.y = 0;
                            palette.mainmargin = 8;
                            PaletteSelector selector = new PaletteSelector();
                            selector.menu = palette;
                            selector.owner = this;
                            // Confirm steps to the next palette index and back steps to the
                            // previous one. Any wrap-around is up to Scene.ChangePallete.
                            selector.button = new Button(0,
                                0,
                                "selector",
                                (b) => Scene.ChangePallete(Scene.PaletteIndex + 1),
                                (b) => Scene.ChangePallete(Scene.PaletteIndex - 1)
                                );
                            selector.button.Render = selector.Render;
                            selector.button.Parent = palette.main;
                            palette.main.children[0] = selector.button;

                            palette._t = 0;
                            // The palette helper takes over selection handling for the root.
                            palette.main.Select = palette.Select;
                            // Sets up the effect for untextured, unlit, fog-free drawing with
                            // per-vertex colours.
                            LiteScripts.effect.TextureEnabled = false;
                            LiteScripts.effect.LightingEnabled = false;
                            LiteScripts.effect.VertexColorEnabled = true;
                            LiteScripts.effect.FogEnabled = false;
                            // Places the palette helper at the entity's position plus 8 on both
                            // axes, with no rotation.
                            palette.Position = new Vector3(E.x + 8, E.y + 8, 0);
                            palette.Rotation = Vector3.Zero;
                            palette.main.Render = palette.Render;
                            Button.Current = palette.main;
                        }
                        break;
                    case MenuState.options:
                        {
                            #region options menu
                            OptionsMenu options = new OptionsMenu();
                            options.owner = this;
                            // Confirm forwards to the selected row's confirm, passing the root.
                            // Back first jumps to Return, the last row. A second back does what
                            // Return does, except it does not save.
                            options.main = new Button(
                                0,
                                0,
                                "Options",
                                bb => bb.selectedChild().confirm(bb),
                                (b) =>
                                {
                                    if (b.selected != b.children.Count - 1)
                                    {
                                        b.selected = b.children.Count - 1;
                                    }
                                    else
                                    {
                                        // Returns to pause if that was the screen underneath,
                                        // otherwise to main. The pause branch does not change
                                        // MenuIndex, so the check on the next line still reads
                                        // pause. The main branch sets MenuIndex to main, so there
                                        // the check reads main and selects entry 1, "options".
                                        E.Proxy.Invoke(Global.MenuIndex == MenuState.pause ? Global.MenuIndex : MenuState.main);
                                        Button.Current.selected = Global.MenuIndex == MenuState.pause ? 3 : 1;
                                    }
                                },
                                FP.array(
                                    new Button(0, 0, "Screen Scale", bb => { }),
                                    new Button(0, 0, "Game Window", bb => { }),
                                    new Button(0, 0, "Music Volume", bb => { }),
                                    new Button(0, 0, "Sound Volume", bb => { }),
                                    new Button(0, 0, "Select Palette", bb => { E.Proxy.Invoke(MenuState.palette); }),
                                    new Button(0, 0, "Send Leaderboard", bb => { }),
                                    new Button(0, 0, "Rebind Controls", bb => { E.Proxy.Invoke(MenuState.controls); }),
                                    new Button(0, 0, "Return", bb =>
                                    {
                                        // Same routing as the back delegate, followed by
                                        // Global.SaveLevel() to keep the changed settings.
                                        E.Proxy.Invoke(Global.MenuIndex == MenuState.pause ? Global.MenuIndex : MenuState.main);
                                        Button.Current.selected = Global.MenuIndex == MenuState.pause ? 3 : 1;
                                        Global.SaveLevel();
                                    })
                                    ).ToList()
                                );
                            // The screen opens with Return selected, so a single confirm leaves
                            // it.
                            options.main.selected = options.main.children.Count - 1;
                            options.x = 0;
                            options.y = 0;

                            // Rows 0, 1, 2, 3 and 5 each get one sub-button, held by a setting
                            // helper, that adjusts the value. Rows 4 and 6 open other screens
                            // instead. Each sub-button is parented to its row, and the row's
                            // children list is replaced with just that button.
                            ScaleSetting scale = new ScaleSetting();
                            scale.menu = options;
                            scale.owner = this;
                            // Right and left ask Game1.ChangeScale for one step up or down and
                            // store whatever it returns. The shown value therefore follows the
                            // scale that was actually applied, not simply the old value ±1.
                            scale.button = new Button(0, 0, "scale", b => { b.value = Game1.ChangeScale((int)b.value + 1); }, b => b.value = Game1.ChangeScale((int)b.value - 1));
                            scale.button.value = Game1.SCALE;
                            scale.button.Render = scale.Render;
                            scale.button.Parent = options.main.children[0];
                            options.main.children[0].children = new List<Button>() { scale.button };

                            ScreenSetting screen = new ScreenSetting();
                            screen.menu = options;
                            screen.owner = this;
                            // Both directions toggle the same way: (value+1)%2 maps 0 to 1 and 1
                            // to 0. The result is written to Game1.FullScreen and to the button's
                            // value.
                            screen.button = new Button(0, 0, "screen", (b) =>
                            {
                                Game1.FullScreen = (int)(b.value = (b.value + 1) % 2);
                            }, (b) => Game1.FullScreen = (int)(b.value = (b.value + 1) % 2));
                            screen.button.value = Game1.FullScreen;
                            screen.button.Render = screen.Render;
                            screen.button.Parent = options.main.children[1];
                            options.main.children[1].children = new List<Button>() { screen.button };

                            MusicSetting music = new MusicSetting();
                            music.menu = options;
                            music.owner = this;
                            // Each press moves the music volume 0.01 toward 1 or toward 0, so 0.50
                            // becomes 0.51 or 0.49. These lambdas change Global.MusicVolume
                            // directly. The button's value holds the volume as it was when the
                            // screen was built.
                            music.button = new Button(0, 0, "music",
                                (b) => Global.MusicVolume = FP.approach(Global.MusicVolume, 1, 0.01f),
                                (b) => Global.MusicVolume = FP.approach(Global.MusicVolume, 0, 0.01f));
                            music.button.value = Global.MusicVolume;
                            music.button.Render = music.Render;
                            music.button.Parent = options.main.children[2];
                            options.main.children[2].children = new List<Button>() { music.button };

                            SoundSetting sound = new SoundSetting();
                            sound.menu = options;
                            sound.owner = this;
                            // Same 0.01 stepping as music, applied to Global.SoundVolume.
                            sound.button = new Button(0, 0, "sound",
                                (b) => Global.SoundVolume = FP.approach(Global.SoundVolume, 1, 0.01f),
                                (b) => Global.SoundVolume = FP.approach(Global.SoundVolume, 0, 0.01f));
                            sound.button.value = Global.SoundVolume;
                            sound.button.Render = sound.Render;
                            sound.button.Parent = options.main.children[3];
                            options.main.children[3].children = new List<Button>() { sound.button };

                            LeaderboardSetting lbsend = new LeaderboardSetting();
                            lbsend.menu = options;
                            lbsend.owner = this;
                            // Steps the leaderboard setting up or down among three values using
                            // FP.mod with divisor 3. Going up from 2 gives 3 mod 3 = 0.
                            lbsend.button = new Button(0, 0, "Send Leaderboards",
                                (b) => Global.SaveSetting = (Lbsend)FP.mod((int)Global.SaveSetting + 1, 3f),
                                (b) => Global.SaveSetting = (Lbsend)FP.mod((int)Global.SaveSetting - 1, 3f));
                            lbsend.button.Render = lbsend.Render;
                            // Attached to row 5, "Send Leaderboard". Row 4 is skipped because it
                            // opens the palette screen.
                            lbsend.button.Parent = options.main.children[5];
                            options.main.children[5].children = new List<Button>() { lbsend.button };

                            options._t = 0;
                            options.main.Select = options.Select;
                            // Repeat runs as the root's per-frame update while this screen is
                            // current.
                            options.main.update = options.Repeat;
                            options.main.Render = options.Render;
                            Button.Current = options.main;
                            #endregion
                        }
                        break;
                    case MenuState.levelselect:
                        {
                            #region levelselect
                            LevelSelectMenu levelSelect = new LevelSelectMenu();
                            levelSelect.owner = this;
                            // Entering level select clears enableskip, so Skip stays off the pause
                            // menu until a win sets it again.
                            Global.enableskip = false;
                            FP.world.add(new Fader(false, null, 30f, 0f, false));
                            // M marks Endurance mode. It decides whether the automatic intro
                            // sequence below is built.
                            levelSelect.M = Global.Mode == GameMode.Endurance;
                            levelSelect.offset = 1;
                            Game1.cam.Pos = new Vector2(Game1.WIDTH, Game1.HEIGHT);
                            Camera.RestrainCameraToLevelBoundary = false;
                            // The panels come from GeneratePanels. Each is nudged 3 pixels right,
                            // and the selection starts on the current level index.
                            levelSelect.main = new Button(
                                0,
                                0,
                                "level select",
                                levelSelect.confirm,
                                levelSelect.back,
                                GeneratePanels().ToList());
                            levelSelect.main.selected = Global.CurrentLevelIndex;
                            foreach (Button b in levelSelect.main.children)
                            {
                                b.Position = b.Position + new Vector2(3, 0);
                            }
                            levelSelect.sel = null;
                            // Moving the selection resets the script's shared timer t.
                            levelSelect.main.selectedchanged = (b) => t = 0;
                            levelSelect.x = Game1.cam.UnCentered.X;
                            levelSelect.y = Game1.cam.UnCentered.Y;
                            levelSelect._t = 0;
                            levelSelect.LB = null;
                            // Number of frames to wait before the intro events start: 60 normally,
                            // 45 when the tutorial prompt is shown.
                            int wait = 60;
                            levelSelect.main.update = levelSelect.focus;
                            levelSelect.main.Select = levelSelect.selector;
                            // levels is one more than the current index and beatlevels equals it.
                            // For example, index 2 gives 3 and 2.
                            levelSelect.levels = Global.CurrentLevelIndex + 1;
                            levelSelect.beatlevels = Global.CurrentLevelIndex;
                            Button.Current = levelSelect.main;

                            // In Endurance, level select is a scripted interlude. After the events
                            // below it moves on to the next level by itself.
                            if (levelSelect.M)
                            {
                                EnduranceIntro intro = new EnduranceIntro();
                                intro.levelSelect = levelSelect;
                                intro.owner = this;
                                intro.mt = 0;
                                levelSelect.main.selected = Global.CurrentLevelIndex;
                                intro.se = new SceneEventHandler();
                                #region intro
                                // TutorialDone is set as soon as the prompt is built, so it is
                                // offered once. The modeselect branch sets it back to false, so it
                                // is offered again after each pass through mode select.
                                if (!Global.TutorialDone)
                                {
                                    TutorialPrompt tutorial = new TutorialPrompt();
                                    tutorial.slide = intro;
                                    tutorial.levelSelect = levelSelect;
                                    tutorial.owner = this;
                                    wait = 45;
                                    tutorial.tt = 0;
                                    Global.TutorialDone = true;
                                    // "Yes" clears Button.Current and loads the "tutorial" level.
                                    // "No" and back go through the TutorialPrompt helper's
                                    // methods.
                                    tutorial.tutask = new Button(
                                        0,
                                        0,
                                        "Tutorial?",
                                        tutorial.Accept,
                                        tutorial.Decline,
                                        FP.array(
                                            new Button(
                                                0,
                                                0,
                                                "Yes",
                                                (Button b) =>
                                                {
                                                    Button.Current = null;
                                                    Scene.GotoLevel("tutorial");
                                                }
                                                ),
                                            new Button(
                                                0,
                                                0,
                                                "No",
                                                tutorial.Close
                                                )
                                            )
                                        );
                                    tutorial.tutask.Render = tutorial.Render;

                                    // Level select is made host and current first, and the
                                    // tutorial prompt is focused a moment later through Alarm. On
                                    // this path se.Start is not called here; the prompt holds the
                                    // intro through its slide field.
                                    Button.Host = Button.Current = levelSelect.main;
                                    Alarm.add(tutorial.Focus, 0.001f);
                                }
                                else intro.se.Start();
                                #endregion
                                #region outro
                                // Runs in order: wait, 15-frame IntroStart, wait 15, 15-frame
                                // IntroPan, 30 frames of intro.Update, 15 frames ending in
                                // IntroEnd, wait 30, then a 30-frame event that advances the
                                // level.
                                intro.se.AddList(FP.array(
                                    Events.Wait(wait),
                                    Events.EasyEvent(15, levelSelect.IntroStart, null, null, false),
                                    Events.Wait(15),
                                    Events.EasyEvent(15, levelSelect.IntroPan, null, null, false),
                                    Events.EasyEvent(30, null, intro.Update, null, false),
                                    Events.EasyEvent(15, null, null, levelSelect.IntroEnd, false),
                                    Events.Wait(30),
                                    Events.EasyEvent(30, null, null, () =>
                                    {
                                        // Increments the level index before the lookup, so the
                                        // event loads the following level. With index 2, it loads
                                        // LevelList[3].InitRoom. LevelList needs an entry at the
                                        // new index.
                                        Global.CurrentLevelIndex++;
                                        Scene.GotoLevel(Global.LevelList[Global.CurrentLevelIndex].InitRoom);
                                    }, false)
                                    ));
                                #endregion
                            }
                            levelSelect.main.Render = levelSelect.RenderLevelSelect;
                            #endregion
                        }
                        break;
                    case MenuState.charselect:
                        {
                            #region char select
                            CharSelectMenu charSelect = new CharSelectMenu();
                            charSelect.owner = this;
                            // Choosing a character always puts the game in Endurance mode.
                            CARD.scaleX = 1;
                            Global.Mode = GameMode.Endurance;
                            FP.world.add(new Fader(false, null, 30f, 0f, false));
                            List<Button> bb = new List<Button>();
                            // Both helpers are built from the same two text objects. Proc is
                            // stored on a LiteScripts static field instead of on the helper.
                            LiteScripts.Proc = GenerateProceed(bigtext, menutext);
                            charSelect.weps = GenerateWeapons(bigtext, menutext);
                            // Two characters are offered, or three once MurkyUnlock is set. Each
                            // button's value and its CharButton index are the loop counter.
                            for (int i = 0; i < (Global.MurkyUnlock ? 3 : 2); i++)
                            {
                                CharButton character = new CharButton();
                                character.playerSelect = charSelect;
                                character.owner = this;
                                character.index = i;
                                Button butt = new Button(
                                    0,
                                    0,
                                    "char",
                                    character.Choose,
                                    (b) =>
                                    {
                                    });
                                butt.value = i;
                                bb.Add(butt);
                            }
                            // Confirm forwards to the selected character's Choose, passing the
                            // root. Back fades and returns to mode select.
                            charSelect.main = new Button(
                                0,
                                0,
                                "char select",
                                b => b.selectedChild().confirm(b),
                                (b) =>
                                {
                                    FP.world.add(new Fader(false, null, 30f, 0f, false));
                                    E.Proxy.Invoke(MenuState.modeselect);
                                },
                                bb);
                            int index = 0;
                            foreach (Button b in charSelect.main.children)
                            {
                                b.Position = b.Position + new Vector2(0, Game1.HALFHEIGHT + 16 + index * 16);
                                index++;
                            }
                            // Changing the highlighted character resets the timer t and clears the
                            // after-images so the previous character's trail is not drawn.
                            charSelect.main.selectedchanged = (b) =>
                            {
                                t = 0;
                                Scene.BackAfterimages.Clear();
                            };
                            charSelect.starty = 180;
                            charSelect._t = 0;
                            charSelect.main.Render = charSelect.Render;
                            // Host is set here as well as at the end of the method.
                            Button.Host = Button.Current = charSelect.main;
                            #endregion
                        }
                        break;
                    case MenuState.modeselect:
                        {
                            #region modeselection
                            ModeSelectMenu modeSelect = new ModeSelectMenu();
                            modeSelect.owner = this;
                            // Entering mode select resets the run totals and re-arms the tutorial
                            // prompt for the next Endurance run.
                            Global.ResetTotals();
                            modeSelect.levelselectlocked = true;
                            Global.TutorialDone = false;
                            // Level select stays locked only if none of levels 0 through 11 is
                            // unlocked. The check runs once, when the screen is built.
                            for (int i = 0; i < 12; i++)
                            {
                                if (levelunlocked(i))
                                    modeSelect.levelselectlocked = false;
                            }

                            modeSelect.main = new Button(
                                  0,
                                  0,
                                  "mode select",
                                  b => b.ConfirmChild(b),
                                   (b) =>
                                   {
                                       // Back first jumps to Return, the last entry. A second back
                                       // goes to the main menu with its first entry selected.
                                       if (b.selected != b.children.Count - 1)
                                           b.selected = b.children.Count - 1;
                                       else
                                       {
                                           E.Proxy.Invoke(MenuState.main);
                                           Button.Current.selected = 0;
                                       }
                                   },
                                 FP.array(
                                 new Button(
                                     Game1.WIDTH / 2,
                                     0,
                                     "Boss rush",
                                     (bb) =>
                                     {
                                         Global.Mode = GameMode.Endurance;
                                         E.Proxy.Invoke(MenuState.charselect);
                                     }),
                                new Button(
                                     Game1.WIDTH / 2,
                                     0,
                                     modeSelect.levelselectlocked ? "?" : "Level Select",
                                     modeSelect.OpenLevelSelect),
                                new Button(
                                    Game1.WIDTH / 2,
                                    0,
                                    "Return",
                                    (bb) =>
                                    {
                                        E.Proxy.Invoke(MenuState.main);
                                        Button.Current.selected = 0;
                                    }
                                )).ToList());
                            int index = 0;
                            foreach (Button b in modeSelect.main.children)
                            {
                                b.Position = b.Position + new Vector2(0, Game1.HALFHEIGHT + 16 + index * 16);
                                index++;
                            }
                            modeSelect.main.Render = modeSelect.Render;
                            Button.Current = modeSelect.main;
                            #endregion
                        }
                        break;
                    case MenuState.main:
                        {
                            #region main
                            MainMenu mainMenu = new MainMenu();
                            mainMenu.owner = this;
                            // Opening main records main as the MenuIndex. The options Return
                            // depends on this to tell whether it came from pause.
                            Global.MenuIndex = MenuState.main;
                            Game1.cam.Pos = Vector2.Zero;
                            // Entries are start (0), options (1) and exit (2). Back returns to the
                            // title screen.
                            mainMenu.main = new Button(
                                0,
                                0,
                                "gameover",
                                bb => bb.selectedChild().confirm(bb),
                                (b) => E.Proxy.Invoke(MenuState.start),
                                FP.array(
                                new Button(
                                     Game1.WIDTH / 2,
                                     0,
                                     "start",
                                     (bb) => E.Proxy.Invoke(MenuState.modeselect)),
                                new Button(
                                    Game1.WIDTH / 2,
                                    0,
                                    "options",
                                    (bb) =>
                                    {
                                        E.Proxy.Invoke(MenuState.options);
                                    }),
                                new Button(
                                    Game1.WIDTH / 2,
                                    0,
                                    "exit",
                                    (bb) =>
                                    {
                                        // Exit adds a 45-unit fade. The game quits only when the
                                        // fade's callback runs.
                                        FP.world.add(new Fader(true, () =>
                                        {
                                            Game1.Reference.Exit();
                                            return null;
                                        }, 45f, 0f, true));
                                    }
                                )).ToList());
                            int index = 0;
                            foreach (Button b in mainMenu.main.children)
                            {
                                b.Position = b.Position + new Vector2(0, Game1.HALFHEIGHT + 16 + index * 16);
                                index++;
                            }
                            mainMenu.main.Render = mainMenu.Render;
                            Button.Current = mainMenu.main;
                            #endregion
                        }
                        break;
                    case MenuState.gameover:
                        {
                            #region body bagged
                            GameOverMenu gameOver = new GameOverMenu();
                            gameOver.owner = this;
                            // A game over restarts progress from the first level, and the index is
                            // reset again when the player confirms.
                            Global.CurrentLevelIndex = 0;
                            FP.world.add(new Fader(false, null, 30f, 0f, false));

                            // The defeat sprite shows the frame of the character that was played,
                            // and music track 7 starts.
                            deadplayer.centerOrigin();
                            deadplayer.frame = Global.CharacterIndex;
                            MusicSound.Play(7);
                            // Confirm acts only while some menu is current. It calls the selected
                            // child's confirm with null. The back delegate is null.
                            Button menu = new Button(
                             0,
                             0,
                             "gameover",
                             (b) =>
                             {
                                 if (Button.Current != null)
                                     b.children[b.selected].confirm(null);
                             },
                             null,
                             FP.array(
                                new Button(
                                     Game1.WIDTH / 2,
                                     Game1.HEIGHT / 8 * 4,
                                     "confirm",
                                     (bb) =>
                                     {
                                         // Restores full HP and 9 lives, clears Button.Current so
                                         // input stops, and after a 120-unit fade opens main with
                                         // a new fade-in.
                                         Global.HP = Global.MAXHP;
                                         Global.LIVES = 9;
                                         FP.world.add(new Fader(true, () =>
                                         {
                                             E.Proxy.Invoke(MenuState.main);
                                             FP.world.add(new Fader(false, null, 30f, 0f, false));
                                             return null;
                                         }, 120f, 0f, true));
                                         Global.CurrentLevelIndex = 0;

                                         Button.Current = null;
                                     })
                                )
                                );
                            // The time and score are turned into strings once, when the screen
                            // opens.
                            gameOver.time = LevelRecord.TimeString(Global.endurancecurrent);
                            gameOver.score = Global.endurancescore.ToString();
                            gameOver.notif = null;
                            // Queues a message for the notification mechanism. CheckNotifs runs as
                            // the root's update.
                            Global.Notifs.Enqueue("C+ ranks or higher are required on\\nat least 3 levels to proceed!\\nUse level select to practice.");

                            menu.update = gameOver.CheckNotifs;
                            menu.Render = gameOver.Render;
                            Button.Current = menu;
                            #endregion
                        }
                        break;
                    case MenuState.continuemenu:
                        {
                            #region retry
                            ContinueMenu continueMenu = new ContinueMenu();
                            continueMenu.owner = this;
                            // Button.Current is cleared before the choice runs, so the dialog
                            // takes no more input once one option is picked.
                            continueMenu.gameover = new Button(
                             0,
                             0,
                             "continue",
                             (b) =>
                             {
                                 Button.Current = null;
                                 b.children[b.selected].confirm(null);
                             },
                             null,
                             FP.array(
                             new Button(
                                     Game1.WIDTH / 2 - 64,
                                     Game1.HEIGHT / 8 * 4,
                                     "yes",
                                     (bb) =>
                                     {
                                         // "yes" spends a life, empties MP, restores HP, restarts
                                         // the current level from its first room, counts a play
                                         // and saves.
                                         Global.LIVES--;
                                         Global.MP = 0;
                                         Scene.GotoLevel(Global.Current.InitRoom);

                                         Button.Current = null;
                                         Global.HP = Global.MAXHP;
                                         Global.Current.plays++;
                                         Global.SaveLevel();
                                     }),
                             new Button(
                                     Game1.WIDTH / 2 + 64,
                                     Game1.HEIGHT / 8 * 4,
                                     "no",
                                     (bb) =>
                                     {
                                         // In LevelSelect mode, "no" fades and reopens level
                                         // select. In other modes it resets the level index,
                                         // restores HP and 9 lives, and reopens main after the
                                         // fade.
                                         if (Global.Mode == GameMode.LevelSelect)
                                         {
                                             FP.world.add(new Fader(true, () =>
                                             {
                                                 Global.MenuIndex = MenuState.levelselect;
                                                 E.Proxy.Invoke(Global.MenuIndex);
                                                 return null;
                                             }, 30f, 0f, false));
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
                                                 E.Proxy.Invoke(Global.MenuIndex);
                                                 Global.CurrentLevelIndex = 0;
                                                 return null;
                                             }, 30f, 0f, false));
                                         }
                                         // HP is restored at once, before either fade finishes.
                                         Global.HP = Global.MAXHP;
                                     })
                                )
                                );

                            continueMenu.gameover.Render = continueMenu.Render;
                            Button.Current = continueMenu.gameover;
                            #endregion
                        }
                        break;
                    case MenuState.overwrite:
                        {
                            OverwriteMenu overwrite = new OverwriteMenu();
                            overwrite.owner = this;
                            overwrite.gameover = new Button(
                             0,
                             0,
                             "overwrite",
                             (b) =>
                             {
                                 if (b.selected >= 0)
                                     b.children[b.selected].confirm(null);
                                 else
                                 {
                                     Button.SoundSelectStop();
                                     Button.SoundProceedStop();
                                 }
                             },
                             null,
                             FP.array(
                             new Button(
                                     0,
                                     0,
                                     "yes",
                                     (bb) =>
                                     {
                                         // "yes" queues the level record for upload. On the final
                                         // level in Endurance (index 11) it also queues the run
                                         // total. It then starts the upload and removes entity E.
                                         Game1.cheevohandler.uploadqueue.Enqueue(Global.temp);
                                         if (Global.CurrentLevelIndex == 11 && Global.Mode == GameMode.Endurance) Game1.cheevohandler.uploadqueue.Enqueue(Global.totaltemp);

                                         Game1.cheevohandler.uploadentry();

                                         FP.world.remove(E);
                                         // Both choices clear Host and Current, so no menu is left
                                         // active after this dialog.
                                         Button.Host = null;
                                         Button.Current = null;
                                     }),
                             new Button(
                                     0,
                                     0,
                                     "no",
                                     (bb) =>
                                     {
                                         FP.world.remove(E);

                                         Button.Host = null;
                                         Button.Current = null;
                                     })
                                )
                                );

                            overwrite.tt = 0;
                            overwrite.gameover.selected = -1;
                            overwrite.gameover.Render = overwrite.Render;
                            menutext.color = Microsoft.Xna.Framework.Color.White;
                            Button.Current = overwrite.gameover;
                        }
                        break;
                    case MenuState.exitto:
                        {
                            ExitMenu exit = new ExitMenu();
                            exit.owner = this;
                            exit.gameover = new Button(
                             0,
                             0,
                             "Quit?",
                             (b) =>
                             {
                                 b.children[b.selected].confirm(null);
                             },
                             (b) =>
                             {
                                 // Back first moves to "no". A second back returns to pause with
                                 // its last entry, Exit, selected.
                                 if (b.selected != 0)
                                     b.selected = 0;
                                 else
                                 {
                                     E.Proxy.Invoke(MenuState.pause);
                                     Button.Current.selected = Button.Current.children.Count - 1;
                                 }
                             },
                             FP.array(
                             new Button(
                                     0,
                                     0,
                                     "no",
                                     bb => { E.Proxy.Invoke(MenuState.pause); Button.Current.selected = Button.Current.children.Count - 1; }),
                             new Button(
                                     0,
                                     0,
                                     "exit to menu",
                                     (bb) =>
                                     {
                                         // "exit to menu" loads the menus level, clears all
                                         // alarms, flags scene events to be cleared, restores
                                         // normal time scale and sets Player.invincible. Endurance
                                         // progress resets to the first level.
                                         Scene.GotoLevel("menus");
                                         Alarm.ClearAll();
                                         SceneEventHandler.ClearAll = true;
                                         Game1.TimeScale = 1;
                                         Player.invincible = true;
                                         if (Global.Mode == GameMode.Endurance)
                                             Global.CurrentLevelIndex = 0;

                                         // Which menu appears next depends on the mode: level
                                         // select after level-select play, main otherwise.
                                         Global.MenuIndex = Global.Mode == GameMode.LevelSelect ? MenuState.levelselect : MenuState.main;
                                         Scene.PAUSE = false;
                                     }),
                             new Button(
                                     0,
                                     0,
                                     "exit to desktop",
                                     (bb) =>
                                     {
                                         // Same delayed quit as the main menu's exit, after a
                                         // 45-unit fade.
                                         FP.world.add(new Fader(true, () =>
                                         {
                                             Game1.Reference.Exit();
                                             return null;
                                         }, 45f, 0f, true));
                                     }
                                )
                                )
                                );

                            exit.tt = 0;
                            exit.gameover.Render = exit.Render;
                            menutext.color = Microsoft.Xna.Framework.Color.White;
                            Button.Current = exit.gameover;
                        }
                        break;
                    case MenuState.badge:
                        {
                            #region badger
                            BadgeMenu badge = new BadgeMenu();
                            badge.owner = this;
                            // Reads the level record and the already-awarded flags before anything
                            // below changes them.
                            Level level = Global.Current;
                            LBRecord ach = Global.CheevCheck;
                            badge.badgeindex = 0;
                            // Seven flags that match the seven texts below by position. A score or
                            // time badge needs a non-zero best on record and the matching award
                            // not yet given. For example, score 1200 against a best of 1000
                            // counts, but a best of 0 never does.
                            badge.badgecheck = new bool[]
                            {
                                Global.SCORE >= level.BestScore && !ach.CheevoScore && level.BestScore != 0,

                                Global.current <= level.BestTime && !ach.CheevoTime && level.BestTime != 0,

                                Global.Bonused && !ach.CheevoBonus,

                                !Global.LostCombo && !ach.CheevoCombo,
                                Global.unlocknotifs.HasFlag(Unlocks.Ricochet),
                                Global.unlocknotifs.HasFlag(Unlocks.Homing),
                                Global.unlocknotifs.HasFlag(Unlocks.Bounce),
                            };

                            // The unlock flags are cleared as soon as they are read, so each
                            // unlock badge can only be raised by this one screen.
                            Global.unlocknotifs = Unlocks.NONE;
                            // Entries 4 to 6 pair characters 0, 1 and 2 with items 1, 3 and 5.
                            // Characters needs at least 3 entries and Items at least 6.
                            badge.badgetext = new string[]
                            {
                                String.Format("Beat high score of {0}!", level.BestScore),
                                String.Format("Beat par time of {0}!", LevelRecord.TimeString(level.BestTime)),
                                "Bonus clear!",
                                "Perfect Combo!",
                                String.Format("Unlocked\\n{0}'s second attack option\\n\\n{1}!", Global.Characters[0].Name, Global.Items[1].name),
                                String.Format("Unlocked\\n{0}'s second attack option\\n\\n{1}!", Global.Characters[1].Name, Global.Items[3].name),
                                String.Format("Unlocked\\n{0}'s second attack option\\n\\n{1}!", Global.Characters[2].Name, Global.Items[5].name),
                            };
                            // Confirm moves on through NextBadge. There is no back action.
                            // CloseBadges runs as the per-frame update.
                            Button menu = new Button(
                             0,
                             0,
                             "badge",
                             badge.NextBadge, null);
                            badge.tt = 0;
                            menu.update = badge.CloseBadges;
                            menu.Render = badge.Render;
                            menutext.color = Microsoft.Xna.Framework.Color.White;
                            Button.Current = menu;
                            #endregion
                        }
                        break;
                    case MenuState.notif:
                        {
                            NotifMenu notif = new NotifMenu();
                            notif.owner = this;
                            notif.close = false;
                            Button butt = new Button(
                             0,
                             0,
                             "notif",
                             notif.Confirm, null);
                            notif.tt = 0;
                            butt.update = notif.Update;
                            // Takes the next queued message, or shows an empty string when the
                            // queue is null or empty.
                            notif.msg = Global.Notifs != null && Global.Notifs.Count > 0 ? Global.Notifs.Dequeue() : "";
                            butt.Render = notif.Render;
                            menutext.color = Microsoft.Xna.Framework.Color.White;

                            if (Button.Current == null)
                            {
                                Button.Host = Button.Current = butt;
                            }
                            else Button.Focus(butt);
                        }
                        break;
                    case MenuState.win:
                        {
                            #region win
                            WinMenu win = new WinMenu();
                            win.owner = this;
                            // Confirm forwards to the chosen child. Back does nothing, so one of
                            // the two options has to be picked.
                            win.main = new Button(
                                0,
                                0,
                                "win",
                                bb => bb.selectedChild().confirm(bb),
                                (b) => { },
                                FP.array(
                                new Button(
                                    Game1.WIDTH / 2 - 64,
                                    Game1.HEIGHT / 8 * 4,
                                    "yes",
                                    (bb) =>
                                    {
                                        // "yes" replays the level: MenuIndex becomes none, MP is
                                        // emptied, HP restored, a play counted and saved. In
                                        // Endurance it also enables the pause menu's Skip entry.
                                        Global.MenuIndex = MenuState.none;
                                        Global.MP = 0;
                                        Scene.GotoLevel(Global.Current.InitRoom);

                                        Button.Current = null;
                                        Global.HP = Global.MAXHP;

                                        if (Global.Mode == GameMode.Endurance) Global.enableskip = true;
                                        Global.Current.plays++;
                                        Global.SaveLevel();
                                    }),
                                new Button(
                                    Game1.WIDTH / 2 + 64,
                                    Game1.HEIGHT / 8 * 4,
                                    "no",
                                    (bb) =>
                                    {
                                        // "no" runs OnLeave if one is set. In any room other than
                                        // "boss 5" it returns to level select with MP emptied and
                                        // HP restored. In "boss 5" it closes the menu and removes
                                        // entity E.
                                        if (Button.Current.OnLeave != null)
                                            Button.Current.OnLeave();
                                        if (Scene.LevelRoomName != "boss 5") { Global.MenuIndex = MenuState.levelselect; Scene.GotoLevel("menus"); Global.MP = 0; Global.HP = Global.MAXHP; }

                                        else { Global.MenuIndex = MenuState.none; Button.Host = null; Button.Current = null; FP.world.remove(E); }
                                    })
                                ));
                            int index = 0;
                            foreach (Button b in win.main.children)
                            {
                                b.Position = b.Position + new Vector2(0, Game1.HALFHEIGHT + 16 + index * 16);
                                index++;
                            }
                            win.main.Render = win.Render;
                            Button.Current = win.main;
                            #endregion
                        }
                        break;
                }
                // Notif is left out so that a notice shown over another menu does not replace that
                // menu as host.
                if (state != MenuState.notif)
                    Button.Host = Button.Current;
                // Always returns null. The effect of the call is in the shared state it sets.
                return null;
            }
        }
    }
}
