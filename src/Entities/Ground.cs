/*
 * Turns a point outline into a filled shape by triangulating it with Poly2Tri, and keeps optional
 * per-vertex depth when the input points are Vector3. Constructors set the collision mask, type
 * and layer. Rendering computes a bounding hitBox on the first draw, then draws the triangles
 * through a PrimitiveBatch. It ends the world's sprite batch around that draw and starts it again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NowherePatrol;
using NowherePatrol.Entities;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Poly2Tri;

namespace NowherePatrol.Entities
{
    public class Ground : Entity
    {
        public PrimitiveBatch pb;
        public Poly2Tri.Polygon filledPoly;
        /// <summary>
        /// Maps each local 2D vertex to its depth, taken from Vector3 input. Render looks up
        /// triangle points here by exact float equality, and a point with no entry gets 0.
        /// </summary>
        public Dictionary<Vector2, float> Z = new Dictionary<Vector2, float>();
        public float z = 0;
        public Primitive image;
        public Color? color = null;
        public RasterizerState state = RasterizerState.CullNone;
        /// <summary>
        /// The untriangulated outline, kept so setBox can measure bounds.
        /// </summary>
        Vector2[] OriginalShape;
        public void Extrude()
        {
        }
        /// <summary>
        /// Stays null until the first render calls setBox, so onScreen must not be read before
        /// that.
        /// </summary>
        Rectangle? hitBox = null;
        bool onScreen
        {
            get
            {
                // Measures the distance from the hitbox centre, shifted by the camera loop offset,
                // to the camera position minus half the screen. It then compares that distance
                // with the screen-area square root plus a 32 margin.
                return FP.distance(hitBox.Value.Center.X + CameraLock.loopOffset.X, hitBox.Value.Center.Y + CameraLock.loopOffset.Y, 
                    Game1.cam.Pos.X - Game1.WIDTH/2, Game1.cam.Pos.Y - Game1.HEIGHT/2) < Math.Sqrt(Game1.WIDTH * Game1.HEIGHT) + 32;
            }
        }
        public Ground(Vector2 pos, Vector3[] points) : base(pos.X,pos.Y)
        {
            
            debugDraw = false;
            vector3Polygon(points);
            type = CollideType.none;
        }
        /// <summary>
        /// The chained polygon constructor has already set level|ground. "Jump Through" replaces
        /// that type and raises layer from -2 to 3, and any other string keeps the default.
        /// </summary>
        public Ground(Vector2 pos, Vector2[] points, string type):this(pos,points)
        {
            switch (type)
            {
                case "Ground":
                    this.type = CollideType.level | CollideType.ground;
                    break;
                case "Jump Through":
                    this.type = CollideType.jumpthrough;
                    layer = 3;
                    break;

            }
        }
        public Ground(Vector2 pos, Vector2[] points) : this(pos,new NowherePatrol.Engine.masks.Polygon(points)) { }
        public Ground(Vector2 pos, NowherePatrol.Engine.masks.Polygon polygon) :base(pos.X,pos.Y)
        {
            layer = -2;
            debugDraw = false;
            OriginalShape = polygon.points;
            vector2Polygon(polygon.points);
            mask = polygon;
            // This check sees the default none here, so polygon-built ground defaults to solid
            // level ground.
            if (type == CollideType.none) type = CollideType.level | CollideType.ground;
        }
        void vector3Polygon(Vector3[] poly)
        {
            Vector2[] vector2points = new Vector2[poly.Length];
            for (int i = 0; i < poly.Length; i++)
            {
                Vector3 vector = poly[i];
                vector2points[i] = new Vector2(poly[i].X, poly[i].Y);
                // When the outline repeats a 2D point, the first Z seen wins and later ones are
                // ignored.
                if(!Z.ContainsKey(vector2points[i]))
                   Z.Add(vector2points[i], poly[i].Z);
            }
            OriginalShape = vector2points;
            vector2Polygon(vector2points);
        }
        void vector2Polygon(Vector2[] poly)
        {
            Poly2Tri.Polygon p;
            PolygonPoint[] polypoints = new PolygonPoint[poly.Length];
            for (int i = 0; i < poly.Length; i++)
            {
                polypoints[i] = new PolygonPoint(poly[i].X, poly[i].Y);
            }
            p = new Poly2Tri.Polygon(polypoints);
            P2T.Triangulate(p);
            filledPoly = p;
        }        
        /// <summary>
        /// Builds an integer bounding box from OriginalShape. Example: points (10,5),(40,25) give
        /// width 30 and height 20. Because both minima are positive, they are clamped to 0, so the
        /// box corner sits at (x, y). OriginalShape must hold at least one point.
        /// </summary>
        public void setBox()
        {
            float minx = OriginalShape[0].X;
            float maxx = OriginalShape[0].X;
            float miny = OriginalShape[0].Y;
            float maxy = OriginalShape[0].Y;
            foreach (Vector2 vector in OriginalShape)
            {
                minx = Math.Min(minx, vector.X);
                maxx = Math.Max(maxx, vector.X);
                miny = Math.Min(miny, vector.Y);
                maxy = Math.Max(maxy, vector.Y);
            }
            int ww = (int)Math.Abs(maxx - minx);
            int hh = (int)Math.Abs(maxy - miny);
            if (minx > 0) minx = 0;
            if (miny > 0) miny = 0;
            float ex = x;
            float why = y;
            hitBox = new Rectangle((int)(ex + minx), (int)(why + miny), ww, hh);
        }
        public override void render(SpriteBatch spritebatch)
        {
            if (!hitBox.HasValue)
            {
                setBox();
            }
            if (pb == null) pb = new PrimitiveBatch(spritebatch.GraphicsDevice);
            // The hitbox and batch are still prepared when terrain rendering is off, and only the
            // drawing is skipped.
            if (!Global.RenderTERRAIN) return;
            // The sprite batch is ended before drawing primitives so the two batches are never
            // open at once. It is restarted at the end only if it is not running.
            if (FP.world.began) FP.world.endbatch();
            Game1.gd.DepthStencilState = DepthStencilState.Default;
            // The default CullNone draws triangles of either winding, which matters because the
            // triangulation order is not controlled here.
            Game1.gd.RasterizerState = state;
            pb.Begin(PrimitiveType.TriangleList, Game1.cam, Game1.Projection);
            int k = 0;
            foreach (DelaunayTriangle d in filledPoly.Triangles)
            {
                Color c = new Color(23, 28, 38);
                if (color.HasValue) c = color.Value;
                for (int i = 0; i < 3; i++)
                {
                    bool b = false;
                    // For jump-through ground, the first triangle has vertices 0 and 2 at half
                    // alpha (127) and the second triangle has vertex 0 at half alpha. Every other
                    // vertex, and every vertex of other types, stays opaque (255).
                    if (type == CollideType.jumpthrough)
                    {
                        if (k == 0)
                        {
                            switch (i)
                            {
                                case 0:
                                case 2:
                                    b = false;
                                    break;
                                default:
                                    b = true;
                                    break;
                            }
                        }
                        else if (k == 1)
                        {
                            switch (i)
                            {
                                case 0:
                                    b = false;
                                    break;
                                default:
                                    b = true;
                                    break;
                            }
                        }
                        else b = true;
                    }
                    else b = true;
                    if (!b) c.A = 127;
                    else c.A = 255;

                    Vector2 V = new Vector2(d.Points[i].Xf, d.Points[i].Yf);
                    Vector2 v = V;
                    // The vertex is placed at its local position plus the entity position. Its
                    // depth is the base z plus its Z entry, where a missing entry or an empty map
                    // gives 0.
                    pb.AddVertex(V + new Vector2(x, y), c,z+(Z.Count==0?0:(Z.ContainsKey(v) ? Z[v] : 0)));
                }
                k++;
            }
            pb.End();
            if (!FP.world.began) FP.world.beginBatch(null, null, null);

        }

        /// <summary>
        /// Parses space-separated "x,y" integer pairs; for example, "0,0 10,0 10,5" gives three
        /// points. Convert.ToInt32 throws on decimals or empty parts, so a double space or an empty
        /// string makes the parse fail.
        /// </summary>
        public static Vector2[] fromString(string polyString)
        {
            string[] polycollection = polyString.Split(' ');
            var vectors = new List<Vector2>();

            for (int i = 0; i < polycollection.Length; i++)
            {
                string[] m = polycollection[i].Split(',');
                vectors.Add(new Vector2(Convert.ToInt32(m[0]), Convert.ToInt32(m[1])));
            }
            return vectors.ToArray();
        }

    }
}
