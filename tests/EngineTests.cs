using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using Xunit;

namespace NowherePatrol.Tests
{
    /// <summary>The engine rules the rooms rest on: mask collision, the world's lists and layers, FP.</summary>
    [Collection("game")]
    public class EngineTests
    {
        readonly GameFixture game;
        public EngineTests(GameFixture game) { this.game = game; }

        static Entity At(float x, float y, Mask mask)
        {
            return new Entity(x, y, null, mask);
        }

        static Polygon Triangle() { return new Polygon(new[] { new Vector2(0, 0), new Vector2(10, 0), new Vector2(0, 10) }); }
        static Polygon OtherTriangle() { return new Polygon(new[] { new Vector2(10, 10), new Vector2(10, 0), new Vector2(0, 10) }); }

        /// <summary>
        /// Every pair of mask kinds, once overlapping and once apart (for circles and polygons where
        /// the bounding boxes still overlap); both ways round, since each pair is answered by one
        /// side's table.
        /// </summary>
        [Fact]
        public void EachPairOfMaskKindsCollidesByItsShape()
        {
            var cases = new (string name, Func<Entity> a, Func<float, Entity> b, float hit, float miss)[]
            {
                ("hitbox/hitbox", () => At(0, 0, new Hitbox(10, 10)), d => At(d, d, new Hitbox(10, 10, -5, -5)), 14, 16),
                ("hitbox/circle", () => At(0, 0, new Hitbox(10, 10)), d => At(d, d, new Circle(5, -5, -5)), 13, 14),
                ("circle/circle", () => At(0, 0, new Circle(5, -5, -5)), d => At(d, d, new Circle(5, -5, -5)), 6, 8),
                ("polygon/hitbox", () => At(0, 0, Triangle()), d => At(d, d, new Hitbox(4, 4)), 4, 6),
                ("polygon/circle", () => At(0, 0, Triangle()), d => At(d, d, new Circle(2, -2, -2)), 6, 7),
                ("polygon/polygon", () => At(0, 0, Triangle()), d => At(d, d, OtherTriangle()), -1, 1),
            };
            foreach (var c in cases)
            {
                Entity a = c.a(), hit = c.b(c.hit), miss = c.b(c.miss);
                Assert.True(a.collideWith(hit, a.x, a.y), c.name + " hit");
                Assert.True(hit.collideWith(a, hit.x, hit.y), c.name + " hit, swapped");
                Assert.False(a.collideWith(miss, a.x, a.y), c.name + " miss");
                Assert.False(miss.collideWith(a, miss.x, miss.y), c.name + " miss, swapped");
            }

            // A circle grown after it is set (a shield field's radius follows its bullet's) collides at its new size.
            Entity field = At(0, 0, new Circle(5, 0, 0)), dot = At(16, 5, new Hitbox(2, 2));
            Assert.False(field.collideWith(dot, 0, 0));
            ((Circle)field.mask).radius = 12;
            Assert.True(field.collideWith(dot, 0, 0));
            Assert.True(dot.collideWith(field, 16, 5));
        }

        /// <summary>
        /// collide looks at the live entities of the world, matches any of the type flags, skips
        /// itself and non-collidable ones, and tests at the given position without moving.
        /// </summary>
        [Fact]
        public void CollideFindsLiveEntitiesByTypeAtTheGivenPosition()
        {
            World w = new World();
            Entity mover = w.add(At(0, 0, new Hitbox(10, 10)));
            Entity wall = w.add(At(20, 0, new Hitbox(10, 10)));
            wall.type = CollideType.level | CollideType.ground;
            Entity ghost = w.add(At(20, 0, new Hitbox(10, 10)));
            ghost.type = CollideType.level;
            ghost.collidable = false;
            Assert.Null(mover.collide(CollideType.level, 15, 0));
            w.updateLists();

            Assert.Same(wall, mover.collide(CollideType.ground | CollideType.player, 15, 0));
            Assert.Equal(0, mover.x);
            Assert.Null(mover.collide(CollideType.level, 10, 0));
            Assert.Null(mover.collide(CollideType.player, 15, 0));
            Assert.Equal(new[] { wall }, mover.collideList(CollideType.level, 15, 0));
            Assert.True(mover.touch(CollideType.level, 15, 0));
        }

        class Logged : Entity
        {
            public readonly string name;
            public readonly List<string> log;
            public Action onAdded;
            public Logged(string name, List<string> log, int layer = 0) { this.name = name; this.log = log; this.layer = layer; }
            public override void added() { log.Add("added " + name); onAdded?.Invoke(); }
            public override void removed() { log.Add("removed " + name); }
            public override void update() { log.Add("update " + name); }
            public override void render(SpriteBatch target) { log.Add(name + "@" + Array.IndexOf(World.renderTargets, World.current)); }
        }

