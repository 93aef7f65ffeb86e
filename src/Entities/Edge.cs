/*
 * Holds the two endpoints of a line segment in 3D space.
 */
using Microsoft.Xna.Framework;

namespace NowherePatrol.Entities
{
    struct Edge
    {
        public Vector3 A;
        public Vector3 B;
        public Edge(Vector3 A, Vector3 B)
        {
        this.A = A;
        this.B = B;
        }
    }
}
