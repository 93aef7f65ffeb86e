/*
 * Pairs a Vector2 position with a float Aspect value, and declares an Entity subclass created at
 * the origin with no behaviour of its own.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;

namespace NowherePatrol
{
    public struct BezierContainer
    {
        public Vector2 Pos;
        public float Aspect;

        public BezierContainer(Vector2 Pos,float Aspect)
        {
            this.Pos = Pos;
            this.Aspect = Aspect;
        }

    }

    public class TEST : Entity
    {
        public TEST() : base(0,0) { }
    }
    
}
