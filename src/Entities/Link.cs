/*
 * Keeps two point masses near a resting distance, moving both ends along the line between them,
 * split by inverse mass and scaled by stiffness, and can tear itself off once stretched too far.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using System;

namespace NowherePatrol.Entities
{
    public class Link
    {
        public PointMass A;
        public PointMass B;

        /// <summary>
        /// A tearDistance of zero means the link never tears.
        /// </summary>
        private float restingDistance = 16.0f;
        private float tearDistance = 0.0f;
        private float stiffness = 0.2f;

        public float Angle { get { return FP.angle(A.x, A.y, B.x, B.y); } }
        public Color Color = Color.Red;

        public Link(PointMass A, PointMass B, float restingDistance, float stiffness, float tearDistance = 0.0f)
        {
            this.A = A;
            this.B = B;
            this.restingDistance = restingDistance;
            this.stiffness = stiffness;
            this.tearDistance = tearDistance;
        }

        public void solve()
        {
            Vector2 diffrence = new Vector2();
                diffrence = new Vector2(A.current.X - B.current.X, A.current.Y - B.current.Y);

            float d = (float)Math.Sqrt(diffrence.X * diffrence.X + diffrence.Y * diffrence.Y);

            // Relative error of the current length: resting 16 at distance 20 gives (16 - 20) / 20
            // = -0.2, a stretched link.
            float difference = (restingDistance - d) / d;

            // The link is removed only from A's list, which is where attatchTo stores it; the
            // correction below still runs on this call.
            if (d > tearDistance && tearDistance != 0.0f) A.removeLink(this);


            float im1 = 1 / A.mass;
            float im2 = 1 / B.mass;
            // Each end's share is its inverse mass over the sum, times stiffness: equal masses
            // with stiffness 0.2 give 0.1 each. With the numbers above, A moves 0.1 × 0.2 × 20 =
            // 0.4 toward B and B moves 0.4 toward A, closing 0.8 of the 4-unit stretch.
            float scalarP1 = (im1 / (im1 + im2)) * stiffness;
            float scalarP2 = stiffness - scalarP1;


            Vector2 translate1 = new Vector2(diffrence.X * scalarP1 * difference, diffrence.Y * scalarP1 * difference);
            Vector2 translate2 = new Vector2(diffrence.X * scalarP2 * difference, diffrence.Y * scalarP2 * difference);

            float Dt = 1.0f;


            A.x += diffrence.X * scalarP1 * difference* Dt;
            A.y += diffrence.Y * scalarP1 * difference * Dt;


            B.x -= diffrence.X * scalarP2 * difference * Dt;
            B.y -= diffrence.Y * scalarP2 * difference * Dt;

        }
    }
}
