/*
 * Registers this class's entity initializers, runs the Ink Blast weapon, works out bullet damage
 * against enemies, and sets up scripted foes and the pre-boss cut-in. Start uses reflection to
 * find each public static method that binds to Entity.CREATE and stores it in Scene.Initializers
 * under its upper-cased name. Each foe initializer sets stats, collision and layer, builds
 * closures over its locals, and then copies those locals into a state object whose methods take
 * over the entity's hooks. Entities added through add are tracked in a shared list, and Dispose
 * removes them from the world.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using Events = NowherePatrol.Entities.Events;
using ControlState = NowherePatrol.Entities.ControlState;
using GameMode = NowherePatrol.Entities.GameMode;

namespace NowherePatrol
{
	public partial class EntityScripts : Script
	{
		/// <summary>
		/// Passed as the third argument to both Animation constructors in InkBlast.
		/// </summary>
		public const float chargemax = 30f;
		public static Engine.graphics.Particle SmokeMedium;
		public static Engine.graphics.Animation SmokeMediumAnim;
		/// <summary>
		/// Holds every entity passed to add so Dispose can remove them. Start creates it, so add
		/// must not be called before Start.
		/// </summary>
		private static System.Collections.Generic.List<Entity> Added;
		public int _pphase = 0;

		/// <summary>
		/// Runs base.Start first, then fills Scene.Initializers, then creates Added. Any
		/// initializer that calls add therefore only works once this has finished.
		/// </summary>
		public override void Start()
		{
			base.Start();

			NAME = Name = "Entity Scripts";
			PATH = PathName;

			var w = new System.Diagnostics.Stopwatch();
			w.Start();
			// Without FlattenHierarchy, only public statics declared on this class (across all its
			// partial parts) are returned.
			var methods = GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
			foreach (var m in methods)
			{
				Entity.CREATE d;
				// With throwOnBindFailure false, a method whose signature does not fit
				// Entity.CREATE gives null instead of throwing. Such methods, like perSecond, are
				// skipped.
				d = (Entity.CREATE)System.Delegate.CreateDelegate(typeof(Entity.CREATE), m, false);

				if (d != null)
					ReplaceOrAddFunction(m.Name.ToUpper(), d);
			}
			// Prints how long the reflection scan and registration took.
			Console.WriteLine(w.Elapsed);
			Added = new System.Collections.Generic.List<Entity>();
			Console.WriteLine("Entity Scripts Compiled.");

			// Sets the use action and frame of the main item of the character at index 1 in
			// Entities.Global.Characters.
			Entities.Global.Characters[1].Main.use = a => StellarDial(a);
			Entities.Global.Characters[1].Main.frame = 14;
		}

		/// <summary>
		/// Removes any entry under the same name before adding. Running Start again overwrites the
		/// earlier delegate rather than inserting a second entry for the key.
		/// </summary>
		public void ReplaceOrAddFunction(string name, Entity.CREATE func)
		{
			if (Scene.Initializers.ContainsKey(name))
				Scene.Initializers.Remove(name);
			Scene.Initializers.Add(name, func);
		}

		#region Weapons

		#region Ink Blast!

		/// <summary>
		/// Spends all current MP on one blast. A still bullet shows the brief sprite, and 40 timed
		/// spawns each add a rift bullet and emit a particle at the player. MP sets both the rift's
		/// final size and the spacing between spawns.
		/// </summary>
		public static void InkBlast(float[] data)
		{
			int id = (int)data[0];
			var brief = new Engine.graphics.Animation(Entities.Global.items_other, new int[] { 0 }, chargemax, new Rectangle(168, 64, 80, 32), 40, 32);
			brief.centerOrigin();
			var burst = new Engine.graphics.Animation(Entities.Global.items_large, new int[] { 0, -1, 1, -1, 2, -1, 3, 3, 4, 4, 5, 6, 6, -1, 6, -1, 6, -1 }, chargemax, new Rectangle(512, 0, 512, 256), 128, 128);
			burst.centerOrigin();
			burst.scale = 0.8f;
			var rift = new Engine.graphics.Image(Entities.Global.items_other.texture, new Rectangle(112, 64, 48, 48));
			// The rift starts at 0.1 × 0 and grows toward finalx × finaly, which the MP scaling
			// below shrinks.
			float basex = 0.1f, finalx = 1.7f, finaly = 3.75f;
			rift.scaleX = basex;
			rift.scaleY = 0;
			rift.centerOrigin();
			rift.color.A = 200;
			rift.shader = Entities.Global.BlackMask;
			float x = Scene.player.x, y = Scene.player.y;
			float ang = (float)Math.PI / 4;
			var angs = new System.Collections.Generic.List<float>();
			for (int i = 0; i < 8; i++)
			{
				angs.Add(45 * i);
			}
			Entities.Global.Absorbed = 0;
			float staticx = 0;
			// Example: MP 4 gives size 1, so the targets stay 1.7 × 3.75. MP 0 gives size 0.2, so
			// finalx = 0.25 + 1.45 × 0.2 = 0.54 and finaly = 0.75 + 3 × 0.2 = 1.35.
			float size = (Entities.Global.MP + 1f) / 5f;
			finalx = 0.25f + ((finalx - 0.25f) * size);
			finaly = 0.75f + ((finaly - 0.75f) * size);
			// Reads the MP spent before the next line zeroes it. The spawn delays are divided by
			// this value.
			int D = (int)Entities.Global.MP;
			Entities.Global.MP = 0;
			brief.frame = 1;
			var bc = new Entities.Bullet(brief, x + 2 - Entities.Bullet.ambientspeed * 8, y - 2, delegate (Entities.Bullet b) { });
			FP.world.add(bc);

			Alarm.add(new Action(() => { }), 1);

			for (int i = 0; i < 40; ++i)
			{
				// A for-loop variable is shared by all iterations, so each spawn copies its own
				// index. In the rift update, this copy also grows by one on every update.
				int _i = i;

				Action spawn = () =>
				{
					SceneEvent initial = Events.EasyEvent(1, delegate()
					{
						// All 40 rift bullets share the one rift Image, so each of their updates
						// scales the same graphic.
						FP.world.add(new Entities.Bullet(x, y, rift, delegate(Entities.Bullet b)
						{
							// The rift opens from basex toward finalx × finaly, faster for later
							// bullets.
							rift.scaleX = FP.approach(rift.scaleX, finalx, _i++ * 0.05f * size);
							rift.scaleY = FP.approach(rift.scaleY, finaly, 0.05f * size);
						}));
					});

					// ang lives outside the loop, so all spawns share it. Each emission advances
					// it by 2π × World.Elapsed, one full turn per second of elapsed time, and it
					// is converted to degrees for the emitter.
					SceneEvent setup = Events.EasyEvent(1, delegate()
					{
						var p = Scene.player;
						float partx = p.x + p.originX;
						float party = p.y - 2 + p.halfHeight;
						Scene.Emit.play(FX.Shrink, FP.array(partx, party, 1f, ang * 180 / (float)Math.PI, 30f), FX.TinyFlashAnim, true);
						ang += (float)Math.PI * 2 * World.Elapsed;
					});

					// Runs in order: add the rift bullet, then an event that starts a separate
					// 30-frame wait, then the particle emission.
					RunEvents(new SceneEvent[]
					{
				initial,
				Events.EasyEvent(1, delegate()
				{
					RunEvents(new SceneEvent[]
					{
						Events.Wait(30)
					});
				}),
						setup
				});
				};

				// Spawns come sooner as more MP is spent. With D = 3 the last spawn (i = 39) is
				// delayed 0.015 × 39 / 3 = 0.195, and with D = 1 it is delayed 0.585.
				float delay = 0.015f * i / D;

				Alarm.add(spawn, delay);
			}

		}

		#endregion

		#endregion


		#region Extra Bullet Scripts

		/// <summary>
		/// E must be an Entities.Enemy, because the cast throws otherwise. An interrupting bullet
		/// hits with whatever DMG it already has. Any other bullet goes through interrupt, which
		/// sets DMG first.
		/// </summary>
		public static void damagemob(Entities.Bullet b, Entity E, float dmg, bool stoppedbullet = false)
		{
			var e = (Entities.Enemy)E;
			if (b.interrupt)
			{
				e.GetHit(b);
			}
			else
			{
				interrupt(b, e, dmg, stoppedbullet);
			}
		}

		/// <summary>
		/// Only acts for a non-interrupting bullet hitting a live Enemy that does not ignore
		/// bullets, and only while time is not stopped. Otherwise nothing happens.
		/// </summary>
		public static void interrupt(Entities.Bullet b, Entity e, float dmg, bool stoppedbullet = false)
		{
			if (!b.interrupt && e != null && e is Entities.Enemy && !((Entities.Enemy)e).IGNOREBULLETS && ((Entities.Enemy)e).HP > 0 && !Scene.timeStop)
			{
				// Example with b.HP 1 and dmg 2: normally DMG = 1 × 5 × 0.2 = 1. If the bullet was
				// stopped and TimeStopStrength is 1.5, DMG = 1 × 5 × (2 × 1.5 × 2) = 30.
				b.DMG = b.HP * 5 * (stoppedbullet ? dmg * Entities.Global.TimeStopStrength * 2 : dmg * .1f);
				((Entities.Enemy)e).GetHit(b);
			}
		}

		#endregion


		public override void Dispose()
		{
			base.Dispose();
			Console.WriteLine("Dispose.");
			// Removes from the world every entity recorded by add since Start.
			FP.world.removeList(Added.ToArray());
		}

		/// <summary>
		/// Adds to the world and records the entity, so Dispose later removes it with this script.
		/// </summary>
		public static void add(Entity e)
		{
			FP.world.add(e);
			Added.Add(e);
		}


		#region ScriptFoes

		#region MARCHER

		/* "marcher" */
		public static void MARCHER(Entity _E)
		{			var E = (Entities.ScriptFoe)_E;
			// MAXHP, OLDHP and HP all start at the same value.
			E.MAXHP = E.OLDHP = E.HP = .033f;
			// A nonzero levelAngle from the level sets the starting direction. Otherwise the foe
			// starts facing the player. levelAngle is then cleared.
			float dir = E.levelAngle == 0 ? FP.sign(Scene.player.x - E.x) : E.levelAngle;
			E.levelAngle = 0;
			float jump = 0, jumpdelay = 0;
			var p = Scene.player;
			E.stepmask = CollideType.level | CollideType.ground;
			E.delay = -1;
			E.layer = -4;
			E.interuptable = true;
			float spawned = 1;
			int die = 0;
			bool dead = false;
			SmokeTrail a = null;
			E.debugDraw = false;
			bool fire = false;
			// On a horizontal collision the foe reverses direction and walks at 2.25 the other
			// way.
			E.HorizontalCollideScript = delegate() {
				dir = -dir;
				E.spd.X = dir * 2.25f;
			};
			// Removes the smoke trail, if one was made, and leaves a puff 8 above the foe.
			E.destroyscript = delegate() {
				if (a != null)
				{
					FP.world.remove(a);
				}
				Scene.Emit.play(FX.Angular, FP.array(E.x, E.y - 8, 0.5f, 90f, 30f), FX.SmokeMediumAnim, true);
			};
			float xdif = 0, ydif = 0, prevx = 0, prevy = 0, xt = 0, yt = 0;
			// die 0 means alive and die 1 means flashing. The stepmask includes ground only in
			// those two states.
			E.UpdateScript = delegate(Entity _e) {
				E.stepmask = die == 0 || die == 1 ? CollideType.level | CollideType.ground : CollideType.level;
				var e = (Entities.ScriptFoe)_e;
				// kill?
				if (die == 0)
				{
					if (e.HP <= 0)
					{
						// Start flashing
						die = 1;
						bool on = e.img.visible;
						// The visibility toggle is scheduled once, 30/60f after death starts.
						Alarm.add(delegate() { on = !on; e.img.visible = on; }, 30 / 60f);
					}
					else
					{
						// emit soot
						if ((Scene.t % (3) == 0))
						{
							var v = E.Position;
							v.X += E.width / 2;
							Scene.Emit.play(FX.Angular, FP.array(v.X, v.Y, 0.5f, 90f, 30f), FX.SmokeMediumAnim, true);
						}
						// fire
						if ((Scene.t % (15) == 0))
						{
							fire = true;
						}
						E.img.scaleX = Scene.player.x > E.x ? -1 : 1;
					}

					// Shoot
					if (fire)
					{
						// The bullet re-aims at the player's current position on every update at
						// speed 5, so it follows the player.
						FP.world.add(new Entities.Bullet(E.x, E.y, alt, delegate(Entities.Bullet b) {
							b.spd = FP.Direction(FP.angle(b.x, b.y, p.x, p.y), 5);
						}));
					}

					// Spook Wave: the player coming within 40 units makes the walker vanish in smoke.
					if (FP.distance(p.x, e.y, e.halfWidth, (p.y - 2) + p.halfHeight) <= 40)
					{
						Sound.plink.Play();

						if (a != null)
						{
							FP.world.remove(a);
						}
						Scene.Emit.play(FX.Angular, FP.array(E.x, E.y - 8, 0.5f, 90f, 30f), FX.SmokeMediumAnim, true);
						e.destroy();
					}

				}
				// die
				else if (die == 1)
				{
					// kill
					if (die++ > 30)
					{
						dead = true;
						Sound.explodetiny.Play();
						e.destroyscript();
						e.destroy();
					}

				}

				// After destruction the base image is made visible again and the trail is removed
				// before anything else runs.
				if (e.destroyed)
				{
					e.img.visible = true;
					if (a != null)
					{
						FP.world.remove(a);
					}
					return;
				}



				// smoke effects stuff
				{
					// Accumulates this update's movement. No movement silences the trail, creating
					// it silent if needed. Any movement makes it emit along a direction picked
					// from the movement angle.
					xdif = E.Position.X - prevx;
					ydif = E.Position.Y - prevy;
					prevx = E.Position.X;
					prevy = E.Position.Y;

					xt += xdif;
					yt += ydif;

					if (xt == 0 && yt == 0)
					{
						if (a != null)
						{
							a.emits = false;
						}
						else
						{
							a = new SmokeTrail();
							FP.world.add(a);

							a.emits = false;
							a.direction = -90;
							a.directionRange = 30;
							a.originZ = -10;
						}

					}
					else
					{
						if (a != null && !a.emits)
							a.emits = true;
						else if (a == null)
						{
							a = new SmokeTrail();
							FP.world.add(a);

							a.emits = true;
							a.direction = -90;
							a.directionRange = 30;
							a.originZ = -10;
						}
						float angf = FP.angle(0, 0, xt, yt);
						// Example: moving right (angf 0) gives dif 30, so direction 60. angf 90
						// gives dif 60, so direction 150. angf 180 gives dif 150, which is over
						// 120, so direction 360.
						float dif = Math.Abs((angf - 90 + 60) % 360);
						// too high
						if (dif > 120)
							a.direction = angf + 180;
						else if (dif > 75)
							a.direction = angf - 60 + 360;
						else
							a.direction = angf + 60;
						float ang = FP.angle(E.Position.X, E.Position.Y, a.origin.X, a.origin.X);
						a.origin = Vector2.Add(a.origin, FP.Direction(ang, FP.distance(E.Position.X, E.Position.Y, a.origin.X, a.origin.Y) / 175));
						// If the trail's emitter drifts more than 6 away from the foe, it snaps
						// back to 4 above the foe's position.
						if (FP.distance(a.origin.X, a.origin.Y, E.Position.X, E.Position.Y) > 6)
						{
							a.origin.X = E.x;
							a.origin.Y = E.y - 4;
						}

						xt = 0;
						yt = 0;
					}
				}


				// Faces the player by mirroring. If both x values are equal, the facing is left as
				// it was.
				if (p.Position.X > E.x)
					E.img.scaleX = -1;
				else if (p.Position.X < E.x)
					E.img.scaleX = 1;
			};
			// The base image is hidden. The three parts EYE, TOP and BOTTOM are drawn instead,
			// each pivoting 18 in from its left edge.
			E.img.visible = false;
			EYE.origin = TOP.origin = new Vector2(18, 0);
			BOTTOM.origin = new Vector2(18, 0);

			// Draws the eye, top and bottom parts at the foe's position, in that order.
			E.RenderScript = delegate(SpriteBatch SB) {
				var pos = E.Position;
				float i = E.layer;
				EYE.x = pos.X; EYE.y = pos.Y; EYE.render(SB);
				TOP.x = pos.X; TOP.y = pos.Y; TOP.render(SB);
				BOTTOM.x = pos.X; BOTTOM.y = pos.Y; BOTTOM.render(SB);
			};
			// The foe itself runs in CrawlerState (this tree's version of this script): it gets these locals and drives the hooks.
			var foe = new CrawlerState();
			foe.E = E;
			foe.dir = dir;
			foe.jump = jump;
			foe.jumpdelay = jumpdelay;
			foe.p = p;
			foe.spawned = spawned;
			foe.die = die;
			foe.dead = dead;
			foe.fire = fire;
			foe.xdif = xdif;
			foe.ydif = ydif;
			foe.prevx = prevx;
			foe.prevy = prevy;
			foe.xt = xt;
			foe.yt = yt;
			// These four assignments replace the hooks set above.
			E.HorizontalCollideScript = foe.Turn;
			E.destroyscript = foe.OnDeath;
			E.UpdateScript = foe.Update;
			E.RenderScript = foe.Render;
		}



		#endregion

		#region STAKE

		/* "stake" */
		public static void STAKE(Entity _E)
		{			var E = (Entities.ScriptFoe)_E;
			// timer counts a 300-update spawn phase. During it the foe drifts toward the player
			// and is drawn spiralling in.
			E.MAXHP = E.OLDHP = E.HP = .04f;
			float dir = FP.sign(Scene.player.x - E.x);
			float jump = 0, jumpdelay = 0;
			var p = Scene.player;
			E.stepmask = CollideType.level | CollideType.ground;
			E.delay = -1;
			E.layer = -3;
			E.interuptable = true;
			float spawned = 1;
			int die = 0;
			bool dead = false;
			SmokeTrail a = null;
			E.debugDraw = false;
			bool fire = false;
			float timer = 300;
			var img = new Engine.graphics.Image(EntityScripts.WING.texture, new Rectangle(96, 48, 24, 64));
			img.centerOrigin();
			E.img.visible = false;
			// The sprite points along the velocity. Its offset is a spiral of radius drift = 10 ×
			// timer, wobbling ±25%. At timer 300 it sits about 3000 away, and at timer 0 the
			// offset is zero, so the sprite lands on the entity.
			E.RenderScript = delegate (SpriteBatch sb) {

				img.angle = (float)Math.PI - FP.angle(0, 0, E.spd.X / 2, E.spd.Y / 2);
				var pos = E.Position;
				pos.X += E.halfWidth;
				pos.Y += E.halfHeight;
				var drift = Math.Max(timer, 0) * 10;
				pos = Vector2.Add(pos, new Vector2((1 + FP.lerp(-.25f,.25f,(float)Math.Sin((3 * drift) / 40f))) * drift * (float)Math.Cos(drift / 40), (1 - FP.lerp(.25f, -.25f, (float)Math.Sin((3 * drift) / 40f))) * drift * (float)(float)Math.Sin(drift / 40)));
				// The sprite and base image show only once timer reaches 0.
				img.visible = E.img.visible = timer <= 0;
				img.x = pos.X; img.y = pos.Y; img.render(sb);
				
			};
			E.destroyscript = delegate () {
				if (a != null)
				{
					FP.world.remove(a);
				}
			};
			Vector2 spawnvector = Vector2.Zero;
			E.UpdateScript = delegate (Entity _e) {
				E.stepmask = die == 0 || die == 1 ? CollideType.level | CollideType.ground : CollideType.level;
				var e = (Entities.ScriptFoe)_e;
				if (timer > 0)
				{
					// The first update fixes a direction toward the player at 0.3 per update.
					// Later updates of the phase move the foe by that vector.
					if (timer == 300)
						spawnvector = FP.Direction(FP.angle(E.cX, E.cY, Scene.player.cX, Scene.player.cY), .3f);
					else
					E.Position += spawnvector;
					// timer falls below zero on the 301st update, with a sound and a poof. Until
					// then the update returns early, so HP is not checked.
					if (--timer < 0)
					{
						Sound.bulletdeath.Play();
						EntityScripts.SmallPoof(E.x, E.y);
					}

					return;
				}
				// kill?
				if (die == 0)
				{
					if (e.HP <= 0)
					{
						// Start flashing
						die = 1;
						bool on = e.img.visible;
						Alarm.add(delegate() { on = !on; e.img.visible = on; }, 30 / 60f);
					}
					else
					{
						E.img.scaleX = Scene.player.x > E.x ? -1 : 1;
					}

				}
				// die
				else if (die == 1)
				{
					// kill
					if (die++ > 30)
					{
						dead = true;
						Sound.explodetiny.Play();
						e.destroyscript();
						e.destroy();
					}

				}

				if (e.destroyed)
					return;


			};
			// The foe itself runs in BurrowState (this tree's version of this script): it gets these locals and drives the hooks.
			var foe = new BurrowState();
			foe.E = E;
			foe.jump = jump;
			foe.jumpdelay = jumpdelay;
			foe.p = p;
			foe.spawned = spawned;
			foe.die = die;
			foe.dead = dead;
			foe.fire = fire;
			foe.timer = timer;
			foe.img = img;
			foe.spawnvector = spawnvector;
			E.destroyscript = foe.OnDeath;
			E.UpdateScript = foe.Update;
			E.RenderScript = foe.Render;
		}

		#endregion

		#region MISSILE

		/* "missile" */
		public static void MISSILE(Entity _E)
		{			var E = (Entities.ScriptFoe)_E;
			var img = E.img;
			E.MAXHP = E.OLDHP = E.HP = .04f;
			float dir = FP.sign(Scene.player.x - E.x);
			float jump = 0, jumpdelay = 0;
			var p = Scene.player;
			E.stepmask = CollideType.level | CollideType.ground;
			E.delay = -1;
			E.layer = -4;
			E.interuptable = true;
			float spawned = 1;
			int die = 0;
			bool dead = false;
			SmokeTrail a = null;
			E.debugDraw = false;
			bool fire = false;
			// Launches along the level's angle at speed 3. The stepmask right after drops ground
			// collision until the update sets it again.
			E.spd = FP.Direction(E.levelAngle, 3);
			E.stepmask = CollideType.level;
			// drift = (1 + FP.random × 2) × 0.1, for example 0.2 when FP.random is 0.5. It scales
			// the horizontal easing and, since the update adds 0.025 to it each time, the tilt
			// phase.
			float drift = ((1 + FP.random * 2) * .1f);
			E.RenderScript = delegate (SpriteBatch sb) {
			};

			// Landing or hitting a ceiling spawns a bullet running the "mob_"+label script and
			// stops vertical motion.
			E.VerticalCollideScript = delegate () {
				FP.world.add(new Entities.Bullet(E.x, E.y, null, "mob_" + E.label));
				E.spd.Y = 0;
			};
			E.destroyscript = delegate () {
				// Four smoke puffs at random angles, half the foe's height up.
				for (int i = 0; i < 4; ++i)
				{
					Scene.Emit.play(FX.Angular, FP.array(E.x, E.y - E.halfHeight, 2f, FP.rand(360), 30f), FX.SmokeMediumAnim, true);
				}
			};
			float xdif = 0, ydif = 0, prevx = 0, prevy = 0, xt = 0, yt = 0;
			E.UpdateScript = delegate (Entity _e) {
				E.stepmask = die == 0 || die == 1 ? CollideType.level | CollideType.ground : CollideType.level;
				var e = (Entities.ScriptFoe)_e;
				// kill?
				if (die == 0)
				{
					if (e.HP <= 0)
					{
						// Start flashing
						die = 1;
						bool on = e.img.visible;
						Alarm.add(delegate () { on = !on; e.img.visible = on; }, 30 / 60f);
					}
					else
					{
						E.img.scaleX = Scene.player.x > E.x ? -1 : 1;
					}

					img.scaleX = E.spd.X > .15f ? -1 : 1;

					// Horizontal speed eases toward dir × 2 by drift × 0.1 of the gap per update,
					// and vertical speed eases toward zero by 0.1.
					E.spd.X = FP.lerp(E.spd.X, dir * 2f, drift * .1f);
					E.spd.Y = FP.lerp(E.spd.Y, 0, 1 * .1f);

					img.angle = FP.lerp(-6 * (float)Math.PI / 180, 6 * (float)Math.PI / 180, (float)Math.Sin(((drift += .025f) * E.spd.X * 2.88f) / 2f));
					// Flips dir whenever it points toward the player. Example: with dir 1 and the
					// player to the right, dir becomes -1. With dir -1 and the player still to the
					// right, it stays.
					if (dir > 0 == E.x < p.x)
						dir = -dir;
				}
				// die
				else if (die == 1)
				{
					// kill
					if (die++ > 30)
					{
						dead = true;
						Sound.explodetiny.Play();
						e.destroyscript();
						e.destroy();
					}

				}

				if (e.destroyed)
					return;


			};
			E.img.visible = false;
			Engine.graphics.Image wing = WING;

			float angle = 0;
			// Draws nothing once dead. Otherwise it flashes every 7th tick and draws the two body
			// halves 1 left and 1 right with mirrored tilt. Between them go two wing copies at
			// ±the wing's base angle plus a spin of two turns per second.
			E.RenderScript = delegate (SpriteBatch sb) {

				if (dead)
					return;

				var pos = E.Position;
				pos.Y += E.halfHeight;
				float i = E.layer;
				// emit
				if ((Scene.t % (7) == 0))
				{
					Scene.Emit.play(FX.Angular, FP.array(pos.X + 3, pos.Y - 7, 0f, -img.angle, 15f), FX.FlashAnim, true);
				}
				img.angle = -img.angle;
				img.x = pos.X + 1; img.y = pos.Y - 1; img.render(sb);
				// The wing's base angle is saved and restored, so the shared WING image is left
				// unchanged for other users.
				float wa = wing.angle; wing.x = pos.X; wing.y = pos.Y - 1; wing.angle = wa + angle; wing.render(sb);
				wing.angle = -wa + angle; wing.render(sb); wing.angle = wa;
				float f = img.angle;
				img.angle = -img.angle;
				img.x = pos.X - 1; img.y = pos.Y - 1; img.render(sb);
				img.angle = -img.angle;
				angle += (float)Math.PI * 2 * 2f * World.Elapsed;
			};
			// The foe itself runs in DriftState (this tree's version of this script): it gets these locals and drives the hooks.
			var foe = new DriftState();
			foe.E = E;
			foe.jump = jump;
			foe.jumpdelay = jumpdelay;
			foe.p = p;
			foe.spawned = spawned;
			foe.die = die;
			foe.dead = dead;
			foe.fire = fire;
			foe.drift = drift;
			foe.xdif = xdif;
			foe.ydif = ydif;
			foe.prevx = prevx;
			foe.prevy = prevy;
			foe.xt = xt;
			foe.yt = yt;
			foe.angle = angle;
			foe.wing = WING;
			E.VerticalCollideScript = foe.Bounce;
			E.destroyscript = foe.OnDeath;
			E.UpdateScript = foe.Update;
			E.RenderScript = foe.Render;
		}

		#endregion

		#region BALLOON

		/* "balloon" */
		public static void BALLOON(Entity _E)
		{			var E = (Entities.ScriptFoe)_E;
			var img = E.img;
			E.MAXHP = E.OLDHP = E.HP = .025f;
			float dir = FP.sign(Scene.player.x - E.x);
			float jump = 0, jumpdelay = 0;
			var p = Scene.player;
			E.stepmask = CollideType.level | CollideType.ground;
			E.delay = -1;
			E.layer = -4;
			E.interuptable = true;
			float spawned = 1;
			int die = 0;
			bool dead = false;
			SmokeTrail a = null;
			E.debugDraw = false;
			bool fire = false;
			// INDEX.W 1 locks the balloon onto the screen centre instead of the player.
			bool locked = E.INDEX.W == 1;
			E.stepmask = CollideType.none;
			float t = FP.random * 100;
			float drift = ((1 + FP.random * 2) * .1f);
			E.RenderScript = delegate (SpriteBatch sb) {
			};
			E.destroyscript = delegate () {
				for (int i = 0; i < 4; ++i)
				{
					Scene.Emit.play(FX.Angular, FP.array(E.x, E.y - E.halfHeight, 2f, FP.rand(360), 30f), FX.SmokeMediumAnim, true);
				}
			};
			float xdif = 0, ydif = 0, prevx = 0, prevy = 0, xt = 0, yt = 0;
			die = 600;
			E.UpdateScript = delegate (Entity _e) {

				E.stepmask = CollideType.none;
				var e = (Entities.ScriptFoe)_e;

				// Off camera by more than 48, the whole update is skipped, so the balloon neither
				// moves nor ages.
				if (!e.onCamera(48))
					return;

				var x = E.Position.X;
				var y = E.Position.Y;

				// lerp position
				var dist = FP.distance(x, y, locked ? Game1.cam.UnCentered.X + Game1.WIDTH / 2 : Scene.player.Position.X, locked ? Game1.cam.UnCentered.Y + Game1.HEIGHT / 2 : Scene.player.Position.Y - Scene.player.height / 2);
				var goat = FP.angle(x, y, locked ? Game1.cam.UnCentered.X + Game1.WIDTH / 2 : (dist > 120 ? Game1.cam.UnCentered.X + Game1.WIDTH / 2 : Scene.player.Position.X), locked ? Game1.cam.UnCentered.Y + Game1.HEIGHT / 2 : (dist > 120 ? Game1.cam.UnCentered.Y + Game1.HEIGHT / 2 : Scene.player.Position.Y - Scene.player.height / 2));
				goat = (float)Math.PI - goat;
				// Speed is 3 × lerp(1, max(dist/120, 1), t), where t is 1 unlocked and
				// clamp(dist/30) locked. Example: 240 away gives 3 × 2 = 6. Locked at 15 away
				// gives 3 × lerp(1, 1, 0.5) = 3.
				var gspd = FP.Direction(goat, 3 * FP.lerp(1, Math.Max((dist / 120), 1), FP.clamp(locked ? dist / 30 : 1, 0, 1)));

				// Velocity approaches the goal by drift × 0.2 unlocked or drift × 0.1 locked.
				// drift grows by 0.025 each update on the next line, so steering tightens over
				// time.
				e.spd = FP.approach(e.spd, gspd, (!locked ? drift * 2  : drift) * .1f);
				img.angle = FP.lerp(-6 * (float)Math.PI / 180, 6 * (float)Math.PI / 180, (float)Math.Sin(((drift += .025f) * e.spd.Length() * 3.47f) / 2f));
				// kill?
				if (die == 0)
				{
					if (e.HP <= 0)
					{
						// Start flashing
						die = 1;
						bool on = e.img.visible;
						Alarm.add(delegate () { on = !on; e.img.visible = on; }, 30 / 60f);
					}
					else
					{
						E.img.scaleX = Scene.player.x > E.x ? -1 : 1;
					}

					t = (t + 1) % 360;

					img.scaleX = e.spd.X > .15f ? -1 : 1;


				}
				// die
				else if (die == 1)
				{
					// kill
					if (die++ > 30)
					{
						dead = true;
						Sound.explodetiny.Play();
						e.destroyscript();
						e.destroy();
					}

				}
				if(--die < 0)
				{
					EntityScripts.SmallPoof(E.x, E.y);
					Sound.bulletdeath.Play();
					E.destroyscript();
					E.destroy();
				}

				if (E.destroyed)
					return;


			};
			E.img.visible = false;
			Engine.graphics.Image wing = WING;

			float angle = 0;
			Vector2 last = Vector2.Zero;
			E.RenderScript = delegate (SpriteBatch sb) {
				

				if (dead)
					return;

				var pos = E.Position;
				if (last != pos)
				{
					pos += last;
					last = E.Position - pos;
					if (Math.Abs(last.X) < .015f)
						last.X = 0;
					if (Math.Abs(last.Y) < .015f)
						last.Y = 0;
				}
				else
				{
					last = Vector2.Zero;
				}
				pos.Y += E.halfHeight;
				float i = E.layer;
				// emit
				if ((Scene.t % (7) == 0))
				{
					// Every 7th tick a flash is aimed at the player, 6 above their position. On
					// ticks that are multiples of 600 it uses the tilt instead. When locked it
					// always aims at the screen centre.
					float exact = (Scene.t % (60 * 10) == 0) ? -img.angle : FP.angle(E.cX, E.cY, Scene.player.Position.X, Scene.player.Position.Y - 6);
					if (locked)
						exact = FP.angle(E.cX, E.cY, Game1.cam.UnCentered.X + Game1.WIDTH / 2, Game1.cam.UnCentered.Y + Game1.HEIGHT / 2);
					Scene.Emit.play(FX.Angular, FP.array(pos.X + 3, pos.Y - 7, 0f, -exact, 15f), FX.FlashAnim, true);
				}
				img.angle = -img.angle;
				
				img.x = pos.X + 1; img.y = pos.Y - 1; img.render(sb);
				float wa = wing.angle; wing.x = pos.X; wing.y = pos.Y - 1; wing.angle = wa + angle; wing.render(sb);
				wing.angle = -wa + angle; wing.render(sb); wing.angle = wa;
				float f = img.angle;
				img.angle = -img.angle;
				img.x = pos.X - 1; img.y = pos.Y - 1; img.render(sb);
				img.angle = -img.angle;
				angle += (float)Math.PI * 2 * 2 * World.Elapsed;
			};
			// The foe itself runs in LockState (this tree's version of this script): it gets these locals and drives the hooks.
			var foe = new LockState();
			foe.E = E;
			foe.jump = jump;
			foe.jumpdelay = jumpdelay;
			foe.p = p;
			foe.spawned = spawned;
			foe.die = die;
			foe.dead = dead;
			foe.fire = fire;
			foe.locked = locked;
			foe.t = t;
			foe.xdif = xdif;
			foe.ydif = ydif;
			foe.prevx = prevx;
			foe.prevy = prevy;
			foe.xt = xt;
			foe.yt = yt;
			foe.angle = angle;
			foe.wing = WING;
			E.destroyscript = foe.OnDeath;
			E.UpdateScript = foe.Update;
			E.RenderScript = foe.Render;
		}

		#endregion

		#region PIANOLASER

		/* "pianolaser" */
		public static void PIANOLASER(Entity _E)
		{			var E = (Entities.ScriptFoe)_E;
			E.MAXHP = E.OLDHP = E.HP = .06f;
			float dir = FP.sign(Scene.player.x - E.x);
			float jump = 0, jumpdelay = 0;
			var p = Scene.player;
			// Only ground collision and no visible graphic. The foe itself never draws.
			E.stepmask = CollideType.ground;
			E.delay = -1;
			E.layer = -3;
			E.interuptable = true;
			float spawned = 1;
			SmokeTrail a = null;
			E.visible = false;
			E.img.visible = false;
			// interrupt skips foes with IGNOREBULLETS, so bullets deal it no damage through that
			// path.
			E.IGNOREBULLETS = true;
			// Registers the "piano_floorring" bullet script from BULLETSCRIPTDIR.
			Entities.Global.AddScript("piano_floorring", "", BULLETSCRIPTDIR + "piano_floorring.bum", true);
			E.UpdateScript = delegate (Entity _e) {
				var e = (Entities.ScriptFoe)_e;
				E.img.scaleX = Scene.player.x > E.x ? -1 : 1;
			};

		}

		/// <summary>
		/// alt is the graphic of MARCHER's aimed bullets.
		/// </summary>
		public static Engine.graphics.Quad alt, end;



		#endregion

		#region MAGNET

		/* "magnet" */
		public static void MAGNET(Entity _E)
		{			var E = (Entities.ScriptFoe)_E;
			E.MAXHP = E.OLDHP = E.HP = .045f;
			float dir = FP.sign(Scene.player.x - E.x);
			float jump = 0, jumpdelay = 0;
			var p = Scene.player;
			E.stepmask = CollideType.none;
			E.delay = -1;
			E.layer = -3;
			E.interuptable = true;
			// Origin is moved to the centre so the image rotates and scales about the middle.
			E.originX = (int)E.halfWidth;
			E.originY = (int)E.halfHeight;
			float spawned = 1;
			SmokeTrail a = null;
			bool dead = false;
			int die = 0;
			// This later layer value replaces the -3 set above.
			E.layer = -10;
			E.img.centerOrigin();
			E.debugDraw = false;
			bool fire = false;
			// The magnet sees its own death (flash, then the burst below) before the foe's removal at
			// no HP takes it.
			E.canRemove = false;
			E.destroyscript = delegate () {
				Scene.Emit.play(FX.Angular, FP.array(E.x, E.y - 8, 0.5f, 90f, 30f), FX.SmokeMediumAnim, true);
				// With INDEX.W 1 (the tutorial's star foe) the parent LiteEntity is flagged
				// through vars[0], as the magnet's closure (DrowsyState.OnDeath) does.
				if (E.INDEX.W == 1)
					(E.parent as Entities.LiteEntity).vars[0] = 1;
			};

			// Gives each magnet its own firing phase. With offset 10 it fires when (Scene.t + 30)
			// is a multiple of 600, that is at t = 570, 1170, and so on.
			var offset = FP.rand(100);
			float xdif = 0, ydif = 0, prevx = 0, prevy = 0, xt = 0, yt = 0;
			E.UpdateScript = delegate (Entity _e) {
				var e = (Entities.ScriptFoe)_e;
				// kill?
				if (die == 0)
				{
					// die 99 marks a death not yet handled. The next update's branch runs once and
					// sets die to -1.
					if (e.HP <= 0)
					{
						// Start flashing
						die = 99;
						bool on = e.img.visible;
						Alarm.add(delegate () { on = !on; e.img.visible = on; }, 30 / 60f);
					}
					else
					{

						// shoot
						if ((Scene.t + offset * 3) % (60 * 10) == 0)
						{
							// Fires at the player's position when the bullet updates, at speed 2.
							FP.world.add(new Entities.Bullet(E.x, E.y, null, delegate(Entities.Bullet B)
							{
								B.spd = FP.Direction(FP.angle(B.x, B.y, p.x, p.y), 2f);
							}));
						}
						// Smoke
						if ((Scene.t % (3) == 0))
						{
							var v = E.Position;
							Scene.Emit.play(FX.Angular, FP.array(v.X, v.Y, 0.5f, 90f, 30f), FX.SmokeMediumAnim, true);
						}
						// fire
						if ((Scene.t % (15) == 0))
						{
							fire = true;
						}

						E.img.angle = FP.approach(E.img.angle, 0, .1f);
					}

				}
				// die
				else if(die != -1)
				{
					// The death burst: registers and spawns the "mob_"+label bullet script, then
					// allows removal now that the burst is out.
					Entities.Global.AddScript("mob_" + E.label, "", BULLETSCRIPTDIR + "mob_" + E.label + ".bum");
					FP.world.add(new Entities.Bullet(E.x, E.y, null, "mob_" + E.label));
					e.HP = 0;
					Sound.explodetiny.Play();

					die = -1;
					e.canRemove = true;
				}

				if (e.destroyed)
				{
					e.img.visible = true;
					return;
				}

				// Contact with the player hurts the player on every update where they overlap and the
				// player can be hit, unless the entity is already destroyed.
				if (E.collideWith(p, E.x, E.y) && p.cangethit)
				{
					p.getHit(E);
				}

			};
			E.img.visible = false;
			Engine.graphics.Image wing = WING;
			float angle = 0;

			Vector2 last = Vector2.Zero;
			E.RenderScript = delegate (SpriteBatch sb) {

				if (dead)
					return;

				var pos = E.Position;
				if (last != pos)
				{
					pos += last;
					last = E.Position - pos;
					if (Math.Abs(last.X) < .015f)
						last.X = 0;
					if (Math.Abs(last.Y) < .015f)
						last.Y = 0;
				}
				else
				{
					last = Vector2.Zero;
				}
				pos.Y += E.halfHeight;
				float i = E.layer;


				E.img.angle += (float)(Math.PI * 4) * World.Elapsed;
				// The image is placed at the foe, turned away from the screen centre and scaled by
				// distance over 360. At 180 from the centre it is drawn at half size.
				float dist = FP.distance(Game1.cam.UnCentered.X + Game1.WIDTH / 2, Game1.cam.UnCentered.Y + Game1.HEIGHT / 2, pos.X, pos.Y);
				E.img.x = pos.X; E.img.y = pos.Y; E.img.angle = FP.angle(Game1.cam.UnCentered.X + Game1.WIDTH / 2, Game1.cam.UnCentered.Y + Game1.HEIGHT / 2, pos.X, pos.Y); E.img.scaleX = dist / 360; E.img.scaleY = dist / 360; E.img.render(sb);

			};
		}



		#endregion

		#region PIANOMINION

		/* "pianominion" */
		public static void PIANOMINION(Entity _E)
		{			float dir = 0;
			// Example: FP.rand(25) giving 10 makes deltat 0.6.
			var deltat = .5f + FP.rand(25) * .01f;
			var tsign = FP.choose(1, 0.75f, 1.25f);
			var E = (Entities.ScriptFoe)_E;
			E.layer = -3;
			E.MAXHP = E.OLDHP = E.HP = .1f;
			E.img.centerOrigin();
			E.mask = null;
			dir = -1;
			float dopuff = 0;
			int t = 0;
			var p = Scene.player;

			// t counts down one per update. At 0 it reloads to (int)(deltat × 60) − 1, which is 35
			// for deltat 0.6, and sets dopuff to 3. The first update reloads at once, because t
			// starts at 0.
			E.UpdateScripts.Add(delegate (Entity _e) {
				var e = (Entities.ScriptFoe)_e;
				if (t == 0)
				{
					t = (int)(deltat * 60) - 1;

					dopuff = 3;
				}
				t--;
			});
		}




		#endregion

		/// <summary>
		/// Converts a frame count to a rate at 60 updates per second: 15 frames gives 4. Zero
		/// frames gives positive infinity under float division.
		/// </summary>
		public static float perSecond(float frames)
		{
			return 60f / frames;
		}

		#endregion

		#region Aesthetic Scripts

		#region PREMURKY

		/// <summary>
		/// Leaves "boss 5" once its results are gone: for level select (the next stage in
		/// Endurance) or, on a bad end outside level select, for the ending in "cutscenes".
		/// The PREMURKY cut-in calls it after Murky's win, the results after a failed encore.
		/// </summary>
		internal static void LeaveBoss5()
		{
			// While a "manualLEVELEND" entity exists, this re-queues itself one frame later. It
			// leaves only once that entity is gone.
			if (FP.GetEntity("manualLEVELEND") != null) { Alarm.addFromFrames(LeaveBoss5, 1); return; }
			// The ending is never chosen in level-select mode.
			var ending = Entities.Global.Mode != GameMode.LevelSelect && Entities.Level.BadEnd();
			Entities.Global.MenuIndex = ending ? Entities.MenuState.none : Entities.MenuState.levelselect;
			Scene.GotoLevel(ending ? "cutscenes" : "menus");
		}

		/* premurky */
		public static void PREMURKY(Entity _E)
		{
			var t = 0f;
			var _t = 0f;
			var deltat = .5f + FP.rand(25) * .01f;
			var tsign = FP.choose(1, 0.75f, 1.25f);
			var E = (Entities.ScriptFoe)_E;
			E.layer = -3;
			E.MAXHP = E.OLDHP = E.HP = .1f;
			E.img.centerOrigin();
			E.mask = null;
			var dir = -1;
			float dopuff = 0;
			int t2 = 0;
			var p = Scene.player;
			// The HUD stays hidden until the event list turns it back on.
			Entities.Global.RenderHUD = false;
			// Captured before the 64 downward shift, so pausecheck 1 holds the figure at its
			// placed spot, not the shifted one.
			var spawnpos = E.Position;
			float particlet = 0;
			var campos = (Entities.CameraLock)FP.GetEntity("CAM");

			Game1.cam.state = CameraState.Free;
			E.StartPosition = E.Position = E.Position + new Vector2(0, 64);
			var img = new Engine.graphics.Spritemap(Game1.Request<Texture2D>("graphics/entity/cutsceneatlas"), 64, 64);
			img.centerOrigin();
			img.frame = 1;
			// Four 64×64 frames cut from a 256×64 strip of the atlas, starting on frame 2.
			var drowsy = new Engine.graphics.Spritemap(Game1.Request<Texture2D>("graphics/entity/cutsceneatlas"), new Rectangle(0, 128, 256, 64), 64, 64);
			drowsy.centerOrigin();
			drowsy.frame = 2;

			var pos = Vector2.Zero;

			var rendermurky = false;

			var body = new Engine.graphics.Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Rectangle(64 * 5, 56 * 4, 64, 64));
			body.centerOrigin();

			var mask = new Engine.graphics.Spritemap(body.texture, new Rectangle(64 * 5, (56 * 4) + 64, 64, 32), 32, 32);
			mask.centerOrigin();

			var wing = new Engine.graphics.Image(body.texture, new Rectangle(6 * 64, 56 * 4, 40, 64));
			wing.centerOrigin();
			// With the origin on the left edge, the two wing copies drawn with opposite scaleX fan
			// out from the same point.
			wing.origin.X = 0;

			var mouth = new Engine.graphics.Image(body.texture, new Rectangle(6 * 64, (56 * 4) + 64, 32, 32));
			mouth.centerOrigin();

			var bodymodel = new Engine.graphics.ModelGraphic(Game1.Request<Model>("graphics/entity/mob/murkybody"), Game1.Request<Texture2D>("graphics/entity/mob/cmtexture"));
			Vector2 spin = Vector2.Zero;
			float xdif = 0, ydif = 0, prevx = 0, prevy = 0, xt = 0, yt = 0;
			// Hidden until the update first places it.
			var spotlight = new Engine.graphics.Image(Game1.Request<Texture2D>("graphics/scene/background_testsheet"), new Rectangle(640, 540, (64 * 2), (64 * 2)));
			spotlight.visible = false;
			spotlight.origin.X = 64;
			float vt = 0;
			int pausecheck = 0;
			var toremove = "CENTER";
			// In level select, a bad end means the current level's rank is below 2/11. Otherwise
			// Level.BadEnd() decides.
			var badend = Entities.Global.Mode == GameMode.LevelSelect ? Entities.Level.temp[Entities.Global.CurrentLevelIndex].GetRank(Entities.Global.CurrentLevelIndex) < (2f / 11f) : Entities.Level.BadEnd();
			// The room must contain entities labelled "k1" and "k2", and k1 needs a Pathline. The
			// event list reads them while being built.
			var k2 = FP.GetEntity("k2");
			var k1 = FP.GetEntity("k1");
			var trackplayer = false;
			var index = 0;
			var doemit1 = false;
			var doemit2 = false;
			var doemit3 = false;

			var se = new SceneEventHandler();
			se.Persistent = true;
			// The events run in sequence. Their flag writes (pausecheck, doemit1–3, SecondCenter)
			// are what steer the update below.
			se.AddList(new SceneEvent[]
			{
				Events.ToggleControls(ControlState.defaultstate),
				Events.EasyEvent(30, () => {}, () => {}, () => {
					pausecheck = 1;
				}),
				Events.Wait(60),
				FP.distance(p.x, k2.x) > 48 ? Events.PlayerJumpEvent(p, k2.Position) : Events.PlayerWalkEvent(p, k2.Position),
				Events.PlayerWalkEvent(p, k2.Position),
				Events.Wait(30),
				Events.EasyEvent(60,() => {}, () => {}, delegate() {
					doemit1 = true;
				}),
				Events.Wait(60),
				Events.EasyEvent(1, null, null, delegate() {
					p.SecondCenter = true;
					Entities.Player.SecondCameraPos = k2.Position;
				}),
				Events.Wait(10),
				Events.EasyEvent(1, null, null, delegate() {
					pausecheck = 1;
				}),
				Events.Wait(10),
				Events.EasyEvent(60, null, () => {
					Scene.DoShake = new Vector3(1, 1, 2);
				}, () => {
					Scene.DoShake = Vector3.Zero;
				}),
				Events.Wait(60),
				Events.EasyEvent(1, null, null, delegate() {
					doemit2 = true;
				}),
				Events.Wait(15),
				Events.EasyEvent(120, () => {

				}, () => {
					pausecheck = 0;
					p.state = Entities.Act.idle;
				}, () => {
					p.SecondCenter = false;
				}),
				Events.EasyEvent(60, delegate ()
				{
					se.Persistent = true;
					Entities.Global.RenderHUD = true;
					p.state = Entities.Act.attack;
				}, delegate () {
					p.SecondCenter = false;
					Game1.cam.state = CameraState.Free;

					var speed = (25 * 3 / 400f) * (World.Elapsed * 1000);
				}),
				Events.EasyEvent(60, delegate ()
				{
				}, null, null),
				Events.EasyEvent((k1.Pathline.nodes.Length - 1) * 60/2, delegate ()
				{
				}, delegate ()
				{
					doemit3 = true;
				}, delegate ()
				{
					pausecheck = 1;
				}),
				Events.Wait(60),
				Events.EasyEvent(120, delegate ()
				{
				}, null, delegate ()
				{
				}),
				Events.EasyEvent(60, delegate ()
				{
				}, delegate ()
				{
				}),
				Events.EasyEvent(90, delegate ()
				{
				}, delegate ()
				{
					Scene.DoShake = Vector3.Zero;
				}, delegate()
				{
					// The cut-in ends. After boss 5 (whose results fade out in the room) it leaves the
					// stage as GanderState.End in EntityScripts.PianomanDrowsySmurfGander.cs does: to level select (in Endurance
					// on to the next stage), or on a bad end outside level select to the ending in
					// "cutscenes". In the finale the figure gives way to the finale MURKY (as Murky's
					// chase in EntityScripts.DrowsyMurkyHover.cs hands over) and the player gets the controls back. The
					// INITFINALE trigger added with it turns hover on, as GanderState does in its cut-in
					// (not from the room's start: a hovering player never lands from the jump above).
					// After boss 5 it waits for the results to close: a "no" to their prompts fades them out
					// (a "yes" retries the stage, whose reset clears the alarms), so a late answer still leaves.
					if (Scene.LevelRoomName == "boss 5")
					{
						LeaveBoss5();
						return;
					}
					FP.world.remove(E);
					FP.world.add(new Entities.ScriptFoe(E.x - E.levelWidth / 2, E.y - E.levelHeight / 2) { label = "CORRUPTMURKY", levelWidth = 64, levelHeight = 64 });
					FP.world.add(new Entities.LiteEntity { label = "INITFINALE", levelWidth = 320, levelHeight = 180 });
					Entities.Global.ENABLE = ControlState.enabled;
				}),
			});
			se.Start();
			se.Persistent = true;

			E.graphic = img;

			E.UpdateScripts.Add(delegate (Entity _e)
			{
				Action lerpcampos = () =>
				{
					// The camera's second focus eases toward a point 4 above the player.
					Entities.Player.SecondCameraPos = FP.lerp(Entities.Player.SecondCameraPos, p.Position - new Vector2(0, 4), .1f);
				};

				img.centerOrigin();
				if (doemit1)
				{
					Scene.Emit.play(FX.Shrink, FP.array(k2.x, k2.y, 0f, 0f, 60f), FX.FlashRepeatAnim, true);
				}
				if (doemit2)
				{
					Scene.Emit.play(FX.Shrink, FP.array(k1.x, k1.y, 0f, 0f, 60f), FX.FlashRepeatAnim, true);
				}
				if (doemit3)
				{
					// Runs to the end of the path in one update: index covers 1 to (nodes−1) × 60
					// − 1 and emits on even values. With 5 nodes that is 119 particles. Later
					// updates emit nothing.
					while (++index < (k1.Pathline.nodes.Length - 1) * 60)
					{
						if (index % 2 == 0)
						{
							// Node index / 60 is compared with the node before it. Example: index
							// 130 compares node 2 with node 1. If x decreased between them, the
							// emitter uses k1's right edge, otherwise k1.x. Integer division makes
							// indexes below 60 compare node 0 with itself.
							Scene.Emit.play(FX.Shrink, FP.array(k1.Pathline.nodes[index / 60].X - k1.Pathline.nodes[(index - 60) / 60].X < 0 ? k1.x + k1.width : k1.x, k1.Pathline.nodes[index / 60].Y, 0f, 0f, 60f), FX.FlashRepeatAnim, true);
						}
					}
				}


				// The figure moves only by direct position writes below, never by velocity.
				E.spd = Vector2.Zero;
				// A spot 2 beyond the player's half-width on the side they are not facing. Facing
				// right with halfWidth 6, that is p.x − 8.
				var qpos = p.Position.X + (Entities.Player.direction.X < 0 ? p.halfWidth + 2 : -p.halfWidth - 2);
				var hspd = Math.Abs(E.x - qpos) * 2;
				// Holds the player idle with controls off and pins the figure back at spawnpos on
				// every update.
				if (pausecheck == 1)
				{
					p.state = Entities.Act.idle;
					Entities.Global.ENABLE = ControlState.disabled;
					E.Position = spawnpos;
					if ((Scene.t % (2) == 0))
						_t++;
					var surip = Math.Abs((float)Math.Sin(_t / 10f));
					img.color = new Color((Color.White * (float)FP.lerp((float)-surip, (float)surip, 1 / 2f)).ToVector4() + Color.Black.ToVector4());
					p.img.color = new Color(Color.White.ToVector4() - img.color.ToVector4());

					// Holding left lifts it from spawnpos by spawnpos.Y × World.Elapsed. If that
					// puts it above the camera's top edge, the next stage begins.
					if (Input.check(Controls.left))
					{
						E.y -= spawnpos.Y * World.Elapsed;

						if (E.y < Game1.cam.UnCentered.Y)
							pausecheck = 2;
					}

					body.color.A = 255;
					mask.color.A = 0;
					wing.angle = 0;
				}
				else if (pausecheck == 2)
				{
					lerpcampos();

					var dt = (p.Position.X - E.x - 8) / (p.Position.X - k2.x);

					if (E.y > p.Position.Y + 4)
						E.y -= 60 * World.Elapsed;

					E.x = FP.lerp(E.x, qpos, 2 * World.Elapsed);
					p.img.color = Color.Black;
					drowsy.color.A = 128;
					mouth.scaleX = (float)FP.lerp(mouth.scaleX, 1, 2 * World.Elapsed);
					mouth.color.A = 255;
					wing.angle = (float)FP.lerp(wing.angle, (float)(Math.PI / 180 * 45), 5 * World.Elapsed);
					body.color.A = 255;
					mask.color.A = 0;
				}
				else if (E.x > k2.x)
				{
					lerpcampos();

					img.angle += (float)(Math.PI / 180 * 180) * World.Elapsed;

					if (Entities.Player.direction.X < 0 ? E.x > qpos : E.x < qpos)
					{
						E.x = FP.lerp(E.x, k2.x, 5 * World.Elapsed);
						E.y = FP.lerp(E.y, p.Position.Y + 4, 5 * World.Elapsed);
						pos = FP.lerp(pos, Vector2.Zero, 30 * World.Elapsed);
						img.angle = FP.lerp(img.angle, 0, 30 * World.Elapsed);
						spin = FP.lerp(spin, Vector2.Zero, 30 * World.Elapsed);
						mouth.angle = FP.lerp(mouth.angle, 0, 30 * World.Elapsed);
						mouth.scaleX = (float)FP.lerp(mouth.scaleX, 0, 30 * World.Elapsed);
						mouth.color.A = (byte)FP.lerp(255, 0, 30 * World.Elapsed);
					}
					else
					{
						E.x = qpos;
						spin.X = MathHelper.Clamp(spin.X + hspd * World.Elapsed, (float)-Math.PI / 8, (float)Math.PI / 8);
						bodymodel.Rotation = new Vector3(spin.Y, spin.X, img.angle);
						pos = FP.lerp(pos, new Vector2(0, 2), 20 * World.Elapsed);
						mouth.angle = (float)Math.PI / 8;
						mouth.scaleX = (float)FP.lerp(mouth.scaleX, 0, 30 * World.Elapsed);
						mouth.color.A = (byte)FP.lerp(255, 0, 30 * World.Elapsed);
					}
				}
				else if (E.x > p.Position.X - (p.width * 2))
				{
					img.angle = (float)Math.PI / 180 * 180;
					E.y = FP.lerp(E.y, p.Position.Y, 5 * World.Elapsed);
					E.x += hspd * World.Elapsed;
					pos = FP.lerp(pos, FP.approach(pos, new Vector2(0, -2), hspd * 1f * World.Elapsed), hspd * .2f * World.Elapsed);
					bodymodel.Rotation.Z = 0;
					spin = Vector2.Zero;
					mouth.angle = 0;
					mouth.scaleX = mouth.scaleY = 0;
				}
				else
				{
					// More than 12 to the right resets the counter, and more than 12 to the left
					// adds 2. Inside that band it counts up by one, and past 500 the player
					// attacks, the camera frees, and five charge bursts fire 72° apart.
					if (E.x > p.Position.X + 12)
					{
						_t = 0;
					}
					else if (E.x < p.Position.X - 12)
					{
						_t += 2;
					}
					else if (_t++ > 500)
					{
						p.state = Entities.Act.attack;
						Game1.cam.state = CameraState.Free;
						Entities.Player.SecondCameraPos = p.Position;
						for (int i = 0; i < 5; ++i)
							Scene.Emit.play(FX.Charge, FP.array(p.x, p.y, 1f, 72f * i, 30f), FX.TinyFlashAnim, true);
					}
					var surip = Math.Abs((float)Math.Sin(_t / 120f));
					var top = badend ? -(float)(surip * (Math.PI / 8)) : 0;
					var bottom = !badend ? -(float)(surip * (Math.PI / 8)) : 0;
					mouth.scaleX = mouth.scaleY = FP.lerp(mouth.scaleX, 1, 2 * World.Elapsed);
					mouth.color.A = (byte)FP.lerp(mouth.color.A, 255, 20 * World.Elapsed);
					// Touch hurts the player unless they are attacking or cannot be hit.
					if (E.collideWith(p, E.x, E.y - 2) && p.state != Entities.Act.attack && p.cangethit)
					{
						p.getHit(E);
					}
				}
				// Starts once the figure is 16 left of the camera. A nonzero vt keeps it running.
				// vt gains 90° per second and wraps at 360, a 4-second sweep of ±90 across and ±30
				// up and down.
				if (E.x < Game1.cam.UnCentered.X - 16 || vt != 0)
				{
					vt = (vt + 90 * World.Elapsed) % 360;
					spotlight.visible = true;
					var x = Game1.cam.UnCentered.X - 8 + 180 / 2 * (float)(float)Math.Sin(vt / 180 * Math.PI);
					var y = p.Position.Y - 2 - 60 / 2 * (float)Math.Cos(vt / 180 * Math.PI);
					spotlight.angle = -FP.angle(x, y, Game1.cam.UnCentered.X - 8, Game1.cam.UnCentered.Y);
					spotlight.x = x;
					spotlight.y = y;
				}
				// Once set, this flag is never cleared, so the body and wings keep drawing.
				if (E.x > p.Position.X - (p.width * 2))
					rendermurky = true;

				xdif = E.Position.X - prevx;
				ydif = E.Position.Y - prevy;
				prevx = E.Position.X;
				prevy = E.Position.Y;

				xt += xdif;
				yt += ydif;

				var angle = FP.angle(0, 0, xt, yt);

				if (xt == 0 && yt == 0)
				{

				}
				else
				{
					// The spin is reset to a 0.1-length vector along this update's movement.
					float up = E.Position.Y - img.width / 2;
					spin = FP.Direction(FP.angle(0, 0, xdif, ydif), 0.1f);

					xt = 0;
					yt = 0;
				}
			});

			E.RenderScript = delegate (SpriteBatch SB)
			{

				// The spotlight is placed by the update.
				spotlight.render(SB);


				// The wings are mirrored by opposite scaleX, then the 3D body is drawn at half
				// scale tilted by img.angle. The mouth and the drowsy sprite are drawn 128 above,
				// and they show even before the body appears.
				if (rendermurky)
				{
					wing.x = E.x; wing.y = E.y - 4 + pos.Y * 1.5f; wing.angle = 0; wing.scaleX = img.scaleX; wing.scaleY = 1; wing.render(SB);
					wing.x = E.x; wing.y = E.y - 4 + pos.Y * 1.5f; wing.angle = 0; wing.scaleX = -img.scaleX; wing.scaleY = 1; wing.render(SB);

					bodymodel.x = E.x; bodymodel.y = E.y - 4 + pos.Y; bodymodel.Rotation.Z = img.angle; bodymodel.scale = .5f; bodymodel.render(SB);
				}
				mouth.x = E.x; mouth.y = E.y - 4 + pos.Y * 1.5f; mouth.render(SB);
				drowsy.x = E.x - (int)pos.X; drowsy.y = E.y - 128 - (int)pos.Y; drowsy.render(SB);
			};

		}

		#endregion

		#endregion
	}
}
