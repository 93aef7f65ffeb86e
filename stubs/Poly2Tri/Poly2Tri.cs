// Local stand-in for the Poly2Tri triangulation library: only the members the game calls, and
// ear clipping of one simple polygon (no holes, no crossing edges) in place of its Delaunay sweep.
// Either winding is accepted; triangles come out counter-clockwise (x right, y up), using the
// given points themselves, so their coordinates are exactly the input ones.
using System.Collections.Generic;

namespace Poly2Tri
{
    public class PolygonPoint
    {
        public double X, Y;

        public PolygonPoint(double x, double y) { X = x; Y = y; }

        public float Xf { get { return (float)X; } }
        public float Yf { get { return (float)Y; } }
    }

    public class DelaunayTriangle
    {
        public PolygonPoint[] Points;

        public DelaunayTriangle(PolygonPoint a, PolygonPoint b, PolygonPoint c) { Points = new[] { a, b, c }; }
    }

    public class Polygon
    {
        public IList<PolygonPoint> Points;
        public List<DelaunayTriangle> Triangles = new List<DelaunayTriangle>();

        public Polygon(IList<PolygonPoint> points) { Points = points; }
    }

    public static class P2T
    {
        private static double cross(PolygonPoint a, PolygonPoint b, PolygonPoint c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>Fills p.Triangles (replacing what was there) with n - 2 triangles of the outline.</summary>
        public static void Triangulate(Polygon p)
        {
            p.Triangles.Clear();
            // Repeated neighbours (and a closing point equal to the first) are dropped.
            List<PolygonPoint> v = new List<PolygonPoint>();
            foreach (PolygonPoint q in p.Points)
                if (v.Count == 0 || q.X != v[v.Count - 1].X || q.Y != v[v.Count - 1].Y) v.Add(q);
            while (v.Count > 1 && v[0].X == v[v.Count - 1].X && v[0].Y == v[v.Count - 1].Y) v.RemoveAt(v.Count - 1);

            double area = 0;
            for (int i = 0; i < v.Count; i++)
                area += v[i].X * v[(i + 1) % v.Count].Y - v[(i + 1) % v.Count].X * v[i].Y;
            if (area < 0) v.Reverse();

            while (v.Count >= 3)
            {
                int n = v.Count, ear = -1;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    PolygonPoint a = v[(i + n - 1) % n], b = v[i], c = v[(i + 1) % n];
                    if (cross(a, b, c) <= 0) continue;
                    bool empty = true;
                    foreach (PolygonPoint q in v)
                    {
                        if (q == a || q == b || q == c || (q.X == a.X && q.Y == a.Y) || (q.X == b.X && q.Y == b.Y) || (q.X == c.X && q.Y == c.Y)) continue;
                        if (cross(a, b, q) >= 0 && cross(b, c, q) >= 0 && cross(c, a, q) >= 0) { empty = false; break; }
                    }
                    if (empty) ear = i;
                }
                // No convex empty corner left (only collinear or degenerate ones): drop a straight
                // corner, or clip anyway so the loop ends.
                if (ear < 0)
                {
                    int straight = -1;
                    for (int i = 0; i < n && straight < 0; i++)
                        if (cross(v[(i + n - 1) % n], v[i], v[(i + 1) % n]) == 0) straight = i;
                    if (straight >= 0) { v.RemoveAt(straight); continue; }
                    ear = 0;
                }
                p.Triangles.Add(new DelaunayTriangle(v[(ear + n - 1) % n], v[ear], v[(ear + 1) % n]));
                v.RemoveAt(ear);
            }
        }
    }
}
