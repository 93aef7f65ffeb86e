using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;

namespace NowherePatrol.Entities
{
    /// <summary>
    /// Solid body with hit points that player bullets damage through GetHit. It flashes while
    /// blink counts down and is destroyed once HP reaches 0, unless canRemove is cleared.
    /// </summary>
    public class Enemy : SolidEntity
    {
        /// <summary>
        /// Hit-flash shader shared by every enemy and bullet (set from graphics/shader/Flash).
        /// </summary>
        public static Effect flash;

        public float HP = 1, MAXHP = 1;

        /// <summary>
        /// Bullets pass through without damage while set.
        /// </summary>
        public bool IGNOREBULLETS = false;

        /// <summary>
        /// Frames left to flash; the flash shader shows on odd counts, so 2 gives one flash.
        /// </summary>
        public float blink = 0;

        /// <summary>
        /// The shader subclasses draw with: Enemy.flash while blinking, otherwise null.
        /// </summary>
        public Effect shader = null;

        /// <summary>
        /// While an interuptable enemy is hit, interupted holds a few frames in which ScriptFoe
        /// runs none of its UpdateScripts.
        /// </summary>
        public bool interuptable = false;
        public float interupted = 0;

        /// <summary>
        /// When cleared, reaching 0 HP does not destroy the enemy; its script does that itself.
        /// </summary>
        public bool canRemove = true;

        /// <summary>
        /// Multiplies the damage of every bullet hit.
        /// </summary>
        public float DMGMODIFIER = 1;

        /// <summary>
        /// The bullet of the latest hit, set before damaged runs.
        /// </summary>
        public Bullet b = null;

        /// <summary>
        /// The blink count just before the latest hit: 0 on the first hit of a burst.
        /// </summary>
        public float damagedCheck = 0;

        /// <summary>
        /// True while the hit flash is running.
        /// </summary>
        public bool hit { get { return blink > 0; } }

        public Enemy() : base()
        {
        }

        public Enemy(float x, float y) : base(x, y)
        {
        }

        public Enemy(float x, float y, float hp) : base(x, y)
        {
            HP = MAXHP = hp;
            type = CollideType.hazard;
        }

        /// <summary>
        /// Takes the damage off HP and starts the hit flash.
        /// </summary>
        protected virtual void damaged(float dmg)
        {
            damagedCheck = blink;
            HP -= dmg;
            if (blink <= 0)
                blink = 6;
            if (interuptable)
                interupted = 6;
        }

        /// <summary>
        /// Applies a bullet hit: the bullet's DMG times DMGMODIFIER, unless bullets are ignored.
        /// </summary>
        public void GetHit(Bullet b)
        {
            if (IGNOREBULLETS || b == null)
                return;
            this.b = b;
            b.IsHit = true;
            damaged(b.DMG * DMGMODIFIER);
        }

        public override void update()
        {
            base.update();
            shader = (blink > 0 && blink % 2 == 1) ? flash : null;
            blink = FP.approach(blink, 0, 1);
            interupted = FP.approach(interupted, 0, 1);
            if (HP <= 0 && canRemove && !destroyed)
                destroy();
        }
    }
}
