/*
 * Implements a polygon hitbox that uses the separating axis test. Each edge gives a unit normal,
 * parallel and opposite normals are pruned, and a collision projects both shapes onto those axes
 * and reports a hit only if every pair of intervals overlaps. The constructor registers per-type
 * collision handlers, builds the axes and computes bounds. rotate turns the points and the axes
 * together around origin, and update turns the projected extents into a rounded bounding box that
 * goes to the containing list or to the parent entity. Projections are written into two static
 * Projection objects shared by all polygons, so each result must be read before the next project
 * call.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.math;



namespace NowherePatrol.Engine.masks
{
    /// <summary>
    /// Hitbox consisting of connected lines, can be any shape. For boundary checking, cannot be solid (use Grid instead).
    /// </summary>
    public class Polygon : Hitbox
    {
        
        /// <summary>
        /// Pivot that rotate turns the points around; it does not move the shape's position.
        /// </summary>
        public Vector2 origin;

        /// <summary>
        /// Accumulated rotation in degrees, changed only through rotate.
        /// </summary>
        private float _angle;
        private Vector2[] _points;
        /// <summary>
        /// Unit edge normals used as separating axes, with parallel and opposite duplicates
        /// removed. updateAxes rebuilds them, and rotate turns them along with the points.
        /// </summary>
        private List<Vector2> _axes;
        
        private Entity _fakeEntity;
        private Hitbox _fakeTileHitbox;
        /**
         * Constructor.
         * @param	points		An array of points describing the shape.
         */
        public Polygon(Vector2[] points)
            : this(points, new Vector2())
        {
        }

        /// <summary>
        /// Bounding box in the parent's local space, written by update from the rounded projected
        /// extents plus the mask offset.
        /// </summary>
        public int minX = 0;
        public int minY = 0;
        public int maxX = 0;
        public int maxY = 0;
        /// <summary>
        /// Holds the last edge-crossing x computed by the inside test in collideCircle.
        /// </summary>
        public float currentdist = 0f;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="points">An array of points describing the shape.</param>
        /// <param name="origin">Origin around which all points revolve (for rotation).</param>
        public Polygon(Vector2[] points, Vector2 origin)
            : base()
        {
            // Fewer than three points cannot enclose an area. The array is kept by reference, so
            // later changes the caller makes to it alter the shape without rebuilding the axes.
            if (points.Length < 3) throw new Exception("The polygon needs at least 3 sides.");

            _points = points;

            _fakeEntity = new Entity();
            _fakeTileHitbox = new Hitbox();


            // Handlers keyed by the other mask's type; each one casts the mask to that type before
            // dispatching.
            _check[typeof(Mask)] = (Mask mask) => collideMask(mask);
            _check[typeof(Hitbox)] = (Mask mask) => collideHitbox((Hitbox)mask);
            _check[typeof(Polygon)] = (Mask mask) => collidePolygon((Polygon)mask);
            _check[typeof(Circle)] = (Mask mask) => collideCircle((Circle)mask);

            this.origin = origin;
            _angle = 0;

            // Must run after the points and origin are stored, because it builds the axes from
            // _points and then calls update, which projects them.
            updateAxes();
        }

        #region Custom Constructors

        /// <summary>
        /// Generates a rectangular Polygon.
        /// </summary>
        /// <param name="width">Width of the square.</param>
        /// <param name="height">Height of the square.</param>
        /// <returns></returns>
        public static Polygon Square(float width, float height)
        {
            return Square(width, height, 0f, 0f);
        }

        /// <summary>
        /// Generates a rectangular Polygon.
        /// </summary>
        /// <param name="width">Width of the square.</param>
        /// <param name="height">Height of the square.</param>
        /// <param name="x">X offset.</param>
        /// <param name="y">Y offset.</param>
        /// <returns></returns>
        public static Polygon Square(float width, float height, float x = 0, float y = 0)
        {
            // Corners go top-left, top-right, bottom-right, bottom-left in screen coordinates.
            // After duplicates are pruned this leaves the two axes (-1,0) and (0,-1).
            return new Polygon(FP.array<Vector2>(new Vector2[]{
                new Vector2(x, y),
                new Vector2(x + width, y),
                new Vector2(x + width, y + height),
                new Vector2(x, y + height)
            }));
        }

        /// <summary>
        /// Generates a rectangular Polygon.
        /// </summary>
        /// <param name="width">Width of the square.</param>
        /// <param name="height">Height of the square.</param>
        /// <param name="x">X offset.</param>
        /// <param name="y">Y offset.</param>
        /// <param name="origin">Origin around which all points revolve (for rotation).</param>
        /// <returns></returns>
        public static Polygon Square(float width, float height, float x = 0, float y = 0, Vector2 origin = new Vector2())
        {
            // Same corners as the overload above, with origin kept as the pivot for later
            // rotation.
            return new Polygon(FP.array<Vector2>(new Vector2[]{
                new Vector2(x, y),
                new Vector2(x + width, y),
                new Vector2(x + width, y + height),
                new Vector2(x, y + height)
            }), origin);
        }

        #endregion Custom Constructors

        /// <summary>
        /// Separating axis test against a generic mask. It tries the vertical world axis, then the
        /// horizontal one, then each of this polygon's axes, and any axis with disjoint intervals
        /// proves there is no contact. The offset is this mask's world position minus the other
        /// parent's position. Shifting this polygon's interval by the offset's dot product with an
        /// axis gives the same result as projecting the moved shape, so the points never need
        /// translating.
        /// </summary>
        public override bool collideMask(Mask other)
        {
            float projectDistX = parent.x + _x - other.parent.x;
            float projectDistY = parent.y + _y - other.parent.y;


            // On the vertical axis only the Y offset matters, since dot((dx,dy),(0,1)) is dy; the
            // horizontal stage uses dx in the same way.
            project(vertical, firstProj);
            other.project(vertical, secondProj);

            firstProj.min += projectDistY;
            firstProj.max += projectDistY;


            if (!firstProj.overlaps(secondProj))
            {
                return false;
            }

            project(horizontal, firstProj);
            other.project(horizontal, secondProj);

            firstProj.min += projectDistX;
            firstProj.max += projectDistX;

            if (!firstProj.overlaps(secondProj))
            {
                return false;
            }


            float distance;

            foreach (Vector2 currentAxis in _axes)
            {
                project(currentAxis, firstProj);
                other.project(currentAxis, secondProj);

                // For example, an offset of (5,-2) on the axis (0,-1) shifts this polygon's
                // interval by 2.
                distance = (projectDistX) * currentAxis.X + (projectDistY) * currentAxis.Y;
                firstProj.min += distance;
                firstProj.max += distance;

                if (!firstProj.overlaps(secondProj))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same three-stage test as collideMask, with the hitbox supplying its own projections. The
        /// world axes cover the sides of an axis-aligned box, so the box needs no axes of its own
        /// here.
        /// </summary>
        public override bool collideHitbox(Hitbox hitbox)
        {
            float projectDistX = parent.x + _x - hitbox.parent.x;
            float projectDistY = parent.y + _y - hitbox.parent.y;


            project(vertical, firstProj);
            hitbox.project(vertical, secondProj);

            firstProj.min += projectDistY;
            firstProj.max += projectDistY;


            if (!firstProj.overlaps(secondProj))
            {
                return false;
            }

            project(horizontal, firstProj);
            hitbox.project(horizontal, secondProj);

            firstProj.min += projectDistX;
            firstProj.max += projectDistX;

            if (!firstProj.overlaps(secondProj))
            {
                return false;
            }


            float distance;

            foreach (Vector2 currentAxis in _axes)
            {
                project(currentAxis, firstProj);
                hitbox.project(currentAxis, secondProj);

                distance = (projectDistX) * currentAxis.X + (projectDistY) * currentAxis.Y;
                firstProj.min += distance;
                firstProj.max += distance;

                if (!firstProj.overlaps(secondProj))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports a hit when the circle centre lies inside the polygon, or when any edge comes
        /// within the radius of the centre. The second pass is needed because the first cannot
        /// catch a centre that is outside the shape while the circle still overlaps an edge.
        /// </summary>
        private bool collideCircle(Circle circle)
        {
            int i, j, c = 0;

            Vector2 currentPoint;
            Vector2 prevPoint;

            int numPoints = _points.Length;

            float projectDistX = parent.x + _x;
            float projectDistY = parent.y + _y;
            // Even-odd ray cast: counts the edges that straddle the centre's horizontal line and
            // cross it to the right of the centre. j trails i, so the edge from the last point
            // back to the first is included.
            for (i = 0, j = numPoints - 1; i < numPoints; j = i++)
            {
                currentPoint = _points[i];
                prevPoint = _points[j];

                // The x, in world coordinates, where edge j to i meets the horizontal line through
                // the centre. For a horizontal edge this divides by zero, but the straddle test
                // below is then false, so the value is ignored.
                float distancepolycurent = (((prevPoint.X - currentPoint.X) * (circle._y + circle.parent.y - currentPoint.Y - projectDistY)) / ((prevPoint.Y - currentPoint.Y))) + currentPoint.X + projectDistX;

                currentdist = distancepolycurent;
                if ((((currentPoint.Y + projectDistY) > (circle._y + circle.parent.y)) != ((prevPoint.Y + projectDistY) > (circle._y + circle.parent.y)))
                    && ((circle._x + circle.parent.x) < distancepolycurent))
                {
                    c++;
                }
            }

            // An odd crossing count means the centre is inside; for example, a centre inside a
            // square crosses exactly one edge to its right.
            if ((c & 1) > 0) return true;

            // Test all points of circle are not intersecting with poly

            float distanceShape;
            float dot;
            float numerator;
            float denominator;
            Vector2 closestPointOfShape;
            float radiusSquared = circle.radius * circle.radius;
            float circleX = circle._x + circle.parent.x;
            float circleY = circle._y + circle.parent.y;


            for (i = 0, j = numPoints - 1; i < numPoints; j = i++)
            {
                currentPoint = _points[i];
                prevPoint = _points[j];
                // Squared edge length. Dividing the dot product by it gives the position along the
                // edge without a square root.
                denominator = (currentPoint.X - prevPoint.X) * (currentPoint.X - prevPoint.X)
                            + (currentPoint.Y - prevPoint.Y) * (currentPoint.Y - prevPoint.Y);

                //DotProduct:

                numerator = (
                (circleX - currentPoint.X - projectDistX) * (prevPoint.X - currentPoint.X) +
                (circleY - currentPoint.Y - projectDistY) * (prevPoint.Y - currentPoint.Y)
                );

                // Parameter t runs from currentPoint (0) to prevPoint (1), and values outside 0..1
                // are clamped to the nearer endpoint. For example, edge (0,0) to (10,0) with
                // centre (4,3) gives numerator 40, denominator 100 and t 0.4, so the closest point
                // is (4,0) and the squared distance is 9; a radius of 3 touches.
                dot = numerator / denominator;

                //2Dconstructor : closestPoint = b + normalizedDot * (c - b) = b + normalizedDot * E   
                if (dot < 0)
                {
                    closestPointOfShape.X = currentPoint.X;
                    closestPointOfShape.Y = currentPoint.Y;

                }
                else if (dot > 1)
                {
                    closestPointOfShape.X = prevPoint.X;
                    closestPointOfShape.Y = prevPoint.Y;
                }
                else
                {
                    closestPointOfShape.X = currentPoint.X + (dot) * (prevPoint.X - currentPoint.X);
                    closestPointOfShape.Y = currentPoint.Y + (dot) * (prevPoint.Y - currentPoint.Y);
                }




                // The closest point was found in local coordinates; moving it to world space makes
                // it comparable with the circle centre.
                closestPointOfShape.X += projectDistX;
                closestPointOfShape.Y += projectDistY;


                distanceShape = (circleX - closestPointOfShape.X) * (circleX - closestPointOfShape.X)
                    + (circleY - closestPointOfShape.Y) * (circleY - closestPointOfShape.Y);

                // Squared distances are compared, so touching exactly at the radius counts as a
                // hit.
                if (distanceShape <= radiusSquared) return true;

                j = i;
            }

            return false;
        }


        /// <summary>
        /// Separating axis test that uses both polygons' axes and no extra world axes. The offset
        /// subtracts both masks' full positions, parent plus mask offset, and the method returns
        /// true only if every interval pair overlaps.
        /// </summary>
        private bool collidePolygon(Polygon other)
        {
            float distance;

            float projectDistX = parent.x + _x - other.parent.x - other._x;
            float projectDistY = parent.y + _y - other.parent.y - other._y;

            Vector2 axis;

            foreach (Vector2 currentAxis in _axes)
            {
                axis = currentAxis;

                project(axis, firstProj);
                other.project(axis, secondProj);

                distance = (projectDistX) * axis.X + (projectDistY) * axis.Y;
                firstProj.min += distance;
                firstProj.max += distance;

                if (!firstProj.overlaps(secondProj))
                {
                    return false;
                }
            }

            foreach (Vector2 currentAxis in other._axes)
            {
                axis = currentAxis;

                project(axis, firstProj);
                other.project(axis, secondProj);

                distance = (projectDistX) * axis.X + (projectDistY) * axis.Y;
                firstProj.min += distance;
                firstProj.max += distance;

                if (!firstProj.overlaps(secondProj))
                {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Writes the smallest and largest dot products of the points with axis into projection.
        /// The values are in local coordinates without the parent or mask offset, and callers add
        /// those themselves.
        /// </summary>
        public override void project(Vector2 axis, Projection projection)
        {
            Vector2 lastP = _points[0];
            float dotProduct = Vector2.Dot(axis, lastP);
            float max = dotProduct;
            float min = dotProduct;


            // Les points projetés qui donnent les extrèmes de min et max
            // sont des sommets du polygone

            for (int i = 1; i < _points.Length; i++)
            {
                lastP = _points[i];
                float currentProjection = Vector2.Dot(axis, lastP);

                // min and max start out equal, so one point can never pass both of them, and
                // else-if is enough.
                if (currentProjection < min)
                {
                    min = currentProjection;

                }
                else if (currentProjection > max)
                {
                    max = currentProjection;
                }
            }
            //projection --> firstProj or secondProj (predefined projection) to limit calculation on heap
            projection.min = min;
            projection.max = max;
        }

        #region Getters and Setters

        /// <summary>
        /// Setting the angle rotates by the difference from the current angle in degrees; for
        /// example, going from 30 to 45 rotates by 15. Bounds are recomputed only when the mask is
        /// attached to a list or a parent.
        /// </summary>
        public float angle
        {
            get
            {
                return _angle;
            }
            set
            {
                if (value != _angle)
                {
                    rotate(value - _angle);
                    if (list != null || parent != null) update();
                }
            }
        }

        /// <summary>
        /// Assigning a different array rebuilds the axes and bounds only when the mask is attached.
        /// Assigning the same array reference does nothing, even if its contents have changed.
        /// </summary>
        public Vector2[] points
        {
            get
            {
                return _points;
            }
            set
            {
                if (_points != value)
                {
                    _points = value;

                    if (list != null || parent != null) updateAxes();
                }
            }
        }

        #endregion Getters and Setters

        #region Update

        /// <summary>
        /// Updates bounding box and parent values (based on origin and shape).
        /// </summary>
        public override void update()
        {
            // Projects onto the world axes to find the rounded bounding box. For example, corners
            // (0,0) to (10,5) with _x 3 and _y 0 give px 0, width 10, minX 3 and maxX 13, and set
            // the parent origin to (-3,0).
            project(horizontal, firstProj);
            int px = (int)Math.Round(firstProj.min);
            _width = (int)Math.Round(firstProj.max - firstProj.min);

            project(vertical, secondProj);
            int py = (int)Math.Round(secondProj.min);
            _height = (int)Math.Round(secondProj.max - secondProj.min);
            minX = _x + px;
            minY = _y + py;
            maxX = (int)Math.Round(minX + (double)_width);
            maxY = (int)Math.Round(minY + (double)_height);
            // A mask inside a list leaves the sizing to the list's update instead of writing the
            // parent's size directly.
            if (list != null)
            {
                // Mask is within complex Hitbox
                list.update();
            }
            else if (parent != null)
            {
                // The parent origin is set to the negated offset of the box's top-left corner from
                // the mask position.
                parent.originX = -_x - px;
                parent.originY = -_y - py;
                parent.width = _width;
                parent.height = _height;
            }
        }

        /// <summary>
        /// Draws each edge at the parent's position without the mask offset, and the modulo index
        /// closes the shape. The line width is 2/(Zoom+1), which is 1 at zoom 1 and 0.5 at zoom 3.
        /// </summary>
        public override void render(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < points.Length; i++)
            {

                Vector2 a = points[i] + new Vector2(parent.x, parent.y);
                Vector2 b = points[(i + 1) % points.Length] + new Vector2(parent.x, parent.y);
                Primitives2D.DrawLine(spriteBatch, a, b, Color.CornflowerBlue, 1f/((Game1.cam.Zoom + 1f)/2f));
            }
            
        }
        /// <summary>
        /// Same drawing as above, but at an explicit position instead of the parent's.
        /// </summary>
        public void render(SpriteBatch spriteBatch,float x, float y)
        {
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 a = points[i] + new Vector2(x, y);
                Vector2 b = points[(i + 1) % points.Length] + new Vector2(x, y);
                Primitives2D.DrawLine(spriteBatch, a, b, Color.CornflowerBlue, 1f / ((Game1.cam.Zoom + 1f) / 2f));
            }

        }

        #endregion Update

        #region createPolygon

        /// <summary>
        /// Generates points for a regular polygon shape.
        /// </summary>
        /// <param name="sides">Amount of sides the polygon should have.</param>
        /// <param name="radius">Radius.</param>
        /// <param name="angle">Angle to start at in degrees.</param>
        /// <returns>An array of points describing the shape.</returns>
        public static Polygon createPolygon(int sides = 3, float radius = 100f, float angle = 0)
        {
            if (sides < 3) throw new Exception("The polygon needs at least 3 sides.");

            // Vertices are spaced evenly, starting at angle π (the leftmost point), and shifted by
            // radius so the shape's box starts at (0,0). For example, 4 sides with radius 100 give
            // (0,100), (100,0), (200,100) and (100,200).
            float step = (float)(2 * Math.PI) / sides;
            List<Vector2> points = new List<Vector2>();
            for (int i = 0; i < sides; i++)
            {
                float a = (float)Math.PI + i * step;
                points.Add(new Vector2((float)Math.Cos(a) * radius + radius, (float)Math.Sin(a) * radius + radius));
            }

            Polygon poly = new Polygon(points.ToArray());
            // The centre becomes the pivot so rotate spins the shape in place. update runs again
            // because rotation can change the bounding box.
            poly.origin.X = radius;
            poly.origin.Y = radius;
            poly.rotate(angle);
            poly.update();

            return poly;
        }

        #endregion createPolygon

        /// <summary>
        /// Reads the list as x,y pairs. An odd count makes the second read go past the end and
        /// throw, and the constructor rejects fewer than three pairs.
        /// </summary>
        public static Polygon createFromArray(List<float> points)
        {
            List<Vector2> ps = new List<Vector2>();

            for (int i = 0; i < points.Count; )
            {
                // Arguments are evaluated left to right, so the first increment reads x and the
                // second reads y.
                ps.Add(new Vector2(points[i++], points[i++]));
            }
            return new Polygon(ps.ToArray());
        }

        #region Axis

        /**
         * Rotates the polygon shape.
         * @param	angleDelta	The angle in degrees to rotate.
         */
        public void rotate(float angleDelta)
        {
            // Degrees are converted to radians and negated, so with screen y pointing down a
            // positive delta turns the shape counterclockwise on screen. Each point is rotated by
            // converting it to an angle and distance around origin.
            _angle += angleDelta;
            angleDelta *= (float)(Math.PI / 180) * (-1);   //sinus should be negatif
            for (int i = 0; i < _points.Length; i++)
            {
                Vector2 p = _points[i];
                float posX = p.X - origin.X;
                float posY = p.Y - origin.Y;
                float a = (float)Math.Atan2(posY, posX);
                float length = (float)Math.Sqrt(posX * posX + posY * posY);
                p.X = (float)Math.Cos(a + angleDelta) * length + origin.X;
                p.Y = (float)Math.Sin(a + angleDelta) * length + origin.Y;
                _points[i] = p;
            }

            // Axes are turned by the same delta and rebuilt from cosine and sine, which keeps them
            // at unit length. Rotation keeps parallel axes parallel, so no new pruning is needed,
            // but the bounds are not recomputed here.
            for (int i = 0; i < _axes.Count; i++)
            {
                Vector2 a = _axes[i];
                float currentAngle = (float)Math.Atan2(a.Y, a.X);
                Vector2 b = a;
                b.X = (float)Math.Cos(currentAngle + angleDelta);
                b.Y = (float)Math.Sin(currentAngle + angleDelta);
                _axes[i] = b;
            }
        }

        /// <summary>
        /// Generates the axis for the polygon, based on slope.
        /// </summary>
        private void generateAxes()
        {
            // Builds one axis per edge from point j to point i, with j trailing i so the first
            // edge starts at the last point. The edge (x,y) becomes (y,-x) and is then normalized;
            // for example, edge (10,0) gives (0,-1).
            _axes = new List<Vector2>();
            Vector2 v;
            int len = _points.Length;
            int i = 0;
            int j = len - 1;
            float temp;
            for (; i < len; )
            {
                v = new Vector2();
                v.X = _points[i].X - _points[j].X;
                v.Y = _points[i].Y - _points[j].Y;
                temp = v.Y;
                v.Y = -v.X;  //normal
                v.X = temp;
                v.Normalize();
                _axes.Add(v);
                j = i;
                i++;
            }
        }

        /// <summary>
        /// Removes duplicate (parallel) axes to reduce number of checks needed when checking collisions.
        /// </summary>
        private void removeDuplicateAxes()
        {
            // i walks down from the last axis and j walks below it. Axis i is removed when it
            // matches axis j, or its opposite, within EPSILON, since an opposite normal gives the
            // same interval test. For a rectangle's axes (-1,0), (0,-1), (1,0) and (0,1), first
            // (0,1) is removed against (0,-1), then (1,0) against (-1,0), leaving two.
            int i = _axes.Count - 1;
            int j = i - 1;
            while (i > 0)
            {
                if ((Math.Abs(_axes[i].X - _axes[j].X) < EPSILON && Math.Abs(_axes[i].Y - _axes[j].Y) < EPSILON)
                 || (Math.Abs(_axes[j].X + _axes[i].X) < EPSILON && Math.Abs(_axes[i].Y + _axes[j].Y) < EPSILON))
                {
                    _axes.RemoveRange(i, 1);
                    i--;
                }
                j--;
                if (j < 0)
                {
                    i--;
                    j = i - 1;
                }
            }
        }

        /// <summary>
        /// Generates the axes and removes duplicates. No need to call it unless you change the points array! :)
        /// </summary>
        private void updateAxes()
        {
            // Order matters here: pruning needs the full axis list, and update projects the
            // current points.
            generateAxes();
            removeDuplicateAxes();
            update();
        }

        #endregion Axis

        /// <summary>
        /// This threshold is well below the float spacing near 1, so components of about unit size
        /// must match exactly to be pruned.
        /// </summary>
        private static double EPSILON = 0.000000001;

        /// <summary>
        /// Scratch intervals shared by every Polygon and filled by project; a value stays valid
        /// only until the next project call on any polygon.
        /// </summary>
        private static Projection firstProj = new Projection(), secondProj = new Projection();

        /// <summary>
        /// World axes used by collideMask, collideHitbox and update.
        /// </summary>
        public static Vector2 vertical = new Vector2(0, 1);
        public static Vector2 horizontal = new Vector2(1, 0);
    }
}
