/*
 * Runs the player character each frame: reading input, moving it (walking, jumping, one mid-air
 * jump, dropping through platforms, dashing, hover flight), taking hazard hits, steering the
 * camera, firing weapons and playing the death sequence. The positional constructor builds the
 * sprite animations from the current character's frame offset, and adds a trailing star and a
 * cursor-ring entity to the world. update() does all state and physics work and calls DoJump,
 * DoDash, evade and getHit from inside its steps. render() only picks animation frames and moves
 * the orbiting star. Many static fields hold state that other code reads and that stays set across
 * player instances.
 */
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
namespace NowherePatrol.Entities
{
    public partial class Player : SuperSolidEntity
    {

        /// <summary>
        /// Facing and aim. X is the facing side (render flips the sprite whenever X is not 1), and
        /// setdir writes Y as -1, 0 or 1.
        /// </summary>
        public static Vector2 direction = new Vector2(1f, 0f);
        /// <summary>
        /// DoDash sets this and the next update clears it first thing, so it is true only from the
        /// start of a dash until this player's next update.
        /// </summary>
        public static bool didEvade = false;
        /// <summary>
        /// WepIndex reads these two arrays by animation frame, with index 0 selecting Primary and
        /// index 1 selecting Secondary.
        /// </summary>
        public static Vector3[] Primary = null;
        public static Vector3[] Secondary = null;
        /// <summary>
        /// Set by the positional constructor. It gates drawing, dashing, grounded jumps and
        /// input-driven movement.
        /// </summary>
        public static bool spawned = false;
        public static bool LOADING = false;
        /// <summary>
        /// Copied from Controls.CheckShoot() every update. While it is set, walking is slower,
        /// facing does not follow dashes and the cursor ring is drawn.
        /// </summary>
        public static bool focused = false;
        /// <summary>
        /// Blocks getHit and cangethit. While it is set, update refills blink to 30 whenever blink
        /// runs out.
        /// </summary>
        public static bool invincible = false;
        /// <summary>
        /// When SecondCenter is set and this is nonzero, update aims the camera from a point lerped
        /// by CamLerp between the player and this position.
        /// </summary>
        public static Vector2 SecondCameraPos = Vector2.Zero;
        public static float CamLerp = 0.5f;
        public static float blink = 0f;
        public Vector2 defaultSpd;
        /// <summary>
        /// X is the base horizontal speed cap. Y sets the resting fall target at half its value (4
        /// by default).
        /// </summary>
        public Vector2 maxSpd = new Vector2(2f, 8f);
        /// <summary>
        /// Both are rewritten every update from Game1.delta, so these initial values are only used
        /// before the first update.
        /// </summary>
        float accl = 0.2f;
        float grv = 0.3f;
        /// <summary>
        /// Holds the jump speed captured at spawn, and jspd is reset to it whenever the player is
        /// grounded without holding jump.
        /// </summary>
        float mjspd;
        float jspd = 4.5f;
        /// <summary>
        /// Extra fall speed that builds while descending and is capped at 10. It is added to the
        /// fall target.
        /// </summary>
        float yMaxChange;
        public float fric = 0.5f;
        /// <summary>
        /// A nonzero value replaces the base friction of 0.2 in update's friction calculation.
        /// </summary>
        public float fricover = 0f;
        /// <summary>
        /// Lags toward 16 times the current speed so the camera leads the direction of travel.
        /// </summary>
        Vector2 camOffset = new Vector2();
        /// <summary>
        /// Template that DoJump copies through Alarm.addCopy. When it fires it clears jump.
        /// </summary>
        alarmArg jumpAlarmBase;
        alarmArg movingBase;
        public bool evading
        {
            get
            {
                return _evade;
            }
            set
            {
                _evade = value;
            }
        }
         /// <summary>
         /// Equality on red, green and blue only, so two colors that differ only in alpha compare
         /// equal.
         /// </summary>
         private bool ColorE(Color A, Color B)
        {
            return A.R == B.R && A.B == B.B && A.G == B.G;
        }
            /// <summary>
            /// GetData fills the array row by row, so pixel (x, y) sits at x + y * Width. For
            /// example, in a 4-wide texture pixel (1, 2) is element 9. The result is indexed [x,
            /// y].
            /// </summary>
            private Color[,] TextureTo2DArray(Texture2D texture)
        {
            Color[] colors1D = new Color[texture.Width * texture.Height];
            texture.GetData(colors1D);

            Color[,] colors2D = new Color[texture.Width, texture.Height];
            for (int x = 0; x < texture.Width; x++)
                for (int y = 0; y < texture.Height; y++)
                    colors2D[x, y] = colors1D[x + y * texture.Width];

            return colors2D;
        }
         private bool _evade = false;
        bool jump = false;
        bool moving = true;
        alarmArg jumpAlarm = null;
        /// <summary>
        /// Hit countdown. getHit sets it to 45 and update lowers it by 1 per update. The sprite is
        /// shown only when it is divisible by 3, which makes it flicker.
        /// </summary>
        public float hurt = 0f;
        Dictionary<string, object> d = new Dictionary<string, object>();
        public int shootBuffer = 0;
        public int frequency = 10;
        /// <summary>
        /// Dash cooldown. DoDash sets it to 50 and each spawned update lowers it, with a floor of
        /// -30. A dash is allowed at 0 or below, and render starts the star swirl when it reaches
        /// -1.
        /// </summary>
        public int canevade = 0;
        public bool running = false;
        public bool hover = false;
        float stepdelay = 0f;
        Vector2 squares = new Vector2(2f, 3f);
        float delayBeforeRoll = 0f;
        float walkDelay = 0f;
        public int shootAnimation = 0;
        Vector2 swordvelo = new Vector2();
        Emitter emitter;
        Vector2 shotoffset = Vector2.Zero;
        /// <summary>
        /// -1 means no attack. GetHand maps 0 to "primary" and any other value to "secondary".
        /// </summary>
        public int attacking = -1;
        public bool doneaniamtion = false;
        float am = 1f;
        float dashswirl = 0f;
        public bool shielding = false;
        public Spritemap img;
        bool landPose = false;
        float shotSounddelay = 0f;
        float jumpCos = 0f;
        float jumpSin = 0f;
        float replenishDelay = 0f;
        /// <summary>
        /// Holds direction.X while shoot is held and 0 otherwise. While it is nonzero, walking and
        /// jumping leave the facing unchanged.
        /// </summary>
        public float directionLock = 0f;
        public Act state;
        Vector2 cameraPos = new Vector2();
        /// <summary>
        /// Advanced by 0.1 each update and further by dashswirl in render. It drives the star's
        /// orbit and the pulsing radius of the cursor ring.
        /// </summary>
        float t = 0f;
        float grayT = 0f;
        public Particle hoverparticle;
        public bool death = false;
        bool changeAnim = false;
        bool doshoot = false;
        float shotangle = 0f;
        float lockdir = 1f;
        int atkData = 0;
        public float evadeDelay = 0f;
        float evadet = 0f;
        /// <summary>
        /// Burst countdown. It is refilled to shotbuffermax (14) while shoot is held and it is
        /// empty. The weapon fires whenever it is a multiple of the fire period.
        /// </summary>
        int shotbuffer = 0;
        int shotbuffermax = 14;
        int pressamount = 0;
        int shootat = 7;
        /// <summary>
        /// Flips between 0 and 1 on each shot and is passed to the weapon.
        /// </summary>
        int shotindex = 0;
        bool buffernext = false;
        /// <summary>
        /// Set after a mid-air jump so only one is allowed. Landing or starting a dash clears it.
        /// </summary>
        bool doublejump = false;
        public Spritemap attackMap;
        float ambspd = 0f;
        /// <summary>
        /// Invulnerability countdown, 30 after a dash and 120 during death. While it is above 0,
        /// hits are ignored, afterimages are spawned and evade() can run.
        /// </summary>
        public int evadeblink = 0;
        public bool SecondCenter = false;
        TrailGraphicEntity knifestar;
        Vector2 hoverVector = Vector2.Zero;
        public bool moved = false;
        bool _invince = false;
        float ambspdy = 0f;
        int evadeLock = 0;
        /// <summary>
        /// Speed-cap multiplier. It eases toward 3 while evadeblink is above 10 and toward 2
        /// otherwise, so the cap rises just after a dash and then settles.
        /// </summary>
        float evadeadjust = 1f;
        Spritemap cursor;
        Image chargecircle;
        GraphicEntity cursorholder;
        public bool canShoot = false;
        public bool canChange = false;

