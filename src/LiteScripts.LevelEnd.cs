using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna;
using NowherePatrol;
using Steamworks;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol {
    public partial class LiteScripts : Script {
        public static void DROWSY(Entity _E) {
            LiteEntity whatsit = _E as LiteEntity;
            whatsit.type = CollideType.reactor;
            whatsit.mask = Engine.masks.Polygon.Square(whatsit.levelWidth, whatsit.levelHeight);

            #region set vars
            Player p = Scene.player;
            Spritemap img = new Spritemap(p.img.texture, 64, 64);
            img.origin = p.img.origin;
            img.offset = p.img.offset;

            Quad trail_q = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48f, 48f, new Vector3(24f, 24f, 0f));
            Image trail_tex = new Image(trail_q.texture, new Rectangle(112, 120, 48, 48));
            trail_tex.centerOrigin();

            // The first quad is created with the texture's full UVs and only narrowed to one 48x48
            // cell here; PixelToUV divides by 256 because the sheet is taken as 256x256.
            trail_q.UVPoints = Engine.graphics.Quad.PixelToUV(new Rectangle(160, 120, 48, 48), 256f, 256f);
            Quad trail_q2 = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48f, 48f, new Vector3(24f, 24f, 0f));
            trail_q2.UVPoints = Engine.graphics.Quad.PixelToUV(new Rectangle(160, 120, 48, 48), 256f, 256f);
            Quad trail_q3 = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48f, 48f, new Vector3(24f, 24f, 0f));
            trail_q3.UVPoints = Engine.graphics.Quad.PixelToUV(new Rectangle(112, 168, 48, 48), 256f, 256f);

            // trail_q is passed twice, so the second quad argument shares the first's cell and
            // trail_q2 is never handed to the trail.
            TrailGraphicEntity trail = new TrailGraphicEntity(p.x, p.y, trail_q, trail_q, trail_q3);
            trail.wormCount = 2;
            trail.stretch = 4;
            trail.mergeQuads = false;
            FP.world.add(trail);
            #endregion set vars

            #region set up
            // Update and Render are left empty, so after setup this entity only takes part through
            // its reactor collision mask.
            whatsit.Update = (object o) => {
            };
            whatsit.layer = -8;
            whatsit.debugDraw = false;

            whatsit.Render = delegate (SpriteBatch T) {
            };
            #endregion set up
        }

        public static void LEVELNODE(Entity _E) {
            LiteEntity whatsit = _E as LiteEntity;
            whatsit.type = CollideType.reactor;
            whatsit.mask = Engine.masks.Polygon.Square(whatsit.levelWidth, whatsit.levelHeight);
            whatsit.debugDraw = false;
            // Render is emptied so a level node draws nothing itself; debugDraw is off as well.
            whatsit.Render = delegate (SpriteBatch T) {
            };
        }

        public static LiteEntity ScriptedTest() {
            LiteEntity whatsit = new LiteEntity();
            // initshit is set when a banner is requested (Proxy(0)); the banner's first draw clears
            // it after hiding the texts.
            bool initshit = false;
            bool dropPlayer = true;

            #region set vars
            SceneEventHandler se = null;
            Image warningstrip0 = new Image(Game1.Request<Texture2D>("graphics/ui/warning_strip_0"));
            Image warningstrip1 = new Image(Game1.Request<Texture2D>("graphics/ui/warning_strip_1"));
            Global.RenderHUD = true;
            float playerY = 0f;

            Player p = Scene.player;
            float LevelAlpha = 0f;
            float SubTitleAlpha = 0f;
            float RectAlpha = 0f;
            float StartAlpha = 0f;
            float NextAlpha = 0f;
            float subtitlepos = Game1.HEIGHT;

            float t = 0;
            float wt = 0;
            float seconds = 0;
            float maxsec = 0;
            #endregion set vars

            #region set up
#if OTHER_ENGINE_API // the schedule, proxy and render below are written against another engine API
            // Proxy returns this node's levelID, and the final scheduled step hands that value to
            // Scene.s.Add.
            whatsit.Proxy = (object E)=> {
                return (E as LiteEntity).levelID;
            };

            whatsit.Update = (object E_) => {
                LiteEntity E = E_ as LiteEntity;
                seconds = FP.seconds;
                if (!initshit) {
                    initshit = true;
                    se = new SceneEventHandler();
                    // maxsec waits longer for higher level ids: levelID 3 gives 4.5 s, and the end
                    // step below is queued at 6.5 s.
                    maxsec = (float)E.levelID + 1.5f;
                    se.schedule.Add(maxsec + 2f, 3, (int readyFor) => {
                        // Global.Bonused is true only when the combo was kept, HP stayed at 1 or
                        // more and no cheat was used.
                        Global.Bonused = !(Global.LostCombo || Global.HP < 1f || Global.HasCheated);
                        if (Global.Bonused) {
                            // Each character owns one unlock bit starting at bit 1: character 0
                            // gives 1 << 1 = 2, character 1 gives 4.
                            int mask = 1 << (1+Global.CharacterIndex);
                            // The bit is saved only the first time, so the notification and the
                            // save are not repeated on later clears.
                            if (!Global.UNLOCKS.HasFlag((Unlocks)mask)) {
                                Global.UNLOCKS |= (Unlocks)mask;
                                Global.unlocknotifs |= (Unlocks)mask;
                                Global.SaveLevel();
                            }
                        }
                        Global.LEVELENDING = true;
                        Global.LastMusic = Global.CurrentMusic;
                        Global.CurrentMusic = "";

                        // Leaderboard uploads only happen while Steam is active; otherwise the
                        // score is simply not sent.
                        if (Steam.active) {
                            LBRecord record = new LBRecord(Global.current, Global.WeaponIndex, Global.CharacterIndex, Global.LevelList[Level.currentdex].Cheevos[(int)Level.currentdiff]);
                            ulong LBID = Global.LevelList[Level.currentdex].GetLeaderBoard((byte)Level.currentdiff, Global.MODIFIER);
                            SteamLeaderboard_t lboard = Steam.Leaderboard(LBID);
                            // A handle of 0 means the board is not loaded yet, so it is requested
                            // and this run's score is not uploaded.
                            if (lboard.m_SteamLeaderboard == 0) {
                                Steam.LeaderboardNeeded(LBID);
                            }
                            else Steam.UploadScore(record.Serialize());
                        }
                    });
                    se.schedule.Add(0f, 0, (int s2) => {
                        Scene.Fade(false, 728, 500000);
                        // A step value of 77 or more holds the schedule on this step instead of
                        // moving on.
                        if (s2 < 77) se.schedule.Advance();
                    });
                    se.schedule.Add(0.45f, 1, (int s2) => {
                        Scene.s.Add(new Unlockpop(Global.LevelList[Level.currentdex]));
                        if (s2 < 77) se.schedule.Advance();
                    });
                    se.schedule.Add(2f, 2, (int s2) => { Scene.Fade(true, _Level.Exterminate.unique + 1, 300000); se.schedule.Advance(); });
                    se.schedule.Add(1.3f, 0, (int s)=> { if(s < 77) se.schedule.Advance(); });
                    se.schedule.Add(1.6f, 1, (int s)=> { if(s < 77) se.schedule.Advance(); });
                    // The -1 slot holds the step that adds the proxied level to the scene.
                    se.schedule.Add(2f, -1, s => { Scene.s.Add(E.Proxy(E)); });
                    se.schedule.Start();
                }
                warningstrip0.selfUpdate();
                warningstrip1.selfUpdate();
                t += 1f / 60f;
                // Once 4 s have passed beyond maxsec, seconds is held at maxsec and the HUD is
                // hidden.
                if (maxsec + 4f <= seconds) {
                    seconds = maxsec;
                    if(Global.RenderHUD) Global.RenderHUD = false;
                    // This check is always true because seconds was just set to maxsec, so t and
                    // wt are reset every frame from then on.
                    if (Math.Abs(seconds - maxsec) < Game1.deltaTime) {
                        t = 0f;
                        wt = 0f;
                    }
                }
                // Holding a direction after a lost combo sets force on the schedule.
                se.schedule.force = (p.right || p.left || p.up || p.down) && Global.LostCombo;
                // The update callback advances the schedule each time it is called.
                se.schedule.update(delegate () {
                    se.schedule.Advance();
                });
            };

            whatsit.Render = delegate (SpriteBatch T) {
                // Both strips start each frame invisible and only the stage windows below set
                // their alpha back to 1.
                warningstrip0.alpha = 0f;
                warningstrip1.alpha = 0;
                float flash = 0f;
                float value = Level.currentdex;
                Texture2D fade = Game1.Request<Texture2D>("graphics/scene/storybg");
                Rectangle r = new Rectangle();
                if (t < 0.75f) { //LEVELNAME
                    // Each stage title is a 320x180 cell in the storybg sheet, with a 2 px gap per
                    // index plus a 1 px border: index 2 starts at x = 645.
                    r = new Rectangle((int)(value * 320f) + 1 + 2 * ((int)value), 1, 320, 180);
                    // The title fades in over the first second but is drawn only while t < 0.75,
                    // so it reaches at most 0.75 alpha.
                    LevelAlpha = Math.Min(t / 1f, 1f);
                    "stage".text(fade, r, new Vector2(default(Vector2).X, Game1.HEIGHT - (90 + 90 / 2) - 36), Color.White * LevelAlpha, 0, new Vector2(2f, 2f));
                    (value + 1f).text(fade, r, new Vector2(default(Vector2).X + 96f, 288f), Color.White * LevelAlpha, 0, new Vector2(3f, 3f));
                    warningstrip1.alpha = 1;
                    warningstrip1.position = new Vector3(94 / 2f, Game1.HEIGHT - 120 / 2f, 0f);
                }
                if (1.25f <= t && t < 2f) { //SUBTITLE
                    SubTitleAlpha = Math.Min(t / 1.5f, 1f);
                    // Damp moves the subtitle toward its resting height at a fixed 1/60 s step, so
                    // the speed depends on frame rate, not on real elapsed time.
                    subtitlepos = Engine.math.Damp(subtitlepos, Game1.HEIGHT - (90 + 90 / 2) - 75, 4, 1f / 60f);
                    // The subtitle appears only after it has risen above this line, so the first
                    // frames of the slide are hidden.
                    if (subtitlepos < (Game1.HEIGHT - (90 + 90 / 2) - 32 + (24/2))) {
                        infinite(Global.LevelList[(int)Level.currentdex].subtitle, Game1.Calibri, new Vector2(320 / 2f, subtitlepos));
                    }
                }
                if (1.5f <= t && t < 1.75f) { //RECTS
                    RectAlpha = Math.Min(t / 1.75f, 1f);
                    // With t between 1.5 and 1.75, 2*(t - t/1.5) runs from 1.0 to about 1.17; the
                    // lerp amount is above 1 for this whole window.
                    default(Vector2).box(new Vector2(320f, 80f), Color.Lerp(Color.Red, Color.White, 2f * (t - t / 1.5f)), new Vector2(0, 47), 0, 320, 480);
                    default(Vector2).box(new Vector2(320f, 80f), Color.Red, new Vector2(0, 164), 0, 320, 480);
                    default(Vector2).box(new Vector2(320f, 38f), Color.White, new Vector2(0, 41), 0, 320, 480);
                    default(Vector2).box(new Vector2(320f, 38f), Color.White, new Vector2(0, 158), 0, 320, 480);
                }
                if (1.75f <= t && t < 1.875f) { //FLASH
                    // The flash strength comes from Level.maxTime, not from t's own window, so it
                    // changes with that level value.
                    flash = (float)Math.Sin((Math.PI / 2) * ((t - Level.maxTime) / Level.maxTime));
                    default(Vector2).box(new Vector2(320f, 80f), Color.White * flash, new Vector2(0, 47), 0, 320, 180);
                    default(Vector2).box(new Vector2(320f, 80f), Color.White * flash, new Vector2(0, 164), 0, 320, 180);
                    default(Vector2).box(new Vector2(320f, 38f), Color.White * flash, new Vector2(0, 41), 0, 320, 180);
                    default(Vector2).box(new Vector2(320f, 38f), Color.White * flash, new Vector2(0, 158), 0, 320, 180);
                }
                if (1.875f <= t && t < 2f) { //FLASH2
                    flash = (float)Math.Sin(((Math.PI / 2) * ((t - 1.75f) / ((Level.maxTime+0.5f) - 1.75f))) * ((Level.maxTime + 0.25f) / (Level.maxTime + 0.5f)));
                    default(Vector2).box(new Vector2(320f, 80f), Color.White * flash, new Vector2(0, 47), 0, 320, 420);
                    default(Vector2).box(new Vector2(320f, 80f), Color.White * flash, new Vector2(0, 164), 0, 320, 420);
                    default(Vector2).box(new Vector2(320f, 38f), Color.White * flash, new Vector2(0, 41), 0, 320, 420);
                    default(Vector2).box(new Vector2(320f, 38f), Color.White * flash, new Vector2(0, 158), 0, 320, 420);
                }
                if (1.9f <= t) { //START
                    // GO! starts fully visible at 1.9 s and fades toward zero as t reaches
                    // Level.maxTime + 0.5.
                    StartAlpha = Math.Min(1f - ((t - 1.9f) / (Level.maxTime + 0.5f - 1.9f)), 1f);
                    "GO!".text(fade, r, new Vector2(320f / 2f, playerY / 2f), Color.White * StartAlpha, 0, new Vector2(2f, 2f));
                }
                if (1.75f <= t && t < 2f) {
                    warningstrip0.alpha = 1;
                    warningstrip0.position = new Vector3(94 / 2f, 120 / 2f, 0f);
                    warningstrip0.angle = 14;
                }
                // The outer test also admits wt != 0, but the inner block still needs t in the
                // 1.75 to 2 window, so only that window draws the warning.
                if ((1.75f <= t && t < 2f) || wt != 0) { // WARNING
                    if (1.75f <= t && t < 2f) {
                        warning(t-1.75f, warningstrip0, 0);
                        warningstrip0.angle -= 5;
                    }
                }
                if (3f <= t && t < 3.25f) {
                    warning2(t - 3f, warningstrip1, 12, -1, 364);
                }
                // Threshold and angle are set again every frame after the stage blocks, so
                // whatever warning2 did to them lasts only one draw.
                warningstrip1.threshold = 1;
                warningstrip1.angle = 344;
                warningstrip1.Render(T);
                warningstrip0.threshold = 1;
                warningstrip0.Render(T);
            };
#endif
            // The banner closure: Proxy(0) shows the stage banner, Proxy(1) ends the level.
            StageBanner state = new StageBanner {
                initshit = initshit, dropPlayer = dropPlayer, se = se, warningstrip0 = warningstrip0,
                warningstrip1 = warningstrip1, playerY = playerY, p = p, LevelAlpha = LevelAlpha,
                SubTitleAlpha = SubTitleAlpha, RectAlpha = RectAlpha, StartAlpha = StartAlpha, NextAlpha = NextAlpha,
                subtitlepos = subtitlepos, t = t, wt = wt, seconds = seconds, maxsec = maxsec
            };
            warningstrip0.shader = warningstrip1.shader = Global.AngRipple;
            whatsit.Proxy = state.HandleProxy;
            whatsit.Update = state.UpdateBanner;
            whatsit.Render = state.RenderBanner;
            #endregion set up

            return whatsit;
        }

        public static LiteEntity LEVELEND() {
            LiteEntity e = new LiteEntity();
            int tally;
            // Achievements are checked before the bonus unlock and tallies below, so they see the
            // flags as the stage ended.
            Game1.cheevohandler.CheckCheevos();
            if (Global.Bonused) {
                // This bit starts at bit 1, as in ScriptedTest, so the same character sets the
                // same bit in the two methods.
                int mask = 1 << (1+Global.CharacterIndex);
                if (!Global.UNLOCKS.HasFlag((Unlocks)mask)) {
                    Global.UNLOCKS |= (Unlocks)(mask);
                    Global.unlocknotifs |= (Unlocks)mask;
                    Global.SaveLevel();
                }
            }
            // tally adds 120 for each bonus met and is capped at 180: a combo timer over 60 plus a
            // perfect clear gives 240, which drops to 180.
            tally = Global.COMBOTIMER > 60 ? 120 : 0;
            // A perfect clear needs an unbroken combo and HP exactly 1.
            if (!Global.LostCombo && Global.HP == 1f) {
                tally += 120;
                EntityScripts.ScoreNotify("[shake]Perfect![/]", 20000000, 2f);
            }
            if (Global.current < Global.Current.BestTime && Global.HP > 0f) {
                tally += 120;
                // The time bonus counts each full 60 ticks under the best time: 180 ticks faster
                // gives 3 × 200000 with Bonused, otherwise 3 × 10000.
                if(Global.Bonused) EntityScripts.ScoreNotify("Low Time x Encore bonus!", 200000 * ((Global.Current.BestTime - Global.current) / 60), 2f);
                else EntityScripts.ScoreNotify("Low Time Bonus!", 10000 * ((Global.Current.BestTime - Global.current) / 60), 2f);
            }
            tally = Math.Min(tally, 180);
            Global.LEVELENDING = true;

            #region vars
            bool initshit = false;
            bool skip = false;
            bool nextlevel = false;
            bool donextlevel = false;
            bool canskip = false;
            bool finalproc = false;
            float LevelAlpha = 0f;
            float SubTitleAlpha = 0f;
            float ResultAlpha = 0f;
            float RectAlpha = 0f;
            float[] ScorePositions = new float[5];
            string[] ScoreTexts = "time,best,score,best,rank".Split(',');
            string[] ScoreValues = new string[5];
            bool drawscores = false;
            float t = 0;
            float _t = 0;
            float startx = 0f;
            float starty = 0f;
            SceneEventHandler se = new SceneEventHandler();
            // The HUD stays on only when at least two bonuses were earned, since one bonus gives
            // tally 120 only with the combo timer, and 60 or less means none.
            if (tally > 60) Global.RenderHUD = true;
            else Global.RenderHUD = false;

            bool lastupdate = false;
            Image bg = new Image(Game1.pixel);
            // Scaling to half the screen diagonal lets the rotated backdrop cover the screen at
            // any angle.
            bg.scale = (float)Math.Sqrt(Game1.WIDTH * Game1.WIDTH + Game1.HEIGHT * Game1.HEIGHT)*0.5f;
            bg.color = Color.Black;
            bg.UseTarget = true;
            bg.centerOrigin();
            bool confirmed = false;
            // Button.Current is cleared so no button chosen in the stage carries into the results
            // screen.
            Button.Current = null;

            Global.COMBOTIMER = 0;
            // Medal heights start at 180, the bottom of the 180-pixel-tall screen, and damp toward
            // each level's rank values; the results only appear once they have moved below 179.9.
            float[] medaly = {180f, 180f, 180f, 180f};
            string[] ranks = "S+,S,S-,A+,A,A-,B+,B,B-,C+,C,C-".Split(',');
            bool specialend = false;
            bool started = false;
            Cheevo cheev = Cheevo.NONE;
            if (Global.Bonused) cheev |= Cheevo.Bonus;
            if (!Global.LostCombo) cheev |= Cheevo.Perfect;

            LBRecord lb = LBRecord.Empty();
            LBRecord final = LBRecord.Empty();
            #endregion

#if OTHER_ENGINE_API // the update and render below are written against another engine API
            e.Update = (object E_) => {
                LiteEntity E = E_ as LiteEntity;
                medaly[0] = Engine.math.Damp(medaly[0], (float)Global.LevelList[Level.currentdex].ranks[0], 3, 1f / 60f);
                medaly[1] = Engine.math.Damp(medaly[1], (float)Global.LevelList[Level.currentdex].ranks[1], 3, 1f / 60f);
                medaly[2] = Engine.math.Damp(medaly[2], (float)Global.LevelList[Level.currentdex].ranks[2], 3, 1f / 60f);
                medaly[3] = Engine.math.Damp(medaly[3], (float)Global.LevelList[Level.currentdex].ranks[3], 3, 1f / 60f);
                // force follows confirmed each frame, and the branches below may force it on
                // again.
                se.schedule.force = (confirmed);
                if (confirmed) {
                    // The special end builds a fresh schedule that steps the stamp through
                    // characters 0 to 4 and then leaves for level select.
                    if (started && specialend) {
                        se.schedule.force = true;
                        final = LBRecord.Empty();
                        final.rank = (TierRank)0;
                        // The score is 200000 per full 60 ticks of time and raw_score is the time
                        // in ticks times 60; both are unsigned, so time is assumed to be positive.
                        final.score = (uint)200000 * (uint)(Global.current / 60);
                        final.raw_score = (uint)Global.current * 60;
                        final.character = 0;
                        final.cheevos = Cheevo.NONE;
                        final.weapon = TierRank.A;
                        se.schedule.Add(-1.5f, 3, (int s2) => {
                            final = LBRecord.Empty();
                            final.rank = (TierRank)0;
                            final.score = (uint)200000 * (uint)(Global.current / 60);
                            final.raw_score = (uint)Global.current * 60;
                            final.character = 1;
                            final.cheevos = Cheevo.Bonus;
                            final.weapon = TierRank.A;
                        });
                        se.schedule.Add(-1.0f, 4, (int s2) => {
                            final = LBRecord.Empty();
                            final.rank = (TierRank)0;
                            final.score = (uint)200000 * (uint)(Global.current / 60);
                            final.raw_score = (uint)Global.current * 60;
                            final.character = 2;
                            final.cheevos = Cheevo.Bonus | Cheevo.Perfect;
                            final.weapon = TierRank.B;
                        });
                        se.schedule.Add(-0.5f, 5, (int s2) => {
                            final = LBRecord.Empty();
                            final.rank = (TierRank)0;
                            final.score = (uint)200000 * (uint)(Global.current / 60);
                            final.raw_score = (uint)Global.current * 60;
                            final.character = 3;
                            final.cheevos = Cheevo.Bonus | Cheevo.Perfect;
                            final.weapon = TierRank.S;
                        });
                        se.schedule.Add(0f, -1, (int s2) => {
                            final = LBRecord.Empty();
                            final.rank = (TierRank)0;
                            final.score = (uint)200000 * (uint)(Global.current / 60);
                            final.raw_score = (uint)Global.current * 60;
                            final.character = 4;
                            final.cheevos = Cheevo.Bonus | Cheevo.Perfect;
                            final.weapon = 0;
                            Global.NextScene = new LEVELSELECT();
                            Global.NextScene.exit();
                            Scene.KILL();
                        });
                        se.schedule.Start();
                        // Returning here skips the normal start logic on this frame.
                        return;
                    }
                    if (started && !specialend) {
                        se.schedule.force = true;
                        skip = true;
                        started = false;
                        // The lighting master is killed when there is one, and the field takes
                        // what Kill returns.
                        Scene.s.lightingmaster = Scene.s.lightingmaster == null ? null : Scene.s.lightingmaster.Kill();
                    }
                }
                // This runs once per confirmation because started stays set until a later skip
                // clears it.
                if (confirmed && !started) {
                    started = true;
                    t = 0;
                    // Custom levels have no next-scene menu set here.
                    if (Global.LevelList[Global.SelectedLevel].url != Global.CustomLevelPath) {
                        Global.NextScene = Level.menu(new _Level.Intro(), () => { return new LEVELSELECT(); });
                    }
                    Global.current = 0;
                    Global.RenderHUD = true;

                    // Only the first play of a level at a difficulty is saved and gets the played
                    // counter and sound.
                    if (!Global.HasPlayed[Level.currentdex, (int)Level.currentdiff]) {
                        Global.HasPlayed[Level.currentdex, (int)Level.currentdiff] = true;
                        Global.SaveLevel();
                        int audo = Global.LevelList[Level.currentdex].AppendCounter("Played");
                        if (audo >= 0) {
                            se.schedule.Add(0f, -1, (int s2) => {
                                FP.console.log(Global.LevelList[Level.currentdex].name + " played on " + Level.currentdiff.ToString());
                            });
                            se.schedule.Add(0.25f, 0, (int s2) => {
                                AudioSource a = new AudioSource(Global.LevelList[Level.currentdex].audiopath + "/Played");
                                bool played = false;
                                float wt = 1.75f;
                                // The cutoff is a quarter of one sample period before wt.
                                float cutoff = wt - (1f / a.sampling_frequency) / 4f;
                                se.schedule.Update(delegate () {
                                    if (!played) {
                                        played = true;
                                        a.PlayLoop();
                                    }
                                    t += 1f / 60f;
                                    // Assigning wt inside the test moves the wait to cutoff + 1,
                                    // just under 2.75 s, so the step ends even if the sound never
                                    // reports done.
                                    if ((t >= wt && a.IsDone()) || (t >= (wt = cutoff + 1f))) {
                                        se.schedule.Advance();
                                        Global.LastMusic = Global.CurrentMusic;
                                        Global.CurrentMusic = "";
                                    }
                                }, 2);
                            });
                        }
                        se.schedule.Add(0.875f, 1, (int s2) => {
                            Scene.Fade(false, 728, 500000);
                            if (s2 < 77) se.schedule.Advance();
                        });
                        se.schedule.Add(1.335f, 2, (int s2) => {
                            Scene.s.Add(new Unlockpop(Global.LevelList[Level.currentdex]));
                            if (s2 < 77) se.schedule.Advance();
                        });
                        se.schedule.Add(2.885f, 3, (int s2) => { Scene.Fade(true, _Level.Exterminate.unique + 1, 300000); if (s2 < 77) se.schedule.Advance(); });
                    }
                    else {
                        se.schedule.Add(0f, 0, (int s2) => {
                            Scene.Fade(false, 728, 500000);
                            if (s2 < 77) se.schedule.Advance();
                        });
                        se.schedule.Add(1.33f, 1, (int s2) => {
                            Scene.s.Add(new Unlockpop(Global.LevelList[Level.currentdex]));
                            if (s2 < 77) se.schedule.Advance();
                        });
                        se.schedule.Add(2.885f, 2, (int s2) => { Scene.Fade(true, _Level.Exterminate.unique + 1, 300000); if (s2 < 77) se.schedule.Advance(); });
                    }

                }
                if (skip && !donextlevel && !lastupdate) {
                    int counter = 0;
                    // mod moves the skip schedule by the gap between the results clock _t and t,
                    // so the offsets stay lined up with the results already shown.
                    float mod = _t - t;
                    se.schedule.Add(0f + mod, counter++, (int s2) => {
                        specialend = true;
                        // Without NYTE the skip fades and moves on; with it the stamp runs through
                        // characters 0 to 4 at 1/30 s apart and then goes to SDM.
                        if (!Global.NYTE) {
                            Scene.Fade(false, 728, 500000);
                            se.schedule.Advance();
                        } else {
                            final = LBRecord.Empty();
                            final.rank = (TierRank)0;
                            final.score = (uint)200000 * (uint)(Global.current/60);
                            final.raw_score = (uint)Global.current*60;
                            final.character = 0;
                            final.cheevos = Cheevo.NONE;
                            final.weapon = TierRank.A;
                            // Each stage is queued from inside the one before, so stamps are
                            // strictly ordered; counter is shared and keeps rising through the
                            // nested adds.
                            se.schedule.Add((1.0f) / 30f, counter++, (int s3) => {
                                final = LBRecord.Empty();
                                final.rank = (TierRank)0;
                                final.score = (uint)200000 * (uint)(Global.current / 60);
                                final.raw_score = (uint)Global.current * 60;
                                final.character = 1;
                                final.cheevos = Cheevo.Bonus;
                                final.weapon = TierRank.A;
                                se.schedule.Add((1.0f) / 30f, counter++, (int s4) => {
                                    final = LBRecord.Empty();
                                    final.rank = (TierRank)0;
                                    final.score = (uint)200000 * (uint)(Global.current / 60);
                                    final.raw_score = (uint)Global.current * 60;
                                    final.character = 2;
                                    final.cheevos = Cheevo.Bonus | Cheevo.Perfect;
                                    final.weapon = TierRank.B;
                                    se.schedule.Add((1.0f) / 30f, counter++, (int s5) => {
                                        final = LBRecord.Empty();
                                        final.rank = (TierRank)0;
                                        final.score = (uint)200000 * (uint)(Global.current / 60);
                                        final.raw_score = (uint)Global.current * 60;
                                        final.character = 3;
                                        final.cheevos = Cheevo.Bonus | Cheevo.Perfect;
                                        final.weapon = TierRank.S;
                                        se.schedule.Add((0)/30f, counter++, (int s6) => {
                                            final = LBRecord.Empty();
                                            final.rank = (TierRank)0;
                                            final.score = (uint)200000 * (uint)(Global.current / 60);
                                            final.raw_score = (uint)Global.current * 60;
                                            final.character = 4;
                                            final.cheevos = Cheevo.Bonus | Cheevo.Perfect;
                                            final.weapon = 0;
                                            Global.NextScene = new SDM();
                                            Global.NextScene.exit();
                                            Scene.KILL();
                                        });
                                    });
                                });
                            });
                        }
                    });
                    // At 7 s after the skip start the screen turns black and the next-level reset
                    // in Render begins.
                    se.schedule.Add(mod + 7f, counter++, (int s2) => {
                        nextlevel = true;
                        if (s2 < 77) se.schedule.Advance();
                    });
                    se.schedule.Add(mod + 9f, counter++, (int s2) => {
                        // Custom levels end the scene here and skip the replay and transition.
                        if (Global.LevelList[Global.SelectedLevel].url != Global.CustomLevelPath) {
                            if (!Global.HasPlayed[Level.currentdex, (int)Level.currentdiff]) {
                                Global.HasPlayed[Level.currentdex, (int)Level.currentdiff] = true;
                                Global.SaveLevel();
                                int audo = Global.LevelList[Level.currentdex].IncrementCounter("Played");
                                if (audo >= 0) {
                                    AudioSource a = new AudioSource(Global.LevelList[Level.currentdex].audiopath + "/Played");
                                    bool played = false;
                                    a = new AudioSource(Global.LevelList[Level.currentdex].audiopath + "/Played");
                                    played = false;
                                    float wt = 1.75f;
                                    se.schedule.Update(delegate () {
                                        if (!played) {
                                            played = true;
                                            a.PlayLoop();
                                        }
                                        t += 1f / 60f;
                                        // The step ends once the sound finishes after 1.75 s, or
                                        // early when the music state shows other music has
                                        // started.
                                        if ((t >= wt && a.IsDone()) || (Global.LastMusic == null && (Global.CurrentMusic != null || a.wasPlaying))) { se.schedule.Advance(); }
                                    }, 2);
                                    se.schedule.Add(0f, -1, (int s3) => { FP.console.log("Played"); });
                                    se.schedule.Add(0f, 0, (int s3) => {
                                        Level.scripted = 0;
                                        Global.LastMusic = Global.CurrentMusic;
                                        Global.CurrentMusic = null;
                                    });
                                    se.schedule.Add(1f, 1, (int s3) => {
                                        Scene.Fade(false, 728, 500000);
                                        Global.LastMusic = Global.CurrentMusic;
                                        Global.CurrentMusic = "";
                                        if (s3 < 77) se.schedule.Advance();
                                    });
                                    se.schedule.Add(1.335f, 2, (int s3) => {
                                        Scene.s.Add(new Unlockpop(Global.LevelList[Level.currentdex]));
                                        if (s3 < 77) se.schedule.Advance();
                                    });
                                    se.schedule.Add(2.885f, 3, (int s3) => { Scene.Fade(true, 728, 100000); if (s3 < 77) se.schedule.Advance(); });
                                } else {
                                    se.schedule.Add(0f, 0, (int s3) => {
                                        Scene.Fade(false, 728, 500000);
                                        if (s3 < 77) se.schedule.Advance();
                                    });
                                    se.schedule.Add(1.33f, 1, (int s3) => {
                                        Scene.s.Add(new Unlockpop(Global.LevelList[Level.currentdex]));
                                        if (s3 < 77) se.schedule.Advance();
                                    });
                                    se.schedule.Add(2.885f, 2, (int s3) => { Scene.Fade(true, 728, 100000); if (s3 < 77) se.schedule.Advance(); });
                                }
                            } else {
                                se.schedule.Add(0f, 0, (int s3) => {
                                    Scene.Fade(false, 728, 500000);
                                    if (s3 < 77) se.schedule.Advance();
                                });
                                se.schedule.Add(1.66f, 1, (int s3) => {
                                    Scene.s.Add(new Unlockpop(Global.LevelList[Level.currentdex]));
                                    if (s3 < 77) se.schedule.Advance();
                                });
                                se.schedule.Add(3.21f, 2, (int s3) => { Scene.Fade(true, 728, 400000); if (s3 < 77) se.schedule.Advance(); });
                            } //PLAY + TRANSITION TO LEVEL
                            se.schedule.Add(4.785f, 4, (int s3) => { Global.IS_PRACTICING = false; finalproc = true; if (s3 < 77) se.schedule.Advance(); });
                            se.schedule.Add(5f, 5, (int s3) => {
                                // A run with cheats replaces the scene instead of resetting and
                                // loading the next level.
                                if (!Global.HasCheated) {
                                    Global.current = 0;
                                    Global.RenderHUD = true;
                                    initshit = false;
                                    Global.LEVELENDING = false;
                                    Global.HP = 1f;
                                    Global.REDYELLOW = 0;
                                    Global.Level_Crash = null;
                                    Global.Level_Continue = null;
                                    Game1.Entity_Refresh();
                                    Level b = Level.menu(new _Level.Intro(), () => { return new LEVELSELECT(); });
                                    Scene.s.Add(b);
                                }
                                else {
                                    Scene.Replace(7);
                                }
                                if (s3 < 77) se.schedule.Advance();
                            });
                        } else Scene.KILL();
                    });
                    se.schedule.Start();
                    // lastupdate stops this schedule from being queued again on later frames.
                    lastupdate = true;
                }
            };

            e.Render = delegate (SpriteBatch T) {
                bg.selfUpdate();
                if (nextlevel) {
                    default(Vector2).box(new Vector2(320, 180), Color.Black, new Vector2(), 0, Game1.WIDTH, Game1.HEIGHT);
                }
                if (initshit) {
                    if (skip) {
                        Level.sync = "loadScore";
                        bg.texture = Game1.targetter.target;
                        // The captured frame fades out across 2.4 s: 3 / 1.25 = 2.4.
                        bg.color = (Color.White * (1f - ((t * 1.25f) / 3f)));
                        bg.position = new Vector3(160, 90, 0);
                        bg.angle = Game1.targetAngle;
                        bg.scale = (320/4)-1;
                        bg.filtered = false;
                        bg.selfUpdate();
                        bg.Render(T);
                        Level.StoryRenderer(e, T);
                        // _t is the results clock; it moves 1/60 per drawn frame only while skip
                        // is on.
                        if (_t >= 0.75f) {
                            ResultAlpha = Math.Min(_t / 0.75f, 1f);
                            "RESULT".text(Level.sync, Game1.Calibri1, new Vector2(8, 44), Color.White * ResultAlpha, 0f, Vector2.One, true, true, false, Global.WeaponIndex != Global.LevelList[Level.currentdex].tablePrecedByte ? _t < 2.25f ? (_t / 2.25f) * Level.perfstr : Level.perfstr : Level.perfstr);
                            if (Global.Cheevos[Level.currentdex, (int)Level.difficulty] != 0) {
                                for (int i = 0; i < 5; i++) {
                                    // Only the achievements this level defines at the current
                                    // difficulty are drawn, in rows of three.
                                    if (!Global.LevelList[Level.currentdex].Cheevos[(int)Level.difficulty].HasFlag((Cheevo)(1 << i))) continue;
                                    infinite(((Cheevo)(1 << i)).ToString(), Level.sync, Game1.Calibri2, new Vector2(76 + ((i%3)*40), 152 + ((i/3)*32)), ResultAlpha);
                                }
                            }
                        }
                        if (2.25f <= _t && _t < 3f) { //RECTS
                            RectAlpha = Math.Min(_t / 1.5f, 1f);
                            default(Vector2).box(new Vector2(320f, 25f), Color.Black * RectAlpha, new Vector2(0, 28), 0, 320, 480);
                            default(Vector2).box(new Vector2(320f, 25f), Color.White * SubTitleAlpha, new Vector2(0, 145), 0, 320, 480);
                            default(Vector2).box(new Vector2(0f, 26f), Color.Black, 5, new Vector2(5, 30), 0, 320, 480);
                            default(Vector2).box(new Vector2(0f, 26f), Color.Black, 5, new Vector2(320-10, 30), 0, 320, 480);
                            default(Vector2).box(new Vector2(0f, 24f), Color.White, 5, new Vector2(6, 29), 0, 320, 480);
                            default(Vector2).box(new Vector2(0f, 24f), Color.White, 5, new Vector2(320 - 10, 29), 0, 320, 480);
                            default(Vector2).box(new Vector2(0f, 21f), Color.Black, 5, new Vector2(320-65, 32+24), 0, 320, 480);
                            default(Vector2).box(new Vector2(0f, 19f), Color.White, 5, new Vector2(320 - 64, 33 + 24), 0, 320, 480);
                        }
                        if (3.25f <= _t && _t < 3.5f) { //FLASH
                            // This flash begins at half strength at 3.25 s and reaches full at 3.5
                            // s.
                            default(Vector2).box(new Vector2(320, 180), Color.White * (float)Math.Sin((Math.PI / 2) * (((_t - 3f)/0.5f) * ((0.5f) / (0.5f)))), new Vector2(), 0, 320, 180);
                        }
                        _t += 1f/60f;
                        // Level.sync is set around each group of text so it is drawn under that
                        // key and then cleared.
                        if (_t >= 3.5f && medaly[0] < 179.9f) {
                            Level.sync = "newSCORE";
                            "SCORE".text(Level.sync, Game1.Calibri1, new Vector2(80f, 101), Color.White, 0f, Vector2.One, false, false, false);
                            ("No. " + Level.perfstr).text(Level.sync, Game1.Uranus2x4Upper, new Vector2(80f, 118), Color.White);
                            switch (Level.perfstr) {
                                case 0: "GOT!!".text(Level.sync, Game1.Calibri2, new Vector2(80f, 154), Color.White,0f, Vector2.One,false,false,true); break;
                                default: infinite("RANKED", Level.sync, Game1.Calibri2, new Vector2(82, 158), 1f); break;
                            }
                            
                            Level.sync = "";
                        }
                        if (_t >= 4.25f && medaly[1] < 179.9f) {
                            Level.sync = "newRANK";
                            "RANK".text(Level.sync, Game1.Calibri1, new Vector2(80f, 101), Color.White);
                            ("No. " + Level.perfstr2).text(Level.sync, Game1.Uranus2x4Upper, new Vector2(80f, 118), Color.White);
                            switch (Level.perfstr2) {
                                case 0:
                                    "GOT!!".text(Level.sync, Game1.Calibri2, new Vector2(82f, 154), Color.White);
                                    break;
                                default:
                                    infinite("RANKED", Level.sync, Game1.Calibri2, new Vector2(82, 158), 1f);
                                    break;
                            }

                            Level.sync = "";
                        }
                        if (drawscores) {
                            score_scripts.handle(ref initshit, Level.sync, ScorePositions, ScoreTexts, ScoreValues, Global.IS_SPECIAL, tally);
                        }
                        // After 35 frames the main results handler draws, and the score rows start
                        // on later frames.
                        if (_t >= 35f / 60f) {
                            main.handle(T, Level.sync);
                            drawscores = true;
                        }
                    } else if (nextlevel) {
                        // Reaching the next level clears the stage-end state and adds a fresh menu
                        // scene.
                        initshit = false;
                        Global.LEVELENDING = false;
                        Global.HP = 1f;
                        Global.REDYELLOW = 0;
                        Global.Level_Crash = null;
                        Global.Level_Continue = null;
                        Game1.Entity_Refresh();
                        Scene.s.Add(Level.menu(new _Level.Intro(), () => { return new LEVELSELECT(); }));
                    }
                }
                // When initshit is false, finalproc covers the whole screen in black.
                if (finalproc && !initshit) {
                    T.Draw(Texture.White.texture, new Microsoft.Xna.Framework.Rectangle(0, 0, 320, 180), null, Color.Black, 0f, new Vector2(), SpriteEffects.None, 0f);
                }
                if (specialend) {
                    _common.STAMP(final, T);
                }
                cutscene_draw(T);
            };
#endif
            // The results closure: LevelResults draws the results and writes the records, its update runs
            // the confirm, badge, win and overwrite menus.
            LevelResults state = new LevelResults {
                e = e, tally = tally, initshit = initshit, skip = skip, nextlevel = nextlevel, donextlevel = donextlevel,
                canskip = canskip, finalproc = finalproc, LevelAlpha = LevelAlpha, SubTitleAlpha = SubTitleAlpha,
                ResultAlpha = ResultAlpha, RectAlpha = RectAlpha, ScorePositions = ScorePositions, ScoreTexts = ScoreTexts,
                ScoreValues = ScoreValues, drawscores = drawscores, t = t, _t = _t, startx = startx, starty = starty, se = se,
                lastupdate = lastupdate, bg = bg, confirmed = confirmed, medaly = medaly, ranks = ranks,
                specialend = specialend, started = started, cheev = cheev, lb = lb, final = final
            };
            e.Update = state.UpdateResults;
            e.Render = state.RenderResults;

            return e;
        }
    }
}
