/*
 * Draws the option screens nested inside MenuScript and handles their input: a control-rebinding
 * list, a palette picker with a spinning cube of colored lines, the general options list with its
 * value columns, and level-select navigation. Every renderer reuses the single owner.menutext
 * object. Each one sets its alignment, position and text before rendering, and resets any flag it
 * turned on so the next user does not inherit it. Render methods also write back each Button's
 * Position, width and height from the measured text, so selection highlights, arrows and child
 * rows drawn later depend on the parent menu rendering first. MenuIndex picks between the
 * main-menu and pause layouts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework.Input;
using static NowherePatrol.Entities.Global;
using static NowherePatrol.Engine.Primitives2D;
namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        private sealed partial class MenuScript
        {
            internal sealed partial class ControlsMenu
            {
                public void Render(SpriteBatch T)
                {
                    // Unclamped so the eased camera position set below is not pulled back inside
                    // the level bounds.
                    Camera.RestrainCameraToLevelBoundary = false;
                    // Eases camera Y 10% of the way per frame toward the selected row's y plus
                    // half a screen, clamped between HEIGHT-16 and 338, then floored to whole
                    // pixels. For example, from 100 toward a target of 200 it moves to floor(110)
                    // = 110.
                    if (main.children != null)
                        Game1.cam.Pos = new Vector2(Game1.cam.Pos.X, (float)Math.Floor(FP.lerp(Game1.cam.Pos.Y, FP.clamp(main.selectedChild().y + Game1.HALFHEIGHT, Game1.HEIGHT - 16, 338), 0.1f)));
                    x = 0;
                    y = 0;
                    xx = Game1.cam.UnCentered.X;
                    yy = Game1.cam.UnCentered.Y + Game1.HALFHEIGHT - 16;
                    // One screen-sized black fill at the camera's corner, then a tall strip from
                    // y-32 to twice the screen height that stays behind the list while the camera
                    // scrolls.
                    FillRectangle(T, Game1.cam.UnCentered, new Vector2(320, 180), Color.Black);
                    FillRectangle(T, new Vector2(x, y - 32), new Vector2(Game1.WIDTH, Game1.HEIGHT * 2 + 64), Color.Black);
                    if (main.children != null)
                    {
                        // The highlight is drawn before the labels so the text sits on top.
                        // current keeps the selected row's value, the same value the rows use to
                        // index Controls.keys.
                        renderselected(T, main.selectedChild(), Vector2.Zero);
                        current = (int)main.selectedChild().value;
                    }
                    int i = 0;
                    int gap = 0;
                    foreach (Button d in main.children)
                    {
                        // Rows labelled "rebind" are not drawn, but i still advances for them so
                        // later rows keep their slots.
                        if (d.label != "rebind")
                        {
                            // Rows 0 to 2 are centered headers; from row 3 on, rows are
                            // left-aligned at x+32 with an extra 16 px gap. Row 2 lands at y+48
                            // and row 3 at y+80. gap stays 0 here.
                            owner.menutext.alignment = i > 2 ? Align.left : Align.center;
                            owner.menutext.text = d.label;
                            owner.menutext.position = new Vector2(x + (i > 2 ? 32 : Game1.HALFWIDTH), y + 16 + i * 16 + (i > 2 ? 16 : 0) + gap);
                            owner.menutext.render(T);
                            // Centered text is shifted left by half its width so the button's hit
                            // area starts at the text's left edge.
                            d.Position = owner.menutext.position + (i > 2 ? Vector2.Zero : new Vector2(-owner.menutext.width / 2, 0));
                            d.width = owner.menutext.width;
                            d.height = owner.menutext.height;
                            // Binding rows also draw the current key in a right-aligned column at
                            // WIDTH-32, on the y set above; only x changes.
                            if (i > 2)
                            {
                                owner.menutext.alignment = Align.right;
                                // Entries of type Button are wrapped in double square brackets;
                                // other entries print their ToString as is.
                                if (Controls.keys[(int)d.value] is Button)
                                    owner.menutext.text = "[[" + Controls.keys[(int)d.value].ToString() + "]]";
                                else
                                    owner.menutext.text = Controls.keys[(int)d.value].ToString();
                                // A binding whose text is "0" is shown as "None".
                                if (owner.menutext.text == "0")
                                    owner.menutext.text = "None";
                                owner.menutext.x = x + Game1.WIDTH - 32;
                                owner.menutext.render(T);
                            }
                        }
                        i++;
                    }
                    owner.menutext.alignment = Align.center;
                    owner.menutext.x = x + Game1.WIDTH / 2;
                    owner.menutext.y = y - 10;
                    owner.menutext.text = "Rebind Controls";
                    owner.menutext.render(T);
                    // Footer sits below the list at y + HEIGHT + 112 and wraps at 300 px. The wrap
                    // width goes back to 0 afterwards so later users of the shared text do not
                    // wrap.
                    owner.menutext.y = y + Game1.HEIGHT + 64 + 32 + 16;
                    owner.menutext.maxLineWidth = 300;
                    owner.menutext.text = "Arrow keys, Enter key, and backspace can always be used to navigate menus. Escape will always pause.";
                    owner.menutext.render(T);
                    owner.menutext.maxLineWidth = 0;
                }
            }

            /// <summary>
            /// Palette picker screen. Position is the screen center used to place the 3D cube,
            /// Rotation holds its spin angles in degrees, and mainmargin lifts the title on the
            /// main menu.
            /// </summary>
            internal sealed class PaletteMenu
            {
                public MenuScript owner;
                public Button main;
                public float x;
                public float y;
                public float mainmargin;
                public float _t;
                public Vector3 Position;
                public Vector3 Rotation;

                /// <summary>
                /// Left or right input acts on the selected child, passing main. Up and down only
                /// stop the select sound, and selected is returned unchanged, so vertical input
                /// never moves the selection here. _t is cleared whenever there is no horizontal
                /// input.
                /// </summary>
                public int Select(Vector2 Dir)
                {
                    if (Dir.X != 0)
                    {
                        if (Dir.X == 1)
                            main.selectedChild().confirm(main);
                        if (Dir.X == -1)
                            main.selectedChild().cancel(main);
                    }
                    else
                        _t = 0;

                    if (Dir.Y != 0)
                        Button.SoundSelectStop();

                    return main.selected;
                }

                public void Render(SpriteBatch T)
                {
                    // On the main menu the camera is pinned to the origin with a one-screen level
                    // size.
                    if (MenuIndex == MenuState.main)
                    {
                        Game1.cam.Pos = Vector2.Zero;
                        Game1.cam.LevelWidth = Game1.WIDTH;
                        Game1.cam.LevelHeight = Game1.HEIGHT;
                    }
                    x = Game1.cam.UnCentered.X;
                    y = Game1.cam.UnCentered.Y;
                    // Captured before the 32 px lift below, so the cube stays centered in either
                    // layout.
                    Position = new Vector3(x + Game1.HALFWIDTH, y + Game1.HALFHEIGHT, 0);
                    y -= MenuIndex != MenuState.main ? 32 : 0;
                    owner.mainmenubg(T);
                    if (MenuIndex == MenuState.main)
                    {
                        FillRectangle(T, new Vector2(x + Game1.HALFWIDTH - 64, y), new Vector2(128, Game1.HEIGHT), Color.Black);
                    }

                    if (Scene.LevelRoomName == "menus")
                    {
                        float loopheight = rainbowstrip.texture.Height; //sizeof of a loop in the strip, which is a single frame right now.

                        rainbowstrip.shader = Global.AngRipple;
                        rainbowstrip.UseTarget = true;
                        Global.AngRipple.Parameters["rippleamount"].SetValue(0.05f);
                        // Rounds the strip height down to a whole number of loops covering 180
                        // plus two loops. With a 64 px loop: floor(308/64) = 4, so scaleY is 4 and
                        // the clip height is 256.
                        rainbowstrip.scaleY = (float)(Math.Floor((180 + loopheight * 2) / loopheight) * loopheight) / loopheight;
                        rainbowstrip.clippingRect.Height = (int)(loopheight * rainbowstrip.scaleY);
                        rainbowstrip.scaleX = 0.5f;
                        rainbowstrip.y = y;
                        rainbowstrip.x = owner.menutext.x + 112 + 32;
                        // The clip offset grows five times as fast as owner.t, which scrolls the
                        // strip's texture.
                        rainbowstrip.clippingRect.Y = (int)(owner.t * 5);
                        Global.AngRipple.Parameters["dsin"].SetValue(0.25f);
                        Global.AngRipple.Parameters["dcos"].SetValue(1f);

                        rainbowstrip.x = owner.menutext.x - 112 - 32;
                        rainbowstrip.clippingRect.Y = (int)(owner.t * 5);

                        // The sprite batch is ended so raw line primitives can be drawn with the
                        // effect, and it is restarted at the end of this block. Depth testing is
                        // off and culling disabled so every line shows whatever its facing.
                        Game1.endbatch();
                        LiteScripts.effect.View = Game1.cam.TransformNoZoom;

                        T.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                        T.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                        LiteScripts.effect.Projection = Game1.Projection * 2;

                        // View is offset by the screen center, with Y negated, to place the cube
                        // under the title area.
                        LiteScripts.effect.View = Game1.cam.OrthoCam * Matrix.CreateTranslation(Position * new Vector3(1, -1, 0));

                        float scalen = 1.5f;

                        // The world matrix applies a base orientation, scales by 1.5, then rotates
                        // about X, Y and Z using Rotation's degrees (with Y and X negated).
                        LiteScripts.effect.World =
                            Matrix.CreateWorld(
                            new Vector3(0, 0, 0),
                            Vector3.Backward, Vector3.Down)
                            * Matrix.CreateScale(new Vector3(scalen, scalen, scalen))
                            * Matrix.CreateRotationX(MathHelper.ToRadians(Rotation.Z))
                            * Matrix.CreateRotationY(MathHelper.ToRadians(-Rotation.Y))
                            * Matrix.CreateRotationZ(MathHelper.ToRadians(-Rotation.X));

                        // Advances the spin by 0.5 degrees on Y and Z on every render.
                        Rotation.Y += 0.5f;
                        Rotation.Z += 0.5f;

                        int size = 24;
                        float si = 1;

                        // Centers a 24×24×24 grid on the origin with unit spacing, starting at
                        // -12. Each segment runs 1/1.5 ≈ 0.667 along every axis, so after the 1.5
                        // world scale it spans one unit. Cell 0 goes from (-12,-12,-12) to about
                        // (-11.333,-11.333,-11.333).
                        startPoint = (-new Vector3(size) / 2 * si);
                        float csize = 1f / scalen;

                        endPoint = startPoint + new Vector3(csize);

                        // Vertices are cached in Scene.v. The frame that builds them draws
                        // nothing, and every later frame draws the cache.
                        var v = Scene.v;
                        if (v == null)
                        {
                            v = new VertexPositionColor[size, size, size][];
                            for (int i = 0; i < size; i++)
                            {
                                for (int kk = 0; kk < size; kk++)
                                {
                                    for (int k = 0; k < size; k++)
                                    {
                                        // Each axis index maps to one color channel. The end color
                                        // uses the next index, so each line blends toward its
                                        // neighbor's color, and index 23 ends at 24/24 = 1.
                                        Color start = new Color((float)i / size, (float)kk / size, (float)k / size);
                                        Color start2 = new Color((float)(i + 1) / size, (float)(kk + 1) / size, (float)(k + 1) / size);
                                        v[i, kk, k] = new VertexPositionColor[] { new VertexPositionColor(startPoint + new Vector3(i * si, kk * si, k * si), start), new VertexPositionColor(endPoint + new Vector3(i * si, kk * si, k * si), start2) };
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The pass is applied once, then 13,824 single-line draws follow, one
                            // per cell.
                            LiteScripts.effect.CurrentTechnique.Passes[0].Apply();
                            for (int i = 0; i < size; i++)
                            {
                                for (int kk = 0; kk < size; kk++)
                                {
                                    for (int k = 0; k < size; k++)
                                    {
                                        T.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, v[i, kk, k], 0, 1);
                                    }
                                }
                            }
                        }
                        Scene.v = v;
                        Game1.beginBatch();
                    }
                    owner.menutext.x = x + Game1.WIDTH / 2;
                    // Title at a quarter of the screen height, raised by mainmargin on the main
                    // menu. Outside the main menu a 75% black band sits behind it.
                    owner.menutext.y = y + Game1.HEIGHT / 8 * 2 - (MenuIndex == MenuState.main ? mainmargin : 0);
                    owner.menutext.text = "[wave,rainbow]Select the palette![/]";
                    // Drop shadow is enabled only for this title and turned off after rendering,
                    // because menutext is shared.
                    owner.menutext.DropShadow = true;

                    if (MenuIndex != MenuState.main)
                        FillRectangle(T, new Vector2(x, owner.menutext.y - 2), new Vector2(Game1.WIDTH, owner.menutext.height + 4), new Color(Color.Black, 0.75f));

                    owner.menutext.render(T);
                    owner.menutext.DropShadow = false;
                }
            }

            internal sealed class PaletteSelector
            {
                public PaletteMenu menu;
                public MenuScript owner;
                public Button button;

                /// <summary>
                /// Shows the current palette name centered under its parent row: 64 px below the
                /// row in pause, 128 + mainmargin otherwise. The button sits 4 px right of the
                /// text. width is updated after selectionarrows, so the arrows use the width
                /// measured on the previous frame.
                /// </summary>
                public void Render(SpriteBatch T)
                {
                    owner.menutext.alignment = Align.center;
                    owner.menutext.text = Scene.PaletteNames[Scene.PaletteIndex];
                    owner.menutext.x = menu.x + Game1.HALFWIDTH;
                    owner.menutext.y = menu.y + button.Parent.y + (MenuIndex == MenuState.pause ? 64 : 128 + menu.mainmargin);

                    button.Position = owner.menutext.position + new Vector2(4, 0);

                    if (MenuIndex != MenuState.main)
                        FillRectangle(T, new Vector2(menu.x, owner.menutext.y - 2), new Vector2(Game1.WIDTH, owner.menutext.height + 5), new Color(Color.Black, 0.75f));

                    owner.menutext.render(T);

                    selectionarrows(T, button, Vector2.Zero, false);

                    button.width = owner.menutext.width;
                }
            }

            internal sealed class OptionsMenu
            {
                public MenuScript owner;
                public Button main;
                public float x;
                public float y;
                public float _t;

                /// <summary>
                /// Vertical input is added to selected as is. Horizontal input reaches the selected
                /// row only if it has children, calling ConfirmChild or CancelChild on that row. _t
                /// is reset in every other case.
                /// </summary>
                public int Select(Vector2 Dir)
                {
                    main.selected += (int)Dir.Y;

                    if (Dir.X != 0 && main.selectedChild().children != null)
                    {
                        if (Dir.X == 1)
                            main.selectedChild().ConfirmChild(main.selectedChild());
                        if (Dir.X == -1)
                            main.selectedChild().CancelChild(main.selectedChild());
                    }
                    else
                        _t = 0;

                    return main.selected;
                }

                /// <summary>
                /// Auto-repeat for held left or right on rows 2 and 3 only. Once _t passes 10
                /// ticks, every even tick applies two steps. For example, tick 11 is skipped, tick
                /// 12 steps twice, tick 14 steps twice. Row 3 plays the press sound only when it is
                /// not already playing. Releasing both keys resets _t.
                /// </summary>
                public void Repeat(Button b)
                {
                    if (main.selectedChild().children != null)
                        if (Input.check(Controls.left) || Input.check(Controls.right))
                        {
                            if (main.selected == 2 || main.selected == 3)
                                if (_t > 10)
                                {
                                    if (_t % 2 == 0)
                                    {
                                        if (Input.check(Controls.left))
                                        {
                                            main.selectedChild().CancelChild(main.selectedChild());
                                            main.selectedChild().CancelChild(main.selectedChild());
                                            if (!Sound.menupress.Playing && main.selected == 3)
                                                Sound.menupress.Play();
                                        }
                                        else
                                        {
                                            main.selectedChild().ConfirmChild(main.selectedChild());
                                            main.selectedChild().ConfirmChild(main.selectedChild());
                                            if (!Sound.menupress.Playing && main.selected == 3)
                                                Sound.menupress.Play();
                                        }
                                    }
                                }

                            _t++;
                        }
                        else
                        {
                            _t = 0;
                        }
                }

                public void Render(SpriteBatch T)
                {
                    x = Game1.cam.UnCentered.X;
                    y = Game1.cam.UnCentered.Y;
                    owner.mainmenubg(T);
                    // In pause the scene behind is dimmed at 30%, then a 256 px black column is
                    // drawn in the middle.
                    if (MenuIndex == MenuState.pause)
                        FillRectangle(T, new Vector2(x, y), new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(Color.Black, 0.3f));

                    FillRectangle(T, new Vector2(x + Game1.HALFWIDTH - 128, y), new Vector2(256, Game1.HEIGHT), Color.Black);

                    owner.menutext.alignment = Align.center;
                    owner.menutext.text = main.label;
                    owner.menutext.x = x + Game1.WIDTH / 2;
                    owner.menutext.y = y + 16;
                    owner.menutext.render(T);
                    owner.menutext.alignment = Align.left;
                    int i = 0;
                    foreach (Button btn in main.children)
                    {
                        owner.menutext.text = btn.label;
                        // Rows start at x+48, y+40 and are 16 px apart. Their measured text size
                        // becomes the button's size, which the setting renderers and highlight
                        // read.
                        btn.Position = new Vector2(x + 48, y + 32 + 8 + i * 16);
                        owner.menutext.position = btn.Position;
                        owner.menutext.render(T);
                        btn.width = owner.menutext.width;
                        btn.height = owner.menutext.height;
                        i++;
                    }

                    // Arrows go around the selected row's first child only when the row has
                    // children. The highlight is drawn last.
                    if (main.selectedChild().children != null)
                    {
                        selectionarrows(T, main.selectedChild().children[0], Vector2.Zero, false);
                    }

                    renderselected(T, main.selectedChild(), Vector2.Zero);
                }
            }

            internal sealed class ScaleSetting
            {
                public OptionsMenu menu;
                public MenuScript owner;
                public Button button;

                /// <summary>
                /// Right-aligned value at WIDTH-48 on the parent row's y, set by
                /// OptionsMenu.Render. The button is shifted left by half its previous width plus
                /// 4, since right-aligned text grows leftward. The new width is stored after
                /// rendering.
                /// </summary>
                public void Render(SpriteBatch T)
                {
                    owner.menutext.alignment = Align.right;
                    owner.menutext.text = button.value.ToString();
                    owner.menutext.x = menu.x + Game1.WIDTH - 48f;
                    owner.menutext.y = button.Parent.y;

                    button.Position = owner.menutext.position + new Vector2(-button.width / 2f + 4f, 0);

                    owner.menutext.render(T);

                    button.width = owner.menutext.width;
                }
            }

            internal sealed class ScreenSetting
            {
                public OptionsMenu menu;
                public MenuScript owner;
                public Button button;

                public void Render(SpriteBatch T)
                {
                    owner.menutext.alignment = Align.right;
                    // A value of 1 shows Fullscreen; any other value shows Windowed.
                    owner.menutext.text = button.value == 1 ? "Fullscreen" : "Windowed";
                    owner.menutext.x = menu.x + Game1.WIDTH - 48f;
                    owner.menutext.y = button.Parent.y;

                    button.Position = owner.menutext.position + new Vector2(-button.width / 2f + 4f, 0);

                    owner.menutext.render(T);

                    button.width = owner.menutext.width;
                }
            }

            internal sealed class MusicSetting
            {
                public OptionsMenu menu;
                public MenuScript owner;
                public Button button;

                public void Render(SpriteBatch T)
                {
                    owner.menutext.alignment = Align.right;
                    // Volume times 100 is floored before formatting through addZero with width 3.
                    // For example, 0.456 gives 45.
                    owner.menutext.text = Global.addZero(3, (int)Math.Floor(Global.MusicVolume * 100)) + "%";
                    owner.menutext.x = menu.x + Game1.WIDTH - 48f;
                    owner.menutext.y = button.Parent.y;

                    button.Position = owner.menutext.position + new Vector2(-button.width / 2f + 4f, 0);

                    owner.menutext.render(T);

                    button.width = owner.menutext.width;
                }
            }

            internal sealed class SoundSetting
            {
                public OptionsMenu menu;
                public MenuScript owner;
                public Button button;

                public void Render(SpriteBatch T)
                {
                    owner.menutext.alignment = Align.right;
                    // Same as the music row, for SoundVolume.
                    owner.menutext.text = Global.addZero(3, (int)Math.Floor(Global.SoundVolume * 100)) + "%";
                    owner.menutext.x = menu.x + Game1.WIDTH - 48f;
                    owner.menutext.y = button.Parent.y;

                    button.Position = owner.menutext.position + new Vector2(-button.width / 2f + 4f, 0);

                    owner.menutext.render(T);

                    button.width = owner.menutext.width;
                }
            }

            internal sealed class LeaderboardSetting
            {
                public OptionsMenu menu;
                public MenuScript owner;
                public Button button;

                public void Render(SpriteBatch T)
                {
                    owner.menutext.alignment = Align.right;
                    // Shows the SaveSetting value's name with underscores turned into spaces.
                    owner.menutext.text = Global.SaveSetting.ToString().Replace('_', ' ');
                    owner.menutext.x = menu.x + Game1.WIDTH - 48f;
                    owner.menutext.y = button.Parent.y;

                    button.Position = owner.menutext.position + new Vector2(-button.width / 2f + 4f, 0);

                    owner.menutext.render(T);

                    button.width = owner.menutext.width;
                }
            }

            internal sealed partial class LevelSelectMenu
            {
                public MenuScript owner;
                public bool M;
                public float offset;
                public Button main;
                public Button sel;
                public float x;
                public float y;
                public float _t;
                public Button LB;
                public int levels;
                public float beatlevels;

                /// <summary>
                /// Every input handler here does nothing while M is true.
                /// </summary>
                public void confirm(Button b)
                {
                    if (!M)
                        b.ConfirmChild(b);
                }

                /// <summary>
                /// Back from a nonzero selection jumps to index 0 and resets owner.t. Back at index
                /// 0 clears CurrentLevelIndex, switches to mode select, fades in, and sets selected
                /// to 1 on whatever Button.Current is after that switch.
                /// </summary>
                public void back(Button b)
                {
                    if (M)
                        return;
                    if (b.selected != 0)
                    {
                        b.selected = 0;
                        owner.t = 0;
                    }
                    else
                    {
                        CurrentLevelIndex = 0;
                        owner.E.Proxy(MenuState.modeselect);
                        FP.world.add(new Fader(false, null, 30, 0, false));
                        Button.Current.selected = 1;
                    }
                }

                public void focus(Button b)
                {
                    // Pause or item press on the level grid opens the leaderboard. It is built
                    // once, reused while detached (Parent null), and given the selected level as
                    // its value on every open.
                    if (Button.Current == main && !M && (Input.pressed(Controls.pause) || Controls.PressedItem()))
                    {
                        if (LB == null || (LB != null && LB.Parent == null))
                        {
                            if (LB == null)
                                LB = GenerateLeaderboard(owner.menutext, main.selected);
                            LB.value = main.selected;
                            Button.Focus(LB);
                        }
                    }

                    // _t rises by twice the elapsed time and caps at 1, so the quintOut slide of
                    // offset from 1 to 0 ends once elapsed totals 0.5.
                    if (_t < 1) _t += World.Elapsed * 2;
                    else _t = 1;

                    sel = main.selectedChild();

                    if (!M)
                        offset = FP.lerp(1, 0, Easing.quintOut(_t));
                    // Walks the selection down until it lands on an unlocked level, so a locked
                    // index is never left selected.
                    if (!M)
                        while (!levelunlocked(main.selected))
                        {
                            main.selected -= 1;
                        }
                }

                public int selector(Vector2 d)
                {
                    if (!M)
                    {
                        // UDLR holds neighbor indices: X for up, Y for down, Z for left, W for
                        // right, with -1 meaning no neighbor. A move happens only to an unlocked
                        // neighbor; otherwise the select sound is stopped and the selection stays.
                        Vector4 a = sel.UDLR;

                        if (d.Y == -1)
                            if (a.X != -1)
                                if (levelunlocked(a.X))
                                    return (int)a.X;

                        if (d.Y == 1)
                            if (a.Y != -1)
                                if (levelunlocked(a.Y))
                                    return (int)a.Y;

                        if (d.X == -1)
                            if (a.Z != -1)
                                if (levelunlocked(a.Z))
                                    return (int)a.Z;

                        if (d.X == 1)
                            if (a.W != -1)
                                if (levelunlocked(a.W))
                                    return (int)a.W;
                    }
                    Button.SoundSelectStop();
                    return main.selected;
                }

                public void IntroStart()
                {
                    // IntroStart and IntroPan each add 0.5 with a shake and heavy impact, so
                    // running both adds 1.
                    beatlevels += 0.5f;
                    Scene.DoShake = new Vector3(3, 3, 15);
                    Sound.impactheavy.Play();
                }

                public void IntroPan()
                {
                    beatlevels += 0.5f;
                    Scene.DoShake = new Vector3(3, 3, 15);
                    Sound.impactheavy.Play();
                }

                public void IntroEnd()
                {
                    // Advances to the next level unless CurrentLevelIndex is 11, then plays the
                    // select sound at pitch 0.
                    main.selected += CurrentLevelIndex == 11 ? 0 : 1;
                    Sound.menuselect.Pitch = 0;
                    Sound.menuselect.Play();
                }
            }
        }
    }
}
