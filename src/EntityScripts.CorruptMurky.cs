/*
 * Drives a nine-HP finale boss built on a ScriptFoe: Init sets up its parts and hooks, update runs
 * its movement and a queue of attack codes each frame, and render draws its wings, 3D body, mouth
 * and mask. Attack flow is data-driven: update refills the actions list with integer codes for the
 * current Phase, takes them one at a time while QueuedState is 0, and hands each to Populate,
 * which turns it into timed scene events backed by ActionScope (charge and fire a named bullet
 * pattern) or MoveScope (glide to a new screen offset). Losing an HP point fires PhaseChange,
 * which clears the queue so the next Phase's list starts. The two Shot classes let spawned foes
 * pass damage and a layer value back to this boss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using NowherePatrol.Entities;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine;

namespace NowherePatrol
{
    public partial class EntityScripts : Engine.Script
    {
        private sealed partial class Boss_FoeArbiter_P1
        {
            public ScriptFoe E;
            public int Phase;
            public float dir, jump, jumpdelay, amnt, movespeed;
            public Player p;
            public string state;
            public bool activated, started;
            public float bt;
            public Bullet a;
            public Vector2 ShotPoint;
            public Image chargecircle;
            public int charge;
            public int layer;
            public float shotcharge;
            /// <summary>
            /// percent rises from 0 to 1 as HP falls, while inversepercent is the remaining HP
            /// fraction; both are recomputed each update.
            /// </summary>
            public float percent, inversepercent, desiredX, desiredY, t, bullett, deltat, angle, tsign;
            public CameraLock cam;
            public Vector2 campos;
            /// <summary>
            /// 0 means the queue may take the next code, any other value means a code's events are
            /// still running; -2 holds the queue until PhaseChange resets it.
            /// </summary>
            public int QueuedState;
            public SceneEventHandler se;
            public Func<int, SceneEvent[]> populate;
            /// <summary>
            /// Pending action codes for the current Phase, consumed from the front; refilled only
            /// when empty and QueuedState is 0.
            /// </summary>
            public List<int> actions;
            /// <summary>
            /// xt and yt are free-running phases that speed up with movement; render turns them
            /// into wing flap.
            /// </summary>
            public float xdif, ydif, prevx, prevy, xt, yt;
            /// <summary>
            /// 0 at full HP draws the intact mask; 2 once HP reaches 8 or below, which stops the
            /// mask from drawing.
            /// </summary>
            public float maskbreak;
            public ModelGraphic bodymodel;
            public Image body, wing, mouth;
            public Spritemap mask;

            /// <summary>
            /// Builds the finale MURKY on E (the registered CORRUPTMURKY hands its foe here after
            /// loading the bullet scripts): parts, pattern table, and the update, render and phase
            /// hooks. Every HP point lost is a phase; phases 7 to 9 play finale_part1 to 3.
            /// </summary>
            public void Init(ScriptFoe E)
            {
                this.E = E;
                p = Scene.player;
                // Sign of the player's x relative to the boss's horizontal centre; passed to
                // bullets as their index.
                dir = FP.sign(p.x - E.x + E.levelWidth / 2);
                state = "";
                activated = true;
                E.delay = -1;
                E.layer = -2;
                E.interuptable = true;
                E.ishazard = true;
                // The hit mask spans the whole level rectangle rather than the hidden img.
                E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
                E.img.visible = false;
                E.HP = E.MAXHP = E.OLDHP = 9;
                ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
                chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
                chargecircle.centerOrigin();
                layer = 1;
                desiredX = Game1.WIDTH / 3;
                deltat = 0.5f;
                tsign = 0.5f;
                bodymodel = new ModelGraphic(Game1.Request<Model>("graphics/entity/mob/murkybody"), Game1.Request<Texture2D>("graphics/entity/mob/cmtexture"));
                body = new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Rectangle(320, 224, 64, 64));
                body.centerOrigin();
                // Two 32x32 frames from a 64x32 strip: frame 0 is the intact mask, frame 1 the
                // overlay faded by maskbreak.
                mask = new Spritemap(body.texture, new Rectangle(320, 288, 64, 32), 32, 32);
                mask.centerOrigin();
                wing = new Image(body.texture, new Rectangle(384, 224, 40, 64));
                wing.centerOrigin();
                // Origin moved to the left edge so wing scaling and rotation pivot at the hinge.
                wing.origin.X = 0;
                mouth = new Image(body.texture, new Rectangle(384, 288, 32, 32));
                mouth.centerOrigin();
                se = new SceneEventHandler();
                populate = Populate;
                actions = new List<int>();
                E.damagedscript = null;
                E.UpdateScript = update;
                E.RenderScript = render;
                // Runs when HP changes; HP at or below zero starts the death sequence once,
                // anything else advances Phase.
                E.PhaseChange = () =>
                {
                    if (E.HP <= 0)
                    {
                        // Guards against repeated death handling if HP changes again while dying.
                        if (state == "dying") return;
                        state = "dying";
                        E.canRemove = false;
                        se.Clear();
                        actions.Clear();
                        EntityScripts.PhaseChange(true, null);
                        // EndLevel gets DieFunc's result divided by 60.
                        EndLevel(DieFunc(E, E.levelWidth, E.levelHeight, 1, 0, 0, true) / 60f);
                        return;
                    }
                    // The next phase's list starts at once; a finale part that held the queue
                    // (QueuedState -2) lets go here.
                    Phase++;
                    EntityScripts.PhaseChange(false, null);
                    se.Clear();
                    actions.Clear();
                    // Clearing QueuedState here is what releases a -2 hold set by a finale part.
                    QueuedState = 0;
                    state = "moving";
                    charge = 0;
                };
            }

            /// <summary>
            /// One queued action code: 1073741824 moves (MoveScope), 536870912 charges and fires
            /// (ActionScope; with 67108864 at once, the charge being held), 5 is the opening
            /// warning, 1 to 4 are waits. Other codes return null.
            /// </summary>
            public SceneEvent[] Populate(int toreturn)
            {
                var action = new ActionScope();
                action.boss = this;
                action.flags = toreturn;
                // The move bit outranks the fire bit, so a code carrying both is treated as a
                // move; the full code stays in action.flags for the scopes to read. Example:
                // 1140850832 keeps the move bit and becomes a MoveScope whose flags still hold
                // 67108864 (snap with smoke), 128 (left) and 16 (up).
                toreturn = hasflag(toreturn, 1073741824) ? 1073741824 : hasflag(toreturn, 536870912) ? 536870912 : toreturn;
                switch (toreturn)
                {
                    case 5:
                        return FP.array(Events.EasyEvent(60, action.AddWarning, null, action.EnterFirstPhase));
                    case 1073741824:
                        var move = new MoveScope();
                        move.action = action;
                        move.boss = this;
                        // 30 frames normally, 60 when 33554432 marks a slow move; MoveScope.Step
                        // halves its easing speed to match.
                        return FP.array(Events.EasyEvent(hasflag(action.flags, 33554432) ? 60 : 30, move.Begin, move.Step, move.End));
                    case 536870912:
                        return FP.array(Events.EasyEvent(hasflag(action.flags, 67108864) ? 1 : 60, action.StartCharge, null, action.Fire));
                    case 1:
                        return FP.array(Events.Wait(60));
                    case 2:
                        return FP.array(Events.Wait(30));
                    case 3:
                        return FP.array(Events.Wait(180));
                    case 4:
                        return FP.array(Events.Wait(5));
                }
                return null;
            }

            public void update(Entity _e)
            {
                #region phases
                // Damage taken is scaled by phase: 1.5 in Phase 1, 1.1 in finale phases 7 and up,
                // 0.85 otherwise.
                E.DMGMODIFIER = Phase >= 7 ? 1.1f : Phase == 1 ? 1.5f : 0.85f;
                #endregion

                #region timer stuffs 
                // Per-frame displacement feeds the wing phases, so flapping speeds up while the
                // boss travels right or down.
                xdif = E.x - prevx;
                xt +=  0.033f + (xdif * 0.5f);
                ydif = E.y - prevy;
                yt += 0.1f + (ydif * 0.5f);

                prevx = E.x;
                prevy = E.y;
                #endregion

                dir = FP.sign(Scene.player.x - E.x + E.levelWidth / 2);

                #region boss hp display update
                SetBossHP(E.HP, Phase, E.MAXHP);
                #endregion

                #region mask damaging
                // The first frame HP is 8 or lower, maskbreak is not yet 2, so eight particles
                // burst out 45 degrees apart; setting it to 2 afterwards keeps the burst from
                // repeating.
                if (E.HP <= 8)
                {
                    if (maskbreak != 2)
                    {
                        float amt = 360f / 8f;
                        int i = 0;
                        while (i < 8)
                        {
                            Scene.Emit.play(FX.Shrink, FP.array(new float[] { E.cX, E.cY, 10, amt * i, 15, -1 }), FX.StrangeMatterAnim);
                            i++;
                        }
                    }

                    maskbreak = 2;
                }
                else
                    maskbreak = 1 - (E.HP - 8);

                #endregion

                #region cam stuff
                // The camera lock is looked up by name until found; later frames only copy its
                // position.
                if (cam == null)
                    cam = FP.GetEntity("CAM") as CameraLock;
                else
                {
                    campos = cam.Position;
                }


                // While dying, the boss drifts 4% of the way per frame toward the middle of the
                // camera view.
                if (E.HP <= 0)
                    E.Position = FP.lerp(E.Position, cam.Position + 
                             new Vector2(Game1.HALFWIDTH - E.levelWidth / 2 + 16, Game1.HALFHEIGHT - E.levelHeight / 2), 0.04f);
                #endregion

                #region tezp
                // Spin angle advances with camera scroll and with the remaining HP fraction.
                angle -= cam.speed.X * 2 + (3 * inversepercent);

                E.img.color.A = 225;

                E.collidable = activated;

                // Example: at HP 3 of 9 the ratio is 0.333, so percent is 0.667 and inversepercent
                // 0.333.
                percent = FP.lerp(1, 0, (float)(E.HP) / (float)(E.MAXHP));
                inversepercent = FP.lerp(0, 1, (float)(E.HP) / (float)(E.MAXHP));

                t += 0.5f;
                bullett++;
                p.SecondCenter = true;
                // Points the player's second camera target at the top centre of the boss's box and
                // eases CamLerp 10% of the way toward 0.6 each frame.
                Player.SecondCameraPos = E.Position + new Vector2(E.levelWidth / 2, 0);
                Player.CamLerp = FP.lerp(Player.CamLerp, 0.6f,0.1f);
                #endregion

                #region attacks negotiation
                if (E.HP > 0 && activated)
                {
                    #region firing
                    // Below a quarter HP the boss blinks on a period of floor(10 + inversepercent
                    // * 20) frames, e.g. inversepercent 0.25 gives every 15th frame.
                    if (E.HP < E.MAXHP / 4 && Scene.t % Math.Floor(10 + (inversepercent * 20)) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }

                    // ShotPoint tracks the boss centre, and the last fired bullet is kept pinned
                    // to it while it is alive.
                    ShotPoint = new Vector2(E.x + E.levelWidth / 2, E.y + E.levelHeight / 2);
                    if (a != null && !a.remove)
                    {
                        a.x = ShotPoint.X;
                        a.y = ShotPoint.Y;
                    }
                    #endregion

                    #region jumping
                    // Player more than 8 pixels above the boss starts a 120-frame jump countdown,
                    // counted down further below.
                    if (FP.sign(Scene.player.y + 8 - E.y) == -1)
                    {
                        if (jump == 0)
                        {
                            jump = 120;
                        }
                    }

                    E.ishazard = layer == -1;

                    E.stepmask = CollideType.none;

                    E.IGNOREBULLETS = false;
                    #endregion

                    #region movement and attacking
                    // jumpdelay only increases while state is "moving", so this gate stays shut
                    // during a MoveScope; when amnt is 0 it opens every frame that jumpdelay is
                    // non-negative.
                    if (jumpdelay >= 60 * amnt)
                    {
                        jumpdelay = 0;
                    
                        if (state == "")
                            state = "moving";

                        if (state == "moving")
                        {
                            // deltat bounces between 0 and 1, flipping tsign whenever it leaves
                            // that range.
                            deltat += tsign * World.Elapsed;

                            if (deltat > 1 || deltat < 0)
                                tsign *= -1;

                                // Eases 20% per frame toward the camera's centre plus the
                                // desiredX/desiredY offset, with a slow cosine/sine wobble whose
                                // size grows with amnt.
                                E.x = FP.lerp(E.x, -(E.levelWidth / 2) + (cam.x) + Game1.WIDTH / 2 + (desiredX) + (float)Math.Cos(Scene.t * 0.01) * (8 + (8 * amnt)), 0.2f);
                                E.y = FP.lerp(E.y, -(E.levelHeight / 2) + (cam.y) + Game1.HEIGHT / 2 + (desiredY) + (float)Math.Sin(Scene.t * 0.01) * (4.5f + (4.5f * amnt)), 0.2f);

                            movespeed = E.spd.X;
                        }

                        if (actions.Count > 0 && QueuedState == 0)
                        {

                            if (actions.Count > 0)
                            {
                                // Takes the next code, schedules its events, then a 1-frame event
                                // whose end frees the queue unless Fire has set the -2 hold.
                                QueuedState = actions.First();

                                se.AddList(populate(QueuedState));
                                actions.RemoveAt(0);

                                se.Add(Entities.Events.EasyEvent(1, null, null, () =>
                                {
                                    if (QueuedState != -2)
                                        QueuedState = 0;
                                }, false));
                            }

                            
                        }
                        else if (actions.Count == 0 && QueuedState == 0)
                        {

                            // Refill table per Phase; FP.choose entries vary the move direction
                            // each time a list is built.
                            switch (Phase)
                            {
                                case 0:
                                    // Phase 0 queues only the opening warning and a 30-frame wait
                                    // before switching to Phase 1.
                                    actions.AddRange(FP.array(5, 2));
                                    Phase = 1;
                                    break;

                                case 1:
                                    actions.AddRange(FP.array(
                                     1073742336, 1,
                                     536870914, 2,
                                     536870914, 2,
                                     536870914, 2,
                                     1,
                                     537395202, 4,
                                     603979778, 4,
                                     603979778, 4,
                                     605028354, 1073743872,
                                     537395202, 4,
                                     603979778, 4,
                                     603979778, 4,
                                     605028354, 1073743872,
                                     537395202, 4,
                                     603979778, 4,
                                     603979778, 4,
                                     605028354,
                                     1140850832, 536870914,
                                     1140851216, 536870914,
                                     1140850880, 536870914,
                                     1140851264, 536870914,
                                     1,
                                     1107296544,
                                     537001984, 2,
                                     537001984, 2,
                                     537001984, 2
                                     ));
                                    break;

                                case 2:
                                    actions.AddRange(FP.array(
                                      1073741984, 536870944, 2,
                                      536870944, 2,
                                      603979808, 1073742368, 2,
                                      570425376, 2,
                                      603979808, 2,
                                      603979808, 1,
                                      536936448, 1,
                                      604045312, 1,
                                      604045312, 1,
                                      1140850832, 536870914,
                                      1140851216, 536870914,
                                      1140850880, 536870914,
                                      1140851264, 536870914,
                                      3));
                                    break;

                                case 3:
                                    actions.AddRange(FP.array(
                                      536879104, 536879104, 536879104, 2,
                                      1073744896, 536879104, 536879104, 536879104, 2,
                                      1073741856, 605552640, 1, 1073742336, 536870916, 3, 3,
                                      536879104, 536879104, 536879104, 2,
                                      1073744896, 536879104, 536879104, 536879104, 2,
                                      1073744896, 536870916, 3, 3,
                                      1073742080 | FP.choose(16, 64, 32) | 33554432,
                                      536871936,
                                      3));
                                    break;

                                case 4:
                                    actions.AddRange(FP.array(
                                         1073741824 | FP.choose(128, 256, 512) | 32, 536871040,
                                         3,
                                         3,
                                         3,
                                         1,
                                         1107296544, 536871168, 
                                         3,
                                         3,
                                         3,
                                         3,
                                         536871424, 
                                         3,3,3,3,
                                         1));
                                    break;

                                case 5:
                                    actions.AddRange(FP.array(
                                                1073741824 | FP.choose(128, 256, 512) | FP.choose(16,32,64) | 33554432,
                                                536870976,
                                                1,1,
                                                536870914,2,
                                                536870914,2,
                                                536870914));
                                    break;

                                case 6:
                                    actions.AddRange(FP.array(
                                                    1107299328, 536875008, 1,
                                                    1107299328, 603983872, 1,
                                                    1107299328, 603983872, 1,
                                                    1073744896, 603983872, 1,
                                                    1073744896, 603983872, 1,
                                                    1073744896, 603983872, 1,
                                                    1073744896, 603983872, 1,
                                                    1073744896, 603983872, 1,
                                                    1073744896, 603983872, 1,

                                                    1140850832, 604241920, 1,
                                                    1140851216, 604241920, 1,
                                                    1140850880, 604241920, 1,
                                                    1140851264, 604241920, 1,

                                                    1140853760, 2, 603983872, 1,
                                                    1140853760, 2, 603983872, 1,
                                                    1140853760, 2, 603983872, 1,
                                                    1140853760, 2, 603983872, 2,
                                                    1140853760, 2, 603983872, 2,
                                                    1140853760, 2, 603983872, 2,
                                                    1140853760, 603983872, 2,
                                                    1140853760, 603983872, 2,
                                                    1140853760, 603983872, 2,
                                                    1140853760, 603983872, 2,
                                                    1140853760, 603983872, 2,
                                                    1140853760, 603983872, 2,

                                                    1140850832, 604241920, 1,
                                                    1140851216, 604241920, 1,
                                                    1140850880, 604241920, 1,
                                                    1140851264, 604241920, 1,

                                                    1140853760, 603983872,
                                                    1140853760, 603983872,
                                                    1140853760, 603983872,
                                                    1107296544, 536871424, 3, 3, 3, 3,

                                                    1140850832, 604241920,
                                                    1140851216, 604241920,
                                                    1140850880, 604241920,
                                                    1140851264, 604241920));
                                    break;

                                case 7:
                                case 8:
                                case 9:
                                    // Finale parts: 538968064 is the fire bit plus 2097152, so
                                    // Fire plays finale_part(Phase - 6) and holds the queue; the
                                    // move afterwards heads left (128) if the boss is right of the
                                    // camera centre, otherwise right (512).
                                    actions.AddRange(FP.array(
                                        538968064, 1,
                                        1073741824 | (E.cX > cam.cX ? 128 : 512)));
                                    break;
                            }
                        }
                    }


                    if (jump > 0)
                        jump = FP.approach(jump, 0, 1);
                    #endregion
                }

                // One-time start: opens the queue gate and starts the persistent event handler.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 60 * 20;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }

                if (state == "moving")
                {
                    jumpdelay++;
                }
                #endregion


                #region final warming
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
                #endregion

                #region charge animation
                // With charge at 0 shotcharge decays toward 0; StartCharge sets charge to 10,
                // which makes convert run instead.
                if (charge == 0)
                    shotcharge = FP.approach(shotcharge, 0, World.Elapsed);
                else
                    convert(ref shotcharge, chargemax);
                #endregion

                #region special bone animations
                // The rotation is multiplied into the bone's existing transform each frame, so the
                // spin accumulates, faster at low HP and while moving sideways.
                bodymodel.model.Bones["Cylinder.001"].Transform *= Matrix.CreateRotationY(0.3f * (0.1f + percent) + (xdif * 0.1f));
                #endregion
            }

            public void render(SpriteBatch T)
            {
                body.shader = mask.shader = E.shader;

                Vector2 eye = FP.anchorTo(E.Center - (E.Center - p.Center), E.Center, 5);

                // 1 when the player is left of or level with the boss centre, -1 otherwise; it
                // mirrors the mask and picks which wing shrinks.
                int eyedir = p.cX <= E.cX ? 1 : -1;

                float shotcp = Easing.bounceInOut(shotcharge);

                // Horizontal gap between boss centre and the eye anchor; shifts the mouth and mask
                // and turns the 3D body toward it.
                float direction = E.Center.X - eye.X;

                wing.setpos(new Vector2(E.Center.X + (4 + (eyedir * 5)), E.Center.Y));

                wing.x -= 2;

                // flappy mixes both phases for wing stretch, while flap uses yt alone for the
                // tilt.
                float flappy = (float)Math.Cos(xt + yt);
                float flap = (float)Math.Cos(yt);

                wing.scaleX = (0.75f + (flappy * 0.5f));
                // The wing on the side facing away is drawn at 75% width.
                wing.scaleX *= eyedir == -1 ? 0.75f : 1;
                wing.angle = (flap * 0.1f);
                wing.origin.X = 0;
                wing.flip(1, 1);
                
                wing.render(T);

                // The second wing pivots from x 32 and is mirrored so the two wings open outward.
                wing.origin.X = 32;
                wing.setpos(new Vector2(E.Center.X - (4 - (eyedir * 5)), E.Center.Y));
                wing.x -= 2;

                wing.angle = (flap * -0.1f);
                wing.flip(-1, 1);
                wing.scaleX = (0.75f + (flappy * 0.5f));
                wing.scaleX *= eyedir == 1 ? 0.75f : 1;
                wing.render(T);

                body.x = E.cX;
                body.y = E.cY;
                body.angle = -xdif * 2 * -(float)(Math.PI / 180);
                body.Scale = 1f + (float)Math.Cos(Scene.t * 0.1f) * 0.05f;
                body.flip(eyedir, 1);

                bodymodel.x = E.cX;
                bodymodel.y = E.cY + 16;
                bodymodel.scale = 0.75f;

                bodymodel.Rotation.Z = 45;
                bodymodel.Rotation.Y = (direction) * 10;
                // Without an active foe shader the body model uses the global outline shader,
                // whose colour is set next.
                bodymodel.shader = E.shader == null ? Global.Outline : E.shader;

                wing.shader = E.shader;

                // Outline hue cycles with Scene.t; saturation is derived from the HP ratio.
                Global.Outline.Parameters["outlinecolor"].SetValue(new Vector4(FP.HSVtoRGB(Scene.t, 1 - E.HP / E.MAXHP * 0.99f, 1), 1));

                bodymodel.render(T);

                mouth.x = E.cX - direction*2;

                mouth.y = eye.Y + 4;

                mouth.shader = E.shader;

                // Mouth opens with the bounce-eased shot charge, from 0.25 at no charge to 1.25 at
                // full.
                mouth.scaleY = 0.25f + shotcp * 2 * 0.5f;

                mask.flip(eyedir, 1);

                mouth.render(T);

                // Only the full-HP value 0 reaches here; frame 1 is then drawn with alpha 255 *
                // maskbreak.
                if (maskbreak < 1)
                {
                    mask.x = E.cX - direction * 2;
                    mask.y = eye.Y + 4;
                    mask.flip(eyedir, 1);
                    mask.frame = 0;
                    mask.color = Color.White;
                    mask.render(T);

                    mask.frame = 1;
                    mask.color.A = (byte)(255 * maskbreak);
                    mask.render(T);
                }

                // The shot warning at ShotPoint grows with shotcharge.
                Scene.ShotWarn(ShotPoint, shotcharge, 2, T);
            }

            /// <summary>
            /// Holds one queued code so the scheduled event callbacks can read its flags and reach
            /// the boss.
            /// </summary>
            internal sealed class ActionScope
            {
                public Boss_FoeArbiter_P1 boss;
                public int flags;

                public void AddWarning()
                {
                    AddWarn(boss.se);
                }

                public void EnterFirstPhase()
                {
                    boss.Phase = 1;
                }

                public void Fire()
                {
                    // Bit 1048576 skips the bullet but still runs the charge reset and hold checks
                    // below.
                    if (!hasflag(flags, 1048576))
                    {
                        string pattern;
                        // Flags are tested in this order and the first hit names the pattern;
                        // codes with none of them fire testbullet.
                        if (hasflag(flags, 2)) pattern = "finale_shot";
                        else if (hasflag(flags, 4)) pattern = "finale_complex";
                        else if (hasflag(flags, 16)) pattern = "finale_complex2";
                        else if (hasflag(flags, 32)) pattern = "finale_feint";
                        else if (hasflag(flags, 64)) pattern = "finale_grids";
                        else if (hasflag(flags, 128)) pattern = "finale_laserdance";
                        else if (hasflag(flags, 768)) pattern = "finale_rayspin";
                        else if (hasflag(flags, 1024)) pattern = "finale_ringspiral";
                        else if (hasflag(flags, 2048)) pattern = "finale_ringtrick";
                        else if (hasflag(flags, 4096)) pattern = "finale_sparklebomb";
                        else if (hasflag(flags, 8192)) pattern = "finale_heartsnake";
                        else if (hasflag(flags, 16384)) pattern = "finale_phasechange";
                        else if (hasflag(flags, 32768)) pattern = "finale_emberring";
                        else if (hasflag(flags, 65536)) pattern = "finale_heartlace";
                        else if (hasflag(flags, 131072)) pattern = "piano_hearttrack";
                        else if (hasflag(flags, 262144)) pattern = "murky_starbranch";
                        else if (hasflag(flags, 2097152)) pattern = "finale_part" + (boss.Phase - 6).ToString();
                        else pattern = "testbullet";

                        FP.world.add(boss.a = new Bullet(boss.ShotPoint.X, boss.ShotPoint.Y, null, pattern));

                        // Bullet count overrides: 512 gives 85, else 256 gives 45, and 262144
                        // forces 1 last.
                        if (hasflag(flags, 512))
                            boss.a.n = 85;
                        else if (hasflag(flags, 256))
                            boss.a.n = 45;

                        if (hasflag(flags, 262144))
                            boss.a.n = 1;

                        boss.a.PARENT = boss.E;
                        boss.a.index = (int)boss.dir;
                    }

                    // Bit 524288 keeps charge set so the mouth and warning stay charged into the
                    // next code.
                    if (!hasflag(flags, 524288))
                        boss.charge = 0;

                    // Holds the queue after a finale part; only PhaseChange clears -2, so the
                    // fight waits for the next HP loss.
                    if (hasflag(flags, 2097152))
                        boss.QueuedState = -2;
                }

                public void StartCharge()
                {
                    boss.charge = 10;
                }
            }

            /// <summary>
            /// Glides the boss's desired screen offset from its current value to a flag-chosen
            /// target over one move event.
            /// </summary>
            internal sealed class MoveScope
            {
                public ActionScope action;
                public Boss_FoeArbiter_P1 boss;
                public float starty, endy, startx, endx;

                /// <summary>
                /// Captures the current offset as the start and resets the easing clock bt.
                /// </summary>
                public void Begin()
                {
                    boss.bt = 0;
                    startx = boss.desiredX;
                    starty = boss.desiredY;

                    float w = Game1.WIDTH / 3;
                    float h = Game1.HEIGHT / 3.5f;

                    // Target x: 1024 aims at the player, 128 is a third of the screen left of
                    // centre, 512 a third right, 256 centre; otherwise it stays put.
                    endx = hasflag(action.flags, 1024) ? boss.p.x - boss.cam.x - w - boss.E.levelWidth
                         : (action.flags & 128) != 0 ? -1f * w
                         : (action.flags & 512) != 0 ? 1f * w
                         : (action.flags & 256) != 0 ? 0f
                         : boss.desiredX;

                    // Target y uses 2048 for the player, 16 up, 64 down, 32 centre, with h =
                    // HEIGHT / 3.5.
                    endy = hasflag(action.flags, 2048) ? boss.p.y - boss.cam.y - h - boss.E.levelHeight / 2
                         : (action.flags & 16) != 0 ? -1f * h
                         : (action.flags & 64) != 0 ? 1f * h
                         : (action.flags & 32) != 0 ? 0f
                         : boss.desiredY;

                    // Keeps the player-tracking target within the same vertical band as the fixed
                    // targets.
                    endy = FP.clamp(endy, -h, h);

                    // "other" stops update's idle drift and freezes jumpdelay while this scope
                    // steers the boss.
                    boss.state = "other";
                }

                public void Step()
                {
                    // Chases the desired offset at 20% per frame with a smaller wobble than the
                    // idle drift.
                    boss.E.x = FP.lerp(boss.E.x, -boss.E.levelWidth / 2 + boss.cam.x + Game1.WIDTH / 2 + boss.desiredX + (float)Math.Cos(Scene.t * 0.01) * 5, 0.2f);
                    boss.E.y = FP.lerp(boss.E.y, -boss.E.levelHeight / 2 + boss.cam.y + Game1.HEIGHT / 2 + boss.desiredY + (float)Math.Sin(Scene.t * 0.01) * 3, 0.2f);

                    boss.desiredX = FP.lerp(startx, endx, Easing.quadOut(boss.bt));
                    boss.desiredY = FP.lerp(starty, endy, Easing.quadOut(boss.bt));

                    // If World.Elapsed is one sixtieth of a second, bt reaches 1 after the 30
                    // frames of a normal move or the 60 frames of a 33554432 slow move.
                    boss.bt += World.Elapsed * (hasflag(action.flags, 33554432) ? 1 : 2);
                }

                public void End()
                {
                    // 67108864 turns the move into a snap: the target is applied at once, the boss
                    // jumps to it with lerp factor 1, and four smoke puffs follow.
                    if (hasflag(action.flags, 67108864))
                    {
                        boss.desiredX = endx;
                        boss.desiredY = endy;

                        boss.E.x = FP.lerp(boss.E.x, -boss.E.levelWidth / 2 + boss.cam.x + Game1.WIDTH / 2 + boss.desiredX + (float)Math.Cos(Scene.t * 0.01) * 5, 1);
                        boss.E.y = FP.lerp(boss.E.y, -boss.E.levelHeight / 2 + boss.cam.y + Game1.HEIGHT / 2 + boss.desiredY + (float)Math.Sin(Scene.t * 0.01) * 3, 1);

                        SmokeScope smoke = new SmokeScope() { foe = boss.E, offset = 90 };

                        int count = 4;
                        // count runs 3, 2, 1, 0 inside the loop, so puffs are scheduled at 0.06,
                        // 0.04, 0.02 and 0.
                        while (count-- > 0)
                            Alarm.add(smoke.Puff, count * 0.02f);
                    }

                    boss.state = "moving";
                }

                internal sealed class SmokeScope
                {
                    public ScriptFoe foe;
                    public int offset;

                    /// <summary>
                    /// Picks one random offset from the foe's centre, then emits five puffs 72
                    /// degrees apart starting at offset degrees, alternating slow and normal smoke
                    /// by parity.
                    /// </summary>
                    public void Puff()
                    {
                        float ox = FP.randrange(32u, false);
                        float oy = FP.randrange(16u, false);

                        int i = 5;
                        while (i-- > 0)
                        {
                            float[] args = FP.array(foe.x + foe.levelWidth / 2 + ox, foe.y + foe.levelHeight / 2 + oy, 1.5f, offset + 72f * i, 45f);

                            if (i % 2 == 0)
                                Scene.Emit.play(FX.Angular, args, FX.SmokeSlowAnim, true);
                            else
                                Scene.Emit.play(FX.Angular, args, FX.SmokeAnim, true);
                        }
                    }
                }
            }

            internal sealed class Boss_FoeArbiter_Shot_Index
            {
                public Boss_FoeArbiter_P1 boss;
                public ScriptFoe W;

                /// <summary>
                /// Passes damage to the boss, capped at this foe's own HP: with W.HP 3 and dmg 5
                /// the boss loses 3.
                /// </summary>
                public void hurt(float dmg)
                {
                    boss.E.HP -= W.HP - dmg >= 0 ? dmg : W.HP;
                }

                public void update(Entity _w)
                {
                    // Immune to bullets, harmless on contact, and given the boss's layer through
                    // INDEX.W each frame.
                    W.IGNOREBULLETS = true;
                    W.ishazard = false;
                    W.INDEX.W = boss.layer;
                    W.stepmask = CollideType.none;
                }

                public void render(SpriteBatch T)
                {
                    (W.mask as Circle).render(T);

                    // While INDEX.Z is positive the shared charge circle flickers on every fourth
                    // frame at a random scale.
                    if (W.INDEX.Z > 0)
                    {
                        boss.chargecircle.x = W.x;
                        boss.chargecircle.y = W.y;
                        boss.chargecircle.scale = 0.75f + FP.choose(0.25f, 0.2f, 0.15f);
                        boss.chargecircle.visible = (Scene.t + 1) % 4 == 0;
                        boss.chargecircle.render(T);
                    }

                    // Reset after drawing because the charge circle is shared by every shot foe.
                    boss.chargecircle.visible = false;
                }
            }

            internal sealed class Boss_FoeArbiter_Shot_Mass
            {
                public Boss_FoeArbiter_P1 boss;
                public ScriptFoe W;

                public void hurt(float dmg)
                {
                    // Same capped damage transfer as the index shot.
                    boss.E.HP -= W.HP - dmg >= 0 ? dmg : W.HP;
                }

                public void update(Entity _w)
                {
                    // Harmful only while INDEX.Z is exactly 1.
                    W.ishazard = W.INDEX.Z == 1;
                    W.INDEX.W = boss.layer;
                    W.stepmask = CollideType.none;
                }

                public void render(SpriteBatch T)
                {
                    (W.mask as Circle).render(T);

                    // Either INDEX.Z or INDEX.Y being positive shows the flickering charge circle.
                    if (W.INDEX.Z > 0 || W.INDEX.Y > 0)
                    {
                        boss.chargecircle.x = W.x;
                        boss.chargecircle.y = W.y;
                        boss.chargecircle.scale = 0.75f + FP.choose(0.25f, 0.2f, 0.15f);
                        boss.chargecircle.visible = (Scene.t + 1) % 4 == 0;
                        boss.chargecircle.render(T);
                    }

                    boss.chargecircle.visible = false;
                }
            }
        }
    }
}
