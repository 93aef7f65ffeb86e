/*
 * Draws the stage-start banner and drives the end-of-stage results flow. RenderBanner reuses the
 * shared Global.LevelText and Global.ScoreText objects to draw the level name, a black band, two
 * pairs of scrolling, shader-rippled warning strips, and the GET READY! and subtitle lines, with
 * alpha fields set elsewhere controlling the fades. LevelResults.UpdateResults runs once per
 * update: it counts down a tally, finalises totals once, and lets a jump press skip to the final
 * state. After the skip, a further press leads to a badge menu, a leaderboard upload or overwrite
 * prompt, or the win or level-select menu. Flags such as confirmed, lastupdate, donextlevel and
 * specialend carry this progress between calls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using NowherePatrol.Entities;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using Steamworks;

namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        //Introbar Script
        private sealed partial class StageBanner
        {
            // Draws the stage banner. When initshit is set, the next draw hides the level and
            // score text and zeroes the alphas before the opening sequence shows them.
                public void RenderBanner(SpriteBatch T)
                {
                    // Nothing shows until a stage asks for its banner (Proxy(0)).
                    if (se == null) return;
                    // Every position below is offset from the camera's top-left, so the banner
                    // stays fixed on screen while the camera moves.
                    var cam = Game1.cam.UnCentered;
                    if (initshit)
                    {
                        initshit = false;
                        Global.LevelText.color.A = 0;
                        Global.ScoreText.color.A = 0;
                        RectAlpha = LevelAlpha = SubTitleAlpha = 0f;


                    }
                    // Title and Global.LevelText are the same object, so it is drawn twice per
                    // call: first with the level name, then as GET READY!.
                    var SubTitle = Global.ScoreText;
                    var Title = Global.LevelText;

                    // Half the screen width; only the subtitle uses it for centring.
                    var width = Game1.WIDTH/2;
                    var mul = 1f-(seconds/maxsec);
                    // Subtracted from the upper strips and added to the lower ones, so a nonzero
                    // value would spread the pairs apart symmetrically; at 0 they sit at their
                    // base rows.
                    var subpos = 0f;

                    Primitives2D.FillRectangle(T,
                        new Rectangle((int)cam.X,(int)Title.y-4,(int)(Game1.cam.Width/Game1.cam.Zoom), (int)Title.textSize.Y+6),
                        new Color(Color.Black,RectAlpha));
                    Title.visible = true;
                    Global.LevelText.text = Global.Current.Name;
                    // LevelAlpha runs from 0 to 1 and is scaled into the 0–255 byte alpha.
                    Global.LevelText.color.A = (byte)FP.lerp(0f, 255f, LevelAlpha);
                    Global.LevelText.x = cam.X + Game1.WIDTH/2 - Global.LevelText.width/2;
                    Global.LevelText.y = cam.Y + 26f;
                    Global.LevelText.render(T);

                    Title.text = "[size=3]GET READY![/]";
                    // Both strips share one fade: only the alpha byte is copied to warningstrip1,
                    // so its RGB stays as it was.
                    warningstrip0.color = new Color(Color.White, NextAlpha);
                    warningstrip1.color.A = warningstrip0.color.A;
                    // Offsets by 1.5 times GetWidth rather than half of it when centring the
                    // title.
                    Title.x = cam.X + Game1.WIDTH/2 - (Title.GetWidth()*1.5f);
                    Title.y = cam.Y + Game1.HEIGHT/2 - Title.height/2;

                    var w2 = warningstrip0.texture.Width;
                    var mid = 2.5f;


                    // The shader parameters are global state, so each strip draws with whatever
                    // values were set last before its render call.
                    Global.AngRipple.Parameters["dcos"].SetValue(1f);
                    Global.AngRipple.Parameters["dsin"].SetValue(0f);
                    Global.AngRipple.Parameters["rippleamount"].SetValue(0.025f);
                    // Tiles the strip a whole number of times across 320+w2+64 pixels. For
                    // example, w2 = 64 gives floor(448/64) = 7 repeats, so scaleX = 7 and the clip
                    // width is 448.
                    warningstrip0.scaleX = (float)(Math.Floor((320f+w2+64f)/(w2))*w2)/w2;
                    warningstrip0.scaleY = 0.25f;
                    warningstrip0.clippingRect.Width = (int)(w2*warningstrip0.scaleX);
                    // Starts 32 pixels left of the camera, so the extra 64 pixels of width
                    // overhang both edges.
                    warningstrip0.x = cam.X - 32f;
                    warningstrip0.origin.Y = 8f;
                    // With mid = 2.5 the top strip centres on 0.4 of the screen height. For a
                    // 240-pixel-high screen that is y = 96 minus half of warningstrip1's height.
                    warningstrip0.y = cam.Y + Game1.HEIGHT/mid - warningstrip1.height/2 - subpos;
                    // The top and bottom strips get opposite time signs and opposite clip offsets,
                    // so they scroll in opposite directions.
                    Global.AngRipple.Parameters["time"].SetValue(Scene.t*-0.1f);
                    
                    // Moving clippingRect.X by the scene time scrolls the texture under the strip,
                    // one pixel per unit of t.
                    warningstrip0.clippingRect.X = (int)(Scene.t*-1f);
                    warningstrip0.render(T);

                    // The mirrored row: HEIGHT/2.5*1.5 is 0.6 of the height (144 on a 240-high
                    // screen), plus half a strip height.
                    warningstrip0.y = cam.Y + Game1.HEIGHT/mid*(mid-1f) + warningstrip1.height/2 + subpos;

                    Global.AngRipple.Parameters["time"].SetValue(Scene.t*0.1f);
                    warningstrip0.clippingRect.X = (int)(Scene.t*1f);
                    warningstrip0.render(T);

                    Global.AngRipple.Parameters["dcos"].SetValue(1f);
                    Global.AngRipple.Parameters["dsin"].SetValue(0f);
                    // The inner strips ripple less, 0.01 against 0.025 for the outer pair.
                    Global.AngRipple.Parameters["rippleamount"].SetValue(0.01f);
                    Global.AngRipple.Parameters["time"].SetValue(Scene.t*0.1f);

                    w2 = warningstrip1.texture.Width;
                    // Same whole-repeat tiling as the outer strip but without the extra 64 pixels,
                    // and it starts exactly at cam.X.
                    warningstrip1.scaleX = (float)(Math.Floor((320f+w2)/(w2))*w2)/w2;
                    warningstrip1.clippingRect.Width = (int)(w2*warningstrip1.scaleX);
                    warningstrip1.x = cam.X;
                    warningstrip1.y = cam.Y + Game1.HEIGHT/mid - subpos;
                    // Subtracting a negated term works out to width/2 plus t*0.5: a half-width
                    // phase offset scrolling at half the outer speed.
                    warningstrip1.clippingRect.X = warningstrip1.width/2 - (int)(Scene.t*-0.5f);
                    warningstrip1.render(T);

                    // Placed so its bottom edge meets the 0.6 row, mirroring the upper inner
                    // strip, whose top edge sits on the 0.4 row.
                    warningstrip1.y = cam.Y + Game1.HEIGHT/mid*(mid-1f) - warningstrip1.height + subpos;
                    warningstrip1.clippingRect.X = -(int)(Scene.t*0.5f);
                    Global.AngRipple.Parameters["time"].SetValue(Scene.t*-0.1f);
                    warningstrip1.render(T);

                    // GET READY! sits between the stripes, over the black band, with the subtitle under it.
                    Title.render(T);

                    SubTitle.text = "-" + Global.Current.SubTitle + "-";
                    // Colour is reset to white on each call before the alpha is applied, so
                    // earlier tints do not carry over.
                    SubTitle.color = Color.White;
                    SubTitle.color.A = (byte)FP.lerp(0f,255f,SubTitleAlpha);
                    SubTitle.x = cam.X + width - SubTitle.GetWidth()/2;
                    // Hangs below the title's final position; subtitlepos shifts it further.
                    SubTitle.y = Title.y + Title.height - SubTitle.height/2 + 2f + subtitlepos;
                    SubTitle.render(T);
                }


        }

        //End script
        private sealed partial class LevelResults
        {
            /// <summary>
            /// Frames left in the score tally. It counts down once per update and drops to -1 at
            /// finalisation, after which neither branch at 163 runs again.
            /// </summary>
            public int tally = 60;
            public LiteEntity e;
            public bool initshit = false, skip = false, nextlevel = false, donextlevel = false, canskip = false, finalproc = false;
            public bool confirmed = false, lastupdate = false, specialend = false, started = false;
            public float LevelAlpha = 0, SubTitleAlpha = 0, ResultAlpha = 0, RectAlpha = 0,
                t = 0,
                _t = 0,
                startx, starty;
            public LBRecord lb;

            /// <summary>
            /// Zeroed by the skip at 290, which snaps the results display to its finished layout.
            /// </summary>
            public float[] ScorePositions = new float[6];
            public float[] medaly = new float[4];
            public string[] ScoreTexts = new[] {
                "TIME",
                "TOTAL",
                "",
                "",
                "",
                "---------------",
                ""
            };
            /// <summary>
            /// Built at construction from Global.Current, so it holds the time and score at that
            /// moment; slots 1 and 3 are rewritten with a trailing "!" once confirmed.
            /// </summary>
            public string[] ScoreValues = new string[] {
                LevelRecord.TimeString(Global.Current.Time),
                "",
                "SCORE",
                Global.addZero(9, Global.Current.Score),
                ""
            };
            public bool drawscores = false;
            public SceneEventHandler se;
            public void UpdateResults(object o)
                    {
                        // Fade-out used after the final boss: each alpha is eased toward 0 by
                        // factor t, and the entity is removed once t reaches 1. After a failed
                        // encore no PREMURKY cut-in leaves the room, so the results do.
                        if (specialend) {
                            ResultAlpha = FP.lerp(ResultAlpha, 0f, t);
                            SubTitleAlpha = FP.lerp(SubTitleAlpha, 0f, t);
                            RectAlpha = FP.lerp(RectAlpha, 0f, t);
                            LevelAlpha = FP.lerp(LevelAlpha, 0f, t);
                            if (t < 1f)
                                t += World.Elapsed;
                            else {
                                FP.world.remove(e);
                                if (FP.GetEntity("PREMURKY") == null) EntityScripts.LeaveBoss5();
                            }
                        }
                        // One-time finalisation: it waits until the tally has run out, the pending
                        // score has drained and no notifications are queued. Endurance mode then
                        // adds this stage's values to its running totals.
                        if (!initshit && tally == 0 && Global.PRESCORE == 0 && Global.notifqueue.Count == 0)
                        {
                            initshit = true;

                            if (Global.Mode == GameMode.Endurance) {
                                Global.endurancecurrent    += Global.current;
                                Global.endurancescore      += Global.SCORE;
                            }
                            
                            tally--;
                            Global.COMBOTIMER = 0;
                        }
                        else if (tally > 0)
                            tally--;

                        // The skip's nextlevel is promoted to donextlevel only while initshit is
                        // still false.
                        if (!initshit && nextlevel) {
                            nextlevel = false;
                            donextlevel = true;
                        }

                        _t++;
                        // Runs once after confirmation, once no menu button is open.
                        if (!lastupdate && confirmed && Button.Current == null) {
                            lastupdate = true;

                            ScoreValues[1] = LevelRecord.TimeString(Global.Current.Time) + "!";
                            ScoreValues[3] = Global.addZero(9, Global.Current.Score) + "!";

                        }
                        if (_t >= 15f && donextlevel && Controls.PressedJump()) {
                            if (Button.Current == null || Button.Current.label != "badge") { //Prevents menu skipping
                                Sound.menuselect.Play();
                                var cur = Global.Current;
                                var cc = Global.CheevCheck;
                                // True only when all four clauses hold. For example, BestTime == 0
                                // satisfies the time clause whatever cc.time is. If any clause
                                // fails, or unlocks are pending, the badge menu opens instead.
                                bool condition = (cc.time > cur.BestTime || cc.CheevoTime || cur.BestTime == 0)
                                        && (Global.SCORE < cur.BestScore || cc.CheevoScore || cur.BestScore == 0)
                                        && (!Global.Bonused || cc.CheevoBonus) && (Global.LostCombo || cc.CheevoCombo)
                                    ;
                                if (!condition 
                                    || Global.unlocknotifs != Unlocks.NONE) {
                                    if (Button.Current == null) {
                                        var le = new LiteEntity();
                                        Global.MenuIndex = MenuState.badge;
                                        le.label = "MENU";
                                        FP.world.add(le);
                                    }
                                }
                                else {
                                    // Always with Steam running: queue this record, plus the
                                    // endurance total on level index 11, then start the upload.
                                    // Always without Steam falls to the next branch and just
                                    // confirms.
                                    if (Global.SaveSetting == Lbsend.Always && Game1.isSteamRunning) {

                                        Game1.cheevohandler.uploadqueue.Enqueue(lb);
                                        if (Global.CurrentLevelIndex == 11 && Global.Mode == GameMode.Endurance)
                                            Game1.cheevohandler.uploadqueue.Enqueue(Global.totaltemp);

                                        Game1.cheevohandler.uploadentry();
                                        confirmed = true;
                                        lastupdate = true;
                                    }
                                    else if (Global.SaveSetting != Lbsend.Ask) {
                                        confirmed = true;
                                        lastupdate = true;
                                    }
                                    else {
                                        if (Game1.isSteamRunning) {

                                            // Ask with Steam leaves confirmed false, so the branch
                                            // at 277 opens the overwrite prompt.
                                            lastupdate = false;//enter choose
                                        }
                                        else {
                                            confirmed = true;
                                            lastupdate = true;
                                        }
                                    }

                                    // Clearing donextlevel makes this exit run only once.
                                    if (confirmed && Button.Current == null && !finalproc) {
                                        donextlevel = false;
                                        if (Global.Mode == GameMode.LevelSelect) {
                                            var le = new LiteEntity();
                                            Global.MenuIndex = MenuState.win;
                                            le.label = "MENU";
                                            // Button.Current is read two frames later, not at
                                            // once. In the boss 5 room, leaving that menu starts
                                            // the specialend fade.
                                            Alarm.addFromFrames(() => {
                                                if (Scene.LevelRoomName == "boss 5")
                                                {
                                                    Button.Current.OnLeave = () =>
                                                    {
                                                        specialend = true;
                                                        t = 0f;
                                                    };
                                                }
                                            }, 2);
                                            FP.world.add(le);
                                        }
                                        else if (lb.GetRank(Global.CurrentLevelIndex)
                                            < 0f) {
                                            var le = new LiteEntity();
                                            Global.MenuIndex = MenuState.win;
                                            le.label = "MENU";
                                            FP.world.add(le);
                                            Alarm.addFromFrames(() => {
                                                if (Scene.LevelRoomName == "boss 5") {
                                                    Button.Current.OnLeave = () => {
                                                        specialend = true;
                                                        t = 0f;
                                                    };
                                                }
                                            }, 2);

                                        } else {
                                            if (Scene.LevelRoomName != "boss 5") {
                                                Global.MenuIndex = MenuState.levelselect;
                                                Scene.GotoLevel("menus");
                                            } else {
                                                // Boss 5 skips the level-select jump and fades out
                                                // in place.
                                                t = 0f; specialend = true;
                                            }
                                        }
                                    }
                                    else if (!confirmed) {
                                        // Opens the overwrite menu. Setting confirmed lets the
                                        // next pass take the exit at 235 once that menu is gone.
                                        confirmed = true;
                                        var le = new LiteEntity();
                                        Global.MenuIndex = MenuState.overwrite;
                                        le.label = "MENU";
                                        FP.world.add(le);


                                    }
                                }
                            }
                        }

                        // A skip needs the results to have started and canskip to be set, and it
                        // is refused while a next-level step is pending.
                        if (started && Controls.PressedJump() && !nextlevel && !skip && canskip && !donextlevel) {
                            Sound.menuselect.Play();

                            canskip = false;
                            skip = true;
                            se.Stop();

                            _t = 0f;
                            nextlevel = true;
                            // The post-decrement loop visits i = 4 down to 0, so
                            // ScorePositions[0..4] are zeroed while [5] is left unchanged;
                            // medaly[0..3] are zeroed through the i <= 3 test.
                            int i = 5;
                            while (i-- > 0) {
                                ScorePositions[i] = 0;
                                if (i <= 3)
                                    medaly[i] = 0;
                            }
                            Global.LevelText.color.A = 255;
                            Global.ScoreText.color.A = 255;

                            ResultAlpha = RectAlpha = SubTitleAlpha = LevelAlpha = 1f;
                            drawscores = true;
                            // Player control stays disabled from here; only the menu path above
                            // reacts to further jump presses.
                            Global.ENABLE = ControlState.disabled;
                        }
            }
        }
    }
}
