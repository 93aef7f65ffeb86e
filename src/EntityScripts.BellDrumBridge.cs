/*
 * Sets up four scripted boss entities: BELL, DRUM, BRIDGE and BRIDGEHANDLER. Each one casts the
 * given entity to ScriptFoe and sets its collision, HP, mask and callbacks. It registers bullet
 * pattern scripts by name, builds images and weak-point entities, then copies its locals into a
 * per-fight object: BellBoss, DrumBoss, BridgeScript or BridgeBossScript. Each routine installs
 * placeholder hooks first and overwrites them at the end with that object's methods, so the
 * object's methods are what run each frame. Numbers and flags reach the object as copies, while
 * lists, images and entities stay shared references; hasflag is a standalone bitmask test.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using MasksPolygon = NowherePatrol.Engine.masks.Polygon;
using static NowherePatrol.Entities.Global;
using static NowherePatrol.Game1;
using static System.Math;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        /// <summary>
        /// Builds the bell fight on _E, which must be a ScriptFoe, or the cast below throws
        /// InvalidCastException.
        /// </summary>
        public static void BELL(Entity _E)
        {
            ScriptFoe E = (ScriptFoe)_E;
            // FP.sign gets player.x - E.x + levelWidth / 2; for example, player at 100, entity at
            // 200 and levelWidth 64 give -68, whose sign is taken as the initial facing.
            float dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));

            float jump = 0;
            float jumpdelay = 0;
            float amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;

            E.stepmask = CollideType.ground;

            E.delay = -1;

            E.layer = -3;
            E.interuptable = true;
            int Phase = -1;
            string state = string.Empty;
            bool activated = true;
            bool started = false;

            E.ishazard = false;

            float tt = 0f;
            E.mask = MasksPolygon.Square(E.levelWidth - 32, E.levelHeight - 16, 16, 16);

            E.debugDraw = true;

            float bt = 0.0f;

            float dd = 0.555f;


            // This second assignment wins, so stepmask ends as CollideType.level and the ground
            // value set above never takes effect.
            E.stepmask = CollideType.level;


            Entity a = null;


            Bullet b = null;
            Bullet c = null;



            // Half the level size, taken before any movement, used by the boss as the shot origin.
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);


            Vector2 DesiredPoints = Vector2.Zero;


            // Registers bullet pattern scripts under names that the boss code can later fire by
            // name; each name maps to a file under BULLETSCRIPTDIR.
            AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum");
            AddScript("bell_leftright", "", BULLETSCRIPTDIR + "bell_leftright.bum");
            AddScript("bell_updown", "", BULLETSCRIPTDIR + "bell_updown.bum");
            AddScript("bell_spiral", "", BULLETSCRIPTDIR + "bell_spiral.bum");
            AddScript("bell_flap", "", BULLETSCRIPTDIR + "$.bum");
            AddScript("bell_balloonspawn", "", BULLETSCRIPTDIR + "$.bum");
            AddScript("bell_heartwave", "", BULLETSCRIPTDIR + "$.bum");
            AddScript("bell_knifejuggle", "", BULLETSCRIPTDIR + "$.bum");
            AddScript("bell_knifeswirl", "", BULLETSCRIPTDIR + "$.bum");
            AddScript("bell_knifetrack", "", BULLETSCRIPTDIR + "$.bum");
            AddScript("bell_trackerflame", "", BULLETSCRIPTDIR + "$.bum");
            AddScript("bell_indirect", "", BULLETSCRIPTDIR + "$.bum");

            AddScript("climber_heartring", "", BULLETSCRIPTDIR + "climber_heartring.bum");

            AddScript("bell_flameloop", "", BULLETSCRIPTDIR + "bell_flameloop.bum");



            /* PART IV : GRAPHICAL OBJECTS */

            Image chargecircle = new Image(Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
            // Centering the origin makes the charge circle draw around its position instead of
            // from its top-left corner.
            chargecircle.centerOrigin();
            int charge = 0;
            float shotcharge = 0;



            int layer = 1;



            // Both fractions are computed once, here, from HP and MAXHP as they are on entry,
            // before HP is set to 4 further down, so they do not follow later damage unless the
            // boss recomputes them.
            float percent = FP.lerp(1, 0, E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, E.HP / (float)E.MAXHP);



            // Screen centre, the starting target point the boss moves toward.
            float desiredX = (Game1.WIDTH / 2);
            float desiredheight = 0;
            float desiredY = (Game1.HEIGHT / 2);

            float t = 0;

            float bullett = 0f;
            float deltat = 0.5f;
            float angle = 0.5f;
            float tsign = 0.25f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();


            // Three lanes for both pattern arrays; width spans three quarters of the screen and
            // height about a third.
            int XCount = 3;
            float width = Game1.WIDTH * 0.75f;
            float height = Game1.HEIGHT * .35f;


            Vector4[] UpDownPoints = new Vector4[XCount];


            Vector4[] LeftRightPoints = new Vector4[XCount];


            for (int i = 0; i < XCount; i++)
            {
                // With width = 0.75 * WIDTH the step is 0.25 * WIDTH and i - 1 runs -1, 0, 1, so
                // the three columns land at 0.25, 0.5 and 0.75 of WIDTH; X and W get the same
                // value.
                UpDownPoints[i].X = (width / XCount) * (i - 1) + Game1.WIDTH / 2f;
                UpDownPoints[i].W = (width / XCount) * (i - 1) + Game1.WIDTH / 2f;

                // Y is left at its default of 0 and Z is the screen height, so each entry spans
                // the full height at one column.
                UpDownPoints[i].Z = Game1.HEIGHT;
            }

            for (int i = 0; i < XCount; i++)
            {
                // Rows start at (HEIGHT - height) / 2 = 0.325 * HEIGHT and step by height / 3,
                // giving about 0.325, 0.442 and 0.558 of HEIGHT; Y and Z hold the row, X stays 0
                // and W is the screen width.
                LeftRightPoints[i].Y = (height / XCount) * i + (Game1.HEIGHT - height) / 2;
                LeftRightPoints[i].W = Game1.WIDTH;
                LeftRightPoints[i].Z = (height / XCount) * i + (Game1.HEIGHT - height) / 2;

            }

            int weaksize = 16;

            // Both weak points start at the boss position with circle masks built from weaksize
            // 16.
            ScriptFoe firstWeakness = new ScriptFoe(E.x, E.y, new Engine.masks.Circle(weaksize, -weaksize, -weaksize));
            ScriptFoe secondWeakness = new ScriptFoe(E.x, E.y, new Engine.masks.Circle(weaksize, -weaksize, -weaksize));

            // The scene must already hold Rope entities labelled lefty and righty; if either is
            // missing or of another type, the as cast yields null and setting visible below
            // throws.
            Rope lefty = FP.GetEntity("lefty") as Rope;
            Rope righty = FP.GetEntity("righty") as Rope;

            // Camera lock looked up by the label CAM and handed to the boss; it is null if no such
            // entity exists.
            CameraLock cam = FP.GetEntity("CAM") as CameraLock;


            bool updatehp = true;



            // Placeholder event source returning null; it is replaced by boss.BossEvents before
            // the fight starts.
            Func<int, SceneEvent[]> populate = (n) => { return null; };
            int QueuedState = 0;
            SceneEventHandler se = new SceneEventHandler();

            List<int> actions = new List<int>();

            // Appends four ints per target to actions, in this order: count, a zero, type, and the
            // target's INDEX.X truncated to int. For example, init(1, 8, firstWeakness) adds 1, 0,
            // 8, index.
            Action<int, int, Entity> init =
                (count, type, target) =>
                {
                    actions.Add(count);
                    actions.Add(0);
                    actions.Add(type);
                    actions.Add((int)target.INDEX.X);
                };


            // The chained assignment sets HP, MAXHP and OLDHP all to 4.
            E.OLDHP = E.MAXHP = E.HP = 4;
            firstWeakness.label = "manual";
            init(1, 8, firstWeakness);
            FP.world.add(firstWeakness);

            secondWeakness.label = "manual";
            init(1, 8, secondWeakness);
            FP.world.add(secondWeakness);


            weakness = new List<ScriptFoe>{
                firstWeakness, secondWeakness
            };


            float jumpdelayghost = 0;

            // On the destroy script a 0.75 second transition is added; its completion callback
            // clears the player's SecondCenter flag and removes the second weak point from the
            // world.
            E.destroyscript = (() =>
            {
                Transition tr = new Transition(0.75f, HSVFade.TRANSITION_ONE('r', 30, 0), () =>
                {
                    Scene.player.SecondCenter = false;

                    FP.world.remove(secondWeakness);

                });

                FP.world.add(tr);
            });

            // Same shape as destroyscript but with a different fade argument; both paths clear
            // SecondCenter and remove secondWeakness once their transition completes.
            E.destroyeffect = (() =>
            {
                Transition tr = new Transition(0.75f, HSVFade.TRANSITION_ONE('v', 30, 0), () =>
                {
                    Scene.player.SecondCenter = false;

                    FP.world.remove(secondWeakness);


                });

                FP.world.add(tr);
            });

            // The ropes stay hidden until a phase-0 transition shows them.
            lefty.visible = righty.visible = false;


            // Phase 0 reveals the ropes when a 0.9 second transition finishes, and phase 5 hides
            // them after 2 seconds; this closure reads the local Phase, and E.PhaseChange is
            // reassigned to boss.IfDead at the end.
            E.PhaseChange = (() =>
            {

                if (Phase == 0)
                {
                    Transition tr = new Transition(0.9f, HSVFade.TRANSITION_ONE('c', 0, 30),
                        delegate
                        {
                            lefty.visible = righty.visible = true;
                        });

                    FP.world.add(tr);
                }
                else if (Phase == 5)
                {
                    Transition tr = new Transition(2f, HSVFade.TRANSITION_ONE('c', 0, 30),
                        delegate
                        {
                            lefty.visible = righty.visible = false;
                        });

                    FP.world.add(tr);
                }

            });


            float xdif = 0, ydif = 0, prevx = 0, prevy = 0, xt = 0, yt = 0;


            Image light = new Image(Request<Texture2D>("graphics/effect/radialgradient"));
            light.centerOrigin();



            // FuncProxy is a static slot on Bullet, so this handler is shared by every bullet that
            // uses proxy 0 and is set again each time BELL runs; it spawns a "tri" missile at the
            // bullet's position and angle.
            Bullet.FuncProxy[0] = ((bu) =>
            {
                SpawnMissile(bu.x, bu.y, bu.angle, "tri");
            }


            );



            E.UpdateScript = (e) =>
            {



            };




            float anim = 0;


            // The 192x96 region split into 96x96 frames gives two body frames; back takes the next
            // 96-pixel row of the same texture.
            Spritemap body = new Spritemap(Request<Texture2D>("graphics/entity/mob/mirroratlas"), new Rectangle(0, 0, 192, 96), 96, 96);
            body.centerOrigin();

            Image back = new Image(body.texture, new Rectangle(0, 0 + 96 * 1, 96, 96));
            back.centerOrigin();

            Image face = new Image(Request<Texture2D>("graphics/entity/mob/mirrorface"));

            Texture2D yaranaika = Request<Texture2D>("graphics/entity/mob/yaranaika");
            Texture2D yaranaika2 = Request<Texture2D>("graphics/entity/mob/yaranaika2");

            Texture2D facebuttonpressed = Request<Texture2D>("graphics/entity/mob/mirrorface");

            Image link = new Image(body.texture, new Rectangle(8, 192, 8, 8));
            link.centerOrigin();
            // chain is the same Image object as link, so changing one's scale, angle or colour
            // changes the other.
            Image chain = link;

            Image wing = new Image(body.texture, new Rectangle(0 + 96, 0 + 96, 64, 64));
            wing.centerOrigin();

            // A 64x32 region with 32x32 frames gives two hand frames.
            Spritemap hand = new Spritemap(body.texture, new Rectangle(32, 192, 64, 32), 32, 32);
            hand.centerOrigin();

            // The entity's default image is hidden; all drawing comes from the render hook.
            E.img.visible = false;

            // Placeholder render that only resets the light's angle and scale; it is replaced by
            // boss.Render below.
            E.RenderScript = (g) =>
            {
                light.angle = 0;
                light.scale = 1f;
            };


            // The fight itself runs in BellBoss: it gets these locals and drives the hooks.
            BellBoss boss = new BellBoss();
            // Each assignment copies the local's current value; later changes to float, int or
            // bool locals here never reach the boss, while lists, images and entities are the same
            // objects on both sides.
            boss.E = E;
            boss.dir = dir;
            boss.jump = jump;
            boss.jumpdelay = jumpdelay;
            boss.amnt = amnt;
            boss.movespeed = movespeed;
            boss.p = p;
            // The boss starts with Phase -1, its own copy, independent of the Phase captured by
            // the PhaseChange lambda above.
            boss.Phase = Phase;
            boss.state = state;
            boss.activated = activated;
            boss.started = started;
            boss.bt = bt;
            boss.b = b;
            boss.c = c;
            boss.ShotPoint = ShotPoint;
            boss.chargecircle = chargecircle;
            boss.charge = charge;
            boss.layer = layer;
            boss.shotcharge = shotcharge;
            boss.inversepercent = inversepercent;
            boss.desiredX = desiredX;
            boss.desiredY = desiredY;
            boss.t = t;
            boss.bullett = bullett;
            boss.deltat = deltat;
            boss.tsign = tsign;
            boss.weakness = weakness;
            boss.UpDownPoints = UpDownPoints;
            boss.LeftRightPoints = LeftRightPoints;
            boss.firstWeakness = firstWeakness;
            boss.secondWeakness = secondWeakness;
            boss.lefty = lefty;
            boss.righty = righty;
            boss.cam = cam;
            boss.updatehp = updatehp;
            boss.QueuedState = QueuedState;
            boss.se = se;
            boss.jumpdelayghost = jumpdelayghost;
            boss.xdif = xdif;
            boss.ydif = ydif;
            boss.prevx = prevx;
            boss.prevy = prevy;
            boss.xt = xt;
            boss.yt = yt;
            boss.light = light;
            boss.body = body;
            boss.back = back;
            boss.yaranaika = yaranaika;
            boss.yaranaika2 = yaranaika2;
            boss.link = link;
            boss.wing = wing;
            boss.hand = hand;
            boss.percent = percent;
            boss.inversepercent = inversepercent;
            // boss.actions starts as a new empty list rather than the local actions list filled by
            // init above.
            boss.actions = new List<int>();
            // a is null here, so the cast gives the boss a null bullet.
            boss.a = a as Bullet;
            // The placeholder populate is replaced by the boss's BossEvents method, and the same
            // delegate is stored on the boss.
            populate = boss.BossEvents;
            boss.populate = populate;
            // The weak points get their damage, update and render hooks from the boss.
            boss.init(1, 8, firstWeakness);
            boss.init(1, 8, secondWeakness);
            // These three assignments replace every placeholder hook, so from here on only the
            // boss's methods handle update, render and phase change.
            E.UpdateScript = boss.Update;
            E.RenderScript = boss.Render;
            E.PhaseChange = boss.IfDead;
        }




        /// <summary>
        /// Builds the drum fight on _E, which must be a ScriptFoe; it follows the same setup
        /// pattern as BELL but spreads its HP over five weak points.
        /// </summary>
        public static void DRUM(Entity _E)
        {

            ScriptFoe E = (ScriptFoe)_E;
            float dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));

            float jump = 0;
            float jumpdelay = 0;
            float amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;

            E.stepmask = CollideType.ground;

            E.delay = -1;

            E.layer = -3;
            E.interuptable = true;
            string state = string.Empty;
            bool activated = true;
            bool started = false;

            E.ishazard = false;

            float tt = 0f;
            // The mask is built from the level size in the same way as the bell's.
            E.mask = MasksPolygon.Square(E.levelWidth - 32, E.levelHeight - 16, 16, 16);

            E.debugDraw = true;

            float bt = 0.0f;

            float dd = 0.555f;


            E.stepmask = CollideType.level;


            Entity a = null;


            Bullet b = null;
            Bullet c = null;



            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);


            Vector2 DesiredPoints = Vector2.Zero;


            AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum");
            // Drum pattern scripts registered by name for the boss to fire.
            AddScript("drum_maybe", "", BULLETSCRIPTDIR + "drum_maybe.bum");
            AddScript("drum_spiral", "", BULLETSCRIPTDIR + "drum_spiral.bum");
            AddScript("drum_swipe", "", BULLETSCRIPTDIR + "drum_swipe.bum");
            AddScript("drum_trackwavy", "", BULLETSCRIPTDIR + "drum_trackwavy.bum");
            AddScript("drum_wavebounce", "", BULLETSCRIPTDIR + "drum_wavebounce.bum");

            /* PART IV : GRAPHICAL OBJECTS */

            Image chargecircle = new Image(Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();
            int charge = 0;
            int layer = 1;


            float percent = FP.lerp(1, 0, E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, E.HP / (float)E.MAXHP);


            // Target x is 32 pixels from the left edge, with y at screen centre.
            float desiredX = 32 * 1;
            float desiredheight = 0;
            float desiredY = (Game1.HEIGHT / 2);

            float t = 0;

            float bullett = 0f;
            float deltat = 0.5f;
            float angle = 0f;
            float tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();


            int XCount = 3;
            float width = Game1.WIDTH * 0.5f;
            float height = Game1.HEIGHT * .35f;


            Vector4[] UpDownPoints = new Vector4[XCount];


            Vector4[] LeftRightPoints = new Vector4[XCount];


            for (int i = 0; i < XCount; i++)
            {
                // With width = 0.5 * WIDTH the step is WIDTH / 6 and the offset is 0.25 * WIDTH,
                // so columns sit at about 0.25, 0.417 and 0.583 of WIDTH.
                UpDownPoints[i].X = (width / XCount) * i + (Game1.WIDTH - width) / 2;
                UpDownPoints[i].W = (width / XCount) * i + (Game1.WIDTH - width) / 2;

                UpDownPoints[i].Z = Game1.HEIGHT;
            }

            for (int i = 0; i < XCount; i++)
            {
                // Same rows as the bell: about 0.325, 0.442 and 0.558 of HEIGHT.
                LeftRightPoints[i].Y = (height / XCount) * i + (Game1.HEIGHT - height) / 2;
                LeftRightPoints[i].W = Game1.WIDTH;
                LeftRightPoints[i].Z = (height / XCount) * i + (Game1.HEIGHT - height) / 2;

            }

            int weaksize = 20;
            int weakcount = 5;

            // These two weak points are not added to the world here; they are only passed to the
            // boss object.
            ScriptFoe firstWeakness = new ScriptFoe(E.x, E.y, new Engine.masks.Circle(weaksize, -weaksize, -weaksize));
            ScriptFoe secondWeakness = new ScriptFoe(E.x, E.y, new Engine.masks.Circle(weaksize, -weaksize, -weaksize));

            SceneEventHandler se = new SceneEventHandler();
            Func<int, SceneEvent[]> populate = (n) => { return null; };
            int QueuedState = 0;


            List<int> actions = new List<int>();

            Action<int, int, Entity> init =
                (count, type, target) =>
                {
                    actions.Add(count);
                    actions.Add(0);
                    actions.Add(type);
                    actions.Add((int)target.INDEX.X);
                };


            int weakhp = 30;
            // Total HP is the sum over weak points, 30 * 5 = 150, assigned to HP, MAXHP and OLDHP.
            E.OLDHP = E.MAXHP = E.HP = weakhp * weakcount;

            for (int i = 0; i < weakcount; i++)
            {
                // Each of the five weak points is labelled manual, recorded in actions with count
                // 30 and type 8, kept in weakness and added to the world.
                ScriptFoe weak = new ScriptFoe(E.x, E.y, new Engine.masks.Circle(weaksize, -weaksize, -weaksize));
                weak.label = "manual";
                init(weakhp, 8, weak);
                weakness.Add(weak);
                FP.world.add(weak);
            }


            float jumpdelayghost = 0;


            E.UpdateScript = (e) =>
            {

            };

            float anim = 0;


            E.RenderScript = (g) =>
            {

            };
            // The fight itself runs in DrumBoss: it gets these locals and drives the hooks.
            DrumBoss boss = new DrumBoss();
            boss.E = E;
            boss.dir = dir;
            boss.jump = jump;
            boss.jumpdelay = jumpdelay;
            boss.amnt = amnt;
            boss.movespeed = movespeed;
            boss.p = p;
            boss.state = state;
            boss.activated = activated;
            boss.started = started;
            boss.bt = bt;
            boss.a = a as Bullet;
            boss.ShotPoint = ShotPoint;
            boss.chargecircle = chargecircle;
            boss.charge = charge;
            boss.layer = layer;
            boss.percent = percent;
            boss.inversepercent = inversepercent;
            boss.desiredX = desiredX;
            boss.desiredY = desiredY;
            boss.t = t;
            boss.bullett = bullett;
            boss.tsign = tsign;
            boss.weakness = weakness;
            boss.weakcount = weakcount;
            boss.secondWeakness = secondWeakness;
            boss.QueuedState = QueuedState;
            boss.se = se;
            // Unlike BELL, the boss shares the same actions list that init filled, so the five
            // entries of four ints each are visible to it.
            boss.actions = actions;
            boss.jumpdelayghost = jumpdelayghost;
            boss.deltat = deltat;
            boss.angle = angle;
            boss.tsign = tsign;
            boss.weaksize = weaksize;
            boss.weakcount = weakcount;
            boss.firstWeakness = firstWeakness;
            boss.secondWeakness = secondWeakness;
            populate = boss.Populate;
            boss.populate = populate;
            // Each weak point is configured with its index and the per-point HP of 30.
            for (int i = 0; i < weakness.Count; i++)
                boss.SetupWeakness(weakhp, i, weakness[i]);
            E.UpdateScript = boss.Update;
            E.RenderScript = boss.Render;
        }


        /// <summary>
        /// Builds a 54x54 bridge segment on _E; it is hit only by the player and forwards damage to
        /// the boss's OnDamaged.
        /// </summary>
        public static void BRIDGE(Entity _E)
        {

            ScriptFoe E = (ScriptFoe)_E;
            E.INDEX.W = -1;
            // The level size is set before dir, ShotPoint and the mask use it, so all three see
            // 54.
            E.levelWidth = E.levelHeight = 54;
            float dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));

            float jump = 0;
            float jumpdelay = 0;
            float amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;

            E.delay = -1;

            E.interuptable = true;

            string state = string.Empty;
            bool activated = true;
            bool started = false;

            E.ishazard = false;

            // Square mask covering the whole 54x54 area.
            E.mask = MasksPolygon.Square(E.levelWidth, E.levelHeight, 0, 0);
            E.img.visible = false;
            E.debugDraw = true;

            float bt = 0.0f;


            E.stepmask = CollideType.level;


            Entity a = null;


            Bullet b = null;
            Bullet c = null;



            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);


            Vector2 DesiredPoints = Vector2.Zero;


            AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum");

            /* PART IV : GRAPHICAL OBJECTS */

            Image img = new Image(Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Rectangle(0, 200, 54, 54));
            Image eye = new Image(Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Rectangle(56, 200, 32, 32));
            eye.centerOrigin();
            // canRemove false is also checked by BRIDGEHANDLER before it runs Die.
            E.canRemove = false;

            Image chargecircle = new Image(Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();
            int charge = 0;



            int layer = 1;

            float shotcharge = 0;



            float percent = FP.lerp(1, 0, E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, E.HP / (float)E.MAXHP);



            float desiredX = 32 * 1;
            float desiredheight = 0;
            float desiredY = (Game1.HEIGHT / 2);

            float t = 0;

            float bullett = 0f;
            float deltat = 0.5f;
            float angle = 0f;
            float tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();


            int XCount = 3;
            float width = Game1.WIDTH * 0.5f;
            float height = Game1.HEIGHT * .35f;

            SceneEventHandler se = new SceneEventHandler();
            Func<int, SceneEvent[]> populate = (n) => { return null; };
            int QueuedState = 0;


            List<int> actions = new List<int>();


            float jumpdelayghost = 0;


            // Only the player collides with this entity.
            E.type = CollideType.playeronly;

            float y = E.startY;


            Entity parent = null;

            // Forwards any damage to the parent's damagedscript when the parent is a ScriptFoe
            // with one set; parent is a captured local, and this hook is replaced by
            // boss.OnDamaged below.
            E.damagedscript = ((damage) =>
            {
                if (parent != null)
                    (parent as ScriptFoe)?.damagedscript?.Invoke(damage);
            }
            );

            // The segment has 50 HP.
            E.OLDHP = E.MAXHP = E.HP = 50;

            E.INDEX.Z = -1;

            // On destruction the segment removes itself from the world.
            E.destroyeffect = (() =>
            {
                FP.world.remove(E);
            }
            );


            bool _started = false;


            E.UpdateScript = (e) =>
            {


            };

            float anim = 0;

            E.RenderScript = (g) =>
            {

            };

            // The fight itself runs in BridgeScript: it gets these locals and drives the hooks.
            BridgeScript boss = new BridgeScript();
            boss.E = E;
            boss.dir = dir;
            boss.jump = jump;
            boss.jumpdelay = jumpdelay;
            boss.amnt = amnt;
            boss.movespeed = movespeed;
            boss.p = p;
            boss.state = state;
            boss.activated = activated;
            boss.started = started;
            boss.a = a as Bullet;
            boss.ShotPoint = ShotPoint;
            boss.img = img;
            boss.eye = eye;
            boss.chargecircle = chargecircle;
            boss.charge = charge;
            boss.layer = layer;
            boss.shotcharge = shotcharge;
            boss.percent = percent;
            boss.inversepercent = inversepercent;
            boss.desiredX = desiredX;
            boss.t = t;
            boss.bullett = bullett;
            boss.deltat = deltat;
            boss.tsign = tsign;
            boss.QueuedState = QueuedState;
            boss.se = se;
            boss.actions = actions;
            boss.jumpdelayghost = jumpdelayghost;
            // parent is still null here, so the boss receives a null parent.
            boss.parent = parent as ScriptFoe;
            boss._started = _started;
            populate = boss.Populate;
            boss.populate = populate;
            E.damagedscript = boss.OnDamaged;
            E.UpdateScript = boss.Update;
            E.RenderScript = boss.Render;
        }



        /// <summary>
        /// True when flags and flag share at least one set bit: flags 6 with flag 2 gives true,
        /// with flag 1 gives false; flag 3 against flags 2 gives true (any bit, not all), and flag
        /// 0 always gives false.
        /// </summary>
        public static bool hasflag(int flags, int flag)
        {
            return (flags & flag) != 0;
        }


        /// <summary>
        /// Builds the bridge handler fight on _E: an entity with 2 HP whose phase changes drive
        /// BridgeBossScript, with a lazy setup of two extra level-collision entities.
        /// </summary>
        public static void BRIDGEHANDLER(Entity _E)
        {

            ScriptFoe E = (ScriptFoe)_E;

            int Phase = -1;

            float dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));

            float jump = 0;
            float jumpdelay = 0;
            float amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;

            E.stepmask = CollideType.ground;

            E.delay = -1;

            E.layer = -3;
            E.interuptable = true;

            string state = string.Empty;
            bool activated = true;
            bool started = false;

            E.ishazard = false;


            float tt = 0f;


            E.mask = MasksPolygon.Square(E.levelWidth, E.levelHeight, 0, 0);


            float bt = 0.0f;

            float dd = 0.555f;


            E.stepmask = CollideType.level;


            Entity a = null;


            Bullet b = null;
            Bullet c = null;



            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);


            Vector2 DesiredPoints = Vector2.Zero;


            AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum");
            AddScript("bridge_circle", "", BULLETSCRIPTDIR + "bridge_circle.bum");
            AddScript("bridge_cross", "", BULLETSCRIPTDIR + "bridge_cross.bum");
            AddScript("bridge_horizontal", "", BULLETSCRIPTDIR + "bridge_horizontal.bum");
            AddScript("bridge_vertical", "", BULLETSCRIPTDIR + "bridge_vertical.bum");
            AddScript("bridge_snake", "", BULLETSCRIPTDIR + "bridge_snake.bum");



            /* PART IV : GRAPHICAL OBJECTS */

            Image chargecircle = new Image(Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();
            int charge = 0;



            int layer = 1;



            float percent = FP.lerp(1, 0, E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, E.HP / (float)E.MAXHP);



            float desiredX = 32 * 1;
            float desiredheight = 0;
            float desiredY = 0;

            // bridgedelta and BridgeForce are not declared in this method, so this reset touches
            // state outside it each time BRIDGEHANDLER runs.
            bridgedelta = -1;
            BridgeForce = Vector3.Zero;

            Entity[] bridges = null;

            float t = 0;

            float bullett = 0f;
            float deltat = 0.5f;
            float angle = 0f;
            float tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();
            Entity centerEnt = null;


            int XCount = 3;
            float width = Game1.WIDTH * 0.5f;
            float height = Game1.HEIGHT * .35f;

            int weaksize = 20;
            int weakcount = 5;

            ScriptFoe firstWeakness = new ScriptFoe(E.x, E.y, new Engine.masks.Circle(weaksize, -weaksize, -weaksize));
            ScriptFoe secondWeakness = new ScriptFoe(E.x, E.y, new Engine.masks.Circle(weaksize, -weaksize, -weaksize));


            SceneEventHandler se = new SceneEventHandler();
            Func<int, SceneEvent[]> populate = (n) => { return null; };
            int QueuedState = 0;


            List<int> actions = new List<int>();


            float jumpdelayghost = 0;

            // Registers a callback with Alarm.add and the argument 0.5 that returns the player to
            // idle and clears SecondCenter.
            NowherePatrol.Engine.Alarm.add(() =>
            {
                Scene.player.state = Act.idle;
                Scene.player.SecondCenter = false;
            }, 0.5f);


            // Overrides the layer -3 set earlier.
            E.layer = -5;

            // Two HP, so at most two damaging phase changes can happen before HP reaches 0.
            E.OLDHP = E.MAXHP = E.HP = 2;

            E.destroyeffect = (() =>
            {
            });

            // centerEnt is never assigned in this method, so the else branch runs: it plays
            // "COLOR" and shows bridges[0]. That branch needs bridges to exist, so it may only run
            // after the update hook has built them; the other branch names the animation after
            // Phase, such as "-1", and starts at index 1 to skip E.
            E.PhaseChange = (() =>
            {
                if (centerEnt != null)
                {
                    (centerEnt.graphic as Spritemap)?.play(Phase.ToString());
                    for (int i = 1; i < bridges.Count(); i++)
                        (bridges[i].graphic as Spritemap)?.play(Phase.ToString());
                }
                else
                {
                    (E.graphic as Spritemap)?.play("COLOR");
                    bridges[0].visible = true;
                }
            });


            E.UpdateScript = (e) =>
            {
                // Builds the bridge entities on the first update only; bridges stays non-null
                // afterwards, so the block never repeats.
                if (bridges == null)
                {
                    E.img.visible = false;
                    // Index 0 is the handler itself and indices 1 and 2 are new entities added to
                    // the world.
                    bridges = new Entity[3] { E, new Entity(), new Entity() };
                    FP.world.add(bridges[1]);
                    FP.world.add(bridges[2]);


                    E.type = CollideType.level;
                    bridges[1].type = CollideType.level;
                    bridges[2].type = CollideType.level;


                    bridges[1].layer = -5;
                    bridges[2].layer = -5;


                    for (int i = 0; i < bridges.Length; i++)
                    {
                        Entity d = bridges[i];
                        // Each bridge gets a 448x256 hitbox (64*7 by 64*4).
                        d.width = 64 * 7;
                        d.height = 64 * 4;

                        // The level size is cleared so the bridges keep only the hitbox size.
                        d.levelWidth = d.levelHeight = 0;
                    }



                    // PhaseChange runs after bridges exists, so bridges[0] is valid inside it.
                    E.PhaseChange();
                }
            };

            float anim = 0;

            E.RenderScript = (g) =>
            {

            };

            // The fight itself runs in BridgeBossScript: it gets these locals and drives the hooks.
            BridgeBossScript boss = new BridgeBossScript();
            boss.E = E;
            boss.Phase = Phase;
            boss.dir = dir;
            boss.jump = jump;
            boss.jumpdelay = jumpdelay;
            boss.amnt = amnt;
            boss.movespeed = movespeed;
            boss.p = p;
            boss.state = state;
            boss.activated = activated;
            boss.started = started;
            boss.bt = bt;
            boss.a = a as Bullet;
            boss.ShotPoint = ShotPoint;
            boss.chargecircle = chargecircle;
            boss.charge = charge;
            boss.layer = layer;
            boss.percent = percent;
            boss.inversepercent = inversepercent;
            boss.t = t;
            boss.bullett = bullett;
            boss.deltat = deltat;
            boss.tsign = tsign;
            boss.se = se;
            boss.QueuedState = QueuedState;
            boss.actions = actions;
            boss.jumpdelayghost = jumpdelayghost;
            populate = boss.Populate;
            boss.populate = populate;
            // Setup runs before the hooks below are assigned.
            boss.Setup();
            // NextPhase moves on while HP is left; the fatal hit runs the death (Die) once.
            E.PhaseChange = () => { boss.NextPhase(); if (E.HP <= 0 && E.canRemove) boss.Die(); };
            E.UpdateScript = boss.Update;
            E.RenderScript = boss.Render;
        }
    }
}
