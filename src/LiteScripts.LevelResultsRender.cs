/*
 * Plays the end-of-level results sequence and draws the results screen. The first call made while
 * the player is grounded, hovering or dead records the run, updates totals and achievements,
 * saves, and queues a chain of steps on se. Those steps squash and stretch the player, fade in the
 * panel, title, subtitle and header, slide in five score rows and drop in the earned medals. They
 * only change shared fields such as the alphas, ScorePositions, medaly, drawscores, t and
 * startx/starty. Each call, the first included, draws from those fields, and the last step sets
 * donextlevel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNeverInstantiated.Global
    public partial class LiteScripts : Script
    {
        private sealed partial class LevelResults
        {
            public void RenderResults(SpriteBatch T)
            {
                #region START

                // initshit lets this block run once, and only after the player has landed, is
                // hovering or has died.
                if (initshit && (Scene.player.onGround || Scene.player.hover || Scene.player.death))
                {
                    Console.WriteLine("Biptch.");
                    var i = 5;
                    while (i-- > 0) ScorePositions[i] = Game1.cam.UnCentered.Y + Game1.HEIGHT;
                    initshit = false;


                    // Both strings are fixed here, before any step runs, so the record updates
                    // made later do not change what the screen shows.
                    String CURRENTTIME = LevelRecord.TimeString(Global.current),
                        BESTTIME = LevelRecord.TimeString(Global.Current.Time);

                    // The text starts invisible and the fade steps raise the alphas from 0.
                    Global.LevelText.color.A = 0;
                    Global.ScoreText.color.A = 0;

                    LevelAlpha = SubTitleAlpha = 0;

                    Game1.cam.state = CameraState.Cutscene;

                    // s sets both the length of the stretch step (60 / s = 4) and its rate (t
                    // grows by s per unit of World.Elapsed), so changing s keeps the two in step.
                    var s = 15;
                    var p = Scene.player;
                    // se runs these steps in the order listed; the second lambda of a step
                    // advances t by elapsed time, so it runs repeatedly while the step lasts, and
                    // every step shares the field t as its progress.
                    se.AddList(
                        Events.ToggleControls(ControlState.disabled),
                        Events.EasyEvent(1, () =>
                            {
                                started = true;
                                var l = Global.Current;
                                l.wins++;
                                // blah is a ref alias of the field lb, so assigning it writes lb
                                // itself.
                                ref LBRecord blah = ref lb;
                                // ReSharper disable once PossibleNullReferenceException
                                blah = new LBRecord(Global.CurrentLevelIndex, Global.CharacterIndex, Global.WeaponIndex,
                                    Global.current, Global.SCORE, cheev, "");
                                // Five strings split on commas: current time, best time, score and
                                // best score through Global.addZero(8, ...), each ending in !,
                                // then an entry of ranks at floor(11 * (1 - clamped rank)); a rank
                                // of 1 or more gives index 0, 0 gives 11, 0.5 gives floor(5.5) =
                                // 5.
                                ScoreValues =
                                    $"{CURRENTTIME}!,{BESTTIME}!,{Global.addZero(8, Global.SCORE)}!,{Global.addZero(8, Global.Current.Score)}!,{ranks[(int) Math.Floor(11 * (1 - FP.clamp(lb.GetRank(Global.CurrentLevelIndex), 0, 1)))]}".Split(
                                        ',');
                                // The same record goes to the level's list, the board, the level's
                                // temp slot and Global.temp.
                                Global.Current.Record.Add(lb);
                                Global.AppendBoard(lb);
                                Level.temp[Global.CurrentLevelIndex] = lb;
                                Global.temp = lb;
                                // Running totals: an S rank counts at GetRank >= 1, par when the
                                // time does not exceed BestTime, a high score when the score is
                                // not below BestScore.
                                if (lb.GetRank(Global.CurrentLevelIndex) >= 1) Global.TOTALsranks += 1;
                                if (!(lb.time > l.BestTime)) Global.TOTALpar += 1;
                                if (!(lb.score < l.BestScore)) Global.TOTALhiscore += 1;
                                if (lb.cheevos.HasFlag(Cheevo.Bonus)) Global.TOTALbonus += 1;
                                if (lb.cheevos.HasFlag(Cheevo.Perfect)) Global.TOTALperfect += 1;
                                Global.TOTALtime += lb.time;
                                Global.TOTALscore += lb.score;


                                // On level index 11 in Endurance mode, one combined record of all
                                // totals goes to the board as level 0; it earns Bonus or Perfect
                                // only when that total reached 11.
                                if (Global.CurrentLevelIndex == 11 && Global.Mode == GameMode.Endurance)
                                {
                                    var totalcheevos = Cheevo.NONE;
                                    if (Global.TOTALbonus == 11) totalcheevos |= Cheevo.Bonus;
                                    if (Global.TOTALperfect == 11) totalcheevos |= Cheevo.Perfect;

                                    ref LBRecord blap = ref final;
                                    blap = new LBRecord(0, lb.character, lb.weapon,
                                        Global.TOTALtime, Global.TOTALscore, totalcheevos, "");

                                    Global.AppendBoard(final);
                                    Global.totaltemp = final;
                                }

                                // Clearing the second-to-last level of LevelList unlocks Murky
                                // once and raises its notification flag.
                                if (Global.CurrentLevelIndex == Global.LevelList.Length - 2 &&
                                    !Global.MurkyUnlock)
                                {
                                    Global.MurkyUnlock = true;
                                    Global.MurkyUnlockNotif = true;
                                }

                                if (!l.Cheevo.HasFlag(Cheevo.Played)) l.Cheevo |= Cheevo.Played;
                                // CheevCheck gets the flags as read here, before this run's new
                                // ones are stored below.
                                Global.CheevCheck = lb;
                                Global.CheevCheck.cheevos = Global.Current.Cheevo;
                                var acheevs = l.Cheevo;
                                // An achievement is granted only when earned now and not already
                                // held; the score and time ones also need a nonzero best to
                                // compare with. Indexes 0 to 3 map to Score, Time, Bonus and
                                // Perfect, merged into the level's existing flags.
                                var f = new[]
                                {
                                    Global.SCORE >= l.BestScore && !l.CheevoScore && l.BestScore != 0,
                                    Global.current <= l.BestTime && !l.CheevoTime && l.BestTime != 0,
                                    Global.Bonused && !l.CheevoBonus,
                                    !Global.LostCombo && !l.CheevoCombo
                                };
                                for (var x = 0; x < 4; x++)
                                    if (f[x])
                                        switch (x)
                                        {
                                            case 0:
                                                acheevs |= Cheevo.Score;
                                                break;
                                            case 1:
                                                acheevs |= Cheevo.Time;
                                                break;
                                            case 2:
                                                acheevs |= Cheevo.Bonus;
                                                break;
                                            case 3:
                                                acheevs |= Cheevo.Perfect;
                                                break;
                                        }

                                // Stored per character index, so each character keeps its own
                                // flags.
                                Global.Current.Cheevos[Global.CharacterIndex] = acheevs;
                                Global.SaveLevel();
                                Global.SaveLevel();
                                Global.RenderHUD = false;
                            }),
                        Events.EasyEvent(7, () =>
                        {
                            // Squash step: ten paired particle bursts are scheduled at x * 6 / 60
                            // for x = 9 down to 0 (0.9, 0.8 … 0), while t, growing at 8 per unit
                            // of elapsed time, eases the scale toward 1.75 by 0.5 with quintOut.
                            NowherePatrol.Engine.MusicSound.Play(5);
                            t = 0;
                            Global.WhiteFlash = new Vector2(1, 0.33f);
                            // origin and offset Y move 12 together here and move back in the end
                            // action of the settle step, so the two changes must stay paired.
                            p.img.origin.Y += 12;
                            p.img.offset.Y += 12;
                            // Scale is captured so each step lerps from wherever the previous one
                            // left it.
                            startx = Scene.player.img.scaleX;
                            starty = Scene.player.img.scaleY;
                            var x = 10;
                            while (x-- > 0)
                                Alarm.add(new Action(() =>
                                {
                                    Scene.Emit.play(FX.Shrink, FP.array<float>(p.x, p.y, 2f, FP.rand(360),
                                            45),
                                        FX.MedFlashAnim, true);
                                    Scene.Emit.play(FX.Shrink, FP.array<float>(p.x, p.y, 3f, FP.rand(360),
                                            45),
                                        FX.TinyFlashAnim, true);
                                }), x * 6f / 60);
                        }, () =>
                        {
                            t += World.Elapsed * 8;
                            Scene.player.img.scaleX = FP.lerp(startx, 1.75f, Easing.quintOut(t));
                            Scene.player.img.scaleY = FP.lerp(starty, 0.5f, Easing.quintOut(t));
                        }),
                        Events.EasyEvent(60 / s, () =>
                        {
                            t = 0f;
                            startx = Scene.player.img.scaleX;
                            starty = Scene.player.img.scaleY;
                            // Stretch step: the player switches to the victory state and scales
                            // linearly toward 0.75 by 1.5.
                            Scene.player.state = Act.victory;
                        }, () =>
                        {
                            t += World.Elapsed * s;
                            Scene.player.img.scaleX = FP.lerp(startx, 0.75f, t);
                            Scene.player.img.scaleY = FP.lerp(starty, 1.5f, t);
                        }),
                        Events.EasyEvent(7, () =>
                        {
                            // Settle step back to scale 1; its end action sets exactly 1, since t
                            // may stop short of 1.
                            t = 0f;
                            startx = Scene.player.img.scaleX;
                            starty = Scene.player.img.scaleY;
                        }, () =>
                        {
                            t += World.Elapsed * 8;
                            Scene.player.img.scaleX = FP.lerp(startx, 1f, t);
                            Scene.player.img.scaleY = FP.lerp(starty, 1f, t);
                        }, () =>
                        {
                            p.img.scaleX = 1;
                            p.img.scaleY = 1;
                            p.img.origin.Y -= 12;
                            p.img.offset.Y -= 12;
                        }),
                        Events.Wait(45),
                        Events.EasyEvent(60, () =>
                        {
                            // From here the screen can be skipped, and the panel alpha eases in
                            // with circInOut as t grows by elapsed time.
                            canskip = true;
                            Global.RenderHUD = false;
                            t = 0;
                        }, () =>
                        {
                            t += World.Elapsed;
                            RectAlpha = FP.lerp(0, 1, Easing.circInOut(t));
                        }),
                        Events.Wait(30),
                        Events.EasyEvent(30, () => t = 0, () =>
                        {
                            // The level name, subtitle and header fade in one after another, each
                            // at rate 2.
                            t += World.Elapsed * 2;
                            LevelAlpha = FP.lerp(0, 1, Easing.quadIn(t));
                        }),
                        Events.EasyEvent(30, () => t = 0, () =>
                        {
                            t += World.Elapsed * 2;
                            SubTitleAlpha = FP.lerp(0, 1, Easing.quadIn(t));
                        }),
                        Events.EasyEvent(30, () => t = 0, () =>
                        {
                            t += World.Elapsed * 2;
                            ResultAlpha = FP.lerp(0, 1, Easing.quadIn(t));
                        }),
                        Events.Wait(30),
                        Events.ToggleControls(ControlState.enabled));
                    // Row steps are appended after the controls step, so rows slide in with
                    // controls already on. i is declared outside the loop, so each lambda needs
                    // its own copy _i, or all would see the final value 5.
                    for (i = 0; i < 5; i++)
                    {
                        var _i = i;
                        var start = 0f;
                        se.Add(Events.EasyEvent(20, () =>
                        {
                            t = 0;
                            // start is read when the row's step begins, not when it is queued.
                            start = ScorePositions[_i];
                            drawscores = true;
                        }, () =>
                        {
                            t += World.Elapsed * 3;
                            ScorePositions[_i] = FP.lerp(start, 0, Easing.quadOut(t));
                        }));
                        // An extra pause sets the last row apart, matching the extra gap render
                        // gives row 4.
                        if (i == 3) se.Add(Events.Wait(20));
                    }


                    var cur = Global.Current;


                    // A medal drops in for each condition met this run, even when the achievement
                    // was already held; unlike the achievement test, the time check needs a
                    // nonzero current time rather than a nonzero best. The drawing code below uses
                    // the same tests, so animated and drawn badges match.
                    for (i = 0; i < 4; i++)
                    {
                        var cond = false;
                        switch (i)
                        {
                            case 0:
                                cond = Global.SCORE >= cur.BestScore && cur.BestScore != 0;
                                break;
                            case 1:
                                cond = Global.current <= cur.BestTime && Global.current != 0;
                                break;
                            case 2:
                                cond = Global.Bonused;
                                break;
                            case 3:
                                cond = !Global.LostCombo;
                                break;
                        }

                        if (!cond) continue;
                        var _i = i;
                        se.Add(Events.EasyEvent(10, () => t = 0, () =>
                        {
                            t += World.Elapsed * c(10f);
                            // medaly is the badge's vertical offset, eased linearly from 180 to 0.
                            medaly[_i] = FP.lerp(180, 0, t);
                        }));
                    }

                    // The final step flags the move to the next level.
                    se.Add(Events.EasyEvent(1, () => donextlevel = true));

                    se.Start();
                }

                #endregion

                #region RENDER

                var cam = Game1.cam.UnCentered;
                var score = Global.ScoreText;
                var level = Global.LevelText;
                float mid = Game1.WIDTH / 2,
                    rw = 0, rh = 0;
                // Screen centre in world space: the camera's top-left corner plus half the screen
                // rectangle.
                var r = Game1.cam.UnCentered + Game1.RECT / 2;

                // The panel is centred on screen and turns slowly; its colour alpha and the
                // shader's LineAlpha both follow RectAlpha.
                bg.origin.X = .5f;
                bg.origin.Y = .5f;
                bg.x = r.X;
                bg.y = r.Y;
                bg.shader = Global.ScoreRect;
                bg.color.A = (byte) FP.lerp(0, 255, RectAlpha);
                Global.ScoreRect.Parameters["LineAlpha"].SetValue(RectAlpha);
                bg.angle += World.Elapsed * .05f;
                bg.render(T);


                #region LEVEL NAME

                // Level name centred at the top, 26 below the camera edge.
                Global.LevelText.text = Global.Current.Name;
                Global.LevelText.alignment = Align.center;
                Global.LevelText.color.A = (byte) FP.lerp(0, 255, LevelAlpha);
                Global.LevelText.x = cam.X + Game1.WIDTH / 2;
                Global.LevelText.y = cam.Y + 26;
                Global.LevelText.render(T);

                #endregion

                #region LOCATION

                // The subtitle is centred by subtracting half its width and placed under the level
                // name; score is reused for every line, so each sets its own text, colour and
                // position.
                score.text = "-" + Global.Current.SubTitle + "-";
                score.color = Color.White;
                score.color.A = (byte) FP.lerp(0, 255, SubTitleAlpha);
                score.x = cam.X + mid - score.GetWidth() / 2;
                score.y = level.y + level.height - score.height / 2 + 2;
                score.render(T);

                #endregion

                #region RESULT

                // The gray header sits below the subtitle, and y then moves 8 further before the
                // rows.
                score.text = "result";
                score.color = Palette.Gray;
                score.color.A = (byte) FP.lerp(0, 255, ResultAlpha);
                score.x = cam.X + mid - score.GetWidth() / 2;
                score.y += score.height / 1.25f + 2;
                score.render(T);
                score.y += 8;

                // Each row draws a colon centred on screen, its label 88 left of the colon and its
                // value 44 right of it. score.y accumulates, so a row's slide offset also pushes
                // every row below it until the offset reaches 0.
                if (drawscores)
                    for (var i = 0; i < 5; i++)
                    {
                        // Row 4 (the rank) gets an extra line of space.
                        if (i == 4) score.y += score.height;
                        score.text = ":";
                        // Row 2, the current score, is red; rows 1 and 3, the bests, are gray; the
                        // rest are white.
                        score.color = i == 2 ? Palette.Red : i == 1 || i == 3 ? Palette.Gray : Color.White;
                        score.color.A = (byte) FP.lerp(0, 255, ResultAlpha);
                        score.x = cam.X + mid - score.GetWidth() / 2;
                        score.y += score.height + ScorePositions[i];
                        score.render(T);
                        // This local hides the startx field only inside the loop.
                        var startx = score.x;

                        score.text = ScoreTexts[i];
                        score.color = i == 2 ? Palette.Red : i == 1 || i == 3 ? Palette.Gray : Color.White;
                        score.color.A = (byte) FP.lerp(0, 255, ResultAlpha);
                        score.x -= 88;
                        score.render(T);

                        score.text = ScoreValues[i];
                        score.color = i == 2 ? Palette.Red : i == 1 || i == 3 ? Palette.Gray : Color.White;
                        score.color.A = (byte) FP.lerp(0, 255, ResultAlpha);
                        score.x = startx + 44;
                        score.render(T);
                    }

                #endregion

                #region MEDALS

                // Medals sit on a row at camera Y + 148, centred horizontally.
                float rx = cam.X + mid,
                    ry = cam.Y + 180 - 24 - 8;
                var lvl = Global.Current;
                // The first pass only counts earned medals into rw.
                for (var i = 0; i < 4; i++)
                {
                    var cond = false;
                    switch (i)
                    {
                        case 0:
                            cond = Global.SCORE >= lvl.BestScore && lvl.BestScore != 0;
                            break;
                        case 1:
                            cond = Global.current <= lvl.BestTime && Global.current != 0;
                            break;
                        case 2:
                            cond = Global.Bonused;
                            break;
                        case 3:
                            cond = !Global.LostCombo;
                            break;
                    }

                    if (!cond) continue;
                    rw++;
                }

                // The second pass draws them, with rh counting those drawn so far, so x = rx + 12
                // * rw - 24 * rh: for rw = 3 the badges land at rx + 12, rx - 12 and rx - 36,
                // lower indexes to the right.
                for (var i = 0; i < 4; i++)
                {
                    var cond = false;
                    switch (i)
                    {
                        case 0:
                            cond = Global.SCORE >= lvl.BestScore && lvl.BestScore != 0;
                            break;
                        case 1:
                            cond = Global.current <= lvl.BestTime && Global.current != 0;
                            break;
                        case 2:
                            cond = Global.Bonused;
                            break;
                        case 3:
                            cond = !Global.LostCombo;
                            break;
                    }

                    if (!cond) continue;

                    rh++;

                    LiteScripts.badges.color.A = (byte) FP.lerp(0, 255, ResultAlpha);
                    LiteScripts.badges.y = ry + medaly[i];
                    LiteScripts.badges.x = rx + 24 * rw / 2 - 24 * rh;
                    // Frames i + 16 and i + 20 are drawn at the same spot, two layers for each
                    // medal.
                    LiteScripts.badges.frame = i + 16;
                    LiteScripts.badges.render(T);
                    LiteScripts.badges.frame = i + 20;
                    LiteScripts.badges.render(T);
                }

                #endregion

                #endregion
            }
        }
    }
}
