/*
 * Holds entity templates and spawns them when switched on. On its second update a Spawner turns
 * its child entities, with their descendants, into UnspawnedEntity templates holding XML and
 * position, and removes the originals. When Result takes a new value the current tick is recorded,
 * and an update that finds the tick unchanged spawns by sequence mode, tracking spawns in LastEnt.
 * Ejector launches each spawn toward its first path node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine;

using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.CompilerServices;
using System.Resources;

namespace NowherePatrol.Entities {
    public class Spawner : Enemy, ISwitch {
        /// <summary>
        /// Update counter. currentt holds its value from the last time Result changed, and a spawn
        /// happens only on the update where the two match.
        /// </summary>
        float t;
        float currentt;
        SpawnerModifier modifier = SpawnerModifier.None;
        SpawnerSequence sequence = SpawnerSequence.Default;
        bool DestroyAfter = false;
        List<UnspawnedEntity> ChildrenTemplate;
        public List<Entity> LastEnt;
        bool animation = false;
        bool ForceActivate = false;
        int respawnTimer = 0;
        int spawnIndex = -1;
        Random rand = new Random();
        static Image SpawnAnimation = null;
        public Spawner(float x, float y) : base(x, y, 999) {
            type = CollideType.enemy;
        }

        bool state;

        public bool State {
            get => state;
            set => state = value;
        }
        

        public bool Result {
            get {
                return _result;
            }
            set {
                changetime(value);
                _result = value;
            }
        }
        public bool _result = false;

        /// <summary>
        /// Turning Result on between updates sets currentt to t. The next update sees them equal,
        /// bumps t and spawns, and the extra bump keeps them apart afterwards, so one activation
        /// gives one spawn.
        /// </summary>
        void changetime(bool value) {
            if (value != _result)
                currentt = t;
        }
        public override void added() {
            base.added();
            // Modifier is read only together with Sequence and must be present then; Enum.Parse is
            // case-sensitive and throws on unknown names.
            if(property.ContainsKey("Sequence")) {
                sequence = (SpawnerSequence)Enum.Parse(typeof(SpawnerSequence), property["Sequence"]);
                modifier = (SpawnerModifier)Enum.Parse(typeof(SpawnerModifier), property["Modifier"]);
            }
            if (property.ContainsKey("Animation"))
                animation = bool.Parse(property["Animation"]);
            if (property.ContainsKey("Destroy"))
                DestroyAfter = bool.Parse(property["Destroy"]);
            if(property.ContainsKey("ON") && property["ON"] == "True") {
                ForceActivate = true;
            }
        }
        public override void destroy() {
            // Removes itself from the world without calling base.destroy.
            FP.world.remove(this);
        }
        public override void update() {
            base.update();
            if(SpawnAnimation == null && Global.EffectSheet1 != null) {
                SpawnAnimation = new Image(Global.EffectSheet1.texture, new Rectangle(64, 192, 32, 32));
                SpawnAnimation.centerAll();
                SpawnAnimation.blend = BlendState.Additive;
            }
            // respawnTimer is 1 only on the second update, so templates are taken once.
            if (ChildrenTemplate == null && respawnTimer == 1) {
                ChildrenTemplate = new List<UnspawnedEntity>();
                PopulateFamily();
                for(int i = 0; i < children.Count;i++) {
                    children[i].PopulateFamily();
                    ChildrenTemplate.Add(copy_tree(children[i]));
                }
            }
            // From t 3 on, Result is set true on every update, but only the first change records
            // the tick, so ON alone gives one activation.
            if (ForceActivate && t >= 3) {
                Result = true;
            }

            // Under Bottleneck the sequences run only while no earlier spawn is left in LastEnt.
            if (ChildrenTemplate != null && (modifier != SpawnerModifier.Bottleneck || (modifier == SpawnerModifier.Bottleneck && (LastEnt == null || (LastEnt != null && LastEnt.Count() == 0))))) {
                switch (sequence) {
                    default:
                        break;
                    case SpawnerSequence.Linear:
                        // Linear spawns the next template on each activation and stops after the
                        // last; with 3 templates, spawnIndex goes 0, 1, 2 and then nothing more
                        // spawns.
                        if(Result) {
                            if(currentt == t) {
                                t++;
                                int index = spawnIndex + 1;
                                // Destruction needs every template spawned, DestroyAfter set and
                                // no spawns left, and it is checked only on an activation update.
                                if(spawnIndex + 1 >= ChildrenTemplate.Count && DestroyAfter && (LastEnt == null || LastEnt.Count == 0) && !destroyed) {
                                    destroy();
                                    destroyed = true;
                                }
                                if (index <= ChildrenTemplate.Count - 1)
                                    respawn(ChildrenTemplate[spawnIndex = (spawnIndex + 1) % ChildrenTemplate.Count]);
                            }
                        }
                        break;
                    // Loop wraps around with the modulo, so with 2 templates the activations spawn
                    // 0, 1, 0, 1.
                    case SpawnerSequence.Loop:
                        if (Result) {
                            if (currentt == t) {
                                t++;
                                if (spawnIndex + 1 >= ChildrenTemplate.Count && DestroyAfter && (LastEnt == null || LastEnt.Count == 0) && !destroyed) {
                                    destroyed = true;
                                    destroy();
                                }
                                if(ChildrenTemplate.Count > 0)
                                    respawn(ChildrenTemplate[
                                        spawnIndex = (spawnIndex + 1) % ChildrenTemplate.Count]);
                                else
                                    respawn(ChildrenTemplate[0]);
                            }
                        }
                        break;
                    case SpawnerSequence.Instant:
                        if (Result) {
                            if (currentt == t) {
                                t++;
                                // Instant spawns every template at once, and its destroy check
                                // runs on every update while Result stays true.
                                spawnIndex = ChildrenTemplate.Count - 1;
                                for (int i = 0; i < ChildrenTemplate.Count; i++) {
                                    respawn(ChildrenTemplate[i]);
                                }
                            }
                            if (DestroyAfter && (LastEnt == null || LastEnt.Count == 0) && !destroyed) {
                                destroyed = true;
                                destroy();
                            }
                        }
                        break;
                }
            }
            respawnTimer++;
            t++;
            if (LastEnt != null)
                for (int i = 0; i < LastEnt.Count; i++)
                    if (LastEnt[i].destroyed)
                        LastEnt.RemoveAt(i);

            // Once LastEnt is empty after t 5, toggling Result records the tick again, so
            // Bottleneck spawns the next batch on the following update.
            if (modifier == SpawnerModifier.Bottleneck && t >= 5f && LastEnt != null && LastEnt.Count == 0) {
                Result = false;
                Result = true;
            }
        }
        protected virtual Entity respawn(UnspawnedEntity src) {
            // Children are spawned first, and each gets a random 8-character parentID that the
            // parent lists in childIDs. Because respawn is virtual, the recursive calls also use
            // Ejector's override, and every spawned entity goes into LastEnt.
            List<string> children = new List<string>();
            for(int q = 0; q < src.children.Count; q++) {
                Entity ent = respawn(src.children[q]);
                string rand = randomString();
                children.Add(ent.parentID = rand);
            }
            Entity e = Scene.AddEntity(src.current);
            e.childIDs = children;
            // With animation, a Bullet at the template position shows the shared effect, hidden
            // whenever Scene.t is a multiple of 5. After 90 frames the Bullet is destroyed, smoke
            // is emitted and the entity joins the world.
            if (animation) {
                Bullet LocalBullet = new Bullet(null, src.Position.X, src.Position.Y, b =>
                {
                });
                LocalBullet.RenderScript = T => {
                    SpawnAnimation.x = LocalBullet.x;
                    SpawnAnimation.y = LocalBullet.y;
                    SpawnAnimation.visible = !(Scene.t % 5 == 0);
                    SpawnAnimation.scale = (50 + FP.rand(100)) * 0.01f;
                };
                LocalBullet.type = CollideType.bullethazard;
                LocalBullet.addGraphic(SpawnAnimation);
                FP.world.add(LocalBullet);
                Alarm.addFromFrames(() => {
                    LocalBullet.destroy();
                    // Smoke puffs are spaced evenly: 4 puffs leave at 0, 90, 180 and 270 degrees.
                    int count = FP.choose(3, 4, 5, 5, 5);
                    for (int i = 0; i < count; i++)
                        Scene.Emit.play(FX.Angular, FP.array(e.x + 8, e.y + 8,1,360f/count*i,60), FX.SmokeAnim);
                    FP.world.add(e);
                    e.PopulateFamily();
                }, 90);
            } else {
                FP.world.add(e);
                e.PopulateFamily();
            }
            
            // The entity is listed in LastEnt at once, even while its animation holds back adding
            // it to the world.
            if (LastEnt == null)
                LastEnt = new List<Entity>();
            LastEnt.Add(e);
            return e;
        }
        public string randomString(int length = 8) {
            string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[rand.Next(s.Length)]).ToArray());
        }
        /// <summary>
        /// Records the XML and position, recurses into the children and removes the source from the
        /// world, so only the template remains.
        /// </summary>
        UnspawnedEntity copy_tree(Entity src) {
            UnspawnedEntity Copy = new UnspawnedEntity(src.Serial);
            src.PopulateFamily();
            Copy.Position = src.Position;
            for(int i=0;i<src.children.Count;i++) {
                UnspawnedEntity e = copy_tree(src.children[i]);
                Copy.children.Add(e);
                Console.WriteLine("Any kids?");
            }
            FP.world.remove(src);
            return Copy;
        }
    }

    public class Ejector : Spawner, ISwitch {
        float cone;
        float randrange;
        float velo;
        float angle;
        public Ejector(float x, float y) : base(x,y) {
        }
        public override void added() {
            base.added();
            if(property.ContainsKey("Cone")) {
                // Cone is a percentage, so 50 gives 0.5; Rand Range is read only when Cone exists.
                cone = (float)(float)decimal.Parse(property["Cone"]) * 0.01f;
                randrange = (float)(float)decimal.Parse(property["Rand Range"]);
            }
            // The base speed is a quarter of the distance from the spawner's centre to the first
            // path node, and the angle points at that node, so Pathline needs at least one node.
            velo = Math.Abs(FP.distance(Position + new Vector2(levelWidth / 2f, levelHeight / 2f), Pathline.nodes[0])) * 0.25f;
            angle = FP.angle(x + levelWidth / 2f, y + levelHeight / 2f, Pathline.nodes[0].X, Pathline.nodes[0].Y);
        }
        protected override Entity respawn(UnspawnedEntity src) {
            Entity e = base.respawn(src);
            // The spread bound is 45 times cone, with cone raised to at least 0.1; cone 0.5 gives
            // 22.5, which the uint cast cuts to 22.
            float rangedangle = FP.randrange((uint)(45 * Math.Max(0.1f, cone)));
            // vel is FP.rand(Rand Range) percent of velo and is taken off the launch speed; a Rand
            // Range of 0 skips it.
            float vel = randrange == 0 ? 0 : (FP.rand((uint)randrange) * velo) * 0.01f;
            if(e is SolidEntity) {
                // Speed is set two frames later. The degrees are negated and turned into radians,
                // so angle 90 with no spread gives a velocity of (0, -(velo - vel)).
                Alarm.addFromFrames(() => {
                    (e as SolidEntity).spd = new Vector2(
                        (float)Math.Cos(((angle + rangedangle) * -0.017453292f)) * (velo - vel),
                        (float)Math.Sin(((angle + rangedangle) * -0.017453292f)) * (velo - vel)
                        );
                },2);
            }
            // The spawn is moved onto the ejector itself before the delayed launch.
            e.x = x;
            e.y = y;
            return e;
        }
    }
    /// <summary>
    /// Template of one entity, holding its serialized XML, position and child templates, which
    /// Spawner.respawn rebuilds.
    /// </summary>
    public class UnspawnedEntity {
        public UnspawnedEntity(XmlNode current) {
            this.current = current;
            children = new List<UnspawnedEntity>();
        }
        public XmlNode current;
        public List<UnspawnedEntity> children;
        public Vector2 Position;
    }
}
