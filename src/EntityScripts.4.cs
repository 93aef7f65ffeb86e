using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NowherePatrol {
    public partial class EntityScripts : Script {
        public static void PILLARHANDLER(Entity _E) {
            ScriptFoe E = (ScriptFoe)_E;
            // Compares the player with a point half a level width left of E.x. With E.x 100,
            // levelWidth 64 and player.x 80, the sum is 80 - 100 + 32 = 12, so dir is 1.
            // levelWidth / 2 is integer division, so 65 gives 32.
            int dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));
            float jump = 0, jumpdelay = 0, amnt = 0;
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

            float bodyrotation = 0;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float floatadd = 0;
            float floatleng = 0.555f;

            // Overrides the ground stepmask set above. Only this value remains.
            E.stepmask = CollideType.level;

            Entity a = null;
            Bullet crap1 = null, crap2 = null;
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 fireang = Vector2.Zero;

            Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum");

            Image chargecircle = new Image(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/effect/fx1"),
                                new Microsoft.Xna.Framework.Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();

            int charge = 0;

            int layer = 1;

            // These run before HP and MAXHP are set below, so they use whatever the entity held on
            // entry. A MAXHP of 0 makes the float division give NaN or Infinity.
            float percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
            float desiredX = 32, departY = 0, desiredY = 0;

            float t = 0, bullett = 0, deltat = 0.5f;
            float angle = 0, tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();


            Entity ledge = null;

            int mtimes = 3;
            // midx is half the screen width and midy is 35% of the screen height.
            float midx = Game1.WIDTH * .5f, midy = Game1.HEIGHT * 0.35f;

            // The single event queues state 1 only while the boss is still at full health.
            Func<int, SceneEvent[]> populate = (int Q) => {
                return new SceneEvent[] {
                    new SceneEvent(null,delegate () {
                        if (E.HP == E.MAXHP) {
                            E.QueueState(1);
                        }
                    })
                };
            };

            int QueuedState = 0;

            SceneEventHandler se = new SceneEventHandler();

            List<int> actions = new List<int>() {
            };

            float jumpdelayghost = 0;

            // This later assignment wins over the -3 set above.
            E.layer = -5;

            // OLDHP, MAXHP and HP are all set to 400 so the boss starts at full health with no
            // pending change.
            E.OLDHP = E.MAXHP = E.HP = 400;

            // actions is passed by ref to a captured local. If ActionSequence replaces the list,
            // the next frame sees the new one.
            E.UpdateScript = delegate () {

                ActionSequence(ref actions);
                se.Run();

            };

            float fightStartLayerSwitch = 0;

            E.RenderScript = delegate () {
                if (!Configs.MODE_BULLETHELL) {
                    float inversex = E.flipx ? -1 : 1;


                    // The model comes from Global.boss[0], not from E. The explicit cast throws if
                    // the "murkiemn" component is not an Image.
                    Image Murkiemn = (Image)Global.boss[0].Model.GetComponent("murkiemn");

                    float ang = MathHelper.PiOver2;
                    const int murkyoffsetdistance = 2;
                    Vector2 murkydist = new Vector2(murkyoffsetdistance, 0);
                    // A 2-unit offset rotated through GetRotation, with its Y mirrored when flipx
                    // is set.
                    Vector2 offset = E.Position + murkydist.GetRotation(-ang) * new Vector2(1, E.flipx ? -1 : 1);

                    // Render is called before this frame's rotation, position, scale and angle are
                    // assigned. Moving it below the assignments changes which frame's values it
                    // draws with.
                    foreach (ModelGraphic mg in Global.boss[0].Model.components.Values) {
                        mg.Render();
                        mg.xRot = -MathHelper.PiOver2;
                        mg.position = Scene.ToVector3(offset);
                        mg.scale = 2;
                        mg.SetAngle(ang, new Vector3(1, 0, 0));
                    }
                    Murkiemn.Scale = 1;
                    Murkiemn.Draw(Scene.batch, new Vector2(0.05f, -10.5f).Zed() + E.Position);
                }
            };

        }

        public static void WORM(Entity _E) {
            bool ignoreindex = (int)(((ScriptFoe)_E).INDEX.W) == 1;

            ScriptFoe E = (ScriptFoe)_E;
            Texture2D tex = Game1.Request<Texture2D>("graphics/entity/mob/worm");

            int Phase = 0;

            int dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));
            float jump = 0, jumpdelay = 0, amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;
            E.stepmask = CollideType.ground;
            E.delay = -1;
            E.layer = -3;
            E.interuptable = true;

            string state = "";

            bool activated = true;
            bool started = false;

            E.ishazard = true;

            float headrotation = 0;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float floatadd = 0;
            float floatleng = 0.555f;

            E.stepmask = CollideType.level;

            Entity a = null;
            Entity bfront = null;
            Entity bback = null;
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 fireang = Vector2.Zero;

            Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum");
            Global.AddScript("worm_bombard", "", EntityScripts.BULLETSCRIPTDIR + "worm_bombard.bum");
            Global.AddScript("worm_bounceleft", "", EntityScripts.BULLETSCRIPTDIR + "worm_bounceleft.bum");
            Global.AddScript("worm_bounceright", "", EntityScripts.BULLETSCRIPTDIR + "worm_bounceright.bum");
            Global.AddScript("worm_firework", "", EntityScripts.BULLETSCRIPTDIR + "worm_firework.bum");
            Global.AddScript("worm_heartbite", "", EntityScripts.BULLETSCRIPTDIR + "worm_heartbite.bum");
            Global.AddScript("worm_shot", "", EntityScripts.BULLETSCRIPTDIR + "worm_shot.bum");
            Global.AddScript("worm_sprayshot", "", EntityScripts.BULLETSCRIPTDIR + "worm_sprayshot.bum");

            Global.AddScript("piano_rayring", "", EntityScripts.BULLETSCRIPTDIR + "piano_rayring.bum");

            Image chargecircle = new Image(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/effect/fx1"),
                                new Microsoft.Xna.Framework.Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();

            int charge = 0;

            float percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
            float desiredX = 32, departY = 0, desiredY = 0;

            float t = 0, bullett = 0, deltat = 0.5f;
            float angle = 0, tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();


            Entity ledge = null;

            int mtimes = 3;
            float midx = Game1.WIDTH * .5f, midy = Game1.HEIGHT * 0.35f;

            Entity cam = null;
            Vector2 campos = Vector2.Zero;


            //Setup the Linking between WORM and its wings

            int amount = 3;
            Entity[] linkList = new Entity[amount];

            E.layer = -5;
            // Computed after E.layer is set to -5, so this is -2.
            int layer = E.layer + 3;
            // This replaces the level-sized mask set earlier with a 64x64 square offset by half
            // its size on each axis.
            _E.mask = Polygon.Square(64, 64, -32, -32);

            ChainWeld chain = new ChainWeld(0.5f);

            // The 64x32 region with 32x32 frames holds two frames. Setting origin X to 32 after
            // centering puts the pivot on the right edge of a frame.
            Spritemap wing = new Spritemap(tex, new Microsoft.Xna.Framework.Rectangle(0, 64, 64, 32), 32, 32);
            wing.centerOrigin();
            wing.origin.X = 32;
            

            float wingscale = 1;

            bool ignorebul = false;

            // index must lie in 0..amount-1. Each wing starts at the worm's position and is added
            // to the world on its own.
            Action<int> DoLinkAction = delegate (int index) {
                Entity w = new ScriptFoe(E.x, E.y, new Circle(5, -25, -25));
                w.label = "wing";
                w.destroyeffect = delegate () {
                };
                linkList[index] = w;
                FP.world.add(w);
            };

            Func<int, SceneEvent[]> populate = (int Q) => {
                return new SceneEvent[] {
                    new SceneEvent(null, delegate () { })
                };
            };

            int QueuedState = 0;

            SceneEventHandler se = new SceneEventHandler();

            E.visible = false;

            List<int> actions = new List<int>();

            float jumpdelayghost = 0;

            Console.WriteLine("A");

            //Form the LINKS
            for (int i = 0; i < amount; ++i) {
                DoLinkAction(i);
            }

            Console.WriteLine("AB");

            //Make chain trail to worm
            chain.visible = false;
            FP.world.add(chain);

            // The chain receives the wings, then the worm receives the chain.
            Entity.CreateLink(chain, linkList);
            Entity.CreateLink(E, chain);

            chain.closeAnchor = true;

            // With MAXHP 2, the phase check below treats HP 1 as the halfway point.
            E.OLDHP = E.MAXHP = E.HP = 2;

            float test = 0;

            
            //Backwing of the wings
            GraphicEntity backwing = new GraphicEntity(null,0, E.layer + 5);

            // backwing is a separate world entity, so it must be removed here or it outlives the
            // worm.
            E.destroyeffect = () => {

                FP.world.remove(backwing);
            };

            // Cleared after destroy so the pooling and destroy do not repeat on later frames.
            bool updatehp = true;

            E.PhaseChange = delegate () {
            };

            float xdif = 0, ydif = 0, prevx = 0, prevy = 0;
            float xt = 0, yt = 0;

            E.UpdateScript = delegate () {
                if (!Configs.MODE_BULLETHELL) {

                    if (E.Phase == 0) {

                        if (E.hurt) {
                            backwing.slideTo(8, 0, 8);
                            // The timer is reset only when switching into "E" from another
                            // sequence, so repeated hurt frames keep the animation running.
                            chain.animationTimer = chain.sequence == "E" ? chain.animationTimer : 0;
                            chain.sequence = "E";
                            chain.animationDelay = 0.025f;
                            ydif = 0;
                            // Clearing hurt makes this branch run once per hit rather than every
                            // frame.
                            E.hurt = false;

                        } else {
                            if (E.posflipx != E.flipx) {
                                foreach (ScriptFoe n in E.GetLinks()) {
                                    if (n.Layer == 0) continue;
                                    xdif = (E.Position - E.Position).X;
                                    ydif = (E.Position - E.Position).Y;
                                    n.Layer = -(n.startLayer + 3);
                                }

                                chain.velocity.X = 0;
                                E.force.X += -Math.Sign(xdif) * 5;

                                if (FP.approach01(ref xt, xdif == 0, 0.05f)) {
                                    xt = 0;
                                    ydif = 0;
                                    xdif = 0;
                                    E.posflipx = E.flipx;
                                }
                            } else {
                                ydif = FP.approach(ydif, 0, FP.Phase(yt, 0, 1));
                                xdif = 0;

                                if (FP.approach01(ref yt, ydif == 0, 0.01f)) {
                                    yt = 0;
                                    ydif = 0;
                                    foreach (ScriptFoe n in E.GetLinks()) {
                                        n.Layer = (int)(n.startLayer);
                                    }
                                }

                            }
                        }
                    }

                    if (updatehp) {
                        foreach (ScriptFoe n in E.GetLinks()) {
                            E.HP += n.HP;
                            if (n.HP <= 0) {
                                n.destroy();
                            }
                            n.HP = 1;
                        }

                        if (E.HP == 0) {
                            E.destroy();
                            updatehp = false;
                        }
                        // Phase is recomputed every frame. It is 1 only while HP equals MAXHP / 2
                        // exactly, which is 1 for MAXHP 2, and 0 otherwise.
                        E.Phase = E.HP == E.MAXHP / 2 ? 1 : 0;

                        if (E.Phase == 1) {
                            E.moveBy(E.velocity, new CollideType(CollideType.level, CollideType.solid), "ground");
                            chain.sequence = "time";
                            backwing.slideTo(0, 0, 16);
                            E.QueueState(1);
                            E.visible = true;
                            foreach (ScriptFoe n in E.GetLinks()) {
                                E.Layer = n.Layer == 0 ? E.visible ? E.layer : 0 : n.Layer;
                                n.Layer = 0;
                                E.levelWidth = (int)MathHelper.Lerp(0, 32, (float)E.HP / E.MAXHP);
                                chain.visible = E.HP <= 8;
                            }

                            // Returning here skips the facing update and the wingcontrol actions
                            // for this frame.
                            return;
                        }
                    }

                    // flipx changes only when one of the two axis checks returns 1. Otherwise the
                    // previous facing is kept.
                    E.flipx = FP.AxisPos(E.Momentum.X, 0.25f) == 1 ? true : FP.AxisNeg(E.Momentum.X, 0.25f) == 1 ? false : E.flipx;

                    ScriptFoe wormleft, wormright;

                    // GetLinks is indexed up to [2] below, so at least three links must exist.
                    if (E.GetLinks().Length > 2) {
                        wormleft = (ScriptFoe)E.GetLinks()[0];
                        wormright = (ScriptFoe)E.GetLinks()[2];
                        if (!E.hurt) {
                            if (wormleft.x > linkList[0].x)
                                wormleft.x = Math.Min(wormleft.x, linkList[0].x - linkList[0].x);
                            if (wormright.x < linkList[2].x)
                                wormright.x = Math.Max(wormright.x, linkList[0].x);
                        }
                    }

                    E.TriggerActions("wingcontrol");
                }
            };

            FP.world.add(backwing);

            float scaler = 0, scalery = 0;

            backwing.RenderScript = delegate () {
                backwing.scaleTo(scaler, scalery, 6);
                backwing.totalXRot = E.xRot;
                backwing.totalYRot = E.yRot;
                backwing.xRot = -MathHelper.PiOver2;
                backwing.position = Scene.ToVector3(E.Position);
                // XNA multiplies row vectors, so scale applies first and translation last. The
                // translation Y is levelHeight / 2 - 40, for example -8 when levelHeight is 64.
                backwing.transformMatrix = Matrix.CreateScale(backwing.scale) * Matrix.CreateRotationX(backwing.xRot) * Matrix.CreateRotationY(backwing.yRot + backwing.totalYRot) * Matrix.CreateRotationX(backwing.totalXRot) * Matrix.CreateTranslation(new Vector3(0, E.levelHeight / 2 - 16 - 24, 0));
            };

            float wingoff = 36;

            E.RenderScript = delegate () {
                if (!Configs.MODE_BULLETHELL)
                {
                    // Keeps both scale targets at 0.5 or above.
                    backwing.scaleTo(Math.Max(scaler, 0.5f), Math.Max(scalery, 0.5f), 8);
                    Vector3 offset = new Vector3(wingoff, 0, 0);
                    wing.xRot = E.xRot;
                    wing.yRot = E.yRot;
                    wing.position = Scene.ToVector3(E.Position) + offset;
                    // This adds the translation part of the matrix from the previous frame. The
                    // matrix rebuilt on the next line has no translation, so once it is assigned
                    // this term is zero.
                    wing.position += Vector3.Transform(Vector3.Zero, wing.transformMatrix);
                    wing.transformMatrix = Matrix.CreateScale(wing.scale) * Matrix.CreateRotationX(wing.xRot) * Matrix.CreateRotationY(wing.yRot);

                    Vector2 testad = new Vector2(0, E.yAngleRot);

                    wing.rot = testad;

                    // Reset on every draw to a 64x64 square with no offset, replacing the centered
                    // mask from setup.
                    E.SetMask(Polygon.Square(64, 64));

                    // While HP is at least half of MAXHP, the ratio clamps to 0.5 and valu is
                    // Lerp(48, 10, 0.5) = 29. The line below then raises it to 36.
                    float valu = MathHelper.Lerp(48, 10, Math.Min((float)E.HP / E.MAXHP, 0.5f));
                    // With WORM's MAXHP of 2, E.MAXHP / 8 is integer 0. Any positive HP divided by
                    // it gives +Infinity, which clamps to 1, so wingheight comes out as 48.
                    float wingheight = MathHelper.Lerp(Math.Max(valu, 36), 48, Math.Min((float)E.HP / (E.MAXHP / 8), 1));

                    // MathHelper.Lerp does not clamp, so a momentum term above 3 pushes the result
                    // past 80 and wingheight.
                    backwing.slideTo(
                        MathHelper.Lerp(
                            Math.Min(wing.width - 8, Math.Max(Math.Abs(E.Momentum.X) * 8 - 8, 0)),
                            80,
                            Math.Max(E.Momentum.X * Scene.player.direction, 0) / 3
                        ),
                        MathHelper.Lerp(
                            8,
                            wingheight,
                            Math.Max(
                                Math.Max(Math.Abs(E.Momentum.Y) * 8 * Scene.player.direction - 8, 0),
                                Math.Max(Math.Abs(E.Momentum.Y) * 8 * Scene.player.direction - 8, 0)
                            ) / 3
                        ),
                        8
                    );
                }
            };


        }

        /// <summary>
        /// Steps charge toward zero through FP.approach with step 1. It returns true only while the
        /// result stays above zero.
        /// </summary>
        public static bool chargeset(ref int charge) {

            charge = (int)FP.approach(charge, 0, 1);

            return charge > 0;
        }

        public static void TOWER(Entity _E) {
            ScriptFoe E = (ScriptFoe)_E;
            int dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));
            float jump = 0, jumpdelay = 0, amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;
            E.stepmask = CollideType.ground;
            E.delay = -1;
            E.layer = -3;
            E.interuptable = true;

            string state = "";

            bool activated = true;
            bool started = false;

            E.ishazard = true;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float floatadd = 0;

            E.stepmask = CollideType.level;

            Entity a = null;
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 fireang = Vector2.Zero;

            Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum");
            Global.AddScript("tower_rayarts", "", EntityScripts.BULLETSCRIPTDIR + "tower_rayarts.bum");

            Image chargecircle = new Image(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/effect/fx1"),
                                new Microsoft.Xna.Framework.Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();

            int charge = 0;

            int layer = 1;

            float percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
            float desiredX = 32, departY = 0, desiredY = 0;

            int[] lasernums = new int[] { 44, 654, 152, 153, 434, 694 };
            int laserindex = 0;

            float t = 0, bullett = 0, deltat = 0.5f;
            float angle = 0, tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();

            Entity ledge = null;

            int mtimes = 3;
            float midx = Game1.WIDTH * .5f, midy = Game1.HEIGHT * 0.35f;

            Entity cam = null;
            Vector2 campos = Vector2.Zero;

            Func<int, SceneEvent[]> populate = (int Q) => {
                return new SceneEvent[] {
                    new SceneEvent(null, delegate ()
                    {

                    })
                };
            };

            int QueuedState = 0;

            SceneEventHandler se = new SceneEventHandler();

            List<int> actions = new List<int>() {
            };

            float jumpdelayghost = 0;

            // The follower is invisible, starts with Q HP, moves toward m at speed 5 each update
            // and copies m's justdamaged state.
            Action<int, int, Entity> CreateDeadWeakpoint = delegate (int Q, int radius, Entity m) {
                ScriptFoe w = new ScriptFoe(m.x, m.y, new Circle(radius, -radius, -radius));

                w.label = "weakindex";

                w.destroyeffect = delegate () {
                    w.visible = false;
                };

                w.alpha = 0;

                w.OLDHP = w.MAXHP = w.HP = Q;

                w.interuptable = true;

                w.UpdateScript = delegate () {
                    w.moveTowardsPosition(m.Position, 5);
                    w.justdamaged = m.justdamaged;
                };
            };

            // The radius argument sizes w. The follower created for it always uses radius 8.
            Action<int, int, Entity> CreateWeakpoint = delegate (int d, int radius, Entity m) {
                ScriptFoe w = new ScriptFoe(m.x, m.y, new Circle(radius, -radius, -radius));
                w.label = "manual";
                CreateDeadWeakpoint(d, 8, w);
                weakness.Add(w);
                FP.world.add(w);
            };

            int weakhp = 50, weakmax = 5, weaksize = 24;

            // 50 * 5 = 250, the combined HP of the weak points.
            E.OLDHP = E.MAXHP = E.HP = weakhp * weakmax;

            // Each pass adds two entries to weakness, this outer circle and the follower
            // CreateWeakpoint makes for it. Five passes give ten entries, not five.
            for (int i = 0; i < weakmax; ++i) {
                ScriptFoe w = new ScriptFoe(E.x, E.y, new Circle(weaksize, -weaksize, -weaksize));
                w.label = "manual";
                CreateWeakpoint(weakhp, 8, w);
                weakness.Add(w);
                FP.world.add(w);
            }

            E.layer = -2;

            E.UpdateScript = delegate () {
                if (!Configs.MODE_BULLETHELL) {

                }
            };

            float Charm = 0;

            E.RenderScript = delegate () {
                if (!Configs.MODE_BULLETHELL)
                {
                    float inversex = E.flipx ? -1 : 1;

                }
            };

        }

        public static void THRONE(Entity _E) {
            ScriptFoe E = (ScriptFoe)_E;
            int dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));
            float jump = 0, jumpdelay = 0, amnt = 0;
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

            float bodyrotation = 0;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float floatadd = 0;
            float floatleng = 0.555f;

            E.stepmask = CollideType.level;

            Entity a = null;
            Bullet crap1 = null, crap2 = null;
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 fireang = Vector2.Zero;

            Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum");

            Global.AddScript("throne_firework", "", EntityScripts.BULLETSCRIPTDIR + "throne_firework.bum");
            Global.AddScript("throne_laserdance", "", EntityScripts.BULLETSCRIPTDIR + "throne_laserdance.bum");
            Global.AddScript("throne_shootingstar", "", EntityScripts.BULLETSCRIPTDIR + "throne_shootingstar.bum");

            Image chargecircle = new Image(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/effect/fx1"),
                                new Microsoft.Xna.Framework.Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();

            int charge = 0;

            int layer = 1;

            float percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
            float desiredX = 32, departY = 0, desiredY = 0;

            // These are members of the class rather than locals, so setting up THRONE resets them
            // for everything that reads them.
            bridgedelta = -1;
            BridgeForce = Vector3.Zero;

            float t = 0, bullett = 0, deltat = 0.5f;
            float angle = 0, tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();

            Entity ledge = null;

            int mtimes = 3;
            float midx = Game1.WIDTH * .5f, midy = Game1.HEIGHT * 0.35f;

            int weaksize = 20;

            int laserwidth = 5;
            Entity[] laserlayout = null;

            Func<int, SceneEvent[]> populate = (int Q) => {
                return new SceneEvent[] {
                    new SceneEvent(null,delegate () {  })
                };
            };

            int QueuedState = 0;

            SceneEventHandler se = new SceneEventHandler();

            List<int> actions = new List<int>() {
            };

            float jumpdelayghost = 0;

            E.layer = -5;

            E.OLDHP = E.MAXHP = E.HP = 555;

            E.UpdateScript = delegate () {
                if (!Configs.MODE_BULLETHELL) {

                    ActionSequence(ref actions);
                    se.Run();

                }
            };

            float fightStartLayerSwitch = 0;

            E.RenderScript = delegate () {
                if (!Configs.MODE_BULLETHELL)
                {
                    float inversex = E.flipx ? -1 : 1;

                }
            };
        }

        public static void GIANT(Entity _E) {
            ScriptFoe E = (ScriptFoe)_E;

            int Phase = 0;

            int dir = FP.sign(Scene.player.x - E.x + (E.levelWidth / 2));
            float jump = 0, jumpdelay = 0, amnt = 0;
            float movespeed = 0;
            Player p = Scene.player;
            E.stepmask = CollideType.ground;
            E.delay = -1;
            E.layer = -3;
            E.interuptable = true;

            string state = "";

            bool activated = true;
            bool started = false;

            E.ishazard = true;

            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float floatadd = 0;

            E.stepmask = CollideType.level;

            Entity a = null;
            Bullet lb = null, rb = null;
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 LeftShotPoint = Vector2.Zero;
            Vector2 RightShotPoint = Vector2.Zero;
            Vector2 fireang = Vector2.Zero;

            Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum");
            Global.AddScript("giant_emberfog", "", EntityScripts.BULLETSCRIPTDIR + "giant_emberfog.bum");
            Global.AddScript("giant_laser", "", EntityScripts.BULLETSCRIPTDIR + "giant_laser.bum");
            Global.AddScript("giant_puke", "", EntityScripts.BULLETSCRIPTDIR + "giant_puke.bum");
            Global.AddScript("giant_tripleshot", "", EntityScripts.BULLETSCRIPTDIR + "giant_tripleshot.bum");
            Global.AddScript("giant_shot", "", EntityScripts.BULLETSCRIPTDIR + "$.bum");
            Global.AddScript("giant_rain", "", EntityScripts.BULLETSCRIPTDIR + "giant_rain.bum");
            Global.AddScript("giant_pulsebounce", "", EntityScripts.BULLETSCRIPTDIR + "giant_pulsebounce.bum");
            Global.AddScript("pillar_shockwave", "", EntityScripts.BULLETSCRIPTDIR + "pillar_shockwave.bum");
            Global.AddScript("climber_laserswipe", "", EntityScripts.BULLETSCRIPTDIR + "climber_laserswipe.bum");
            Global.AddScript("murky_starbranch", "", EntityScripts.BULLETSCRIPTDIR + "murky_starbranch.bum");
            Global.AddScript("giant_phasechange", "", EntityScripts.BULLETSCRIPTDIR + "giant_phasechange.bum");

            Global.AddScript("giant_cluster", "", EntityScripts.BULLETSCRIPTDIR + "$.bum");
            Global.AddScript("giant_rayclock", "", EntityScripts.BULLETSCRIPTDIR + "$.bum");
            Global.AddScript("giant_raywipe", "", EntityScripts.BULLETSCRIPTDIR + "$.bum");

            Global.AddScript("giant_knifecircle", "", EntityScripts.BULLETSCRIPTDIR + "$.bum");

            Global.AddScript("tower_rayarts", "", EntityScripts.BULLETSCRIPTDIR + "$.bum");

            // The as casts give null if the named entity is not a Rope. The phase 2 code calls
            // detie on both without a check.
            Rope lefty = FP.GetEntity("lefty") as Rope;
            Rope righty = FP.GetEntity("righty") as Rope;

            Image chargecircle = new Image(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/effect/fx1"),
                                new Microsoft.Xna.Framework.Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();

            int charge = 0;

            int layer = 1;

            float shotcharge = 0;

            float percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
            float desiredX = E.startX + (E.levelWidth / 2), departY = 0, desiredY = E.startY;

            bool visible = false;

            int[] lasernums = new int[] { 44, 654, 152, 153, 434, 694 };
            int laserindex = 0;

            float t = 0, bullett = 0, deltat = 0.5f;
            float angle = 0, tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();

            Entity ledge = null;

            int mtimes = 3;
            float midx = Game1.WIDTH * .5f, midy = Game1.HEIGHT * 0.35f;

            Entity cam = null;
            Vector2 campos = Vector2.Zero;

            ScriptFoe LeftHand = null;
            ScriptFoe RightHand = null;

            SceneEventHandler se = new SceneEventHandler();
            Func<int, SceneEvent[]> populate = (int Q) => {
                return new SceneEvent[] { 
                    new SceneEvent(null,delegate () { })
                };
            };
            int QueuedState = 0;

            List<int> actions = new List<int>() {
            };


            Action<int, int, Entity> CreateDeadWeakpoint = delegate (int Q, int radius, Entity m) {
                ScriptFoe w = new ScriptFoe(m.x, m.y, new Circle(radius, -radius, -radius));

                w.label = "weakindex";

                w.destroyeffect = delegate () {
                    w.visible = false;
                };

                w.alpha = 0;

                w.OLDHP = w.MAXHP = w.HP = Q;

                w.interuptable = true;

                w.UpdateScript = delegate () {
                    w.moveTowardsPosition(m.Position, 5);
                    w.justdamaged = m.justdamaged;
                };
            };

            Action<int, int, Entity> CreateWeakpoint = delegate (int d, int radius, Entity m) {
                ScriptFoe w = new ScriptFoe(m.x, m.y, new Circle(radius, -radius, -radius));
                w.label = "manual";
                CreateDeadWeakpoint(d, 8, w);
                weakness.Add(w);
                FP.world.add(w);
            };

            int weakhp = 150, weakmax = 1;

            int weaksize = 32;

            E.OLDHP = E.MAXHP = E.HP = 6;

            // With weakmax at 1 the weakness list ends up with four entries: [0] this outer
            // circle, [1] its follower, [2] the left hand's follower and [3] the right hand's
            // follower, added at 849 and 855. The Phase 2 code and headent rely on this order.
            for (int i = 0; i < weakmax; ++i) {
                ScriptFoe w = new ScriptFoe(E.x, E.y, new Circle(weaksize, -weaksize, -weaksize));
                w.label = "manual";
                CreateWeakpoint(weakhp, 8, w);
                weakness.Add(w);
                FP.world.add(w);
            }

            LeftHand = new ScriptFoe(E.x, E.y, new Circle(24, -24, -24));
            LeftHand.label = "manual";
            CreateWeakpoint(50, 8, LeftHand);
            FP.world.add(LeftHand);

            RightHand = new ScriptFoe(E.x, E.y, new Circle(24, -24, -24));
            RightHand.label = "manual";
            // Both hands get 15 damage, set before the right hand's weak point is made.
            RightHand.DMG = LeftHand.DMG = 15;
            CreateWeakpoint(50, 8, RightHand);
            FP.world.add(RightHand);

            E.layer = -2;

            E.destroyeffect = delegate () {
            };

            bool updatehp = true;

            E.PhaseChange = delegate () { 
            };

            // FuncProxy[0] is a static slot, so this replaces any hook set earlier for every
            // bullet. Each call checks every ScriptFoe and allocates two colliders per foe, then
            // moves the bullet by the CloseEdge result on overlap.
            Bullet.FuncProxy[0] = delegate (Bullet bull) {
                foreach (ScriptFoe foe in Scene.world.All<ScriptFoe>()) {
                    SolidRectCollider solid = new SolidRectCollider(foe.level.x + foe.x, foe.level.y + foe.y, foe.levelWidth, foe.levelHeight);
                    IntersectCollider collider = new IntersectCollider(solid, new RectIntersectShape(bull.ScreenBounds.X, bull.ScreenBounds.Y, bull.ScreenBounds.Right, bull.ScreenBounds.Bottom));
                    if (collider.CheckV()) {
                        bull.x = ScriptFoe.CloseEdge(bull.ScreenBounds, foe.ScreenBounds).x + bull.x;
                        bull.y = ScriptFoe.CloseEdge(bull.ScreenBounds, foe.ScreenBounds).y + bull.y;
                    }
                }
            };

            E.DMGMODIFIER = 1f;

            E.UpdateScript = delegate () {
                if (!Configs.MODE_BULLETHELL)
                {

                    ActionSequence(ref actions);
                    se.Run();

                    // The fight logic pauses entirely while INMENU is set.
                    if (!vars.L("INMENU")) {
                        // This tests the local Phase declared at the top of GIANT, not E.Phase,
                        // which is the value the HP checks below assign.
                        if (Phase == 2) {
                            // Once every weak point reports justdamaged 2, all of them are set
                            // back to 1 together.
                            if (weakness.All(n => n.justdamaged == 2)) {
                                for (int i = 0; i < weakness.Count; ++i) {
                                    weakness[i].justdamaged = 1;
                                }
                            }

                            DrawAt(weakness[1].Position, delegate () {
                                while (frame < 3 - 1) {
                                    WRepeat();
                                    if (frame % 2 == 0) {
                                        RadialShot(12, x => x, x => x, 0, "worm_shot", E);
                                    }
                                    WNext();
                                }
                            });

                            weakness[0].visible = weakness[1].HP > 0 && (E.LastBulletHit == Bullet.GetBullet("six") || E.justdamaged == 1);
                            weakness[0].mask = Polygon.Square(weakness[0].visible ? weaksize : 0);
                            weakness[weakness.Count - 1].mask = Polygon.Square((weakness[weakness.Count - 1].justdamaged == 1) ? weaksize : 0);
                            weakness[weakness.Count - 1].alpha = (weakness[weakness.Count - 1].justdamaged == 1) ? 1 : 0;
                            E.isattacking = weakness.All(n => n.justdamaged != 2);

                            // OLDHP is updated at the end, so this block runs once per HP change.
                            if (E.OLDHP != E.HP) {
                                foreach (ScriptFoe hm in weakness)
                                    hm.OLDHP = hm.OLDHP == 1 ? RandPool.item(Script.Pools).weightedlottery() : hm.OLDHP;

                                E.OLDHP = E.HP;
                            }

                            // A weak point at zero HP is refilled from the pool, unless its label
                            // is "seven", in which case it is destroyed.
                            foreach (ScriptFoe mb in weakness) {
                                if (mb.HP <= 0) {
                                    if (mb.label != "seven") {
                                        mb.HP = RandPool.item(Script.Pools).weightedlottery();
                                    } else {
                                        mb.destroy();
                                    }
                                }
                            }
                            if (E.justdamaged == 1 && E.LastBulletHit != Bullet.GetBullet("six")) {
                                E.HP -= 1;
                            }
                            if (E.HP <= 0 && E.justdamaged != 2) {
                                E.Phase += 1;
                            }
                        }

                        if (updatehp) {
                            foreach (ScriptFoe n in E.GetLinks()) {
                                E.HP += n.HP;
                                n.destroy();
                            }

                            if (E.HP <= 0) {
                                E.destroy();
                                updatehp = false;
                            }

                            // MAXHP is 6, so phase 1 starts at exactly HP 3 by integer division.
                            // At HP 0 the destroy call above has already run earlier in the same
                            // frame.
                            if (E.HP == E.MAXHP / 2 || E.HP == 0) {
                                if (E.HP == 0) {
                                    // The order matters. Pool entries at or below the current HP
                                    // are re-rolled first, then the pool is emptied, then replaced
                                    // by Copy.
                                    RandPool.item(Script.Pools).pool.When(n => n.Value <= E.HP, n => n.SetValue(RandPool.item(Script.Pools).weightedlottery()));
                                    RandPool.item(Script.Pools).pool.Clear();
                                    RandPool.item(Script.Pools).pool = RandPool.item(Script.Pools).Copy;
                                }

                                E.Phase = E.HP == E.MAXHP / 2 ? 1 : 2;
                                if (E.Phase == 2) {
                                    E.QueueState(4);

                                    // SetCoords uses the position just zeroed. With levelWidth 64
                                    // the x becomes 0 - 32 + 16 = -16.
                                    E.x = 0;
                                    E.y = 0;
                                    E.stepmask = 0;
                                    E._E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
                                    E._E.SetCoords((int)(E.x - (E.levelWidth / 2) + (32 / 2)), (int)(E.y - (E.levelHeight / 2) + (32 / 2)));

                                    // Both ropes are released and their ball and end entities are
                                    // dropped 500 units. The balls are looked up by name.
                                    lefty.detie();
                                    righty.detie();

                                    FP.GetEntity("leftball").y += 500;
                                    FP.GetEntity("rightball").y += 500;

                                    lefty.GetEntity(true).moveBy(0, 500);
                                    righty.GetEntity(true).moveBy(0, 500);

                                    E.seekDestination = true;
                                    E.destinationX = 0;
                                    E.destinationY = 0;
                                }
                            }

                            E.isattacking = false;
                        }

                        Vector2 motion = Vector2.Zero;

                        if (LeftHand != null) {
                            StraightLine(motion, Points.Left.Position, LeftHand, 4, LeftHand.Layer, E);
                            // A hand whose drawn Y is at or below the body's on-screen Y gets
                            // E.Layer. Otherwise it gets E.Layer - 1.
                            LeftHand.Layer = Math.Floor(LeftHand.DrawPosition.Y) >= Math.Floor((E.ScreenPosition - Scene.Camera.Position).Y) ? (E.Layer) : (E.Layer - 1);
                            LeftHand.visible = E.visible;
                        }

                        if (RightHand != null) {
                            StraightLine(motion, Points.Right.Position, RightHand, 4, RightHand.Layer, E);
                            RightHand.Layer = Math.Floor(RightHand.DrawPosition.Y) >= Math.Floor((E.ScreenPosition - Scene.Camera.Position).Y) ? (E.Layer) : (E.Layer - 1);
                            RightHand.visible = E.visible;
                        }
                    }
                }
            };

            float Charm = 0;

            Image head = new Image(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/entity/mob/giantmurky"),
                                new Microsoft.Xna.Framework.Rectangle(0, 128, 128, 96));
            head.centerOrigin();

            Image arm = new Image(head.texture, new Microsoft.Xna.Framework.Rectangle(192, 0, 32, 32));
            arm.centerOrigin();

            Image bodyhalf = new Image(head.texture, new Microsoft.Xna.Framework.Rectangle(80, 0, 80, 128));
            // With origin X at the full width, the image is anchored on its right edge and draws
            // to the left of the given x.
            bodyhalf.origin.X = bodyhalf.width;

            Spritemap hand = new Spritemap(head.texture, new Microsoft.Xna.Framework.Rectangle(128, 128, 128, 128), 64, 64);
            hand.centerOrigin();

            ModelGraphic face = new ModelGraphic(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/entity/mob/plane"),
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/entity/mob/murkyface"),
                                null);
            face.scale = 2;

            // First throws InvalidOperationException if weakness is empty, so weakmax must stay at
            // least 1. This is the outer circle from the loop, radius 32.
            ScriptFoe headent = weakness.First();

            Image clothbit = new Image(head.texture, new Microsoft.Xna.Framework.Rectangle(160, 64, 64, 64));
            clothbit.origin.X = clothbit.width;

            Vector2 facelook = Vector2.Zero;

            float la = 0, ra = 0;

            E.RenderScript = delegate () {
                if (!Configs.MODE_BULLETHELL)
                {
                    float inversex = E.flipx ? -1 : 1;

                    head.color = Color.White;

                    head.Scale = 2;

                    // If any link is labeled "seven", the head lifts by (MAXHP - HP) / 36;
                    // otherwise it lifts by 9. Math.Round uses banker's rounding, so 6 / 36 gives
                    // 0.
                    head.Draw(Scene.batch, E.x, E.y - (float)Math.Round(E.GetLinks().Count(n => n.label == "seven") > 0 ? ((float)(E.MAXHP - E.HP) / 36) : 9));

                    bodyhalf.color = Scene.colorBlack;

                    bodyhalf.Scale = 2;

                    bodyhalf.Draw(Scene.batch, new Vector2((float)Math.Floor(E.x + E.mask.hotspot.X - E.mask.origin.X), E.y));

                    face.scale = 2;

                    // facelook moves 5% of the remaining distance per frame toward a, or toward E
                    // while a is null.
                    facelook = Vector2.Lerp(facelook, a == null ? E.Position : a.Position, 0.05f);

                    face.xRot = (float)(Math.Atan2(facelook.Y - E.Y, facelook.X - E.X));
                    face.yRot = (float)Math.Atan2(facelook.X - E.X, (-(int)(E.x - Scene.player.x) + (E.levelWidth / 2)));

                    face.position = E.Position.zed(14);

                    List<ScriptFoe> fake = new List<ScriptFoe>() { headent };

                    foreach (ScriptFoe wm in fake) {
                        if (wm.label != "seven") {
                            arm.alpha = Scene.TransitionAlpha(arm.alpha, wm.justdamaged == 1 ? 1 : 0, 0.05f);
                        } else if (wm.HP <= 0) {
                            wm.destroy();
                        }
                    }

                    clothbit.color = Scene.colorBlack;

                    float x = (float)Math.Floor(E.x + E.mask.hotspot.X - E.mask.origin.X);
                    float y = (float)Math.Floor(E.y + E.mask.hotspot.Y - E.mask.origin.Y);

                    // When hotspot equals origin, E.x 10.6 floors to 10, and the angle is 0.6 * 2
                    // = 1.2 degrees.
                    clothbit.angle = MathHelper.ToRadians((E.x - x) * 2);

                    clothbit.Scale = 2;

                    // The offsets add up to y + 5.
                    clothbit.Draw(Scene.batch, x - 4, y - 4 - 7 + 16);
                }
            };
        }
    }
}
