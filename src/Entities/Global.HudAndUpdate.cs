/*
 * Draws the in-game HUD and advances per-frame run state, all held in static fields of Global.
 * render reads HP, BOSSHP, SCORE, MP, the clock counter current and the notification queue, and
 * draws each element at a fixed offset from the camera's top-left corner, then the white screen
 * flash. update changes that same state once per frame: it runs the combo timer and its
 * notification, pays graze and evade rewards, drains pending score into SCORE, clamps HP and opens
 * the notification menu. Dispose clears run state, and the static helpers build items, characters
 * and special moves that spawn bullets into FP.world on staggered Alarm timers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using NowherePatrol.Engine.graphics;
using NCalc;
using NowherePatrol.Engine;
using System.Linq;
using Steamworks;
using NowherePatrol.Engine.masks;
using System.Xml.Serialization;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace NowherePatrol.Entities
{
    public partial class Global : Entity
    {
        public override void render(SpriteBatch T)
        {
            // Every HUD element is offset from this world-space top-left of the view, so the HUD
            // stays fixed on screen while the camera moves.
            Vector2 xy = Game1.cam.UnCentered;
            // t rises by 0.1 on each render and drops by 6 once it reaches 6, so it cycles through
            // 0 to 6 about every 60 renders.
            t += t < 6 ? .1f : -6;
            Camera c = Game1.cam;
            Color plrcol = Color.White;

            // OVERLAYDAMPEN eases 0.05 per frame toward 0.25 while the overlay flag is set and
            // back toward 1 otherwise. Going from 1 to 0.25 takes 15 frames.
            OVERLAYDAMPEN = FP.approach(OVERLAYDAMPEN, Game1.SteamOverlay ? .25f : 1, .05f);
            if (RenderHUD)
            {
                if ((Scene.player != null) && !Player.LOADING)
                {
                    // This is the same test update uses. While character 2 is near zero HP and the
                    // bar is still shrinking, render must not reset it to 50.
                    if (!(barLength != 0 && CharacterIndex == 2 && HP < .01f))
                    {
                        barLength = 50;
                    }
                    plrcol = Color.White;

                    BLOGNAME.x = xy.X + Game1.WIDTH - BLOGNAME.width;
                    BLOGNAME.y = xy.Y + Game1.HEIGHT - 10;
                    BLOGNAME.text = "devblog.example";
                    // An alpha of 64 out of 255 draws this label at about a quarter of full
                    // opacity.
                    BLOGNAME.color.A = 64;

                    #region Align Text
                    // The coordinate readout only appears when alignpos has been set to something
                    // other than the origin.
                    if (alignpos != Vector2.Zero)
                    {
                        string s = string.Format("{0},{1}", alignpos.X, alignpos.Y);
                        ALIGNTEXT.text = s;
                        ALIGNTEXT.x = xy.X + 64;
                        ALIGNTEXT.y = xy.Y + 64;
                        ALIGNTEXT.render(T);
                    }


                    #endregion
                    // SCORE is padded to at least 7 digits, so 4200 shows as 0004200. Larger
                    // values are shown in full. The text is right-aligned at x 302.
                    score.text = addZero(7, SCORE);
                    score.x = 302 + xy.X - 0;
                    score.y = xy.Y + 18 - 5;
                    score.alignment = Align.right;
                    score.render(T);

                    #region Time Display
                    string timetext = "";
                    float time = current;

                    // m is the second field of the clock: the counter divided by 60, wrapped at
                    // 60. For current = 4530, 75.5 mod 60 floors to 15.
                    decimal m = Math.Floor((decimal)time / new decimal(60) % new decimal(60));
                    string mostr = m.ToString();

                    string mzero = "";
                    // This pads the middle field to two digits, so 5 becomes 05. A value that
                    // already has two digits gets no padding.
                    int mlell = 2 - mostr.ToString().Length;
                    for (int i = 0; i < mlell; i++)
                        mzero += "0";

                    // The fields are current/3600, the padded middle value, and (current/6) mod
                    // 10. Tracing current = 4530 gives 1, 15 and 755 mod 10 = 5, which displays as
                    // 1'15''5.
                    timetext = string.Format("{0}'{1}''{2}[/]",
                        Math.Floor(current / new decimal(60) / new decimal(60)),
                        //Total Minutes: Each miniclock/60, rounded down.
                        mzero + mostr,
                        //Total Second: Each _clock, up to 60, rounded down
                        Math.Floor(time / 6 % 10));
                    //Total miniseconds.

                    timename.color = Color.White;
                    timename.DropShadow = true;
                    // The width is measured on a fixed sample string rather than the live text.
                    // That keeps the clock's left edge still as the digits change width.
                    timename.text = "1'11\"11";
                    int textWidth = timename.GetWidth();
                    timename.text = timetext;
                    float xx = xy.X + Game1.WIDTH - 32 - textWidth + 8;
                    timename.alignment = Align.left;
                    timename.x = xx;
                    timename.y = 8 + xy.Y - 5;
                    timename.render(T);
                    #endregion

                    // vl numbers the queue entries in order and is stored on each entry as index.
                    // update eases the combo notification's offsety to index*10, which stacks
                    // entries 10 pixels apart.
                    int vl = 0;
                    notifText.alignment = Align.right;

                    notifbasepos = new Vector2(xy.X + Game1.WIDTH - 16, xy.Y + 18 - 5 + 10);
                    foreach (Notification obj in notifqueue)
                    {
                        notifText.text = obj.Text;
                        obj.x = xy.X + Game1.WIDTH - 16;
                        obj.y = xy.Y + 18 - 5 + 10;
                        obj.index = vl;
                        notifText.color.A = (byte)(obj.alpha * 255);
                        notifText.x = obj.x + obj.offsetx;
                        notifText.y = obj.y + obj.offsety;
                        vl++;
                        // Hidden entries still take an index, so they keep their slot in the
                        // stack.
                        if (obj.visible)
                            notifText.render(T);
                    }

                    #region HPBar



                    Color murk = new Color(225, 68, 143), chillin = new Color(215, 42, 59);
                    // scale saves the player's bar length because barLength is borrowed for the
                    // boss bar below and restored at the end of this region.
                    float len = 61, scale = barLength;

                    // The bar is filled from the bottom up. Its top sits at 9 +
                    // (barLength+2)*(1-HP). With barLength 50 and HP 0.5, the fill is 26 pixels
                    // tall and starts 35 pixels below the view's top.
                    NowherePatrol.Engine.Primitives2D.FillRectangle(T, new Vector2(xy.X + 7, xy.Y + 9), new Vector2(8, barLength + 2), new Color(Color.Black, .5f)); //Depleted HP back
                    float hp = Global.HP * (barLength + 2);
                    NowherePatrol.Engine.Primitives2D.FillRectangle(T, new Vector2(xy.X + 7, xy.Y + 9 + (barLength + 2) - Global.HP * (barLength + 2)), new Vector2(8, hp), murk); //HP Remaining

                    frametop.x = xy.X + 3;
                    frametop.y = xy.Y + 6;
                    hptext.x = xy.X + 16 + 4 + 1; //HP Text
                    hptext.y = xy.Y + 8 - 5;
                    hptext.alignment = Align.left;
                    hptext.color = Color.White;
                    // HP is treated as a fraction here. 0.473 floors to 47 and is padded to 047%.
                    hptext.text = string.Format("{0}%", addZero(3, (int)Math.Floor(100 * Global.HP)));
                    hptext.render(T);
                    frametop.render(T);
                    framemid.x = xy.X + 3;
                    // The frame is stacked from three pieces: a top cap, a middle piece stretched
                    // by barLength, and the icon placed just below that stretch.
                    framemid.y = frametop.y + frametop.height;
                    framemid.scaleY = barLength;
                    framemid.render(T);
                    HPIcon.x = xy.X + 3;
                    HPIcon.y = framemid.y + barLength;
                    // Icon frame 0 marks the player bar. The boss bar below uses frame 1.
                    HPIcon.frame = 0;
                    HPIcon.render(T);

                    // The boss bar reuses the same drawing steps, shifted right by the screen
                    // width minus 20 so it sits on the right edge.
                    len = Game1.WIDTH - 16 - 4;
                    barLength = baselength;
                    Color koii = new Color(156, 67, 225);
                    NowherePatrol.Engine.Primitives2D.FillRectangle(T, new Vector2(xy.X + 7 + len, xy.Y + 9), new Vector2(8, barLength + 2), new Color(Color.Black, .5f)); //Depleted HP back
                    hp = BOSSHP * (barLength + 2);
                    NowherePatrol.Engine.Primitives2D.FillRectangle(T, new Vector2(xy.X + 7 + len, xy.Y + 9 + (barLength + 2) - BOSSHP * (barLength + 2)), new Vector2(8, hp), koii); //HP Remaining

                    frametop.x = xy.X + 3 + len;
                    frametop.y = xy.Y + 6;
                    frametop.render(T);
                    framemid.x = xy.X + 3 + len;
                    framemid.y = frametop.y + frametop.height;
                    framemid.scaleY = barLength;
                    framemid.render(T);
                    HPIcon.x = xy.X + 3 + len;
                    HPIcon.y = framemid.y + barLength;
                    HPIcon.frame = 1;
                    HPIcon.render(T);
                    // This restores the player's bar length, which the boss bar temporarily
                    // replaced.
                    barLength = scale;

                    #endregion
                    itemImage.x = xy.X + 41;
                    itemImage.y = xy.Y + 8;
                    xx = xy.X + 21; //MP display

                    // MAXMP empty stars (frame 1) are drawn first, then MP filled stars (frame 0)
                    // on top of them, 8 pixels apart. k-- > 0 runs k from n-1 down to 0. With
                    // MAXMP 3 and MP 2, empty stars land at offsets 0, 8 and 16, and filled stars
                    // cover 0 and 8.
                    int k = MAXMP;
                    while (k-- > 0)
                    { //Render all MP
                        MPstar.frame = 1;
                        MPstar.x = xx + 8 * k;
                        MPstar.y = xy.Y + 15;
                        MPstar.render(T);
                    }
                    k = MP;
                    while (k-- > 0)
                    { //Render all MP
                        MPstar.frame = 0;
                        MPstar.x = xx + 8 * k;
                        MPstar.y = xy.Y + 15;
                        MPstar.render(T);
                    }

                    upgrade.shader = Outline;
                }
            }

            #region ScreenFlash
            // The flash is drawn whether or not the HUD is shown. It covers the whole view at
            // alpha WhiteFlash.X.
            Primitives2D.FillRectangle(T, xy + new Vector2(0, 0), new Vector2(FP.width, FP.height), new Color(255, 255, 255, WhiteFlash.X));
            // A value of exactly 1 marks a freshly triggered flash. The lerp below then pulls it
            // under 1, so the sound plays once per trigger as long as WhiteFlash.Y is above zero.
            if (WhiteFlash.X == 1 && !Scene.PAUSE)
                Sound.impactheavy.Play();
            // WhiteFlash.Y is the per-frame fade factor. For example, Y = 0.1 is intended to take
            // alpha 1 down to 0.9 after one frame.
            WhiteFlash.X = FP.lerp(WhiteFlash.X, 0, WhiteFlash.Y);
            #endregion
            if (TestEnt != null && TestEnt.Render != null)
                TestEnt.Render(T);
        }

        /// <summary>
        /// HP is clamped to the range 0 to MAXHP. HPlerp trails the target width downward by 2.5%
        /// of the gap per call; for example, 40 toward 20 becomes 39.5.
        /// </summary>
        private void updateHP()
        {
            Global.HP = MathHelper.Clamp(Global.HP, 0, MAXHP); // % Health
            hpWidth = (float)Global.HP / MAXHP * barLength; // % Health
            lerpwidth = (float)Global.HP / MAXHP * barLength; // % Health
            HPlerp = FP.lerp(HPlerp, lerpwidth, .025f);
            if (HPlerp < lerpwidth)
                HPlerp = lerpwidth; //HP increase is instant.
        }
        /// <summary>
        /// This left-pads value with zeros up to the given width. When the number already has that
        /// many characters or more, it is returned unchanged, so addZero(3, 1234) gives 1234.
        /// </summary>
        public static string addZero(int zeroes, int value)
        {
            string str = value.ToString();
            string vl = "";
            int a = zeroes - str.Length;
            for (int i = 0; i < a; i++)
            {
                vl += "0";
            }
            return vl + value.ToString();
        }

        /// <summary>
        /// Points go into the PRESCORE buffer, not straight into SCORE. update moves them into
        /// SCORE a fraction at a time, so the displayed score counts up.
        /// </summary>
        public static void AddScore(int amount)
        {
            Global.PRESCORE += amount;
        }


        /// <summary>
        /// For a positive m the result is always in the range 0 to m-1, even when x is negative:
        /// mod(-1, 3) gives 2. If m is 0, this throws DivideByZeroException.
        /// </summary>
        private static int mod(int x, int m)
        {
            return (x % m + m) % m;
        }

        public static bool timeactive
        {
            get
            {
                // The clock only runs while control is enabled, the player exists and is alive,
                // and the boss still has HP. Once BOSSHP reaches 0 the time stops.
                return ENABLE == ControlState.enabled && (Scene.player != null || (Scene.player != null && Scene.player._added)) && Scene.player != null && !Scene.player.death && BOSSHP > 0;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The endurance counters are kept when the mode is Endurance and cleared in every
            // other mode.
            if (Global.Mode != GameMode.Endurance)
            {
                endurancecurrent = 0;
                endurancescore = 0;
            }
            PAUSECOMBOTIMER = false;
            notifqueue.Clear();
            Combonotif = null;
            COMBO = COMBOTIMER = 0;
            SCORE = 0;
            PRESCORE = 0;
            GRAZE = 0;
            grazetimer = 0;
            dobreak = -1;
            shieldlive = 0;
            BOSSHP = 0;
            LostCombo = false;
            LEVELENDING = false;
            LiteScripts.Proc = null;
        }
        #region Combos

        /// <summary>
        /// Once a combo has reached 10 hits and its timer is running, each graze adds 3 ticks to
        /// the timer, capped at 180. A timer at 179 therefore becomes 180.
        /// </summary>
        public static void AddGraze(int g = 1)
        {
            if (COMBO >= 10 && COMBOTIMER != 0)
                COMBOTIMER = (int)FP.clamp(COMBOTIMER + 3, 0, 180);
            GRAZE += g;
        }

        /// <summary>
        /// Only combos of 10 or more pay out, and they earn COMBO*100*floor(1+COMBO/10). A 25-hit
        /// combo gives 2500*3 = 7500. Shorter combos are left untouched here.
        /// </summary>
        public static void ClearCombo()
        {
            if (COMBO >= 10)
            {
                EntityScripts.ScoreNotify("[rainbow]" + COMBO + " Hit Combo![/]", COMBO * 100 * (int)Math.Floor(1 + COMBO / 10f), 0);
                // LostCombo is only flagged while the boss is still alive.
                if (BOSSHP > 0)
                    LostCombo = true;
                COMBO = 0;
                notifqueue.Remove(Combonotif);
                Combonotif = null;
            }
        }


        #endregion

        public override void update()
        {
            if (TestEnt != null && TestEnt.Update != null)
                TestEnt.Update(null);
            blast = FP.approach(blast, 0, 1);
            // For character 2 near zero HP, the bar shrinks by a tenth of its length each frame
            // (50, 45, 40.5, and so on). Otherwise it is reset to 50. render checks the same
            // condition so the two agree.
            if (barLength != 0 && CharacterIndex == 2 && HP < .01f)
            {
                barLength = FP.lerp(barLength, 0, .1f);
            }
            else
            {
                barLength = 50;
            }
            if (timeactive)
                current += 1;

            // Dying wipes the graze and combo counters without a payout. It also drops the combo
            // notification so that a new one is created later.
            if (Scene.player != null && Scene.player.death)
            {
                GRAZE = 0;
                grazetimer = 0;
                COMBO = 0;
                COMBOTIMER = 0;
                if (Combonotif != null)
                {
                    notifqueue.Remove(Combonotif);
                    Combonotif = null;
                }
            }
            if (!Scene.PAUSE && Scene.player != null)
            {
                // The on-screen counter appears only above 10 hits, although ClearCombo already
                // pays out from 10 hits upward.
                if (COMBO > 10)
                {
                    if (Combonotif == null)
                    {
                        Combonotif = new Notification("", 0, 0);
                        Combonotif.alpha = 0;
                        notifqueue.Add(Combonotif);
                    }
                    // The notification eases 20% per frame toward its stacking slot, which render
                    // sets through index.
                    Combonotif.offsety = FP.lerp(Combonotif.offsety, Combonotif.index * 10, .2f);
                    // Above 20 hits, the notification's opacity follows the remaining timer, so a
                    // timer of 90 shows it at half opacity.
                    if (COMBO > 20)
                        Combonotif.alpha = (float)(COMBOTIMER / 180.0);
                    else
                        Combonotif.alpha = Math.Min(1, FP.lerp(Combonotif.alpha, 1, .1f));
                    Combonotif.Text = COMBO + " Hits";
                    if (COMBOTIMER <= 0)
                    {
                        ClearCombo();
                    }
                    else
                    {
                        // The timer loses one tick every 5 scene ticks, so a full 180 lasts 900
                        // scene ticks. It is frozen while the player evades, during time stop, or
                        // while PAUSECOMBOTIMER is set.
                        if (!Scene.player.evading && !Scene.timeStop && !PAUSECOMBOTIMER)
                            if (Scene.t % 5 == 0)
                                COMBOTIMER -= 1;
                        // Getting hurt zeroes the timer, and the combo then ends through
                        // ClearCombo on the next frame.
                        if (Scene.player.state == Act.hurt)
                            COMBOTIMER = 0;
                    }
                }
                // Every 30 grazes pay a bonus, fire a bonus bullet and add 15 frames to
                // grazetimer, which delays the next evade batch.
                if (GRAZE >= 30)
                {
                    GRAZE = 0;
                    EntityScripts.ScoreNotify("Graze!", 100000);
                    bonusbullet(null);
                    grazetimer += 15;
                }
                // Pending evades are paid in batches of at most 9, and only when grazetimer has
                // run out. Each batch resets the timer to 15. With GRAZEDODGE at 12, the first
                // batch pays 9 (x9, 90000 points) and a later batch pays 3.
                if (GRAZEDODGE != 0)
                {
                    if (grazetimer <= 0)
                    {
                        int i = Math.Min(9, GRAZEDODGE);
                        string p = i > 1 ? " x" + i : "";
                        for (int m = 0; m < i; m++)
                        {
                            // The lambda does not read m. The delay is computed right away, so the
                            // bonus bullets fire 0.06 seconds apart.
                            Alarm.add(() => { bonusbullet(null); }, .06f * m);
                        }
                        EntityScripts.ScoreNotify("Nice Evade!" + p, 10000 * i);
                        if (CharacterIndex != 2)
                        {
                            // Each evade heals 0.025 HP, except for character 2.
                            HP += .025f * i;
                        }
                        MPGainer += i * 10;
                        // Each evade adds 10 to MPGainer. An energy pickup spawns at the player
                        // once the total reaches 50 plus FP.rand(25) while hovering, or 50 plus
                        // FP.rand(50) otherwise, and the counter then resets.
                        if (50 + FP.rand((uint)(Scene.player.hover ? 25 : 50)) <= MPGainer)
                        {
                            MPGainer = 0;
                            EntityScripts.Energy(FP.array(Scene.player.x, Scene.player.y)).spd = new Vector2(FP.randrange(2), FP.randrange(2));
                        }
                        grazetimer = 15;
                        GRAZEDODGE -= i;
                    }
                }
                else
                {
                    grazetimer = 0;
                }
                if (grazetimer > 0)
                    grazetimer -= 1;
            }
            #region Cycle Item
            // CycleKey is fixed at 0, so this step only wraps ITEMSLOT back into the range 0 to
            // ITEMS.Length-1.
            int CycleKey = 0;
            int modifier = CycleKey;
            ITEMSLOT = mod(ITEMSLOT + modifier, ITEMS.Length);
            #endregion

            if (Player.invincible)
            {
                Global.HP = MAXHP;
            }
            int Max = 4;
            ITEMS[0] = MathHelper.Clamp(ITEMS[0], 0, Max);

            // Each frame, part of the pending score is moved into SCORE. The step is 10%, or 25%
            // once HP or boss HP is 0. With a linear lerp, 1000 pending becomes 900 and SCORE
            // gains 100. The int cast truncates, so small remainders still fall to 0.
            if (PRESCORE != 0)
            {
                // A negative pending amount is discarded while SCORE itself is below zero.
                if (SCORE < 0 && PRESCORE < 0)
                    PRESCORE = 0;
                int Removed = 0;
                int PASS = PRESCORE;
                PRESCORE = (int)FP.lerp(PRESCORE, 0, (HP <= 0 || BOSSHP <= 0) ? .25f : .1f);
                Removed = PASS - PRESCORE;
                SCORE += Removed;
            }
            // The cap of 999999999 holds SCORE to at most nine digits.
            SCORE = MathHelper.Clamp(SCORE, 0, 999999999);
            updateHP();
            if (MainList == null)
                MainList = new Item[] { Global.forward, Global.forward };


            if (notifdelay > 0) notifdelay--;
            // Queued notifications open a menu entity labelled MENU only in the cutscenes room
            // with no button active. notifdelay then blocks another menu from opening for 2
            // frames.
            if (Notifs.Count > 0 && notifdelay == 0)
            {
                if ((Button.Current == null && Scene.LevelRoomName == "cutscenes"))
                {
                    notifdelay = 2;
                    LiteEntity ll = new LiteEntity();
                    ll.label = "MENU";
                    MenuIndex = MenuState.notif;
                    FP.world.add(ll);
                }
            }
        }

        private Vector2 vec(float x = 0, float y = 0)
        {
            if (x == 0 && y == 0) return Vector2.Zero;
            return new Vector2(x, y);
        }

        private Keys key(int slot)
        {
            // Slot 0 maps to X, and any other slot maps to C.
            return slot == 0 ? Keys.X : Keys.C;
        }

        public void DoneAttack(Item e)
        {
            Scene.player.attacking = -1;
            Scene.player.state = Act.idle;
            Scene.player.directionLock = 0;
        }
        #region Characters
        /// <summary>
        /// This indexes Characters, which InitChar fills in. Calling it before InitChar, or with
        /// CharacterIndex outside the range 0 to 2, throws.
        /// </summary>
        public static Character CurChar { get { return Global.Characters[CharacterIndex]; } }

        #region Moves
        /// <summary>
        /// Both branches share one RiftCast configuration. Unfocused, it fires a rift shot costing
        /// 1 MP, with 32 shards spawned 0.01 seconds apart and closed after 1.5 seconds. Focused,
        /// it fires a beam that uses up all MP.
        /// </summary>
        static public void PadLock(float[] data)
        {
            int Level = (int)data[0];
            RiftCast cast = new RiftCast();
            cast.brief = new Animation(items_other, new int[1], 30, new Rectangle(168, 64, 80, 32), 40, 32);
            cast.brief.centerOrigin();
            Animation base_circle = new Animation(items_large, new int[] { 0, -1, 1, -1, 2, -1, 3, 3, 4, 4, 5, 6, 6, -1, 6, -1, 6, -1 }, 30, new Rectangle(512, 0, 512, 256), 128, 128);
            base_circle.centerOrigin();
            base_circle.scale = .8f;
            cast.rift = new Image(items_other.texture, new Rectangle(112, 64, 48, 48));
            cast.basex = .1f;
            cast.finalx = 1.7f;
            cast.finaly = 3.75f;
            cast.rift.scaleX = cast.basex;
            cast.rift.scaleY = 0;
            cast.rift.centerOrigin();
            cast.rift.color.A = CHARGE_SECOND;
            cast.rift.shader = Global.BlackMask;
            cast.px = Scene.player.x;
            cast.py = Scene.player.y;
            cast.ang = MathHelper.PiOver4;
            cast.angs = new float[] { LEFT, 0, UP, DOWN };
            Absorbed = 0;
            if (!Player.focused)
            {
                RiftShot t = new RiftShot();
                t.data = cast;
                cast.brief.frame = 1;
                t.bullet = new Bullet(cast.brief, cast.px - Bullet.ambientspeed * 8, cast.py - 4, cast.RiftUpdate);
                FP.world.add(t.bullet);
                Alarm.add(t.Close, 1.5f);
                MP -= 1;
                t.staticX = 0;
                Sound.userift.Play();
                int i;
                for (i = 0; i < 32; i++)
                {
                    RiftShard p = new RiftShard();
                    p.shot = t;
                    p.data = cast;
                    p.index = i;
                    Alarm.add(p.Spawn, .01f * i);
                }
            }
            else
            {
                RiftBeam l = new RiftBeam();
                l.data = cast;
                l.staticX = 0;
                // The beam's size is MP/3, so 3 MP gives size 1, which matches the default final
                // scales of 1.7 and 3.75. 1 MP gives finalx 0.733 and finaly 1.75.
                l.size = MP / 3f;
                cast.finalx = 0.25f + 1.45f * l.size;
                cast.finaly = 0.75f + 3.00f * l.size;
                l.level = MP;
                MP = 0;
                Sound.uselaser.Play();
                cast.brief.frame = 1;
                l.bullet = new Bullet(cast.brief, cast.px + 2 - Bullet.ambientspeed * 8, cast.py - 2, cast.BeamUpdate);
                FP.world.add(l.bullet);
                Alarm.add(l.Close, 1f);
                int i;
                for (i = 0; i < 40; i++)
                {
                    BeamShard p = new BeamShard();
                    p.beam = l;
                    p.data = cast;
                    p.index = i;
                    // The shard delays shrink as level grows. At level 3, the 40 shards spawn
                    // 0.005 seconds apart.
                    Alarm.add(p.Spawn, .015f * i / l.level);
                }
            }
        }

        static public void InkBlast(float[] data)
        {
            int Level = (int)data[0];
            Animation
                base_brief = new Animation(items_other, new int[1], 30, new Rectangle(168, 64, 80, 32), 40, 32),
                base_circle = new Animation(items_large, new int[] { 0, -1, 1, -1, 2, -1, 3, 3, 4, 4, 5, 6, 6, -1, 6, -1, 6, -1 }, 30, new Rectangle(512, 0, 512, 256), 128, 128);

            base_brief.centerOrigin();
            base_circle.centerOrigin();
            base_circle.scale = .8f;
            EntityScripts.RiftState u = new EntityScripts.RiftState();
            u.rift = new Image(items_other.texture, new Rectangle(112, 64, 48, 48));
            u.basex = .1f;
            u.finalx = 1.7f;
            u.finaly = 3.75f;
            u.rift.scaleX = u.basex;
            u.rift.scaleY = 0;
            u.rift.centerOrigin();
            u.rift.color.A = CHARGE_SECOND;
            u.rift.shader = Global.BlackMask;
            u.px = Scene.player.x;
            u.py = Scene.player.y;
            u.ang = MathHelper.PiOver4;
            // This builds eight angles, 0 to 315 in steps of 45. The integer division 360/8 is
            // exact here.
            List<float> vec = new List<float>();
            for (int i = 0; i < 8; i++)
            {
                vec.Add(360 / 8 * i);
            }
            u.angs = vec.ToArray();
            Absorbed = 0;
            u.staticX = 0;
            // Size is clamp(MP+1, 0, 3)/5, so 0 MP gives 0.2, and 2 or more MP gives 0.6, which
            // makes finalx 1.12 and finaly 2.55.
            u.size = FP.clamp(MP + 1, 0, 3) / 5f;
            u.finalx = 0.25f + 1.45f * u.size;
            u.finaly = 0.75f + 3.00f * u.size;
            // D records the MP spent before MP is zeroed.
            u.D = MP;
            MP = 0;
            Sound.uselaser.Play();
            int i2;
            // The 72 segments spawn about 0.00167 seconds apart, so the last one appears roughly
            // 0.118 seconds after the first.
            for (i2 = 0; i2 < 72; i2++)
            {
                EntityScripts.RiftSegment k = new EntityScripts.RiftSegment();
                k.state = u;
                k._i = i2;
                Alarm.add(k.Spawn, .005f * i2 / 3f);
            }
        }

        #endregion
        /// <summary>
        /// This must run before CurChar or the move items are used. Each character is given its own
        /// pair of items, and Items lists only the shot types, leaving out the padlock, clock and
        /// mimic.
        /// </summary>
        static public void InitChar()
        {
            Weapons[0] = new Item("empty", 0, -1, null);
            Weapons[1] = new Item("empty", 0, -1, null);
            forward = new Item("Forward Shot \"Lock Buster\"", 7, 0, knife);
            ricochet = new Item("Ricochet \"Border Reject\"", 14, 1, Global.Ricochet);
            padlock = new Item("Padlock", 0, -1, PadLock);
            spread = new Item("Spread Shot \"Screw Driver\"", 14, 2, Global.Screw);
            homing = new Item("Homing Shot \"Clock Shift\"", 7, 3, magnet);
            clock = new Item("Toy Clock", 1, -1, TimeStop);
            boomerang = new Item("Boomerang \"Pen Trick\"", 14, 4, MakersMallet);
            bounce = new Item("Bounce Shot \"Scribble Spray\"", 14, 5, spray);
            mimic = new Item("Mimic", 1, -1, Mimic);

            stargun = new Item("Forward Shot \"Comet Cannon\"", 14, 5, star);
            Characters = new Character[] {
            new Character("Wick Waxy", "Normal", 0, forward, padlock),
            new Character("Brisky Brumal", "Easy", 8, spread, clock),
            new Character("Murky Macabre", "Hard", 16, boomerang, mimic)
        };
            Items = new Item[] { forward, ricochet, spread, homing, boomerang, bounce, stargun };
        }

        public void InitializeItems()
        {
            // The spritemaps load only once, because the null check skips this step on later
            // calls.
            if (items_other == null)
            {
                items_other = new Spritemap(Game1.Request<Texture2D>("graphics/entity/items_other"), 0, 0);
                items_large = new Spritemap(Game1.Request<Texture2D>("graphics/entity/items_large"), 0, 0);
            }

            MeleeBox = Polygon.Square(32, 32);
            // The test bullet turns off its mask and collision once its t passes 1. DoMelee resets
            // t to 0, which arms it again for each swing.
            test = new Bullet(null, 0, 0, b =>
            {
                b.HP = 2000;
                b.debugDraw = true;
                if (b.t > 1)
                {
                    b.mask = null;
                    b.type = CollideType.none;
                }
            });
            FP.world.add(test);
        }

        /// <summary>
        /// The points are treated as top-left, top-right, bottom-right and bottom-left. The square
        /// is resized from point 0 to the box's width and height. The bottom Y is copied to point 2
        /// only after point 3 has been set, so this order must be kept.
        /// </summary>
        private void DoMelee(float x, float y, Rectangle box)
        {
            test.t = 0;
            MeleeBox.points[1].X = MeleeBox.points[0].X + box.Width;
            MeleeBox.points[2].X = MeleeBox.points[3].X + box.Width;
            MeleeBox.points[3].Y = MeleeBox.points[0].Y + box.Height;
            MeleeBox.points[2].Y = MeleeBox.points[3].Y;
            test.mask = MeleeBox;
            test.x = x;
            test.y = y;
            test.type = CollideType.attack;
        }
        #endregion

        static private object potion()
        {
            // The loop bound FP.rand(10)+5 is rolled again on every check, so the number of drops
            // varies. Each drop spawns about 32 pixels from the player on each axis, plus or minus
            // up to 16 more, as a non-colliding bullet.
            for (int i = 0; i < FP.rand(10) + 5; i++)
            {
                Player p = Scene.player;
                PotionDrop drop = new PotionDrop();
                drop.image = new Image(Game1.Request<Texture2D>("graphics/entity/item/usable"), new Rectangle(32, 32, 9, 8));
                drop.image.centerAll();

                drop.speed = FP.choose(.5f, .75f, 1);
                float _x = p.x + 32 * FP.choose(-1, 1) + FP.rand(16) * FP.choose(-1, 1);
                float _y = p.y + 32 * FP.choose(-1, 1) + FP.rand(16) * FP.choose(-1, 1);

                Bullet b = new Bullet(_x, _y, drop.image, drop.Update);
                b.type = CollideType.none;
                b.spd.X = FP.rand(3) * FP.choose(-1, 1);
                b.spd.Y = FP.rand(3) * FP.choose(-1, 1);
                FP.world.add(b);
            }
                    return null;
        }

        static private object shield()
        {
            int points = 3;
            for (int i = 0; i < points; i++)
            {
                ShieldOrb orb = new ShieldOrb();
                orb.p = Scene.player;
                // With three points, the orbs start at 0, 120 and 240 degrees around the player.
                int r = 360/points * i;
                orb.image = new Image(Game1.Request<Texture2D>("graphics/entity/item/usable"), new Rectangle(0, 32, 32, 32));
                orb.image.centerAll();
                orb.image.angle = r;

                Bullet b = new Bullet(orb.p.x, orb.p.y, orb.image, orb.Update);
                b.angle = r;
                FP.world.add(b);
            }
            return null;
        }

        public static void Mimic(float[] a)
        {
            // When focused, Mimic uses the eight-way ink blast. Otherwise it falls back to
            // shieldSuper.
            if (Player.focused)
                InkBlast(a);
            else
            {
                shieldSuper(a);
            }
        }


    }
}
