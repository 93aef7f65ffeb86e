/*
 * Drives one boss enemy's fight: Update runs every tick, applies gravity and damage effects, and
 * feeds a queue of integer action ids to the scene event runner `se`. Populate turns each id into
 * a timed SceneEvent sequence, and the landing, barrage and shot methods run as callbacks inside
 * those sequences. `bt` is a shared progress value that each event resets when it starts and its
 * per-tick callback advances. `charge` drives the charge circle drawn in Render. `QueuedState`
 * holds the running action id, with 0 meaning idle, so only one action plays at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NowherePatrol.Entities;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine.graphics;
namespace NowherePatrol
{
	public partial class EntityScripts : Script
	{
		private sealed partial class PawnFight
		{
			/// <summary>
			/// Returns the event sequence for one action id; ids are the values queued into actions
			/// in Update. An id with no case returns null.
			/// </summary>
			public SceneEvent[] Populate (int toreturn)
			{
				// Ids 1 to 9 are handled; any other id leaves this null.
				SceneEvent[] events = null;
				switch (toreturn)
				{
					case 9:
						// Id 9 only advances Phase; it is the single action queued in phase 0, so
						// phase 0 moves straight on to the phase 1 list.
						events = FP.array(new SceneEvent[]
						{
							Events.EasyEvent(1, () => { Phase++; }, null, null, false)
						});
						break;
					case 2:
						// Ids 2, 3 and 1 are pure pauses of different lengths, placed between
						// attacks in the phase lists.
						events = FP.array(new SceneEvent[] { Events.Wait(EntityScripts.Wait) });
						break;
					case 3:
						events = FP.array(new SceneEvent[] { Events.Wait(EntityScripts.WaitShorter) });
						break;
					case 1:
						events = FP.array(new SceneEvent[] { Events.Wait(EntityScripts.WaitShort) });
						break;
					case 5:
						HoverLift hover = new HoverLift();
						hover.owner = this;
						hover.playerx = 0f;
						// Hover attack: hold the charge circle, lift, pause, hover toward the
						// player while firing, drop back, then land. The per-tick delegates in
						// later steps reset and advance bt.
						events = FP.array(new SceneEvent[]
						{
							Events.EasyEvent(EntityScripts.Wait, () => { charge = 60; }, null, null, false),
							Events.EasyEvent(15, () =>
							{
								bt = 0f;
								E.startY = E.y;
							}, hover.Lift, null, false),
							Events.Wait(EntityScripts.Wait),
							Events.EasyEvent(EntityScripts.WaitLong, () =>
							{
								E.startX = E.x;
								bt = 0f;
							}, () =>
							{
								// bt is stepped by EntityScripts.Elapsed for this event's length,
								// so it tracks how far the long hover has run.
								bt += EntityScripts.Elapsed(EntityScripts.WaitLong);
								E.x = FP.lerp(E.x, p.x, FP.lerp(0.035f, 0.005f, bt));
								E.spd.Y = -0.05f;
								float shotX = E.x + ShotPoint.X;
								float shotY = E.y + ShotPoint.Y;
								// charge is cleared every tick of the hover, so the charge circle
								// stays off while shots are firing.
								charge = 0;
								// Fires when Scene.t is a multiple of the floored interval; e.g.
								// an interval of 20 gives one shot every 20 ticks. The interval
								// moves from 20 toward chargemax as bt grows.
								if (Scene.t % Math.Floor(FP.lerp(20f, chargemax, bt)) == 0d)
								{
									FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "pawn_shot"));
									a.PARENT = E;
									// index stores the side the player is on, as -1 or 1 from
									// FP.sign, relative to this entity's centre.
									a.index = FP.sign(p.cX - E.cX);
									Scene.Emit.play(FX.Angular, FP.array(new float[] { shotX + FP.randrange(16u, false), shotY + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeShortAnim, true);
									Scene.Emit.play(FX.Angular, FP.array(new float[] { shotX + FP.randrange(4u, false), shotY + FP.randrange(4u, false), 0f, 0f, 15f }), FX.FlashAnim, true);
								}
								float feetY = E.y + E.levelHeight;
								// The two thruster smoke puffs below the feet use the same
								// interval, so they spawn as a left and right pair.
								if (Scene.t % Math.Floor(FP.lerp(2f, 10f, bt)) == 0d)
								{
									Scene.Emit.play(FX.Angular, FP.array(new float[] { shotX + FP.rand(16u), feetY, 2.5f, 270 + FP.randrange(30u, false), 60f }), FX.SmokeShortAnim, true);
								}
								if (Scene.t % Math.Floor(FP.lerp(2f, 10f, bt)) == 0d)
								{
									Scene.Emit.play(FX.Angular, FP.array(new float[] { shotX - FP.rand(16u), feetY, 2.5f, 270 + FP.randrange(30u, false), 60f }), FX.SmokeShortAnim, true);
								}
							}, () => { }, false),
							Events.EasyEvent(EntityScripts.WaitShorter, () =>
							{
								bt = 0f;
								E.startY = E.y;
							}, () =>
							{
								bt += EntityScripts.Elapsed(EntityScripts.WaitShorter);
								// Adds a shrinking downward push each tick to bring the entity
								// back down before LandFromHover runs.
								E.spd.Y += FP.lerp(3f, 0f, bt);
							}, null, false),
							Events.EasyEvent(EntityScripts.Wait, () => { bt = 0f; }, LandFromHover, null, false)
						});
						break;
					case 6:
						JumpLift barrage = new JumpLift();
						barrage.owner = this;
						barrage.playerx = 0f;
						events = FP.array(new SceneEvent[]
						{
							Events.EasyEvent(15, () =>
							{
								bt = 0f;
								E.startY = E.y;
							}, barrage.Lift, null, false),
							Events.Wait(EntityScripts.Wait),
							Events.EasyEvent(420, () =>
							{
								charge = 60;
								E.startX = E.x;
								bt = 0f;
							}, HoverBarrage, null, false),
							Events.EasyEvent(EntityScripts.WaitShorter, () =>
							{
								bt = 0f;
								E.startY = E.y;
							}, () =>
							{
								bt += EntityScripts.Elapsed(EntityScripts.WaitShorter);
								E.spd.Y += FP.lerp(3f, 0f, bt);
							}, null, false),
							Events.EasyEvent(EntityScripts.Wait, () => { bt = 0f; }, LandFromBarrage, null, false)
						});
						break;
					case 7:
						BounceSlide chase = new BounceSlide();
						chase.owner = this;
						// Both slide attacks measure from the x of the entity named "start".
						chase.startpos = FP.GetEntity("start").x;
						events = FP.array(new SceneEvent[]
						{
							Events.EasyEvent(EntityScripts.Wait, () =>
							{
								bt = 0f;
								E.startX = E.x;
							}, chase.Slide, null, false)
						});
						break;
					case 8:
						LinearSlide drop = new LinearSlide();
						drop.owner = this;
						drop.startpos = FP.GetEntity("start").x;
						events = FP.array(new SceneEvent[]
						{
							Events.EasyEvent(7, () =>
							{
								bt = 0f;
								E.startY = E.y;
							}, () =>
							{
								bt += World.Elapsed;
								// Pushes upward hard for 7 ticks and clears onGround, which lets
								// gravity in Update apply again.
								E.spd.Y -= 5f;
								E.onGround = false;
							}, null, false),
							Events.Wait(15),
							Events.EasyEvent(60, () =>
							{
								bt = 0f;
								E.startX = E.x;
								// The drop step places the entity so that its bottom edge sits at
								// cam.UnCentered.Y, then slides it.
								E.y = Game1.cam.UnCentered.Y - E.levelHeight;
							}, drop.Slide, null, false),
							Events.EasyEvent(15, () =>
							{
								bt = 0f;
								E.startY = E.y;
							}, () =>
							{
								E.spd.Y += 3f;
							}, null, false),
							Events.EasyEvent(60, () => { bt = 0f; }, LandFromDrop, null, false)
						});
						break;
					case 4:
						events = FP.array(new SceneEvent[]
						{
							Events.EasyEvent(EntityScripts.WaitShort, () => { charge = 0; }, () => { charge = 60; }, FireShot, false)
						});
						break;
				}
				return events;
			}

			public void Update (Entity _e)
			{
				// Publishes the death flag every tick and stops the event runner once HP reaches
				// zero.
				EntityScripts.pawndeath = E.HP <= 0f;
				if (E.HP <= 0f)
					se.Stop();
				// HP / (MAXHP / 2) is 1 at half health and 0.5 at quarter health. These two ratios
				// scale smoke, blinking and speed-up below half health.
				float damageRatio = FP.lerp(1f, 0f, E.HP / (E.MAXHP / 2f));
				float healthRatio = FP.lerp(0f, 1f, E.HP / (E.MAXHP / 2f));
				t++;
				p.SecondCenter = true;
				Player.SecondCameraPos = E.Position;
				if (E.HP > 0f && activated)
				{
					// One smoke attempt at any health, plus up to two more as damageRatio grows.
					// Each attempt only emits below half HP, on ticks that hit the interval.
					int smokeCount = 1 + (int)Math.Floor(2f * damageRatio);
					while (smokeCount-- > 0)
					{
						if (E.HP < E.MAXHP / 2f && Scene.t % Math.Floor(5f + healthRatio * 5f) == 0d && state != "dying")
						{
							Scene.Emit.play(FX.Angular, FP.array(new float[] { E.x + E.levelWidth / 2 + FP.randrange((uint)(E.levelWidth / 4f), false), E.y, 1.25f + FP.randrange(25u, false) * 0.01f, 90 - FP.randrange(22u, false), 60f }), FX.SmokeMediumAnim, true);
						}
					}
					if (E.HP < E.MAXHP / 4f && Scene.t % Math.Floor(10f + healthRatio * 20f) == 0d && state != "dying")
					{
						E.blink = 2f;
					}
					if (E.HP < E.MAXHP / 2f)
					{
						// Below half HP, t is advanced by up to 10 extra each tick.
						t += 10f * Math.Min(1f, damageRatio);
					}
					if (Input.pressed(Keys.O))
					{
						Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum", true);
						Global.AddScript("pawn_shot", "", EntityScripts.BULLETSCRIPTDIR + "pawn_shot.bum", true);
						Global.AddScript("pawn_jumpshot", "", EntityScripts.BULLETSCRIPTDIR + "pawn_jumpshot.bum", true);
						Global.AddScript("pawn_jumpshotburst", "", EntityScripts.BULLETSCRIPTDIR + "pawn_jumpshotburst.bum", true);
					}
					if (Input.pressed(Keys.I))
					{
						FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "pawn_jumpshot"));
						a.PARENT = E;
						a.index = FP.sign(p.cX - E.cX);
					}
					if (!E.onGround)
						E.spd.Y = FP.approach(E.spd.Y, 8f, grv);
					E.spd.X = FP.approach(E.spd.X, 0f, 0.1f);
					// When the player's y plus 8 is above this entity's y, `jump` is armed to 120.
					// It then counts down by 1 per tick further down.
					if (FP.sign(Scene.player.y + 8f - E.y) == -1 && jump == 0f)
					{
						jump = 120f;
					}
					float jumpDelayFactor = 0.5f;
					// Actions only start while on the ground and once jumpdelay reaches 30 (60 ×
					// 0.5).
					if (E.onGround && jumpdelay >= 60f * jumpDelayFactor)
					{
						if (actions.Count > 0 && QueuedState == 0)
						{
							// A phase change drops every remaining queued action and advances
							// Phase. The next idle tick then refills the queue from the new
							// phase's list.
							if (EntityScripts.PhaseChange(E, 0.5f, 2, Phase))
							{
								actions.Clear();
								Phase++;
							}
							else
							{
								QueuedState = actions.First();
								se.AddList(populate(QueuedState));
								actions.RemoveAt(0);
								// This 1-tick event sits after the action's events, and its last
								// delegate resets QueuedState. The next action therefore waits
								// until the whole sequence has run.
								se.Add(Events.EasyEvent(1, null, null, () => { QueuedState = 0; }, false));
							}
						}
						else if (actions.Count == 0 && QueuedState == 0)
						{
							// For a Phase with no case here, nothing is queued and no new action
							// starts.
							switch (Phase)
							{
								case 0:
									actions.AddRange(FP.array(new int[] { 9 }));
									break;
								case 1:
									actions.AddRange(FP.array(new int[] { 7, 2, 4, 1, 4, 3, 4, 2, 5, 7 }));
									break;
								case 2:
									actions.AddRange(FP.array(new int[] { 6, 2, 4, 1, 4, 3, 4, 5, 2, 2, 2 }));
									break;
							}
						}
					}
					if (jump > 0f)
						jump = FP.approach(jump, 0f, 1f);
				}
				if (Input.pressed(Keys.G))
					jumpdelay = 120f;
				// While inactive, the entity is half transparent, can't be hit, is frozen and sits
				// on layer -2.
				if (!activated)
				{
					E.img.color.A = 128;
					E.collidable = false;
					E.spd = Vector2.Zero;
					E.layer = -2;
				}
				else if (!se.Persistent)
				{
					// Persistent doubles as a started flag, so se.Start runs once, on the first
					// activated tick.
					se.Persistent = true;
					se.Start();
				}
			}

			public void Render (SpriteBatch T)
			{
				// The circle is drawn before it is moved. Each frame therefore uses the position,
				// scale and visibility set on the previous Render call.
				if (EntityScripts.chargeset(ref charge))
					chargecircle.render(T);
				chargecircle.x = E.x + ShotPoint.X;
				chargecircle.y = E.y + ShotPoint.Y;
				chargecircle.scale = 0.5f + FP.rand(50u) * 0.01f;
				chargecircle.visible = !(Scene.t % 3 == 0);
			}

			public void LandFromHover ()
			{
				// bt is 0 when the landing event starts. The increment below makes the impact run
				// on the first grounded tick only.
				if (E.onGround && bt <= 0f)
				{
					SlowSmokeBurst impact = new SlowSmokeBurst();
					impact.owner = this;
					bt++;
					Scene.DoShake = new Vector3(2f, 4f, 8f);
					impact.xx = E.x + ShotPoint.X;
					impact.yy = E.y + E.levelHeight - 8f;
					int count = 2 + FP.rand(3u);
					while (count-- > 0)
					{
						Scene.Emit.play(FX.Angular, FP.array(new float[] { impact.xx + FP.randrange(16u, false), impact.yy + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeSlowAnim, true);
					}
					count = 2 + FP.rand(3u);
					while (count-- > 0)
					{
						Scene.Emit.play(FX.Angular, FP.array(new float[] { impact.xx + FP.randrange(32u, false), impact.yy + FP.randrange(8u, false), 0f, 0f, 15f }), FX.FlashAnim, true);
						// count is post-decremented, so a start of 3 gives body values 2, 1 and 0.
						// The delays are then 0.3, 0.2 and 0.1 seconds.
						Alarm.add(impact.Emit, 0.1f + count * 0.1f);
					}
				}
			}

			public void HoverBarrage ()
			{
				ShortSmokeBurst burst = new ShortSmokeBurst();
				burst.owner = this;
				// At Elapsed / 6 per tick, bt grows much more slowly than in the hover attack.
				bt += World.Elapsed / 6f;
				// The entity moves from startX toward the player's x, but only by up to about 15%
				// of the gap.
				E.x = FP.lerp(E.startX, p.x, Easing.backOut(bt) * 0.15f);
				E.spd.Y = FP.lerp(-0.06f, 0.01f, bt);
				burst.xx = E.x + ShotPoint.X;
				burst.yy = E.y + E.levelHeight;
				if (Scene.t % Math.Floor(FP.lerp(2f, 10f, bt)) == 0d)
				{
					Scene.Emit.play(FX.Angular, FP.array(new float[] { burst.xx + FP.rand(16u), burst.yy, 2.5f, 270 + FP.randrange(30u, false), 60f }), FX.SmokeShortAnim, true);
				}
				if (Scene.t % Math.Floor(FP.lerp(2f, 10f, bt)) == 0d)
				{
					Scene.Emit.play(FX.Angular, FP.array(new float[] { burst.xx - FP.rand(16u), burst.yy, 2.5f, 270 + FP.randrange(30u, false), 60f }), FX.SmokeShortAnim, true);
				}
				// Volleys fire every 25 ticks, and only while bt is between 0.2 and two thirds.
				if (bt >= 0.2f && bt <= 0.6666667f && Scene.t % 25 == 0)
				{
					// The extra burst shot fires only when charge is exactly 1. Charge is then
					// cleared, so later volleys fire only the jumpshot.
					if (charge == 1)
					{
						FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "pawn_jumpshotburst"));
						a.PARENT = E;
						a.index = FP.sign(p.cX - E.cX);
					}
					charge = 0;
					FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "pawn_jumpshot"));
					a.PARENT = E;
					// index is an angle from barrage progress; e.g. bt 0.25 gives 0.25 × 6 × 360 =
					// 540.
					a.index = (int)(bt * 6f * 360f);
					burst.xx = E.x + ShotPoint.X;
					burst.yy = E.y + ShotPoint.Y;
					int count = 2 + FP.rand(3u);
					while (count-- > 0)
					{
						Alarm.add(burst.Emit, 0.1f + count * 0.1f);
					}
				}
			}

			public void LandFromBarrage ()
			{
				if (E.onGround && bt <= 0f)
				{
					// Same one-shot landing as LandFromHover, but the smoke burst class is
					// SlowSmokeBurst2.
					SlowSmokeBurst2 impact = new SlowSmokeBurst2();
					impact.owner = this;
					bt++;
					Scene.DoShake = new Vector3(2f, 4f, 8f);
					impact.xx = E.x + ShotPoint.X;
					impact.yy = E.y + E.levelHeight - 8f;
					int count = 2 + FP.rand(3u);
					while (count-- > 0)
					{
						Scene.Emit.play(FX.Angular, FP.array(new float[] { impact.xx + FP.randrange(16u, false), impact.yy + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeSlowAnim, true);
					}
					count = 2 + FP.rand(3u);
					while (count-- > 0)
					{
						Scene.Emit.play(FX.Angular, FP.array(new float[] { impact.xx + FP.randrange(32u, false), impact.yy + FP.randrange(8u, false), 0f, 0f, 15f }), FX.FlashAnim, true);
						Alarm.add(impact.Emit, 0.1f + count * 0.1f);
					}
				}
			}

			public void LandFromDrop ()
			{
				if (E.onGround && bt <= 0f)
				{
					// Same one-shot landing again, with SlowSmokeBurst3 as the burst.
					SlowSmokeBurst3 impact = new SlowSmokeBurst3();
					impact.owner = this;
					bt++;
					Scene.DoShake = new Vector3(2f, 4f, 8f);
					impact.xx = E.x + ShotPoint.X;
					impact.yy = E.y + E.levelHeight - 8f;
					int count = 2 + FP.rand(3u);
					while (count-- > 0)
					{
						Scene.Emit.play(FX.Angular, FP.array(new float[] { impact.xx + FP.randrange(16u, false), impact.yy + FP.randrange(8u, false), 0.5f, FP.rand(360u), 60f }), FX.SmokeSlowAnim, true);
					}
					count = 2 + FP.rand(3u);
					while (count-- > 0)
					{
						Scene.Emit.play(FX.Angular, FP.array(new float[] { impact.xx + FP.randrange(32u, false), impact.yy + FP.randrange(8u, false), 0f, 0f, 15f }), FX.FlashAnim, true);
						Alarm.add(impact.Emit, 0.1f + count * 0.1f);
					}
				}
			}

			public void FireShot ()
			{
				ShortSmokeBurst2 shot = new ShortSmokeBurst2();
				shot.owner = this;
				// Clears charge so the circle stops when the shot leaves, then spawns one
				// pawn_shot aimed at the player's side.
				charge = 0;
				FP.world.add(a = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "pawn_shot"));
				a.PARENT = E;
				a.index = FP.sign(p.cX - E.cX);
				shot.xx = E.x + ShotPoint.X;
				shot.yy = E.y + ShotPoint.Y;
				int count = 2 + FP.rand(3u);
				while (count-- > 0)
				{
					Alarm.add(shot.Emit, 0.1f + count * 0.1f);
				}
			}

			internal sealed partial class HoverLift
			{
				/// <summary>
				/// Reference back to the fight; Populate sets it before the instance's Lift is used
				/// as a per-tick callback.
				/// </summary>
				public EntityScripts.PawnFight owner;
				public float playerx;
			}
		}
	}
}
