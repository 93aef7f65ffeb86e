/*
 * Configures boss foes for the game's scenes: each static setup method casts the passed entity to
 * ScriptFoe, sets its collision mask, layer, HP and hazard flag, registers the bullet scripts it
 * uses with Global.AddScript, and then installs UpdateScript and RenderScript delegates. Those
 * delegates close over the method's locals, so flags, timers, weak-point lists and queues live as
 * long as the entity's scripts. PILLARHANDLER, THRONE and GIANT share one pattern: integer codes
 * in actions are turned by populate into SceneEvents, fed into a persistent SceneEventHandler one
 * code at a time, and QueuedState blocks the next code until a trailing event clears it. WORM and
 * GIANT pass E to WormBoss4Scope and GiantMurkyBoss after registering scripts. chargeset is a
 * small counter helper.
 */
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
        /// <summary>
        /// Makes E a non-hazard 400 HP entity that draws a model and a mask image over itself; its
        /// update only drives the queued-action loop through se.
        /// </summary>
        public static void PILLARHANDLER(Entity _E) {
            ScriptFoe E = (ScriptFoe)_E;
            // dir is FP.sign of the player's x offset from E, shifted by half of E's width.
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
            bool flipx = false;

            E.ishazard = false;

            float bodyrotation = 0;
            // The collision mask is a square sized to E's level width and height.
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float floatadd = 0;
            float floatleng = 0.555f;

            // This later assignment is the stepmask that stays in effect, replacing the ground
            // value set above.
            E.stepmask = CollideType.level;

            Entity a = null;
            Bullet crap1 = null, crap2 = null;
            // ShotPoint is the centre of E's box in local coordinates; the integer division means
            // a 33-wide entity gives 16, not 16.5.
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 fireang = Vector2.Zero;

            // The same "testbullet" name and file are registered by every setup method here.
            Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum");

            // chargecircle is the 64 by 64 cell at (0, 192) of the effect texture, pivoting on its
            // centre.
            Image chargecircle = new Image(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/effect/fx1"),
                                new Microsoft.Xna.Framework.Rectangle(0, 192, 64, 64));
            chargecircle.centerOrigin();

            int charge = 0;

            int layer = 1;

            // These run once, before HP is set to 400 below, so they use E's HP on entry; with 100
            // of 400, the ratio is 0.25, percent 0.75 and inversepercent 0.25.
            float percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
            float inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
            float desiredX = 32, departY = 0, desiredY = 0;

            float t = 0, bullett = 0, deltat = 0.5f;
            float angle = 0, tsign = 0.5f;

            List<ScriptFoe> weakness = new List<ScriptFoe>();


            Entity ledge = null;

            int mtimes = 3;
            // midx is half the screen width and midy 35% of the screen height.
            float midx = Game1.WIDTH * .5f, midy = Game1.HEIGHT * 0.35f;

            // actions holds integer codes waiting to run; the update loop takes them in list
            // order.
            List<int> actions = new List<int>() {
            };

            // populate ignores Q and returns one event, which queues code 1 again only while E is
            // still at full HP, so the loop repeats until E takes damage.
            Func<int, SceneEvent[]> populate = (int Q) => {
                return new SceneEvent[] {
                    Events.EasyEvent(1, delegate () {
                        if (E.HP == E.MAXHP) {
                            actions.Add(1);
                        }
                    })
                };
            };

            // QueuedState is 0 when the queue is free; otherwise it holds the code whose events
            // are in se.
            int QueuedState = 0;

            // se is started once, as persistent, on the first update rather than here.
            SceneEventHandler se = new SceneEventHandler();

            float jumpdelayghost = 0;

            E.layer = -5;

            // OLDHP, MAXHP and HP are set together, so the fight starts at full health with no
            // pending HP change.
            E.OLDHP = E.MAXHP = E.HP = 400;

            E.UpdateScript = delegate (Entity _e) {

                // One queued action at a time: its events go to se, then QueuedState frees the queue.
                    if (actions.Count > 0 && QueuedState == 0) { QueuedState = actions[0]; actions.RemoveAt(0); se.AddList(populate(QueuedState)); se.Add(Events.EasyEvent(1, null, null, () => QueuedState = 0)); }
                // Persistent is set before Start so se keeps running after its current events
                // finish.
                if (!started) { started = true; se.Persistent = true; se.Start(); }

            };

            float fightStartLayerSwitch = 0;

            // MURKY's body model and mask image, drawn over the handler.
            ModelGraphic murkymodel = new ModelGraphic(Game1.Request<Model>("graphics/entity/mob/murkybody"), Game1.Request<Texture2D>("graphics/entity/mob/cmtexture"));
            // murkiemn is the 64 by 64 cell at (320, 224) in the boss atlas, that is, column 5 of
            // a 64-wide grid and row 4 of a 56-tall grid.
            Image murkiemn = new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Rectangle(64 * 5, 56 * 4, 64, 64));
            murkiemn.centerOrigin();

            // Nothing is drawn while activated is false.
            E.RenderScript = delegate (SpriteBatch _sb) {
                if (activated) {
                    float inversex = flipx ? -1 : 1;


                    // The model and the mask image are MURKY's, not E's.
                    Image Murkiemn = murkiemn;

                    // ang is a quarter turn, π/2.
                    float ang = MathHelper.PiOver2;
                    const int murkyoffsetdistance = 2;
                    // Worked through: rotating (2, 0) by -π/2 gives (0, -2), so the model sits 2
                    // units above E, or 2 below when flipx mirrors Y.
                    Vector2 murkydist = new Vector2(murkyoffsetdistance, 0);
                    // A 2-unit offset rotated by -ang, with its Y mirrored when flipx is set.
                    Vector2 offset = E.Position + Vector2.Transform(murkydist, Matrix.CreateRotationZ(-ang)) * new Vector2(1, flipx ? -1 : 1);

                    // Each pass renders first and then sets rotation, position and scale, so a
                    // draw uses the values set on the previous frame. Rotation.X ends at zero:
                    // -π/2 plus ang.
                    foreach (ModelGraphic mg in new[] { murkymodel }) {
                        mg.render(_sb);
                        mg.Rotation.X = -MathHelper.PiOver2;
                        mg.x = offset.X;
                        mg.y = offset.Y;
                        mg.scale = 2;
                        mg.Rotation.X += ang;
                    }
                    // The mask image is drawn at scale 1, 0.05 right of E.x and 10.5 above E.y,
                    // after the model.
                    Murkiemn.Scale = 1;
                    Murkiemn.x = E.x + 0.05f;
                    Murkiemn.y = E.y - 10.5f;
                    Murkiemn.render(_sb);
                }
            };

        }

        /// <summary>
        /// Registers the worm and piano bullet scripts and then gives E to WormBoss4Scope.Init
        /// before returning.
        /// </summary>
        public static void WORM(Entity _E) {
            // ignoreindex is true when E's INDEX.W truncates to 1, such as 1.7 but not 0.9.
            bool ignoreindex = (int)(((ScriptFoe)_E).INDEX.W) == 1;

            ScriptFoe E = (ScriptFoe)_E;
            // The worm texture is requested before the early return.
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
            bool flipx = false, posflipx = false;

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

            // All nine scripts are registered before Init is called, including the piano ring.
            Global.AddScript("piano_rayring", "", EntityScripts.BULLETSCRIPTDIR + "piano_rayring.bum");
            // The fight itself runs in WormBoss4Scope: Init builds HOT DOG on E (parts, pattern table, update,
            // render and phase hooks). The older setup below is not reached.
            new WormBoss4Scope().Init(E);
            return;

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
            // linkList has one slot per wing, filled in order by DoLinkAction.
            Entity[] linkList = new Entity[amount];

            E.layer = -5;
            // With E.layer at -5, layer is -2.
            int layer = E.layer + 3;
            // A 64 by 64 square shifted by -32 on both axes.
            _E.mask = Polygon.Square(64, 64, -32, -32);

            ChainWeld chain = new ChainWeld(0.5f);

            // The 64 by 32 region at (0, 64) is cut into 32 by 32 frames; origin.X is then moved
            // to 32, the right edge of one frame.
            Spritemap wing = new Spritemap(tex, new Microsoft.Xna.Framework.Rectangle(0, 64, 64, 32), 32, 32);
            wing.centerOrigin();
            wing.origin.X = 32;
            

            float wingscale = 1;

            bool ignorebul = false;

            // Each call makes a "wing" ScriptFoe at E's position with a radius-5 circle offset by
            // -25, stores it at the given index and adds it to the world.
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
                    Events.EasyEvent(1, delegate () { })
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
                // After this loop all three linkList slots hold wings.
                DoLinkAction(i);
            }

            Console.WriteLine("AB");

            //Make chain trail to worm
            chain.visible = false;
            // The chain is in the world before it is linked to the wings and to E.
            FP.world.add(chain);

            Entity.CreateLink(chain, linkList);
            Entity.CreateLink(E, chain);

            chain.closeAnchor = true;

            // E starts at 2 HP; the update adds the wings' HP to this value.
            E.OLDHP = E.MAXHP = E.HP = 2;

            float test = 0;

            
            //Backwing of the wings
            GraphicEntity backwing = new GraphicEntity(null,0, E.layer + 5);
            // Eases the back wing toward an offset from the worm.
            Action<float, float, float> slideBack = (sx, sy, rate) => { backwing.x = FP.approach(backwing.x, E.x + sx, rate); backwing.y = FP.approach(backwing.y, E.y + sy, rate); };
            string chainsequence = "";
            float chaintimer = 0, chaindelay = 0;

            // backwing is a separate entity added to the world at setup, so E's destroy effect
            // removes it too.
            E.destroyeffect = () => {

                FP.world.remove(backwing);
            };

            bool updatehp = true;

            // Empty hook.
            E.PhaseChange = delegate () {
            };

            float xdif = 0, ydif = 0, prevx = 0, prevy = 0;
            float xt = 0, yt = 0;

            // The update runs in three stages: Phase 0 hit and flip handling, HP collection from
            // the wings, then facing and wing bounds.
            E.UpdateScript = delegate (Entity _e) {
                if (activated) {

                    if (E.Phase == 0) {

                        if (E.hit) {
                            { backwing.x = FP.approach(backwing.x, E.x + 8, 8); backwing.y = FP.approach(backwing.y, E.y, 8); }
                            // chaintimer keeps its value while the sequence is already "E", so
                            // repeated hits do not restart it; a change to "E" resets it to 0.
                            chaintimer = chainsequence == "E" ? chaintimer : 0;
                            chainsequence = "E";
                            chaindelay = 0.025f;
                            ydif = 0;
                            E.blink = 0;

                        } else {
                            // When facing changed, each wing with a nonzero layer records its
                            // offset from E, with the last one winning, and moves to layer -(layer
                            // + 3), which is -1 for layer -2.
                            if (posflipx != flipx) {
                                foreach (ScriptFoe n in linkList) {
                                    if (n.layer == 0) continue;
                                    xdif = (n.Position - E.Position).X;
                                    ydif = (n.Position - E.Position).Y;
                                    n.layer = -(layer + 3);
                                }

                                // E is pushed 5 opposite to the recorded horizontal offset.
                                E.spd.X += -Math.Sign(xdif) * 5;

                                // xt climbs 0.05 per update only while xdif is 0, so from 0 it
                                // takes 20 updates to reach 1 and commit the new facing to
                                // posflipx.
                                if ((xt = FP.approach(xt, xdif == 0 ? 1 : 0, 0.05f)) >= 1) {
                                    xt = 0;
                                    ydif = 0;
                                    xdif = 0;
                                    posflipx = flipx;
                                }
                            } else {
                                // ydif eases to 0 at a rate of yt clamped to 0 through 1.
                                ydif = FP.approach(ydif, 0, FP.clamp(yt, 0, 1));
                                xdif = 0;

                                // yt climbs 0.01 per update once ydif is 0; after 100 updates
                                // every wing returns to layer.
                                if ((yt = FP.approach(yt, ydif == 0 ? 1 : 0, 0.01f)) >= 1) {
                                    yt = 0;
                                    ydif = 0;
                                    foreach (ScriptFoe n in linkList) {
                                        n.layer = (int)(layer);
                                    }
                                }

                            }
                        }
                    }

                    // Each wing's HP is added to E.HP, a wing at 0 or less is destroyed, and every
                    // wing is set back to 1 HP.
                    if (updatehp) {
                        foreach (ScriptFoe n in linkList) {
                            E.HP += n.HP;
                            if (n.HP <= 0) {
                                n.destroy();
                            }
                            n.HP = 1;
                        }

                        // Only an exact 0 destroys E; updatehp then stops further collection.
                        if (E.HP == 0) {
                            E.destroy();
                            updatehp = false;
                        }
                        // Phase 1 only at exactly half of MAXHP, which is 1 when MAXHP is 2 after
                        // integer division.
                        E.Phase = E.HP == E.MAXHP / 2 ? 1 : 0;

                        // The Phase 1 branch returns early, so the facing and wing-bounds code
                        // below is skipped for that update.
                        if (E.Phase == 1) {
                            E.step(CollideType.level | CollideType.ground);
                            chainsequence = "time";
                            { backwing.x = FP.approach(backwing.x, E.x, 16); backwing.y = FP.approach(backwing.y, E.y, 16); }
                            actions.Add(1);
                            E.visible = true;
                            foreach (ScriptFoe n in linkList) {
                                // E.visible was just set true, so a wing on layer 0 leaves E.layer
                                // as it is; any other wing passes its layer to E, then drops to 0.
                                E.layer = n.layer == 0 ? E.visible ? E.layer : 0 : n.layer;
                                n.layer = 0;
                                // Width scales with HP: 1 of 2 gives 16. The chain shows at 8 HP
                                // or less.
                                E.levelWidth = (int)MathHelper.Lerp(0, 32, (float)E.HP / E.MAXHP);
                                chain.visible = E.HP <= 8;
                            }

                            return;
                        }
                    }

                    // Speeds between -0.25 and 0.25 keep the previous facing, a dead zone that
                    // stops flicker.
                    flipx = E.spd.X > 0.25f ? true : E.spd.X < -0.25f ? false : flipx;

                    ScriptFoe wormleft, wormright;

                    if (linkList.Length > 2) {
                        wormleft = (ScriptFoe)linkList[0];
                        wormright = (ScriptFoe)linkList[2];
                        if (!E.hit) {
                            if (wormleft.x > linkList[0].x)
                                wormleft.x = Math.Min(wormleft.x, linkList[0].x - linkList[0].x);
                            if (wormright.x < linkList[2].x)
                                wormright.x = Math.Max(wormright.x, linkList[0].x);
                        }
                    }

                }
            };

            // backwing must be in the world for its RenderScript to run.
            FP.world.add(backwing);

            float scaler = 0, scalery = 0;

            backwing.RenderScript = delegate (SpriteBatch _sb) {
                // The back wing hangs levelHeight / 2 - 40 below the worm, for example -8 when
                // levelHeight is 64, scaled by scaler × scalery.
                wing.scaleX = -Math.Max(scaler, 0.5f);
                wing.scaleY = Math.Max(scalery, 0.5f);
                wing.x = backwing.x;
                wing.y = backwing.y + E.levelHeight / 2 - 16 - 24;
                wing.render(_sb);
                // The same wing Spritemap is drawn by E's RenderScript, so its scale is reset
                // after this draw.
                wing.scaleX = wing.scaleY = 1;
            };

            float wingoff = 36;

            E.RenderScript = delegate (SpriteBatch _sb) {
                if (activated)
                {
                    // The front wing is drawn 36 to the right of E.
                    Vector3 offset = new Vector3(wingoff, 0, 0);
                    wing.x = E.x + offset.X;
                    wing.y = E.y;
                    wing.render(_sb);

                    // The mask is set back to a 64 by 64 square on every render.
                    E.mask = Polygon.Square(64, 64);

                    // With MAXHP 400 and HP 40: the ratio 0.1 gives valu 44.2, the floor of 36
                    // keeps 44.2, 40 / 50 gives 0.8, and wingheight is 47.24.
                    float valu = MathHelper.Lerp(48, 10, Math.Min((float)E.HP / E.MAXHP, 0.5f));
                    float wingheight = MathHelper.Lerp(Math.Max(valu, 36), 48, Math.Min((float)E.HP / (E.MAXHP / 8), 1));

                    // At rest, with zero speed, both lerp factors are 0, so the back wing eases
                    // toward an offset of (0, 8) at rate 8.
                    slideBack(
                        MathHelper.Lerp(
                            Math.Min(wing.width - 8, Math.Max(Math.Abs(E.spd.X) * 8 - 8, 0)),
                            80,
                            Math.Max(E.spd.X * Player.direction.X, 0) / 3
                        ),
                        MathHelper.Lerp(
                            8,
                            wingheight,
                            Math.Max(
                                Math.Max(Math.Abs(E.spd.Y) * 8 * Player.direction.X - 8, 0),
                                Math.Max(Math.Abs(E.spd.Y) * 8 * Player.direction.X - 8, 0)
                            ) / 3
                        ),
                        8
                    );
                }
            };


        }

        /// <summary>
        /// Steps charge one unit toward 0 through FP.approach and reports whether it is still
        /// positive: 3 becomes 2 and returns true, 1 becomes 0 and returns false.
        /// </summary>
        public static bool chargeset(ref int charge) {

            charge = (int)FP.approach(charge, 0, 1);

            return charge > 0;
        }

        /// <summary>
        /// Sets up the tower as a hazard whose HP is the total of five 50 HP weak points; its
        /// update and render only check activated.
        /// </summary>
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
            bool flipx = false;

            E.ishazard = true;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float floatadd = 0;

            E.stepmask = CollideType.level;

            Entity a = null;
            Vector2 ShotPoint = new Vector2(E.levelWidth / 2, E.levelHeight / 2);
            Vector2 fireang = Vector2.Zero;

            Global.AddScript("testbullet", "", EntityScripts.BULLETSCRIPTDIR + "testbullet.bum");
            // The tower's ray pattern is registered under "tower_rayarts" from its own file name.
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
                    Events.EasyEvent(1, delegate ()
                    {

                    })
                };
            };

            int QueuedState = 0;

            SceneEventHandler se = new SceneEventHandler();

            List<int> actions = new List<int>() {
            };

            float jumpdelayghost = 0;

            // Builds an invisible "weakindex" follower with Q HP that moves up to 5 per update
            // toward m and copies m's blink; hiding is also its destroy effect.
            Action<int, int, Entity> CreateDeadWeakpoint = delegate (int Q, int radius, Entity m) {
                ScriptFoe w = new ScriptFoe(m.x, m.y, new Circle(radius, -radius, -radius));

                w.label = "weakindex";

                w.destroyeffect = delegate () {
                    w.visible = false;
                };

                w.visible = false;

                w.OLDHP = w.MAXHP = w.HP = Q;

                w.interuptable = true;

                w.UpdateScript = delegate (Entity _e) {
                    w.Position = FP.approach(w.Position, m.Position, 5);
                    // The as cast means m must be an Enemy for blink to be read.
                    w.blink = (m as Enemy).blink;
                };
            };

            // Makes a "manual" foe at m's position, attaches a radius-8 follower with d HP to it,
            // and adds it to weakness and the world.
            Action<int, int, Entity> CreateWeakpoint = delegate (int d, int radius, Entity m) {
                ScriptFoe w = new ScriptFoe(m.x, m.y, new Circle(radius, -radius, -radius));
                w.label = "manual";
                CreateDeadWeakpoint(d, 8, w);
                weakness.Add(w);
                FP.world.add(w);
            };

            int weakhp = 50, weakmax = 5, weaksize = 24;

            // 50 × 5 gives 250.
            E.OLDHP = E.MAXHP = E.HP = weakhp * weakmax;

            // Each pass adds two foes to weakness, first the one made inside CreateWeakpoint and
            // then w, so weakness ends with ten entries.
            for (int i = 0; i < weakmax; ++i) {
                ScriptFoe w = new ScriptFoe(E.x, E.y, new Circle(weaksize, -weaksize, -weaksize));
                w.label = "manual";
                CreateWeakpoint(weakhp, 8, w);
                weakness.Add(w);
                FP.world.add(w);
            }

            // E sits on layer -2.
            E.layer = -2;

            E.UpdateScript = delegate (Entity _e) {
                if (activated) {

                }
            };

            float Charm = 0;

            E.RenderScript = delegate (SpriteBatch _sb) {
                if (activated)
                {
                    float inversex = flipx ? -1 : 1;

                }
            };

        }

        /// <summary>
        /// Sets up the throne as a non-hazard 555 HP foe with three throne scripts; its update runs
        /// the same queued-action loop as the pillar handler.
        /// </summary>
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
            bool flipx = false;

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

            // THRONE is static, so bridgedelta and BridgeForce are static members shared with any
            // other code that reads them; they are reset on each setup.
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
                    Events.EasyEvent(1, delegate () {  })
                };
            };

            int QueuedState = 0;

            SceneEventHandler se = new SceneEventHandler();

            List<int> actions = new List<int>() {
            };

            float jumpdelayghost = 0;

            E.layer = -5;

            // OLDHP, MAXHP and HP are set together to 555.
            E.OLDHP = E.MAXHP = E.HP = 555;

            E.UpdateScript = delegate (Entity _e) {
                if (activated) {

                    // One queued action at a time: its events go to se, then QueuedState frees the queue.
                    if (actions.Count > 0 && QueuedState == 0) { QueuedState = actions[0]; actions.RemoveAt(0); se.AddList(populate(QueuedState)); se.Add(Events.EasyEvent(1, null, null, () => QueuedState = 0)); }
                    if (!started) { started = true; se.Persistent = true; se.Start(); }

                }
            };

            float fightStartLayerSwitch = 0;

            E.RenderScript = delegate (SpriteBatch _sb) {
                if (activated)
                {
                    float inversex = flipx ? -1 : 1;

                }
            };
        }

        /// <summary>
        /// Registers the giant's bullet scripts and gives E to GiantMurkyBoss.Init before
        /// returning.
        /// </summary>
        public static void GIANT(Entity _E) {
            ScriptFoe E = (ScriptFoe)_E;

            // This local Phase is separate from E.Phase.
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
            bool flipx = false;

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
            // giant_shot, giant_cluster, giant_rayclock, giant_raywipe, giant_knifecircle and
            // tower_rayarts all point to the same file name.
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

            // tower_rayarts is registered here with a different file name than in TOWER; which one
            // holds depends on how Global.AddScript treats a repeated name.
            Global.AddScript("tower_rayarts", "", EntityScripts.BULLETSCRIPTDIR + "$.bum");
            // The fight itself runs in GiantMurkyBoss: Init builds MURKY on E (parts, pattern table, update,
            // render and phase hooks). The older setup below is not reached.
            new GiantMurkyBoss().Init(E);
            return;

            // The as casts give null when no entity with that name is a Rope.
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
            // The target position is E's start point shifted right by half its width.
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
                    Events.EasyEvent(1, delegate () { })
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

                w.visible = false;

                w.OLDHP = w.MAXHP = w.HP = Q;

                w.interuptable = true;

                w.UpdateScript = delegate (Entity _e) {
                    w.Position = FP.approach(w.Position, m.Position, 5);
                    w.blink = (m as Enemy).blink;
                };
            };

            Action<int, int, Entity> CreateWeakpoint = delegate (int d, int radius, Entity m) {
                ScriptFoe w = new ScriptFoe(m.x, m.y, new Circle(radius, -radius, -radius));
                w.label = "manual";
                CreateDeadWeakpoint(d, 8, w);
                weakness.Add(w);
                FP.world.add(w);
            };

            // One weak point with 150 HP.
            int weakhp = 150, weakmax = 1;

            int weaksize = 32;

            // E has 6 HP, so half of MAXHP is 3.
            E.OLDHP = E.MAXHP = E.HP = 6;

            // The single pass adds two foes to weakness; the hand calls below add one each, so
            // weakness[1] is the loop's outer w.
            for (int i = 0; i < weakmax; ++i) {
                ScriptFoe w = new ScriptFoe(E.x, E.y, new Circle(weaksize, -weaksize, -weaksize));
                w.label = "manual";
                CreateWeakpoint(weakhp, 8, w);
                weakness.Add(w);
                FP.world.add(w);
            }

            LeftHand = new ScriptFoe(E.x, E.y, new Circle(24, -24, -24));
            LeftHand.label = "manual";
            // CreateWeakpoint adds a 50 HP follower built for this hand to weakness, not the hand
            // itself.
            CreateWeakpoint(50, 8, LeftHand);
            FP.world.add(LeftHand);

            RightHand = new ScriptFoe(E.x, E.y, new Circle(24, -24, -24));
            RightHand.label = "manual";
            // Both hands deal 15 damage.
            RightHand.DMG = LeftHand.DMG = 15;
            CreateWeakpoint(50, 8, RightHand);
            FP.world.add(RightHand);

            E.layer = -2;

            E.destroyeffect = delegate () {
            };

            bool updatehp = true;
            bool isattacking = false;

            E.PhaseChange = delegate () { 
            };

            // FuncProxy[0] is a static slot, so this replaces any hook set earlier for every
            // bullet. Each call checks every ScriptFoe and, on overlap, pushes the bullet out of
            // the foe's box along the shorter overlap.
            Bullet.FuncProxy[0] = delegate (Bullet bull) {
                // ToList takes a snapshot, so changes to the update list during the loop do not
                // disturb it.
                foreach (ScriptFoe foe in FP.world._update.OfType<ScriptFoe>().ToList()) {
                    Rectangle solid = new Rectangle((int)foe.x, (int)foe.y, foe.levelWidth, foe.levelHeight);
                    // The bullet box is at least 1 by 1, so a zero-size bullet is still tested.
                    Rectangle bounds = new Rectangle((int)bull.x, (int)bull.y, Math.Max(1, bull.width), Math.Max(1, bull.height));
                    if (solid.Intersects(bounds)) {
                        Rectangle o = Rectangle.Intersect(solid, bounds);
                        // The bullet moves along the narrower overlap: an overlap 3 wide and 10
                        // tall moves x by 3, away from the foe's centre.
                        if (o.Width < o.Height) bull.x += bull.x < foe.cX ? -o.Width : o.Width;
                        else bull.y += bull.y < foe.cY ? -o.Height : o.Height;
                    }
                }
            };

            // Damage against E is not scaled.
            E.DMGMODIFIER = 1f;

            E.UpdateScript = delegate (Entity _e) {
                if (activated)
                {

                    // One queued action at a time: its events go to se, then QueuedState frees the queue.
                    if (actions.Count > 0 && QueuedState == 0) { QueuedState = actions[0]; actions.RemoveAt(0); se.AddList(populate(QueuedState)); se.Add(Events.EasyEvent(1, null, null, () => QueuedState = 0)); }
                    if (!started) { started = true; se.Persistent = true; se.Start(); }

                    // Nothing below runs while the scene is paused.
                    if (!Scene.PAUSE) {
                        // This tests the local Phase, not E.Phase, which the code below changes.
                        if (Phase == 2) {
                            // When every weak point is at INDEX.Z 2, all of them go back to 1.
                            if (weakness.All(n => n.INDEX.Z == 2)) {
                                for (int i = 0; i < weakness.Count; ++i) {
                                    weakness[i].INDEX.Z = 1;
                                }
                            }

                            // A ring of worm_shot from the second weak point.
                            FP.world.add(new Bullet(weakness[1].x, weakness[1].y, null, "worm_shot") { PARENT = E });

                            // weakness[0] is shown only while weakness[1] lives and E either holds
                            // a b of btype 6 or is at INDEX.Z 1; when hidden, its mask is a 0 by 0
                            // square.
                            weakness[0].visible = weakness[1].HP > 0 && ((E.b != null && E.b.btype == 6) || E.INDEX.Z == 1);
                            weakness[0].mask = Polygon.Square(weakness[0].visible ? weaksize : 0, weakness[0].visible ? weaksize : 0);
                            // The last weak point has a full-size mask and full alpha only at
                            // INDEX.Z 1.
                            weakness[weakness.Count - 1].mask = Polygon.Square((weakness[weakness.Count - 1].INDEX.Z == 1) ? weaksize : 0, (weakness[weakness.Count - 1].INDEX.Z == 1) ? weaksize : 0);
                            weakness[weakness.Count - 1].alpha = (weakness[weakness.Count - 1].INDEX.Z == 1) ? 1 : 0;
                            isattacking = weakness.All(n => n.INDEX.Z != 2);

                            // On any HP change, weak points whose OLDHP is 1 get weakhp, and
                            // E.OLDHP catches up so this runs once per change.
                            if (E.OLDHP != E.HP) {
                                foreach (ScriptFoe hm in weakness)
                                    hm.OLDHP = hm.OLDHP == 1 ? weakhp : hm.OLDHP;

                                E.OLDHP = E.HP;
                            }

                            // Weak points at 0 HP or less come back at weakhp unless labelled
                            // "seven"; those are destroyed.
                            foreach (ScriptFoe mb in weakness) {
                                if (mb.HP <= 0) {
                                    if (mb.label != "seven") {
                                        mb.HP = weakhp;
                                    } else {
                                        mb.destroy();
                                    }
                                }
                            }
                            // While E is at INDEX.Z 1 without a btype 6 b, it loses 1 HP per
                            // update.
                            if (E.INDEX.Z == 1 && !(E.b != null && E.b.btype == 6)) {
                                E.HP -= 1;
                            }
                            if (E.HP <= 0 && E.INDEX.Z != 2) {
                                E.Phase += 1;
                            }
                        }

                        // Each weak point's HP is added to E.HP, and every weak point is then
                        // destroyed.
                        if (updatehp) {
                            foreach (ScriptFoe n in weakness) {
                                E.HP += n.HP;
                                n.destroy();
                            }

                            if (E.HP <= 0) {
                                E.destroy();
                                updatehp = false;
                            }

                            // With MAXHP 6, HP 3 gives Phase 1 and HP 0 gives Phase 2.
                            if (E.HP == E.MAXHP / 2 || E.HP == 0) {
                                if (E.HP == 0) {
                                    // The weak points start over at full HP.
                                    weakness.ForEach(n => n.HP = weakhp);
                                }

                                E.Phase = E.HP == E.MAXHP / 2 ? 1 : 2;
                                if (E.Phase == 2) {
                                    // Phase 2 queues action 4, clears stepmask, recentres E,
                                    // removes both ropes and drops both balls by 500.
                                    actions.Add(4);

                                    E.x = 0;
                                    E.y = 0;
                                    E.stepmask = 0;
                                    E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
                                    // From 0, a 64-wide, 64-tall E lands at (-16, -16): -32 plus
                                    // 16 on each axis.
                                    E.x = (int)(E.x - (E.levelWidth / 2) + (32 / 2)); E.y = (int)(E.y - (E.levelHeight / 2) + (32 / 2));

                                    FP.world.remove(lefty);
                                    FP.world.remove(righty);

                                    // The results of GetEntity are used directly, so both named
                                    // entities must exist.
                                    FP.GetEntity("leftball").y += 500;
                                    FP.GetEntity("rightball").y += 500;

                                }
                            }

                            isattacking = false;
                        }

                        // motion stays zero, so the hands' targets are just the side offsets.
                        Vector2 motion = Vector2.Zero;

                        if (LeftHand != null) {
                            // The hand moves in a straight line, 4 a frame, to its point left of the body.
                            LeftHand.Position = FP.approach(LeftHand.Position, E.Position + new Vector2(-E.levelWidth, 0) + motion, 4);
                            // A hand whose Y is at or below the body's Y gets E.layer. Otherwise it
                            // gets E.layer - 1.
                            LeftHand.layer = Math.Floor(LeftHand.y) >= Math.Floor(E.y) ? (E.layer) : (E.layer - 1);
                            LeftHand.visible = E.visible;
                        }

                        if (RightHand != null) {
                            // The right hand mirrors the left, one level width to the right, and
                            // follows the same layer and visibility rules.
                            RightHand.Position = FP.approach(RightHand.Position, E.Position + new Vector2(E.levelWidth, 0) + motion, 4);
                            RightHand.layer = Math.Floor(RightHand.y) >= Math.Floor(E.y) ? (E.layer) : (E.layer - 1);
                            RightHand.visible = E.visible;
                        }
                    }
                }
            };

            float Charm = 0;

            // The head is the 128 by 96 region at (0, 128) of the giant texture; the pieces below
            // reuse that texture.
            Image head = new Image(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/entity/mob/giantmurky"),
                                new Microsoft.Xna.Framework.Rectangle(0, 128, 128, 96));
            head.centerOrigin();

            Image arm = new Image(head.texture, new Microsoft.Xna.Framework.Rectangle(192, 0, 32, 32));
            arm.centerOrigin();

            Image bodyhalf = new Image(head.texture, new Microsoft.Xna.Framework.Rectangle(80, 0, 80, 128));
            // bodyhalf pivots on its right edge.
            bodyhalf.origin.X = bodyhalf.width;

            // The 128 by 128 region at (128, 128) is cut into four 64 by 64 frames.
            Spritemap hand = new Spritemap(head.texture, new Microsoft.Xna.Framework.Rectangle(128, 128, 128, 128), 64, 64);
            hand.centerOrigin();

            ModelGraphic face = new ModelGraphic(
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/entity/mob/plane"),
                                Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/entity/mob/murkyface"),
                                null);
            face.scale = 2;

            // headent is the follower made in the first loop pass, the first entry of weakness.
            ScriptFoe headent = weakness.First();

            Image clothbit = new Image(head.texture, new Microsoft.Xna.Framework.Rectangle(160, 64, 64, 64));
            clothbit.origin.X = clothbit.width;

            Vector2 facelook = Vector2.Zero;
            float armalpha = 0;

            float la = 0, ra = 0;

            E.RenderScript = delegate (SpriteBatch _sb) {
                if (activated)
                {
                    float inversex = flipx ? -1 : 1;

                    head.color = Color.White;

                    head.Scale = 2;

                    // With any "seven" weak point, the head rises by (MAXHP - HP) / 36 rounded,
                    // which is 0 at MAXHP 6 and HP 0; otherwise it rises 9.
                    head.x = E.x; head.y = E.y - (float)Math.Round(weakness.Count(n => n.label == "seven") > 0 ? ((float)(E.MAXHP - E.HP) / 36) : 9); head.render(_sb);

                    bodyhalf.color = Color.Black;

                    bodyhalf.Scale = 2;

                    { Vector2 at = new Vector2((float)Math.Floor(E.x), E.y); bodyhalf.x = at.X; bodyhalf.y = at.Y; bodyhalf.render(_sb); }

                    face.scale = 2;

                    // facelook moves 5% of the way per render toward a, or toward E when a is
                    // null.
                    facelook = Vector2.Lerp(facelook, a == null ? E.Position : a.Position, 0.05f);

                    // X rotation follows the angle from E to facelook; Y mixes facelook's x offset
                    // with the player's distance plus half E's width.
                    face.Rotation.X = (float)(Math.Atan2(facelook.Y - E.y, facelook.X - E.x));
                    face.Rotation.Y = (float)Math.Atan2(facelook.X - E.x, (-(int)(E.x - Scene.player.x) + (E.levelWidth / 2)));

                    face.x = E.x; face.y = E.y;

                    // The loop runs over a one-element list holding headent.
                    List<ScriptFoe> fake = new List<ScriptFoe>() { headent };

                    foreach (ScriptFoe wm in fake) {
                        if (wm.label != "seven") {
                            // armalpha moves 0.05 per render, so it goes from 0 to 1 in 20 renders
                            // while INDEX.Z is 1.
                            armalpha = FP.approach(armalpha, wm.INDEX.Z == 1 ? 1 : 0, 0.05f); arm.color = Color.White * armalpha;
                        } else if (wm.HP <= 0) {
                            wm.destroy();
                        }
                    }

                    clothbit.color = Color.Black;

                    float x = (float)Math.Floor(E.x);
                    float y = (float)Math.Floor(E.y);

                    // The angle is twice the fractional part of E.x in degrees: x 10.25 gives 0.5,
                    // and -0.25 floors to -1, giving 1.5.
                    clothbit.angle = MathHelper.ToRadians((E.x - x) * 2);

                    clothbit.Scale = 2;

                    // The net vertical offset is +5 from the floored y.
                    clothbit.x = x - 4; clothbit.y = y - 4 - 7 + 16; clothbit.render(_sb);
                }
            };
        }
    }
}
