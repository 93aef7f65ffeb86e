/*
 * Sets up four boss fights on existing entities. KETTLE, FLYER, NINE and PILLAR each cast the
 * entity to ScriptFoe and set its layer, full-level mask, step mask and HP. Each then registers
 * the bullet scripts its attacks use by name and builds the graphics and helper objects. Last,
 * each copies its locals into a boss object (ChargerBoss, FlyerBoss, ClimberBoss or RookBoss) and
 * points the entity's hooks at that object's methods, replacing the delegates assigned earlier.
 * PhaseChange shows a clear notice and queues a delayed white flash, convert ramps a charge toward
 * 1 over time, and ShotWarn emits a ring of warning effects every 15 ticks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;

namespace NowherePatrol {
    public partial class EntityScripts : Script {

        /// <summary>
        /// Builds the ChargerBoss fight on the given entity, which must be a ScriptFoe or the cast
        /// throws InvalidCastException. Only the update and phase-change hooks go to the boss
        /// object; the render hook keeps the delegate assigned further down.
        /// </summary>
        public static void KETTLE(Entity _E) {
            ScriptFoe E = (ScriptFoe)_E;
            // ChargerBoss opens in phase 0 with its entrance, which moves it on to phase 1.
            int Phase = 0;

            // Half the level width is added before the sign is taken, which moves the turning
            // point. With E.x 200 and a level width of 160, a player at x 130 gives 130 - 200 + 80
            // = 10, so dir is 1; a player at x 100 gives -20, so dir is -1.
            int dir = FP.sign((Scene.player.x - E.x + E.levelWidth / 2));
            float jump = 0;
            float jumpdelay = 0;
            float amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;

            E.stepmask = CollideType.ground;
            E.delay = -1;
            E.layer = -3;

            E.interuptable = true;
            string state = "";

            bool activated = true;
            bool started = false;

            E.ishazard = false;


            // The collision mask is a square the size of the whole level, levelWidth by
            // levelHeight, rather than the size of the boss sprite.
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight, 0, 0);
            float bt = 0;
            float _marker = 0.555f;

            // Overwrites the ground step mask set a few lines up, so level is the step mask the
            // fight starts with.
            E.stepmask = CollideType.level;

            ScriptFoe focus = null;

            Bullet tangle = null;
            Bullet swipetangle = null;
            // Horizontally centred in the level and a little below the middle: with a levelHeight
            // of 90 the point sits at y 50.
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 1.8f);
            Vector2 handcenter = Vector2.Zero;
            // Registers the bullet script file, found under BULLETSCRIPTDIR, under the name
            // "testbullet".
            NowherePatrol.Entities.Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum", true);

            Image testvisible = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
            testvisible.centerOrigin();

            Image img = new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Rectangle(0, 328, 80, 80));
            img.centerOrigin();

            // A 128 by 32 strip cut into 32 by 32 frames, which gives four hand frames side by
            // side.
            Spritemap hands = new Spritemap(img.texture, new Rectangle(0, 408, 128, 32), 32, 32);
            hands.centerOrigin();

            Image wing = new Image(img.texture, new Rectangle(80, 328, 32, 32));
            wing.centerOrigin();
            // After centring, the X origin is moved to the left edge, so the wing pivots at its
            // root while staying centred vertically.
            wing.origin.X = 0;


            Image clapper = new Image(img.texture, new Rectangle(80, 360, 16, 16));
            clapper.centerOrigin();

            ModelGraphic face = new ModelGraphic(Game1.Request<Model>("graphics/entity/mob/plane"), Game1.Request<Texture2D>("graphics/entity/mob/bellface"));
            // Keeps the transform of the model bone named "Plane" as the face's base world matrix.
            Matrix faceWorld = face.model.Bones["Plane"].Transform;

            int charge = 0;
            int layer = 1;
            float shotcharge = 0;

            // Both ratios use the HP and MAXHP the entity has at this point, before HP is reset to
            // 3 below. With HP 1 of 4 the ratio is 0.25, so percent is 0.75 and inversepercent is
            // 0.25. A MAXHP of 0 makes the float division give NaN or infinity.
            float percent = FP.lerp(1f, 0f, E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0f, 1f, E.HP / (float)E.MAXHP);

            // With a width of 40, maxwidth is 44, so the boss's desired X offset starts at -44 and
            // its desired Y at minus half its height.
            float maxwidth = E.width * 1.1f;
            float desiredX = -maxwidth;
            float desiredY = -E.halfHeight;

            // bridgedelta and BridgeForce are fields of the class rather than locals, so they are
            // shared by every script here. KETTLE, FLYER and NINE reset them at setup; PILLAR does
            // not.
            bridgedelta = -1f;
            BridgeForce = Vector3.Zero;

            Entity[] bridges = null;

            float t = 0;
            float bullett = 0;
            float deltat = 0.5f;

            float speeddowndelay = 0f;
            float tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();

            ScriptFoe firstWeakness;
            ScriptFoe secondWeakness;

            int cleavepoints = 3;

            float centerX = Game1.WIDTH * 0.5f;
            float centerY = Game1.HEIGHT * 0.35f;

            int weaknessradius = 20;
            int hitboxwidth = 5;

            firstWeakness = new ScriptFoe(E.x, E.y, new Circle(weaknessradius, -weaknessradius, -weaknessradius));
            secondWeakness = new ScriptFoe(E.x, E.y, new Circle(weaknessradius, -weaknessradius, -weaknessradius));

            // The as-cast leaves cam null when no entity is named "CENTER" or when that entity is
            // not a CameraLock.
            CameraLock cam = FP.GetEntity("CENTER") as CameraLock;

            SceneEventHandler se = new SceneEventHandler();
            ChargerBoss boss = new ChargerBoss();
            // The delegate is bound to this boss instance, so whatever calls populate later gets
            // this boss's scene events.
            Func<int, SceneEvent[]> populate = boss.Populate;
            int QueuedState = 0;
            List<int> actions = new List<int>();


            float jumpdelayghost = 0f;

            E.layer = -2;

            // The chained assignment gives HP, MAXHP and OLDHP the same value of 3.
            E.OLDHP = E.MAXHP = E.HP = 3.0f;
            E.destroyeffect = delegate {
                
            };
            E.destroyscript = delegate {


            };
            float xdif = 0f;
            float ydif = 0f;

            float prevx = 0f;
            float prevy = 0f;

            E.PhaseChange = delegate {
            };
            E.UpdateScript = delegate {

            };
            E.RenderScript = delegate (SpriteBatch T) {

            };
            // The fight itself runs in ChargerBoss: it gets these locals and drives the hooks.
            boss.E = E;
            // Value-type locals such as Phase, t and dir are copied into the boss, so later
            // changes on either side do not reach the other. The lists, the graphics and the event
            // handler are shared references.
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
            boss.ShotPoint = ShotPoint;
            boss.charge = charge;
            boss.layer = layer;
            boss.shotcharge = shotcharge;
            boss.percent = percent;
            boss.inversepercent = inversepercent;
            boss.maxwidth = maxwidth;
            boss.desiredX = desiredX;
            boss.desiredY = desiredY;
            boss.t = t;
            boss.bullett = bullett;
            boss.deltat = deltat;
            boss.tsign = tsign;
            boss.cam = cam;
            boss.se = se;
            boss.QueuedState = QueuedState;
            boss.actions = actions;
            boss.jumpdelayghost = jumpdelayghost;
            boss.xdif = xdif;
            boss.ydif = ydif;
            boss.prevx = prevx;
            boss.prevy = prevy;
            boss.body = img;
            boss.populate = populate;
            // Replaces the empty update delegate assigned above. From here on, each update of the
            // entity runs the boss's Think.
            E.UpdateScript = boss.Think;
            // Phase_Next moves on while HP is left; the fatal hit runs the death (Phase_4) once.
            E.PhaseChange = () => { boss.Phase_Next(); if (E.HP <= 0 && E.canRemove) boss.Phase_4(); };
        }


        /// <summary>
        /// Builds the FlyerBoss fight. It also hands the hands, wing, clapper and face graphics to
        /// the boss, along with the rope and glow entities, and gives the boss both the update and
        /// the render hooks.
        /// </summary>
        public static void FLYER(Entity _E) {
            ScriptFoe E = (ScriptFoe)_E;
            int Phase = 0;
            // The fight runs in bonus mode only when the entity's INDEX.W is exactly 1.
            bool bonus = E.INDEX.W == 1;

            int dir = FP.sign((Scene.player.x - E.x + E.levelWidth / 2));
            float jump = 0;
            float jumpdelay = 0;
            float amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;

            E.stepmask = CollideType.ground;
            E.delay = -1;
            E.layer = -4;

            E.interuptable = true;
            string state = "";

            bool activated = true;
            bool started = false;

            E.ishazard = false;


            E.mask = Polygon.Square(E.levelWidth, E.levelHeight, 0, 0);
            float bt = 0;
            float _marker = 0.555f;

            E.stepmask = CollideType.level;

            ScriptFoe cam = null;

            Bullet tangle = null;
            Bullet swipetangle = null;
            // The same point as KETTLE's, 8 pixels lower.
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 1.8f + 8);

            NowherePatrol.Entities.Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum", true);


            // Registers the ten flyer attack scripts by name. Each name matches its file name
            // under BULLETSCRIPTDIR.
            NowherePatrol.Entities.Global.AddScript("flyer_beamer", "", BULLETSCRIPTDIR + "flyer_beamer.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_doublespiral", "", BULLETSCRIPTDIR + "flyer_doublespiral.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_laserfan", "", BULLETSCRIPTDIR + "flyer_laserfan.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_upshot", "", BULLETSCRIPTDIR + "flyer_upshot.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_swipe", "", BULLETSCRIPTDIR + "flyer_swipe.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_spiralringswim", "", BULLETSCRIPTDIR + "flyer_spiralringswim.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_rayshow", "", BULLETSCRIPTDIR + "flyer_rayshow.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_rayclap", "", BULLETSCRIPTDIR + "flyer_rayclap.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_heartshield", "", BULLETSCRIPTDIR + "flyer_heartshield.bum", true);
            NowherePatrol.Entities.Global.AddScript("flyer_heartknife", "", BULLETSCRIPTDIR + "flyer_heartknife.bum", true);


            Image testvisible = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
            testvisible.centerOrigin();

            Image img = new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Rectangle(0, 328, 80, 80));
            img.centerOrigin();

            Spritemap hands = new Spritemap(img.texture, new Rectangle(0, 408, 128, 32), 32, 32);
            hands.centerOrigin();

            Image wing = new Image(img.texture, new Rectangle(80, 328, 32, 32));
            wing.centerOrigin();
            wing.origin.X = 0;


            Image clapper = new Image(img.texture, new Rectangle(80, 360, 16, 16));
            clapper.centerOrigin();

            ModelGraphic face = new ModelGraphic(Game1.Request<Model>("graphics/entity/mob/plane"), Game1.Request<Texture2D>("graphics/entity/mob/bellface"));
            Matrix faceWorld = face.model.Bones["Plane"].Transform;

            int charge = 0;
            int layer = 1;
            float shotcharge = 0;

            float percent = FP.lerp(1f, 0f, E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0f, 1f, E.HP / (float)E.MAXHP);

            // The desired offset starts 32 to the right and level vertically, unlike KETTLE's
            // negative width-based offset.
            float desiredX = 32;
            float desiredY = 0;

            bridgedelta = -1f;
            BridgeForce = Vector3.Zero;

            Entity[] bridges = null;

            // t starts at 1000 here, where the other bosses start it at 0.
            float t = 1000;
            float bullett = 0;
            float deltat = 0.5f;

            float speeddowndelay = 0f;
            float tsign = 0.5f;

            List<ScriptFoe> hits = new List<ScriptFoe>();

            Entity centerEnt = null;

            int cleavepoints = 3;

            float centerX = Game1.WIDTH * 0.5f;
            float centerY = Game1.HEIGHT * 0.35f;

            int weaknessradius = 20;
            int hitboxwidth = 5;

            // Builds three evenly spaced lines across the middle of the screen. In vertical, X and
            // W hold the same position and Z holds the screen height. In horizontal, Y and Z hold
            // the same position and W holds the screen width.
            Vector4[] vertical = new Vector4[cleavepoints];
            Vector4[] horizontal = new Vector4[cleavepoints];
            for (int i = 0; i < cleavepoints; i++) {
                // With a WIDTH of 480, centerX is 240, the spacing is 240 / 3 = 80 and the offset
                // is (480 - 240) / 2 = 120. That gives 120, 200 and 280, so the three lines begin
                // at the quarter mark and stop one spacing short of three quarters.
                vertical[i].X = centerX / cleavepoints * i + (Game1.WIDTH - centerX) / 2f;
                vertical[i].W = centerX / cleavepoints * i + (Game1.WIDTH - centerX) / 2f;
                vertical[i].Z = Game1.HEIGHT;
            }
            for (int i = 0; i < cleavepoints; i++) {
                // With a HEIGHT of 270, centerY is 94.5, the spacing is 31.5 and the offset is
                // 87.75. That gives 87.75, 119.25 and 150.75.
                horizontal[i].Y = centerY / cleavepoints * i + (Game1.HEIGHT - centerY) / 2f;
                horizontal[i].W = Game1.WIDTH;
                horizontal[i].Z = centerY / cleavepoints * i + (Game1.HEIGHT - centerY) / 2f;
            }

            weaknessradius = 20;
            hitboxwidth = 5;

            ScriptFoe _top = new ScriptFoe(E.x, E.y, new Circle(weaknessradius, -weaknessradius, -weaknessradius));
            ScriptFoe _bottom = new ScriptFoe(E.x, E.y, new Circle(weaknessradius, -weaknessradius, -weaknessradius));

            SceneEventHandler se = new SceneEventHandler();
            FlyerBoss boss = new FlyerBoss();
            Func<int, SceneEvent[]> populate = boss.Populate;
            int QueuedState = 0;
            List<int> actions = new List<int>();


            float jumpdelayghost = 0f;

            Alarm.add(delegate { }, 0.5f);
            E.layer = -2;

            E.OLDHP = E.MAXHP = E.HP = 3.0f;
            E.destroyeffect = delegate {
                
            };
            E.destroyscript = delegate {


            };
            bool phasetwosound = true;
            E.PhaseChange = delegate {
            
            };
            E.UpdateScript = delegate {
                



            };
            float xdif = 0f;
            float ydif = 0f;

            float prevx = 0f;
            float prevy = 0f;

            float xt = 0f;
            float yt = 0f;

            // glow is null when no entity is named "glow" or when that entity is not a
            // TileContainer.
            TileContainer glow = FP.GetEntity("glow") as TileContainer;         

            float t2 = 0f;
            // The level must hold an entity named "clapper" that is a Rope. Otherwise the as-cast
            // gives null and the next line throws a NullReferenceException.
            Rope clapperverlet = FP.GetEntity("clapper") as Rope;
            clapperverlet.visible = false;
            bool docharge = false;
            int[] randframe = new int[2];
            // Holds the entity's centre as it is at setup time; it is a copy and does not follow
            // the entity afterwards.
            Vector2 handcenter = E.Center;

            E.RenderScript = delegate (SpriteBatch T) {
            
            };
            // The fight itself runs in FlyerBoss: it gets these locals and drives the hooks.
            boss.E = E;
            boss.Phase = Phase;
            boss.bonus = bonus;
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
            boss.ShotPoint = ShotPoint;
            boss.hands = hands;
            boss.wing = wing;
            boss.clapper = clapper;
            boss.face = face;
            boss.charge = charge;
            boss.layer = layer;
            boss.shotcharge = shotcharge;
            boss.percent = percent;
            boss.inversepercent = inversepercent;
            boss.desiredX = desiredX;
            boss.desiredY = desiredY;
            boss.bridges = bridges;
            boss.t = t;
            boss.bullett = bullett;
            boss.deltat = deltat;
            boss.tsign = tsign;
            boss.centerEnt = centerEnt;
            boss.se = se;
            boss.QueuedState = QueuedState;
            boss.actions = actions;
            boss.jumpdelayghost = jumpdelayghost;
            boss.xdif = xdif;
            boss.ydif = ydif;
            boss.prevx = prevx;
            boss.prevy = prevy;
            boss.xt = xt;
            boss.yt = yt;
            boss.glow = glow;
            boss.clapperverlet = clapperverlet;
            boss.docharge = docharge;
            boss.randframe = randframe;
            boss.handcenter = handcenter;
            boss.body = img;
            boss.populate = populate;
            // Both update and render now run in the boss, replacing the empty delegates assigned
            // above.
            E.UpdateScript = boss.Update;
            E.RenderScript = boss.Render;
            // NextPhase moves on while HP is left; the fatal hit runs the death (OnDeath) once.
            E.PhaseChange = () => { boss.NextPhase(); if (E.HP <= 0 && E.canRemove) boss.OnDeath(); };
        }

        /// <summary>
        /// Builds the ClimberBoss fight with 4 HP. Two strip-shaped weak points are placed into the
        /// world at setup. Unlike the other bosses, phase changes here only trigger the death.
        /// </summary>
        public static void NINE(Entity _E) {



            ScriptFoe E = (ScriptFoe)_E;
            int Phase = 0;


            int dir = FP.sign((Scene.player.x - E.x + E.levelWidth / 2));
            float jump = 0;
            float jumpdelay = 0;
            float amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;

            E.stepmask = CollideType.ground;
            E.delay = -1;
            E.layer = -3;

            E.interuptable = true;
            string state = "";

            bool activated = true;
            bool started = false;

            E.ishazard = false;


            float prevy = 0f;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight, 0, 0);
            float bt = 0;
            float _marker = 0.555f;

            E.stepmask = CollideType.level;

            ScriptFoe focus = null;

            Bullet tangle = null;
            Bullet swipetangle = null;
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 handcenter = Vector2.Zero;
            NowherePatrol.Entities.Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum", true);

            NowherePatrol.Entities.Global.AddScript("climber_barrier", "", BULLETSCRIPTDIR + "climber_barrier.bum", true);
            NowherePatrol.Entities.Global.AddScript("climber_basicspiral", "", BULLETSCRIPTDIR + "climber_basicspiral.bum", true);
            NowherePatrol.Entities.Global.AddScript("climber_heartring", "", BULLETSCRIPTDIR + "climber_heartring.bum", true);
            NowherePatrol.Entities.Global.AddScript("climber_laserswipe", "", BULLETSCRIPTDIR + "climber_laserswipe.bum", true);
            NowherePatrol.Entities.Global.AddScript("climber_spiralbomb", "", BULLETSCRIPTDIR + "climber_spiralbomb.bum", true);
            NowherePatrol.Entities.Global.AddScript("climber_shot", "", BULLETSCRIPTDIR + "climber_shot.bum", true);



            Image chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();

            int charge = 0;
            int layer = 1;

            float percent = FP.lerp(1f, 0f, E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0f, 1f, E.HP / (float)E.MAXHP);

            float desiredX = 0;
            float desiredY = 32;
            bridgedelta = -1f;
            BridgeForce = Vector3.Zero;

            Entity[] bridges = null;

            float t = 0;
            float bullett = 0;
            float deltat = 0.5f;

            float speeddowndelay = 0f;
            float tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();
            Entity centerEnt = null;

            int cleavepoints = 3;

            // Each weak point uses a tall, thin 16 by 180 square mask, placed at the boss's
            // position.
            ScriptFoe firstWeakness = new ScriptFoe(E.x, E.y, Polygon.Square(16, 180));
            ScriptFoe secondWeakness = new ScriptFoe(E.x, E.y, Polygon.Square(16, 180));

            // This boss looks its camera up under "CAM", where KETTLE uses "CENTER"; a missing or
            // non-CameraLock entity leaves cam null.
            CameraLock cam = FP.GetEntity("CAM") as CameraLock;

            SceneEventHandler se = new SceneEventHandler();
            ClimberBoss boss = new ClimberBoss();
            // Binds PopulateScene_Jumper rather than a Populate method, so scene events for this
            // fight come from that method.
            Func<int, SceneEvent[]> populate = boss.PopulateScene_Jumper;
            int QueuedState = 0;
            List<int> actions = new List<int>();


            // Stores a slanted segment on the entity, running from its position to w along X (in
            // the direction of sign) and w upward, then moves the end 50 back down. With w = 100,
            // sign = -1 and position (200, 300), INDEX becomes (200, 300, 100, 250).
            Action<float, int, Entity> addWeakness = delegate (float w, int sign, Entity add) {

                add.INDEX = new Vector4(add.x, add.y, add.x + w * sign, add.y - w);
                add.INDEX.W+= 50;
                return;
            };

            // The label is set before the foe enters the world, so it carries "manual" from its
            // first update.
            firstWeakness.label = "manual";
            addWeakness(100, -1, firstWeakness);
            // The weak points are added to the world as separate entities, so they exist apart
            // from E and from the boss object.
            FP.world.add(firstWeakness);
            secondWeakness.label = "manual";
            addWeakness(100, 1, secondWeakness);
            FP.world.add(secondWeakness);

            // Replaces the empty list created earlier with one holding just the two weak points,
            // left first and then right.
            weakness = new List<ScriptFoe>() { firstWeakness, secondWeakness };

            float jumpdelayghost = 0f;

            Alarm.add(delegate { }, 0.01f);
            // This is the last layer assignment, so -5 replaces the -3 set near the top.
            E.layer = -5;

            // This fight gets 4 HP, where KETTLE, FLYER and PILLAR get 3.
            E.OLDHP = E.MAXHP = E.HP = 4.0f;
            E.destroyeffect = delegate {
                
            };
    

            E.UpdateScript = delegate {

            };



            float visdelta = 0f;

            E.RenderScript = delegate (SpriteBatch T) {
          
            };
            // The fight itself runs in ClimberBoss: it gets these locals and drives the hooks.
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
            boss.deltat = deltat;
            boss.tsign = tsign;
            boss.weakness = weakness;
            boss.centerEnt = centerEnt;
            boss.firstWeakness = firstWeakness;
            boss.secondWeakness = secondWeakness;
            boss.cam = cam;
            boss.se = se;
            boss.QueuedState = QueuedState;
            boss.actions = actions;
            boss.jumpdelayghost = jumpdelayghost;
            boss.populate = populate;
            // tangle has not been assigned since its declaration, so boss.a starts out null.
            boss.a = tangle;
            // Called with the same width of 100 and the same signs as the addWeakness calls above:
            // -1 for the first weak point and 1 for the second.
            boss.MakeAWarn(100, -1, firstWeakness);
            boss.MakeAWarn(100, 1, secondWeakness);
            // Update runs BossScript and render runs PostRenderScript, replacing the empty
            // delegates set above.
            E.UpdateScript = boss.BossScript;
            // BossScript changes the phases itself; the fatal hit runs the death (BossKillCommand) once.
            E.PhaseChange = () => { if (E.HP <= 0 && E.canRemove) boss.BossKillCommand(); };
            E.RenderScript = boss.PostRenderScript;
        }

        /// <summary>
        /// Shows the clear notice and the elapsed time only when flash is set. The white flash
        /// that follows runs in every case.
        /// </summary>
        public static void PhaseChange(bool flash = true, Entity E = null) {
            // The green "Clear!!" text comes first, then the elapsed time from
            // LevelRecord.TimeString(Global.current), as two separate notices.
            if (flash) {
                ScoreNotify("[color=green]Clear!![/]");
                ScoreNotify(LevelRecord.TimeString(Global.current));
            }

            // Each call makes its own handler, so calling this twice starts two independent flash
            // queues.
            SceneEventHandler se = new SceneEventHandler();

            int cleared = 0;
            // The queue waits first, then runs the timed event: a white flash at its start. The
            // level itself is ended by the boss (EndLevel or Global.TestEnt.Proxy(1)) after its
            // death sequence.
            se.AddList(new SceneEvent[] {
                Events.Wait(5),

                Events.EasyEvent(15, delegate { Global.WhiteFlash = new Vector2(1f, 0.05f); }, delegate { }, delegate {
                    }, false)

            });

            se.Start();
        }

        /// <summary>
        /// Ramps charge toward 1 by World.Elapsed * 60 / t per call and clamps the result to the
        /// range 0 to 1.
        /// </summary>
        public static void convert(ref float charge, float t) {
            // With t = 30 and an Elapsed of 1/60, each call adds 1/30, so charge goes from 0 to
            // full in 30 calls. A t of 0 makes the step infinite, which the clamp turns into a
            // full charge, and a negative t drains charge toward 0.
            charge = FP.clamp(charge + World.Elapsed * (60f / t), 0, 1f);
        }




        /// <summary>
        /// Builds the RookBoss fight on a tower model with a face plane. This is the only boss here
        /// marked as a hazard. It also hands a damaged hook to the boss and does not reset the
        /// shared bridge fields.
        /// </summary>
        public static void PILLAR(Entity _E) {



            ScriptFoe E = (ScriptFoe)_E;
            ModelGraphic img = new ModelGraphic(Game1.Request<Model>("graphics/entity/mob/tower"), Game1.Request<Texture2D>("graphics/entity/mob/rooktexture"));
            Graphic face = new ModelGraphic(Game1.Request<Model>("graphics/entity/mob/plane"), Game1.Request<Texture2D>("graphics/entity/mob/rookface"));
            int Phase = 0;


            int dir = FP.sign((Scene.player.x - E.x + E.levelWidth / 2));
            float jump = 0;
            float jumpdelay = 0;
            float amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;

            E.stepmask = CollideType.ground;
            E.delay = -1;
            E.layer = -3;

            E.interuptable = true;
            string state = "";

            bool activated = true;
            bool started = false;

            // The only one of the four set as a hazard; the others set ishazard to false.
            E.ishazard = true;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight, 0, 0);
            float bt = 0;
            float _marker = 0.555f;

            E.stepmask = CollideType.level;

            ScriptFoe focus = null;

            Bullet tangle = null;
            Bullet swipetangle = null;
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 handcenter = Vector2.Zero;
            NowherePatrol.Entities.Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum", true);

            NowherePatrol.Entities.Global.AddScript("bounce_laser", "", BULLETSCRIPTDIR + "pillar_bouncelaser.bum", true);
            NowherePatrol.Entities.Global.AddScript("heart_ring", "", BULLETSCRIPTDIR + "pillar_heartring.bum", true);
            NowherePatrol.Entities.Global.AddScript("pillar_shockwave", "", BULLETSCRIPTDIR + "pillar_shockwave.bum", true);
            NowherePatrol.Entities.Global.AddScript("pillar_shockwave_top", "", BULLETSCRIPTDIR + "pillar_shockwave_top.bum", true);
            NowherePatrol.Entities.Global.AddScript("pillar_pentagram", "", BULLETSCRIPTDIR + "pillar_pentagram.bum", true);


            Image chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();


            // charge and layer are floats here, where the other bosses use ints, and altcharge
            // adds a second charge value.
            float charge = 0;
            float layer = 1;
            float altcharge = 0f;

            float percent = FP.lerp(1f, 0f, E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0f, 1f, E.HP / (float)E.MAXHP);

            float maxwidth = 32;
            float desiredX = 0;
            float desiredY = 0;

            float t = 0;
            float bullett = 0;
            float deltat = 0.5f;

            float speeddowndelay = 0f;
            float tsign = 0.5f;


            List<ScriptFoe> weakness = new List<ScriptFoe>();
            Entity centerEnt = null;

            int cleavepoints = 3;

            float centerX = Game1.WIDTH * 0.5f;
            float centerY = Game1.HEIGHT * 0.35f;


            CameraLock cam = null;

            Vector2 campos = Vector2.Zero;

            float oneoff = 0f;
            bool resetfrompenta = false;
            SceneEventHandler se = new SceneEventHandler();
            RookBoss boss = new RookBoss();
            Func<int, SceneEvent[]> populate = boss.Populate;
            int QueuedState = 0;
            List<int> actions = new List<int>();

            float jumpdelayghost = 0f;

            // The int 3 is converted to float for HP, MAXHP and OLDHP.
            E.OLDHP = E.MAXHP = E.HP = 3;

            // The empty damaged delegate is replaced by boss.Damaged further down, before setup
            // returns.
            E.damagedscript = delegate (float amount) {
                
            };
            E.destroyeffect = delegate {
                
            };

            float dif = 0f;
            float smalldif = 0;

            float prevx =0;

            float offsett = 0;

            float osos = 0;
            bool updatehp = true;
            int invinc = 0;


            E.PhaseChange = delegate {




            };
            E.UpdateScript = delegate {

            };


            float s = 0;

            // Draws the tower at full scale with the Outline shader.
            img.scale = 1f;
            img.shader = NowherePatrol.Entities.Global.Outline;
            int alpha = 0;

            // Stretches the tower 2 percent taller than its width.
            img.Scale.Y = 1.02f;
            E.RenderScript = delegate (SpriteBatch T) {

            };      
            // The fight itself runs in RookBoss: it gets these locals and drives the hooks.
            boss.E = E;
            boss.img = img;
            boss.Phase = Phase;
            boss.dir = dir;
            boss.jump = jump;
            boss.jumpdelay = jumpdelay;
            boss.movespeed = movespeed;
            boss.p = p;
            boss.state = state;
            boss.activated = activated;
            boss.started = started;
            boss.bt = bt;
            boss.ShotPoint = ShotPoint;
            boss.chargecircle = chargecircle;
            boss.charge = charge;
            boss.layer = layer;
            boss.altcharge = altcharge;
            boss.percent = percent;
            boss.inversepercent = inversepercent;
            boss.desiredY = desiredY;
            boss.t = t;
            boss.bullett = bullett;
            boss.deltat = deltat;
            boss.tsign = tsign;
            boss.cam = cam;
            boss.campos = campos;
            boss.oneoff = oneoff;
            boss.resetfrompenta = resetfrompenta;
            boss.se = se;
            boss.QueuedState = QueuedState;
            boss.actions = actions;
            boss.jumpdelayghost = jumpdelayghost;
            boss.dif = dif;
            boss.smalldif = smalldif;
            boss.prevx = prevx;
            boss.offsett = offsett;
            boss.osos = osos;
            boss.updatehp = updatehp;
            boss.invinc = invinc;
            boss.populate = populate;
            // The cast succeeds because face was built as a ModelGraphic, even though it is
            // declared as Graphic.
            boss.face = (ModelGraphic)face;
            // Damage taken by the entity now goes to the boss's Damaged method.
            E.damagedscript = boss.Damaged;
            // ChangePhase turns a fatal hit into the bonus round or the next phase; with no bonus left, Die runs the death once.
            E.PhaseChange = () => { boss.ChangePhase(); if (E.HP <= 0 && E.canRemove) boss.Die(); };
            // Update and render go to the boss, replacing the empty delegates set above.
            E.UpdateScript = boss.Update;
            E.RenderScript = boss.Render;
        }








        /// <summary>
        /// Draws a ring of seven warning effects around P. The radius defaults to 64 and each
        /// effect gets chargemax.
        /// </summary>
        public static void ShotWarn(Vector2 P, float radius = 64f) {
            // Emits only on ticks where Scene.t is a multiple of 15, so a caller running every
            // tick gets a fresh ring each 15 ticks.
            if (Scene.t % 15 == 0) {
                float count = 7;
                // count is a float, so the spacing is 360 / 7, about 51.43 degrees, with no
                // integer truncation.
                float delta = 360 / count;
                float start = FP.rand(360);
                // The post-decrement loop runs seven times, for i = 6 down to 0. With a random
                // start of 10, the angles run from about 318.6 down to 10.
                int i = (int)count;
                while (i-- > 0) {
                    // Each effect's position is jittered by FP.randrange(2) on both axes. Its
                    // angle is start + delta * i, and its last two parameters are chargemax and
                    // -1.
                    Scene.Emit.play(FX.ReverseShrink, FP.array<float>(new float[] { P.X + FP.randrange(2), P.Y + FP.randrange(2), radius, start + delta * i, chargemax, -1 }), FX.WarningBigAnim, true);
                }



            }
        }
    }
}
