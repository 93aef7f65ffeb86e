/*
 * Draws the end-of-run popups (badge award banners, a timed notification and the retry menu) and
 * drives the ending and intro cutscenes. The popups all write into the owning MenuScript's shared
 * menutext, repositioning, recoloring and retexting it each frame just before rendering, so no
 * popup can rely on what another left there. CutsceneScript keeps one progress value t and one
 * fade value fadet; each stage resets them in a Start or Show method and then advances them in a
 * per-frame step method, while SceneEventHandler chains of Wait and EasyEvent run timed fades
 * beside the steps. Update handles skipping, leaving for the menus or credits, and dismissing the
 * finished credits.
 */
using System;
using System.Collections.Generic;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine;
using Ent = NowherePatrol.Entities;

using Steamworks;

namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        private sealed partial class MenuScript
        {
            internal sealed partial class BadgeMenu
            {
                /// <summary>
                /// Shows the banner for the current earned badge, skipping any index whose
                /// badgecheck entry is false. Indexes 0 to 3 get text plus two badge sprite layers,
                /// indexes 4 to 6 get text only, and once badgeindex reaches 7 nothing is drawn.
                /// </summary>
                public void Render(SpriteBatch T)
                {
                    // The bound check comes first so badgecheck is never read at index 7 or above;
                    // if no badge at or after the current index is earned, badgeindex ends at 7
                    // and both branches below are skipped.
                    while (this.badgeindex < 7 && !this.badgecheck[this.badgeindex])
                    {
                        this.badgeindex++;
                    }
                    if (this.badgeindex < 4)
                    {
                        // Fade-in at three units per World.Elapsed, held at 1 once reached, so
                        // alpha below never exceeds full.
                        if (this.tt >= 1f)
                        {
                            this.tt = 1f;
                        }
                        else
                        {
                            this.tt += World.Elapsed * 3f;
                        }
                        // Vertical offset that lifts the banner above screen centre; the box top
                        // is HALFHEIGHT - 32 - 56 and its height 64, so the text at HALFHEIGHT -
                        // 16 - 56 sits inside it.
                        int num = 56;
                        Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, (float)(Game1.HALFHEIGHT - 32 - num)), new Vector2((float)Game1.WIDTH, 64f), new Color(Color.Black, this.tt * 0.75f));
                        this.owner.menutext.text = this.badgetext[this.badgeindex];
                        float x = Game1.cam.UnCentered.X;
                        float y = Game1.cam.UnCentered.Y;
                        this.owner.menutext.x = x + (float)(Game1.WIDTH / 2);
                        this.owner.menutext.y = y + (float)Game1.HALFHEIGHT - 16f - (float)num;
                        this.owner.menutext.color = new Color(Color.White, this.tt);
                        this.owner.menutext.render(T);
                        // Places the badge just under the text line, a net 20 pixels lower, and 12
                        // pixels left of its horizontal centre.
                        LiteScripts.badges.y = this.owner.menutext.y + 24f - 12f + 8f;
                        LiteScripts.badges.x = this.owner.menutext.x - 12f;
                        // Two frames are layered for the same badge: frame index+16 first, then
                        // index+20 over it, so badge 2 draws frames 18 and 22.
                        LiteScripts.badges.frame = this.badgeindex + 16;
                        LiteScripts.badges.render(T);
                        LiteScripts.badges.frame = this.badgeindex + 20;
                        LiteScripts.badges.render(T);
                        return;
                    }
                    // Badges 4 to 6 use the same box and text layout as above but have no sprite
                    // frames drawn.
                    if (this.badgeindex < 7)
                    {
                        if (this.tt >= 1f)
                        {
                            this.tt = 1f;
                        }
                        else
                        {
                            this.tt += World.Elapsed * 3f;
                        }
                        int num2 = 56;
                        Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, (float)(Game1.HALFHEIGHT - 32 - num2)), new Vector2((float)Game1.WIDTH, 64f), new Color(Color.Black, this.tt * 0.75f));
                        this.owner.menutext.text = this.badgetext[this.badgeindex];
                        float x2 = Game1.cam.UnCentered.X;
                        float y2 = Game1.cam.UnCentered.Y;
                        this.owner.menutext.x = x2 + (float)(Game1.WIDTH / 2);
                        this.owner.menutext.y = y2 + (float)Game1.HALFHEIGHT - 16f - (float)num2;
                        this.owner.menutext.color = new Color(Color.White, this.tt);
                        this.owner.menutext.render(T);
                    }
                }

            }

            /// <summary>
            /// A single-message popup that fades in, waits for Confirm, fades out, and then removes
            /// itself from whichever host it was attached to.
            /// </summary>
            internal sealed class NotifMenu
            {
                public LiteScripts.MenuScript owner;

                /// <summary>
                /// Set by Confirm; flips Render from fade-in to fade-out and arms the removal in
                /// Update.
                /// </summary>
                public bool close;
                public float tt;
                /// <summary>
                /// Text shown in the box; copied into the shared menutext on every Render.
                /// </summary>
                public string msg;

                public NotifMenu()
                {
                }
                /// <summary>
                /// Only marks the popup for closing. The actual removal waits in Update until the
                /// fade-out has reached zero.
                /// </summary>
                public void Confirm(Ent.Button b)
                {
                    this.close = true;
                }
                /// <summary>
                /// Removal waits for both conditions, so a popup confirmed while still visible
                /// keeps drawing until its fade has finished.
                /// </summary>
                public void Update(Ent.Button b)
                {
                    if (this.tt <= 0f && this.close)
                    {
                        // A button with no parent is the root of the menu: the global Host and
                        // Current button are cleared and the owning MenuScript entity is taken out
                        // of the world. A nested popup instead steps back to its parent and
                        // detaches itself from the parent's children.
                        if (b.Parent == null)
                        {
                            Ent.Button.Host = null;
                            Ent.Button.Current = null;
                            FP.world.remove(this.owner.E);
                        }
                        else
                        {
                            Ent.Button.GoBack(b);
                            b.Parent.children.Remove(b);
                        }
                    }
                }
                public void Render(SpriteBatch T)
                {
                    // Fade-in is clamped at 1. Fade-out is not clamped, so tt goes negative after
                    // closing, which is what lets Update see tt <= 0.
                    if (!this.close)
                    {
                        if (this.tt >= 1f)
                        {
                            this.tt = 1f;
                        }
                        else
                        {
                            this.tt += World.Elapsed * 2f;
                        }
                    }
                    else
                    {
                        this.tt -= World.Elapsed * 2f;
                    }
                    // Kept at 0 so the box is centred exactly on HALFHEIGHT; the box spans two
                    // text heights, from HALFHEIGHT - height to HALFHEIGHT + height.
                    int num = 0;
                    int height = this.owner.menutext.height;
                    Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, (float)(Game1.HALFHEIGHT - height - num)), new Vector2((float)Game1.WIDTH, (float)(height * 2)), new Color(Color.Black, this.tt * 0.75f));
                    this.owner.menutext.text = this.msg;
                    float x = Game1.cam.UnCentered.X;
                    float y = Game1.cam.UnCentered.Y;
                    this.owner.menutext.x = x + (float)(Game1.WIDTH / 2);
                    // Subtracting half the text height centres the text line in that box; with a
                    // text height of 16 the text starts 8 pixels above HALFHEIGHT.
                    this.owner.menutext.y = y + (float)Game1.HALFHEIGHT - (float)num - (float)(this.owner.menutext.height / 2);
                    this.owner.menutext.color = new Color(Color.White, this.tt);
                    this.owner.menutext.render(T);
                }
            }

            /// <summary>
            /// The retry prompt shown after a win, with the main button's children listed below the
            /// question.
            /// </summary>
            internal sealed class WinMenu
            {
                public LiteScripts.MenuScript owner;

                /// <summary>
                /// Parent button whose children are the choices; Render also writes each child's
                /// position and size, so hit areas follow the drawn text.
                /// </summary>
                public Ent.Button main;

                public WinMenu()
                {
                }
                public void Render(SpriteBatch T)
                {
                    float x = Game1.cam.UnCentered.X;
                    float y = Game1.cam.UnCentered.Y;
                    // The backing box is a fixed 320 by 64 starting at the camera's left edge,
                    // centred vertically around HALFHEIGHT.
                    Primitives2D.FillRectangle(T, new Vector2(x, y + (float)Game1.HALFHEIGHT - 32f), new Vector2(320f, 64f), new Color(Color.Black, 0.8f));
                    // Level select offers a rank retry; any other mode gets the generic replay
                    // prompt.
                    this.owner.menutext.text = ((Ent.Global.Mode == Ent.GameMode.LevelSelect) ? "Retry for higher rank?" : "Once more?");
                    this.owner.menutext.x = x + (float)(Game1.WIDTH / 2);
                    this.owner.menutext.y = y + (float)(Game1.HEIGHT / 2) - 24f;
                    this.owner.menutext.render(T);
                    // The first choice is drawn 24 pixels under the question line.
                    this.owner.menutext.y += 24f;
                    int num = 0;
                    foreach (Ent.Button current in this.main.children)
                    {
                        this.owner.menutext.text = current.label;
                        // The offset is added to the already moved position, so spacing grows with
                        // each child: relative to the first choice, the second is 16 lower and the
                        // third 48 lower.
                        this.owner.menutext.position += new Vector2(0f, (float)(16 * num));
                        this.owner.menutext.render(T);
                        // Copying the rendered text's position and size into the button keeps its
                        // area matched to where the label was just drawn.
                        current.Position = this.owner.menutext.position;
                        current.width = this.owner.menutext.width;
                        current.height = this.owner.menutext.height;
                        num++;
                    }
                    if (this.main.children != null && this.main.children.Count > 0)
                    {
                        // The selection marker is shifted left by half the selected button's
                        // width.
                        LiteScripts.renderselected(T, this.main.selectedChild(), new Vector2((float)(-(float)this.main.selectedChild().width / 2), 0f));
                    }
                }

            }
        }

        private sealed partial class CutsceneScript
        {
            /// <summary>
            /// Stage state for the ending and intro sequences; most stages are split into a Start
            /// or Show method that resets values and a step method that advances them each frame.
            /// </summary>
            public Image endmask;
            public Texture2D c_endmasktex;
            public Animation[] mons;
            /// <summary>
            /// When set, Update always leaves for the menus on skip or finish and resets MenuIndex
            /// to the start state.
            /// </summary>
            public bool intro;
            public SpriteText talnevia;
            /// <summary>
            /// Truncated copy of the title text's y taken when the starfield cut begins.
            /// </summary>
            public int slugy;
            public SpriteText creditstext;
            public int creditsindex;
            public int creditslength;
            /// <summary>
            /// Marks the ending run: skipping by key press is disabled and finishing leads to the
            /// credits level instead of the menus.
            /// </summary>
            public bool end;
            public bool badend;
            public string[] creditsL;
            public string[] creditsM;
            public string[] creditsR;
            public bool murky;
            public Image light;
            public Camera cam;
            /// <summary>
            /// Shared progress value for whichever stage is running; each stage resets it, so
            /// running a step method without its start method continues from the previous stage's
            /// value.
            /// </summary>
            public float t;
            /// <summary>
            /// Fade amount raised and lowered by both step methods and event delegates; several
            /// stages pin it to 0 or 1 when their fade is over.
            /// </summary>
            public float fadet;
            public float vert;
            public float hori;
            public float rt;
            public SceneEventHandler re;
            public SceneEventHandler se;
            public float cardx;
            public float w;
            public float h;
            /// <summary>
            /// Turned on by the three Start...Credits methods.
            /// </summary>
            public bool drawcredits;
            public Ent.TileContainer[] bg;
            public Ent.CameraLock cament;
            /// <summary>
            /// Its vars array is set per stage (slots 0, 1 and 2) rather than through named fields.
            /// </summary>
            public Ent.LiteEntity sparkle;
            public Vector2 cloudo;
            public bool creditsdone;
            public bool endintro;
            public float oldscale;
            /// <summary>
            /// Which cut of the intro is showing: 1 after StartStarfieldCut, 2 after StartTowerCut.
            /// </summary>
            public int cut;
            public float scrollamount;
            /// <summary>
            /// Guards the level change in Update so it is requested only once even though endintro
            /// stays true.
            /// </summary>
            public bool ended;

            public CutsceneScript()
            {
            }
            /// <summary>
            /// Sets up the first ending card. fadet is zeroed and then set to 1 within this method,
            /// so the card starts at fade 1, and after a 120-frame wait a 60-frame event lowers
            /// fadet again.
            /// </summary>
            public void OpenEndingCard()
            {
                this.sparkle.vars[0] = 3f;
                this.sparkle.vars[2] = -1f;
                this.sparkle.vars[1] = 1f;
                this.sparkle.x -= 144f;
                this.sparkle.y += 16f;
                LiteScripts.c_base.visible = false;
                this.vert = 0.08888889f;
                this.t = 0f;
                this.fadet = 0f;
                // Card x used by every drop-in stage; SlideMurkyCardAside moves it from here
                // toward 16, the value the credits-card stages set directly.
                this.cardx = this.w / 2f - 64f;
                LiteScripts.c_base.frame = 1;
                LiteScripts.c_base.visible = false;
                LiteScripts.c_murk.visible = false;
                this.fadet = 1f;
                SceneEventHandler handler = new SceneEventHandler();
                handler.AddList(FP.array<SceneEvent>(new SceneEvent[] {
                    Ent.Events.Wait(120),
                    Ent.Events.EasyEvent(60, null, delegate
                    {
                        this.fadet -= World.Elapsed * LiteScripts.c(60f);
                    }, null, false)
                }));
                handler.Start();
            }
            public void StartMurkyCredits()
            {
                this.t = 0f;
                this.drawcredits = true;
            }
            /// <summary>
            /// Per-frame step: t advances and the card moves from its central x toward 16 with a
            /// quintOut ease, leaving room for the credits drawn after StartMurkyCredits.
            /// </summary>
            public void SlideMurkyCardAside()
            {
                this.cardx = FP.lerp(this.w / 2f - 64f, 16f, Easing.quintOut(this.t));
                this.vert = 0.08888889f;
                this.t += World.Elapsed * LiteScripts.c(60f);
            }
            /// <summary>
            /// Bad-end start: hides the base layer and, after a 120-frame wait, raises fadet over a
            /// 60-frame event while DropInMurkBadEnd runs.
            /// </summary>
            public void StartBadEndMurkDrop()
            {
                this.sparkle.vars[0] = 4f;
                LiteScripts.c_base.visible = false;
                this.vert = 0.08888889f;
                this.t = 0f;
                this.fadet = 0f;
                SceneEventHandler handler = new SceneEventHandler();
                handler.AddList(FP.array<SceneEvent>(new SceneEvent[] {
                    Ent.Events.Wait(120),
                    Ent.Events.EasyEvent(60, null, delegate
                    {
                        this.fadet += World.Elapsed * LiteScripts.c(60f);
                    }, null, false)
                }));
                handler.Start();
            }
            /// <summary>
            /// Per-frame step: drops c_murk from y -64 toward 90 with quintInOut on t, at the fixed
            /// x of 64.
            /// </summary>
            public void DropInMurkBadEnd()
            {
                this.vert = 0.08888889f;
                this.t += World.Elapsed * LiteScripts.c(90f);
                this.cardx = this.w / 2f - 64f;
                LiteScripts.c_murk.x = 64f;
                LiteScripts.c_murk.y = FP.lerp(-64f, 90f, Easing.quintInOut(this.t));
            }
            public void StartBadEndFadeIn()
            {
                this.sparkle.vars[0] = 4f;
                LiteScripts.c_base.visible = false;
                this.t = 0f;
            }
            /// <summary>
            /// Lowers fadet by two per elapsed unit; FinishBadEndFadeIn then pins it to 0 so it
            /// does not stay below zero.
            /// </summary>
            public void FadeInBadEnd()
            {
                this.fadet -= World.Elapsed * 2f;
            }
            public void FinishBadEndFadeIn()
            {
                this.fadet = 0f;
            }
            /// <summary>
            /// Switches c_murk to frame 1 and starts a shorter fade: a 30-frame wait, then a
            /// 30-frame event that raises fadet.
            /// </summary>
            public void StartMurkFall()
            {
                LiteScripts.c_murk.frame = 1;
                this.vert = 0.08888889f;
                this.t = 0f;
                SceneEventHandler handler = new SceneEventHandler();
                handler.AddList(FP.array<SceneEvent>(new SceneEvent[] {
                    Ent.Events.Wait(30),
                    Ent.Events.EasyEvent(30, null, delegate
                    {
                        this.fadet += World.Elapsed * LiteScripts.c(30f);
                    }, null, false)
                }));
                handler.Start();
            }
            /// <summary>
            /// Per-frame step: c_murk falls from -64 toward 244 with sineInOut, further than the 90
            /// of the drop-in stages.
            /// </summary>
            public void DropMurkOffScreen()
            {
                this.t += World.Elapsed * LiteScripts.c(60f);
                this.cardx = this.w / 2f - 64f;
                LiteScripts.c_murk.x = 64f;
                LiteScripts.c_murk.y = FP.lerp(-64f, 244f, Easing.sineInOut(this.t));
            }
            /// <summary>
            /// Sets the card straight to x 16 and hides c_base and c_murk so only the card and
            /// credits remain.
            /// </summary>
            public void ShowBadEndCreditsCard()
            {
                this.cardx = 16f;
                LiteScripts.c_base.frame = 1;
                LiteScripts.c_base.visible = false;
                LiteScripts.c_murk.visible = false;
                this.sparkle.vars[0] = 0f;
                this.t = 0f;
            }
            /// <summary>
            /// Fades by one unit per elapsed time, half the rate of the other fade-in steps;
            /// StartBadEndCredits then resets fadet to 0.
            /// </summary>
            public void FadeInBadEndCreditsCard()
            {
                this.fadet -= World.Elapsed;
            }
            public void StartBadEndCredits()
            {
                this.fadet = 0f;
                this.drawcredits = true;
            }
            /// <summary>
            /// Good-end start: same 120-frame wait and 60-frame fade as the bad end, but the
            /// sparkle is moved to x 0 and c_faller is hidden until ShowCatcher.
            /// </summary>
            public void StartGoodEndMurkDrop()
            {
                this.sparkle.vars[0] = 4f;
                this.sparkle.vars[1] = 1f;
                this.sparkle.x = 0f;
                LiteScripts.c_faller.visible = false;
                LiteScripts.c_base.visible = false;
                this.vert = 0.08888889f;
                this.t = 0f;
                this.fadet = 0f;
                SceneEventHandler handler = new SceneEventHandler();
                handler.AddList(FP.array<SceneEvent>(new SceneEvent[] {
                    Ent.Events.Wait(120),
                    Ent.Events.EasyEvent(60, null, delegate
                    {
                        this.fadet += World.Elapsed * LiteScripts.c(60f);
                    }, null, false)
                }));
                handler.Start();
            }
            public void DropInMurkGoodEnd()
            {
                this.t += World.Elapsed * LiteScripts.c(90f);
                this.cardx = this.w / 2f - 64f;
                LiteScripts.c_murk.x = 64f;
                LiteScripts.c_murk.y = FP.lerp(-64f, 90f, Easing.quintInOut(this.t));
            }
            /// <summary>
            /// The catcher uses the player's character index as its frame and is placed at y 136,
            /// which LowerFallerToCatcher's bob also gives at t 0, so the switch has no jump.
            /// </summary>
            public void ShowCatcher()
            {
                LiteScripts.c_murk.visible = false;
                LiteScripts.c_catcher.visible = true;
                LiteScripts.c_catcher.x = 64f;
                LiteScripts.c_catcher.y = 136f;
                LiteScripts.c_catcher.frame = Ent.Global.CharacterIndex;
                this.sparkle.vars[0] = 4f;
                this.sparkle.vars[1] = -1f;
                this.sparkle.vars[2] = 2f;
                LiteScripts.c_faller.visible = true;
                LiteScripts.c_base.visible = true;
                this.t = 0f;
            }
            public void FadeInCatcher()
            {
                this.fadet -= World.Elapsed * 2f;
            }
            public void FinishCatcherFadeIn()
            {
                this.fadet = 0f;
            }
            /// <summary>
            /// After 180 frames a 120-frame event raises fadet, and its final delegate hides the
            /// catcher once that fade completes.
            /// </summary>
            public void StartFallerCatch()
            {
                this.vert = 0.08888889f;
                this.t = 0f;
                SceneEventHandler handler = new SceneEventHandler();
                handler.AddList(FP.array<SceneEvent>(new SceneEvent[] {
                    Ent.Events.Wait(180),
                    Ent.Events.EasyEvent(120, null, delegate
                    {
                        this.fadet += World.Elapsed * LiteScripts.c(120f);
                    }, delegate
                    {
                        LiteScripts.c_catcher.visible = false;
                    }, false)
                }));
                handler.Start();
            }
            /// <summary>
            /// Per-frame step: the faller drops from -64 toward 96 at x 72 while the catcher bobs
            /// as 132 + cos(3t) * 4, moving between 128 and 136; at t 0, cos is 1 and y is 136.
            /// </summary>
            public void LowerFallerToCatcher()
            {
                this.t += World.Elapsed * LiteScripts.c(300f);
                this.cardx = this.w / 2f - 64f;
                LiteScripts.c_faller.x = 64f + 8f;
                LiteScripts.c_faller.y = FP.lerp(-64f, 96f, Easing.sineInOut(this.t));
                LiteScripts.c_catcher.y = 132f + (float)Math.Cos((double)(this.t * 3f)) * 4f;
            }
            /// <summary>
            /// Hides the faller, sets the card to x 16 and turns c_base to frame 1 while keeping it
            /// hidden, ready for the credits.
            /// </summary>
            public void ShowGoodEndCreditsCard()
            {
                LiteScripts.c_faller.visible = false;
                this.cardx = 16f;
                LiteScripts.c_base.frame = 1;
                LiteScripts.c_base.visible = false;
                this.sparkle.vars[1] = 0f;
                this.t = 0f;
            }
            public void FadeInGoodEndCreditsCard()
            {
                this.fadet -= World.Elapsed;
            }
            public void StartGoodEndCredits()
            {
                this.fadet = 0f;
                this.drawcredits = true;
            }
            /// <summary>
            /// Intro start: vert is set to 1 and the camera is offset 32 pixels up.
            /// </summary>
            public void StartTitleDrop()
            {
                this.vert = 1f;
                this.t = 0f;
                LiteScripts.movecam(0f, -32f);
            }
            /// <summary>
            /// Per-frame step: fadet is tied to t, from 1 at t 0 to 0 at t 1, while the title text
            /// drops from just above the camera top toward 85 pixels below it with backInOut.
            /// </summary>
            public void DropInTitle()
            {
                this.t += World.Elapsed * LiteScripts.c(180f);
                this.fadet = FP.lerp(1f, 0f, this.t);
                this.talnevia.x = (float)(Game1.WIDTH / 2);
                this.talnevia.y = FP.lerp((float)Game1.cam.UnCentered.Y - 10f, (float)Game1.cam.UnCentered.Y + 90f - 5f, Easing.backInOut(this.t));
            }
            /// <summary>
            /// Begins the starfield cut: records the title y, sets cut to 1 and shows c_one, with
            /// the same camera offset as the title drop.
            /// </summary>
            public void StartStarfieldCut()
            {
                this.vert = 1f;
                this.t = 0f;
                LiteScripts.movecam(0f, -32f);
                this.slugy = (int)this.talnevia.y;
                this.cut = 1;
                LiteScripts.c_one.visible = true;
            }
            /// <summary>
            /// Per-frame step: the title's alpha byte falls from 255 toward 0, vert moves from 1
            /// toward the starfield value, and the camera eases down the 32 pixels it was offset.
            /// </summary>
            public void FadeTitleAndOpenBars()
            {
                this.t += World.Elapsed * LiteScripts.c(180f);
                this.talnevia.color.A = (byte)FP.lerp(255f, 0f, this.t);
                this.vert = FP.lerp(1f, 0.26666668f, Easing.quadInOut(this.t));
                this.cam.Pos = FP.lerp(new Vector2((float)this.w, (float)this.h - 32f), new Vector2((float)this.w, (float)this.h), Easing.sineInOut(this.t));
            }
            /// <summary>
            /// After a 240-frame wait, a 60-frame event raises fadet while FollowFallingStar runs.
            /// </summary>
            public void StartStarFall()
            {
                this.t = 0f;
                SceneEventHandler handler = new SceneEventHandler();
                handler.AddList(FP.array<SceneEvent>(new SceneEvent[] {
                    Ent.Events.Wait(240),
                    Ent.Events.EasyEvent(60, null, delegate
                    {
                        this.fadet += World.Elapsed * LiteScripts.c(60f);
                    }, null, false)
                }));
                handler.Start();
            }
            /// <summary>
            /// Per-frame step: the camera descends 360 pixels, the star shrinks from 0.33 toward
            /// 0.1 and falls, and scrollamount drops toward 0.
            /// </summary>
            public void FollowFallingStar()
            {
                this.t += World.Elapsed * LiteScripts.c(300f);
                this.cam.Pos = FP.lerp(new Vector2((float)this.w, (float)this.h), new Vector2((float)this.w, (float)this.h + 360f), Easing.sineInOut(this.t));
                LiteScripts.c_star.scale = FP.lerp(0.33f, 0.1f, this.t);
                LiteScripts.c_star.y = FP.lerp(-64f, 377.99997f, Easing.quadOut(this.t));
                this.scrollamount = FP.lerp(1f, 0f, this.t);
                // The sway is driven by Scene.t rather than t, and its 64-pixel amplitude is
                // scaled by 1 - t, so at t 0.5 it reaches at most 32 and at t 1 the star sits at
                // HALFWIDTH.
                LiteScripts.c_star.x = (float)Game1.HALFWIDTH + (float)Math.Cos((double)((float)Scene.t * 0.05f)) * 64f * (1f - this.t);
            }
            /// <summary>
            /// Tower cut: switches visible layers, resets the star above the screen at scale 0.25
            /// and sets hori to 1 and vert to 0.
            /// </summary>
            public void StartTowerCut()
            {
                this.cut = 2;
                this.t = 0f;
                LiteScripts.c_star.y = -64f;
                LiteScripts.c_one.visible = false;
                LiteScripts.c_hill.visible = true;
                LiteScripts.c_tower.visible = true;
                LiteScripts.c_star.scale = 0.25f;
                LiteScripts.movecam(0f, 0f);
                this.hori = 1f;
                this.vert = 0f;
                LiteScripts.c_tower.x = (float)Game1.HALFWIDTH;
                LiteScripts.c_tower.y = 90f;
            }
            /// <summary>
            /// fadet is only lowered while positive, and hori is computed from it only in that
            /// case, so hori stops changing once the fade has ended; the hill, tower and star keep
            /// moving with t.
            /// </summary>
            public void RevealTowerAndStar()
            {
                if (this.fadet > 0f)
                {
                    this.fadet -= World.Elapsed;
                    this.hori = FP.lerp(1f, 0.5f, 1f - this.fadet);
                }
                this.t += World.Elapsed * LiteScripts.c(90f);
                LiteScripts.c_hill.y = FP.lerp(0f, 15f, this.t);
                LiteScripts.c_tower.y = FP.lerp(90f, 85f, this.t);
                LiteScripts.c_star.y = FP.lerp(-32f, 48f, Easing.backInOut(this.t));
                LiteScripts.c_star.x = (float)Game1.HALFWIDTH;
            }
            /// <summary>
            /// Inserts two 30-frame pulse events into se with AddListBefore; each one triggers a
            /// white flash when it starts.
            /// </summary>
            public void QueueStarPulses()
            {
                int i;
                for (i = 0; i < 2; i++)
                {
                    SceneEventHandler bn = this.se;
                    SceneEvent[] array = new SceneEvent[1];
                    System.Action onStart = delegate
                    {
                        Ent.Global.WhiteFlash = new Vector2(1f, 0.05f);
                        this.t = 0f;
                        // Taking the scale at each pulse's start lets the second pulse grow from
                        // wherever the first left the star.
                        this.oldscale = LiteScripts.c_star.scale;
                    };
                    System.Action onUpdate = delegate
                    {
                        this.t += World.Elapsed * LiteScripts.c(30f);
                        LiteScripts.c_star.scale = FP.lerp(this.oldscale, this.oldscale + 0.2f, Easing.bounceInOut(this.t));
                    };
                    array[0] = Ent.Events.EasyEvent(30, onStart, onUpdate, null, false);
                    bn.AddListBefore(FP.array<SceneEvent>(array));
                }
            }
            /// <summary>
            /// A white flash covers the moment both monster animations are hidden.
            /// </summary>
            public void FlashAndHideMonsters()
            {
                Ent.Global.WhiteFlash = new Vector2(1f, 0.05f);
                this.mons[0].visible = (this.mons[1].visible = false);

            }
            /// <summary>
            /// Crew cut: shows the castle background and crew, hides the intro layers, and after a
            /// 180-frame wait raises fadet over 60 frames.
            /// </summary>
            public void StartCrewCut()
            {
                LiteScripts.c_star.scale = 0.1f;
                LiteScripts.c_one.visible = true;
                LiteScripts.c_hill.visible = false;
                LiteScripts.c_tower.visible = false;
                this.hori = 0f;
                this.vert = 0.08888889f;
                LiteScripts.c_castlebg.visible = (LiteScripts.c_crew.visible = true);
                LiteScripts.c_one.visible = false;
                this.t = 0f;
                LiteScripts.c_star.y += 16f;
                LiteScripts.c_castlebg.y = 6f;
                // RaiseCrew adds the same 16 to its offset, so the crew starts at this y when t is
                // 0.
                LiteScripts.c_crew.y = 16f;
                LiteScripts.movecam(0f, 0f);
                SceneEventHandler handler = new SceneEventHandler();
                handler.AddList(FP.array<SceneEvent>(new SceneEvent[] {
                    Ent.Events.Wait(180),
                    Ent.Events.EasyEvent(60, null, delegate
                    {
                        this.fadet += World.Elapsed * LiteScripts.c(60f);
                    }, null, false)
                }));
                handler.Start();
            }
            public void RaiseCrew()
            {
                // fadet is reduced only in the first half of the stage and only while positive, so
                // the later fade raised by the handler is not cancelled.
                if (this.t < 0.5f && this.fadet > 0f)
                {
                    this.fadet -= World.Elapsed;
                }
                this.t += World.Elapsed * LiteScripts.c(240f);
                LiteScripts.c_crew.y = FP.lerp(0f, -8f, Easing.sineInOut(this.t)) + 16f;
                this.cam.Pos = FP.lerp(new Vector2((float)this.w, (float)this.h), new Vector2((float)this.w, (float)this.h + 16f), Easing.sineInOut(this.t));
            }
            /// <summary>
            /// Moves the star to screen centre, hides the crew scene and places c_char 320 pixels
            /// to the left before the card impacts.
            /// </summary>
            public void StartCharacterCards()
            {
                LiteScripts.c_star.x = (float)Game1.HALFWIDTH;
                LiteScripts.c_star.y = (float)Game1.HALFHEIGHT;
                LiteScripts.c_castlebg.visible = (LiteScripts.c_crew.visible = false);
                LiteScripts.c_char.visible = true;
                LiteScripts.c_char.x = -320f;
                this.t = 0f;
                this.fadet = 0f;
                LiteScripts.movecam(0f, 0f);
            }
            /// <summary>
            /// Inserts four 60-frame card events into se, built for i from 3 down to 0; each
            /// CardImpact keeps its own index and offsets, and the third delegate plays the soft
            /// impact sound.
            /// </summary>
            public void QueueCardImpacts()
            {
                int i = 4;
                while (i-- > 0)
                {
                    NowherePatrol.LiteScripts.CutsceneScript.CardImpact s = new NowherePatrol.LiteScripts.CutsceneScript.CardImpact();
                    s.owner = this;
                    s._i = i;
                    // ox alternates by index and oy is 1 only for i 3: i 3 gives ox -1 and oy 1, i
                    // 2 gives ox 1 and oy 0, i 1 gives ox -1 and oy 0, i 0 gives ox 1 and oy 0.
                    s.ox = (i % 2 == 0 ? 1 : -1);
                    s.oy = (i == 3 ? 1 : 0);
                    this.se.AddListBefore(FP.array<SceneEvent>(new SceneEvent[]{
                    Ent.Events.EasyEvent(60,new System.Action(s.StartCard),new System.Action(s.MoveCard),new System.Action(()=>{
                        Sound.impactsoft.Play();
                    }),false)
                }));
                }
            }
            /// <summary>
            /// Resets t for CloseBars while the shake runs.
            /// </summary>
            public void StartClosingShake()
            {
                this.t = 0f;
                // The Z component appears to be the shake length: it is the value Update checks for
                // non-zero.
                Scene.DoShake = new Vector3(3f, 3f, 180f);
            }
            /// <summary>
            /// Per-frame step: vert grows from the starfield value back to 1 with backIn on t.
            /// </summary>
            public void CloseBars()
            {
                this.t += World.Elapsed * LiteScripts.c(180f);
                this.vert = FP.lerp(0.08888889f, 1f, Easing.backIn(this.t));
            }
            /// <summary>
            /// Makes the next Update leave the scene, the same path a skip takes.
            /// </summary>
            public void FinishIntro()
            {
                this.endintro = true;
            }
            /// <summary>
            /// Called each frame: keeps the camera handle and shake in step, handles skipping and
            /// scene exit, and returns to the menus once the credits are done.
            /// </summary>
            public void Update(object o)
            {
                // The camera lock entity is looked up by its name only until it has been found.
                if (this.cament == null)
                {
                    this.cament = (FP.GetEntity("CAM") as Ent.CameraLock);
                }
                // While a shake is running, the camera is re-applied at offset zero each frame.
                if (Scene.DoShake.Z != 0f)
                {
                    LiteScripts.movecam(0f, 0f);
                }
                // Any confirm, pause or escape key skips the sequence, but only when this is not
                // the ending run.
                if (!this.end && (Controls.PressedJump() || Input.pressed(Controls.pause) || Controls.PressedShoot() || Input.pressed(Keys.Escape) || Input.pressed(Keys.Enter)))
                {
                    this.endintro = true;
                }
                if (this.endintro && !this.ended)
                {
                    this.ended = true;
                    Alarm.ClearAll();
                    if (this.intro)
                    {
                        Ent.Global.MenuIndex = Ent.MenuState.start;
                    }
                    // The intro always returns to the menus; otherwise the ending goes to the
                    // credits and any other sequence to the menus.
                    Scene.GotoLevel((this.intro ? "menus" : (this.end ? "credits" : "menus")));
                }
                // After the credits, leaving needs a key press with no pending notifications and
                // no button focused, so a press meant for an open popup does not also leave the
                // scene.
                if (this.end && this.creditsdone && Ent.Global.Notifs.Count == 0 && Ent.Button.Current == null && (Controls.PressedJump() || Input.pressed(Controls.pause) || Controls.PressedShoot() || Input.pressed(Keys.Escape) || Input.pressed(Keys.Enter)))
                {
                    Ent.Global.MenuIndex = Ent.MenuState.start;
                    Scene.GotoLevel("menus");
                }
            }
        }
    }
}
