/*
 * Holds game-wide static state for the shared Global entity (audio levels, leaderboard records,
 * level list, scoring, boss HP, unlocks, time-stop flags) and defines two player attacks.
 * Initialize builds the font objects from textures and font files. trackbullet2 and spray each
 * read the player, Scene.timeStop and setdirection, fill a per-shot context object with tuning
 * values, and wrap it in a Bullet. That Bullet's step, collision and render callbacks point back
 * into the context, and the Bullet is then added to FP.world. The context keeps the shot's state
 * for as long as the bullet lives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;

namespace NowherePatrol.Entities
{
    public partial class Global : Entity
    {
        #region game variables
        #region save settings
        public static float FADEVOLUME = 0;
        public static float OVERLAYDAMPEN = 1;
        private static float mv = 0.25f;
        private static float sv = 0.25f;
        public static LBRecord temp = LBRecord.Empty();
        public static LBRecord totaltemp = LBRecord.Empty();
        public static Lbsend SaveSetting = Lbsend.Ask;
        public static bool enableskip = false;
        public static LBRecord CheevCheck = LBRecord.Empty();
        #region Levels
        /// <summary>
        /// Three zeroed LevelRecord entries; the same array instance is passed to the tutorial
        /// level below, so any change to it is visible through that level.
        /// </summary>
        public static LevelRecord[] EMPTYRECORD = new LevelRecord[] {new LevelRecord(0, 0, 0, 0, 0, 0, 0, 0), new LevelRecord(0, 0, 0, 0, 0, 0, 0, 0),
            new LevelRecord(0, 0, 0, 0, 0, 0, 0, 0) };

        /// <summary>
        /// Thirteen entries: the tutorial first, eleven stages with ids "a" to "k", and a final
        /// entry with empty id and stage text for the ending; only the tutorial supplies a record
        /// array.
        /// </summary>
        public static Level[] LevelList = new Level[] {
            new Level("debug", "LEARN TO PLAY", "tutorial", "tutorial", EMPTYRECORD),
            new Level("a", "vs KNIFEHOOF", "stage 01", "miniboss 1"),
            new Level("b", "vs GIGA ROOK", "stage 02", "boss 1"),
            new Level("c", "vs KETTLEKLOPS", "stage 03", "miniboss 2"),
            new Level("d", "vs FURNACE MIMIC", "stage 04", "boss 2"),
            new Level("e", "vs HOVER HORN", "stage 05", "miniboss 3"),
            new Level("f", "vs FAIRY BELL", "stage 06", "boss 3"),
            new Level("g", "vs MIRROR CREEP", "stage 07", "boss 4"),
            new Level("h", "vs MURKY", "stage 08", "boss 5"),
            new Level("i", "vs HOT DOG", "stage 09", "boss ex1"),
            new Level("j", @"vs THE HANDLER", "stage 10", "boss ex3"),
            new Level("k", @"vs MURKY", "finale", "boss 6"),
            new Level("", "Ending", "", "cutscenes"),
            };
        #endregion
        public static Vector2 CursorPos = Vector2.Zero;
        public static int CurrentLevelIndex = 0;
        public static int CurrentLBIndex = 0;

        public static List<BulletScript> scripts = new List<BulletScript>();
        public static Vector2 MARKER;

        public static ControlState ENABLE = ControlState.enabled;

        public static MenuState MenuIndex = MenuState.splash;
        #endregion
        #region //gameplay settings
        public static GameMode Mode = GameMode.Endurance;

        public static Difficulty difficulty = Difficulty.hard;
        public static int MAXMP = 3;
        public static int MAXLIVES = 0;

        //boss hp
        public static float BOSSHP = 0;
        public static float MAXBOSSHP = 0;
        public static float BOSSHPRAW = 0;
        private static float maxhp = 1;
        private static float baselength = 50;
        private static float barLength = 50;
        private static float hpWidth = 0;

        public static Unlocks UNLOCKS = Unlocks.NONE;
        public static Unlocks unlocknotifs = Unlocks.NONE;
        public static bool LostCombo = false;
        public static bool Bonused = false;
        public static float Bonus = 0;
        public static int[] ITEMS = new int[2];
        public static List<Item> FOOD = new List<Item>();
        #endregion

        #region scoring

        public static int SCOREHEIGHT = 0;
        public static int GRAZEDODGE = 0;
        public static int grazetimer = 0;
        public static int GRAZE = 0;
        public static int COMBO = 0;
        public static int COMBOTIMER = 0;
        public static bool LEVELENDING = false;
        public static bool PAUSECOMBOTIMER = false;

        #endregion
        public static List<Notification> notifqueue = new List<Notification>();
        public static Vector2 notifbasepos = Vector2.Zero;
        public static bool TutorialDone = false;
        public static Sound hitPlink = null;
        public static float MPGainer = 0;
        public static float Absorbed = 0f;
        public static bool CameraMode = false;
        public static float AmbientSpeed = 0;
        public static float AmbientSpeedY = 0;
        public static Notification Combonotif = null;
        public static Queue<string> Notifs = new Queue<string>();
        public static Vector2 WhiteFlash = Vector2.Zero;
        public static bool RenderHUD = true;
        #endregion

        #region backgrounds
        public static int current = 0;
        #endregion

        #region endurance
        public static int endurancecurrent = 0;
        public static int endurancescore = 0;
        #endregion
        public static int failedcurrent = 0;
        public static bool bonusing = false;
        public static int currenthits = 0;
        public static int TEST = 0;

        public static bool RenderTERRAIN = false;
        public static int respawns = 0;
        public static int notifdelay = 0;

        #region weapons and upgrades

        public static Item[] Weapons = new Item[2];

        #endregion

        #region characters

        public static Character[] Characters = null;
        public static Item[] Items = null;
        public static int CharacterIndex = 0;
        public static int WeaponIndex = 0;
        #endregion
        #region chrono seize
        public static bool TimeSlow = false;
        public static float TimeStopStrength = 0;
        private static int TimeStopDuration = 90;
        private static int dobreak = -1;
        private static int shieldlive = 0;
        #endregion

        
        #region methods

        /// <summary>
        /// Builds every font the UI uses; it must run before any text that reads these font fields
        /// is drawn, since they are assigned nowhere else in this code.
        /// </summary>
        public void Initialize()
        {
            // Each bitmap font pairs a spritemap cut into fixed cells (6x10 here, 8x8 for the
            // system font) with the string of characters those cells represent.
            fontBasic = new Font(new Spritemap(Game1.Request<Texture2D>("graphics/ui/textbox/font"), 6, 10), "#$%^'()*+,-0123456789!?./ ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz");
            fontSys= new Font(new Spritemap(Game1.Request<Texture2D>("graphics/ui/textbox/sys"), 8, 8),
                " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~^");
            // This SpriteText instance serves only as the loader for the file-based fonts that
            // follow.
            SpriteText DEATHTEXT = new SpriteText();
            fontPixelFraktur = DEATHTEXT.createFontFromFile("pixelfraktur");
            fontTetrimino = DEATHTEXT.createFontFromFile("tetrimino");
            fontTooseOrnament = DEATHTEXT.createFontFromFile("tooseornament");
            fontKaren2 = DEATHTEXT.createFontFromFile("karen2");
            fontOrdinaryBasis = DEATHTEXT.createFontFromFile("ordinarybasis");
            fontOldWizard = DEATHTEXT.createFontFromFile("oldwizard");
            fontTallPix = DEATHTEXT.createFontFromFile("tallpix");
            fontHelvetiPixel= DEATHTEXT.createFontFromFile("helvetipixel");
            fontPixelEmulator = DEATHTEXT.createFontFromFile("pixelemulator");
            fontQuestGiver = DEATHTEXT.createFontFromFile("questgiver");
            fontQuintet = DEATHTEXT.createFontFromFile("quintet");
        }
        #endregion

        #region scriptable banter
        /// <summary>
        /// Spawns a player shot: stuff[0] is read into the shared context's amount and stuff[1]
        /// offsets the pattern index, but amount is set to 1 before the loop, so each call adds one
        /// bullet.
        /// </summary>
        public static void trackbullet2(float[] stuff)
        {
            // No shot at all while the player is hovering, not even the sound.
            if (Scene.player.hover) return;
            Vector2 offset = Vector2.Zero;//place offset
            // Candidate targets are ScriptFoe entities in the update list that do not ignore
            // bullets, sorted nearest first by distance from the player.
            var theenemy = FP.world._update.Where(t => t is ScriptFoe && !(t as ScriptFoe).IGNOREBULLETS).OrderBy(t => StringExtensions.Distance(t.Center, Scene.player.Center)).ToList();
            // With no target, the player's facing vector takes the place of a target point.
            offset = theenemy.Count > 0 ? theenemy[0].Center : Player.direction;
            Sound.playershoot.Play();
            Ctx ctz = new Ctx()
            {
                amount = (int)stuff[0]
            };
            int[] reset;
            int THIS = (int)stuff[1];
            Player player = Scene.player;
            Vector2 dir = setdirection(true);

            ctz.amount = 1;
            // Under time stop the pattern index is forced to 0, so count below is always 0 and the
            // shot takes the fixed spread and priority slot for index 0.
            if (Scene.timeStop) THIS = 0;
            // Doubling X makes the horizontal part larger than the vertical one for diagonal or
            // vertical fire.
            if (dir.Y != 0)//if vertical then fast
            {
                dir.X *= (2);
            }
            // Firing downward while airborne would otherwise keep adding lift; vertical speed is
            // cut by 15% and horizontal speed eased 5% toward zero per shot.
            if (dir.Y == 1 && !player.onGround && !player.hover)
            {
                player.spd.Y *= 0.85f;//prevents insane jumping from downwards fire pushback
                player.spd.X = FP.lerp(player.spd.X, 0, 0.05f);//and reduces horizontal movement
            }
            int trail = 0;
            int remaining = ctz.amount;
            // Post-decrement: with amount 1 the test sees 1, then remaining is 0 inside the body,
            // so count equals THIS.
            while (remaining-- > 0)
            {
                Ctx ctx = new Ctx();
                ctx.ctx = ctz;
                int count = remaining + THIS;

                trail += 20 * (int)Player.direction.X;
                ctx.img = new Animation(items_other, new int[] { 0 }, 1, new Rectangle(208, 112, 48, 48), 48, 24);
                ctx.img.centerOrigin();
                ctx.spawn = 0;
                ctx.speed = 10f;
                ctx.oldspeed = ctx.speed;
                ctx.percentage = 1;
                ctx.oldspeed = ctx.speed;
                ctx.img.visible = false;
                // Even counts give 5 and odd counts give 2; a random 0 to 2 is then added, but the
                // result is used only under time stop, where count is 0, giving 5 to 7.
                int prioritycalc = 5 - ((count) % 2) * 3;
                int priordoubler = prioritycalc + (FP.choose(0, 1, 2));
                int vertical = (count % 3) == 2 ? 1 : (count % 3 == 0) ? -1 : 0;
                ctx.dir = dir.X;
                // -0.017453292 is -π/180, so the degree angle from FP.angle toward the nearest
                // enemy becomes radians with its sign flipped; without a target the raw fire
                // direction is used.
                ctx.otherAngle = theenemy.Count > 0 ? FP.angle(player.Center, offset) * -0.017453292f : (float)Math.Atan2(dir.Y, dir.X);
                float ANGLE = (float)Math.Atan2(dir.Y, dir.X);
                // Time stop turns the shot toward the enemy angle and fans it by 15 degrees: for
                // count 0, reset gives -1, so with dir.X = 1 the angle grows by about 0.2618
                // radians.
                if (Scene.timeStop)
                {
                    reset = new int[] { -1, 0, 1 };
                    ANGLE = ctx.otherAngle += (reset[count % 3] * 15 * -0.017453292f * dir.X);
                }
                ctx.img.effect = (dir.X == 1) ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                // Vertical spawn offset: 24 for level fire under time stop, otherwise 8 on the
                // ground, or -dir.Y*16 in the air (16 when aiming up); downward fire resets it to
                // 0 below.
                float offset2 = (Scene.timeStop && dir.Y == 0) ? 24f * 1 : ((player.onGround) ? 8 : -dir.Y * 16);
                ctx.stuck = false;
                ctx.vanishing = 0;
                ctx.dcos = (float)Math.Cos(ANGLE);
                ctx.dsin = (float)Math.Sin(ANGLE);
                float spd = FP.choose(-1, 0, 1);
                spd = spd * ((Scene.timeStop) ? 3 : 1);
                ctx.fall = false;
                ctx.spinimg = new Image(Game1.Request<Texture2D>("graphics/entity/items_other"), new Rectangle(64, 0, 64, 64));
                ctx.spinimg.centerOrigin();
                ctx.spinimg.visible = false;
                ctx.spinmagnitude = 0.05f;
                if (dir.Y == 1) offset2 = 0;
                ctx.stoppedbullet = Scene.timeStop;

                // For count 0 the bullet starts at player.y - offset2 plus a small random jitter;
                // higher counts step down by offset2 per index mod 5.
                Bullet bullet = new Bullet(null, player.x, player.y - offset2 + (count % 5) * offset2 + FP.randrange(3, false), new Bullet.Action(ctx.trackStep));
                                                    ctx.spinimg.x = bullet.x;
                                                    ctx.spinimg.y = bullet.y;
                bullet.HP = 0.2f;
                bullet.DMG = 0.0005f;
                bullet.mask = null;
                // A bullet created during time stop has feed off and is interrupted after 3 hits
                // instead of 7.
                bullet.feed = !ctx.stoppedbullet;
                bullet.interruptmax = ctx.stoppedbullet ? 3 : 7;
                // Outside time stop every tracking shot gets priority 4.
                bullet.priority = (Scene.timeStop) ? priordoubler : 4;
                bullet.angle = ANGLE;
                bullet.addGraphic(ctx.spinimg);
                ctx.of = FP.choose(0, 1);
                // Movement and drawing run through the context's trackStep and trackRender, so
                // both sprites stay hidden here and the context decides what is shown.
                bullet.RenderScript = new Entity.RENDER(ctx.trackRender);


                FP.world.add(bullet);
            }
        }

        #endregion

        #region schwimen scost

        /// <summary>
        /// Throws a bouncing projectile; stuff may carry an override origin in stuff[3] and
        /// stuff[4] when it has exactly five entries, and three or more entries disable
        /// duplication.
        /// </summary>
        public static void spray(float[] stuff)
        {
            Sound.playershoot.Play();
            float X = Scene.player.x;
            float Y = Scene.player.y;

            // The override only applies at length 5; shorter arrays spawn from the player's
            // position.
            if (stuff.Length == 5) { X = stuff[3]; Y = stuff[4]; }
            // The origin is then nudged 8 units the way the player faces, whichever origin was
            // chosen.
            X += 8 * Player.direction.X;
            Dial ctx = new Dial()
            {
                dir = setdirection(true),
                img = new Animation(items_other, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, 1, new Rectangle(80, 216, 32, 32), 32, 32)
            };
            ctx.img.centerOrigin();
            ctx.angle = 0;
            ctx.secondangle = 0;
            ctx.delay = 120;
            ctx.spinspeed = 8f;
            ctx.offsetangle = 0;
            ctx.didskip = false;
            ctx.bounceback = false;
            // X speed is 3.25 or 3.5 in the facing direction; Y is -6.5 or -6.75 for level fire,
            // -10.5 or -10.75 when dir.Y is -1, and a fixed 4 when aiming down (dir.Y == 1).
            ctx.defaultspeed = new Vector2((2.75f + FP.choose(0.5f, 0.75f)) * Player.direction.X, (ctx.dir.Y != 1f) ? -(6f + FP.choose(0.5f, 0.75f)) + 4 * ctx.dir.Y : 4);
            ctx.bounce = 8f;
            ctx.basegravity = 4f;
            ctx.bouncecount = 2f;

            ctx.dial = new Bullet(null, X, Y - 8, ctx.sprayStep);
            // An 8x8 square offset by -4,-4, so it is centred on the bullet's position.
            ctx.dial.mask = Polygon.Square(8, 8, -4, -4);
            ctx.dial.type = CollideType.attack;
            ctx.dial._step = CollideType.level;
            ctx.dial.HP = 3;
            ctx.dial.DMG = 0.0003f;
            ctx.dial.priority = 10 + FP.rand(10);
            ctx.dial.spd = ctx.defaultspeed;
            ctx.dial.interruptmax = 10;
            // With jumpthrough ignored, the dial falls through those platforms and reacts only to
            // what the wall and floor callbacks are given.
            ctx.dial.ignore = CollideType.jumpthrough;

            ctx.dial.horizontalCollide = new FP.Callback(ctx.onWallHit);
            // Duplication follows time stop unless the caller passed three or more values, which
            // turns it off.
            ctx.duplicate = Scene.timeStop;
            if (stuff.Length >= 3)
            {
                ctx.duplicate = false;
            }
            // Wall and floor hits go to separate handlers on the context, which hold the bounce
            // count, bounce strength and base gravity set above.
            ctx.dial.verticalCollide = new FP.Callback(ctx.onFloorHit);

            ctx.dial.RenderScript = new Entity.RENDER(ctx.sprayRender);
            FP.world.add(ctx.dial);
        }
        #endregion

        #region //Misc effects
        public static Image glow = null;
        public static float blast = 0f;
        #endregion
    }
}
