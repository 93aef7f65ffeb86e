/*
 * Moves a point along a path of nodes whose segments are straight or quadratic Bezier curves. The
 * caller keeps index and t and passes them to Tween repeatedly. When t leaves 0..1, Tween steps
 * index by direction; open paths bounce at their ends unless OneShot is given, and closed paths
 * wrap. Curved segments are sampled at steps of the aspect value and joined by straight lines.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NowherePatrol.Engine
{
    public class PathLine
    {
        public Vector2[] nodes;
        /// <summary>
        /// Parallel to nodes: entry k describes the segment between nodes k-1 and k, and that
        /// segment uses entry k in both directions.
        /// </summary>
        public bool[] CurveList;
        public Vector2[] CurveVectorList;
        public float[] CurveAspectList;
        public bool closed;
        public int start;
        /// <summary>
        /// Tween treats 1 as forward and any other value as backward, and flips the sign at the
        /// ends of open paths.
        /// </summary>
        public int direction;
        public PathLine(List<Vector2> nodes, List<bool> CurveList, List<Vector2> CurveVectorList, List<float> CurveAspectList,bool closed, int start, int direction)
        {
            // ToArray copies, so later changes to the lists do not reach the path.
            this.nodes = nodes.ToArray();
            this.CurveList = CurveList.ToArray();
            this.CurveVectorList = CurveVectorList.ToArray();
            this.CurveAspectList = CurveAspectList.ToArray();
            this.closed = closed;
            this.start = start;
            this.direction = direction;
        }
        public PathLine(Vector2[] nodes, bool[] CurveList, Vector2[] CurveVectorList, float[] CurveAspectList, bool closed, int start, int direction)
        {
            this.nodes = nodes;
            this.CurveList = CurveList;
            this.CurveVectorList = CurveVectorList;
            this.CurveAspectList = CurveAspectList;
            this.closed = closed;
            this.start = start;
            this.direction = direction;
        }
        public static Vector2 Lerp(Vector2 v1, Vector2 v2, float amount)
        {
            Vector2 t = new Vector2();
            t.X = MathHelper.Lerp(v1.X, v2.X, amount);
            t.Y = MathHelper.Lerp(v1.Y, v2.Y, amount);
            return t;
        }
        /// <summary>
        /// Crazy Calulation for points on curves.
        /// </summary>
        public static Vector2 Bezier(Vector2 start, Vector2 middle, Vector2 end, float amount)
        {
            // Quadratic Bezier by nested interpolation: amount 0.5 over (0,0), (2,2), (4,0) gives
            // (1,1) and (3,1), then (2,1).
            Vector2 L1 = Lerp(start, middle, amount);
            Vector2 L2 = Lerp(middle, end, amount);
            return Lerp(L1, L2, amount);
        }
        /// <summary>
        /// Mod Equation.
        /// </summary>
        static int mod(int x, int m)
        {
            // Keeps the result in 0..m-1 for negative x too: mod(-1, 4) is 3, where -1 % 4 is -1.
            return (x % m + m) % m;
        }
        /// <summary>
        /// Returns the vector of the tween,Also manages how tweens tween, and manages backtracking.
        /// </summary>
        public static Vector2 Tween(ref PathLine Path, ref int index, ref float t,PathOption po=PathOption.None)
        {
            Vector2 result = Vector2.Zero;
            if (t > 1)
            {
                t = 0;
                index += Path.direction;
            }
            else if (t < 0)
            {
                t = 1;
                index -= Path.direction;
            }
            // On an open path, being at the last node going forward or at node 0 going backward
            // reverses direction, so the next segment leads back.
            if (!Path.closed&&(index + Path.direction == Path.nodes.Length || index + Path.direction == -1)&&po!=PathOption.OneShot)
                Path.direction *= -1;
            if (Path.closed) index = mod(index, Path.nodes.Length);
            int a = index;
            int b = mod(index + Path.direction, Path.nodes.Length);
            int dr = Path.direction == 1 ? b : a;// Handles "Backtracking",and curve direction.
            if (Path.CurveList[dr])
            {
                float x = Path.CurveAspectList[dr];
                // Snaps t down to a multiple of the aspect: with aspect 0.25 and t 0.6, tx is 0.5,
                // samples are taken at 0.5 and 0.75, and the point lies 0.4 of the way between
                // them.
                float tx = (float)Math.Floor(t / x) * x;
                Vector2 r = Bezier(Path.nodes[a], Path.CurveVectorList[dr], Path.nodes[b], tx);
                Vector2 r2 = Bezier(Path.nodes[a], Path.CurveVectorList[dr], Path.nodes[b], FP.clamp(tx+x,0,1));
                result=Lerp(r, r2, FP.clamp((t%x)/x,0,1));
            }
            else
            {
                result = Lerp(Path.nodes[a], Path.nodes[b], FP.clamp(t,0,1));
            }
            return result;
        }
    }
}
