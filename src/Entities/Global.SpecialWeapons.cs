/*
 * Static special-weapon handlers on Global each take a float[] argument and spawn Bullet entities.
 * Each bullet's per-frame behaviour lives in a delegate, or a helper object (ClockItem,
 * HammerSwing), that closes over the handler's locals. TimeStop sets shared statics (TimeSlow,
 * Scene.timeStop, TimeStopStrength, MP, CLOCK, c); MakersMallet, Screw and star then change
 * lifetime, damage, priority and spread while Scene.timeStop is set. MakersMallet and Screw hand
 * off to star while the player hovers. setdirection turns facing and up/down input into the aim
 * vector these handlers use. shieldSuper pairs with the statics shieldlive and dobreak so that a
 * cast can be spent on clearing dobreak instead of spawning shields.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;

namespace NowherePatrol.Entities
{
    public partial class Global : Entity
    {
        #region Function
        
        /// <summary>
        /// Starts the clock effect, or refreshes it if a clock bullet already exists. Focused use
        /// gives a short slow (TimeSlow) and costs one MP. Unfocused use stops time
        /// (Scene.timeStop), spends all MP and scales the duration by it.
        /// </summary>
        public static void TimeStop(float[] a)
        {
            // A slow or stop already in force blocks a new cast, so the two never stack.
            if (TimeSlow || Scene.timeStop) return;

            bool focus = Player.focused;
            
            // Computed before MP is drained below. Unfocused with MP = 4 gives 45 + 30 * (4 *
            // 0.75) = 135; focused is always 15. The value is later passed to Alarm.addFromFrames,
            // so it counts frames.
            TimeStopDuration = focus? 15 : (int)(45 + 30 * (MP * .75f));

            // mp is read before MP changes. It feeds both TimeStopStrength and the clock's tick
            // amount.
            int i = mp;

            // Focused use costs one point; unfocused use empties MP entirely.
            MP = focus ? MP - 1 : 0;

            // Refresh path: while CLOCK is non-null, only the alarm c gets the new duration and
            // the clock bullet is flagged for reset. No new bullet, sound or shader is created.
            if (CLOCK != null)
            {
				Console.WriteLine(c.timer);
				c.timer = TimeStopDuration;
				Console.WriteLine(c.timer);
                CLOCK.property.reset = true;
            }
            else
            {
                // The player's horizontal speed is zeroed when the clock appears.
                Scene.player.spd.X = 0;

                float TimeStopT = 0;
                float GrayT = -.25f;
                // Cleared first, so only the unfocused branch stops time and records its strength.
                // Focused use relies on TimeSlow, set below.
                Scene.timeStop = false;
                if (!focus)
                {
                    Scene.timeStop = true;
                    TimeStopStrength = i;
                }

                Sound.timestop.Play();

                Scene.timeskip = (10);

                Image i1 = new Image(Game1.Request<Texture2D>("graphics/entity/items_other"), new Rectangle(0, 16, 48, 48));
                Image hand = new Image(Game1.Request<Texture2D>("graphics/entity/items_other"), new Rectangle(48, 16, 16, 8));
                Image face = new Image(items_large.texture, new Rectangle(0, 512, 378, 378));
                hand.origin = new Vector2(4, 4);
                i1.centerOrigin();

                var prt = new BlendState[]{PSBlendState.Darken, PSBlendState.Lighten, PSBlendState.LinearDodge,
                    PSBlendState.LinearBurn, PSBlendState.Multiply, PSBlendState.Screen, BlendState.Additive, BlendState.AlphaBlend,
                    BlendState.NonPremultiplied, BlendState.Opaque};
                int ee = 0;

                TimeSlow = focus;

                float t = 0;
                // With i = 3 this gives 30 ticks.
                int tickamount = (10) * i;
                // ClockItem carries all per-clock state. Its Update moves the bullet, Render draws
                // it, ApplyShader drives the ripple shader and Reset is what the alarm calls at
                // the end.
                ClockItem k = new ClockItem { focus = focus, TimeStopT = TimeStopT, GrayT = GrayT, i = i1, hand = hand, face = face, t = t, tickamount = tickamount };
                // The bullet is driven by k.Update. The back-link k.bullet is set a few steps
                // later.
                Bullet b = new Bullet(Scene.player.x, Scene.player.y, i1, k.Update);

                // The bullet's centre is where the slash effect plays.
                float m1 = b.cX, m2 = b.cY;

                Scene.Emit.play(FX.Slash, FP.array<float>(m1, m2), FX.StrangeMatterAnim, true);

                float _t, ts;

                face.centerOrigin();
                face.scale = 0;
                _t = 0; ts = 0;

                // Render is routed through ClockItem, and the back-link lets ClockItem reach its
                // own bullet.
                b.RenderScript = k.Render; k.bullet = b;
                b.addGraphic(hand);
                b.setHitbox(32, 32);
                b.layer = Scene.player.layer;

                b.priority = 5;
                // reset starts false; the refresh path above sets it true on a later cast.
                b.property.reset = false;
                b.debugDraw = false;

                // CLOCK is assigned here, so every later call takes the refresh branch while it
                // stays non-null.
                FP.world.add(CLOCK = b);
				// The ripple shader is registered under "timestop", and k.s keeps a handle to it
				// for ClockItem.
				ShaderArg s = new ShaderArg("timestop", Game1.Request<Effect>("graphics/shader/Ripple"), k.ApplyShader, false, true, false);
				World.exclude = Scene.player.layer;
				Game1.Shader.Add(k.s = s);
                // The alarm calls k.Reset after TimeStopDuration frames. It is stored in c so the
                // refresh path can rewrite its timer.
                c = Alarm.addFromFrames(k.Reset, (TimeStopDuration));
            }
        }

        /// <summary>
        /// Throws a hammer. In normal time it swings around the player; in stopped time it flies
        /// free. A hovering player fires a star instead.
        /// </summary>
        public static void MakersMallet(float[] stuff)
        {
            if (Scene.player.hover)
            {
                star(stuff);
                return;
            }

            // A new hammer appears only while time is stopped or when no live hammer exists. In
            // normal time this allows one at a time.
            if (Scene.timeStop || Hammer == null || Hammer.destroyed || Scene.player.hover)
            {
                Sound.playershoot.Play();

                // true lets the player aim down even while standing on the ground.
                Vector2 dir = setdirection(true);
                float width = Player.direction.X;
    
                Image img = new Image(items_other.texture, new Rectangle(112, 216, 48, 32));
                    img.centerOrigin();

                float posx = Scene.player.x; 
                float posy = Scene.player.y - 8;
                float startx = posx, starty = posy;
                // The hammer lives three times as long in stopped time (180 against 60).
                int life = Scene.timeStop ? 180 : 60;

                float angle = 0, t = 0f;

                // Aim is packed into one digit: up 8, down 2, right 6, anything else 4.
                int d = dir.Y == -1 ? 8 : dir.Y == 1 ? 2 : dir.X == 1 ? 6 : 4;
                Player p = Scene.player;
                
                float xdif = 1, prevx = 1, prevy = 1;
				float prevfinx = 0, prevfiny = 0;
				
				// In normal time the hammer swings in an arc around the player. In stopped time, or
				// while hovering, it flies free.
				bool followplayer = !Scene.timeStop;

				if (p.hover) followplayer = false;

                // Picked at random from three values and handed to HammerSwing for its sticking
                // behaviour.
                float stickfactor = FP.choose<float>(.5f, .1f, .15f);
				// The sprite is mirrored to match the horizontal aim.
				img.flip(1, (int)(dir.X));
				bool phasethrough = false;

                float spin = 0;

                // Free flight: a horizontal throw gets a small random upward tilt added to -0.25.
                // A vertical throw gets a random sideways drift of up to 0.5 toward the facing
                // side.
                if(followplayer == false)
                {
                    if(dir.Y == 0)
                    {
                        dir.Y = -.25f + FP.rand(25) * .01f;

						if (p.hover) phasethrough = true;
                    }
                    else dir.X = FP.rand(50) * .01f * Player.direction.X;
                }
				
				float ellipseAngle = 0, finalx = 0, finaly = 0;

				bool stuck = false;

				float dmgmodifier = 1;
				Entity stuckent = null;
				Vector2 relative = Vector2.Zero;

				// Two flashes play behind the player at +15 and -15 degrees around the aim. Atan2
				// gives radians, and 57.29578 converts them to degrees. Any vertical aim uses -1
				// as the y argument.
				Scene.BackEmit.play(FX.Shrink, FP.array<float>(p.x, p.y, 2
					, -((float)Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f + 15, 30), FX.MedFlashAnim, true);
				Scene.BackEmit.play(FX.Shrink, FP.array<float>(p.x, p.y, 2
					, -((float)Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f - 15, 30), FX.MedFlashAnim, true);


                // The hammer's state lives in a HammerSwing: its Update swings it around the player
                // (or flies it free), Stick pins it to what it touches, Render draws it.
                HammerSwing k = new HammerSwing { dir = dir, _ldir = width, img = img, prevfinx = prevfinx, prevfiny = prevfiny, startx = startx, starty = starty,
                    life = life, angle = angle, _t = t, d = d, p = p, prevx = prevx, prevy = prevy, xdif = xdif, followplayer = followplayer, stuck = stuck,
                    stickfactor = stickfactor, phasethrough = phasethrough, spin = spin, ellipseAngle = ellipseAngle, finalx = finalx, finaly = finaly,
                    dmgmodifier = dmgmodifier, stuckent = stuckent, relative = relative };
                // The same bullet goes into the static Hammer, which the live-hammer check above
                // reads, and into k.bul for HammerSwing.
                Hammer = k.bul = new Bullet(null, posx, posy, k.Update);
                // Block contact on either axis calls Stick, so the hammer pins instead of
                // bouncing.
                Hammer.horizontalCollide = Hammer.verticalCollide = k.Stick;
                Hammer.RenderScript = k.Render;

                Hammer.HP = p.hover ? 25 : 200;
                // Damage scales with HP: 200 * 0.00005 = 0.01.
                Hammer.DMG = Hammer.HP * .00005f;
                // A shorter interrupt window in stopped time lets it hit more often, every 3
                // frames instead of 5.
                Hammer.interruptmax = Scene.timeStop ? 3 : 5;
                Hammer.interrupt = true;
                // feed is off for hammers thrown in stopped time.
                Hammer.feed = !Scene.timeStop;

                Hammer.mask = Polygon.Square(16, 16, -8, -8);
                // The hammer is both attack and shield.
                Hammer.type = CollideType.attack | CollideType.shield;
                // The random priority spreads out overlapping hammers.
                Hammer.priority = 5 + FP.rand(10);

                // The hammer is hidden at spawn. The render script draws img once the update shows it.
                Hammer.visible = false;
                FP.world.add(Hammer);
				// amnt is 3 for a vertical throw (dir.X == 0). Otherwise it is 3 * dir.X, so a
				// free-flight drift of 0.3 gives 0.9.
				float amnt =  dir.X == 0 ? 1 : dir.X;
				amnt *= 3;
				k.amnt = amnt;
            }
        }

        /// <summary>
        /// Fires three screws in a fan. The middle one (ind 1) uses the large sprite and deals far
        /// more damage. A hovering player fires a star instead.
        /// </summary>
        public static void Screw(float[] stuff)
		{
			if (Scene.player.hover)
			{
				star(stuff);
				return;
			}
			// While blast is positive, screws are blocked unless time is stopped.
			if (blast > 0 && !Scene.timeStop) return;
			Sound.playershoot.Play();

			int amount = (int)stuff[0];
            int mode = (int)stuff[1];
			Player p = Scene.player;
			Vector2 dir = setdirection(true);

            // The count is always 3, whatever stuff[0] holds.
            amount = 3;

            if (Scene.timeStop) mode = 0;

            // Aiming down in mid-air brakes the player: vertical speed drops by 15% and horizontal
            // speed eases toward zero.
            if (dir.Y == 1 && !p.onGround && !p.hover)
            {
                p.spd.Y *= .85f;
                p.spd.X = FP.lerp(p.spd.X, 0, .05f);
            }

            int width = 0;
            // i runs 2, 1, 0, giving three screws.
            for (int i = amount; i-- > 0;)
            {
                // width accumulates each pass: 20, 40, 60 (negative when facing left). It fans
                // vertical shots.
                width += 20 * (int)Player.direction.X;
                int ind = i;
                Image img = new Image(items_other.texture, ind == 1 ? new Rectangle(0, 64, 48, 32) : new Rectangle(8, 96, 40, 16));
                    img.centerOrigin();
                float spawn = 1;
                float speed = (p.hover ? 32 : 20);
                img.visible = false;
                // Priority in stopped time: 5 for odd ind, 10 for even, plus 0 to 2 at random.
                int add = (5 + (((ind + 1) % 2) * 5)) + FP.choose(0, 1, 2);
                int ff = ind % 3;
                int layer = ff == 2 ? 1: ff == 0 ? -1 : 0;
                float _dir = dir.X;
                // The angle builds in steps. A vertical aim fans by width degrees against the aim.
                // Stopped time adds random jitter. Then ind 0 tilts +15 degrees, ind 2 tilts -15
                // and ind 1 stays straight, scaled by dir.X, so this last term is zero for a
                // vertical aim. ang is kept equal to otherAngle after each step.
                float otherAngle = (float)Math.Atan2(dir.Y, dir.X), ang = otherAngle;
                if(dir.Y != 0) { otherAngle += width * -(float)Math.PI / 180 * dir.Y; ang = otherAngle;}
                if (Scene.timeStop) { otherAngle += FP.randrange(15) * -(float)Math.PI / 180; ang = otherAngle;}
                otherAngle += new int[]{-1, 0, 1}[ind % 3] * 15 * -(float)Math.PI / 180 * (dir.X); ang = otherAngle;
                img.effect = dir.X == 1 ? 0 : SpriteEffects.FlipHorizontally;

                // Spawn offset: 0 when aiming vertically, -8 on the ground. Otherwise -dir.Y * 16,
                // which is 0 here since dir.Y is 0. On the ground, the spawn y below becomes p.y +
                // 8 for ind 0, p.y for ind 1 and p.y - 8 for ind 2, plus random jitter.
                float m1 = dir.Y != 0 ? 0 :
                                    Scene.player.onGround ? (float)(- (8)) : - dir.Y * 16;
				
                bool stuck = false; int vanishing = 0;
				
				float dcos = (float)Math.Cos(ang), dsin = (float)Math.Sin(ang);
				
				float minus = -1 + ind;
                bool fall = false;

                Image spinimg = new Image(Game1.Request<Texture2D>("graphics/entity/items_other"), new Rectangle(64, 0, 64, 64));
                    spinimg.centerOrigin();
                    spinimg.visible = false;
                Scene.BackEmit.play(FX.Shrink, FP.array<float>(p.x, p.y, 2
					, -((float)Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f + 15, 30), FX.MedFlashAnim, true);
				Scene.BackEmit.play(FX.Shrink, FP.array<float>(p.x, p.y, 2
					, -((float)Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f - 15, 30), FX.MedFlashAnim, true);

                float spinmagnitude = .05f;

                if (dir.Y == 1) m1 = 0;

                bool stoppedbullet = false;
                // Remembers whether the screw was fired in stopped time. This later adds damage
                // and freezes its spin once it vanishes.
                if (Scene.timeStop) stoppedbullet = true;

                // archieve is the entity a collision handler may pin to. stuckent and greenstick
                // record that pin and the offset from it.
                SuperEntity archieve = null, stuckent = null; Vector2 greenstick = Vector2.Zero; Random randomstate = null; float velocitySquared, velocityX, velocityY, counting = 0, alpha = 1, defAlpha = 1; bool denyRender = false;
                Bullet b = null;
                b = new Bullet(null, p.x, p.y - m1 + ((ind % 3) * m1) + (FP.randrange(3)), delegate(Bullet self)
                {
                    // vanishing is a three-state cycle: 0 means just spawned, 1 means flying and
                    // accelerating, 2 means fading out. The first update moves to 1 and makes the
                    // screw a shield.
                    if(vanishing == 0)
                    {
                        vanishing = 1; b.type = CollideType.shield;
                    }
                    else if(!stuck && vanishing == 2)
                    {
                        // While fading and not stuck, the screw is hidden with a zero-size hitbox.
                        // Alpha drops 0.1 per frame and the bullet is destroyed at 0, about ten
                        // frames.
                        b.visible = false;
						b.setHitboxTo(Polygon.Square(0, 0));
                        alpha = FP.approach(alpha, 0, .1f); if (alpha == 0) b.destroy();
                    }
                    if(vanishing == 1)
					{
                    // A horizontal aim accelerates along the fixed angle by speed per elapsed
                    // unit.
                    if(dir.Y == 0)
                    {
						b.xspeed += dcos * World.Elapsed * speed;
						b.yspeed += dsin * World.Elapsed * speed;
					}
					else 
					{
						if(otherAngle != ang) {
						float goTowards = (float)System.Math.Atan2((p.y - b.y), (p.x - b.x));
						
						
						FP.approachAngle(ref ang, goTowards, .01f * World.Elapsed * speed);
						}
						dcos = (float)Math.Cos(ang); dsin = (float)Math.Sin(ang);
						
						// A vertical aim accelerates at only 1% of the horizontal rate, and the
						// spin is held at 0.5.
						b.xspeed += dcos * World.Elapsed * speed*0.01f;
						b.yspeed += dsin * World.Elapsed * speed*0.01f;
						spinmagnitude = 0.5f;
					}
					}
                    spawn = FP.approach(spawn, 0, .1f);

                    // Hitting a block, or the pinned entity being destroyed, turns the screw into
                    // an attack and starts the fade.
                    if (b.collideTypes(CollideType.block, b.x, b.y) || (archieve != null && archieve.destroyed))
                    {
                        b.type = CollideType.attack;
						vanishing = 2;
						if(stuckent != null)
						{
							randomstate = new Random();
							// About a 25% chance per frame of a spark near the pin point, offset
							// by up to 9 pixels.
							if(randomstate.Next(0,100) < 25) 
							{
							Scene.Emit.play(FX.Shrink, FP.array<float>(stuckent.x + greenstick.X + randomstate.Next(0, 10), stuckent.y + greenstick.Y + randomstate.Next(0, 10), randomstate.Next(7,12),
										((randomstate.Next(0,361))) * -57.29578f, 30), FX.MedFlashAnim, true);
							}
							
							// Push on the pinned entity is (velocity minus its perpendicular
							// scaled by speed squared) * 0.01 * DMG. The tiny constant keeps the
							// factor above zero. Example: xspeed 2, yspeed 0 gives factor 4.00001
							// and perpendicular (0, 8.00002), so the push is (0.02 * DMG, -0.08 *
							// DMG).
							velocitySquared = b.yspeed*b.yspeed + b.xspeed*b.xspeed + 0.00001f;
							
							velocityX = -b.yspeed * velocitySquared;
							velocityY = b.xspeed * velocitySquared;
							
							float multiply = 0.01f;
							
							stuckent.spd.X += (b.xspeed - velocityX) * multiply * b.DMG;
							stuckent.spd.Y += (-b.yspeed - velocityY) * multiply * b.DMG;
						}
                    }
                    // Spin decays by Elapsed / 6 each update and never drops below 0.05 before the
                    // vanish phase.
                    spinmagnitude -= (World.Elapsed / 60) * 10;
                    if(spinmagnitude < 0.05f) spinmagnitude = 0.05f;

                    if(vanishing == 2)
                    {
                        spinmagnitude = FP.approach(spinmagnitude, 0, 15f); 
                        if(stoppedbullet) spinmagnitude = 0;
                    }
					counting += World.Elapsed;
					// Once the accumulated elapsed time passes 7, the screw is forced into its
					// fade, which caps its lifetime.
					if(counting > 7f) {
						vanishing = 2;
					}

                    // It hurts the foe it overlaps, once every interruptmax frames (interrupted
                    // counts down in Bullet.update).
                    Enemy foe = b.collide(CollideType.hazard, b.x, b.y) as Enemy;
                    if (foe != null && !foe.IGNOREBULLETS && b.interrupted <= 0) { foe.GetHit(b); b.interrupted = b.interruptmax; }
                    // On destruction a debris particle plays. It uses BackEmit with FX.Frame when
                    // a back emitter exists, otherwise Scene.Emit with FX.FrameAnim. The angle is
                    // taken from the screw's velocity minus half the aim and half the player's
                    // speed.
                    if(b.destroyed) { 
						Emitter DesEmit = Scene.Emit;
						Particle RainParticle = FX.Frame;

						if(Scene.BackEmit != null) {
							DesEmit = Scene.BackEmit;
						} 
						else {
							b.layer = 3;
							RainParticle = FX.FrameAnim;
							b.layer = Scene.player.layer;

						}
						DesEmit.play(RainParticle, FP.array<float>(b.x + FP.randrange(2), b.y + FP.randrange(2), 7, 
							(1 + -(float)Math.Atan2((b.yspeed * 4 - 8 * dir.Y / 2 - p.spd.Y / 2) != 0 && dir.Y == 0 ? -1: (b.yspeed * 4 - 8  * dir.Y/ 2 - p.spd.Y / 2), -(b.xspeed * 4 - 8 * dir.X/ 2 - p.spd.X / 2))) * -57.29578f, 120), FX.MedFlashAnim, true);
						Sound.impactheavy.Play();
					}
                });

                    // Contact pins the screw only if a live archieve exists. It records the centre
                    // offset and the entity for the push code in the update.
                    b.horizontalCollide = b.verticalCollide = delegate {
						if (archieve == null || archieve.destroyed) 
						{
							return;
						}

						greenstick = new Vector2(archieve.cX - b.cX, archieve.cY - b.cY);
						
						stuckent = archieve;
					};

                    spinimg.x = b.x;
                    spinimg.y = b.y;

                    b.HP = 1f;
                    // The middle screw deals 0.004, the sides 0.00001. Stopped time adds 0.0025 or
                    // 0.00015, so a middle screw fired in stopped time deals 0.0065.
                    b.DMG = ind == 1 ? .004f : .00001f;
					b.DMG += stoppedbullet ? ind == 1 ? .0025f : .00015f : 0;
                    
					if(ind != 1) {
						b.hitfeed = Scene.t + Math.Abs(ind - 1) % 3 == 0;
					}
                    // Both arms resolve to 7, so every screw waits 7 frames between hits.
                    b.interruptmax = ind == 1 ? (ind == 0 ? 5 : 7) : 7;
					// The middle screw loses feed when fired on a frame where Scene.t is divisible
					// by 3.
					if (Scene.t % 3 == 0 && ind == 1) b.feed = false;
                    b.mask = new Circle(8, -8, -8);
                    b.priority = Scene.timeStop ? add : 4;
                    b.angle = (float)Math.Atan2(dir.Y, dir.X);
                    b.addGraphic(spinimg);
                    int of = FP.choose(0, 1);
                    // alpha tints the spin image each draw. Once denyRender is set, the bullet
                    // stays hidden.
                    b.RenderScript = delegate(SpriteBatch T)
                    { Bullet e = b; spinimg.color = Color.White * alpha; if (denyRender) b.visible = false;
                        // In a block, stuck or fading, the spin holds at 4 degrees (0.01745329 is
                        // pi/180), or alpha snaps to 0 when fading. In flight the angle depends on
                        // the aim and travel direction plus a term from b.angle.
                        if(e.collideTypes(CollideType.block, e.x, e.y) || stuck || vanishing == 2)
                        {
                            if(vanishing == 2) {if(alpha == 1) alpha = 0;}
                            else {spinimg.angle = ((0.01745329f * 4));}
                        }
                        else
                            spinimg.angle = ((0.01745329f * 4) * ((e.xspeed) != 0 ? (dir.Y == 1 ? 1 
                            : (dir.Y == -1 ? -1 : ((e.xspeed > 0)) ? 1 : -1)) : -1)) +  (0.01745329f * 4 + ((0.01745329f * 4) * (1.6f - (b.angle))));

                        // xscale starts at 0.25 or -0.25 on the first draw, depending on cV.X.
                        if (b.xscale == 0) b.xscale = b.cV.X == 0 ? .25f : -.25f;
                        // While moving on both axes, or in stopped time, the first draw grows (or,
                        // when fading, shrinks) xscale by 0.2 * dtfix, clamped to [0, 1]. Later
                        // draws ease alpha toward 1, or toward 0 when fading, and hide the screw
                        // at 0.
                        if ((b.x != spinimg.x && b.y != spinimg.y) || Scene.timeStop)
                        {
                            if (defAlpha == 1)
                            {
                                if (vanishing == 2) b.xscale -= .4f * (Game1.dtfix * .5f);
                                else
                                {
                                    b.xscale += .4f * (Game1.dtfix * .5f);
                                }

                                if (b.xscale > 1 && vanishing != 2) b.xscale = 1;
                                if (b.xscale < 0 && vanishing == 2) b.xscale = 0;

                                defAlpha = 0;

                                if (vanishing == 2) denyRender = true;
                            }
                            else {
                            if (vanishing == 2) 
                            {
                                alpha = FP.approach(alpha, 0, 2.5f);
                                if (alpha == 0) denyRender = true;
                            }
                            else alpha = FP.approach(alpha, 1, 3.5f);
                            }
                        }
                        else if (!(b.x != spinimg.x && b.y != spinimg.y) && alpha == 0)
                        {
                            b.visible = false;
							b.setHitboxTo(Polygon.Square(0, 0));
                            return;
                        }
                        return;
                    };
                FP.world.add(b);
            }
        }
        /// <summary>
        /// Summons three shield bullets that orbit the player, each dragging a three-quad trail.
        /// Casts alternate: after a spawn, dobreak holds USEINDEX, and the next call only clears it
        /// and returns.
        /// </summary>
        public static void shieldSuper(float[] data)
        {
            int retino = 3;
            // No live shields means the break flag and count are reset, so the next cast always
            // spawns.
            if (!(shieldlive > 0))
            {
                dobreak = -1;
                shieldlive = 0;
            }

            if (dobreak != -1)
            {
                dobreak = -1;
                return;
            }

            int amount = (int)data[0];
            // A non-positive amount spends nothing.
            if (amount <= 0) return;
            Sound.familiarsummon.Play();
            MP--;

            // Sets the player's hurt timer to 48. Each shield kills itself on any update where
            // hurt is non-zero, and each shield death adds another 48.
            Scene.player.hurt = 48;

            for (int i = 0; i < retino; i++)
            {
                shieldlive++;

                Player p = Scene.player;
                // Shields start 120 apart: 0, 120, 240.
                int r = (360 / retino) * i;
                int w = items_other.texture.Width, h = items_other.texture.Height;

                TrailGraphicEntity img = null;

				// Three 16x16 quads pivoted at (8, 8), cut from neighbouring cells at x = 208, 192
				// and 176 on row CHARGE_SECOND.
				Quad quad = new Quad(items_other.texture, 16, 16, new Vector3(8, 8, 0));
				quad.UVPoints = Quad.PixelToUV(new Rectangle(208, CHARGE_SECOND, 16, 16), w, h);
				Quad quad1 = new Quad(items_other.texture, 16, 16, new Vector3(8, 8, 0));
				quad1.UVPoints = Quad.PixelToUV(new Rectangle(192, CHARGE_SECOND, 16, 16), w, h);
				Quad quad2 = new Quad(items_other.texture, 16, 16, new Vector3(8, 8, 0));
				quad2.UVPoints = Quad.PixelToUV(new Rectangle(176, CHARGE_SECOND, 16, 16), w, h);
    
                img = new TrailGraphicEntity(p.x, p.y, quad, quad1, quad2);
                
                FP.world.add(img);
                img.layer = -2;
                (img as TrailGraphicEntity).wormCount = 2;
                
                float radius = 32;
                float speed = 10;
                bool locked = true, stop = true;
                
                Bullet b = null;
                b = new Bullet(p.x, p.y, null, delegate(Bullet self)
                {
                    if(!locked)
                    {
                        // (TrailGraphicEntity keeps no last draw point to read here.)
                    }
                    
                    // While locked, speed and radius are pinned at 10 and 32 every update.
                    if(locked) {
                    speed = 10;
                    radius = 32;
                    // img.flip = p.flip; (neither TrailGraphicEntity nor Player keeps a flip flag)
                    }
                    
                    // The orbit angle is (r + 20) + speed * Scene.t, written into spd. At Scene.t
                    // = 3, the second shield sits at 120 + 20 + 30 = 170.
                    FP.EllipsePoint((r + 20) + (speed * Scene.t), radius, radius
                    , p.x, p.y, out b.spd.X, out b.spd.Y);
                    
					// stop clears once the shield's centre comes within 4 pixels of the player.
					if(FP.distance(b.cX, b.cY, p.x, p.y) <= 4) stop = false;
					
                    if (p.hurt != 0)
                    {
                        b.MANUALKILL();
                        return;
                    }
                });
                    // A shield's death adds 48 to hurt and lowers the live count that the reset
                    // check reads.
                    b.dieFunction = delegate { Scene.player.hurt += 48; shieldlive--; };
                    b.layer = -4;

                    (img as TrailGraphicEntity).stretch = 1;

                    // Set for each shield, so the next call takes the dobreak branch and only
                    // clears the flag.
                    dobreak = USEINDEX;

                    b.HP = 10f;
                    b.DMG = .001f;
                    // child links the trail entity to this bullet.
                    b.child = img;
                    b.angle = r;
                    b.priority = 60;
                    b.interrupt = false;
                    (img as TrailGraphicEntity).priority = 60;
                    FP.world.add(b);
            }
        }

        /// <summary>
        /// Fires a fast probe bolt. The first time it finds a shield-type entity one width ahead,
        /// it spawns four angled shards that damage foes they overlap.
        /// </summary>
        public static void laser(float[] a)
        {
            Player p = Scene.player;
            float _dir = Player.direction.X;
            bool shot = false;
            Bullet b = null;
            b = new Bullet(p.x, p.y, null, delegate(Bullet self){
                b.setFrame(0);
            if(!shot)
				{
					if(b.collideWithTypes(CollideType.shield, b.x + b.width * _dir, b.y) != null)
					{
						shot = true;
						int width = 30;
						// The loop runs i = 1..4 and offsets width by -15, +15, 0, -15, giving
						// shard angles of 15, 30, 30 and 15 degrees. These are added to 180
						// degrees when facing left.
						for(int i = 0;i++ < 4;)
						{
						width += new int[]{0, -15, 15}[i%3];
						Bullet bb = new Bullet(b.x, b.y, null);
						bb.layer = b.layer-1;
						bb.visible = bb.active = true;
						Image img = new Image(items_other.texture, new Rectangle(112, 0, 48, 32));
						// 0.0174533 converts degrees to radians.
						img.angle = (float)(_dir == -1 ? 180 * 0.0174533f : 0);
						img.angle += (float)(width * 0.0174533f);
						bb.addGraphic(img);
						bb.RenderScript += delegate(SpriteBatch T)
						{
							img.centerOrigin();
							// When bb.property tests true, the shard marks itself destroyed and
							// stops.
							if(bb.property){ bb.destroyed = true; return;};
							// The hitbox is reset to 24x24 on every draw, before the hazard check.
							bb.width = 32 - 8;
							bb.height = 32 - 8;
							if(bb.collide(CollideType.hazard, bb.x, bb.y) != null)
							{
							foreach(Entity enti in new[] { bb.collide(CollideType.hazard, bb.x, bb.y) })
							if(enti is Enemy && !(enti as Enemy).IGNOREBULLETS)
							{
								// A shot that hit in the last 24 frames stops the scan, so each shot
								// damages at most once per hurt window of 24 frames.
								if(bb.priority > 0) { bb.priority--; return; }
								// Each hit deals 0.005, then priority is reused as a 24-frame
								// cooldown.
								bb.DMG = 0.005f; (enti as Enemy).GetHit(bb);
								bb.priority = 24;
							}
							}
							return;
						};
						bb.HP = 10;
						FP.world.add(bb);
						}
					}
				}
			});
            // The probe moves 16 pixels per step in the facing direction.
            b.spd.X = _dir * 16;
            FP.world.add(b);
        }

        /// <summary>
        /// Builds the aim from facing plus held up/down. Down is checked after up, so it wins when
        /// both are held. A vertical aim drops the horizontal part unless hovering, where diagonals
        /// survive. Facing left, holding up and down in the air, not hovering: (0, 1).
        /// </summary>
        public static Vector2 setdirection(bool CanDownOnGround = false)
        {
            Vector2 _dir = new Vector2(Player.direction.X, 0);
            if (Input.check(Controls.up))
            {
                _dir.Y = -1;
            }
            // Reduces to CanDownOnGround || !onGround: down aim needs either permission or the
            // player being airborne.
            if (Input.check(Controls.down)) if (CanDownOnGround || (!CanDownOnGround && !Scene.player.onGround)) _dir.Y = 1;
            if (_dir.Y != 0 && !Scene.player.hover)
            {
                _dir.X = 0;
            }
            return _dir;
        }

		public static void star(float[] stuff)
		{
			// The glow image is created once and reused by later calls.
			if(glow == null) { glow = new Image(Game1.Request<Texture2D>("graphics/effect/radialgradientsmall"));
			glow.centerOrigin();
			}
			
			int amount = (int)stuff[0];
			int mode = (int)stuff[1];
			Player p = Scene.player;
			Vector2 dir = setdirection(true);
			
			
			// ForcePlay is cleared before playing the sound.
			Sound.playershoot.ForcePlay = false;
			Sound.playershoot.Play();
			
			// Exactly one star per call, whatever stuff[0] holds.
			amount = 1;

            if (Scene.timeStop) mode = 0;

            // dir.X is only non-zero with a vertical aim while hovering; doubling it widens that
            // diagonal.
            if (dir.Y != 0) dir.X *= 2;

            int width = 0;
            for (int i = amount; i-- > 0;)
            {
                width += 20 * (int)Player.direction.X;
                // With one pass, i is 0, so ind equals mode, which is 0 in stopped time.
                int ind = i + mode;
                
                Animation img = new Animation(items_other, new []{0}, 1, new Rectangle(160, 168, 16, 16), 16, 16, false);
                   img.centerOrigin();
                float spawn = 1;
                float speed = (32);
                img.visible = false;
                // Priority in stopped time: 5 for even ind, 2 for odd, plus 0 to 2 at random.
                int add = (5 - ((ind % 2) * 3)) + FP.choose(0, 1, 2);
                int ff = ind % 3;
                int layer = ff == 2 ? 1: ff == 0 ? -1 : 0;
                float _dir = dir.X;
                float otherAngle = (float)Math.Atan2(dir.Y, dir.X), ang = otherAngle;
                if(dir.Y != 0) { otherAngle += width * -(float)Math.PI / 180 * dir.Y; ang = otherAngle;}
                img.effect = dir.X == 1 ? 0 : SpriteEffects.FlipHorizontally;

                float m1 = Scene.timeStop && dir.Y == 0 ? 24 :
                                    Scene.player.onGround ? 8 : - dir.Y * 16;
				
                bool stuck = false; int vanishing = 0;
				
				float dcos = (float)Math.Cos(ang), dsin = (float)Math.Sin(ang);
				
				float minus = FP.choose(-1, 0, 1) * (Scene.timeStop ? 3 : 1);
                bool fall = false;

                Image spinimg = new Image(Game1.Request<Texture2D>("graphics/entity/items_other"), new Rectangle(64, 0, 64, 64));
                    spinimg.centerOrigin();
                    spinimg.visible = false;
                Scene.BackEmit.play(FX.Shrink, FP.array<float>(p.x, p.y, 2
					, -((float)Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f + 15, 30), FX.MedFlashAnim, true);
				Scene.BackEmit.play(FX.Shrink, FP.array<float>(p.x, p.y, 2
					, -((float)Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f - 15, 30), FX.MedFlashAnim, true);

                float spinmagnitude = .05f;

                if (dir.Y == 1) m1 = 0;

                // Starts true in stopped time, and is also set on any block hit.
                bool stoppedbullet = Scene.timeStop;

                float counting = 0, alpha = 1, defAlpha = 1; bool denyRender = false;
                Bullet b = null;
                b = new Bullet(null, p.x, p.y - FP.randrange(4, true), delegate(Bullet self)
                {
                    if(vanishing == 0)
                    {
                        vanishing = 1; b.type = CollideType.shield;
                    }
                    else if(!stuck && vanishing == 2)
                    {
                        b.visible = false;
						b.setHitboxTo(Polygon.Square(0, 0));
                        alpha = FP.approach(alpha, 0, .1f); if (alpha == 0) b.destroy();
                    }
                    if(vanishing == 1)
					{
                    if(dir.Y == 0)
                    {
						b.xspeed += dcos * World.Elapsed * speed;
						b.yspeed += dsin * World.Elapsed * speed;
					}
					else 
					{
						if(otherAngle != ang) {
						float goTowards = (float)System.Math.Atan2((p.y - b.y), (p.x - b.x));
						
						
						FP.approachAngle(ref ang, goTowards, .01f * World.Elapsed * speed);
						}
						dcos = (float)Math.Cos(ang); dsin = (float)Math.Sin(ang);
						
						b.xspeed += dcos * World.Elapsed * speed*0.01f;
						b.yspeed += dsin * World.Elapsed * speed*0.01f;
						spinmagnitude = 0.5f;
					}
					}
                    spawn = FP.approach(spawn, 0, .1f);

                    // On the first block contact the star plays a soft impact, flashes a little
                    // behind itself along its velocity, and starts fading. It then becomes an
                    // attack and is pushed 24 steps of its velocity further along its path.
                    if (b.collideTypes(CollideType.block, b.x, b.y))
                    {
                        if (!stuck)
                        {
							vanishing = 2;
                            Sound.impactsoft.Play();
                            Scene.BackEmit.play(FX.Frame, FP.array<float>(b.x - (b.xspeed * 6), b.y - (b.yspeed * 6), 12,
                                90), FX.Glowing, true);
                        }
                        
                        stuck = true;
                        stoppedbullet = true;
                        b.type = CollideType.attack;
                        b.destroyed = true;
                        while(!b.collideTypes(CollideType.block, b.x, b.y))
                        {
							b.x += b.xspeed;
							b.y += b.yspeed;
						}
                        b.x += b.xspeed* 24;
						b.y += b.yspeed* 24;
                    }
                    spinmagnitude -= (World.Elapsed / 60) * 10;
                    if(spinmagnitude < 0.05f) spinmagnitude = 0.05f;

                    if(vanishing == 2)
                    {
                        spinmagnitude = FP.approach(spinmagnitude, 0, 15f); 
                        if(stoppedbullet) spinmagnitude = 0;
                    }
					counting += World.Elapsed;
					if(counting > 7f) {
						vanishing = 2;
					}
                    // It hurts the foe it overlaps, once every interruptmax frames (interrupted
                    // counts down in Bullet.update).
                    Enemy foe = b.collide(CollideType.hazard, b.x, b.y) as Enemy;
                    if (foe != null && !foe.IGNOREBULLETS && b.interrupted <= 0) { foe.GetHit(b); b.interrupted = b.interruptmax; }
                    // The destroyed flag set on block contact is cleared in the same update, and
                    // stuck and vanishing go back to 0. The star restarts its cycle instead of
                    // being removed.
                    if(b.destroyed) { b.destroyed = false; stuck = false; vanishing = 0;}
                });

                    spinimg.x = b.x;
                    spinimg.y = b.y;

                    // A weak bullet (HP 0.3) dealing 0.004 per hit. It hits every 3 frames in
                    // stopped time and every 5 otherwise.
                    b.HP = .3f;
                    b.DMG = .004f;
                    b.interruptmax = Scene.timeStop ? 3 : 5;
                    b.mask = new Circle(8, -8, -8);
                    b.feed = !stoppedbullet;
                    b.priority = Scene.timeStop ? add : 4;
                    b.angle = (float)Math.Atan2(dir.Y, dir.X);
                    b.addGraphic(spinimg);
                    int of = FP.choose(0, 1);
                    // The star sprite takes one of three colours at random.
                    img.color = FP.choose(Color.HotPink, Color.White, Color.Cyan);
                    b.RenderScript = delegate(SpriteBatch T)
                    { Bullet e = b; spinimg.color = Color.White * alpha; if (denyRender) b.visible = false;
                        if(e.collideTypes(CollideType.block, e.x, e.y) || stuck || vanishing == 2)
                        {
                            if(vanishing == 2) {if(alpha == 1) alpha = 0;}
                            else {spinimg.angle = ((0.01745329f * 4));}
                        }
                        else
                            spinimg.angle = ((0.01745329f * 4) * ((e.xspeed) != 0 ? (dir.Y == 1 ? 1 
                            : (dir.Y == -1 ? -1 : ((e.xspeed > 0)) ? 1 : -1)) : -1)) +  (0.01745329f * 4 + ((0.01745329f * 4) * (1.6f - (b.angle))));

                        if (b.xscale == 0) b.xscale = b.cV.X == 0 ? .25f : -.25f;
                        if ((b.x != spinimg.x && b.y != spinimg.y || Scene.timeStop))
                        {
                            if (defAlpha == 1)
                            {
                                if (vanishing == 2) b.xscale -= .4f * (Game1.dtfix * .5f);
                                else
                                {
                                    b.xscale += .4f * (Game1.dtfix * .5f);
                                }

                                if (b.xscale > 1 && vanishing != 2) b.xscale = 1;
                                if (b.xscale < 0 && vanishing == 2) b.xscale = 0;

                                defAlpha = 0;

                                if (vanishing == 2) denyRender = true;
                            }
                            else {
                            if (vanishing == 2) 
                            {
                                alpha = FP.approach(alpha, 0, 2.5f);
                                if (alpha == 0) denyRender = true;
                            }
                            else alpha = FP.approach(alpha, 1, 3.5f);
                            }
                        }
                        else if (!(b.x != spinimg.x && b.y != spinimg.y) && alpha == 0)
                        {
                            b.visible = false;
							b.setHitboxTo(Polygon.Square(0, 0));
                            return;
                        }
                        return;
                    };
                FP.world.add(b);
            }
        		
		}
        #endregion
    }
}
