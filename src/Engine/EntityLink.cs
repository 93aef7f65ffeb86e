/*
 * Holds one link record: a parent flag plus password, level, x and y, with the coordinates kept as
 * strings, all set together by the only constructor.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Entities;

namespace NowherePatrol.Engine
{
    public struct EntityLink
    {
        public bool parent;
        public string password;
        public string level;
        public string x;
        public string y;
        public EntityLink(bool parent, string password, string level, string x, string y)
        {
            this.parent = parent;
            this.password = password;
            this.level = level;
            this.x = x;
            this.y = y;
        }
    }
}
