/*
 * Bare entity holding only a position, used as one trail link.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;

namespace NowherePatrol.Entities
{
    public class WormLink : Entity
    {
        public WormLink(float x,float y) : base(x, y)
        {
        }
    }
}
