/*
 * One-frame hazard: it sets a 32x32 hazard hitbox, then removes itself from the world on its first
 * update.
 */
using NowherePatrol.Engine;

namespace NowherePatrol.Entities
{
    public class Hurt : Enemy
    {
        public Hurt(float x, float y) : base(x, y, 1)
        {
            this.type = CollideType.hazard;
            setHitbox(32, 32);
        }

        public override void update()
        {
            FP.world.remove(this);
        }
    }
}