        public bool doChange = false;
        float distance = 32f;
        /// <summary>
        /// The dash direction set by DoDash, which is also reused as the hover velocity target.
        /// </summary>
        Vector2 _dir;
        Vector2 evadeDirection = new Vector2();
        public Vector2 dir = new Vector2();
        /// <summary>
        /// Key history that bufferCommand compares against a key sequence, from index 0 onward.
        /// </summary>
        List<Keys> InputBuffer = new List<Keys>();
        int inputBufferDelay = 0;

        /// <summary>
        /// Sets LOADING and removes this instance from FP.world, so it is not updated as part of
        /// the scene.
        /// </summary>
        public Player() : base()
        {
            LOADING = true;
            FP.world.remove(this);
        }
        /// <summary>
        /// Adds 16 to both coordinates before the base constructor runs, and resets the static
        /// flags, which would otherwise keep the values from an earlier player.
        /// </summary>
        public Player(float x, float y) : base(x + 16, y + 16)
        {
            
            LOADING = false;
            invincible = false;
            moved = false;
            spawned = true;
            mask = colbox;
            // Vector2 is a struct, so this saves a copy of the current cap rather than a link to
            // maxSpd.
            defaultSpd = maxSpd;
            mjspd = jspd;
            // When the copied alarm fires, jump is cleared. DoJump starts a fresh copy on each
            // jump.
            jumpAlarmBase = new alarmArg(0.75f, () =>
            {
                jump = false;
            });
            movingBase = new alarmArg(10f / 60f, () =>
            {

                moving = true;
            });
            // anidone is handed to the Spritemap as a callback and only acts when the state is
            // attack.
            img = new Spritemap(Game1.Request<Texture2D>("graphics/entity/player"), 64, 64, anidone);
            img.centerOrigin();
            // Raising the origin by 4 draws the sprite 4 pixels higher relative to the entity
            // position.
            img.origin.Y += 4;
            addGraphic(img);
            emitter = new Emitter();
            addGraphic(emitter);

            layer = -3;
            type = CollideType.player;
            List<Func<object>> list = new List<Func<object>>();
            Texture2D star = Game1.Request<Texture2D>("graphics/entity/items_other");
            // Three quads are cut from 8x8 cells of a 128x128 sheet at x 104, 96 and 88 on row
            // 112. PixelToUV converts each cell to texture coordinates, and the second quad is
            // drawn 4 wide.
            Quad q1 = new Quad(star, 8,8, new Vector3(4, 4, 0));
            q1.UVPoints = Quad.PixelToUV(new Rectangle(104, 112, 8, 8), 128, 128);
            Quad q2 = new Quad(star, 4f,8f, new Vector3(4, 4, 0));
            q2.UVPoints = Quad.PixelToUV(new Rectangle(96, 112, 8, 8), 128, 128);
            Quad q3 = new Quad(star,8f,8f, new Vector3(4, 4, 0));
            q3.UVPoints = Quad.PixelToUV(new Rectangle(88, 112, 8, 8), 128, 128);
            knifestar = new TrailGraphicEntity(x, y, q1, q2, q3);
            knifestar.layer = layer - 1;
            knifestar.visible = true;
            FP.world.add(knifestar);
            state = Act.idle;
            int offset = Global.CurChar.Offset;
            // Animation frames are relative to the current character's block on the sheet. For
            // example, with an offset of 8, walk plays 8, 8, 9, 10, 10, 9.
            img.add("idle", FP.array<int>(offset+1), 1, true, 0);
            img.add("walk", FP.array<int>(offset, offset, offset+1, offset+2, offset+2, offset+1), 14, true, 0);
            img.add("crouch", FP.array<int>(offset+1), 10, false, 0);
            img.add("jump", FP.array<int>(offset+2), 10, false, 0);
            img.add("fall", FP.array<int>(offset), 10, false, 0);
            img.add("hurt", FP.array<int>(offset+5), 14, false, 0);

            // A 32-pixel cell size, so the charge circle is the 64x64 region starting at (0, 192).
            int pi3 = 32;
            chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, pi3* 6, pi3 * 2, pi3 * 2));
            chargecircle.centerOrigin();

