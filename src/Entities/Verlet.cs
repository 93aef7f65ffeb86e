/*
 * Simulates chains, ropes and cloth as point masses joined by links. The Verlet base turns real
 * elapsed time into fixed 16 ms steps, capped at 5 per update. Each step makes two constraint
 * passes over every mass and then integrates every mass. Each subclass builds pointMasses in its
 * own way. The cloth classes build a row-major grid and copy mass positions into a MultiQuad's
 * Points, so vertex i always follows mass i. ClothEntity creates a Cloth on its first update and
 * adds it to the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using Microsoft.Xna.Framework.Input;
using System.Collections.Concurrent;

namespace NowherePatrol.Entities
{
    public class Verlet : ActiveEntity
    {
        private double previousTime;
        private double leftOverDeltaTime;
        public List<PointMass> pointMasses = new List<PointMass>();

        /// <summary>
        /// In milliseconds; solve receives it as 0.016 seconds.
        /// </summary>
        float fixedDeltaTime = 16f;

        public Verlet(float x_, float y_) : base(x_, y_)
        {
            layer = -10;
        }

        public override void update()
        {
            // For example, elapsed 40 with no leftover gives 40 / 16 = 2.5, which truncates to 2
            // steps, and a leftover of 40 - 32 = 8.
            long elapsed = (long)Game1.elapsedTime - (long)previousTime;
            previousTime = Game1.elapsedTime;
            int steps = (int)((float)(elapsed + leftOverDeltaTime) / fixedDeltaTime);
            // The cap keeps a long frame from running a burst of simulation steps.
            steps = System.Math.Min(steps, 5);
            leftOverDeltaTime = (int)elapsed - steps * fixedDeltaTime;
            // The loop runs steps + 1 passes, so one pass is made even when steps is 0.
            for (int step = 0; step <= steps; ++step)
            {
                // Two relaxation passes over all links come before each integration.
                for (int iteration = 0; iteration < 2; iteration++)
                    foreach (PointMass pointMass in pointMasses) pointMass.solveConstraints();
                foreach (PointMass pointMass in pointMasses) pointMass.solve(fixedDeltaTime / 1000f);
            }
        }

        public override void render(SpriteBatch spritebatch)
        {
            if (debugDraw)
            {
                foreach (PointMass p in this.pointMasses)
                {
                    foreach (Link l in p.constraints)
                        Primitives2D.DrawLine(spritebatch, l.A.current, l.B.current, l.Color);

                }
            }
            base.render(spritebatch);
        }
    }

    public class Chain : Verlet
    {

        /// <summary>
        /// The chain's position is its first mass. With no masses it reads as 0, and setting it
        /// does nothing.
        /// </summary>
        public override float x
        {
            get
            {
                if (pointMasses.Count > 0)
                    return pointMasses.First().current.X;
                else return 0;
            }
            set
            {
                if (pointMasses.Count > 0)
                    pointMasses.First().x = value;
            }
        }

        public override float y
        {
            get
            {
                if (pointMasses.Count > 0)
                {
                    return pointMasses.First().current.Y;
                }
                else return 0;
            }
            set
            {
                if (pointMasses.Count > 0)
                    pointMasses.First().y = value;
            }
        }

        public Chain(float x, float y, List<float> lengths)
            : this(x, y, lengths, 1)
        { }

        public List<Vector2> links = new List<Vector2>();

        int amount = 1;

        /// <summary>
        /// Builds lengths.Count * amount links over that many masses plus one. Mass i starts at (x
        /// + i, y + i), so no two masses share a position.
        /// </summary>
        public Chain(float x, float y, List<float> lengths, int amount) : base(x, y)
        {
            float len = 0;
            layer = -100;

            int k = 0;

            int a = lengths.Count * amount;

            for (int i = 0; i < a + 1; i++)
            {
                Vector2 v = new Vector2(x + i, y + i);
                PointMass p = new PointMass(v.X, v.Y);

                p.gravity = 1;

                pointMasses.Add(p);

                float min = .5f, max = .4f;

                // Friction eases from 0.5 toward 0.4 along the chain; for 3 lengths, mass 3 gets
                // 0.5 - 0.1 * 3/31 ≈ 0.49.
                p.friction = FP.lerp(min, max, (float)i / (float)(lengths.Count * 10 + 1));

                if ((i - 1) % amount == 0)
                    k++;

                if (i != 0)
                {
                    // Each group of amount links shares one length; with amount 2, masses 1 and 2
                    // use lengths[0], and masses 3 and 4 use lengths[1].
                    p.attatchTo(pointMasses[i - 1], lengths[System.Math.Min((i - 1) / amount, lengths.Count - 1)], 0.98f, 0f);
                }

                if (i == a)
                {
                    // The last mass is also linked back to the first, making a loop. That link's
                    // length is the last entry times a; for lengths [4, 4] with amount 1, it is 4
                    // * 2 = 8.
                    p.attatchTo(pointMasses.First(), lengths[System.Math.Min(i, lengths.Count - 1)] * a, 0.98f, 0f);
                }

                // One entry per mass; update fills the first Count - 1 entries with link
                // midpoints.
                links.Add(new Vector2());
            }
        }

        public override void update()
        {
            base.update();

            for (int i = 1; i < pointMasses.Count; i++)
            {
                // The midpoint of neighbouring masses; (0,0) and (4,2) give (2,1).
                links[i - 1] = (pointMasses[i].current + pointMasses[i - 1].current) / 2;
            }

        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);


        }
    }

    public class Rope : Verlet
    {
        public override float x
        {
            // The rope's start is its first mass, and its weld point is its last mass; before the
            // rope is built, both use the base entity's values.
            get { return pointMasses.Count == 0 ? base.x : pointMasses.First().current.X; }
            set { if (pointMasses.Count == 0) base.x = value; else pointMasses.First().Moveto(new Vector2(value, y)); }
        }

        public override float y
        {
            get { return pointMasses.Count == 0 ? base.y : pointMasses.First().current.Y; }
            set { if (pointMasses.Count == 0) base.y = value; else pointMasses.First().Moveto(new Vector2(x, value)); }
        }

        public override Vector2 WeldVector { get { return pointMasses.Count == 0 ? base.WeldVector : pointMasses.Last().current; } set { if (pointMasses.Count == 0) base.WeldVector = value; else pointMasses.Last().Moveto(value); } }

        /// <summary>
        /// An impulse here moves the first mass by value rather than changing any velocity.
        /// </summary>
        public override Vector2 FirstImpulse { set { x = x + value.X; y = y + value.Y; } }

        public override Vector2 LastImpulse { set { WeldVector = WeldVector + value; } }

        public Rope(float x, float y)
            : base(x, y)
        {
        }

        public override void update()
        {
            base.update();

            // The rope is built on the first update, once its path and properties are available.
            // It needs "Tearable" and "Stiffness" entries that parse; otherwise Parse throws.
            if (pointMasses.Count == 0)
            {
                bool breakable = bool.Parse(property["Tearable"]);

                // Stiffness is given as a percentage, so 50 becomes 0.5; values below 0.11 are
                // replaced by 0.9 when the links are made.
                float stiff = (float)decimal.Parse(property["Stiffness"]) * .01f;

                PathLine pl = Pathline;
                // Every link takes the distance between the first two path nodes as its rest
                // length.
                float len = FP.distance(pl.nodes[0], pl.nodes[1]);

                for (int i = 0; i < pl.nodes.Length; i++)
                {
                    Vector2 v = pl.nodes[i];

                    PointMass p = new PointMass(v.X, v.Y);

                    pointMasses.Add(p);

                    if (i != 0)
                        p.attatchTo(pointMasses[i - 1], len, stiff < .11f ? .9f : stiff, breakable ? len * 1.33f : 0f);
                }


                PopulateFamily();
            }

            foreach (PointMass p in pointMasses)
                p.interaction();

        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);

            foreach (PointMass p in this.pointMasses)
            {
                foreach (Link l in p.constraints)
                    Primitives2D.DrawLine(spritebatch, l.A.current, l.B.current, Color.Red);

            }
        }
    }

    public class TearCloth : Verlet
    {
        MultiQuad img;

        public Vector2 Squares;

        public TearCloth(Texture2D texture, Vector2 Size, Vector2 Squares, float x, float y, float stiffness = 1.0f, float tear = 0.0f)
            : base(x, y)
        {
            debugDraw = false;
            this.Squares = Squares;
            mask = Polygon.Square(2, 2);
            // s is the number of rows and g the number of columns; w and h are the cell size in
            // pixels.
            float s = Squares.Y;
            float g = Squares.X;
            //width height
            float w = Size.X / Squares.X;
            float h = Size.Y / Squares.Y;

            for (int i = 0; i < s; i++)
            {
                for (int j = 0; j < g; j++)
                {
                    // linking pointmasses together takes two indeces

                    PointMass pm = new PointMass(x + j * w, y + i * h);

                    // Every link uses the geometric mean of the cell sides; w 8 and h 2 give 4.
                    float l = (float)System.Math.Sqrt(w * h);

                    // attach the "current" one to the previous one
                    if (j != 0)
                        pm.attatchTo(pointMasses[pointMasses.Count - 1], l, stiffness, tear);

                    // attach the "current" one to the one above it in the previous row

                    if (i != 0)
                        pm.attatchTo(pointMasses[pointMasses.Count - (int)g], l, stiffness, tear);

                    // The top row is pinned at its starting positions.
                    if (i == 0)
                        pm.pin = pm.current;

                    pointMasses.Add(pm);
                }



            }

            // g - 1 by s - 1 cells give g by s vertices, one for each mass, which update copies
            // across by index.
            img = new MultiQuad(texture, Size.X, Size.Y, new Vector2(g - 1, s - 1));
            addGraphic(img);


        }




        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            foreach (PointMass p in this.pointMasses)
            {
                foreach (Link l in p.constraints)
                    Primitives2D.DrawLine(spritebatch, l.A.current, l.B.current, Color.Red);

            }
        }

        int spawned = 0;

        public override void update()
        {
            base.update();
            // Masses start interacting only after more than 10 updates.
            spawned++;

            for (int i = 0; i < pointMasses.Count; i++)
            {
                PointMass pm = pointMasses[i];
                // At most one mass is pushed per update: the first one touching an attack object
                // moves by twice that object's speed, and the loop then stops.
                var c = collide(CollideType.attack, pm.x, pm.y);
                Bullet b = c == null ? null : (Bullet)c;

                if (b != null)
                {
                    pointMasses[i].x += b.spd.X * 2;
                    pointMasses[i].y += b.spd.Y * 2;
                    break;
                }

            }

            img.FillVertices();
            for (int i = 0; i < pointMasses.Count; i++)
            {
                if (spawned > 10)
                {
                    pointMasses[i].interaction();

                }

                img.Points[i].X = pointMasses[i].x;
                img.Points[i].Y = pointMasses[i].y;



            }

            if (Input.pressed(Keys.H))
            {
                // Pressing H shoves a random mass 256 pixels along the diagonal, in a randomly
                // chosen direction.
                Vector2 m = new Vector2(1, 1) * 256 * FP.choose(-1, 1);
                int r = FP.rand((uint)pointMasses.Count - 1);
                pointMasses[r].x += m.X;
                pointMasses[r].y += m.Y;
            }
        }

    }

    public class ClothEntity : SuperEntity
    {
        Texture2D source;
        float _x, _y;

        Cloth c;

        /// <summary>
        /// Before the cloth exists these read the stored coordinates; afterwards they read the
        /// cloth's first mass. The setters forward to the cloth, so they need it to exist.
        /// </summary>
        float x { get { return c == null ? _x : c.pointMasses[0].x; } set { System.Console.WriteLine("WHAT THE FUCK"); c.MoveX(value); } }
        float y { get { return c == null ? _y : c.pointMasses[0].y; } set { c.MoveY(value); } }

        public override void moveTo(float x, float y)
        {
            c.MoveX(x); c.MoveY(y);
        }

        private bool pin = false;

        public ClothEntity(float x, float y)
            : base(x, y)
        {
            _x = x; _y = y;
        }

        public override void InputMeta(string[] line)
        {
            base.InputMeta(line);

            // "skin" names the texture path, "pin" pins the cloth's top row, and "layer" sets the
            // draw layer.
            switch (line[0].ToLower())
            {
                case "skin":
                    source = Game1.Request<Texture2D>(line[1]);
                    break;
                case "pin":
                    pin = true;
                    break;
                case "layer":
                    layer = int.Parse(line[1]);
                    break;
            }
        }

        bool init = false;

        public override void added()
        {
            base.added();

        }

        public override void update()
        {
            base.update();

            if (source == null)
            {
                // Falls back to a default texture when no skin was given.
                source = Game1.Request<Texture2D>("graphics/scene/cloth");
            }

            if (!init)
            {
                // Built once on the first update, sized to the level with a 16 by 16 grid and
                // stiffness 0.75. The zero dist lets Cloth derive the link lengths.
                c = new Cloth(source, new Vector2(levelWidth, levelHeight), new Vector2(16, 16), x, y, .75f, Vector2.Zero, pin);
                FP.world.add(c);

                init = true;
            }
        }
    }

    public class Cloth : Verlet
    {
        MultiQuad img;

        Vector2 Squares, Size;

        bool pin;

        /// <summary>
        /// When pinned, the whole top row moves and is re-pinned at value + j * w; value 100 and w
        /// 8 give 100, 108, 116 and so on. Otherwise only mass 0 moves. Reads are truncated to int.
        /// </summary>
        float x { get { return (int)(pointMasses[0].x); } set { if (!pin) pointMasses[0].x = value; else { float s = Squares.Y; float g = Squares.X; float w = Size.X / Squares.X; for (int i = 0; i < 1; i++) { for (int j = 0; j < g; j++) { pointMasses[j].x = value + j * w; pointMasses[j].pin = pointMasses[j].current; } } } } }
        /// <summary>
        /// When pinned, the first Squares.X masses, which form the top row, all take value as their
        /// y and are re-pinned there.
        /// </summary>
        float y { get { return (int)pointMasses[0].y; } set { if (!pin) pointMasses[0].y = value; else { float s = Squares.X; float h = Size.Y / Squares.Y; for (int i = 0; i < 1; i++) { for (int j = 0; j < s; j++) { pointMasses[j].y = value + i * h; pointMasses[j].pin = pointMasses[j].current; } } } } }


        public void MoveTo(float x, float y)
        {
            pointMasses[0].x = x;
            pointMasses[0].y = y;
        }

        public void MoveX(float x)
        {
            this.x = x;
        }

        public void MoveY(float y)
        {
            this.y = y;

        }

        public Cloth(Texture2D texture, Vector2 Size, Vector2 Squares, float x, float y, float stiffness = 1f, Vector2 dist = new Vector2(), bool pin = false)
            : base(x, y)
        {
            // The hitbox covers the full cloth size.
            setHitbox((int)Size.X, (int)Size.Y);
            debugDraw = false;
            layer = -1;

            this.Squares = Squares;
            this.Size = Size;
            float s = Squares.Y;
            float g = Squares.X;

            // Passed as the tear value of every link the constructor makes.
            float w = 0;
            //width height
            float a = Size.X / Squares.X;
            float h = Size.Y / Squares.Y;
            this.pin = pin;

            for (int i = 0; i < s; i++)
            {
                for (int j = 0; j < g; j++)
                {
                    // linking pointmasses together takes two indeces

                    PointMass pm = new PointMass(x + j * a, y + i * h);
                    pm.friction = .1f;

                    // attach the "current" one to the previous one
                    if (dist == Vector2.Zero)
                        dist = new Vector2((float)System.Math.Round(Size.X / Squares.X), (float)System.Math.Round(Size.Y / Squares.Y));

                    if (j != 0)
                        pm.attatchTo(pointMasses[pointMasses.Count - 1], dist.X, stiffness, w);
                    if (i != 0)
                        pm.attatchTo(pointMasses[pointMasses.Count - (int)g], dist.Y, stiffness, w);

                    if (pin)
                    {
                        if (i == 0)
                            pm.pin = pm.current;
                        // When pinned, each row from the third down also links to the mass two
                        // rows above, at twice the length and half the stiffness.
                        if (i > 1)
                            pm.attatchTo(pointMasses[pointMasses.Count - ((int)g * 2)], dist.Y * 2, stiffness / 2, 0);
                    }

                    pointMasses.Add(pm);
                }



            }
            img = new MultiQuad(texture, Size.X, Size.Y, new Vector2(g - 1, s - 1));

            addGraphic(img);
        }
        int spawned = 0;

        public override void update()
        {
            // Off-camera cloth skips its whole update, including the simulation.
            if (!onCamera())
                return;

            int i;
            // Simulation and the copying of positions into the quad run only on ticks; the vertex
            // rebuild below runs on every update.
            if (FP.world.TICK)
            {
                base.update();

                for (i = 0; i < img.Points.Length; i++)
                {
                    if (pin)
                    {
                        // Only even-indexed points within 2 pixels of the player are pushed, by
                        // three times the player's speed.
                        if (i % 2 == 0)
                            if (FP.distance(img.Points[i].X, img.Points[i].Y, Scene.player.x, Scene.player.y) < 2)
                            {
                                pointMasses[i].x += Scene.player.spd.X * 3;
                                pointMasses[i].y += Scene.player.spd.Y * 3;
                            }
                    }
                    img.Points[i].X = pointMasses[i].x;
                    img.Points[i].Y = pointMasses[i].y;

                }
            }

            img.FillVertices();

            spawned++;

            for (i = 0; i < pointMasses.Count; i++)
            {
                if (spawned > 10)
                {

                    pointMasses[i].interaction();
                }

            }

            if (Input.pressed(Keys.H))
            {
                // Pressing H shoves a random mass 32 pixels along the diagonal.
                Vector2 m = new Vector2(1, 1) * 32 * FP.choose(-1, 1);
                int r = FP.rand((uint)pointMasses.Count - 1);
                pointMasses[r].x += m.X;
                pointMasses[r].y += m.Y;
            }

            // Layer and quad depth are set again on every update.
            layer = -1;

            img.z = -100;
        }


    }


}
