/*
 * Scripts a boss enemy. initialize sets up images and local state, then registers die, hurt, step
 * and render closures on the ScriptFoe, and all four share those locals. On each step the boss
 * hovers at an offset from the camera. When its action queue is empty and no action is running,
 * step fills the queue with the current phase's script. It then takes one action at a time:
 * populate turns it into SceneEvents on the handler se, followed by a one-length event that clears
 * QueuedState so the next action can be taken. hurt moves the boss to the next phase, and render
 * draws the mirrored body parts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol
{
	public partial class EntityScripts : Script
	{
		/// <summary>
		/// Actions are packed ints. Values 1 to 5 are whole action codes that populate's switch
		/// matches exactly. Move and Shoot are category bits, and the other bits change meaning
		/// depending on which category is set.
		/// </summary>
		private static class ArthurAct
		{
			/// <summary>
			/// These codes are not bits. If any other flag is OR'd onto one of them, the switch
			/// falls to default and populate returns null.
			/// </summary>
			public const int Wait60 = 1;
			public const int Wait30 = 2;
			public const int Wait180 = 3;
			public const int Wait5 = 4;
			public const int SpawnIn = 5;

			/// <summary>
			/// Move is bit 30 and Shoot is the sign bit. populate checks Move first, so a value
			/// carrying both is treated as a move.
			/// </summary>
			public const int Move = 1073741824;
			public const int Shoot = int.MinValue;
			/// <summary>
			/// Instant shortens an event to length 1 and Slow lengthens it. Instant is checked
			/// first where both appear.
			/// </summary>
			public const int Instant = 67108864;
			public const int Slow = 33554432;

			/// <summary>
			/// Position bits are read only for Move actions. Bob's value covers BobUp's bit plus
			/// 8192.
			/// </summary>
			public const int Up = 16;
			public const int CenterY = 32;
			public const int Down = 64;
			public const int Left = 128;
			public const int CenterX = 256;
			public const int Right = 512;
			public const int TrackX = 1024;
			public const int TrackY = 2048;
			public const int BobUp = 4096;
			public const int Bob = 12288;

			/// <summary>
			/// Shot bits reuse the position bit values, so Shot equals TrackX and AimUp equals Up.
			/// They are read only for Shoot actions.
			/// </summary>
			public const int AimUp = 16;
			public const int AimDown = 64;
			public const int Shot = 1024;
			public const int Spray = 2048;
			public const int UpDown = 4096;
			public const int UpDownDiag = 8192;
			public const int Barrage = 16384;
			public const int DoubleWall = 32768;
			public const int DoubleWallSolid = 65536;
			public const int SpawnMissile = 131072;
			public const int NoBullet = 262144;
			public const int Ring = 524288;
			public const int HeartBlast = 1048576;
		}

		public override void initialize()
		{
			base.initialize();
			ScriptFoe E = (ScriptFoe)Entity;

			float percent = 0;
			float inversepercent = 0;
			int Phase = 0;
			float t = 0;
			Player p = FP.GetEntity("PLAYER") as Player;
			float bt = 0;
			string state = "";
			bool activated = true;
			bool started = false;
			Bullet a = null;
			float dir = 1;
			float xdif = 0;
			float ydif = 0;
			Vector2 ShotPoint = new Vector2();
			int charge = 0;
			// Hazard bosses get layer -1, others 1. Depths follow from it: for a non-hazard, glow
			// is -2, body -10 and head -6; for a hazard, glow is 0, body -6 and head -2.
			int layer = (((ScriptFoe)E).ishazard) ? -1 : 1;
			TileContainer glow = new TileContainer();
			glow.buildCircle(25, 20, 4, Color.White);
			glow.Color.A = 128;
			glow.depth = -layer - 1;

			Image body = new Image("arthur_body.png");
			body.depth = -layer * 2 - 8;

			Image head = new Image("arthur_head.png");
			head.depth = -layer * 2 - 4;

			Image wing = new Image("arthur_wing.png");

			Image ear = new Image("arthur_ear.png");

			Image foot = new Image("arthur_foot.png");

			float shotcharge = 0;
			float prevx = E.X;
			float prevy = E.Y;
			float angle = 0;
			float tsign = 1;
			float deltat = 0;
			float jump = 0;
			float amnt = 1;
			float movespeed = 0;
			float desiredX = 0;
			float desiredY = 0;
			float xt = 0;
			float yt = 0;
			float bullett = 0;
			// Starting at 1200 means the step gate at amnt 1, with a threshold of 60, opens on the
			// very first active step.
			float jumpdelay = 120 * 10;

			CameraLock cam = FP.GetEntity("CAM") as CameraLock;
			Vector2 campos = cam.Position;

			// Holds pending action codes. QueuedState is 0 when nothing is running and otherwise
			// holds the action in progress.
			List<int> actions = new List<int>();
			int QueuedState = 0;
			bool updatehp = true;

			SceneEventHandler se = new SceneEventHandler();
			// Builds the SceneEvents for one action code. It returns null for codes no case
			// matches.
			Func<int, SceneEvent[]> populate = delegate (int toreturn) {
				SceneEvent[] _return = null;
				int flags = toreturn;
				// flags keeps the full value while toreturn is reduced to its category. For
				// example, Move|Slow|Right|CenterY switches on Move, but Slow, Right and CenterY
				// are still read from flags.
				toreturn = hasflag(toreturn, ArthurAct.Move) ? ArthurAct.Move : (hasflag(toreturn, ArthurAct.Shoot) ? ArthurAct.Shoot : toreturn);
				switch (toreturn)
				{
					case ArthurAct.Shoot:
						// The charge lasts 1 if Instant, 120 if Slow, otherwise 45. Setting charge
						// to 10 makes step build up shotcharge, which drives the warning and the
						// head tilt.
						_return = FP.array(new SceneEvent[] {
											Events.EasyEvent(hasflag(flags, ArthurAct.Instant) ? 1 : hasflag(flags, ArthurAct.Slow) ? 120 : 45, delegate {
												charge = 10;
											}, null, delegate {
												if (!hasflag(flags, ArthurAct.NoBullet))
												{
													// Only the first matching pattern flag, in this
													// order, picks the bullet name. Keeping the bullet
													// in a lets step pin it to ShotPoint each frame
													// until it is removed.
													FP.world.add(a = new Bullet(ShotPoint.X, ShotPoint.Y, null,
														hasflag(flags, ArthurAct.Shot) ? "blocker_shot" :
														hasflag(flags, ArthurAct.Spray) ? "blocker_spray" :
														hasflag(flags, ArthurAct.UpDown) ? "blocker_updown" :
														hasflag(flags, ArthurAct.UpDownDiag) ? "blocker_updowndiag" :
														hasflag(flags, ArthurAct.Barrage) ? "blocker_barrage" :
														hasflag(flags, ArthurAct.DoubleWall) ? "blocker_doublewall" :
														hasflag(flags, ArthurAct.DoubleWallSolid) ? "blocker_doublewallsolid" :
														hasflag(flags, ArthurAct.SpawnMissile) ? "blocker_spawnmissile" :
														hasflag(flags, ArthurAct.HeartBlast) ? "blocker_heartblast" :
														hasflag(flags, ArthurAct.Ring) ? "blocker_ring" : "testbullet"));
													a.PARENT = E;
													// index starts as the facing direction toward the
													// player. AimUp forces -1 and AimDown forces 1, and
													// AimDown wins because it is checked last.
													a.index = (int)dir;
													if (hasflag(flags, ArthurAct.AimUp)) a.index = -1;
													if (hasflag(flags, ArthurAct.AimDown)) a.index = 1;
												}
												// A Ring shot leaves charge set after firing. In
												// phase 1 it is cleared by the later
												// Shoot|Instant|NoBullet, whose end sets charge back
												// to 0.
												if (!hasflag(flags, ArthurAct.Ring)) charge = 0;
											}, false)
										});
						break;
					case ArthurAct.Move:
						{
							float startx = 0;
							float endx = 0;
							float starty = 0;
							float endy = 0;
							// A bob shifts desiredY 32 up (BobUp) or 32 down from its current
							// value. It does not set state, so step's hover keeps moving the boss
							// toward the new offset.
							if (hasflag(flags, ArthurAct.Bob))
							{
								_return = FP.array(new SceneEvent[]
								  {
											Events.EasyEvent(hasflag(flags, ArthurAct.Slow) ? 60 : 30,delegate
											{
												bt = 0;
												starty = desiredY;
												endy = (hasflag(flags, ArthurAct.BobUp)) ? starty - 32 : starty + 32;
											}, delegate
											{
												// Only the end value is clamped, to plus or minus a
												// third of the screen height. The eased lerp then
												// runs from the unclamped start.
												desiredY = FP.lerp(starty, FP.clamp(
													endy, -(Game1.HEIGHT / 3), Game1.HEIGHT / 3), Easing.backInOut(bt));
												// bt is the easing input. It grows by Elapsed each
												// step, doubled unless Slow.
												bt += World.Elapsed * (hasflag(flags, ArthurAct.Slow) ? 1 : 2);
											}, null, false),
								  });
							}
							else
							{
								_return = FP.array(new SceneEvent[]
								  {
											Events.EasyEvent(hasflag(flags, ArthurAct.Instant) ? 1 : hasflag(flags, ArthurAct.Slow) ? 60 : 30,delegate
											{
												bt = 0;
												startx = desiredX;
												starty = desiredY;

												float targetx = Game1.WIDTH / 3;
												float targety = Game1.HEIGHT / 3;
												// Each axis picks, in order: track the player
												// relative to the camera, the left or right third of
												// the screen, center (0), or else keep the current
												// offset. Left wins over Right, and Up over Down.
												endx = hasflag(flags, ArthurAct.TrackX) ? p.x - cam.x - targetx - E.levelWidth :
													(flags & ArthurAct.Left) != 0 ? -1f * targetx :
													(flags & ArthurAct.Right) != 0? 1f * targetx :
													(flags & ArthurAct.CenterX) != 0 ? 0 : desiredX;
												endy = hasflag(flags, ArthurAct.TrackY) ? p.y - cam.y - targety - E.levelHeight / 2 :
													(flags & ArthurAct.Up) != 0 ? -1f * targety :
													(flags & ArthurAct.Down) != 0 ? 1f * targety :
													(flags & ArthurAct.CenterY) != 0 ? 0 : desiredY;

												// "other" stops step's own hover lerp, so this
												// event's update drives E.x and E.y until its end
												// sets "moving" again.
												state = "other";
											}, delegate
											{
												// Pulls the boss 20% of the way toward screen center
												// plus desiredX, with a small cosine wobble of 5.
												E.x = FP.lerp(E.x, -E.levelWidth / 2 + cam.x + Game1.WIDTH / 2 + desiredX + (float)Math.Cos(Scene.t * .01) * 5f, .2f);
												E.y = FP.lerp(E.y, -E.levelHeight / 2 + cam.y + Game1.HEIGHT / 2 + desiredY + (float)Math.Sin(Scene.t * .01) * 3f, .2f);

												desiredX = FP.lerp(startx, endx, Easing.backInOut(bt));
												desiredY = FP.lerp(starty, endy, Easing.backInOut(bt));
												bt += World.Elapsed * (hasflag(flags, ArthurAct.Slow) ? 1 : 2);
											}, delegate
											{
												// Instant moves snap the offsets to their targets,
												// and a lerp factor of 1 places the boss exactly on
												// target before the smoke bursts.
												if (hasflag(flags, ArthurAct.Instant))
												{
													desiredX = endx;
													desiredY = endy;
													E.x = FP.lerp(E.x, -E.levelWidth / 2 + cam.x + Game1.WIDTH / 2 + desiredX + (float)Math.Cos(Scene.t * .01) * 5f, 1f);
													E.y = FP.lerp(E.y, -E.levelHeight / 2 + cam.y + Game1.HEIGHT / 2 + desiredY + (float)Math.Sin(Scene.t * .01) * 3f, 1f);
													var e = E;
													int offset = 90;
													// Runs for i = 3, 2, 1, 0, so the four bursts are
													// scheduled after .06, .04, .02 and 0.
													for (int i = 4; i-- > 0;)
													{
														Alarm.add(delegate
														{
															float xx = FP.randrange(32);
															float yy = FP.randrange(16);

															int X = 5;
															// X runs from 4 down to 0, giving five puffs spaced
															// 72 degrees apart (a full circle from offset 90),
															// alternating between the two smoke animations.
															while (X-- > 0)
															{
																if (X % 2 == 0)
																	Scene.Emit.play(FX.Angular, FP.array(e.x + e.levelWidth / 2 + xx, e.y + e.levelHeight / 2 + yy, 1.5f, offset + 72f * X, 45f), FX.SmokeSlowAnim, true);
																else
																	Scene.Emit.play(FX.Angular, FP.array(e.x + e.levelWidth / 2 + xx, e.y + e.levelHeight / 2 + yy, 1.5f, offset + 72f * X, 45f), FX.SmokeAnim, true);
															}
														}, i * .02f);
													}
												}
												state = "moving";
											}, false)
								  });
							}
						}
						break;
					case ArthurAct.Wait60:
						_return = FP.array(new SceneEvent[] {
											Events.Wait(60)
										});
						break;
					case ArthurAct.Wait30:
						_return = FP.array(new SceneEvent[] {
											Events.Wait(30)
										});
						break;
					case ArthurAct.Wait180:
						_return = FP.array(new SceneEvent[] {
											Events.Wait(180)
										});
						break;
					case ArthurAct.Wait5:
						_return = FP.array(new SceneEvent[] {
											Events.Wait(5)
										});
						break;
					// Entry sequence: a wait of 30, then a 90-long backOut slide from 320 right of
					// the resting spot. The boss ignores bullets during the slide. A 60-long move
					// to its hover position follows, and then bullets count again.
					case ArthurAct.SpawnIn:
						{
							float startx = 320f;
							float offset = Game1.HALFWIDTH + 32;
							var XX = new SceneEvent[] {
								Events.Wait(30),
								Events.EasyEvent(90, delegate() {
									E.IGNOREBULLETS = true;
									if (Global.TestEnt != null)
									{
										Alarm.add(delegate {
											Global.TestEnt.Proxy(0);
										}, .25f);
									}
									bt = 0;
									state = "other";
								}, delegate() {
									bt += World.Elapsed * Lazy(90f);
									E.x = FP.lerp(cam.x + offset + startx, cam.x + offset, Easing.backOut(bt));
								}, null, false),
								Events.EasyEvent(60, delegate() {
									bt = 0;
								}, delegate() {
									bt += World.Elapsed * Lazy(60f);
									E.x = FP.lerp(cam.x + offset, cam.x + 160 + desiredX - E.halfWidth, Easing.backInOut(bt));
								}, delegate() {
									E.IGNOREBULLETS = false;
									state = "moving";
								}, false)
							};
							_return = FP.array(XX);
						}
						break;
					default:
						break;
				}
				return _return;
			};

			// On death the phase UI is closed and the queue emptied. EndLevel is scheduled after
			// DieFunc's returned length divided by 60.
			Action die = delegate {
				PhaseChange(true, null);
				actions.Clear();
				QueuedState = 0;
				Alarm.add(delegate {
					EndLevel(1f);
				}, (float)DieFunc(E, E.levelWidth, E.levelHeight, 1, 0, 0, true) / 60);
			};

			E.stepmask = CollideType.cross;
			// When HP reaches zero and a bonus is allowed but not yet given, initbonus starts and
			// the boss is kept at 1 HP with MAXHP raised by one. Bonused limits this to once. Its
			// last callback restores visibility, hittability, the HP display and the queue.
			Action hurt = delegate {
				if (E.HP <= 0 && Global.CanBonus && !Global.Bonused)
				{
					updatehp = false;
					initbonus(E, (float)DieFunc(E, E.levelWidth, E.levelHeight, 1, 4, 0, false) / 60, delegate
					{
						E.visible = false;
					}, delegate {
					}, delegate
					{
						E.visible = true;
						E.IGNOREBULLETS = false;
						updatehp = true;
						QueuedState = 0;
					});
					charge = 0;
					E.IGNOREBULLETS = true;
					E.HP = 1;
					E.MAXHP = E.MAXHP + 1;
					QueuedState = -1;
					se.Clear();
					se.Add(
					Events.EasyEvent(120, delegate
					{
						bt = 0;
					}, delegate
					{
						E.spd = Vector2.Zero;
						bt += NowherePatrol.Engine.World.Elapsed / (float)2;
					}, delegate
					{

					}, false));
					Global.Bonused = true;
				}
				// Any hurt that leaves HP above zero advances one phase and resets HP to MAXHP
				// minus the old Phase. For example, with MAXHP 4 and Phase 1, HP becomes 3 and
				// Phase becomes 2.
				if (E.HP > 0)
				{
					E.HP = E.MAXHP - Phase;
					Phase++;
					PhaseChange(true, null);
					actions.Clear();
					se.Clear();
					state = "moving";
					QueuedState = 0;
					charge = 0;
					switch (Phase)
					{
						// Phase 2 gets an opening script here. When it drains, step appends phase
						// 2's main script, and phase 3's script comes from step as well.
						case 2:
							actions.AddRange(FP.array(new int[] {
												ArthurAct.Move | ArthurAct.Slow | ArthurAct.Right | ArthurAct.CenterY,
												ArthurAct.Shoot | ArthurAct.Ring | ArthurAct.Barrage,
												ArthurAct.Wait180, ArthurAct.Wait180, ArthurAct.Wait180, ArthurAct.Wait180, ArthurAct.Wait180, ArthurAct.Wait180,
												ArthurAct.Shoot | ArthurAct.Instant | ArthurAct.NoBullet
											}));
							break;
					}
				}
			};

			Action<Entity> step = delegate (Entity _e) {
				glow.blend = PSBlendState.LinearDodge;
				// Alpha swings between 64 and 192.
				glow.Color.A = (byte)(Math.Abs(Math.Cos(Scene.t * .025f) * 128) + 64);
				// xdif and ydif are this frame's displacement. They advance xt and yt, which set
				// the phase of the wing and ear motion in render.
				xdif = E.x - prevx;
				xt += .033f + xdif * .5f;
				ydif = E.y - prevy;
				yt += .1f + ydif * .5f;
				prevx = E.x;
				prevy = E.y;
				// dir faces the player and mirrors every body part in render.
				dir = FP.sign(Scene.player.cX - E.cX);
				// While updatehp is false, for example during the bonus, the bar shows 0.
				SetBossHP(updatehp ? E.HP : 0, Phase, E.MAXHP);
				if (cam == null)
					cam = FP.GetEntity("CAM") as CameraLock;
				else
				{
					campos = cam.Position;
				}

				angle -= cam.speed.X * 2 + (3 * inversepercent);
				E.img.color.A = 225;
				E.collidable = activated;

				// Derived from E.HP / E.MAXHP. inversepercent feeds the spin at the angle update
				// and the blink interval below.
				percent = FP.lerp(1, 0, E.HP / E.MAXHP);
				inversepercent = FP.lerp(0, 1, E.HP / E.MAXHP);
				t += .5f;
				bullett++;
				p.SecondCenter = true;
				Player.SecondCameraPos = E.Position + new Vector2(E.levelWidth / 2, 0);
				Player.CamLerp = FP.lerp(Player.CamLerp, .6f, .1f);
				if (E.HP > 0 && activated && updatehp)
				{
					// Below a quarter of MAXHP the boss blinks whenever Scene.t is a multiple of
					// floor(10 + inversepercent * 20), an interval between 10 and 30.
					if (E.HP < E.MAXHP / 4f && Scene.t % Math.Floor(10 + inversepercent * 20) == 0 && state != "dying")
					{
						E.blink = 2;
					}
					// Bullets spawn from and follow the boss's center.
					ShotPoint = new Vector2(E.x + E.levelWidth / 2, E.y + E.levelHeight / 2);

					if (a != null && !a.remove)
					{
						a.x = ShotPoint.X;
						a.y = ShotPoint.Y;
					}

					// jump is set to 120 when the player is above the boss, then counts down by 1
					// each step.
					if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0)
					{
						jump = 120;
					}
					E.ishazard = layer == -1 ? true : false;
					E.stepmask = CollideType.none;
					// jumpdelay resets to 0 here and grows by 1 only on steps in the "moving"
					// state. With amnt 1, the hover lerp and the queue below therefore run on one
					// step in every 60 moving steps.
					if (jumpdelay >= 60 * amnt)
					{
						jumpdelay = 0;
						if (state == "") state = "moving";
						if (state == "moving")
						{
							deltat += tsign * World.Elapsed;
							// tsign flips whenever deltat leaves the 0 to 1 range, so deltat
							// ping-pongs between the two.
							if (deltat > 1 || deltat < 0) tsign *= -1;
							E.x = FP.lerp(E.x, -E.levelWidth / 2 + cam.x + Game1.WIDTH / 2 + desiredX + (float)Math.Cos(Scene.t * .01) * (5 + 5 * amnt), .2f);
							E.y = FP.lerp(E.y, -E.levelHeight / 2 + cam.y + Game1.HEIGHT / 2 + desiredY + (float)Math.Sin(Scene.t * .01) * (3 + 3 * amnt), .2f);
							movespeed = E.spd.X;
						}
						if (actions.Count > 0 && QueuedState == 0)
						{
							if (actions.Count > 0)
							{
								// Takes the front action, adds its events, then adds a one-length
								// event that resets QueuedState. A new action is taken only after
								// that reset has run.
								QueuedState = actions.First();
								se.AddList(populate(QueuedState));
								actions.RemoveAt(0);
								se.Add(Events.EasyEvent(1, null, null, delegate {
									QueuedState = 0;
								}, false));
							}
						}
						else if (actions.Count == 0 && QueuedState == 0)
						{
							switch (Phase)
							{
								// Phase 0 advances to 1 here without any hurt, so SpawnIn always
								// runs first.
								case 0:
									actions.AddRange(FP.array(new int[] {
															ArthurAct.SpawnIn
														}));
									Phase = 1;
									break;
								case 1:
									// The closing move goes to the side opposite the boss's
									// current position relative to the camera center.
									actions.AddRange(FP.array(new int[] {
															ArthurAct.Move | ArthurAct.BobUp,
															ArthurAct.Shoot | ArthurAct.Shot,
															ArthurAct.Wait60,
															ArthurAct.Move | ArthurAct.Down,
															ArthurAct.Shoot | ArthurAct.Shot,
															ArthurAct.Wait60,
															ArthurAct.Move | ArthurAct.CenterY,
															ArthurAct.Wait60,
															ArthurAct.Shoot | ArthurAct.Ring | ArthurAct.Spray,
															ArthurAct.Wait180,
															ArthurAct.Wait30,
															ArthurAct.Shoot | ArthurAct.Instant | ArthurAct.NoBullet,
															ArthurAct.Wait180,
															ArthurAct.Move | (E.cX > cam.cX ? ArthurAct.Left : ArthurAct.Right) | ArthurAct.Slow
														}));
									break;
								case 2:
									actions.AddRange(FP.array(new int[] {
															ArthurAct.Move | ArthurAct.Right | ArthurAct.CenterY,
															ArthurAct.Shoot | ArthurAct.UpDown | ArthurAct.AimUp,
															ArthurAct.Wait60,
															ArthurAct.Move | ArthurAct.TrackY,
															ArthurAct.Shoot | ArthurAct.Shot,
															ArthurAct.Shoot | ArthurAct.UpDown | ArthurAct.AimDown,
															ArthurAct.Wait60,
															ArthurAct.Move | ArthurAct.TrackY,
															ArthurAct.Shoot | ArthurAct.Shot,
															ArthurAct.Shoot | ArthurAct.UpDown | ArthurAct.AimUp,
															ArthurAct.Wait60,
															ArthurAct.Move | ArthurAct.TrackY,
															ArthurAct.Shoot | ArthurAct.Shot,
															ArthurAct.Wait180,
															ArthurAct.Move | ArthurAct.CenterY,
															ArthurAct.Shoot | ArthurAct.DoubleWall,
															ArthurAct.Wait60, ArthurAct.Wait60,
															ArthurAct.Move | ArthurAct.Up,
															ArthurAct.Shoot | ArthurAct.DoubleWallSolid,
															ArthurAct.Wait60, ArthurAct.Wait60,
															ArthurAct.Move | ArthurAct.Down,
															ArthurAct.Shoot | ArthurAct.DoubleWallSolid,
															ArthurAct.Move | ArthurAct.CenterY,
															ArthurAct.Wait180,
															ArthurAct.Wait60,
															ArthurAct.Shoot | ArthurAct.Shot, ArthurAct.Shoot | ArthurAct.Shot, ArthurAct.Shoot | ArthurAct.Shot,
															ArthurAct.Shoot | ArthurAct.Shot, ArthurAct.Shoot | ArthurAct.Shot
														}));
									break;
								case 3:
									actions.AddRange(FP.array(new int[] {
															ArthurAct.Wait30,
															ArthurAct.Shoot | ArthurAct.Ring,
															ArthurAct.Wait180, ArthurAct.Wait180, ArthurAct.Wait180,
															ArthurAct.Shoot | ArthurAct.Instant | ArthurAct.NoBullet,
															ArthurAct.Move | ArthurAct.Up,
															ArthurAct.Shoot | ArthurAct.HeartBlast,
															ArthurAct.Wait60, ArthurAct.Wait60,
															ArthurAct.Move | ArthurAct.Down,
															ArthurAct.Shoot | ArthurAct.HeartBlast,
															ArthurAct.Wait60, ArthurAct.Wait60,
															ArthurAct.Move | (E.cX > cam.cX ? ArthurAct.Left : ArthurAct.Right) | ArthurAct.Slow | ArthurAct.CenterY
														}));
									break;
								default:
									break;
							}
						}
					}
					if (jump > 0)
						jump = FP.approach(jump, 0, 1);
				}
				// Runs once: it starts the persistent event handler that plays all queued actions.
				if (activated && !started)
				{
					E.collidable = true;
					jumpdelay = 120 * 10;
					started = true;
					se.Persistent = true;
					se.Start();
				}
				if (state == "moving")
				{
					jumpdelay++;
				}
				if (!activated)
				{
					E.img.color.A = 128;
					E.collidable = false;
					E.spd = Vector2.Zero;
					E.layer = -2;
				}

				// With no charge, shotcharge decays toward 0 by Elapsed each step.
				if (charge == 0)
				{
					shotcharge = FP.approach(shotcharge, 0, World.Elapsed);
				}
				else
				{
					convert(ref shotcharge, chargemax);
				}
			};

			// Parts are drawn back to front: back ear, wing, body, head, front ear, foot. Only the
			// body, head and wing take the entity's shader.
			Action<SpriteBatch> render = delegate (SpriteBatch T) {
				wing.setpos(E.Center + new Vector2(32 - (dir == -1 ? 0 : 32), -32));
				float waa = (float)Math.Cos(xt + yt);
				ear.setpos(E.Center - new Vector2(-17 + (dir == -1 ? -12 : 64), 32) + new Vector2((float)Math.Cos(head.angle) * -8 * -dir, (float)Math.Sin(head.angle) * 8 * -dir));
				ear.angle = xdif * .2f;
				ear.flip(-1, 1);
				ear.render(T);

				wing.origin.X = dir == 1 ? 32 : 0;
				wing.origin.Y = 16;
				wing.setpos(E.Center - new Vector2(-32 + (dir == -1 ? 4 : 60), 8));
				wing.angle = (float)Math.Cos(xt + yt) * -.25f;
				wing.flip(-(int)dir, 1);
				wing.scaleX = .75f + waa * .25f;
				wing.render(T);

				Image[] images = new Image[] {
					body,head,wing
				};
				for (int i = images.Length; i-- > 0;)
				{
					images[i].shader = E.shader;
				}
				head.setpos(E.Position + new Vector2(E.Size.X, E.Size.Y) / 2 + new Vector2(body.width / 2 * -dir, 0));
				float linkt = Scene.t;
				float linkcharge = shotcharge;
				// Time and charge are snapped to steps of 5 so the pose moves in jumps. For
				// example, a shotcharge of .5 gives floor(12.5 / 5) * 5 = 10 degrees.
				linkt = (float)Math.Floor(linkt / 5) * 5;
				linkcharge = (float)Math.Floor((linkcharge * 25) / 5) * 5;
				// The angle is built in degrees, converted to radians, and mirrored by -dir.
				// Charge tilts the head back while the body tilts forward.
				head.angle = ((xdif * 2 * -dir) + -15 + (float)Math.Cos(linkt * .1) - linkcharge) * -0.01745329251994329576923690768489f * -dir;
				head.origin = new Vector2(dir == -1 ? head.width : 0, head.height);
				body.setpos(E.Position + new Vector2(E.Size.X, E.Size.Y) / 2 + new Vector2(body.width / 2 * -dir, 0));
				body.angle = ((-xdif * 2 * -dir) + +10 + (float)Math.Cos(linkt * .05) * 10 + linkcharge) * -0.01745329251994329576923690768489f * -dir;
				body.origin = new Vector2(dir == -1 ? head.width : 0, body.height / 2);
				body.render(T);
				head.render(T);
				ear.angle = waa * .05f + xdif * .1f;
				ear.origin.X = 0;
				ear.flip(1, 1);
				ear.render(T);
				var center = E.Center - new Vector2(-17 + (dir == -1 ? 0 : 47), 32);
				foot.setpos(
					center.X - (float)Math.Cos(body.angle) * 16 * -dir,
					center.Y + 64 - (float)Math.Sin(body.angle) * 32 * -dir);
				foot.angle = (xdif * .25f) + .5f * dir;
				foot.flip((int)-dir, 1);
				foot.render(T);

				head.flip((int)-dir, 1);
				body.flip((int)-dir, 1);
				// Draws the shot warning at ShotPoint, scaled by shotcharge.
				Scene.ShotWarn(ShotPoint, shotcharge, 2, T);
			};

			// The four closures are bound to the foe's events here.
			E.on((int)ScriptFoe.events.entity.die, die);
			E.on((int)ScriptFoe.events.entity.hurt, hurt);
			E.on((int)ScriptFoe.events.entity.step, step);
			E.on((int)ScriptFoe.events.renderafter, render);
		}
	}
}
