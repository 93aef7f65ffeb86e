/*
 * Simulates and draws a water surface as a row of damped springs. Water builds one WaterParticle
 * per 2 units of width in added. Each update disturbs random springs, spreads height differences
 * to neighbours, and lets a hovering player or the Space key splash the surface. render fills the
 * body into an off-screen target drawn through a Posterize shader, then adds a tint and a white
 * surface line. WaterBox is a plain tinted water-type rectangle with no surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework.Input;
namespace NowherePatrol.Entities
{
    public class WaterParticle
    {
        float pos = 0;
        public float speed = 0;
        public float height = 0;
        public float targetHeight = 0;
        public WaterParticle()
        {

        }
        public void solve(float d = 0.0125f)
        {
            // Speed gains a pull toward targetHeight minus damping, then height moves by the new
            // speed. With d 0.0125, height 10 above target and speed 0, speed becomes -0.125 and
            // height drops by 0.125.
            height += speed += (-d * (height - targetHeight) - speed * d);
        }
    }
    public class WaterBox: ActiveEntity
    {
        public WaterBox(float x, float y) : base(x, y)
        {
            debugDraw = false;
            layer = -6;
            type = CollideType.water;
        }
        public override void added()
        {
            base.added();
            mask = Polygon.Square(levelWidth, levelHeight);
        }
        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            Primitives2D.FillRectangle(spritebatch,new Rectangle((int)x,(int)y,levelWidth,levelHeight),new Color(Color.MidnightBlue,0.2f));
        }
    }
    public class Water : ActiveEntity
    {
        WaterParticle[] springs;

        Vector2 size;

        int length = 2;
        float spread = 0.1f;
        PrimitiveBatch primitiveBatch;
        Effect effect;
        bool splashed = false;
        float t=1;
        public Water(float x, float y) : base(x, y)
        {
            debugDraw = false;
            layer = -6;
            type = CollideType.water;
            effect = Game1.Request<Effect>("graphics/shader/Posterize");
        }
        public override void added()
        {
            base.added();
            mask = Polygon.Square(levelWidth, levelHeight);
            // One spring per length units, so width 100 gives 50 springs. Each starts flat at the
            // top edge y, and heights are world y values.
            int amount = (int)levelWidth / length;
            springs = new WaterParticle[amount];
            for (int i = 0; i < amount; i++)
            {
                springs[i] = new WaterParticle();
                springs[i].height = springs[i].targetHeight = y;
            }
            System.Console.WriteLine(levelWidth + "AAAAAAAAAAAAAAAAAAAAAAAAAAAA" + "\n" + "AAAAAAAAAAAAAAAAAABA");
        }
        private void resettarget()
        {
            foreTarget = new RenderTarget2D(Game1.gd, Game1.WIDTH, Game1.HEIGHT);
        }
        RenderTarget2D foreTarget;
        public override void render(SpriteBatch spritebatch)
        {
            if (!onCamera(0)) return;
            base.render(spritebatch);
            FP.world.endbatch();
            if (primitiveBatch == null)
            {
                // Created on the first render from the sprite batch's device, together with the
                // off-screen target.
                primitiveBatch = new PrimitiveBatch(spritebatch.GraphicsDevice);
                resettarget();
            }
            FP.world.beginBatch(null,null, null);
            spritebatch.GraphicsDevice.SetRenderTarget(foreTarget);
            spritebatch.GraphicsDevice.Clear(Color.Transparent);
            primitiveBatch.Begin(PrimitiveType.TriangleList, Game1.cam, Game1.Projection);
            // Integer division, since levelWidth also serves as a Rectangle size: width 100 over
            // 50 springs gives spacing 2.
            float d = levelWidth / springs.Length;
            Color c1 = new Color(Color.CornflowerBlue, 0.8f), c2 = new Color(Color.MidnightBlue, 0.2f);
            // Each step fills the column between springs i-1 and i down to bottom with two
            // triangles, bright at the surface and faint below; the columns cover springs 0
            // through Length-2.
            for(int i=1; i<springs.Length-1; i++)
            {
                Vector2 p1 = new Vector2((i - 1) * d + x, springs[i - 1].height),
                    p2 = new Vector2((i) * d + x, springs[i].height),
                    p3 = new Vector2(p2.X, bottom),
                    p4 = new Vector2(p1.X, bottom);
                primitiveBatch.AddVertex(p1, c1, 0);
                primitiveBatch.AddVertex(p2, c1, 0);
                primitiveBatch.AddVertex(p3, c2, 0);

                primitiveBatch.AddVertex(p1, c1, 0);
                primitiveBatch.AddVertex(p3, c2, 0);
                primitiveBatch.AddVertex(p4, c2, 0);

            }
            primitiveBatch.End();
            FP.world.endbatch();
            spritebatch.GraphicsDevice.SetRenderTarget(World.current);
            FP.world.beginBatch(null, effect, null);
            // The filled body is drawn back over the screen through the Posterize effect loaded in
            // the constructor.
            spritebatch.Draw(foreTarget,new Rectangle((int)Game1.cam.UnCentered.X, (int)Game1.cam.UnCentered.Y, Game1.WIDTH, Game1.HEIGHT),Color.White);
            FP.world.endbatch();
            // This batch is still open on return, after the tint and surface lines are drawn into
            // it.
            FP.world.beginBatch(null,null,null);
            Primitives2D.FillRectangle(spritebatch, new Rectangle((int)x, (int)y, levelWidth, levelHeight), new Color(Color.MidnightBlue, 0.2f));
            for (int i = 0; i < springs.Length - 1; i++)
            {
                // render the surface
                WaterParticle p1 = springs[i];
                float x1 = this.x + i * (levelWidth / springs.Length),
                    x2 = this.x + (i + 1) * (levelWidth / springs.Length);
                Primitives2D.DrawLine(spritebatch, new Vector2(x1, p1.height), new Vector2(x2, springs[i+1].height), Color.White);
            }
        }
        public override void update()
        {
            if (!onCamera(0)) return;
            base.update();
            if (Scene.t % 4 == 0)
            {

                // Every fourth scene tick, a random spring gets a kick made from two FP.rand
                // draws.
                springs[(uint)FP.rand((uint)(springs.Length - 1))].speed += (uint)FP.rand(100) * 0.01f * 2 + (uint)FP.rand(3);
            }
            t++;
            float[] lDeltas = new float[springs.Length];
            float[] rDeltas = new float[springs.Length];// store the deltas so to prevent temp variables
            // at least two passes for better propagation
            for (int j = 0; j < 3; j++)
            {
                // Each pass pushes both neighbours' speeds by spread times the height difference.
                // Only the last pass's deltas stay in the arrays. The i > 1 and i < Length - 2
                // tests mean spring 0 and the last spring never receive a delta.
                for (int i = 0; i < springs.Length; i++)
                {
                    if (i > 1)
                    {
                        lDeltas[i] = spread * (springs[i].height - springs[i - 1].height);
                        springs[i - 1].speed += lDeltas[i];
                    }
                    if (i < springs.Length - 2)
                    {
                        rDeltas[i] = spread * (springs[i].height - springs[i + 1].height);
                        springs[i + 1].speed += rDeltas[i];
                    }
                }
            }

            List<SuperEntity> hits =
                (from SuperEntity e in collideList(CollideType.player | CollideType.hazard | CollideType.enemy | CollideType.bullethazard,x,y)
                 select e).ToList();
            for (int i = 0; i < springs.Length; i++)
            {
                // solve 
                springs[i].solve();
                // A splash needs a hovering player touching the water 16 units up, a tick where
                // floor(Game1.t*10) is a multiple of 5, and a spring within FP.distance 2 of the
                // player's x. break then ends the loop, so later springs skip solve this update.
                if (collide(CollideType.player, x, y - 16) != null)
                    if (Scene.player.hover)
                    {
                        if (Math.Floor(Game1.t * 10) % 5 == 0)
                        {
                            if (FP.distance(this.x + i * (levelWidth / springs.Length), springs[i].height, Scene.player.x, springs[i].height) < 2)
                            {
                                if (i > 2)
                                {
                                    splash(i, 5);
                                    splashed = true;
                                    break;
                                }
                            }
                        }
                    }
            }
            // Heights take the deltas only after every spring's solve, so the spreading uses
            // heights from before this update.
            for (int i = 0; i < springs.Length; i++)
            {
                if (i > 1)
                {
                    // add the deltas in two passes
                    springs[i - 1].height += lDeltas[i];

                }
                if (i < springs.Length - 2)
                {

                    springs[i + 1].height += rDeltas[i];
                }
            }
            if (Input.pressed(Keys.Space))
            {
                splash(FP.rand((uint)springs.Length), 1 + FP.rand(10));
            }
        }

        void splash(int index, float speed)
        {
            // Out-of-range indexes are ignored.
            if (index >= 0 && index < springs.Length)
                springs[index].speed += speed;
        }
    }
}
