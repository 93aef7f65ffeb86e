/*
 * Builds a platform block that bullets chip away and that breaks apart with a sound, flashes and
 * smoke. When added, the block sizes its mask and sprite scale to its level rectangle. Each update
 * passes bullet hits to gethit, which lowers HP, and calls destroy once HP reaches zero or the
 * player is crushed against the block.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public class BreakableBlock : MovingPlatform
    {
        /// <summary>
        /// Block kinds, used directly as the sprite frame; Solid blocks ignore bullets.
        /// </summary>
        public const int Breakable = 0;
        public const int Solid = 1;
        public const int Bomb = 2;

        private NowherePatrol.Engine.graphics.Spritemap img;

        public int blocktype = Breakable;
        private NowherePatrol.Engine.Mask _m = null;
        public bool jt = false;
        /// <summary>
        /// So small that any bullet with DMG of at least 0.015 breaks the block in one hit.
        /// </summary>
        private float HP = 0.015f;
        private Vector2 offset = Vector2.Zero;
        private float blink = 0;

        public BreakableBlock(float x, float y) : base(x, y)
        {
            img = new Spritemap(Game1.Request<Texture2D>("graphics/entity/scene"), new Rectangle(48, 32, 64, 32), 32, 32, null);
            graphic = img;

            debugDraw = false;
            layer = -2;
            DMG = 1f/2;
        }

        public BreakableBlock(float x, float y, int width, int height) : this(x, y)
        {
            levelWidth = width;
            levelHeight = height;
        }

        public override void added()
        {
            base.added();
            // Mask and sprite scale follow the level size; e.g. 64 by 32 gives scale 2 by 1.
            _m = mask = NowherePatrol.Engine.masks.Polygon.Square(levelWidth, levelHeight);
            img.scaleX = levelWidth / 32;
            img.scaleY = levelHeight / 32;

            // Finding a BreakableBlock at its own spot removes this one, so stacked duplicates
            // leave one block.
            if (collide(CollideType.level, x, y) is BreakableBlock)
                NowherePatrol.Engine.FP.world.remove(this);
        }

        protected override void MoveCollided()
        {
            // Only a block following a path runs the base movement collision.
            if (Pathline != null)
                base.MoveCollided();
        }

        public override void update()
        {
            base.update();

            img.x = x + offset.X;
            img.y = y + offset.Y;
            img.frame = blocktype;

            Bullet bullet;
            if ((bullet = (Bullet)collide(CollideType.attack, x, y)) != null && blocktype != Solid)
            {
                gethit(bullet);
            }

            if (HP <= 0) destroy();

            // For 30 frames after a hit, the flash shader shows on every third frame, while the
            // shake offset of up to 3 pixels decays by 1 per frame.
            img.shader = (blink > 0 && (blink % 3) == 0) ? Enemy.flash : null;
            offset.X = FP.approach(offset.X, 0, 1);
            offset.Y = FP.approach(offset.Y, 0, 1);
            blink = FP.approach(blink, 0, 1);

            if (x < NowherePatrol.Engine.FP.world.bounds.X || y < NowherePatrol.Engine.FP.world.bounds.Y)
                NowherePatrol.Engine.FP.world.remove(this);

            // A player touching the block 2 pixels to the left, with Crushed.X plus Crushed.Y
            // equal to 2, is hit unless already hurt, and the block breaks either way.
            if (touch(CollideType.player, x - 2, y) && Scene.player.Crushed.X + Scene.player.Crushed.Y == 2)
            {
                if (Scene.player.hurt == 0)
                    Scene.player.getHit(this);

                destroy();
            }
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
        }

        public void gethit(Bullet b)
        {
            b.HP -= 1;
            // The clamp keeps HP between zero and its current value, so damage never raises it;
            // e.g. DMG 0.5 takes 0.015 to 0, and the check in update destroys the block in the
            // same frame.
            HP = FP.clamp(HP - b.DMG, 0, HP);
            blink = 30;
            offset = new Vector2(FP.randrange(3), FP.randrange(3));
        }

        public void destroy()
        {
            Sound.impactheavy.Play();
            int direct = FP.rand(90);

            int i = 2;
            // Post-decrement runs the body with i at 1, then 0, giving flashes delayed by 0.08 and
            // 0; each lambda reads the block's position when it fires.
            while (i-- > 0)
            {
                System.Action boom = null;
                if (boom == null) boom = () =>
                {
                    Scene.Emit.play(FX.Shrink, FP.array<float>(new float[]
                    {
                        x + FP.randrange(4) + halfWidth,
                        y + FP.randrange(4) + halfHeight, 0, 0,
                        15
                    }), FX.FlashAnim, true);
                };
                Alarm.add(boom, i * .08f);
            }

            i = 3;
            while (i-- > 0)
            {
                // Three smoke puffs spaced 120 apart from the random base angle: direct+240,
                // direct+120, then direct.
                Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { x + halfWidth, y + halfHeight, 1.5f, direct + 120f * i, 30 }), FX.SmokeAnim, true);
            }

            FP.world.remove(this);
        }
    }
}
