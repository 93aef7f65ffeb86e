/*
 * Builds one boss's behaviour as closures that share the local variables of BossClimberPriority:
 * sprites, counters, a state string and two SceneEventHandler queues. UpdateAction picks a
 * movement delegate from the state string on each update. The movement closure MF handles gravity,
 * friction, timed steps, smoke and blink effects, and periodic attack picks; each pick becomes a
 * QueuedState plus the events that PopulateStates returns. When the entity reports a change,
 * DoTheBonus and then HP reset counters and can advance Phase. RenderedAction installs Draw, which
 * lays out the body, two legs, the spout, the eye and a shot warning.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NowherePatrol.Entities;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using System.Linq;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
    	
        /// <summary>
        /// Everything declared below is a local captured by the delegates, so its values persist
        /// between frames for this one entity.
        /// </summary>
        public void BossClimberPriority(Entity e)
        {
            // Incremented by the first step in MF and by each HP() reset, and it selects the
            // attack list used by MF.
            int Phase = 0;
            ScriptFoe E = (ScriptFoe)e;
            float dir = 1;

            float jump = 0;
            float jumpdelay = 0;
            Player p;
            p = Scene.player;

            // UpdateAction only runs movement for "jump" and "falling"; MF and the other closures
            // also assign "moving" and "other".
            string state = "jump";
            bool activated = false;
            bool started = false;
            // The positions given here are placeholders; Draw recomputes every sprite position
            // each frame.
            Image body = new Image(Scene.Textures["1climber_body"],new Vector2(E.cX, E.cY));
            Image foot = new Image(Scene.Textures["1climber_foot"],new Vector2(E.cX, E.bottom));
            Image leg = new Image(Scene.Textures["1climber_leg"],new Vector2(E.cX, E.bottom));
            // Frames are 52x26; Draw sets the frame by hand (0 outline, 2 shield, 1 health
            // overlay) before each render, so the looping animation does not choose what is shown.
            Spritemap spout = new Spritemap(Scene.atlas["graphics/boss/g_spout"],new Vector2(E.cX,E.cY), new Vector2(52, 26));
            spout.add(new Anim("shit", FP.array<int>(0,1,2), 10));
            spout.play("shit");
            spout.Center = true;
            body.Center = true;
            foot.Center = true;
            leg.Center = true;
            spout.visible = false;

            float t = 0;
            float amnt = 0;
            // While false, the boss bar shows 0 HP and MF skips its whole alive branch.
            bool updatehp = true;
            float bt = 0;

            float grv = 0.45f;

            float maxspd = 2;
            float gait = 1;
            float prevx = E.x;

            // Queue of attack codes; MF refills it per Phase only once it is empty, and takes one
            // entry each time the shoot timer fires.
            List<int> actions = new List<int>();
            // 0 means nothing is queued; any other value makes the next landing set state to
            // "other".
            int QueuedState = 0;

            Bullet a = null;
            // The random offsets are overwritten on the first Draw.
            Image eye = new Image(Scene.Textures["eye"],new Vector2(FP.randrange(9, 48), FP.randrange(-36,-1)));
            eye.Center = true;
            Image pupil = new Image(Scene.Textures["pupil"],new Vector2(FP.randrange(9, 48), FP.randrange(-36,-1)));
            pupil.Center = true;
            // Offset from E.Position to the eye, which is also where the bullet in a is pinned and
            // the default shot-warning spot.
            Vector2 ShotPoint = new Vector2(16,-16);
            Vector2 eyepos = new Vector2();
            int charge = 0;
            float shotcharge = 0;
            float shieldangle = 20;
            Bullet spoutbullet = null;
            float shoottimer = 0;
            Vector2 ShieldOffset = new Vector2(0,0);
            SceneEventHandler se = new SceneEventHandler();
            ScriptFoe shield = null;
            bool shielddead = false;
            bool shieldflicker = false;
            SceneEventHandler ses = new SceneEventHandler();
            float WalkSpeed = 5;
            float altwalkt = -1;
            int warnpos = 0;

            // Turns around only when state is "moving", flipping both the facing and the current
            // horizontal speed.
            Action Hop = delegate {
                if (state == "moving") { dir *= -1; E.spd.X *= -1;}
            };

            E.updatefunctions += delegate(Entity _b) {
            	ScriptFoe b = (ScriptFoe)_b;
            	// Eases 25% per call toward a point 64 + ShieldOffset.X pixels from the boss's
            	// horizontal centre on the facing side, so it trails the boss smoothly when dir
            	// flips.
            	b.x = FP.lerp(b.x, E.x + E.levelWidth/2f + dir*(64+ShieldOffset.X), 0.25f);
            	b.y = E.y + 24;
            	b.img.visible = false;
            	(b.mask as Polygon).angle = shieldangle*dir;
            	if (spoutbullet != null){
            		spoutbullet.PARENT = b;
            		spoutbullet.x = b.x;
            		spoutbullet.y = b.y;
            	}
            	if (E.HP <= 0) b.destroy();
            };


            // Both handlers are stopped before PhaseChange so no queued event keeps running across
            // it.
            Action EndDefGuard = delegate {
                se.Stop();
                ses.Stop();
                PhaseChange(false);
            };
            
            Action BeDone = delegate {
                se.Stop();
                ses.Stop();
                PhaseChange(true);
                E.spd.X = 0;
                // Schedules Global.TestEnt.Proxy(1) after the value returned by DieFunc divided by
                // 60.
                Alarm.add(() => { Global.TestEnt.Proxy(1); }, EntityScripts.DieFunc(E, FP.getRect(E.x,E.y,E.levelWidth,E.levelHeight),1) / 60  );
            };
            
            Action DoTheBonus = delegate {
                // Runs at most once per game: Global.Bonused is set at the end of the block, and
                // Global.CanBonus must also allow it.
                if (E.HP <= 0 && Global.CanBonus && !Global.Bonused)
                {

                	updatehp = false;
                	// The last of the three callbacks restores the boss: visible, hittable, state
                	// "moving", HP bar live again, nothing queued and se paused.
                	EntityScripts.initbonus(E, EntityScripts.DieFunc(E, E.levelWidth, E.levelHeight, 1, 4) / 60, () => {
	                    E.visible = false;
	                }, () => {
	                    E.spd.X = 0;
	                }, () => {
						E.visible = true;
						E.IGNOREBULLETS = false;
                        state = "moving";
                        updatehp = true;
                        QueuedState = 0;
                        se.SetPause(true);
	                });
	                
	                
                	
                    // Revives the boss at 1 HP with one more MAXHP. It ignores bullets and sets
                    // state to "other", so UpdateAction runs no movement until the restore
                    // callback.
                    charge = 0;
                    E.IGNOREBULLETS = true;
                    E.HP = 1;
                    E.MAXHP ++;
                    shoottimer = 0;
                    state = "other";
                    actions.Clear();
                    se.Clear();
                    ses.Clear();
                    shieldflicker = false;
                    
                    // For 120 frames this event keeps the boss still and advances bt by half the
                    // elapsed time each frame.
                    se.Add(Events.EasyEvent(120, delegate {
                        bt = 0;
                    }, delegate {
                        E.spd = Vector2.Zero;
                        bt += World.Elapsed/2;
                    }, delegate { } ));

                    Global.Bonused = true;
                }

            };
            // Refills HP to MAXHP minus the old Phase and then advances Phase. For example, MAXHP
            // 30 at Phase 1 gives 29 HP, and Phase becomes 2.
            Action HP = delegate {
            
                if (E.HP > 0)
                {
                    E.HP = E.MAXHP - Phase;
                    Phase++;
                    actions.Clear();
                    PhaseChange(true);

                    // Entering Phase 3 keeps whatever attack was already queued.
                    if (Phase != 3)
                        QueuedState = 0;

                    
                    se.Clear();
                    ses.Clear();
                    shieldflicker = false;
                    state = "moving";
                    altwalkt = -1;
                    charge = 0;
                    
                }
            };

            MoveFunction MF = delegate(Entity _e) {
            
                // While the bonus runs, the bar is forced to 0 instead of showing the revived 1
                // HP.
                if (updatehp) SetBossHP((float)E.HP, Phase, (float)E.MAXHP); else SetBossHP((float)0, Phase, (float)E.MAXHP);

                activated = true;
                E.collidable = activated;
                // phasefrac goes from 0 at full HP to 1 at zero HP, and phasefrac2 is its
                // opposite. At 15 of 30 HP both are 0.5.
                float phasefrac = FP.lerp(1,0,(float)E.HP/(float)E.MAXHP);
                float phasefrac2 = FP.lerp(0,1,(float)E.HP/(float)E.MAXHP);

                t ++;
                p.SecondCenter = true;
                Player.SecondCameraPos = E.Position;


                if (E.HP > 0 && activated && updatehp)
                {
                    // Makes 1 pass above half HP and 2 below it. Both passes test the same tick,
                    // so two smoke puffs come out together.
                    for (int i = 1 + (int)Math.Floor(2*phasefrac); i-- > 0;){

                        if (E.HP < E.MAXHP/2)
                        {
                            
                            // Smoke interval in scene ticks, floor(5 + 5*phasefrac2). Just under
                            // half HP this is floor(7.5) = 7.
                            if (Scene.t%Math.Floor(5+phasefrac2*5) == 0 && state != "dying")
                            {
                                Scene.Emit.play(FX.Angular, FP.array<float>(new float[]
                                {E.x + E.levelWidth / 2 + FP.randrange ((uint)(E.levelWidth / 4)), E.y, 1.25f + FP.randrange (25) * 0.01f, 90 - FP.randrange (22), 60}),
                                 FX.SmokeMediumAnim);
                            }
                        }
                    }



                    if (E.HP < E.MAXHP/4)
                    {
                        // Blink interval floor(10 + 20*phasefrac2). At a fifth of MAXHP this is
                        // floor(14) = 14 ticks.
                        if (Scene.t%Math.Floor(10+phasefrac2*20) == 0 && state != "dying")
                        {
                            E.blink = 2;
                        }
                    }

                    if (E.HP < E.MAXHP/2)
                    {
                        // Below half HP phasefrac exceeds 0.5, so t gains more than 5 extra per
                        // frame.
                        t += 10*Math.Min(1,phasefrac);
                    }

                    if (a != null && !a.remove && !shieldflicker)
                    {
                        a.x = E.x + ShotPoint.X;
                        a.y = E.y + ShotPoint.Y;
                    }

                    // Falls toward a top speed of 8 at 0.45 per frame. The horizontal line below
                    // bleeds speed by 0.1 per frame, so a step kick of 2 dies out in 20 frames.
                    if (!E.onGround)
                        E.spd.Y = FP.approach(E.spd.Y, 8, grv);
                    
                    E.spd.X = FP.approach(E.spd.X, 0, 0.1f);

                    // Arms a 120-frame countdown when the player is above the boss, and only once
                    // the previous countdown has reached 0.
                    if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
                    {
                        jump = 120;
                    }

                    
                    // amnt runs from 1 at full HP down to 0.5 near death, so the pause between
                    // steps shrinks from 60 to about 30 frames of movement.
                    amnt = 0.5f + phasefrac2*0.5f;
                    // jumpdelay is zeroed on every landing check that passes, whichever state is
                    // chosen.
                    if (E.onGround && jumpdelay >= 60f*amnt){
                        jumpdelay = 0;
                        if (QueuedState == 0)
                            state = "moving";
                        else
                            state = "other";
                        
                        if (state == "moving")
                        {
                        	Scene.DoShake = new Vector3(0,3,15);
							Sound.impactsoft.Play();
                            // The first step moves the fight from Phase 0 to 1.
                            if (Phase == 0)
                            {
                                Phase++;
                            }



                            // A step flips gait and kicks the boss forward at maxspd in its facing
                            // direction.
                            gait *= -1;
                            E.spd.X = dir*maxspd;
                        }

                        else
                        {
                        }

                    }
                    if (jump > 0) jump = FP.approach(jump, 0, 1);
                }

                
                else
                {
                    E.spd.X = 0;
                }

                // One-time start: queues state 8's events and then a one-frame event that clears
                // QueuedState. Setting jumpdelay to 120 lets the first landing take its turn at
                // once.
                if (activated && !started)
                {
                    QueuedState = 8;
                    se.AddList(PopulateStates(QueuedState));
                    se.Add(Events.EasyEvent(1, null, null, delegate {
                        QueuedState = 0;
                    }));

                    se.Start();
                    E.collidable = true;
                    jumpdelay = 120;
                    started = true;
                    se.Persistent = true;
                }

                // A full stun meter queues state 2 and resets, so the next landing enters "other".
                if (E.stuntimer >= E.stuntimermax)
                {
                    QueuedState = 2;
                    E.stuntimer = 0;
                }

                
                if (state == "moving")
                    shoottimer ++;
                // Fires every 120 + 60*phasefrac2 frames at rank 1, otherwise every 180 +
                // 60*phasefrac2. For example, rank 1 at full HP fires every 120 frames and near
                // death every 180.
                if (shoottimer >= 60*(Global.RANK == 1 ? 2 : 3) + 60* phasefrac2)
                {
                    shoottimer = 0;
                    if (actions.Count == 0)
                    {
                        switch (Phase)
                        {
                            case 1:
                                actions = Global.RANK == 1 ?
                                new List<int>()
                                {
                                    34820,4,34820
                                }
                                :
                                new List<int>()
                                {
                                    34820,4,34820,16
                                };  
                            break;
                            case 2:
                                actions = Global.RANK == 1 ?
                                new List<int>(){
                                    516,
                                    516,
                                    34820,
                                }
                                :
                                new List<int>(){
                                    516,
                                    34820,
                                    34820,
                                };
                            break;
                            case 3: actions = new List<int>()
                                {
                                    16,
                                    1024,
                                    16,
                                    1024,
                                    16,
                                    1024,
                                    128,
                                }; 
                            break;
                        }
                    }
                    // The chosen code becomes QueuedState, its events are appended to se, and a
                    // trailing one-frame event returns QueuedState to 0.
                    QueuedState = actions.First();
                    actions.RemoveAt(0);

                    se.AddList( PopulateStates(QueuedState));       

                    se.Add(Events.EasyEvent(1, null, null, delegate {
                        QueuedState = 0;
                    }));         
                } 

                if (state == "moving"){
                    jumpdelay++;
                }
                // prevx feeds the body-tilt calculation in Draw.
                prevx = E.x;   
                // The warning brightness decays only while no charge is held.
                if (charge == 0)
                    shotcharge = FP.approach(shotcharge, 0, World.Elapsed);              
            };

            Action<SpriteBatch> Draw = delegate(SpriteBatch T) {
                
                float dist = 60f*amnt;
                // offset is the walking speed normalised to 0..1 unless altwalkt overrides it.
                // delt = offset*3 - 2 then spans -2..1.
                float offset = (altwalkt == -1) ? Math.Abs(E.spd.X) / maxspd : altwalkt;
                float delt = offset*3 - 2;


                //DRAW BODY
                body.x = E.cX -dir*16;

                // Body bob: at rest cos(-2)*6 is about -2.5 pixels, and at full speed cos(1)*6 is
                // about +3.2.
                float yAcc = (float)Math.Cos(delt*1)*6;
                body.y = E.cY - 12 + yAcc;
                body.shader = E.shader;
                body.flip((int)-dir,1);

                //DRAW LEFT LEG
                foot.x = E.cX + 16 + (float)Math.Abs(Math.Cos(offset*3 - 2)*32);
                foot.y = E.bottom - 8;
                Vector2 midpoint = (new Vector2(foot.x, foot.y) + new Vector2(E.cX, E.bottom))/2;
                leg.x = midpoint.X;
                leg.y = midpoint.Y - 6;
                leg.flip(1,1);
                leg.render(T);

                foot.flip(1,1);
                foot.render(T);

                //DRAW RIGHT LEG
                foot.x = E.cX - 16 - (float)Math.Abs(Math.Cos(offset*3 - 2)*32);
                foot.y = E.bottom - 8;
                midpoint = (new Vector2(foot.x, foot.y) + new Vector2(E.cX, E.bottom))/2;
                leg.x = midpoint.X;
                leg.y = midpoint.Y - 6;
                leg.flip(-1,1);
                leg.render(T);

                foot.flip(-1,1);
                foot.render(T);

                // Converts the angle to degrees, eases it 10% toward the horizontal movement since
                // prevx, then converts back to radians; both factors carry the same sign flip.
                body.angle = FP.LerpAngle(body.angle*-57.29578f, E.x - prevx, 0.1f)*-0.017453292f;

                //DRAW SPOUT (SHIELD OUTLINE)
                spout.x = E.cX + dir * 58;
                spout.y = E.cY + (float)Math.Cos(delt*1)*4;
                spout.flip((int)-dir,1);
                spout.frame = 0;
                // The outline frame is always drawn. The shield and overlay frames follow only
                // while the shield has HP, or on every 4th tick while flickering.
                spout.color.A = 255;
                spout.shader = shield.shader;
                spout.render(T);

                if (shield.HP > 0 || (shieldflicker && Scene.t%4== 0))
                {
                    if (shieldflicker)
                        body.angle = (FP.rand(20) - 10)*-0.017453292f;

                    //DRAW SPOUT (SHIELD)
                    spout.x = E.cX + dir * 58;
                    spout.y = E.cY + (float)Math.Cos(delt*1)*4;
                    spout.flip((int)-dir,1);
                    spout.frame = 2;
                    spout.color.A = 255;
                    spout.shader = shield.shader;
                    spout.render(T);

                    //DRAW SPOUT (HEALTHBAR)
                    spout.frame = 1;
                    if (shielddead)
                        spout.shader = E.shader;
                    else
                        spout.shader = null;
                    // The overlay grows more opaque as shield HP falls.
                    spout.color.A = (byte)(255 * (1 - shield.HP/shield.MAXHP));
                    spout.render(T);
                }

                // The body is drawn after the legs and spout so it covers their inner ends.
                body.render(T);


               


                //DRAW EYE
                Vector2 eyeSpot = E.Position + ShotPoint;
                float shieldflickeri = shieldflicker ? FP.randrange(5) : 0;
                float shieldflickers = shieldflicker ? FP.randrange(5) : 0;
                eye.x = eyeSpot.X + shieldflickeri;
                eye.y = eyeSpot.Y + yAcc + shieldflickers;
                // The eye squashes to 75% height while charge is 1, easing 10% per frame. The
                // pupil stays 1.25 times the eye's height.
                eye.scaleY = FP.lerp(eye.scaleY, charge == 1 ? 0.75f :1f, 0.1f);
                pupil.scaleY = eye.scaleY * 1.25f;

                eye.render(T);
                float shieldflickera = shieldflicker ? FP.randrange(3) : (FP.angle(eyeSpot.X, eyeSpot.Y, p.x, p.y))*-0.017453292f;
                // During a time stop the pupil keeps last frame's position instead of tracking the
                // player.
                if (Scene.timeStop)
                    pupil.position = eyepos;
                else
                    pupil.position = p.Position;
                // The pupil starts at the player and is constrained around eyeSpot with a radius
                // that shrinks with the eye squash.
                FP.anchorTo(ref pupil.position, eyeSpot, 6.5f * eye.scaleY);



                // Stored before jitter and bob are added, so a frozen pupil does not accumulate
                // offsets.
                eyepos = pupil.position;
                pupil.x = Scene.timeStop ? eyepos.X : pupil.position.X + shieldflickeri;
                pupil.y = Scene.timeStop ? eyepos.Y : pupil.position.Y + yAcc + shieldflickers;
                pupil.render(T);

                // warnpos 0 is the eye, 2 is 48 pixels ahead and 16 below the eye, and any other
                // value is the shield; shotcharge sets the intensity.
                Scene.ShotWarn(warnpos == 0 ? E.Position + ShotPoint : 
                    warnpos == 2 ? (E.Position) + ShotPoint + new Vector2(48*dir,16) :
                    shield.Position, shotcharge, 2, T); 
            };

            E.BeginUpdateAction += delegate { 

            };
            E.UpdateAction += delegate (Entity _c){
                ScriptFoe c = (ScriptFoe) _c;
                MoveFunction MFI = null;
                bool test = false;

                // DoTheBonus runs before HP. When the bonus revives the boss at 1 HP, HP then sees
                // a positive value and applies its refill and phase advance in the same update.
                if (c.Changed){

                    DoTheBonus();

                    HP();
                }

                switch (state){
                    case "jump":
                        MFI = MF;
                        break;
                    case "falling":
                        MFI = delegate { 
                            E.moveY(E.spd.Y, null); 
                            E.moveX(E.spd.X, null); 

                            E.spd.Y = FP.approach(E.spd.Y, 8, grv);
                            // A falling boss is removed once it drops a full level height below
                            // the bottom of the camera view.
                            if (E.y >= Scene.cam.y + Scene.camera.Height + E.levelHeight)
                                E.destroy();

                            Hop();
                        };
                        break;
                }
                if (MFI != null)
                    MFI(_c);
            };
            E.RenderedAction += delegate { 
                // Re-installs Draw as DrawFunc each time the entity is rendered.
                DrawFunc = Draw;
            };

        }
    }
}