            cursor = new Spritemap(Game1.Request<Texture2D>("graphics/entity/mob/mob_sheet_1"), new Rectangle(0, 0, 24, 24), 8, 8);
            cursor.centerOrigin();
            cursorholder = new GraphicEntity(null, 0);
            cursorholder.layer = layer - 5;
            // While focused and spawned, draws 6 cursor sprites spaced 60 degrees apart around the
            // player. They rotate with Scene.t and their radius swings between 12 and 24 with
            // |cos(t*0.5)|. The frames cycle 6, 1, 2, because frame 0 is replaced by 6.
            cursorholder.RenderScript = delegate (SpriteBatch T)
            {
                if (focused && spawned)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        cursor.frame = (i) % 3;
                        if (cursor.frame == 0) cursor.frame = 6;
                        float ef2 = 60f * i;
                        // Multiplying by -0.0174532924 turns degrees into negated radians before
                        // adding the rotation from Scene.t.
                        cursor.x = Scene.player.x + (float)Math.Cos(ef2 * -0.0174532924f + Scene.t * 0.1f) * ((float)Math.Abs(Math.Cos(t * 0.5f)) * 12 + 12f);
                        cursor.y = Scene.player.y + (float)Math.Sin(ef2 * -0.0174532924f + Scene.t * 0.1f) * ((float)Math.Abs(Math.Cos(t * 0.5f)) * 12f + 12f) - 4;
                        cursor.render(T);
                    }
                }
            };
            FP.world.add(cursorholder);
        }
        /// <summary>
        /// Only indexes 0 and 1 select an array. Any other index leaves d null.
        /// </summary>
        public Vector3 WepIndex(int index, int frame)
        {
            Vector3[] d = null;
            switch (index)
            {
                case 0: d = Player.Primary;break;
                case 1: d = Player.Secondary;break;
            }
            return d[frame];
        }
        /// <summary>
        /// When an attack animation finishes, this raises doneaniamtion and clears it again after
        /// two frames' worth of Game1.delta.
        /// </summary>
        void anidone()
        { 
            if (state == Act.attack)
            {
                doneaniamtion = true;
                Alarm.add(() =>
                {
                    doneaniamtion = false;
                }, Game1.delta * 2f);
            }
        }
        string GetHand()
        {
            return attacking == 0 ? "primary" : "secondary";
        }
        /// <summary>
        /// Draws the player, then chooses this frame's animation. The order of priority is evading,
        /// then victory, then normal movement, then hurt. A player who has not moved yet is always
        /// forced to the offset+3 pose.
        /// </summary>
        public override void render(SpriteBatch spritebatch)
        {
            int currentFrame = img.frame;
            if (spawned || hover) base.render(spritebatch);
            img.x = x;
            img.y = y;
            int childFrame = 0;
            knifestar.stretch = 1;
            knifestar.wormCount = 1;
            knifestar.priority = 1;
            knifestar.visible = false;
            knifestar.layer = layer - 10;
            // Reaching -1 happens just after the dash cooldown reopens. dashswirl then decays by
            // 0.05 per render over 20 renders, spinning the star faster.
            if (canevade == -1) dashswirl = 1f;
            if (dashswirl > 0f)
            {
                dashswirl = FP.approach(dashswirl, 0f, 0.05f);
                t = t + dashswirl * 0.15f;
            }
            if (evading)
            {
                knifestar.Position = Position;
            }
            else
            {
                Vector2 starpos = knifestar.Position;
                // Eases the star toward an orbit around the player, offset by (4, 6). The
                // horizontal radius is 32. The vertical radius is max(32, 48·cos(0.2·t·am)), so
                // the loop periodically stretches to 48.
                FP.anchorTo(ref starpos, (Position + new Vector2((float)((float)Math.Cos(t * am) * 32), (float)((float)Math.Sin(t * am) * Math.Max(32, (float)Math.Cos(t * am * 0.2f) * 48)))) - new Vector2(4, 6), 4f);
                knifestar.Position = starpos;
            }
            img.effect = direction.X == 1 ? SpriteEffects.None : SpriteEffects.FlipHorizontally;

            // Counts down once per render. A footstep plays only when it is at or below 0, and the
            // count then restarts at 15.
            stepdelay--;
            if (evading) img.frame = Global.CurChar.Offset + 2;
            else if (state == Act.victory) 
            {
                img.frame = Global.CurChar.Offset + 3;
                // Victory turns off control from within render, and also freezes the sprite on
                // offset+3.
                Global.ENABLE = ControlState.disabled;
            }
            else if (state != Act.hurt && !death)
            {
                if (hover) img.frame = Global.CurChar.Offset + 6;
                else
                {
                    if (state != Act.attack)
                    {
                        if (onGround)
                        {
                            if (spd.X != 0)
                            {
                                img.play("walk", false);

                                if (img.frame !=1 && stepdelay <= 0)
                                {
                                    stepdelay = 15f;
                                    if (!Scene.PAUSE) Sound.footstep.Play();

                                }

                            }
                            else img.play("idle");
                        }
                        else
                        {
                            // Upward or slow falls below 3 still show the jump pose. Only faster
                            // falls switch to the fall pose.
                            if (spd.Y < 3) img.play("jump");
                            else img.play("fall");
                        }

                    }
                    else
                    {
                        // During an attack, horizontal speed is cut by 20% on every render.
                        spd.X *= 0.8f;
                    }
                }
            }
            else
            {
                img.play("hurt", true);
            }
            if (!moved)
            {
                img.frame = Global.CurChar.Offset + 3;
            }
            
        }
        /// <summary>
        /// Up aims up, while down aims down only when airborne. With a vertical aim, direction.X is
        /// zeroed and its old value returned; otherwise 0 is returned. For example, facing right
        /// with up held returns 1 and leaves direction at (0, -1).
        /// </summary>
        public float setdir()
        {
            float direct = 0f;
            direction.Y = 0;
            if (Input.check(Controls.up))
            {
                direction.Y = -1;

            }
            if (Input.check(Controls.down) && !onGround) direction.Y = 1;
            if (direction.Y != 0)
            {
                direct = direction.X;
                direction.X = 0;
            }
            return direct;
        }
        public void getHit(SuperEntity E)
        {
            // Hits are ignored while any protection, time effect, death or level end is active.
            // Once boss HP reaches 0, hits are also ignored outside the tutorial room.
            if (_invince || invincible || Scene.timeStop || Global.TimeSlow || death || Global.LEVELENDING || (Global.BOSSHP <= 0d && Scene.LevelRoomName != "tutorial")) return;
            Global.LostCombo = true;
            if (!hover)
            {
                // Knocks the player one unit away from the horizontal middle of E, measured as E.x
                // plus half of E.levelWidth. The player is not knocked back while hovering.
                spd.X = (x > E.x + (E.levelWidth / 2)) ? 1 : -1;
                spd.Y = 0;
            }
            Global.HP -= E.DMG;
            Global.currenthits++;
            // Pitch by character index: 0 for index 0, 0.5 for index 1, and -0.25 for any other
            // index.
            Sound.playerhit.Pitch = Global.CharacterIndex == 0 ? 0 : Global.CharacterIndex == 1 ? 0.5f : -0.25f;
            Sound.playerhit.Play();
            hurt = 45;
            state = Act.hurt;
            // The hurt state lasts 20 frames, while hurt keeps counting down from 45 for the
            // flicker and hit immunity.
            Alarm.addFromFrames(() =>
            {
                state = Act.idle;
            }, 20);
            Scene.Emit.play(FX.HitPuff, FP.array<float>(x + FP.randrange(8u, false), y + FP.randrange(8u, false)), FX.HitPuffAnim);
            Scene.Emit.play(FX.Slash, FP.array<float>(x + FP.randrange(8u, false), y + FP.randrange(8u, false)), FX.SlashAnim);
        }
        public bool CANINPUT
        {
            get
            {
                return Global.ENABLE == ControlState.enabled;
            }
        }
        /// <summary>
        /// The crouch state is replaced by jump within the same call, so it never outlasts DoJump.
        /// Facing is updated only when moving faster than 0.5 plus the ambient speed and no
        /// direction lock is set.
        /// </summary>
        public void DoJump()
        {

            state = Act.crouch;
            
            if (Math.Abs(spd.X) > 0.5 + ambientspeed)
            {
                if (directionLock == 0)
                    direction.X = Input.check(Controls.left) ? -1 : Input.check(Controls.right) ? 1 : direction.X;
            }
            state = Act.jump;
            jump = true;
            spd.Y = -jspd;
            onGround = false;

            // A fresh copy of the template is started on every jump, so a double jump starts its
            // own timer.
            jumpAlarm = Alarm.addCopy(jumpAlarmBase);
            Sound.jump.Play();
        }
        /// <summary>
        /// Starts a dash: effects, a direction, a 50-update cooldown, 20 updates of evadeDelay for
        /// evade() to use up, and 30 updates of evadeblink invulnerability.
        /// </summary>
        void DoDash()
        {
            didEvade = true;
            Sound.dash.Play();
            Scene.Emit.play(FX.Angular, FP.array<float>(x, y, 0, 1, 60f), FX.FlashAnim);

            int amo = 90;
            // Eight bursts at 90 + 45·i degrees, alternating between medium flashes for even i and
            // tiny flashes for odd i.
            for (int i = 8; i-- > 0;)
            {
                if (i % 2 == 0)
                    Scene.Emit.play(FX.Shrink, FP.array<float>(x, y, 1.5f, amo + (45) * i, 45), FX.MedFlashAnim);
                else Scene.Emit.play(FX.Shrink, FP.array<float>(x, y, 1.5f, amo + (45) * i, 45), FX.TinyFlashAnim);
            }
            // Hovering allows eight directions, with vertical input preferred and X dropped to 0
            // if only vertical is held. On foot the dash is horizontal only and defaults to the
            // current facing.
            if (hover)
            {
                _dir.Y = Input.check(Controls.up) ? -1 : Input.check(Controls.down) ? 1 : 0;
                _dir.X = Input.check(Controls.left) ? -1 : Input.check(Controls.right) ? 1 : ((_dir.Y != 0) ? 0 : direction.X);
            }
            else
            {
                _dir.X = Input.check(Controls.left) ? -1 : Input.check(Controls.right) ? 1 : direction.X;
                _dir.Y = 0;
            }
            // When not focused, facing follows the dash. A purely vertical hover dash therefore
            // sets direction.X to 0.
            if (!focused) direction.X = _dir.X;
            canevade = 50;
            if (onGround) onGround = false;
            evadet = 1;
            evading = true;
            blink = 50f;
            evadeblink = 30;
            evadeDelay = 20f;
        }

        /// <summary>
        /// Reads 0 during time stop, while the stored value is kept for when time resumes.
        /// </summary>
        public float ambientspeed
        {
            get
            {
                return Scene.timeStop ? 0 : ambspd;
            }
            set
            {
                ambspd = value;
            }
        }
        public float ambientverti
        {
            get
            {
                return Scene.timeStop ? 0 : ambspdy;
            }
            set
            {
                ambspdy = value;
            }
        }

        public bool cangethit
        {
            get
            {
                return evadeblink <= 0 && hurt <= 0 && !invincible;
            }
        }
        public override void horizontal()
        {
            base.horizontal();
        }
        /// <summary>
        /// The order within each update is: flags and rates, death, camera, motion, hazard check,
        /// dash, landing, jumps, gravity, then horizontal input, hover and shooting. Each step
        /// reads values set by the steps before it.
        /// </summary>
        public override void update()
        {
            base.update();
            didEvade = false;
            if (hover)
            {
                ambientverti = Global.AmbientSpeedY;

                if (checkAbove() && !hover) 
                {
                    spd.Y = 1;
                }

                if (Global.ENABLE == ControlState.enabled)
                hoverVector.Y = Input.check(Controls.down) ? 1 : Input.check(Controls.up) ? -1 : 0;
            }

            if (invincible && blink <= 0f) blink = 30;
            if (Controls.CheckShoot()) directionLock = direction.X;
            else directionLock = 0f;
            focused = Controls.CheckShoot();
            // Visible only on updates where hurt is divisible by 3. For example, from 45 it shows
            // at 45, 42, 39 and so on.
            img.visible = hurt % 3 == 0 && hurt >= 0;
            if (Global.ColFlash != null)
            {
                img.shader = (evadeblink % 3 == 0 && evadeblink > 0) ? Enemy.flash : null;
            }
            if (state == Act.hurt)
            {
                if (!hover)
                spd.Y = 0;
                attacking = -1;
                doneaniamtion = true;
            }
            // Scaled by delta·60. At 60 frames per second this gives 0.2 walking, 0.8 focused and
            // 1 hovering, with gravity at 0.3 and friction at 0.2 per update.
            accl = (hover ? 1f : (!focused ? 0.2f : 0.8f)) * 60 * Game1.delta;
            grv = 18 * Game1.delta;
            fric = (fricover != 0f ? fricover : 0.2f) * 60 * Game1.delta;
            // Runs once, because death is set at the end. Input is disabled and three chained
            // events are queued: 60 updates of swirling particles, 30 updates at half time scale
            // that is restored when they end, and one final update that removes the graphic and
            // either reports the lost bonus or fades out to a scene reset.
            if (Global.HP <= 0 && !death)
            {
                MusicSound.Play(6);
                float am = -1f / (1+FP.rand(8u));
                Global.COMBOTIMER = 0;
                Global.ClearCombo();
                Global.LostCombo = true;
                SceneEventHandler deathhandle = new SceneEventHandler();
                float deathTimer = 0;
                SceneEvent intro = Events.EasyEvent(60, delegate 
                    {
                        deathTimer = 0;
                        evadeblink = 120;
                    }
                    , delegate
                    {
                        deathTimer++;
                        if (deathTimer % 3 == 0)
                        {
                            Scene.Emit.play(FX.Shrink, FP.array<float>(Position.X, Position.Y, 5, deathTimer * 5, 30), FX.StrangeMatterAnim);
                            Scene.Emit.play(FX.Shrink, FP.array<float>(Position.X, Position.Y, 5, (deathTimer + 120) * 5, 30), FX.StrangeMatterAnim);
                            Scene.Emit.play(FX.Shrink, FP.array<float>(Position.X, Position.Y, 5, (deathTimer + 240) * 5, 30), FX.StrangeMatterAnim);
                        }
                        if (deathTimer % 5 == 0)
                        {
                            Sound.twinkle.Pitch = 0f;
                            Sound.twinkle.Play();
                        }
                    }
                    , null
                , false);
                SceneEvent slowdown = Events.EasyEvent(30, delegate
                   {
                       Game1.TimeScale = 0.5f;
                   }
                    , null
                    , delegate
                    {
                        Game1.TimeScale = 1f;
                    }
                , false);
                SceneEvent removeplayer = Events.EasyEvent(1, delegate
                    {
                        graphic = null;
                        float amount = 36;
                        int ang = 10;
                        while (ang-- > 0)
                            Scene.Emit.play(FX.Shrink, FP.array<float>(Position.X, Position.Y, 5, amount * ang, 45), FX.SmokeMediumAnim);
                        Sound.impactheavy.Play();
                        Global.WhiteFlash = new Vector2(1, 0.1f);
                        // With a bonus active, the failure is shown with a penalty and
                        // Global.TestEnt.Proxy(1) runs after 2. Otherwise the current stage is
                        // recorded as failed and the scene resets through the fader.
                        if (Global.Bonused)
                        {
                            Global.Bonused = false;
                            EntityScripts.ScoreNotify("Bonus Failed...", -10000000, 1f);
                            Alarm.add(() => Global.TestEnt.Proxy(1), 2f);
                        }
                        else
                        {
                            Global.failedcurrent = Global.current;
                            FP.world.add(new Fader(true, () =>
                            {
                                Scene.reset = true;
                            return null;
                            }, 30, 0f, true));
                        }

                    }
                    , null
                    , null
                , false);
                deathhandle.AddList(
                    intro, slowdown, removeplayer
                    );
                Global.ENABLE = ControlState.disabled;
                deathhandle.Start();
                death = true;
            }
            Camera cam = Game1.cam;
            // Moves 2.5% of the way each update toward 16 times the speed. For example, at spd.X 2
            // the target is 32.
            camOffset.X = FP.lerp(camOffset.X, spd.X * 16, 0.025f);
            camOffset.Y = FP.lerp(camOffset.Y, spd.Y * 16, 0.025f);
            float startx = x;
            float starty = y;
            // Position is moved only so the camera target below is computed from the lerped point.
            // x and y are restored straight after.
            if(SecondCenter && SecondCameraPos != Vector2.Zero)
            {
                Position = FP.lerp(Position, SecondCameraPos, CamLerp);
            }
            float toCamx = (float)(x + (Game1.WIDTH / 2f) + camOffset.X);
            float toCamy = (float)(y + 90 + camOffset.Y);

            x = startx;
            y = starty;

            float X1 = 0.2f;
            float Y1 = 0.15f;
            // Inside a camera lock, the target is clamped to the lock's bounds and the follow rate
            // rises to 0.5 on each locked axis.
            CameraLock lock1 = (CameraLock)collide(CollideType.camera, x, y);
            if (lock1 != null)
            {
                if (lock1.LockX)
                {
                    toCamx = FP.clamp(toCamx, lock1.x + Game1.WIDTH, lock1.x + lock1.levelWidth);
                    X1 = 0.5f;
                }

                if (lock1.LockY)
                {
                    toCamy = FP.clamp(toCamy, lock1.y + Game1.HEIGHT, lock1.y + lock1.levelHeight);
                    Y1 = 0.5f;
                }
            }

            t += 0.1f;
            grayT += 0.01f;
            // Ceiling keeps the camera on whole pixels. The camera moves here only when it is in
            // the Free state.
            if(Game1.cam.state == CameraState.Free) Game1.cam.Pos = new Vector2((float)Math.Ceiling(FP.lerp(cam.Pos.X, toCamx, X1)), (float)Math.Ceiling(FP.lerp(cam.Pos.Y, toCamy, Y1)));
            shotSounddelay--;
            if (Global.ENABLE == ControlState.enabled)
                img.angle = 0f;
            if (onGround) spd.Y = 0;
            if (!death) motion();
            else spd = Vector2.Zero;
            // The hurtbox is used only for the hazard test. MaskMain is restored below, before the
            // landing and wall checks.
            mask = hurtbox;
            List < Entity > hurteds = collideList(CollideType.hazard | CollideType.bullethazard, x, y).Where(_e => (_e as SolidEntity).ishazard || _e is Bullet).ToList();
            if (hurteds.Count > 0) System.Console.WriteLine("aa");
            Entity hurted = hurteds.Count > 0 ? hurteds.First() : null;

            Enemy hurted2 = null;
            Bullet hurted3 = null;
            if (hurted != null)
            {
                if (hurted is Enemy) hurted2 = (Enemy)hurted;
                else if (hurted is Bullet) hurted3 = (Bullet)hurted;
                else hurted2 = null;
            }

           // A hit needs no invulnerability, no hurt countdown, no dash in progress, and a
           // touching Enemy or Bullet flagged as a hazard.
           if (evadeblink == 0 && hurt == 0 && (hurted2 != null || hurted3 != null) && !evading)
            {
                if (( (hurted as Enemy) != null && (hurted as Enemy).ishazard) || (hurted as Bullet) != null && (hurted as Bullet).ishazard) getHit((SuperEntity)hurted);
            }
            hurt -= hurt > 0 ? 1 : 0;
            evadeblink -= evadeblink > 0 ? 1 : 0;
            mask = MaskMain;

            if (spawned && state != Act.victory)
            {
                // Dashing resets the mid-air jump, so one more air jump is allowed after a dash.
                if (Controls.PressedEvade() && canevade <= 0) {

                    if (doublejump) doublejump = false;
                    DoDash();
                }
                if (evadeblink > 0 || Global.TimeSlow)
                {
                    
                    // evade() runs only inside this block. Because evadeblink (30) outlasts
                    // evadeDelay (20), each dash can finish.
                    if (Scene.t % 2 == 0) Scene.BackAfterimages.Add(img, Global.TimeSlow ? 0.05f : 0.07f, !Scene.timeStop);
                    if (evading) evade();    
                }
                if (canevade > -30) canevade--;
            }
            if (!onGround)
            {
                // Hitting a ceiling while rising ends the rise with a small downward speed.
                if (spd.Y < 0)
                {
                    if (checkAbove())
                    {
                        state = Act.fall;
                        spd.Y = 0.5f;
                    }
                }
                if (spd.Y >= 0)
                {
                    if (checkBelow(MaskLarge) && !hover)
                    {
                        // The dust count grows with landing speed as floor(spd.Y/2)+2, so a
                        // landing at 6 gives 5 puffs. They alternate sides and are staggered by
                        // 0.01.
                        if (spawned)
                            for (int i = (int)Math.Floor(spd.Y / 2) + 2; i-- > 0;)
                            {
                                // Copies the loop counter so each delayed lambda keeps its own
                                // value rather than the shared counter.
                                int n = i;
                                Alarm.add(() => Scene.Emit.play(FX.Shrink, FP.array<float>(x + (n % 2 == 0 ? -5 : 5), y + 10 + FP.randrange(3u, false), 0.5f, FP.LerpAngle((n % 2 == 0) ? 180 : 0, 90, FP.rand(50u) * 0.01f), 60), FX.TinyFlashAnim), 0.02f + (n*0.01f));
                            }
                        // Landing sounds by speed: a footstep between 0.4 and 5, and a heavy
                        // impact above 5.
                        if (spd.Y < 5 && spd.Y > 0.4f) Sound.footstep.Play();
                        if (spd.Y > 5) Sound.impactsoft.Play();
                        spd.Y = 0;
                        if (Math.Abs(spd.X) < 0.6f) landPose = true;
                        onGround = true;
                        y = (float)Math.Ceiling(y);
                        x = (float)Math.Ceiling(x);
                    }
                }
            }
            else
            {
                if (!checkBelow(MaskLarge)) onGround = false;
            }

            // This air jump check runs before the drop-through and grounded checks, so a jump
            // pressed in the air is handled only here.
            if (state != Act.victory &&!onGround && !hover && !doublejump && Controls.PressedJump())
            {
                DoJump();
                doublejump = true;
            }

            // Dropping through clears onGround before the grounded block, so the same jump press
            // does not also trigger a grounded jump. ignorejumpthrough lasts 5 frames.
            if (onGround && Input.check(Controls.down) && Controls.PressedJump() && checkJumpThrough() && CANINPUT)
            {
                ignorejumpthrough = true;
                onGround = false;
                Alarm.addFromFrames(() =>
                {
                    ignorejumpthrough = false;


                }, 5);
            }
            if (onGround)
            {
                doublejump = false;
                ignorejumpthrough = false;
                delayBeforeRoll = -2;
                if (!Controls.CheckJump())
                {
                    jspd = mjspd;
                }
                if (spawned && Controls.PressedJump() && CANINPUT)
                {
                    DoJump();
                }
                evadeLock = 1;
            }
            else
            {
                if (delayBeforeRoll > 0)
                {
                    delayBeforeRoll--;
                }
                if (spd.Y > 0)
                {
                    // At 60 frames per second this adds 0.3 per falling update and reaches the cap
                    // of 10 after about 34 updates. The fall target then rises from 4 to 14.
                    yMaxChange += grv * (10 * Game1.delta * 60f);
                    yMaxChange = Math.Min(10, yMaxChange);
                }
                else
                {
                    yMaxChange = 0;
                }
                if (!hover && !evading)
                    spd.Y = FP.approach(spd.Y, maxSpd.Y * 0.5f + yMaxChange, grv);
            }
            if (!onGround || state == Act.attack)
            {
                replenishDelay = FP.approach(replenishDelay, 30, 1);
            }
             
            // During cutscenes the player only slows down, unless running. While hovering,
            // vertical speed slows down as well.
            if (Global.ENABLE == ControlState.cutscene)
            {
                if (state != Act.run)
                    spd.X = FP.approach(spd.X, 0, fric * 2);
                if (hover)
                    spd.Y = FP.approach(spd.Y, 0, fric * 2);
            }
            else
            {
                // The first input or non-idle state counts as moved. Until then horizontal speed
                // is pulled toward 0 and the spawn pose is held.
                if (!moved && spawned && (Controls.CheckAny() || state != Act.idle)) { moved = true; }
                if (!CANINPUT || !spawned || !moved)
                {
                    spd.X = FP.approach(spd.X, 0, 1);

                }
                else
                {
                    if (state == Act.victory) return;
                    if (!hover)
                    {
                        // This branch is not hovering, so the easing rate is 0.1. The cap is
                        // maxSpd.X times evadeadjust, which is about 6 just after a dash and
                        // settles to 4.
                        evadeadjust = FP.lerp(evadeadjust, (Math.Max(0, evadeblink - 10) == 0 ? 2 : 3), hover ? 1f : 0.1f);
                        if (!evading) spd.X = MathHelper.Clamp(spd.X, -maxSpd.X * evadeadjust, maxSpd.X * evadeadjust);


                        // Steering applies with exactly one of left or right held, while hurt, or
                        // while airborne. Here hover is false, so the last clause reduces to being
                        // airborne.
                        if (moving && (((Input.check(Controls.right) || Input.check(Controls.left)) && !(Input.check(Controls.right) && Input.check(Controls.left))) || state == Act.hurt || (!onGround && (onGround || !hover))))
                        {
                            if (!evading && state != Act.attack)
                            {
                                if (Input.check(Controls.left))
                                {
                                    if (Scene.t % 16 == 0 && onGround) Scene.BackEmit.play(FX.Angular, FP.array<float>(x + 6, y + 10 + FP.randrange(3u, false), 0.25f + System.Math.Abs(spd.Y), 90, 15), FX.SmokeAnim);
                                    if (directionLock == 0) direction.X = -1;
                                    // Pressing against the current motion shows the skid frame and
                                    // brakes by fric. Otherwise the player accelerates toward its
                                    // target speed.
                                    if (spd.X > 0)
                                    {
                                        if ((hover || onGround) && (state != Act.attack && shootBuffer == 0 && !focused) && !hover) img.frame = Global.CurChar.Offset + 4;
                                        if (!onGround && !hover)
                                        {
                                            spd.X = FP.approach(spd.X, 0, fric);
                                        }
                                        else spd.X = FP.approach(spd.X, 0, fric);
                                    }
                                    else spd.X = FP.approach(spd.X, (float)Math.Min(-0.5, ambientspeed - maxSpd.X * ((focused && evadeblink == 0) ? (hover ? 0.5f : 0.75f) : evadeadjust / 2)), accl);

                                }
                                if (Input.check(Controls.right))
                                {
                                    if (Scene.t % 16 == 0 && onGround) Scene.BackEmit.play(FX.Angular, FP.array<float>(x - 6, y + 10 + FP.randrange(3u, false), 0.25f + System.Math.Abs(spd.Y), 90, 15), FX.SmokeAnim);


                                    if (directionLock == 0) direction.X = 1;
                                    if (spd.X < 0)
                                    {
                                        if ((hover || onGround) && (state != Act.attack && shootBuffer == 0 && !focused) && !hover) img.frame = Global.CurChar.Offset + 4;
                                        if (!onGround && !hover)
                                        {
                                            spd.X = FP.approach(spd.X, 0, fric);
                                        }
                                        else spd.X = FP.approach(spd.X, 0, fric);
                                    }
                                    else
                                        spd.X = FP.approach(spd.X, ambientspeed + maxSpd.X * ((focused && evadeblink == 0) ? (hover ? 0.5f : 0.75f) : evadeadjust / 2), accl);

                                }

                            }
                        }
                        else
                        {
                            // With no steering input, speed drifts toward the ambient speed at
                            // twice the friction.
                            spd.X = FP.approach(spd.X, ambientspeed, fric * 2);
                        }
                        if (shootBuffer > 0 && onGround) spd.X *= 0.8f;
                        // Pushing into a wall brakes at twice the acceleration.
                        if (((checkRight() && spd.X > 0) || (checkLeft() && spd.X < 0))) spd.X = FP.approach(spd.X, 0, accl * 2);
                    }
                    else
                    {
                        // Builds an eight-direction input and moves speed halfway toward a speed-2
                        // vector at that angle, with ambient speed added to X. For example,
                        // up-right gives about (1.41 + ambient, -1.41). With no input, atan2(0, 0)
                        // is 0, so the target is (ambient, 0).
                        Vector2 norm = new Vector2(Input.check(Controls.left) ? -1 : Input.check(Controls.right) ? 1 : 0, Input.check(Controls.up) ? -1 : Input.check(Controls.down) ? 1 : 0);
                        if (!focused && norm.X != 0) direction.X = norm.X;
                        float angleMut = (float)Math.Atan2(norm.Y, norm.X);
                        _dir = new Vector2(norm.X != 0 ? (float)Math.Cos(angleMut) * 2 + ambientspeed : ambientspeed, (float)Math.Sin(angleMut) * 2);
                        spd = FP.lerp(spd, _dir, 0.5f);
                    }
                    // Parsed as (not shooting and character 0) or any other character, so looping
                    // stays possible only for character 0 while shoot is held.
                    if (!Controls.CheckShoot() && Global.CharacterIndex == 0 || Global.CharacterIndex != 0)
                    {
                        Sound.playershoot.Loop = false;
                    }
                    if (Controls.PressedItem() && Global.MP > 0f)
                    {
                        Global.Weapons[1].use(new float[] { Global.MP });
                    }

                    if (shotbuffer > 0)
                    {
                        // The fire period is 7 when hovering, otherwise the weapon's frame value.
                        // The check runs before the decrement, so with a period of 7 a 14-update
                        // burst fires at 14 and at 7, two shots per burst.
                        if ((shotbuffer % (hover ? 7 : Global.Weapons[0].frame)) == 0)
                        {
                            shotindex++;
                            shotindex %= 2;
                            Global.Weapons[0].use(FP.array<float>(1, shotindex));
                        }
                        shotbuffer--;
                    }

                    // Holding shoot refills the buffer as soon as it empties, giving continuous
                    // bursts. The refill follows the fire step, so the first shot comes on the
                    // next update.
                    if (Controls.CheckShoot() && shotbuffer <= 0)
                    {
                        if (shotbuffer > 0 && !buffernext)
                        {
                            buffernext = true;
                        }
                        else
                        {

                            shotbuffer = shotbuffermax;
                            buffernext = false;
                        }
                        if (shotbuffer < 0) shotbuffer = 0;
                    }
                    // Frame numbers here are absolute sheet frames and do not include the
                    // character offset.
                    canShoot = FP.anyof(img.frame, new int[] { 17, 25 });
                    // Parsed as (one of these frames and attacking) or not attacking.
                    canChange = FP.anyof(img.frame, new int[] { 20, 21, 22, 27, 19, 18, 26 }) && state == Act.attack || state != Act.attack;

                    replenishDelay = FP.clamp(replenishDelay, 0f, 30f);
                    emitter.update();
                }
            }
        }
        /// <summary>
        /// Returns from + (to - from) · step. For example, from 10, to 50 and step 0.25 give 20.
        /// </summary>
        float lerpAngle(float from, float to, float step)
        {
            float l1 = to - from;
            float l2 = from - to;
            float lerp = (Math.Abs(l1) <= Math.Abs(l2) ? l1 : l2) * step;
            return from + lerp;
        }

        Vector2 Lerp(Vector2 v1, Vector2 v2, float amount)
        {
            return new Vector2(MathHelper.Lerp(v1.X, v2.X, amount), MathHelper.Lerp(v1.Y, v2.Y, amount));
        }
        /// <summary>
        /// Signed difference from angle1 to angle2, folded into [-180, 180). For example, 350 to 10
        /// gives -160, which becomes 200 after the modulo steps and 20 after subtracting 180.
        /// </summary>
        public static double AngleDifference(double angle1, double angle2)
        {
            double difference = angle2 - angle1 + 180.0;
            return (difference % 360.0 + 360.0) % 360.0 - 180.0;
        }
        void clearBuffer()
        {
            InputBuffer = new List<Keys>(); 
        }
        /// <summary>
        /// The dash speed eases from a burst (8 on foot, 5 hovering, times _dir.X) down to half of
        /// maxSpd.X as evadeDelay falls from 20 to 0. For example, at a delay of 10 on foot with
        /// maxSpd.X 2, the speed is lerp(8, 1, 0.5) = 4.5.
        /// </summary>
        void evade()
        {
            if (evadeDelay > 0) evadeDelay--;
            spd.X = FP.lerp(_dir.X * (hover ? 5 : 8), _dir.X * (maxSpd.X * (hover ? 0.5f : 0.5f)), FP.clamp(1 - (evadeDelay / 20f), 0f, 1f));
            // A jump press before the air jump is used ends the dash at once, and the vertical
            // speed is left unchanged for that update.
            if (Controls.PressedJump() && !doublejump) evadeDelay = 0;
            else
            {
                float compu = 0.45f;
                // Vertical dash speed eases from 3.6 to 1.8 (with maxSpd.Y 8) along _dir.Y.
                spd.Y = FP.lerp(_dir.Y * (8 * compu), _dir.Y * (maxSpd.Y * (hover ? 0.5f : 0.5f) * compu), FP.clamp(1 - (evadeDelay / 20f), 0f, 1f));
            }
            // While vertical ambient speed is nonzero, the player is pushed down a pixel at a time
            // until no level geometry lies one pixel above.
            while (Bullet.ambientspeedy != 0 && touch(CollideType.level, x, y - 1))
            {
                y += 1;
            }
            if (evadeDelay <= 0)
            {
                evading = false;
            }
        }
        /// <summary>
        /// True only when the buffer holds at least as many keys as the template and the first
        /// entries match it in order. A match clears the buffer. An empty template returns false.
        /// </summary>
        bool bufferCommand(Keys[] keys)
        {
            Keys[] rekeys = keys.Reverse().ToArray();
            bool co = false;
            if (InputBuffer.Count >= keys.Length)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    Console.WriteLine("Template:{0} Current:{1}", keys[i], InputBuffer[i]);
                    if(InputBuffer[i] != keys[i])
                    {
                        co = false;
                        break;
                    }
                    else
                    {
                        co = true;
                    }
                }
            }
            if (co) InputBuffer.Clear();
            return co;
        }
        
    }
}
