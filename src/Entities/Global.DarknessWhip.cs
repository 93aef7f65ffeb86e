/*
 * Builds a three-piece translucent whip from one 32×40 sprite sheet: a head, a body that stretches
 * every tick, and an end cap riding the body's tip, plus an updater bullet that flickers and
 * jitters all three. The pieces share sprite objects through closures, the head's 300-tick counter
 * destroys every piece at once, and the updater is returned.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using Math = System.Math;
using Color = Microsoft.Xna.Framework.Color;
using NowherePatrol.Engine.masks;

namespace NowherePatrol.Entities
{
    public partial class Global : Entity
    {
        public static Bullet DarknessWhip(float x, float y, float dir, int amount)
        {
            Bullet updater = new Bullet(x, y, null);
            updater.layer = -10;
            Spritemap s = new Spritemap(Game1.theAssets.SpriteMap_0x72.Texture, 32, 40);
            s.scale = new Vector2(2, 2);
            s.origin = new Vector2(16, 20);
            s.color = new Color(255, 255, 255, 85);

            s.add(0, 0);
            Spritemap s2 = new Spritemap(Game1.theAssets.SpriteMap_0x72.Texture, 32, 40);
            s2.scale = new Vector2(2, 2);
            s2.origin = new Vector2(16, 20);
            s2.color = new Color(255, 255, 255, 85);

            s2.add(0, 1);
            Spritemap s3 = new Spritemap(Game1.theAssets.SpriteMap_0x72.Texture, 32, 40);
            s3.scale = new Vector2(2, 2);
            s3.origin = new Vector2(16, 20);
            s3.color = new Color(255, 255, 255, 85);

            s3.add(0, 2);
            bool flickerSize = false;
            int life = 300;
            updater.SetEvent(u =>
            {
                // Hides all pieces for one step in three of Game1.t times 10, giving a flicker.
                s.visible = s2.visible = s3.visible = Math.Floor(Game1.t * 10f) % 3 != 0;
                if (!flickerSize)
                {
                    // scaleY starts at 2, so the first lerp gives 1.7, already at least 0.8, and
                    // random jitter above 1 takes over from the first tick.
                    s.scaleY = s2.scaleY = s3.scaleY = FP.lerp(s.scaleY, 1f, 0.3f);
                    if (s.scaleY >= 0.8f) flickerSize = true;
                }
                else 
                {
                    s.scaleY = s2.scaleY = s3.scaleY = 1 + FP.randrange(5) * 0.05f;
                }
            });
        
            Bullet end = new Bullet(x + 19, y, s3, 1, 2)
            {
                angle = FP.PI
            };
            end.spd.X = -2;
        
            Bullet body = new Bullet(x - 48, y, s2, 1, 1);
            body.SetEvent(h =>
            {
                s2.frame = 1;
                // The body grows by 1 in X scale per tick and its hitbox is rebuilt to match: 16
                // pixels per unit, 40 tall, extending right when dir is 1 and left otherwise.
                s2.scaleX++;
                if (dir == -1) s2.origin.X = 16;
                
                h.mask = Polygon.Square(s2.scaleX * 16, 40, dir == 1 ? 0 : s2.scaleX * -16, -24);
            });
            
            end.SetEvent(e =>
            {
                s3.frame = 2;
                s3.effect = dir == 1 ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                if (dir == -1) s3.origin.X = 16;
                
                // Keeps the end cap at the tip of the stretched body, measured from where it was
                // created.
                e.x = e.startX + s2.scaleX * 16 * dir;
            });

            Bullet bullet = new Bullet(x - 24, y, s, 1, 0);
            bullet.SetEvent((h) =>
            {
                s.frame = 0;
                s.scaleX = 1;
                s.effect = dir == 1 ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                life--;
                // After 300 head ticks all five bullets are destroyed together.
                if (life <= 0)
                {
                    h.destroy();
                    bullet.destroy();
                    body.destroy();
                    end.destroy();
                    updater.destroy();
                }
            
                if (dir == -1) s.origin.X = 16;
            });
            return updater;
        }
    }
}
