/*
 * Nested helpers of LiteScripts run a stage's opening and its backdrops, each split into an update
 * callback that takes an object and a render callback that takes a SpriteBatch. PlayerEntrance
 * moves a per-character entrance along the timers t, t0, t1, t2 and t3; its update advances them
 * and its two render methods draw the door, portal or falling player from the same values. The
 * three background classes each advance a time value from boss health and camera x, then draw a 3D
 * model with additive blending in one to three passes. CloudRide draws a cloud and a riding frame
 * under the player, and StageBanner schedules the title banner as a timed event list and pins the
 * player's height until dropPlayer is set. Most shared state is static (Global, Scene,
 * Player.spawned), and these methods write it directly.
 */
using System;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Entities;
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework.Input;
namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        private sealed partial class PlayerEntrance
        {
            /// <summary>
            /// Advances the entrance by one frame. It branches first on p.hover (fly-in) and then
            /// on Global.CharacterIndex (0 door, 1 sparkle, 2 drop). Player.spawned stays false
            /// while a sequence runs and turns true when it finishes, and E is removed from the
            /// world at the end.
            /// </summary>
            public void UpdateEntrance(object o)
            {

                // The first call only bumps the counter, so the entrance logic starts on the
                // second call.
                this.started += 1;
                if (this.started > 1)
                {
                    // Fly-in: t gains half of Elapsed per call, so it takes about two seconds to
                    // reach 1. The backInOut easing overshoots at both ends, so the player dips
                    // past the start and end points.
                    if (this.p.hover)
                    {
                        this.p.moved = true;
                        if (this.t < 1f)
                        {
                            // lerp(1, 0.01, quintOut(t)) sets HP to 1 at t = 0 and 0.01 at t = 1,
                            // with most of the change early because of the quintic ease-out.
                            if (Global.CharacterIndex == 2)
                            {
                                Global.HP = FP.lerp(1f, 0.01f, Easing.quintOut(FP.clamp(this.t, 1f, 0f)));
                            }
                            Player.spawned = false;
                            this.t += World.Elapsed * 0.5f;
                            this.p.x = FP.lerp(this.cam.x - 180f, this.cam.x + 64f, Easing.backInOut(this.t));
                            this.p.y = FP.lerp(this.cam.y + 120f, this.cam.y + 90f, Easing.backInOut(this.t));
                            // Pins the view to the cam entity offset by (320, 180) on every fly-in
                            // frame, so the camera holds still while the player crosses it.
                            Game1.cam.Pos = this.cam.Position + new Vector2(320f, 180f);
                            return;
                        }
                        Player.spawned = true;
                        FP.world.remove(this.E);
                        return;
                    }
                    else
                    {
                        // Character 0 door sequence. t0 is a short delay, t raises and fades in
                        // the door, and t2 swings it open. t1 then waits before retract, which
                        // closes the door (t2) and fades it out (t) in reverse order.
                        if (Global.CharacterIndex == 0)
                        {
                            // The retract runs in stages: t2 falls at three per second (about a
                            // third of a second), then t falls at the same rate, and only when
                            // both reach zero is the entity removed and p.moved set.
                            if (this.retract)
                            {
                                this.E.layer = -1;
                                if (this.t2 > 0f)
                                {
                                    // The clamp stops t2 at exactly 0, so the next frame moves on
                                    // to the t stage rather than going negative.
                                    this.t2 = FP.clamp(this.t2 - World.Elapsed * 3f, 0f, 1f);
                                }
                                else
                                {
                                    if (this.t > 0f)
                                    {
                                        this.t -= World.Elapsed * 3f;
                                    }
                                    else
                                    {
                                        if (this.t <= 0f)
                                        {
                                            FP.world.remove(this.E);
                                            this.p.moved = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // t0 grows at twice Elapsed (see the else branch), so the door
                                // waits about half a second before appearing.
                                if (this.t0 > 1f)
                                {
                                    this.E.layer = -1;
                                    if (this.t < 1f)
                                    {
                                        // The jump sound plays once, pitched down, as t passes
                                        // 0.3. soundplayed keeps it from repeating on later
                                        // frames.
                                        if (this.t >= 0.3f && !this.soundplayed)
                                        {
                                            Sound.jump.Pitch = -0.4f;
                                            Sound.jump.Play();
                                            this.soundplayed = true;
                                        }
                                        // t rises over about two seconds. During that time the
                                        // player is hidden and marked unmoved, and input is
                                        // disabled.
                                        this.t += World.Elapsed / 2f;
                                        Player.spawned = false;
                                        this.p.moved = false;
                                        Global.ENABLE = ControlState.disabled;
                                    }
                                    else
                                    {
                                        // Door opening: t2 rises at four per second, about a
                                        // quarter second. The t2 == 0 test is true only on the
                                        // first frame of this stage, so the impact sound plays
                                        // once and the jump pitch is restored for later use.
                                        if (this.t2 < 1f)
                                        {
                                            if (this.t2 == 0f)
                                            {
                                                Sound.impactsoft.Play();
                                                Sound.jump.Pitch = 0f;
                                            }
                                            this.t2 += World.Elapsed * 4f;
                                            this.E.layer = -4;
                                            // t3 advances in step with t2 while the door opens.
                                            this.t3 += World.Elapsed * 4f;
                                        }
                                        else
                                        {
                                            // On the first frame controls come back, p.moved is
                                            // cleared, so only movement after this point speeds up
                                            // the wait below.
                                            if (Global.ENABLE != ControlState.enabled)
                                            {
                                                this.p.moved = false;
                                            }
                                            Global.ENABLE = ControlState.enabled;
                                            // t1 normally gains Elapsed/2 and reaches 1 in about
                                            // two seconds. If the player has moved it gains 1.5 ×
                                            // Elapsed instead, about 0.67 s, after which retract
                                            // begins.
                                            if (this.p.moved)
                                            {
                                                this.t1 += World.Elapsed;
                                            }
                                            if (this.t1 < 1f)
                                            {
                                                this.t1 += World.Elapsed / 2f;
                                            }
                                            else
                                            {
                                                this.retract = true;
                                            }
                                        }
                                        // Runs on every frame after t reaches 1, including while
                                        // the door is still opening, so the player counts as
                                        // spawned as soon as the door is up.
                                        Player.spawned = true;
                                    }
                                }
                                else
                                {
                                    this.p.moved = false;
                                    this.t0 += World.Elapsed * 2f;
                                }
                            }
                        }
                        // Character 1 sparkle: t1 gives half a second of delay at twice Elapsed,
                        // then t climbs at 0.6 per second up to 1.25, about 2.1 s. The sparkle's
                        // screen x runs from -64 toward 384.
                        if (Global.CharacterIndex == 1)
                        {
                            if (this.t < 1.25f)
                            {
                                if (this.t1 > 1f)
                                {
                                    this.t += World.Elapsed * 0.6f;
                                }
                                else
                                {
                                    this.t1 += World.Elapsed * 2f;
                                }
                                // x is relative to the camera's left edge. RenderEntrance adds
                                // Game1.cam.UnCentered.X back to place img in the world.
                                this.x = (int)FP.lerp(-64f, 384f, Easing.cubeInOut(this.t));
                                // The player is spawned once the sparkle passes the player's
                                // screen x (p.x minus the camera's left edge). Until then the
                                // player stays hidden and unmoved.
                                if (this.x >= this.p.x - Game1.cam.UnCentered.X)
                                {
                                    Player.spawned = true;
                                }
                                else
                                {
                                    Player.spawned = false;
                                    this.p.moved = false;
                                }
                                // Every fifth Scene.t tick, a twinkle plays while the image is
                                // within the 320-pixel view. Its volume is (1 − t) × VOLUMEMID,
                                // clamped, so at t = 0.5 it is half VOLUMEMID and from t = 1 it is
                                // silent.
                                if (Scene.t % 5 == 0)
                                {
                                    if (this.img.x > Game1.cam.UnCentered.X && this.img.x < (Game1.cam.UnCentered.X + 320f))
                                    {
                                        Sound.twinkle.Play();
                                        Sound.twinkle.Volume = FP.clamp(1f - this.t, 0f, 1f) * Sound.VOLUMEMID;
                                    }
                                }
                            }
                            else
                            {
                                // After the sparkle ends, the twinkle volume is reset to the low
                                // level before the entity is removed.
                                Sound.twinkle.Volume = Sound.VOLUMELOW;
                                FP.world.remove(this.E);
                                this.p.moved = true;
                            }


                            // Every fifth tick, two particles are emitted at the sparkle with
                            // independent random angles. Spread c = t × 90: at t = 0 angles fall
                            // in 135 to 225, at t = 1 in 90 to 270. Size 5 + (1 − t) × 10 shrinks
                            // from 15 to 5.
                            if(Scene.t % 5 == 0)
                            {
                                var c = this.t * 90f;
                                Scene.Emit.play(FX.Shrink, new float[] { this.img.x + 0 * 10, this.img.y, 5f + (1f - this.t) * 10f, 135 - (c / 2) + (FP.random) * (90 + c), 10f, -1 },
                                   FX.StrangeMatterAnim);
                                Scene.Emit.play(FX.Shrink, new float[] { this.img.x + 0 * 10, this.img.y, 5f + (1f - this.t) * 10f, 135 - (c / 2) + (FP.random) * (90 + c), 10f, -1 },
                                     FX.StrangeMatterAnim);
                            }
                        }

                      
                        // Character 2 drop: t waits one second, t2 drops the player over half a
                        // second (the fall offset is drawn in RenderEntrance), then t3 drives the
                        // landing.
                        if (Global.CharacterIndex == 2)
                        {
                            if (this.t < 1f)
                            {
                                Player.spawned = false;
                                p.moved = false;
                                this.t += World.Elapsed;
                            }
                            else
                            {
                                if (this.t2 < 1f)
                                {
                                    this.t2 += World.Elapsed * 2f;
                                    // Holds the player image at a half-turn (−π radians) while it
                                    // falls.
                                    this.p.img.angle = -3.1415927f;
                                }
                                else
                                { 

                                    // t3 is still 0 only on the first landing frame, so the shake,
                                    // heavy impact and smoke burst fire once.
                                    if(t3 == 0)
                                    {
                                     
                                        Scene.DoShake = new Vector3(3, 3, 15);
                                        Sound.impactheavy.Play();

								        // With i = 4, `i-- > 0` runs the body for i = 3, 2, 1, 0.
								        int i = 4;
								        while (i-->0)
								        {
											// Each delegate captures its own copy. Capturing i
											// itself would leave every alarm reading its final
											// value of −1.
											int _i = i;
											// Delays are 0.02 + _i × 0.01, so the puffs come at
											// 0.05, 0.04, 0.03 and 0.02. Even _i puffs start 1 px
											// left and aim from 180 degrees; odd ones start 1 px
											// right and aim from 0. Each is pulled a random amount
											// toward 90.
											Alarm.add(delegate
											{
												Scene.Emit.play(FX.Shrink, new float[5]
												{
													p.x + (_i % 2 == 0 ? -1 : 1),
													p.y + 10f + FP.randrange(3u),
													2f,
													FP.LerpAngle((_i % 2 == 0) ? 180 : 0, 90, FP.rand(50u) * 0.01f),
													60f
												}, FX.SmokeSlowAnim);
												Scene.Emit.play(FX.Shrink, new float[5]
												{
													p.x + (_i % 2 == 0 ? -1 : 1),
													p.y + 10f + FP.randrange(3u),
													1.5f,
													FP.LerpAngle((_i % 2 == 0) ? 180 : 0, 90, FP.rand(50u) * 0.01f),
													120f
												}, FX.StrangeMatterAnim);
											}, 0.02f + _i * 0.01f);
										}
									}

                                    // t3 gains Elapsed/2, so the landing phase lasts about two
                                    // seconds. HP is ramped the same way as in the fly-in, except
                                    // in the room named "tutorial".
                                    if (t3 < 1f)
                                    {
                                        if (Scene.LevelRoomName != "tutorial")
                                        {
                                            Global.HP = FP.lerp(1f, 0.01f, Easing.quintOut(FP.clamp(t3, 1f, 0f)));
                                        }
                                        Console.WriteLine("PENIS {0}", Scene.LevelRoomName);                

                                        t3 += World.Elapsed / 2f;
                                    }
                                    else
                                    {
                                        // After the landing phase, the player is marked spawned
                                        // and the entrance entity is removed.
                                        Player.spawned = true;
                                        FP.world.remove(E);
                                    }
                                  
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Draws the shaded interior of character 0's door. It also sets x and y, which
            /// RenderEntrance reads to place the frame and leaves.
            /// </summary>
            public void RenderDoorMask(SpriteBatch T)
            {
                if (!this.p.hover)
                {
                    // Two pixels right of the player's start x.
                    x = Scene.player.startX + 2;



                    // _y follows p.y until t1 starts counting, then stays fixed, so the door's
                    // base stops moving once the waiting stage begins.
                    if (t1 == 0)
                    {
                        _y = p.y;
                    }

                    // The door rises 41 px as t goes from 0 to 1: y = _y + 6 at t = 0 and _y − 35
                    // at t = 1. The clamp keeps backInOut's overshoot from pushing it past those
                    // ends.
                    y = _y + 5 - FP.clamp(Easing.backInOut(this.t), 0f, 1) * 41 + 1;
     
                    doormask.x = this.x;

                    doormask.y = this.y;

                    doormask.shader = Global.BlackMask;


                    // The mask shader is reconfigured every frame: the door texture as the mask, a
                    // fixed distortion centre, and a time vector.
                    Global.BlackMask.Parameters["MaskTexture"].SetValue(Global.DOOR_TEXTURE);

                    
                    Global.BlackMask.Parameters["texdistort"].SetValue(new Vector2(0.5f, 0.5f));


                    var j = (Scene.t);

                    // The time vector's x sways by ±0.005 with cos(Scene.t × 0.1), and its y
                    // climbs by 0.001 per tick, so the masked pattern both wobbles and scrolls.
                    Global.BlackMask.Parameters["time"].SetValue(new Vector2((float)Math.Cos(Scene.t * 0.1f) * 0.005f, (j) * 0.001f));

                    // The mask is drawn only once the door has fully risen (t ≥ 1), and it stops
                    // once retract has closed the door (t2 back to 0).
                    if (!(this.retract && this.t2 <= 0f) && this.t >= 1f)
                    {
                        this.doormask.render(T);
                    }
                }
            }

            public void RenderEntrance(SpriteBatch T)
            {
                // face copies img's position as it stands before the character 1 branch below
                // moves img.
                face.x = img.x;
                face.y = img.y;

                if (!this.p.hover)
                {
                    if (Global.CharacterIndex == 0)
                    {
                        // The ref locals write the alpha straight into the Color fields of the
                        // frame and door. All three pieces share 255 × t, so t = 0.5 gives 127.
                        ref Color color = ref this.doorframe.color;
                        ref Color color2 = ref this.door.color;
                        byte a;
                        this.doormask.color.A = (a = (byte)(255f * FP.clamp(this.t, 0f, 1f)));
                        color2.A = a;
                        color.A = a;
                        this.doorframe.x = x;
                        this.doorframe.y = y;
                        this.doorframe.render(T);
                        this.door.x = x;
                        this.door.y = y;
                        if (this.retract)
                        {
                            // Leaf width is 1 − ease(t2) × 1.5: 1 when closed and −0.5 when t2 =
                            // 1, so the leaf swings past its hinge. Retract uses quintIn, which
                            // closes slowly at first, while opening uses circOut.
                            this.door.scaleX = 1f - Easing.quintIn(this.t2) * 1.5f;
                            this.door.flip(1, 1);
                            this.door.render(T);
                            // Once the leaf has turned past 0.9, 37 one-pixel rows draw its edge:
                            // a 2-px strip fading red to black and a 1-px strip fading white to
                            // red, both at alpha t.
                            if (this.door.scaleX < 0.9f)
                            {
                                for (int i = 0; i < 37; i++)
                                {
                                    Primitives2D.FillRectangle(T, new Vector2(this.door.x + this.door.offset.X + 25f * this.door.scaleX - 1f - FP.sign(-this.door.scaleX), this.door.y + 11f + (float)i), new Vector2(2f, 1f), Color.Lerp(new Color(Color.Red, this.t), new Color(Color.Black, this.t), (float)i / 37f));
                                    Primitives2D.FillRectangle(T, new Vector2(this.door.x + this.door.offset.X + 25f * this.door.scaleX - 1f, this.door.y + 11f + (float)i), new Vector2(1f, 1f), Color.Lerp(new Color(Color.White, this.t), new Color(Color.Red, this.t), (float)i / 37f));
                                }
                            }
                            // The other leaf mirrors the first. Negating the scale and shifting by
                            // the clamped value, for example scaleX −0.5 becoming 0.5, moves x
                            // left by half the door width, while a positive first scale such as
                            // 0.4 clamps to 0 and gives no shift.
                            this.door.scaleX = -this.door.scaleX;
                            this.door.x -= FP.clamp(this.door.scaleX, 0f, 1f) * (float)this.door.width;
                            this.door.flip(-1, 1);
                            this.door.render(T);
                        }
                        else
                        {
                            this.door.scaleX = 1f - Easing.circOut(this.t2) * 1.5f;
                            this.door.flip(1, 1);
                            this.door.render(T);
                            if (this.door.scaleX < 0.9f)
                            {
                                for (int j = 0; j < 37; j++)
                                {
                                    Primitives2D.FillRectangle(T, new Vector2(this.door.x + this.door.offset.X + 25f * this.door.scaleX - 1f - FP.sign(-this.door.scaleX), this.door.y + 11f + (float)j), new Vector2(2f, 1f), Color.Lerp(new Color(Color.Red, this.t), new Color(Color.Black, this.t), (float)j / 37f));
                                    Primitives2D.FillRectangle(T, new Vector2(this.door.x + this.door.offset.X + 25f * this.door.scaleX - 1f, this.door.y + 11f + (float)j), new Vector2(1f, 1f), Color.Lerp(new Color(Color.White, this.t), new Color(Color.Red, this.t), (float)j / 37f));
                                }
                            }
                            this.door.scaleX = -this.door.scaleX;
                            this.door.x -= FP.clamp(this.door.scaleX, 0f, 1f) * (float)this.door.width;
                            this.door.flip(-1, 1);
                            this.door.render(T);
                        }
                    }
                    // Character 1 draws the same image twice at the sparkle. The front frame is
                    // faint (alpha 64), larger and spins at 0.3 rad per tick; the back frame is
                    // alpha 128, smaller and spins at 0.1 rad per tick.
                    if (Global.CharacterIndex == 1)
                    {
                        img.x = Game1.cam.UnCentered.X + x;
                        img.y = p.y - 8;
                        Global.Outline.Parameters["outlinecolor"].SetValue(Color.Black.ToVector4());
                        this.img.frame = this.frontchoice;
                        this.img.color.A = (byte)64;
                        this.img.angle = Scene.t * 0.15f * 2f;
                        this.img.scale = 0.6f;
                        this.img.render(T);

                        this.img.frame = this.backchoice;
                        this.img.color.A = (byte)128;
                        this.img.angle = Scene.t * 0.025f * 4f;
                        this.img.scale = 0.4f;
                        this.img.render(T);
                    }
                    if (Global.CharacterIndex == 2)
                    {

                       
                        // While the drop runs, the player image is offset from 180 px above down
                        // to zero with quadIn, so the fall speeds up. It uses frame 11 of the
                        // current character's block of frames.
                        if (!Player.spawned)
                        {
                            p.img.offset = FP.lerp(new Vector2(0, -180), Vector2.Zero, Easing.quadIn(t2));
                            p.img.frame = 11 + Global.Characters[Global.CharacterIndex].Offset;
                            // The image is drawn only after t2 reaches 1. During the fall itself,
                            // only the particles below mark where it is.
                            if(t2 >= 1)
                            {
                                p.img.render(T);
                            }
                        }

                        // During the fall (after the one-second wait, before landing), a particle
                        // is emitted every third tick at the offset image position, leaving a
                        // trail.
                        if(t2 < 1 && t >= 1)
                        {
                            if (Scene.t % 3 == 0)
                            {                                
                                Scene.Emit.play(FX.Shrink, new float[]
                                {
													p.img.x + p.img.offset.X,
													p.img.y + p.img.offset.Y,
													1f,
													90,
													60f,
													-1f
                                }, FX.StrangeMatterAnim);
                               
                            }

                        }
                    }
                }
            }
        }


        private sealed class GiantBackground
        {
            public Image charge;

            public float baseamount;

            public ModelGraphic cylinder;

            public Player p;

            public float effectt;

            public float baset;

            public Entity cam;

            /// <summary>
            /// baseamount is eased 10% toward 1 and also raised by Elapsed while below 1, so it
            /// closes in quickly from a reset. charge turns 0.1 rad per call.
            /// </summary>
            public void UpdateBackground(object o)
            {

                this.baseamount = FP.lerp(this.baseamount, 1f, 0.1f);
                this.charge.angle += 0.1f;
                if (this.baseamount < 1f)
                {
                    this.baseamount += World.Elapsed;

                }
                // baset advances faster as the boss weakens: 0.0001 per call when the ratio of
                // BOSSHPRAW to MAXBOSSHP is 1, and 0.002 when it is 0. effectt adds camera x ×
                // 0.0025, so scrolling 400 px adds 1.
                this.baset += FP.lerp(0.002f, 0.0001f, Global.BOSSHPRAW / Global.MAXBOSSHP);
                this.effectt = Game1.cam.Pos.X * 0.0025f + this.baset;
            }

            /// <summary>
            /// charge is only positioned here, on the player, not drawn. The model is centred on
            /// the cam entity, or at (160, 270) when there is none.
            /// </summary>
            public void RenderBackground(SpriteBatch T)
            {
                charge.x = p.x;
                charge.y = p.y;
    
                if (cam != null)
                {
                    this.cylinder.x = cam.x + cam.width / 2;
                    this.cylinder.y = cam.y + cam.height / 2;
                }
                else
                {
                    this.cylinder.x = 160;
                    this.cylinder.y = 270;
                }
                this.cylinder.depthstate = DepthStencilState.DepthRead;
                this.cylinder.blend = PSBlendState.LinearDodge;
                cylinder.Scale.Z = 0.5f;
                cylinder.Scale.Y = 1.3f;
                cylinder.Scale.X = 1.3f;
                // The model's scale vector (1.3, 1.3, 0.5) is set alongside the scalar scale of 5.
                this.cylinder.scale = 5;

               
                this.cylinder.Rotation.Y = 180;
                this.cylinder.render(T);

                // Perspective is set between the two passes and not reset here. After the first
                // call, both passes draw with perspective on.
                cylinder.Perspective = true;


                this.cylinder.render(T);
            }
        }

        private sealed class BillboardBackground
        {
            public Image charge;

            public float baseamount;

            public ModelGraphic cylinder;

            public Player p;

            public float effectt;

            public float baset;

            public Entity cam;

            /// <summary>
            /// Like GiantBackground's update, but keyboard keys trigger scene effects. Z resets
            /// baseamount so it eases back in, X toggles dithering, M sends a ripple from the
            /// player's centre, C starts a white flash, and V adds a fader.
            /// </summary>
            public void UpdateBackground(object o)
            {
                if (Input.pressed(Keys.Z))
                {
                    baseamount = 0;
                }
                this.baseamount = FP.lerp(this.baseamount, 1f, 0.1f);
                if (Input.pressed(Keys.X))
                {
                    Scene.RENDERDITHER = !Scene.RENDERDITHER;
                }
                if (Input.pressed(Keys.M))
                {
                    Scene.Ripple(Scene.player.Center, 0.25f, 2.5f);
                }
                if (Input.pressed(Keys.C))
                {
                    Global.WhiteFlash = new Vector2(1f, 0.02f);
                }
                if (Input.pressed(Keys.V))
                {
                    // f is declared before the lambda so the callback can remove the fader that
                    // owns it. It is assigned before any callback can run.
                    Fader f = null;
                    FP.world.add(f = new Fader(true, () => { FP.world.remove(f); return null; }, 120, 0));
                }
                this.charge.angle += 0.1f;
                if (this.baseamount < 1f)
                {
                    this.baseamount += World.Elapsed;
 
                }
                // Same boss-health pacing as GiantBackground: 0.0001 per call at full health, up
                // to 0.002 at zero.
                this.baset += FP.lerp(0.002f, 0.0001f, Global.BOSSHPRAW / Global.MAXBOSSHP);
                this.effectt = Game1.cam.Pos.X * 0.0025f + this.baset;
            }

            public void RenderBackground(SpriteBatch T)
            {
                charge.x = p.x;
                charge.y = p.y;

                if (cam != null)
                {
                    this.cylinder.x = cam.x + cam.width / 2;
                    this.cylinder.y = cam.y + cam.height / 2;
                }
                else
                {
                    this.cylinder.x = 160;
                    this.cylinder.y = 270;
                }
                // Uses the same two-pass draw as GiantBackground, but with a unit scale vector, so
                // the model keeps its proportions at scale 5.
                this.cylinder.depthstate = DepthStencilState.DepthRead;
                this.cylinder.blend = PSBlendState.LinearDodge;
                cylinder.Scale.Z = 1f;
                cylinder.Scale.Y = 1f;
                cylinder.Scale.X = 1f;
                this.cylinder.scale = 5;


                this.cylinder.Rotation.Y = 180;
                this.cylinder.render(T);

                cylinder.Perspective = true; 

               
                this.cylinder.render(T);
            }
        }

        private sealed class ShipBackground
        {

            public float baseamount;
            public ModelGraphic cylinder;

            public float effectt;

            public float baset;

            public float starty;

            public void UpdateBackground(object o)
            {
                if (this.baseamount < 1f)
                {
                    this.baseamount += World.Elapsed;
      
                }
                // Unlike the other backgrounds, baset grows at a fixed 0.0001 per call regardless
                // of boss health.
                this.baset += 0.0001f;
                this.effectt = Game1.cam.Pos.X * 0.0025f + this.baset;
            }

            public void RenderBackground(SpriteBatch T)
            {
                this.cylinder.x = Game1.cam.UnCentered.X + Game1.HALFWIDTH;
                // The two camera terms cancel, leaving starty + HALFHEIGHT, so the model stays at
                // a fixed world height while following the camera horizontally.
                this.cylinder.y = Game1.cam.UnCentered.Y + Game1.HALFHEIGHT - (Game1.cam.UnCentered.Y - starty);
                this.cylinder.Position.Z = 100;
                this.cylinder.Rotation.Z = 180;
                this.cylinder.Rotation.X = 180;
                this.cylinder.depthstate = DepthStencilState.DepthRead;
                this.cylinder.blend = PSBlendState.LinearDodge;
                this.cylinder.Scale.Y = 0.4f;
                var bosspercent = Global.BOSSHPRAW / Global.MAXBOSSHP;
                // Spin speed rises from 1500 at full boss health to 1750 at zero.
                var flickerfrequency = FP.lerp(1500f, 1750f, 1f - bosspercent);

                this.cylinder.scale = 5;
                // Three passes of rising size (5, 7.5, 10) spin at 0.25, 0.13 and 0.05 of the spin
                // speed. With effectt = 0.01 at full health, the angles are 3.75, 1.95 and 0.75.
                this.cylinder.Rotation.Y = effectt * (flickerfrequency * 0.25f);
                this.cylinder.render(T);

                this.cylinder.scale = 7.5f;
                this.cylinder.Rotation.Y = effectt * (flickerfrequency * 0.13f);
                this.cylinder.render(T);

                // Perspective is turned off for the widest pass and not restored here. After the
                // first call, all three passes draw without it.
                this.cylinder.Perspective = false;
                this.cylinder.Rotation.Y = effectt * (flickerfrequency * 0.05f);
                this.cylinder.scale = 10;
                this.cylinder.render(T);



            }
        }

        private sealed class CloudRide
        {
            public LiteEntity E;

            public Player p;

            public Spritemap img;

            public Image cloud;

            public TrailGraphicEntity trail;

            /// <summary>
            /// Keeps E on the player, draws the cloud under the player, then draws the player in a
            /// riding frame. The player's own frame is restored afterwards, so other code's frame
            /// choice is kept.
            /// </summary>
            public void RenderRide(SpriteBatch T)
            {
                {
                    E.x = p.x;
                    E.y = p.y;

                    var cloudoffsety = 4;

                    cloud.x = p.cX;
                    // The cloud sits 16 px below the player's centre and copies the player's draw
                    // effect, so it flips with the player.
                    cloud.y = p.cY + 12 + cloudoffsety;
                    


                     cloud.effect = p.img.effect;
                    // The scale breathes by ±5% on cos(Scene.t × 0.1), one cycle about every 63
                    // ticks.
                    this.cloud.Scale = 1f + ((float)Math.Cos(Scene.t * 0.1f)) * 0.05f;
             
                    // The trail is kept 24 px left of and 8 px above the player's centre.
                    trail.x = p.cX - 32 + 8;
                    trail.y = p.cY - 12 + cloudoffsety;

                   this.cloud.render(T);

                    var tempframe = p.img.frame;

                    p.img.frame = Global.CurChar.Offset + 7;


                    // The riding frame is drawn only while the player is visible, alive, and not
                    // hurt, evading or in victory.
                    if (p.img.visible && p.state != Act.hurt && Global.HP > 0f && !p.evading && p.state != Act.victory)
                    {


                        // Blinks on the hurt counter: visible when hurt is non-negative and
                        // divisible by 3. Because this writes p.img.visible, a hidden frame also
                        // fails the visibility test on the next call.
                        p.img.visible = p.hurt % 3 == 0 && p.hurt >= 0;
                        if(Global.ColFlash != null)
                        {
										// When ColFlash is set, evadeblink picks the flash shader
										// on frames divisible by 3 while positive. This sets
										// CloudRide's own img, not the player's image.
										if (p.evadeblink % 3 != 0 || p.evadeblink <= 0)
										{
											img.shader = null;
										}
										else
										{
											img.shader = Enemy.flash;
										}
                        }
                     


                        p.img.render(T);
                    }

                    p.img.frame = tempframe;
                }

            }
        }

        private sealed partial class StageBanner
        {
            public bool initshit;

            public bool dropPlayer;

            /// <summary>
            /// Runs the banner's event list; HandleProxy replaces it each time the banner is
            /// requested.
            /// </summary>
            public SceneEventHandler se;

            public Image warningstrip0;

            public Image warningstrip1;

            /// <summary>
            /// Height the player is pinned to each update until dropPlayer is set.
            /// </summary>
            public float playerY;

            public Player p;

            public float LevelAlpha;

            public float SubTitleAlpha;

            public float RectAlpha;

            public float StartAlpha;

            public float NextAlpha;

            public float subtitlepos;

            /// <summary>
            /// Reset to 0 at the start of each banner event.
            /// </summary>
            public float t;

            /// <summary>
            /// Set to 1 when the second strip fade-in ends, which starts the countdown in
            /// UpdateBanner.
            /// </summary>
            public float wt;

            public float seconds;

            public float maxsec;

            /// <summary>
            /// o must be a boxed int. 1 adds a level-end entity on the global layer; 0 builds and
            /// starts the banner and returns its length; anything else returns null.
            /// </summary>
            public object HandleProxy(object o)
            {
                if ((int)o == 1)
                {
                    LiteEntity levelEnd = LiteScripts.LEVELEND();
                    levelEnd.layer = Game1.@global.layer;
                    levelEnd.label = "manualLEVELEND";
                    FP.world.add(levelEnd);
                }
                if ((int)o == 0)
                {
                    BannerFades f = new BannerFades();
                    f.banner = this;
                    int intime = 15;
                    int holdtime = 30;
                    int outtime = 15;
                    // 60 / 15 gives 4 for both in and out timing.
                    f.timeadjust = 60 / intime;
                    f.timeadjust2 = 60 / outtime;
                    f.min = 0.05f;
                    f.max = 1f;
                    initshit = true;
                    // A banner asked for again (a boss's Proxy(0) after the stage's own) starts over.
                    se?.Stop();
                    se = new SceneEventHandler();
                    // Each fade event resets t at its start. Holds of 30 separate them, the last
                    // fade runs for 45 and holds everything, and the final one-frame event turns
                    // the HUD back on.
                    se.AddList(new SceneEvent[]
                    {
                        Events.EasyEvent(1, () => { wt = 0f; }, null, null, false),
                        Events.EasyEvent(intime, () => t = 0f, f.FadeInTitle, null, false),
                        Events.Wait(holdtime),
                        Events.EasyEvent(outtime, () => t = 0f, f.FadeInSubtitle, null, false),
                        Events.Wait(holdtime),
                        Events.EasyEvent(intime, () => t = 0f, f.FadeInStrips, null, false),
                        Events.Wait(holdtime),
                        Events.EasyEvent(outtime, () => t = 0f, f.FadeOutStrips, null, false),
                        Events.Wait(holdtime),
                        Events.EasyEvent(intime, () => t = 0f, f.FadeInStripsAgain, () => wt = 1f, false),
                        Events.Wait(holdtime),
                        Events.EasyEvent(outtime + holdtime, () => t = 0f, f.FadeOutAll, null, false),
                        Events.EasyEvent(1, () => { Global.RenderHUD = true; }, null, null, false)
                    });
                    // seconds and maxsec both start at the sequence length; only seconds counts
                    // down later.
                    maxsec = seconds = se.SceneLength;
                    se.Start();
                    return seconds;
                }
                return null;
            }

            public void UpdateBanner(object o)
            {
                // Each stage room opens with its banner on the first update, as ScriptedTest's other
                // version starts its sequence by itself.
                if (se == null && Scene.player != null && Scene.LevelRoomName == Global.Current.InitRoom)
                    Global.TestEnt.Proxy.Invoke(0);
                // NumPad0 requests the banner again at any time.
                if (Input.pressed(Keys.NumPad0))
                {
                    initshit = true;
                    Global.TestEnt.Proxy.Invoke(0);
                }
                // Until dropPlayer is set, the player is held at playerY every update.
                if (!dropPlayer)
                {
                    p.y = playerY;
                }
                // After wt is set, seconds drops 10% of the way to zero per update: 100, 90, 81,
                // and so on.
                if (wt == 1f)
                {
                    seconds = FP.lerp(seconds, 0f, 0.1f);
                }
            }
        }

    }

}
