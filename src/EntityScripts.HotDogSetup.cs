using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NowherePatrol.Entities;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol
{
	public partial class EntityScripts : Script
	{
		private sealed partial class RookBoss
		{
			internal sealed partial class RookSlide
			{
				/// <summary>
				/// Per call this eases oneoff toward zero, spawns stakes when the hard-difficulty
				/// condition holds, then advances bt and sets x from it. bt grows by half of
				/// World.Elapsed per call, so it reaches 1 once Elapsed has summed to 2.
				/// </summary>
				public void Step()
				{
					if(boss.oneoff > 0)
					{
						// Lerping by 0.2 moves oneoff a fifth of the way to zero per call (10, 8,
						// 6.4, ...), so it shrinks geometrically, and resetfrompenta is set on
						// every call while it stays positive.
						boss.oneoff = FP.lerp(boss.oneoff, 0, 0.2f);
						boss.resetfrompenta = true;
					}

					// The unbraced nested if means the stake block runs only when the difficulty
					// is hard and flag bit 32768 is set.
					if (Global.difficulty == Difficulty.hard)
					if(hasflag(action.flags, 32768))
					{
						// Only multiples of 10 strictly between 30 and 90 pass (40, 50, 60, 70,
						// 80), so a counter stepping by one yields five spawn calls at most.
						if(stakeSpawn.spawntest > 30 && stakeSpawn.spawntest < 90 && stakeSpawn.spawntest % 10 == 0 )
						{
							SpawnStake(boss.E.cX, stakeSpawn.y, 80f + (FP.random * 20), "heartflame");

							if (boss.Phase == 4)
							{
								// The offset works out to stakeSpawn.y - 180 + 88 = stakeSpawn.y -
								// 92, so phase 4 adds a second, faster stake 92 units above the
								// first.
								SpawnStake(boss.E.cX, stakeSpawn.y - 180f + 16 + 8 + 64, 260f + (FP.random * 20), "heartflame");
							}
						}

						// The counter advances on every call through this path, including outside
						// the window, so once it passes 90 no more stakes spawn.
						stakeSpawn.spawntest++;
					}

					boss.bt += World.Elapsed / 2;

                    // backInOut shapes the progress, so x is interpolated from startx to endx
                    // along that curve as bt grows.
                    boss.E.x = FP.lerp(startx, endx, Easing.backInOut(boss.bt));
                }
			}

			/// <summary>
			/// Moves the boss vertically from a start height to a target picked from the action
			/// flags, with smoke bursts on flag 16 drops.
			/// </summary>
			internal sealed class RookDrop
			{
				public StakeSpawnState stakeSpawn;
				public RookAction action;
				public RookBoss boss;
				public float starty;

				public void Begin()
				{
					// A desiredY of 0 means no earlier target, so the current y is used; otherwise
					// the last target becomes the new start.
					starty = boss.desiredY == 0 ? boss.E.y : boss.desiredY;
					boss.bt = 0;
					// Flag 16 is tested before flag 64, so it wins when both are set: above the
					// camera, below it, or the camera's vertical middle by default.
					boss.desiredY = hasflag(action.flags, 16) ? boss.campos.Y - boss.E.levelHeight / 2 : hasflag(action.flags, 64) ? boss.campos.Y + Game1.HEIGHT + boss.E.levelHeight / 2 : boss.campos.Y + Game1.HEIGHT / 2;
					// After the flag choice the target is lowered by half the height and a net 8
					// units, e.g. levelHeight 64 on the default branch gives campos.Y + HEIGHT/2 -
					// 32 - 8.
					boss.desiredY -= boss.E.levelHeight / 2;
					boss.desiredY -= 12f;
					boss.desiredY += 4f;
					boss.state = "other";
					Scene.DoShake = new Vector3(1,2,60);
				}

				public void Step()
				{
					// Flag bit 8388608 halves the rate of bt, doubling the drop's duration.
					boss.bt += World.Elapsed * (hasflag(action.flags, 8388608) ? 0.5f : 1f);
					// quintIn starts slow and finishes fast, so most of the distance is covered
					// near the end of the drop.
					boss.E.y = FP.lerp(starty, boss.desiredY, Easing.quintIn(boss.bt));

					// Smoke starts at the shot point's horizontal offset and the boss's lower
					// edge.
					float smokex = boss.E.x + boss.ShotPoint.X;
					float smokey = boss.E.y + boss.E.levelHeight;

					if(hasflag(action.flags, 16))
					{
						int i = 3;
						// The post-decrement runs the body for i = 3, 2, 1, so three passes per
						// call.
						while(i-- > 0)
						{
							float speed = FP.rand(50) * 0.05f;

							// The period is floor(lerp(1, 8, bt)): every frame at bt 0, every 4th
							// at bt 0.5, every 8th at bt 1. Both tests share it, so each
							// qualifying frame emits six puffs, three on each side.
							if(Scene.t % Math.Floor(FP.lerp(1f, 8f, boss.bt)) == 0)
							{
								// The puff is offset right of smokex by up to half the width; the
								// next emit mirrors it to the left.
								Scene.Emit.play(FX.Angular, FP.array<float>(smokex + FP.rand((uint)boss.E.levelWidth / 2), smokey, 2.5f + speed, 270 + FP.randrange(30, false), 60f), FX.SmokeShortAnim, true);
							}

							if(Scene.t % Math.Floor(FP.lerp(1f, 8f, boss.bt)) == 0)
							{
								Scene.Emit.play(FX.Angular, FP.array<float>(smokex - FP.rand((uint)boss.E.levelWidth / 2), smokey, 2.5f + speed, 270 + FP.randrange(30, false), 60f), FX.SmokeShortAnim, true);
							}
						}
					}
				}
			}
		}
		private sealed class PillarSpawnerState
		{
			public ScriptFoe E;
			public float dir, jump;
			public float jumpdelay;
			public float amnt;
			public float movespeed;

			public Player p;

			public string state;

			public bool activated, started;
			public Bullet a;

			public Vector2 ShotPoint;
			public Image chargecircle;
			public int charge;
			public int layer;

			public float percent, inversepercent, t, bullett, deltat, tsign;

			public Func<int,SceneEvent[]> populate;
			public int QueuedState;
			public SceneEventHandler se;
            public List<int> actions;
			public float jumpdelayghost;
			/// <summary>
			/// Maps an action code to its events: 5 spawns a pillar foe, codes 1, 4, 2 and 3 give
			/// waits of 60, 5, 30 and 180, and any other code returns null.
			/// </summary>
			public SceneEvent[] Populate(int toreturn)
			{
				SceneEvent[] se = null;
				switch(toreturn)
				{
					case 5:
						se = FP.array
						(
							Events.EasyEvent(1,() => 
                          	{
                          	    // The pillar takes E as parent and copies E's INDEX.
                          	    var pill = new ScriptFoe(0, Game1.HEIGHT);
								pill.levelWidth = 80;
								pill.levelHeight = 160;
								pill.label = "PILLAR";
								pill.parent = E;
								pill.INDEX = E.INDEX;

        						FP.world.add(pill);
                          	}, null, null, false)
						);
					break;
					case 1:
						se = FP.array
						(
							Events.Wait(60)
						);
					break;
					case 4:
						se = FP.array
						(
							Events.Wait(5)
						);
					break;
					case 2:
						se = FP.array
						(
							Events.Wait(30)
						);
					break;
					case 3:
						se = FP.array
						(
							Events.Wait(60 * 3)
						);
					break;
				}

				return se;
			}

			public void UpdateBoss(Entity _e)
			{
				E.collidable = activated;

				// percent rises toward 1 as the health ratio falls, while inversepercent is the
				// ratio itself.
				percent = FP.lerp(1f, 0, E.HP / E.MAXHP);
				inversepercent = FP.lerp(0f,1f, E.HP / E.MAXHP);
				t++;
				bullett++;
				p.SecondCenter = true;
				if(E.HP > 0 && activated)
				{
					// Below a quarter of max HP the foe blinks every floor(10 + inversepercent*20)
					// frames, e.g. ratio 0.2 gives every 14th frame.
					if(E.HP < E.MAXHP/4 && Scene.t % Math.Floor(10 + (inversepercent * 20)) == 0 && state != "dying")
					{
						E.blink = 2;
					}

					E.IGNOREBULLETS = true;

					if(a != null && !a.remove)
					{
						a.x = E.x + ShotPoint.X;
						a.y = E.y + ShotPoint.Y;
					}

					// When the player is above E and jump is idle, jump is set to lerp(32, 120, 1)
					// = 120. The decrement at the end of the active block clears it again after
					// 120 updates.
					if(FP.sign(Scene.player.y +8 - E.y) == -1)
					if(jump == 0 )
					{
						jump = FP.lerp(32,120, 1f);
					}

					E.ishazard = layer == -1;

					E.stepmask = CollideType.none;

					Player.CamLerp = 0.75f;


					// The action block runs each time jumpdelay reaches 60*amnt. jumpdelayghost
					// resets on a cycle twice as long.
					if(jumpdelay >= (60 * amnt))
					{
						jumpdelay = 0;
						if(jumpdelayghost >= (60 * amnt) * 2)
						{
							jumpdelayghost = 0;
						}

						if(state == "") state = "moving";
		                    
                            
                        if(state == "moving")
                        {
                        deltat += tsign * World.Elapsed;
						// deltat is not clamped, so it can overshoot 0 or 1 by one step before
						// tsign reverses it.
						if(deltat > 1 || deltat < 0)
						{
							tsign *= -1;
						}
                        movespeed = E.spd.X;
                        // dir is the sign of the player's x relative to E's horizontal centre.
                        dir = FP.sign(p.x - (E.x + (E.levelWidth/2f)));
                        }

                        // Only one action is in flight at a time: its events are queued, then a
                        // final event resets QueuedState to 0, which lets the next action be
                        // taken.
                        if(actions.Count > 0 && QueuedState == 0)
                        {
                        	QueuedState = actions.First();
                        	se.AddList(populate(QueuedState));
							actions.RemoveAt(0);
                        	se.Add(Events.EasyEvent(1, null, null, () => 
                        	{
                        		QueuedState = 0;
                        	}, false));
                        }
                        else if(actions.Count == 0)
                        {
               	        	if(E.INDEX.X == 0)
                    		{
               	        		E.INDEX.X = 1;
                    		}
                        }
					}
					if(jump > 0)
					{
						jump = FP.approach(jump, 0, 1);
					}
				}
				// This one-time start presets both delays to 1200. state only becomes "moving"
				// inside the threshold block, so the preset lets that block run once 60*amnt is at
				// most 1200.
				if(activated && !started)
				{
					E.collidable = true;
					jumpdelay = 1200;
					jumpdelayghost = 1200;
					started = true;
					se.Persistent = true;
					se.Start();
				}

				if(state == "moving")
				{
					jumpdelay++;
                    jumpdelayghost++;
				}

				// An inactive foe is drawn at half alpha, stopped, moved to layer -2 and made
				// non-collidable.
				if(!activated)
				{
					E.img.color.A = 128;
					E.collidable = false;
					E.spd = Vector2.Zero;
					E.layer = -2;
				}
			}

			public void RenderCharge(SpriteBatch T)
			{
				chargecircle.x = E.x + ShotPoint.X;
				chargecircle.y = E.y + ShotPoint.Y;
				chargecircle.scale = 0.5f + (FP.rand(50) * 0.01f);
				chargecircle.visible = Scene.t % 3 == 0;

				// The circle is drawn only when chargeset, which takes charge by reference,
				// returns true.
				if(chargeset(ref charge))
				{
					chargecircle.render(T);
				}
			}
		}
		private sealed partial class WormBoss4Scope
		{
			public ScriptFoe E;
			public Texture2D tex;
			public int Phase;

			public float dir, jump;
			public float jumpdelay;
			public float amnt;
			public float movespeed;

			public Player p;

			public string state;

			public bool activated, started;
			public float bt;
			public Bullet a,bfront,bback;

			public Vector2 ShotPoint;
			public Image chargecircle;
			public int charge;
			public float percent, inversepercent, desiredX, desiredY, t, bullett, deltat, tsign;

			public CameraLock cam;
			public Vector2 campos;

			public int amount;
			/// <summary>
			/// Segment entities written by AddSegment at their index, 0 to amount-1.
			/// </summary>
			public Entity[] linkList;
			public int layer;
			public ChainWeld chain;
			public Spritemap wing;

			public bool ignorebul;

			public Func<int,SceneEvent[]> populate;
			public int QueuedState;
			public SceneEventHandler se;
            public List<int> actions;
			public float jumpdelayghost;
			
			public float test;
			public GraphicEntity backwing;
			public bool updatehp;
			public float xdif;
			public float ydif;
			public float prevx;
			public float prevy;
			public float xt;
			public float yt;
			public float wingoff;
			public float scaler;
			public float scalery;

			public Entity _E;

			/// <summary>
			/// Builds HOT DOG on E (the registered WORM hands its foe here after loading the bullet
			/// scripts): three body segments on a chain (AddSegment) that take the damage, the wings, the
			/// pattern table Populate, and the update, render and phase hooks (ChangePhase per phase, Die at
			/// death). Each HP point is one of the phases 1 to 3.
			/// </summary>
			public void Init(ScriptFoe E)
			{
				this.E = E;
				_E = E;
				tex = Game1.Request<Texture2D>("graphics/entity/mob/worm");
				p = Scene.player;
				dir = FP.sign(p.x - E.x + E.levelWidth / 2);
				state = "";
				activated = true;
				updatehp = true;
				E.delay = -1;
				E.interuptable = true;
				E.ishazard = true;
				E.layer = -5;
				// layer starts 3 above E.layer, and AddSegment post-decrements it, so the three
				// segments take layers -2, -3 and -4.
				layer = E.layer + 3;
				E.mask = NowherePatrol.Engine.masks.Polygon.Square(64, 64, -32, -32);
				E.OLDHP = E.MAXHP = E.HP = 3;
				ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
				chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
				chargecircle.centerOrigin();
				desiredX = 32;
				deltat = 0.5f;
				tsign = 0.5f;
				wingoff = 36;
				wing = new Spritemap(tex, new Rectangle(0, 64, 64, 32), 32, 32);
				wing.centerOrigin();
				wing.origin.X = 32;
				se = new SceneEventHandler();
				populate = Populate;
				actions = new List<int>();
				amount = 3;
				// The array is sized before AddSegment runs, because each call writes its own
				// slot.
				linkList = new Entity[amount];
				for (int i = 0; i < amount; i++)
					AddSegment(i);
				chain = new ChainWeld(0.5f);
				chain.visible = false;
				FP.world.add(chain);
				// The segments are linked to the chain first, then E to the chain.
				Entity.CreateLink(chain, linkList);
				Entity.CreateLink(E, chain);
				chain.closeAnchor = true;
				backwing = new GraphicEntity(null, 0, E.layer + 5);
				backwing.RenderScript = RenderBack;
				FP.world.add(backwing);
				E.damagedscript = null;
				E.UpdateScript = Update;
				E.RenderScript = RenderFront;
				E.PhaseChange = () =>
				{
					// When a bonus is available and not yet used, a zero-HP hit goes to
					// ChangePhase instead of Die.
					if (E.HP <= 0 && !(Global.CanBonus && !Global.Bonused))
						Die();
					else
						ChangePhase();
				};
			}
			
			public void AddSegment(int index)
			{
				int frame1 = 1;
				int frame2 = 3;

				SegmentScope p = new SegmentScope();
				p.boss = this;
				p.index = index;

				p._b = new ScriptFoe(_E.x, _E.y, (Mask)NowherePatrol.Engine.masks.Polygon.Square(64f, 64f, -32f, -32f));
				p.anim = new Spritemap(tex, new Rectangle(0,0,128,128), 64,64, null);
				p.anim.centerOrigin();

				// The last index gets frame 3, the first frame 1, and others frame 0; with amount
				// 3 this gives 1, 0, 3. With amount 1, index 0 would take frame 3.
				if(p.index == amount - 1)
				{
					p.anim.frame = frame2;
				}
				else if(p.index == 0)
				{
					p.anim.frame = frame1;
				}
				else
				{
					p.anim.frame = 0;
				}

				p._b.interuptable = true;
				p._b.damagedscript = p.Damaged;
				
				p._b.graphic = p.anim;
				p._b.label = "manual";

				p.shotcharge = 0;

				p._b.PreUpdateScript = p.UpdateSegment;
				p._b.levelWidth = 32;

				p._b.RenderScript = p.RenderSegment;
				p._b.layer = layer--;

				FP.world.add(p._b);
				
				linkList[p.index] = p._b;
			}

			/// <summary>
			/// Only one attack bit is chosen: 2048 wins over 4096, which wins over 1073741824, else
			/// the raw code is used. p.flags keeps the full value, so 10240 (2048|8192) selects the
			/// move and 8192 stretches it to 240 frames.
			/// </summary>
			public SceneEvent[] Populate(int toreturn)
			{
				SceneEvent[] se = null;
				AttackScope p = new AttackScope();
				p.boss = this;
				p.flags = toreturn;
				toreturn = hasflag(toreturn, 2048) ? 2048 : hasflag(toreturn, 4096) ? 4096 : (hasflag(toreturn, 1073741824) ? 1073741824 : toreturn);

				switch(toreturn)
				{
					case 5:

					// The entrance event lasts 180 frames and calls p.NextPhase when it ends.
					EntranceScope jet = new EntranceScope();
					jet.attack = p;
					jet.boss = this;

					jet.starty = 0;
					jet.finaly = 0;
					jet.startx = 0;
					jet.finalx = 0;

					se = FP.array
					(
						Events.EasyEvent(180, jet.Begin, jet.Step, p.NextPhase, false)
					);
					break;

					case 1073741824:
						se = FP.array
						(
							Events.EasyEvent(1, p.SpawnHazards, null, null, false)
						);
					break;

					case 4096:
						// The shot charges for 60 frames, then FireShot runs at the end.
						se = FP.array
						(
							Events.EasyEvent(60, p.ChargeShot, null, p.FireShot, false)
						);
					break;

					case 2048:

					MoveScope wof = new MoveScope();
					wof.attack = p;
					wof.boss = this;

					wof.starty = 0;
					wof.finaly = 0;
					wof.startx = 0;
					wof.finalx = 0;

					se = FP.array
					(
						Events.EasyEvent(60 * (hasflag(p.flags, 8192) ? 4 : 2), wof.Begin, wof.Step, null, false)
					);
					break;
					case 1:
						se = FP.array
						(
							Events.Wait(60)
						);
					break;

					case 4:
						se = FP.array
						(
							Events.Wait(5)
						);
					break;
					case 2:
						se = FP.array
						(
							Events.Wait(30)
						);
					break;
					case 3:
						se = FP.array
						(
							Events.Wait(60 * 3)
						);
					break;
				}

				return se;
			}

			public void Die()
			{
				// test guards the death sequence so it runs only once, even if Die is called
				// again.
				if(test == 0)
				{
				test++;
				// The events are stopped before the teardown, so no further attacks start.
				se.Stop();

				cam.newspdx = 0;
				p.ambientspeed = 0;
				Bullet.ambientspeed = cam.newspdx;

				PhaseChange(true, null);

				// DieFunc returns a duration in frames, which the alarm below divides by 60 to
				// delay the cleanup.
				float i = DieFunc(E, FP.getRect(linkList[1].x - 16, linkList[1].y - 16, 32, 32), 1, true);

				int co = 0;
				while(co < linkList.Length)
				{
					// Every entry of linkList is used here, so every slot must have been filled by
					// AddSegment before this point.
					linkList[co].destroy();
					(linkList[co] as Enemy).HP = 0;
					co++;
				}
                // After the death effect, segments, back wing, chain and E are removed, the
                // ambient speeds are zeroed again, and Global.TestEnt.Proxy(1) runs.
                Alarm.add(() => 
                {
					int cov = 0;
					while(cov < linkList.Length)
					{
						FP.world.remove(linkList[cov]);
						cam.newspdx = 0;
						p.ambientspeed = cam.newspdx;
						Bullet.ambientspeed = cam.newspdx;
						cov++;
					}
					backwing.destroy();
					FP.world.remove(chain);
					FP.world.remove(E);
					Global.TestEnt.Proxy(1);
                }, i / 60);


				}
			}

            public void ChangePhase()
            {
				// The bonus path runs once, since Global.Bonused is set at its end. It leaves the
				// boss at HP 1 with MAXHP raised by one, so the HP > 0 block below also runs in
				// the same call.
				if(E.HP <= 0 && Global.CanBonus && !Global.Bonused)
				{
					updatehp = false;
                	int jv = 0;
                	while(jv < linkList.Length)
                	{
                    	(linkList[jv] as ScriptFoe).INDEX.X = 0;
                    	jv++;
                	}
                	Entity ent = linkList[1];
                	// DieFunc's frame count divided by 60 gives the wait in seconds.
                	float waittime = DieFunc(linkList[1] as ScriptFoe, 32,32, 1f, 0,0,false)/60f;

                    // Three callbacks are passed: the first hides the boss and slows the camera to
                    // 0.5, the second does nothing, the third restores visibility, bullets and a
                    // camera speed of 1.5.
                    initbonus(ent, waittime,
                	() => 
                	{
                		E.visible = false;
						ignorebul = true;
						
						cam.newspdx = 0.5f;
						p.ambientspeed = 0;
						Bullet.ambientspeed = cam.newspdx;
					}, () => 
					{
					}, () => 									
					{
						cam.newspdx = 1.5f;
						p.ambientspeed = cam.newspdx;
						Bullet.ambientspeed = cam.newspdx;
						E.visible = true;
						ignorebul = false;
                		E.IGNOREBULLETS = false;
                		updatehp = true;
        				QueuedState = 0;
					});

                	charge = 0;
					E.IGNOREBULLETS = true;
					E.HP = 1;
					E.MAXHP += 1;
        			QueuedState = -1;
        			se.Clear();
        			// 2080 contains bit 2048, so Populate builds the move pattern; it is followed
        			// by a 120-frame event that resets and advances bt.
        			se.AddList(populate(2080));
        			se.Add(Events.EasyEvent(120, () => 
        			{
        				bt = 0;
        			}, () =>
        			{
                            bt += World.Elapsed / 2;
        			}, () =>
        			{
        			}, false));
                	Global.Bonused = true;
				}


				if(E.HP > 0)
				{
					// HP is rebased from the phase count, e.g. MAXHP 3 and Phase 1 give HP 2, then
					// Phase becomes 2.
					E.HP = E.MAXHP - Phase;
					Phase++;
					Alarm.add(() => PhaseChange(true, null), 0.01f);
        			actions.Clear();
    	    		// 1073741840 contains bit 1073741824, so on rank 1 the boss queues two hazard
    	    		// spawns and then code 3, a 180 wait.
    	    		if(Global.RANK == 1) actions.AddRange(FP.array(1073741840,1073741840,3));
				}
			}
		}
	}
}
