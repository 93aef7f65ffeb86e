/*
 * Runs a scripted enemy projectile. parseType turns a numeric kind into a shared sprite, health,
 * damage and a flag for whether player attacks can hit it. RunScript turns angle and speed into
 * velocity, steps the bullet's instruction list through parse, then applies per-kind behaviour
 * such as beam growth, bouncing, graze checks and building masks. update moves the bullet, runs
 * its action callback, resolves hits from attacks, rifts and shields, and kills it at zero HP.
 * destroy can run an override stretch of script, plays effects, spawns a blast for kind 8 and
 * keeps beams alive until their retract easing reaches zero. Sprites, graze masks and the ray
 * sensor are static and shared, so each bullet copies its own values onto them just before use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public partial class Bullet : SolidEntity
    {

        public float n = 0;                                                 // An included script variable. "n" is short for "number", and is a placeholder for user-input for the attack.
        public const int intlow = 3;
        public const int intmid = 5;
        public const int inthigh = 7;
        /// <summary>
        /// intmax doubles as the attack-beam kind: wherever the code means kind 10 next to kind 3,
        /// it compares btype with Bullet.intmax.
        /// </summary>
        public const int intmax = 10;
        const int Odestroy = 0;
        public object img;
        /// <summary>
        /// Assigning a new field bullet first destroys the one it replaces, so a bullet holds at
        /// most one field at a time; assigning null also destroys the current one.
        /// </summary>
        public Bullet @field
        {
            get { return _field; }
            set
            {
                if (_field != null)
                    _field.destroy();
                _field = value;
            }
        }
        public int main = 0;
        public Microsoft.Xna.Framework.Vector2 handle_origin = Vector2.Zero;
        /// <summary>
        /// Single-slot array filled by the OVERRIDE instruction; slot 0 holds the script line that
        /// destroy resumes from, and 0 means no override.
        /// </summary>
        public int[] overrides = null;
        /// <summary>
        /// Set by SPAWNB from a storage slot of the spawning bullet; scripts read it as i, and it
        /// staggers blade slash effects and laser-cap flashing.
        /// </summary>
        public int index = 0;
        /// <summary>
        /// The spawner's own index, exposed to scripts as parent_i.
        /// </summary>
        public int parentindex = 0;
        public bool fired = false;
        string[] block = null;
        public Entity PARENT = null;                                            // The Entity that spawned this bullet.
        public delegate void Action(Bullet b);                                  // A delegate for use in the bullet constructor.
        /// <summary>
        /// Called once per update with this bullet. Once remove is set it is skipped, except for
        /// kinds 3 and 10, which need it to keep animating their retract.
        /// </summary>
        public Action action = null;
        /// <summary>
        /// Free-form per-bullet store; test reads property.y as the baseline of its wave.
        /// </summary>
        public dynamic property = new DynamicDictionary();
        public Dictionary<string, object> fast_property = new Dictionary<string, object>();
        /// <summary>
        /// Set by the EXIT instruction. update then calls destroy on every frame, and RunScript's
        /// Beam branch starts its retract while this is true.
        /// </summary>
        public bool remove = false;
        /// <summary>
        /// One lazily built Spritemap per look, shared by every bullet of that look. parseType sets
        /// blend and alpha on the shared instance, and render rewrites position, angle, scale and
        /// shader before each draw, so no per-bullet state can be kept on these objects.
        /// </summary>
        private static Spritemap bit, ring, blade, laser, sparkle, heart, pulse, flame, ember, beam, knife;
        /// <summary>
        /// Enlarged masks built once at gr times the hit size. A bullet swaps one in briefly to
        /// test the player for a graze, then puts its own mask back from Grazeholder.
        /// </summary>
        public static Mask pulseGrazeMask = null, heartGrazeMask = null, bladeGrazeMask = null, emberGrazeMask = null,
            flameGrazeMask = null,ringGrazeMask = null, knifeGrazeMask = null;
        /// <summary>
        /// Holds the bullet's real mask while a graze mask is swapped in; each branch that swaps
        /// puts it back before leaving.
        /// </summary>
        public Mask Grazeholder = null;
        /// <summary>
        /// One persistent sensor shared by all beam bullets. RunScript moves it to the point under
        /// test on each frame, and parseType builds it.
        /// </summary>
        public static LiteEntity RayGrazeSensor;
        /// <summary>
        /// Cap sprite drawn at both ends of kind 3 and 10 beams.
        /// </summary>
        private static Image laserEnd;
        private static Microsoft.Xna.Framework.Graphics.Texture2D BulletSheet;
        private static Quad PulseHead, PulseMiddle, PulseEnd;
        /// <summary>
        /// The sprite render draws for this bullet, picked by parseType; null means only anim and
        /// the base graphic are drawn.
        /// </summary>
        public Spritemap handle = null;
        /// <summary>
        /// Compiled script read by line index: parse takes the opcode from instructions, expression
        /// text from arguments and integer operands from arginstructions.
        /// </summary>
        public BulletScript script = null;
        public CollideType _step = CollideType.none;                            // An abstracter method of moving bullets around, not yet used to its fullest.
        public bool parsing = false;                                            // Whether the bullet is evaluating commands or not.
        public delegate void PROXY(Bullet B);                                   // A proxy delegate to allow for the offset-loading of bullets.
        public static PROXY[] FuncProxy = new PROXY[4];                         // The proxy array itself, yeah.
        public bool interrupt = false;                                          // Another flag. DEPRECATED.
        public float angle = 0, startangle = 0, radius = 1;                     // Some variables, basically a backup of basic Flash behavior.
        public int interrupted = 0, interruptmax = 5;
        public bool feed = true, hitfeed = true;                                // DEPRECATED.
        /// <summary>
        /// Optional animation, updated in update and drawn under the base graphic and the handle.
        /// </summary>
        public Animation anim = null;
        /// <summary>
        /// Counter that rises by one per tick and wraps at 360; AntiField also adds 4 per call to
        /// spin its orbit.
        /// </summary>
        public float angle_t;
        public FP.Callback horizontalCollide = null;                            // Treat bullets as solid entities for a some things.
        public FP.Callback verticalCollide = null;                              // -synonymous with the previous.
        public FP.Callback dieFunction = null;                                  // Run code when the bullet is destroyed.
        /// <summary>
        /// Switches the bullet to a numeric kind. It resets scale, scaleoffset and mask, so
        /// RunScript builds the collision shape and random size base for the new kind on its next
        /// pass. It then picks the shared sprite, HP, DMG and shootable. Unknown kinds get no
        /// sprite and are not shootable. Kinds 3 and 10 also make sure the shared ray sensor exists
        /// and sits in the current world. The script's Bullet operation can call this again partway
        /// through a bullet's life.
        /// </summary>
        public void parseType(int btype)
        {
            Stopwatch sw = Stopwatch.StartNew();
            this.btype = btype;

            // The bullet sheet is requested once and kept in a static for every bullet.
            if (BulletSheet == null)
                BulletSheet = Game1.Request<Texture2D>("graphics/entity/mob/mob_bullets");
            // -1 marks scaleoffset as unset, so the Sparkle and Ember branches draw a fresh random
            // size base on their next pass.
            scaleoffset = -1;
            handle_scale = 1f;
            // Clearing the mask makes each RunScript branch build the shape that fits the new
            // kind.
            mask = null;
            handle_scaleX = 1f;
            handle_scaleY = 1f;

            // The laser cap is cut from the sheet once, centred and given the lighten blend; every
            // beam draws this one instance.
            if (laserEnd == null)
            {
                laserEnd = new Image(BulletSheet, new Rectangle?((new Rectangle(0, 64, 32, 32))));
                laserEnd.centerOrigin();
                laserEnd.blend = PSBlendState.Lighten;
            }
            // Every kind, including unknown ones, is marked as a hazard here.
            ishazard = true;
            switch (btype)
            {


                case 1:      // Bullet style
                    {
                        // The ?? pattern creates the shared sprite on first use only; the settings
                        // that follow are applied to that shared instance each time a bullet takes
                        // this kind.
                        handle = bit ?? (bit = new Spritemap(BulletSheet, new Rectangle(0, 64, 32, 32), 32, 32));
                        bit.centerOrigin();
                        HP = 1;
                        // Kinds 1 and 6 take their size from FP.choose over 0.75, 0.8 and 0.85.
                        handle_scale = FP.choose(0.75f, 0.8f, 0.85f);
                        bit.blend = PSBlendState.Lighten;
                        shootable = true;
                    }
                    break;

                case 7:
                    {
                        handle = heart ?? (heart = new Spritemap(BulletSheet, new Rectangle(32, 64, 32, 32), 32, 32));
                        heart.centerOrigin();
                        // Alpha 200 is set on the shared heart sprite, so it applies to every
                        // heart bullet.
                        heart.color.A = 200;
                        HP = 100f;
                        heart.blend = PSBlendState.Lighten;
                        shootable = true;
                        DMG = 0.25f;
                    }
                    break;

                case 8:
                    {
                        handle = flame ?? (flame = new Spritemap(BulletSheet, new Rectangle(64, 64, 32, 32), 32, 32));
                        flame.centerOrigin();
                        flame.color.A = 200;
                        // Kinds 8 and 9 have tiny HP, so almost any attacker's DMG drops them to
                        // zero or below in update; for example 0.02 - 0.1 = -0.08.
                        HP = 0.02f;
                        flame.blend = PSBlendState.LinearDodge;
                    }
                    shootable = true;
                    DMG = 0.3f;
                    break;

                case 9:
                    {
                        handle = ember ?? (ember = new Spritemap(BulletSheet, new Rectangle(96, 64, 32, 32), 32, 32));
                        ember.centerOrigin();
                        HP = 0.001f;
                        ember.blend = PSBlendState.Lighten;
                    }
                    shootable = true;
                    DMG = 0.1f;
                    break;

                case 6:
                    {
                        handle = pulse ?? (pulse = new Spritemap(BulletSheet, new Rectangle(0, 64, 32, 32), 32, 32));
                        pulse.centerOrigin();
                        HP = 0.01f;
                        DMG = 0.25f;
                        pulse.blend = PSBlendState.Lighten;
                        handle_scale = FP.choose(0.75f, 0.8f, 0.85f);
                        shootable = true;
                    }
                    break;

                case 16:
                    {
                        // Kind 16 reuses the pulse sprite at 2.5 times the size, and the pulse
                        // block in RunScript gives it a matching 37.5-unit square mask.
                        handle = pulse ?? (pulse = new Spritemap(BulletSheet, new Rectangle(0, 64, 32, 32), 32, 32));
                        pulse.centerOrigin();
                        HP = 0.02f;
                        DMG = 0.3f;
                        pulse.blend = PSBlendState.Lighten;
                        handle_scale = 2.5f;
                        shootable = true;
                    }
                    break;
                case 2:     // Ring style
                    {
                        handle = ring ?? (ring = new Spritemap(BulletSheet, new Rectangle(0, 0, 32, 32), 32, 32));
                        ring.centerOrigin();
                        handle_origin = ring.origin;
                        ring.blend = PSBlendState.Lighten;
                        DMG = 0.25f;
                        shootable = false;
                    }
                    break;

                case 13:
                    {
                        // Knives start hidden; the Knife branch of RunScript shows them once t
                        // reaches 1. They are not shootable, so attacks in update never lower
                        // their 999 HP.
                        handle = knife ?? (knife = new Spritemap(BulletSheet, new Rectangle(96, 32, 32, 16), 32, 16));
                        knife.centerOrigin();
                        handle_origin = knife.origin;
                        handle_visible = false;
                        DMG = 0.35f;
                        HP = 999f;
                        shootable = false;
                    }
                    break;

                case 100:  // Shield sprite LEGACY (legacy hate to see it go)
                    {
                        handle = ring ?? (ring = new Spritemap(BulletSheet, new Rectangle(0, 0, 64, 64), 64, 64));
                        ring.centerOrigin();
                    }
                    break;
                case 3:  // Beam/laser
                    {
                        // The beam sprite is a strip 1 pixel wide; RunScript stretches it along X
                        // with handle_scaleX to the beam length.
                        handle = beam ?? (beam = new Spritemap(BulletSheet, new Rectangle(0, 96, 1, 16), 1, 16));
                        beam.centerOrigin();
                        beam.blend = PSBlendState.Lighten;
                        shootable = false;
                        DMG = 0.4f;
                        // HP also sets the growth speed in RunScript's Ray and Beam branches,
                        // where easet rises by World.Elapsed times HP - 1 or times HP.
                        HP = 2f;
                    }
                    break;

                case 10:  // Attack Beam Lasers
                    {
                        handle = beam ?? (beam = new Spritemap(BulletSheet, new Rectangle(0, 96, 1, 16), 1, 16));
                        beam.centerOrigin();
                        beam.blend = PSBlendState.Lighten;
                        DMG = 0.25f;
                        HP = 4f;
                        shootable = false;
                    }
                    break;

                case 4: // Blade
                    {
                        handle = blade ?? (blade = new Spritemap(BulletSheet, new Rectangle(64, 0, 32, 32), 32, 32));
                        blade.centerOrigin();
                        blade.blend = PSBlendState.Lighten;
                        HP = 9f;
                        DMG = 0.2f;
                        shootable = false;
                        // A blade announces itself with a slash effect placed at its spawn point
                        // plus a FP.randrange(16) offset on each axis.
                        Scene.Emit.play(FX.Slash, new float[] { x + FP.randrange(16u), y + FP.randrange(16u) }, FX.SlashAnim);
                    }
                    break;

                case 5: // Sparkle
                    {
                        handle = sparkle ?? (sparkle = new Spritemap(BulletSheet, new Rectangle(96, 0, 32, 32), 32, 32));
                        sparkle.blend = PSBlendState.Lighten;
                        sparkle.centerOrigin();
                        shootable = false;
                    }
                    break;


                default:
                    // With no handle, render draws only anim and the base graphic.
                    handle = null;
                    shootable = false;
                    break;
            }

            // The ray sensor is rebuilt when it has never existed or has fallen out of its world,
            // but only while a beam kind (3 or 10) is being set up.
            if ((RayGrazeSensor == null || RayGrazeSensor.world == null) && (btype == 3 || btype == Bullet.intmax))
            {
                RayGrazeSensor = new LiteEntity(0f, 0f);
                RayGrazeSensor.label = "manual";
                RayGrazeSensor.vars = new float[2];
                float ray_scale = 0.8f;
                // The radius works out to int(12 * 2.5 * 0.8) = 24, with both offsets at -24.
                RayGrazeSensor.mask = new Circle((int)(12f * (Bullet.gr * ray_scale)), -(int)(12f * (Bullet.gr * ray_scale)), -(int)(12f * (Bullet.gr * ray_scale)));
                // Before each update the sensor moves to the point stored in vars, which the beam
                // branches of RunScript fill from their hit test.
                RayGrazeSensor.PreUpdateScript = delegate (Entity E)
                {
                    LiteEntity item = (E as LiteEntity);
                    item.x = item.vars[0];
                    item.y = item.vars[1];
                };

                RayGrazeSensor.debugDraw = false;
                // Answers for a given beam: true only when the sensor touches the player and
                // collide for bullet hazards at the same spot, given that beam, returns non-null.
                RayGrazeSensor.Proxy = delegate (object o)
                {
                    LiteEntity ray_sensor = RayGrazeSensor;
                    return ray_sensor.touch(CollideType.player, ray_sensor.x, ray_sensor.y) &&
                        ray_sensor.collide(CollideType.bullethazard, ray_sensor.x, ray_sensor.y, (o as Entity)) != null;
                };
                RayGrazeSensor.Persistent = true;
            }
            // The sensor is re-added whenever it is not in the current scene, so after a scene
            // change beams test against a sensor in their own world.
            if (RayGrazeSensor != null && RayGrazeSensor.world != Game1.scene)
                FP.world.add(RayGrazeSensor);
            if (handle != null)
            {
                // handle_origin copies the sprite's origin; AntiField offsets its orbit sprites by
                // the parent's handle_origin.
                handle_origin = handle.origin;

                if (handle == laser)
                    handle.center00();
            }
            // Writes the time spent in parseType to the console on every call.
            Console.WriteLine("C {0}", sw.Elapsed);
        }

        /// <summary>
        /// Per-frame script driver with the Action signature (void, one Bullet). Velocity comes
        /// from angle and radius before the script runs, so any angle or speed change the script
        /// makes takes effect on the next call. Then the kind-specific branch builds masks, tests
        /// grazes and animates, and last of all off-screen bullets are taken out of the world.
        /// </summary>
        private static void RunScript(Bullet bu)
        {
            bu.debugDraw = false;
            // Horizontal ambient drift, scaled by dtfix like the velocity below.
            bu.x += Bullet.ambientspeed * Game1.dtfix;
            if (bu.btype != 3 && bu.btype != Bullet.intmax)
            {
                // Angles are degrees counter-clockwise on screen; the negated degree-to-radian
                // factor flips Y because screen Y grows downward. Example: angle 90, radius 3 and
                // dtfix 1 give spd (0, -3), straight up. Beams (3 and 10) skip this and stay where
                // they are.
                bu.spd.X = (float)Math.Cos(bu.angle * -0.017453292f) * bu.radius * Game1.dtfix;
                bu.spd.Y = (float)Math.Sin(bu.angle * -0.017453292f) * bu.radius * Game1.dtfix;
            }

            // Every kind except 0, 15, 5 and 12 becomes a collidable bullet hazard again on each
            // frame; the branches below may still change type afterwards.
            if (bu.btype != 0 && bu.btype != 15 && bu.btype != 5 && bu.btype != 12)
            {
                bu.type = CollideType.bullethazard;
                bu.collidable = true;
            }

            // Runs instructions until one yields by clearing parsing (WAIT, ARG__WAIT, HALT,
            // EXIT), the line index passes the end of block, or canmove is cleared.
            bu.parsing = true;

            while (bu.parsing && bu.line < bu.block.Length && bu.canmove == true)
                bu.parse(ref bu.block, ref bu.line);

            // Kind 15 also runs the field behaviour on each frame.
            if (bu.btype == 15)
                AntiField(bu);

            Animation slashy = FX.SlashAnim;
            bool pulse = false;
            switch ((BulletTypes)bu.btype)
            {
                #region bullet types

                // Field bullets stand still as shields, with no sprite and a circle mask that
                // follows radius on every frame.
                case BulletTypes.@field:
                    {
                        bu.spd = Vector2.Zero;
                        bu.type = CollideType.shield;
                        bu.handle = null;
                        if (bu.mask == null)
                        {
                            bu.mask = new Circle((int)bu.radius, 0, 0);
                        }
                        else
                        {
                            ((bu.mask as Circle)).radius = (int)bu.radius;
                        }
                    }
                    break;
                // Kind with no collision and no sprite.
                case BulletTypes.none:
                    {
                        if (!(bu.type == CollideType.none))
                            bu.type = CollideType.none;
                        bu.handle = null;
                    }
                    break;

                // Invisible bullet that moves through step against the level; touching a wall on
                // either axis destroys it. The setup runs once, on the first frame its type is not
                // yet reactor.
                case BulletTypes.nonesolid:
                    {
                        if (!(bu.type == CollideType.reactor))
                        {
                            bu._step = CollideType.level;
                            bu.type = CollideType.reactor;
                            bu.horizontalCollide = bu.verticalCollide = delegate ()
                            {
                                bu.destroy();
                            };
                        }
                        if (bu.mask == null)
                            bu.mask = new Circle(2, -2, -2);
                        bu.handle = null;
                    }
                    break;
                // Beam that grows from a thin line, stays in place and is cut short by rift
                // entities.
                case BulletTypes.Ray:
                    {
                        // Hit-shape thickness is 0.6 times radius, never negative; for example
                        // radius 20 gives 12.
                        float ray_cosmetic_offset = Math.Max(0f, (bu.radius * 0.6f));
                        // While still growing, the ray deals no damage.
                        if (bu.easet < 1)
                        {
                            
                            bu.type = CollideType.none;
                        }
                        // The test point is what FP.anchorTo gives for the player position, the
                        // beam origin and the current beam length; the shared sensor is moved
                        // there.
                        Vector2 hit_detect_point = FP.anchorTo(Scene.player.Position, bu.Position, bu.handle_scaleX);

                        RayGrazeSensor.vars[0] = hit_detect_point.X;
                        RayGrazeSensor.vars[1] = hit_detect_point.Y;

                        // The sensor's Proxy decides whether the player grazes this particular
                        // beam.
                        bool hit = (bool)RayGrazeSensor.Proxy(bu);

                        // A graze counts only while the player touches the beam, is not evading
                        // unless the evade succeeded, and is not hurt. Graze points come on every
                        // 5th scene frame, while GRAZEDODGE rises on every frame of a successful
                        // evade.
                        if ((hit) && (!Scene.player.evading || Player.didEvade) && Scene.player.hurt == 0f)
                        {
                            if (Scene.t % 5 == 0)
                            {
                                // The slash effect goes halfway between the hit point and a point
                                // pushed out from the beam origin along the beam angle.
                                float ray_cos_angle = bu.handle_angle;
                                Vector2 ray_offset_pos = new Vector2(bu.x
                                    + (float)Math.Cos(ray_cos_angle) * Math.Abs(hit_detect_point.X - bu.x),
                                    bu.y + (float)Math.Sin(ray_cos_angle) * Math.Abs(hit_detect_point.Y - bu.y));
                                Global.AddGraze(1);
                                Scene.Emit.play(FX.Slash, new float[] { (ray_offset_pos.X + hit_detect_point.X) / 2f, (ray_offset_pos.Y + hit_detect_point.Y) / 2f }, slashy);
                            }
                            if (Player.didEvade) ++Global.GRAZEDODGE;
                        }

                        // The polygon is built once, on the first frame at full growth. It is 350
                        // long with the computed thickness and turned to the beam angle, and its
                        // far corners (points 1 and 2) are then set 320 out along the angle.
                        if (bu.mask == null && bu.easet == 1)
                        {
                            bu.mask = Polygon.Square(350, ray_cosmetic_offset, 0f, -(ray_cosmetic_offset / 2));
                            Polygon m = (bu.mask as Polygon);
                            m.angle = bu.handle_angle * -57.29578f;
                            bu.handle_scaleX = 350f;
                            m.points[1] = m.points[0] + new Vector2((float)Math.Cos(bu.handle_angle) * (350f - 30f), (float)Math.Sin(bu.handle_angle) * (350f - 30f));
                            m.points[2] = m.points[3] + new Vector2((float)Math.Cos(bu.handle_angle) * (350f - 30f), (float)Math.Sin(bu.handle_angle) * (350f - 30f));
                        }

                        Polygon p = bu.mask as Polygon;
                        bu.handle_scaleX = 350f;
                        if (bu.mask != null)
                        {
                            // Distances to every overlapping rift, cut to int and sorted so the
                            // nearest comes first. That distance becomes the drawn length, and the
                            // hit edge reaches 32 past it. Example: rifts at 120 and 200 give a
                            // drawn length of 120 and a hit edge at 152.
                            List<int> distances = (from e in bu.collideList(CollideType.rift, bu.x, bu.y)
                                                   select (int)FP.distance(e.x, e.y, bu.x, bu.y)).ToList();
                            distances.Sort();
                            if (distances.Count > 0)
                            {
                                bu.handle_scaleX = distances.First();
                                int extra = 32;
                                p.points[1] = p.points[0] + new Vector2((float)Math.Cos(bu.handle_angle) * (bu.handle_scaleX + extra), (float)Math.Sin(bu.handle_angle) * (bu.handle_scaleX + extra));
                                p.points[2] = p.points[3] + new Vector2((float)Math.Cos(bu.handle_angle) * (bu.handle_scaleX + extra), (float)Math.Sin(bu.handle_angle) * (bu.handle_scaleX + extra));
                                // Each frame a rift blocks the ray adds 0.015 to Global.Absorbed.
                                Global.Absorbed += 0.015f;
                            }
                            else
                            {
                                bu.handle_scaleX = 350f;
                                p.points[1] = p.points[0] + new Vector2((float)Math.Cos(bu.handle_angle) * (350f - 30f), (float)Math.Sin(bu.handle_angle) * (350f - 30f));
                                p.points[2] = p.points[3] + new Vector2((float)Math.Cos(bu.handle_angle) * (350f - 30f), (float)Math.Sin(bu.handle_angle) * (350f - 30f));
                            }
                            bu.type = (bu.handle_scaleY >= 0.5f) && (bu.t > 1) ? CollideType.bullethazard : 0;
                            p.angle = bu.handle_angle * -57.29578f;
                        }

                        // Wraps the angle into 0..360, negatives included: -30 gives -30 % 360 =
                        // -30, then +360 = 330, and 330 % 360 = 330.
                        bu.angle = ((bu.angle + 0.00001f) % 360 + 360) % 360;
                        bu.handle_shader = (Scene.t % 4 == 0) ? Enemy.flash : null;

                        // The final type for the frame: a hazard only once growth is complete and
                        // radius is at least 16.
                        bu.type = (bu.easet >= 1) && (bu.radius >= 16f) ? CollideType.bullethazard : 0;

                        if (!bu.remove)
                        {

                            // easet climbs by elapsed time times (HP - 1), and only once radius is
                            // at least 16; the slash sound plays once per bullet. Thickness is 0.1
                            // + radius / 16 scaled by the bounce easing, so radius 32 at easet 1
                            // gives 2.1.
                            if (bu.easet < 1)
                            {
                                if (bu.radius >= 16)
                                {
                                    bu.easet += (World.Elapsed) * (bu.HP - 1f);
                                    if (!bu.growsound)
                                    {
                                        bu.growsound = true;
                                        Sound.slash.Play();
                                    }
                                }
                            }
                            else
                            {
                                bu.easet = 1;
                            }
                            bu.handle_scaleY = 0.1f + ((bu.radius / 16f) * Easing.bounceInOut(bu.easet));
                        }


                        // The drawn angle is kept in radians with the flipped screen Y, the same
                        // convention as the velocity.
                        bu.handle_angle = bu.angle * -0.017453292f;
                        bu.spd.X = 0;
                        bu.spd.Y = 0;
                    }
                    break;

                // Beam 420 long that extends over time, is cut short by rifts, and slides its near
                // edge during removal.
                case BulletTypes.Beam:
                    {

                        if (bu.mask == null)
                        {
                            // The polygon is made once, 420 by 16, and turned to the beam angle.
                            bu.mask = Polygon.Square(420, 16f, 0f, -8f, new Vector2(0f, 0f));
                            (bu.mask as Polygon).angle = bu.handle_angle * -57.29578f;
                        }

                        Vector2 hit_detect_point = FP.anchorTo(Scene.player.Position, bu.Position, bu.handle_scaleX);

                        RayGrazeSensor.vars[0] = hit_detect_point.X;
                        RayGrazeSensor.vars[1] = hit_detect_point.Y;

                        bool hit = (bool)RayGrazeSensor.Proxy(bu);

                        if ((hit) && (!Scene.player.evading || Player.didEvade) && Scene.player.hurt == 0f)
                        {
                            if (Scene.t % 5 == 0)
                            {
                                float ray_cos_angle = bu.handle_angle;
                                Vector2 ray_offset_pos = new Vector2(bu.x
                                    + (float)Math.Cos(ray_cos_angle) * Math.Abs(hit_detect_point.X - bu.x),
                                    bu.y + (float)Math.Sin(ray_cos_angle) * Math.Abs(hit_detect_point.Y - bu.y));
                                Global.AddGraze(1);
                                Scene.Emit.play(FX.Slash, new float[] { (ray_offset_pos.X + hit_detect_point.X) / 2f, (ray_offset_pos.Y + hit_detect_point.Y) / 2f }, slashy);
                            }
                            if (Player.didEvade) ++Global.GRAZEDODGE;
                        }
                        // Hazard only once the drawn thickness reaches 0.5.
                        bu.type = bu.handle_scaleY >= 0.5f ? CollideType.bullethazard : 0;
                        Polygon p = bu.mask as Polygon;
                        List<int> distances = (from e in bu.collideList(CollideType.rift, bu.x, bu.y)
                                               select (int)FP.distance(e.x, e.y, bu.x, bu.y)).ToList();
                        if (bu.mask != null)
                        {
                            distances.Sort();
                            if (distances.Count > 0)
                            {
                                // Length eases toward the nearest rift by easet; for example a
                                // rift at 200 with easet 0.5 gives 100, and the hit edge reaches
                                // 32 beyond that.
                                bu.handle_scaleX = FP.lerp(0, distances.First(), bu.easet);
                                Global.Absorbed += 0.01f;
                                int extra = 32;
                                p.points[1] = p.points[0] + new Vector2((float)Math.Cos(bu.handle_angle) * (bu.handle_scaleX + extra), (float)Math.Sin(bu.handle_angle) * (bu.handle_scaleX + extra));
                                p.points[2] = p.points[3] + new Vector2((float)Math.Cos(bu.handle_angle) * (bu.handle_scaleX + extra), (float)Math.Sin(bu.handle_angle) * (bu.handle_scaleX + extra));
                            }
                            else
                            {
                                // With no rift in the way, the shader switches between the flash
                                // and the angular ripple on a 3-frame cycle.
                                bu.handle_shader = (Scene.t % 3 == 0) ? Enemy.flash : Global.AngRipple;
                                if (bu.remove)
                                {
                                    // On the first removal frame the near corners are saved:
                                    // HOLDER.X/Y take corner 0 and HOLDER.W/Z take corner 3's X/Y.
                                    // The zero check stops later frames from overwriting the saved
                                    // values.
                                    if (bu.HOLDER == Vector4.Zero)
                                    {
                                        bu.HOLDER.X = p.points[0].X;
                                        bu.HOLDER.Y = p.points[0].Y;
                                        bu.HOLDER.W = p.points[3].X;
                                        bu.HOLDER.Z = p.points[3].Y;
                                    }
                                    // The near corners are set to FP.lerp between the saved points
                                    // and the far corners by quadOut(easet), and destroy lowers
                                    // easet on each tick.
                                    p.points[0] = FP.lerp(new Vector2(bu.HOLDER.X, bu.HOLDER.Y), p.points[1], Easing.quadOut(bu.easet));
                                    p.points[3] = FP.lerp(new Vector2(bu.HOLDER.W, bu.HOLDER.Z), p.points[2], Easing.quadOut(bu.easet));
                                }
                                else
                                {
                                    // Length grows with quadOut(easet + 0.1), floored, out to 420;
                                    // the far corners follow it exactly, with no extra margin.
                                    bu.handle_scaleX = (float)Math.Floor(FP.lerp(0, 420, Easing.quadOut(bu.easet + 0.1f)));
                                    p.points[1] = p.points[0] + new Vector2((float)Math.Cos(bu.handle_angle) * (bu.handle_scaleX), (float)Math.Sin(bu.handle_angle) * (bu.handle_scaleX));
                                    p.points[2] = p.points[3] + new Vector2((float)Math.Cos(bu.handle_angle) * (bu.handle_scaleX), (float)Math.Sin(bu.handle_angle) * (bu.handle_scaleX));
                                }
                            }
                            p.angle = bu.handle_angle * -57.29578f;
                        }
                        bu.angle = ((bu.angle + 0.0001f) % 360 + 360) % 360;
                        if (!bu.remove)
                        {
                            // easet rises by elapsed time times HP once radius is at least 8;
                            // thickness stays at 0.1 + radius / 16, with no easing.
                            if (bu.easet < 1)
                            {
                                if (bu.radius >= 8f)
                                {
                                    bu.easet += (World.Elapsed) * (bu.HP);
                                    if (!bu.growsound)
                                    {
                                        bu.growsound = true;
                                        Sound.slash.Play();
                                    }
                                }
                            }
                            else
                            {
                                bu.easet = 1;
                            }
                            bu.handle_scaleY = 0.1f + ((bu.radius / 16f) * 1f);
                        }

                        bu.handle_angle = bu.angle * -0.017453292f;
                        bu.spd.X = 0f;
                        bu.spd.Y = 0f;
                    }
                    break;

                // Cosmetic only: it never collides, its size base is drawn once, and a fresh
                // random amount is added on every frame so it flickers.
                case BulletTypes.Sparkle:
                    bu.collidable = false;
                    if (bu.scaleoffset == -1)
                    {
                        bu.scaleoffset = FP.rand(25u);
                        bu.type = CollideType.none;
                    }
                    bu.handle_scale = ((50 - bu.scaleoffset + FP.rand(25u)) * 0.01f);
                    break;
                // Spinning blade that bounces off level walls, losing HP on each bounce.
                case BulletTypes.Blade:
                    if (FP.world.TICK)
                    {
                        // Spin advances only on tick frames, 7 units of handle_angle each time.
                        bu.handle_angle += 7f;

                    }

                    if (bu.collide(CollideType.level, bu.x + FP.sign(bu.spd.X), bu.y) != null)
                    {

                    }
                    if (bu.collide(CollideType.level, bu.x, bu.y + FP.sign(bu.spd.Y) * 2) != null)
                    {

                    }

                    // % binds tighter than +, so index % 3 shifts when the slash effect plays;
                    // index 4 gives an offset of 1, so the slash plays when t + 1 is a multiple of
                    // 30.
                    if ((bu.t + bu.index % 3) % 30 == 0)
                    {
                        Scene.Emit.play(FX.Slash, new float[] { bu.x + FP.randrange(16), bu.y + FP.randrange(16) }, slashy);

                    }

                    // Built once: a 16 circle and level stepping, with bounce callbacks that step
                    // calls through horizontal and vertical.
                    if (bu.mask == null)
                    {
                        bu.mask = new Circle(16, -16, -16);
                        bu._step = CollideType.level;
                        // A bounce flips the blocked velocity part, sets angle from the new
                        // velocity, costs 1 HP and starts a 3-update cooldown, so one wall contact
                        // is not counted several times. With 9 HP a blade lasts nine bounces
                        // before update destroys it.
                        bu.horizontalCollide = delegate ()
                        {
                            if (bu.bounced <= 0)
                            {
                                bu.spd.X *= -1;
                                bu.angle = FP.angle(0, 0, bu.spd.X, bu.spd.Y);
                                bu.HP -= 1;
                                bu.bounced = 3;
                            }


                        };
                        bu.verticalCollide = delegate ()
                        {
                            if (bu.bounced <= 0)
                            {
                                bu.spd.Y *= -1;
                                bu.angle = FP.angle(0, 0, bu.spd.X, bu.spd.Y);
                                bu.HP -= 1;
                                bu.bounced = 3;
                            }
                        };


                    }
                    // Graze circle is 16 * 2.5 = 40, shared by all blades.
                    if (bladeGrazeMask == null) bladeGrazeMask = new Circle((int)(16 * gr), (int)(-16 * gr), (int)(-16 * gr));

                    bu.Grazeholder = bu.mask;
                    bu.mask = bladeGrazeMask;
                    if (bu.touch(CollideType.player, bu.x, bu.y) && (!Scene.player.evading || Player.didEvade) && Scene.player.hurt == 0f)
                    {
                        if (Scene.t % 5 == 0)
                        {
                            Scene.Emit.play(FX.Slash, new float[] { (bu.x + Scene.player.x) / 2f, (bu.y + Scene.player.y) / 2f }, slashy);
                            Global.AddGraze(1);
                        }
                        if (Player.didEvade) ++Global.GRAZEDODGE;
                    }
                    bu.mask = bu.Grazeholder;


                    break;

                // Ring bullets: a small polygon turned with their angle, and a graze square 40 on
                // a side.
                case BulletTypes.Ring:
                    if (bu.mask == null)
                    {

                        bu.mask = Polygon.Square(8, 16, -4, -8);
                    }
                    if (ringGrazeMask == null) ringGrazeMask = Polygon.Square((int)(16 * gr), (int)(16 * gr), (int)(-8 * gr),(int)(-8 * gr));
                    // The sprite faces along the velocity, turned 90 degrees, then is converted to
                    // radians.
                    bu.handle_angle = (FP.angle(0, 0, bu.spd.X, bu.spd.Y) + 90) * -0.017453292f;
                    // X scale swings between 0.6 and 1.0 as sin(t * 0.25) runs from -1 to 1.
                    bu.handle_scaleX = 0.8f + ((float)Math.Sin(bu.t * 0.25f) * 0.2f);
                    (bu.mask as Polygon).angle = bu.angle;
                    bu.Grazeholder = bu.mask;
                    bu.mask = ringGrazeMask;
                    (ringGrazeMask as Polygon).angle = bu.angle;

                    if (bu.touch(CollideType.player, bu.x, bu.y) && (!Scene.player.evading || Player.didEvade) && Scene.player.hurt == 0f)
                    {
                        if (Scene.t % 5 == 0)
                        {
                            Scene.Emit.play(FX.Slash, new float[] { (bu.x + Scene.player.x) / 2f, (bu.y + Scene.player.y) / 2f }, slashy);
                            Global.AddGraze(1);
                        }
                        if (Player.didEvade) ++Global.GRAZEDODGE;
                    }
                    bu.mask = bu.Grazeholder;

                    break;


                // Bit bullets: an 8 circle, a flashing shader for kind 6, and a smoke puff every 8
                // scene frames.
                case BulletTypes.Bit:
                    {
                        if (bu.mask == null)
                            bu.mask = new Circle(8, -8, -8);
                        if (bu.btype == 6)
                            bu.handle_shader = (Scene.t % 4 == 0) ? Enemy.flash : null;
                        if (Scene.t % 8 == 0)
                            Scene.BackEmit.play(FX.Smoke, new float[] { bu.x, bu.y, 0, 0 }, FX.SmokeAnim);
                    }
                    break;

                // Orb, Pulse and Heart only set the flag; the shared pulse block after the switch
                // handles masks, grazes and smoke.
                case BulletTypes.Orb:
                    pulse = true;
                    break;

                case BulletTypes.Pulse:
                    pulse = true;
                    break;


                case BulletTypes.Heart:
                    // Width swings between 0.5 and 1.0; after being hit by a shield, delayspeed is
                    // set to 45.
                    bu.handle_scaleX = 0.75f + (float)Math.Cos(bu.t * 0.5f) * 0.25f;
                    if (bu.IsHit)
                        bu.delayspeed = 45;
                    pulse = true;
                    break;


                // Knives: cancel player evasion on contact, award grazes and turn their sprite
                // toward the direction of travel.
                case BulletTypes.Knife:
                    {
                        if (bu.mask == null)
                            bu.mask = Polygon.Square(20, 6, -6, -3);
                        if (knifeGrazeMask == null)
                            knifeGrazeMask = Polygon.Square((int)(20 * Bullet.gr), (int)(20 * Bullet.gr), (int)(-10 * Bullet.gr), (int)(-10 * Bullet.gr));
                        // Touching a knife clears every evade state at once, so evading gives no
                        // protection against it.
                        if (bu.touch(CollideType.player, bu.x, bu.y))
                        {
                            Scene.player.evadeblink = 0;
                            Scene.player.evadeDelay = 0;
                            Scene.player.evading = false;
                            Scene.player.canevade = 0;
                            Player.didEvade = false;
                        }
                        bu.Grazeholder = bu.mask;
                        bu.mask = Bullet.knifeGrazeMask;
                        (Bullet.knifeGrazeMask as Polygon).angle = bu.handle_angle * -57.29578f;
                        if (bu.touch(CollideType.player, bu.x, bu.y) && (!Scene.player.evading || Player.didEvade) && Scene.player.hurt == 0f)
                        {
                            if (Scene.t % 5 == 0)
                            {
                                Scene.Emit.play(FX.Slash, new float[] { (bu.x + Scene.player.x) / 2f, (bu.y + Scene.player.y) / 2f }, slashy);
                                Global.AddGraze(1);
                            }
                            // With the real mask back in place, the player checks the spot one
                            // step ahead along its X speed. A successful evade counts as a graze
                            // dodge unless the hazard found there is another knife (kind 13).
                            Player p = Scene.player;
                            bu.mask = bu.Grazeholder;
                            Entity mhm = Scene.player.collide(CollideType.bullethazard, p.x + p.spd.X, p.y);
                            if (Player.didEvade && (mhm == null || (mhm != null && mhm is Bullet && (mhm as Bullet).btype != 13))) ++Global.GRAZEDODGE;
                        }
                        bu.mask = bu.Grazeholder;
                        (bu.mask as Polygon).angle = bu.handle_angle * -57.29578f;
                        // Each frame the facing moves halfway from the current angle toward the
                        // velocity direction, worked in degrees and then turned back into radians.
                        bu.handle_angle = FP.LerpAngle(bu.handle_angle * -57.29578f,
                            FP.angle(0, 0, bu.spd.X, bu.spd.Y), 0.5f) * -0.017453292f;
                        if (bu.btype == 6)
                            bu.handle_shader = (Scene.t % 4 == 0) ? Enemy.flash : null;
                        if (bu.collide(CollideType.level, bu.x, bu.y) != null)
                            bu.destroy();
                        // Hidden on the spawn frame (t = 0) and shown from the first tick on.
                        bu.visible = (bu.handle_visible = bu.t >= 1);
                    }
                    break;

                // Flame bullets: a narrow polygon, grazes, flicker and smoke, and destruction on
                // any solid contact.
                case BulletTypes.Flame:
                    {


                        if (bu.mask == null)
                        {
                            bu.mask = Polygon.Square(6, 20, -3, -10);
                        }
                        if (flameGrazeMask == null) flameGrazeMask = Polygon.Square((int)(20 * gr), (int)(20 * gr), (int)(-10 * gr), (int)(-10 * gr));
                        bu.Grazeholder = bu.mask;
                        bu.mask = flameGrazeMask;
                        (flameGrazeMask as Polygon).angle = bu.handle_angle * -57.29578f;
                        if (bu.touch(CollideType.player, bu.x, bu.y) && (!Scene.player.evading || Player.didEvade) && Scene.player.hurt == 0f)
                        {
                            if (Scene.t % 5 == 0)
                            {
                                Scene.Emit.play(FX.Slash, new float[] { (bu.x + Scene.player.x) / 2f, (bu.y + Scene.player.y) / 2f }, slashy);
                                Global.AddGraze(1);
                            }
                            if (Player.didEvade) ++Global.GRAZEDODGE;
                        }
                        bu.mask = bu.Grazeholder;
                        (bu.mask as Polygon).angle = bu.handle_angle * -57.29578f;
                        bu.handle_shader = (Scene.t % 5 == 0) ? Enemy.flash : null;
                        // Height eases 10% per frame toward 1 + radius * 0.1; radius 10 tends
                        // toward 2.
                        bu.handle_scaleY = FP.lerp(bu.handle_scaleY, 1 + bu.radius * 0.1f, 0.1f);
                        bu.handle_scaleX = 0.9f + ((float)Math.Cos(bu.t * 0.25f) * 0.1f);
                        // Moves the sprite's pivot down so it stretches out from one end.
                        bu.handle_origin.Y = 24;
                        bu.handle_angle = (FP.angle(0, 0, bu.spd.X, bu.spd.Y) + 90) * -0.017453292f;
                        bu.handle_scale = 0.9f + (FP.rand(10) * 0.01f);
                        if (Scene.t % 8 == 0)
                        {
                            Scene.BackEmit.play(FX.Smoke, new float[] { bu.x + FP.randrange(8u), bu.y + FP.randrange(8u), 0, 0 }, FX.SmokeMediumAnim);
                        }

                        // Touching the level, the player or a rift ends it, and destroy then runs
                        // the kind 8 blast.
                        if (bu.collide(CollideType.level | CollideType.player | CollideType.rift, bu.x, bu.y) != null)
                        {

                            bu.destroy();
                        }
                    }
                    break;


                // Ember bullets: an 8 circle, a flicker that hides them every 3rd frame, and a
                // random facing and size base chosen once.
                case BulletTypes.Ember:
                    if (bu.mask == null)
                        bu.mask = new Circle(8, -8, -8);
                    if (emberGrazeMask == null)
                        emberGrazeMask = new Circle((int)(8 * Bullet.gr), (int)(-8 * Bullet.gr), (int)(-8 * Bullet.gr));
                    bu.visible = !(Scene.t % 3 == 0);
                    if (bu.scaleoffset == -1)
                    {
                        bu.scaleoffset = FP.rand(10u);
                        bu.type = CollideType.bullethazard;
                        bu.handle_angle = FP.rand(360u);
                    }
                    bu.handle_scale = ((30 - bu.scaleoffset + FP.rand(10u)) * 0.01f);
                    break;
                #endregion
            }
            // Shared handling for Orb, Pulse and Heart: the hit mask, graze, facing, flashing,
            // wall death and smoke.
            if (pulse)
            {
                if (bu.mask == null)
                {
                    // Kind 16 gets a square 37.5 on a side to match its 2.5-times sprite; the rest
                    // get a 20 by 6 bar.
                    if (bu.btype == 16)
                    {
                        float scale = 2.5f;
                        bu.mask = Polygon.Square(15 * scale, 15 * scale, -7.5f * scale, -7.5f * scale);
                    }
                    else
                        bu.mask = Polygon.Square(20, 6, -10, -3);
                }
                // Graze square is 50 on a side with -25 offsets (20 and -10 times 2.5).
                if (pulseGrazeMask == null)
                    pulseGrazeMask = Polygon.Square((int)(20 * Bullet.gr), (int)(20 * Bullet.gr), (int)(-10 * Bullet.gr), (int)(-10 * Bullet.gr));
                bu.Grazeholder = bu.mask;
                bu.mask = Bullet.pulseGrazeMask;
                (Bullet.pulseGrazeMask as Polygon).angle = bu.handle_angle * -57.29578f + 90;
                if (bu.touch(CollideType.player, bu.x, bu.y) && (!Scene.player.evading || Player.didEvade) && Scene.player.hurt == 0f)
                {
                    if (Scene.t % 5 == 0)
                    {
                        Scene.Emit.play(FX.Slash, new float[] { (bu.x + Scene.player.x) / 2f, (bu.y + Scene.player.y) / 2f }, slashy);
                        Global.AddGraze(1);
                    }
                    if (Player.didEvade)
                        ++Global.GRAZEDODGE;
                }
                bu.mask = bu.Grazeholder;
                (bu.mask as Polygon).angle = bu.handle_angle * -57.29578f + 90;
                bu.handle_angle = (FP.angle(0, 0, bu.spd.X, bu.spd.Y) + 90) * -0.017453292f;
                if (bu.btype == 6)
                    bu.handle_shader = (Scene.t % 4 == 0) ? Enemy.flash : null;

                // Kinds 6, 8 and 16 die on touching the level.
                if ((bu.btype == 6 || bu.btype == 8 || bu.btype == 16) && bu.collide(CollideType.level, bu.x, bu.y) != null)
                    bu.destroy();

                // A smoke trail every 10 bullet ticks, skipped while paused and for kinds 7 and
                // 13.
                if (bu.t % 10 == 0 && !Scene.PAUSE && bu.btype != 7 && bu.btype != 13)
                    Scene.BackEmit.play(FX.Smoke, new float[] { bu.x, bu.y, 0, 0 }, FX.SmokeAnim);
                
            }

            // Bullets that leave the camera by more than THRESHOLD are removed from the world
            // without going through destroy, so no override, dieFunction, spark or sound runs.
            // Beams are never culled here.
            if (bu.btype != 3 && bu.btype != 10 && !bu.onCamera(THRESHOLD))
            {
                bu.emit = false;
                FP.world.remove(bu);
            }
        }

        /// <summary>
        /// Horizontal drift that RunScript adds to each bullet on every frame, scaled by dtfix.
        /// </summary>
        public static float ambientspeed = 0;
        public static float ambientspeedy = 0;
        /// <summary>
        /// Graze scale: every graze mask and the ray sensor are built at 2.5 times the hit size.
        /// </summary>
        private static float gr = 2.5f;
        /// <summary>
        /// Builds an animation-driven bullet with no graphic; drawn 15 layers below zero.
        /// </summary>
        public Bullet(Animation img, float x, float y, Action action)
            : base(x, y)
        {
            layer = -15;
            this.anim = img;
            this.action = action;
            this.debugDraw = false;
        }
        /// <summary>
        /// Builds a bullet around an optional graphic, placed at the spawn point and handed to the
        /// base as its graphic.
        /// </summary>
        public Bullet(float x, float y, Graphic img, Action action)
            : base(x, y)
        {
            layer = -15;
            this.img = img;
            if (img != null)
            {
                img.x = x;
                img.y = y;
                base.graphic = img;
            }
            if (anim != null)
                anim.update();
            this.action = action;
        }

        /// <summary>
        /// Draws anim, then the base graphic, then the shared handle sprite after copying this
        /// bullet's position, angle, shader, visibility and scales onto it. The copying is needed
        /// because the same sprite instance is drawn for many bullets.
        /// </summary>
        public override void render(SpriteBatch spritebatch)
        {
            if (anim != null)
            {
                this.anim.x = this.x;
                this.anim.y = this.y;
                this.anim.render(spritebatch);
            }

            base.render(spritebatch);

            if (handle != null)
            {
                this.handle.x = this.x;
                this.handle.y = this.y;
                this.handle.angle = this.handle_angle;

                this.handle.shader = handle_shader;
                // The ripple shader gets fixed direction and strength and this bullet's t as time;
                // only that shader draws through a render target.
                if (handle.shader == Global.AngRipple)
                {
                    Global.AngRipple.Parameters["dcos"].SetValue(-1f);
                    Global.AngRipple.Parameters["dsin"].SetValue(-0.5f);
                    Global.AngRipple.Parameters["rippleamount"].SetValue(0.025f);
                    Global.AngRipple.Parameters["time"].SetValue(t);
                    handle.UseTarget = true;
                }
                else
                {
                    handle.UseTarget = false;
                }

                this.handle.visible = handle_visible;
                this.handle.scaleX = handle_scaleX;
                this.handle.scaleY = handle_scaleY;
                this.handle.scale = handle_scale;
                if (this.handle.visible)
                    this.handle.render(spritebatch);
                {
                    // Beam caps: one at the origin and one at the far end, handle_scaleX along the
                    // angle. Example: angle 0 and length 100 put the second cap at (x + 100, y).
                    if (btype == 10 || btype == 3)
                    {
                        laserEnd.x = this.x;
                        laserEnd.y = this.y;
                        laserEnd.scale = handle_scaleY * 0.95f + FP.choose(0.1f, 0.25f, 0.05f);
                        laserEnd.shader = ((Scene.t + index) % 3 == 0) ? Enemy.flash : null;
                        laserEnd.render(spritebatch);
                        laserEnd.x = x + (float)Math.Cos(angle * -0.017453292f) * handle_scaleX;
                        laserEnd.y = y + (float)Math.Sin(angle * -0.017453292f) * handle_scaleX;
                        laserEnd.scale = handle_scaleY * 0.75f + FP.choose(0.1f, 0.05f);
                        laserEnd.render(spritebatch);
                    }
                    // Kinds 6, 2 and 4 leave an afterimage on every 3rd scene frame while within 8
                    // of the camera and not paused.
                    if (btype == 6 || btype == 2 || btype == 4)
                    {
                        if (Scene.t % 3 == 0)
                        {
                            if(onCamera(8))
                                if(!Scene.PAUSE)
                                Scene.BackAfterimages.Add(handle, 0.15f);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Returns (from - to) * step + to, so step 0 gives to and step 1 gives from; from 10, to
        /// 20 and step 0.25 give 17.5.
        /// </summary>
        private static float anglerp(float from, float to, float step)
        {
            return (from - to) * step + to;
        }

        /// <summary>
        /// If this holds a TrailGraphicEntity, update flags it for removal when the bullet dies.
        /// </summary>
        public object child = null;
        public TrailGraphicEntity trailhandle = null;
        /// <summary>
        /// parentn is the spawner's n, copied by SPAWNB and exposed to scripts as parent_n.
        /// </summary>
        public float HP = 1, BASEHP = 1, parentn = 0;
        /// <summary>
        /// When true, destroy plays a spark and a death sound; off-screen culling and beam retracts
        /// clear it.
        /// </summary>
        public bool emit = true;
        /// <summary>
        /// Off-camera margin used when culling bullets in RunScript.
        /// </summary>
        public static int THRESHOLD = 48;
        public string Script = "default";
        /// <summary>
        /// Index of the next script instruction; parse moves it forward, jumps it back or holds it
        /// in place.
        /// </summary>
        public int line = 0;
        /// <summary>
        /// btype selects the behaviour everywhere; bflags is exposed to scripts as flags.
        /// </summary>
        public int btype = 0, bflags = 0;

        public bool growsound = false;
        /// <summary>
        /// Clearing this stops the parse loops in RunScript and destroy.
        /// </summary>
        public bool canmove = true;
        /// <summary>
        /// easet is the 0..1 growth of a beam, which destroy winds back to 0 before the beam is
        /// released.
        /// </summary>
        public float easet = 0, deatht = 0;
        public int scaleoffset = -1;
        /// <summary>
        /// Updates left before a blade may bounce again; update counts it down.
        /// </summary>
        private float bounced = 0;
        public Vector4 HOLDER = Vector4.Zero;
        /// <summary>
        /// Drawing values owned by this bullet and copied onto the shared handle sprite in render.
        /// </summary>
        private float handle_angle = 0f;
        private float handle_scale = 1;
        private float handle_scaleX = 1;
        private float handle_scaleY = 1;
        private bool handle_visible = true;
        private Effect handle_shader = null;
        /// <summary>
        /// Set to 45 when a heart is hit by a shield.
        /// </summary>
        public int delayspeed = 0;
        /// <summary>
        /// Bullet age in ticks; rises only on tick frames in update.
        /// </summary>
        public float t = 0;
        public bool shootable = false;
        /// <summary>
        /// Set when a shield or attack exchange happened this frame; update clears it at the start
        /// of each collision pass.
        /// </summary>
        public bool IsHit = false;
        /// <summary>
        /// Beams clear this while retracting so destroy returns before base.destroy.
        /// </summary>
        private bool candestroy = true;

        private Bullet @_field = null;
        /// <summary>
        /// Per-frame step. It saves the previous position, runs the action, destroys the bullet
        /// when removed or out of HP, resolves shield and attack hits, moves the bullet, keeps its
        /// field in place and advances the tick counters.
        /// </summary>
        public override void update()
        {
            previous = Position;
            if (bounced > 0)
                bounced--;

            angle_t %= 360;
            // Vertical ambient drift, with no dtfix scaling.
            y += Global.AmbientSpeedY;

            // Keeps the optional graphic at the bullet's position.
            Graphic img_ = (Graphic)img;
            if (img != null)
            {
                img_.x = this.x;
                img_.y = this.y;
                img = img_;
            }
            if (this != null && action != null && (!remove || (remove && (this.btype == Bullet.intmax || this.btype == 3))))
                action(this);
            // Death path: a trail child is flagged for removal before destroy. For beams destroy
            // may return early, so this repeats on each frame until the retract ends.
            if (remove || HP <= 0)
            {
                if (this.child != null && this.child is Entity)
                {
                    Entity child = (Entity)(this.child);
                    if (typeof(TrailGraphicEntity) == child.GetType())
                    {
                        TrailGraphicEntity traila = (TrailGraphicEntity)(Entity)child;
                        traila.remove = true;
                    }
                }


                destroy();
            }

            // The first attack or rift and the first shield overlapping the bullet this frame,
            // kept only if they are Bullets.
            Bullet CollidedBullet = collide(CollideType.attack | CollideType.rift, x, y) as Bullet;
            Bullet CollidedShieldBullet = collide(CollideType.shield, x, y) as Bullet;
            if (IsHit)
                IsHit = false;
            // An attack bullet that meets a shield loses 10 HP, and the shield loses 1; both are
            // marked hit and a plink plays.
            if (CollidedShieldBullet != null && (this.type & CollideType.shield) == 0)
            {
                if (this.type == CollideType.attack && !IsHit)
                {
                    HP -= 10;
                    CollidedShieldBullet.HP--;
                    CollidedShieldBullet.IsHit = true;
                    IsHit = true;
                    Sound.plink.Play();
                }
            }

            // Shootable enemy bullets hit by an attack or rift lose the attacker's DMG, or all
            // their HP while time is slowed, and the attacker loses 1 HP.
            if (shootable && CollidedBullet != null && type != CollideType.attack)
            {
                CollidedBullet.HP--;
                CollidedBullet.IsHit = true;
                if (Global.TimeSlow)
                    HP = 0;
                else
                    HP -= CollidedBullet.DMG;

                IsHit = true;
                // Rifts absorb the bullet outright, except attack beams, adding 0.1 to
                // Global.Absorbed.
                if (CollidedBullet.type == CollideType.rift)
                {
                    if (this.btype != Bullet.intmax)
                    {
                        Global.Absorbed += 0.1f;
                        FP.world.remove(this);
                    }

                }

                // On a kill the bullet stops colliding and dealing damage. Three puffs fly out at
                // 0, 120 and 240 degrees, and the combo grows; for example COMBOTIMER 170 becomes
                // min(200, 180) = 180.
                if (HP <= 0)
                {
                    this.mask = null;
                    this.type = CollideType.none;
                    this.DMG = 0;
                    for (int i = 0; i < 3; i++)
                        Scene.Emit.play(FX.Angular, new float[] { x, y, 1, 120f * i, 60 }, FX.SmokeShortAnim);
                    Global.COMBOTIMER = (int)FP.clamp((Global.COMBOTIMER + 30), 0, 180);
                    Global.COMBO++;
                    destroy();
                }
            }

            if (anim != null)
                anim.update();

            // Bullets with a step type move through step, which can trigger the collide callbacks;
            // the others just add velocity.
            if (_step != CollideType.none)
                step(_step);
            else
            {
                x += spd.X;
                y += spd.Y;
            }

            // The field's start point is kept 16 up and to the left of this bullet.
            if (@field != null)
            {
                @field.startX = this.x - 16;
                @field.startY = this.y - 16;
            }
            if (FP.world.TICK)
            {
                t++;
                angle_t += 1;
            }

            // Counts interrupted down one per update until it reaches 0.
            if (interrupted > 0)
                interrupted--;
        }
        /// <summary>
        /// When a callback is set it replaces the base horizontal handling entirely; blades bounce
        /// and nonesolid bullets die here.
        /// </summary>
        protected override void horizontal()
        {
            if (horizontalCollide != null)
                horizontalCollide();
            else
                base.horizontal();
        }
        protected override void vertical()
        {
            if (verticalCollide != null)
                verticalCollide();
            else
                base.vertical();
        }
        /// <summary>
        /// Makes an invisible shield field with AntiField as its action. radius sets both the
        /// circle mask and the orbit, and angle is used as the orbit sprite count, three per
        /// particle; for example particles 4 gives 12 sprites spaced 30 degrees apart.
        /// </summary>
        public static Bullet MakeField(Vector2 Pos, int radius, float particles)
        {
            return new Bullet(Pos.X, Pos.Y, null, new Action(AntiField)) { radius = radius, angle = (particles * 3), mask = new Circle(radius, 0, 0), layer = -13 };
        }
        /// <summary>
        /// Per-bullet scratch table indexed by [script line, column]; the columns are varstore
        /// (counter or return line), indexstore and donestore (loop phase).
        /// </summary>
        private int[,] storage;
        public int[] instructions;
        public string[] arguments;
        public static Spritemap Invinc;
        /// <summary>
        /// Field behaviour, run as an action. It lazily loads the three-frame orbit sprite, keeps
        /// the field hidden outside camera mode and makes it a visible shield inside it, and
        /// installs a render script once. The render script draws angle sprites circling the parent
        /// and snaps the field to the parent's position. PARENT must be a Bullet, since its
        /// handle_origin is read through an as-cast.
        /// </summary>
        public static void AntiField(Bullet b)
        {

            if (Invinc == null)
            {
                Invinc = new Spritemap(Game1.Request<Texture2D>("graphics/entity/mob/mob_sheet_1"), new Rectangle(128, 128, 96, 32), 32, 32);
                Invinc.centerAll();
            }
            // Spins the orbit 4 degrees per call.
            b.angle_t += 4;
            if (!Global.CameraMode)
                if (b.visible)
                {
                    b.visible = false;
                    b.emit = false;
                }
            if (Global.CameraMode)
                if (!b.visible)
                {
                    b.type = CollideType.shield;
                    b.visible = true;
                    b.emit = false;
                }

            if (b.RenderScript == null)
            {
                b.RenderScript = delegate (SpriteBatch T)
                {
                    if (Global.CameraMode)
                    {
                        // Sprite s sits at (360 / angle) * s degrees, minus the spin. Frames cycle
                        // 0, 1, 2, and frame-2 sprites breathe between half and full radius with
                        // the scene clock.
                        for (int s = 0; s < b.angle; s++)
                        {
                            float g = (360 / b.angle) * s;
                            Invinc.frame = s % 3;
                            Invinc.x = b.startX + (float)Math.Cos((g - b.angle_t) * -0.017453292f) *
                                (Invinc.frame != 2 ? b.radius : ((b.radius / 2) + (float)Math.Abs(Math.Cos(Scene.t * 0.05f) * (b.radius / 2))));
                            Invinc.y = b.startY + (float)Math.Sin((g - b.angle_t) * -0.017453292f) *
                                (Invinc.frame != 2 ? b.radius : ((b.radius / 2) + (float)Math.Abs(Math.Sin(Scene.t * 0.05f) * (b.radius / 2))));

                            // The orbit is offset by the parent's sprite origin.
                            Invinc.x += (b.PARENT as Bullet).handle_origin.X;
                            Invinc.y += (b.PARENT as Bullet).handle_origin.Y;
                            b.x = b.PARENT.x;
                            b.y = b.PARENT.y;
                            Invinc.update();
                            Invinc.render(T);
                        }
                        if (Global.CameraMode)
                            if (!b.visible)
                            {
                                b.visible = true;
                            }
                    }
                };
            }
        }
        /// <summary>
        /// Evaluates the current line's argument string with NCalc. Each variable is bound only
        /// when its name appears as a substring, so a name like direction also binds d, i, t and n;
        /// the extra bindings are simply not referenced. Returns the raw NCalc result, which
        /// callers convert.
        /// </summary>
        private object evalstring()
        {
            NCalc.Expression e = new NCalc.Expression(script.arguments[line]);
            if (script.arguments[line].Contains("n"))
                e.Parameters["n"] = n;
            if (script.arguments[line].Contains("hp"))
                e.Parameters["hp"] = HP;
            if (script.arguments[line].Contains("direction"))
                e.Parameters["direction"] = angle;
            if (script.arguments[line].Contains("start"))
                e.Parameters["start"] = startangle;
            if (script.arguments[line].Contains("d"))
                e.Parameters["d"] = angle;
            if (script.arguments[line].Contains("i"))
                e.Parameters["i"] = index;
            if (script.arguments[line].Contains("t"))
                e.Parameters["t"] = t;
            if (script.arguments[line].Contains("speed"))
                e.Parameters["speed"] = radius;

            if (script.arguments[line].Contains("randsign"))
                e.Parameters["randsign"] = FP.choose(-1, 1);
            // rand is FP.rand(100) scaled by 0.01.
            if (script.arguments[line].Contains("rand"))
                e.Parameters["rand"] = FP.rand(100)*0.01f;

            // player is the angle from the bullet's centre to the player.
            if (script.arguments[line].Contains("player"))
                e.Parameters["player"] = FP.angle(x + halfWidth, y + halfHeight, Scene.player.x, Scene.player.y);

            // Direction names map to degrees in the same counter-clockwise convention as the
            // velocity: right 0, up 90, left 180, down 270.
            if (script.arguments[line].Contains("left"))
                e.Parameters["left"] = 180f;
            if (script.arguments[line].Contains("right"))
                e.Parameters["right"] = 0f;
            if (script.arguments[line].Contains("up"))
                e.Parameters["up"] = 90f;
            if (script.arguments[line].Contains("down"))
                e.Parameters["down"] = 270f;
            // leftright is 90 * i - 90: index 0 gives -90, 1 gives 0 and 2 gives 90.
            if (script.arguments[line].Contains("leftright"))
                e.Parameters["leftright"] = 90 * index - 90;

            if (script.arguments[line].Contains("flags"))
                e.Parameters["flags"] = bflags;

            if (script.arguments[line].Contains("parent_i"))
                e.Parameters["parent_i"] = parentindex;
            if (script.arguments[line].Contains("parent_n"))
                e.Parameters["parent_n"] = parentn;
            if (script.arguments[line].Contains("playerdist"))
                e.Parameters["playerdist"] = FP.distance(x, y, Scene.player.x, Scene.player.y);
            // parentdist reads PARENT, so it needs a spawner.
            if (script.arguments[line].Contains("parentdist"))
                e.Parameters["parentdist"] = FP.distance(x, y, PARENT.x, PARENT.y);
            if (script.arguments[line].Contains("rank"))
                e.Parameters["rank"] = Global.RANK;

            return e.Evaluate();
        }
        /// <summary>
        /// Column indices into storage and arginstructions.
        /// </summary>
        int varstore = 0;
        int indexstore = 1;
        int donestore = 2;
        /// <summary>
        /// Seconds carried over between wait steps; shared by every WAIT and ARG__WAIT of this
        /// bullet.
        /// </summary>
        float timer = 0;
        /// <summary>
        /// Runs the single instruction at line and either moves line on, jumps it, or clears
        /// parsing to yield until the next frame. The line is passed by reference so destroy can
        /// run an override stretch on overrides[0] without touching the main program counter.
        /// </summary>
        private void parse(ref string[] block, ref int line)
        {

            int instruct = script.instructions[line];
            switch ((Instructions)instruct)
            {
                // EXIT does not advance line, so it runs again on every later call; update sees
                // remove and destroys the bullet. Kinds 0 and 12 die silently.
                case Instructions.EXIT:
                    this.remove = true;
                    if (this.btype == 0 || this.btype == 12)
                        this.emit = false;
                    parsing = false;
                    break;
                // HALT leaves line in place, so the script stays parked here on every frame.
                case Instructions.HALT:
                    parsing = false;
                    break;
                case Instructions.NOP:
                    line++;
                    break;
                // Jumps to the line saved in this row, placed there by a loop head or ARG__JUMP,
                // and falls through when it is 0.
                case Instructions.JUMP:
                    if (storage[line, varstore] != 0)
                    {
                        line = storage[line, varstore];
                    }
                    else
                    {
                        line++;
                    }
                    break;
                // Loop head at this line: arginstructions gives the count in column 0 and, in
                // column 1, the row of the JUMP that closes the body. The first visit stores count
                // - 1 and points that JUMP back here, and each return uses up one pass. On the
                // last pass the JUMP is cleared so the body falls through. Trace for count 3: 2
                // then body, 1 then body, 0 then cleared and body, so three passes. Count 0 skips
                // to just past the JUMP.
                case Instructions.ENDLOOP:

                    switch (storage[line, donestore])
                    {
                        case 0:
                            storage[line, varstore] = script.arginstructions[line, varstore] - 1;
                            if (storage[line, varstore] < 0)
                            {
                                storage[line, donestore] = 0;
                                storage[script.arginstructions[line, indexstore], varstore] = 0;
                                line = script.arginstructions[line, indexstore] + 1;
                                break;
                            }
                            storage[script.arginstructions[line, indexstore], varstore] = line;
                            storage[line, donestore] = 1;
                            goto case 1;
                        case 1:
                            if (storage[line, varstore] > 0)
                            {
                                storage[line, varstore]--;
                                line++;
                                break;
                            }
                            goto case 2;
                        case 2:
                            {
                                storage[line, donestore] = 0;
                                storage[script.arginstructions[line, indexstore], varstore] = 0;
                                line++;
                                break;
                            }
                        default:
                            break;
                    }
                    break;


                // Same loop as ENDLOOP, but the count is an expression converted with
                // Convert.ToInt16, which rounds halves to even (2.5 gives 2 passes) and throws
                // when the value falls outside the Int16 range.
                case Instructions.ARG__LOOP:
                    switch (storage[line, donestore])
                    {
                        case 0:
                            storage[line, varstore] = Convert.ToInt16(evalstring()) - 1;
                            if (storage[line, varstore] < 0)
                            {
                                storage[line, donestore] = 0;
                                storage[script.arginstructions[line, indexstore], varstore] = 0;
                                line = script.arginstructions[line, indexstore] + 1;
                                break;
                            }
                            storage[script.arginstructions[line, indexstore], varstore] = line;
                            storage[line, donestore] = 1;
                            goto case 1;
                        case 1:
                            if (storage[line, varstore] > 0)
                            {
                                storage[line, varstore]--;
                                line++;
                                break;
                            }
                            goto case 2;
                        case 2:
                            {
                                storage[line, donestore] = 0;
                                storage[script.arginstructions[line, indexstore], varstore] = 0;
                                line++;
                                break;
                            }
                        default:
                            break;
                    }
                    break;
                // Like WAIT, with the count taken from an expression plus one, so a value of 3
                // yields on three frames before moving on.
                case Instructions.ARG__WAIT:

                    if (storage[line, varstore] == 0)
                    {
                        storage[line, varstore] = Convert.ToInt16(evalstring()) + 1;
                    }

                    if (storage[line, varstore] > 1)
                    {
                        timer += Game1.delta;
                        // At most one count is used up per call, and only once a 1/60-second step
                        // has built up in timer. Short frames yield without counting, and the
                        // leftover time carries forward.
                        if (timer < 0.016667f) { parsing = false; break; }
                        timer -= 0.016667f;
                        storage[line, varstore]--;
                        parsing = false;
                    }
                    else
                    {
                        storage[line, varstore]--;
                        line++;
                    }
                    break;
                // Waits the count from arginstructions. Trace for 3: loaded as 3, yields at 2,
                // yields at 1, then drops to 0 and moves on, so two yielding frames. Leaving the
                // counter at 0 lets the line load again when a loop comes back to it.
                case Instructions.WAIT:
                    if (storage[line, varstore] == 0)
                    {
                        storage[line, varstore] = script.arginstructions[line, varstore];
                    }

                    if (storage[line, varstore] > 1)
                    {
                        timer += Game1.delta;
                        if (timer < 0.016667f) { parsing = false; break; }
                        timer -= 0.016667f;
                        storage[line, varstore]--;
                        parsing = false;
                    }
                    else
                    {
                        storage[line, varstore]--;
                        line++;
                    }
                    break;
                // Assignment: the text after the first '=' is evaluated with the same variables as
                // evalstring plus the custom functions, then stored into the target chosen by the
                // integer operand.
                case Instructions.OPERATE:
                    {
                        string oper = script.arguments[line];
                        string[] operi = oper.Split(new char[] { '=' });

                        NCalc.Expression expereser = new NCalc.Expression(operi[1]);

                        if (operi[1].Contains("direction"))
                            expereser.Parameters["direction"] = angle;
                        if (operi[1].Contains("start"))
                            expereser.Parameters["start"] = startangle;
                        if (operi[1].Contains("d"))
                            expereser.Parameters["d"] = angle;
                        if (operi[1].Contains("i"))
                            expereser.Parameters["i"] = index;
                        if (operi[1].Contains("t"))
                            expereser.Parameters["t"] = t;
                        if (operi[1].Contains("speed"))
                            expereser.Parameters["speed"] = radius;

                        if (operi[1].Contains("randsign"))
                            expereser.Parameters["randsign"] = FP.choose(-1, 1);
                        if (operi[1].Contains("rand"))
                            expereser.Parameters["rand"] = FP.rand(100) * 0.01f;

                        if (operi[1].Contains("player"))
                            expereser.Parameters["player"] = FP.angle(x, y, Scene.player.x, Scene.player.y);

                        if (operi[1].Contains("left"))
                            expereser.Parameters["left"] = 180f;
                        if (operi[1].Contains("right"))
                            expereser.Parameters["right"] = 0f;
                        if (operi[1].Contains("up"))
                            expereser.Parameters["up"] = 90f;
                        if (operi[1].Contains("down"))
                            expereser.Parameters["down"] = 270f;
                        if (operi[1].Contains("leftright"))
                            expereser.Parameters["leftright"] = 90 * index - 90;

                        if (operi[1].Contains("flags"))
                            expereser.Parameters["flags"] = bflags;

                        if (operi[1].Contains("parent_i"))
                            expereser.Parameters["parent_i"] = parentindex;
                        if (operi[1].Contains("parent_n"))
                            expereser.Parameters["parent_n"] = parentn;

                        if (operi[1].Contains("n"))
                            expereser.Parameters["n"] = n;
                        if (operi[1].Contains("hp"))
                            expereser.Parameters["hp"] = HP;
                        if (operi[1].Contains("playerdist"))
                            expereser.Parameters["playerdist"] = FP.distance(x, y, Scene.player.x, Scene.player.y);
                        if (operi[1].Contains("parentdist"))
                            expereser.Parameters["parentdist"] = FP.distance(x, y, PARENT.x, PARENT.y);
                        if (operi[1].Contains("rank"))
                            expereser.Parameters["rank"] = Global.RANK;

                        // Custom NCalc functions: lerp(p, q, r) returns p + (q - p) * r, so
                        // lerp(0, 10, 0.25) is 2.5. anglerp uses FP.LerpAngle. gravity(p) moves
                        // the current angle toward 270 (down) by radius * p through FP.approach.
                        expereser.EvaluateFunction += delegate (string name, NCalc.FunctionArgs Fargs)
                        {

                            {
                                double p, q, r;
                                if (name.ToLower() == "lerp")
                                {
                                    p = Convert.ToDouble(Fargs.Parameters[0].Evaluate());
                                    q = Convert.ToDouble(Fargs.Parameters[1].Evaluate());
                                    r = Convert.ToDouble(Fargs.Parameters[2].Evaluate());

                                    Fargs.Result = (float)(p + (q - p) * r);
                                }
                                if (name.ToLower() == "anglerp")
                                {
                                    p = Convert.ToDouble(Fargs.Parameters[0].Evaluate());
                                    q = Convert.ToDouble(Fargs.Parameters[1].Evaluate());
                                    r = Convert.ToDouble(Fargs.Parameters[2].Evaluate());

                                    Fargs.Result = FP.LerpAngle((float)p, (float)q, (float)r);
                                }
                                if (name.ToLower() == "gravity")
                                {
                                    p = Convert.ToDouble(Fargs.Parameters[0].Evaluate());
                                    Fargs.Result = FP.approach(angle, angle + FP.AngleDelta(angle, 270), (radius * (float)p));
                                }
                            }
                        };




                        switch (script.arginstructions[line, varstore])
                        {
                            case (int)Foperations.Angle:

                                // Angle results are wrapped into 0..360 the same way as in the
                                // beam branches; for example -30 becomes 330.
                                angle = ((float)Convert.ToDecimal(expereser.Evaluate()) % 360.0f + 360.0f) % 360.0f;
                                break;
                            case (int)Foperations.Speed:
                                // Speed is stored in radius, which RunScript multiplies into the
                                // velocity.
                                radius = ((float)Convert.ToDouble(expereser.Evaluate()));
                                break;
                            case (int)Foperations.Bullet:
                                Sound.bossshoot.Play();
                                // Changing kind plays the boss shot sound and re-runs parseType,
                                // which also clears the mask for rebuilding.
                                parseType(Convert.ToInt32(expereser.Evaluate()));
                                break;
                            case (int)Foperations.Health:
                                // HP becomes a whole number through Convert.ToInt16, which rounds
                                // halves to even: 2.5 gives 2 and 3.5 gives 4.
                                HP = Convert.ToInt16(expereser.Evaluate());
                                break;
                            case (int)Foperations.n:
                                {
                                    // n goes through the result's string form and back to float.
                                    string number = (expereser.Evaluate()).ToString();
                                    n = (float.Parse(number));
                                }
                                break;
                        }
                        line++;
                        break;
                    }
                // Only an EXIT override is recorded: the line in column 1 is saved as the place
                // destroy resumes the script from. Any other kind of override just moves past.
                case Instructions.OVERRIDE:
                    {


                        if (overrides == null)
                            overrides = new int[1];

                        if (script.arginstructions[line, varstore] == (int)Instructions.EXIT)
                        {
                            overrides[0] = script.arginstructions[line, indexstore];
                        }
                        line++;
                        break;
                    }
                // Call-style jump: line + 1 is saved in the row named by column 1, so a JUMP on
                // that row later returns here; then line moves to the target in column 0.
                case Instructions.ARG__JUMP:
                    storage[script.arginstructions[line, indexstore], varstore] = line + 1;
                    line = script.arginstructions[line, varstore];
                    break;
                case Instructions.SPAWNB:
                    {
                        // Spawns a child at this spot with the same script name and two operands
                        // from this instruction. It inherits angle and start angle, takes its
                        // index from slot 0 of the storage row named by column 1 (for a loop head,
                        // that loop's pass counter), and records this bullet as its parent.
                        Bullet b = new Bullet(x, y, null, Script, script.arginstructions[line, varstore], script.arginstructions[line, donestore]);

                        b.angle = b.startangle = angle;
                        b.index = storage[script.arginstructions[line, indexstore], varstore];
                        b.parentindex = index;
                        b.parentn = n;
                        b.PARENT = this;

                        FP.world.add(b);
                        line++;
                        break;
                    }
                // Calls a static hook by slot number; the slot must be 0 to 3, and empty slots are
                // skipped.
                case Instructions.ARG__FUNC:
                    int prox = script.arginstructions[line, varstore];
                    if (FuncProxy[prox] != null)
                        FuncProxy[prox](this);
                    line++;
                    break;
                // Unknown opcodes are stepped over.
                default:
                    line++;
                    break;
            }
        }
        /// <summary>
        /// Tear-down. It runs any override script, calls dieFunction, plays the spark and sound
        /// when emit is on, destroys the field and trail, and sets off the kind 8 blast. For beams
        /// it returns early until easet has wound down to 0, so update's repeated calls animate the
        /// retract before base.destroy runs.
        /// </summary>
        public override void destroy()
        {
            if (overrides != null && overrides[0] != 0)
            {
                parsing = true;
                while (parsing && overrides[0] < this.block.Length && canmove == true)
                    parse(ref block, ref overrides[0]);
            }
            if (dieFunction != null)
                dieFunction();

            if (emit == true)
            {
                FX.BulletSparkAnim.STATIC_DELTA = true;
                Scene.Emit.play(FX.BulletSpark, new float[] { x, y }, FX.BulletSparkAnim);
                if (type.HasFlag(CollideType.bullethazard))
                {
                    Sound.bulletdeath.Play();
                }
                else Sound.bulletdeathalt.Play();
            }
            // Killing a hazard bullet stops the boss shot sound from looping.
            if (type.HasFlag(CollideType.bullethazard))
                Sound.bossshoot.Loop = false;

            if (@field != null)
                @field.destroy();
            if (trailhandle != null)
                FP.world.remove(trailhandle);
            // Kind 8 bursts into smoke and flashes and leaves a short-lived damaging blast. The
            // loop bounds run the smoke twice and the flash once (i = 0), so the delayed extra
            // puff fires 0.1 later.
            if (btype == 8)
            {
                // System.Action is spelled out because the class's own Action delegate takes a
                // Bullet.
                System.Action action = null;
                float xx = this.x, yy = this.y;
                uint blast = 18;
                for (int i = 2; i-- > 0;)
                {
                    Scene.Emit.play(FX.Angular, new float[] { xx + FP.randrange(blast), yy + FP.randrange(blast - 8), 0.5f, FP.rand(360), 60 }, FX.SmokeMediumAnim);
                }
                for (int i = 1; i-- > 0;)
                {
                    Scene.Emit.play(FX.Angular, new float[] { xx + FP.randrange(blast), yy + FP.randrange(blast), 0, 0, 15 }, FX.FlashAnim);
                    if (action == null)
                        action = delegate ()
                        {
                            for (int j = 1; j-- > 0;)
                            {
                                Scene.Emit.play(FX.Angular, new float[] { xx + FP.randrange(blast), yy + FP.randrange(blast), 0.5f, FP.rand(360), 60 }, FX.SmokeSlowAnim);
                                Scene.Emit.play(FX.Angular, new float[] { xx + FP.randrange(blast), yy + FP.randrange(blast), 0, 0, 15 }, FX.FlashAnim);
                            }
                        };
                    Alarm.add(action, 0.1f + i * 0.1f);
                }

                // The blast is an invisible hazard circle of radius 18, dealing 0.15, which
                // removes itself after 20 ticks.
                Bullet hitdetector = new Bullet(null, x, y, delegate (Bullet b)
                {
                    if (b.t >= 20)
                        FP.world.remove(b);
                });
                int height = ((int)blast);
                hitdetector.mask = new Circle(height, -height, -height);
                hitdetector.HP = 999;
                hitdetector.DMG = 0.15f;
                hitdetector.type = CollideType.bullethazard;
                hitdetector.ishazard = true;
                FP.world.add(hitdetector);
            }
            // Beam retract: easet falls by three times the elapsed time each tick, and the
            // thickness follows it (bounce easing for kind 3, quintOut for kind 10). Only when it
            // reaches 0 may the bullet be released.
            if (btype == 3 || btype == Bullet.intmax)
            {
                emit = false;
                if (easet > 0)
                {
                    if (FP.world.TICK)
                        easet -= (World.Elapsed * 3);
                    candestroy = false;
                }
                else
                {
                    easet = 0;
                    candestroy = true;
                }

                if (btype == 3)
                    handle_scaleY = 0.1f + ((radius / 16f) * Easing.bounceInOut(easet));
                else
                    handle_scaleY = 0.1f + ((radius / 16f) * Easing.quintOut(easet));
                if (!candestroy)
                    return;
            }

            base.destroy();
        }
        /// <summary>
        /// Sample action: moves right by 2 each frame and rides a cosine wave of amplitude 10
        /// around property.y, so at x = 0 it sits at property.y + 10.
        /// </summary>
        public static void test(Bullet b)
        {
            b.spd.X = 2;
            b.y = b.property.y + (float)Math.Cos(b.x / 10) * 10;
        }
    }
}