        /// <summary>
        /// add and remove wait for updateLists (removals first, then additions in order, with
        /// entities an added() hook adds joining in the same call); update runs in list order.
        /// </summary>
        [Fact]
        public void WorldAppliesAddsAndRemovesAtUpdateListsAndUpdatesInOrder()
        {
            var log = new List<string>();
            World w = new World();
            var a = new Logged("a", log);
            var b = new Logged("b", log);
            var c = new Logged("c", log);
            a.onAdded = () => w.add(c);
            w.add(a);
            w.add(b);
            Assert.Empty(w._update);
            w.updateLists();
            Assert.Equal(new Entity[] { a, b, c }, w._update);
            w.update(1 / 60f);
            w.remove(a);
            w.add(a);
            w.remove(b);
            w.update(1 / 60f);
            w.updateLists();
            Assert.Equal(new[] { "added a", "added b", "added c", "update a", "update b", "update c",
                "update a", "update b", "update c", "removed b" }, log);
            Assert.Equal(new Entity[] { a, c }, w._update);
            Assert.Null(b.world);
        }

        /// <summary>
        /// Higher layers draw first; layers behind World.exclude, the exclude layer, the layers in
        /// front and the overlays (-998 and below) each go to the render target Game1.draw
        /// composites in that order. Hidden entities are not drawn.
        /// </summary>
        [Fact]
        public void WorldDrawsLayersBackToFrontIntoTheirTargets()
        {
            var log = new List<string>();
            World w = new World();
            w.add(new Logged("hud", log, -999));
            w.add(new Logged("front", log, -5));
            w.add(new Logged("player", log, -3));
            w.add(new Logged("back", log, 5));
            w.add(new Logged("ground", log, 0));
            w.add(new Logged("hidden", log, 0)).visible = false;
            w.updateLists();
            log.Clear();
            int exclude = World.exclude;
            try
            {
                World.exclude = -3;
                w.render(new SpriteBatch(Game1.gd), Matrix.Identity);
            }
            finally
            {
                World.exclude = exclude;
                Game1.gd.SetRenderTarget(null);
            }
            Assert.Equal(new[] { "back@0", "ground@0", "player@1", "front@2", "hud@3" }, log);
        }

        [Fact]
        public void FPMathsKeepsItsRules()
        {
            Assert.Equal(7f, FP.approach(5, 10, 2));
            Assert.Equal(10f, FP.approach(9, 10, 2));
            Assert.Equal(3f, FP.approach(5, 3, 4));
            Assert.Equal(20f, FP.AngleDelta(350, 10), 3);
            Assert.Equal(-20f, FP.AngleDelta(10, 350), 3);
            Assert.Equal(0f, FP.mod(FP.LerpAngle(350, 10, 0.5f), 360f), 3);
            Assert.Equal(13, FP.mod(-1, 14));
            Assert.Equal(10f, FP.clamp(15, 10, 0));
            Assert.Equal(-1, FP.sign(-0.5f));
            // Angles are degrees with y up: a point above on screen is at 90.
            Assert.Equal(90f, FP.angle(0, 0, 0, -10), 3);
            Assert.Equal(225f, FP.angle(0, 0, -1, 1), 3);
            Vector2 d = FP.Direction(90, 2);
            Assert.Equal(0f, d.X, 3);
            Assert.Equal(-2f, d.Y, 3);
            Assert.Equal(new Vector2(3, 0), FP.anchorTo(new Vector2(10, 0), Vector2.Zero, 3));
            Assert.Equal(new Vector3(0, 1, 0), FP.HSVtoRGB(480, 1, 1));
            // Two projections that partly overlap share the same length either way round.
            var a = new NowherePatrol.Engine.math.Projection { min = 0, max = 2 };
            var b = new NowherePatrol.Engine.math.Projection { min = 1, max = 4 };
            Assert.Equal(1f, a.getOverlap(b));
            Assert.Equal(1f, b.getOverlap(a));
        }

        /// <summary>Replays reseed FP._random with the stored seed (src/Controls.cs); every helper must draw from it.</summary>
        [Fact]
        public void FPRandomRepeatsItsDrawsForTheSameSeed()
        {
            Func<List<float>> draws = () =>
            {
                FP._random = new Random(FP.randseed);
                var l = new List<float>();
                for (int i = 0; i < 20; i++)
                {
                    l.Add(FP.rand(100));
                    l.Add(FP.random);
                    l.Add(FP.randrange(5f));
                    l.Add(FP.randrange(2f, 3f));
                    l.Add(FP.randrange(3u));
                    l.Add(FP.choose(1f, 2f, 3f));
                    l.Add(FP.CHANCE(0.5f) ? 1 : 0);
                    l.Add(FP.IntOrDec());
                }
                return l;
            };
            FP.randseed = 1234;
            List<float> first = draws();
            Assert.Equal(first, draws());
            FP.randseed = 4321;
            Assert.NotEqual(first, draws());
            Assert.All(first.Where((v, i) => i % 8 == 4), v => Assert.InRange(v, -3, 3));
        }
    }
}
