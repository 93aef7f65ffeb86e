using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    /// <summary>
    /// The menu parts that ShowMenu and GeneratePanels name but that had no class form: the title
    /// and pause screens and the controls rebind (ported from the LiteScripts(LiteEntity)
    /// constructor in LiteScripts.MenuSetup.cs), the field part of PanelsState and its confirm.
    /// </summary>
    public partial class LiteScripts : Script
    {
        private sealed partial class PanelsState
        {
            public bool M;
            public SpriteText menutext;
            public SpriteText bigtext;
            public Button proceed;
            public int selectedcharacter;
            public int nextselected;
            public int selectedwep;
            public int nextwep;
            public int oldwep;
            public int amount;
            public int selectslot;
            public bool locked;
            public Button L;
            public string timestring;
            public float t;
            public float wt;
            public Level C;

            /// <summary>
            /// Confirm on the chosen level: a locked character or weapon is refused like a locked
            /// weapon pick; otherwise the choice is stored and focus goes to proceed.
            /// </summary>
            public void OnLevelSelected(Button b)
            {
                if (!locked && !lockedwep(nextwep))
                {
                    Global.CharacterIndex = nextselected;
                    Global.WeaponIndex = nextwep;
                    proceed.value = nextselected;
                    Button.Focus(proceed);
                }
                else
                {
                    Button.SoundProceedStop();
                    Button.SoundCancel();
                }
            }
        }

        private sealed partial class MenuScript
        {
            internal sealed partial class LevelSelectMenu
            {
                static class Palette
                {
                    public static readonly Color Yellorange = new Color(255, 180, 40);
                }
            }

            internal sealed class StartMenu
            {
                public MenuScript owner;
                // Title intro timer: starts at 1 and must reach 0 before confirm is passed on, so
                // presses during the intro are ignored.
                public float tt;
                public LiteEntity sparkle;
                public bool added, changed;
                public Button main;

                /// <summary>
                /// Confirm is only forwarded to the selected child once the intro timer has fully
                /// run out.
                /// </summary>
                public void Confirm(Button b)
                {
                    if (tt <= 0)
                        b.selectedChild().confirm(b);
                }

                public void Update(Button b)
                {
                    // Lerping alone would only approach 0 without reaching it, so a fixed 0.01
                    // step follows, letting tt land exactly on 0 and unlocking confirm.
                    tt = FP.lerp(tt, 0, 1 / 10f);
                    tt = FP.approach(tt, 0, 1 / 100f);
                    // The sparkle is created on the first update and only configured on a later
                    // frame, once its vars array exists with more than one slot.
                    if (sparkle != null && sparkle.vars.Length > 1)
                    {
                        // One-time setup: the values are written once, then the entity is taken
                        // out of the world so it is only updated from here.
                        if (!changed)
                        {
                            changed = true;
                            sparkle.vars[0] = 5;
                            sparkle.vars[1] = 0;
                            sparkle.vars[2] = 2;
                            FP.world.remove(sparkle);
                        }
                        sparkle.vars[3] = Scene.t * 0.5f;
                        sparkle.update();
                    }
                    if (!added)
                    {
                        added = true;
                        FP.world.add(sparkle = new LiteEntity { label = "CUTSCENESHADER" });
                    }
                }

                public void Render(SpriteBatch T)
                {
                    TITLESCREEN.x = Game1.cam.UnCentered.X;
                    TITLESCREEN.y = Game1.cam.UnCentered.Y;
                    TITLESCREEN.render(T);
                    // 24 one-pixel rows at the bottom of the screen; alpha drops by 5 per row
                    // going up, from 250 at the bottom edge to 135 at the top row.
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
                    renderselected(T, main.selectedChild(), -new Vector2(main.selectedChild().width / 2, 0));
                    // Only child 0 is laid out and drawn here; its width is taken from the
                    // measured text after rendering.
                    foreach (int j in new[] { 0 })
                    {
                        Button b = main.children[j];
                        owner.menutext.text = b.label;
                        b.Position = new Vector2(Game1.cam.UnCentered.X + Game1.HALFWIDTH, Game1.cam.UnCentered.Y + Game1.HEIGHT - 16 - 4);
                        b.height = 12;
                        owner.menutext.position = b.Position;
                        owner.menutext.color = Color.White;
                        owner.menutext.render(T);
                        b.width = owner.menutext.width;
                    }
                }
            }

            internal sealed class PauseMenu
            {
                public MenuScript owner;
                public Button main;
                public float x, y, tt;

                public void Render(SpriteBatch T)
                {
                    var menutext = owner.menutext;
                    // The slide-in runs about 0.1 s at 10 per second and is clamped to 1 so the tt
                    // == 1 check below can become true.
                    if (tt < 1)
                        tt += World.Elapsed * 10;
                    else
                        tt = 1;
                    // The pause overlay is drawn only while RenderPause is set; View Screen and
                    // cancel toggle it.
                    if (Scene.RenderPause)
                    {
                        x = Game1.cam.UnCentered.X;
                        y = Game1.cam.UnCentered.Y;
                        // Soft shadows fan out 32 px on each side of the central 128 px column,
                        // fading from opaque to clear.
                        for (int i = 0; i < 32; i++)
                        {
                            Primitives2D.FillRectangle(T,
                                new Vector2(x + Game1.HALFWIDTH - 64 - 1 - i, y),
                                new Vector2(1, Game1.HEIGHT), new Color(Color.Black, 1 - i / 32f));
                            Primitives2D.FillRectangle(T,
                                new Vector2(x + Game1.HALFWIDTH + 64 + 1 + i, y),
                                new Vector2(1, Game1.HEIGHT), new Color(Color.Black, 1 - i / 32f));
                        }
                        Primitives2D.FillRectangle(T, new Vector2(x + Game1.HALFWIDTH - 64 - 1, y),
                            new Vector2(1, Game1.HEIGHT), Color.White);
                        Primitives2D.FillRectangle(T, new Vector2(x + Game1.HALFWIDTH + 64, y),
                            new Vector2(1, Game1.HEIGHT), Color.White);
                        Primitives2D.FillRectangle(T, new Vector2(x + Game1.HALFWIDTH - 64, y),
                            new Vector2(128, Game1.HEIGHT), new Color(Color.Black, 1));
                        Primitives2D.FillRectangle(T, new Vector2(x, y),
                            new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(Color.Black, 0.3f));
                        menutext.x = x + Game1.WIDTH / 2;
                        menutext.y = y + Game1.HEIGHT / 8 - 16;
                        menutext.text = "paused\\n[color=gray]" + Global.Current.SubTitle + "[/]";
                        menutext.render(T);
                        // While tt < 1 the choices start up to 180 px lower and slide up; at tt =
                        // 1 the offset is 0.
                        y = Game1.cam.UnCentered.Y + (1 - tt) * 180;
                        // When skip is enabled the list moves up by one glyph height to fit the
                        // extra entry.
                        y -= Global.enableskip ? Global.fontPixelEmulator.glyphHeight : 0;
                        // The marker only appears once the slide has finished, so it never trails
                        // moving buttons.
                        if (tt == 1)
                            renderselected(T, main.selectedChild(), -new Vector2(main.selectedChild().width / 2, 0));
                        int j = 0;
                        foreach (Button b in main.children)
                        {
                            menutext.alignment = Align.center;
                            menutext.text = b.label;
                            menutext.color = Color.White;
                            // Rows are 16 px apart, starting 80 px below the slid y.
                            b.Position = new Vector2(x + Game1.HALFWIDTH, y + 64 + 16 + j * 16);
                            menutext.position = b.Position;
                            menutext.render(T);
                            b.width = menutext.width;
                            b.height = menutext.height;
                            j++;
                        }
                    }
                }
            }

            internal sealed partial class ControlsMenu
            {
                public MenuScript owner;
                public bool oldrestrain;
                public Vector2 oldcam;
                // The binding slot being edited; Render keeps it on the selected row's slot.
                public int current;
                // Rebind is a temporary child; it is appended to the controls menu while a key is
                // captured and removed once the key is assigned.
                public Button rebind;
                public object key;
                public Button main;
                public float x, y, xx, yy;

                public void Confirm(Button b)
                {
                    // Rows 0-2 are actions (Return, Save and Return, Reset); every row above 2 is
                    // a rebindable slot. The menu timer restarts for the 0.25 s guard.
                    if (b.selected > 2)
                    {
                        owner.t = 0;
                        Button.Current = rebind;
                        b.children.Add(rebind);
                        key = null;
                    }
                    else if (b.selectedChild().confirm != null)
                        b.selectedChild().confirm(b);
                }

                public void Rebind(Button bb)
                {
                    // Input is accepted only 0.25 s after entering, so the confirm press that
                    // opened rebind is not taken as the new key.
                    if (owner.t >= 0.25f && key != null)
                    {
                        Controls.keys[current] = key;
                        // Control goes back to main before the temporary child is removed, and
                        // confirm priority is reset so main handles input again.
                        Button.Current = main;
                        main.children.Remove(bb);
                        Button.ConfirmPriority = 0;
                    }
                }

                public void Return(Button b)
                {
                    Camera.RestrainCameraToLevelBoundary = oldrestrain;
                    Game1.cam.Pos = oldcam;
                    owner.E.Proxy(MenuState.options);
                    // Index 6 is the options entry that opens controls, so the cursor returns to
                    // it.
                    Button.Current.selected = 6;
                }

                public void SaveAndReturn(Button b)
                {
                    Controls.Save();
                    Global.SaveLevel();
                    Return(b);
                }

                public void RenderRebind(SpriteBatch T)
                {
                    var menutext = owner.menutext;
                    // Priority is raised on every frame the prompt is drawn, so confirm goes to
                    // rebind until it finishes.
                    Button.ConfirmPriority = 1;
                    Primitives2D.FillRectangle(T, new Vector2(xx, yy - 32 + 16 - 1),
                        new Vector2(Game1.WIDTH, 66), Color.White);
                    Primitives2D.FillRectangle(T, new Vector2(xx, yy - 32 + 16),
                        new Vector2(Game1.WIDTH, 64), Color.Black);
                    menutext.alignment = Align.center;
                    menutext.text = "Press any key to rebind:\\n" +
                        Controls.keynames[current] +
                        (Controls.keynames[current].Contains("Alt") ? "\\n[[Backspace]] to clear" : "");
                    menutext.x = xx + Game1.HALFWIDTH;
                    // Lines containing "Alt" show an extra hint line, so the text moves up 5 px;
                    // the value is floored to stay pixel-aligned.
                    menutext.y = (float)Math.Floor(yy + 4 - (Controls.keynames[current].Contains("Alt") ? 5 : 0));
                    menutext.render(T);
                    if (owner.t >= 0.25f)
                    {
                        object pressed = Input.anypressed();
                        if (pressed != null)
                        {
                            // Enter, Escape and Backspace cannot be bound, since they drive the
                            // menus; any non-Keys input, such as a gamepad button, is accepted.
                            if ((pressed is Keys && (Keys)pressed != Keys.Enter &&
                                 (Keys)pressed != Keys.Escape && (Keys)pressed != Keys.Back) || pressed is Keys == false)
                                key = pressed;
                            // Only "Alt" slots can be cleared, by binding Backspace to None.
                            if (Controls.keynames[current].Contains("Alt") && pressed is Keys && (Keys)pressed == Keys.Back)
                                key = Keys.None;
                        }
                    }
                    // The capture finishes from inside render, not from a confirm press.
                    if (key != null)
                        rebind.confirm(rebind);
                }
            }
        }
    }
}
