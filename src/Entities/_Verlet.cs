/*
 * Builds a 4 by 4 grid of point masses spaced tile units apart, linking each one to its left and
 * upper neighbours and pinning the top row. Each update runs fixed 16-unit physics steps from
 * Game1.elapsedTime, with three constraint passes before each integration, then copies positions
 * into the MultiQuad points. Pressing H knocks a random particle 256 units diagonally, and
 * rendering draws every link as a red line.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NowherePatrol.Entities
{
    public class _Verlet : Entity
    {

        List<PointMass> pointMasses = new List<PointMass>();
        MultiQuad img;

        int tile = 16;
        float fixedDeltaTime = 16;

        double previousTime;
        double leftOverDeltaTime;

        public _Verlet(float x_, float y_) : base(x_,y_)
        {
            int N = 4;
            int M = 4;

            for (int y = 0; y < N; ++y)
            {
                for (int x = 0; x < M; ++x)
                {
                    PointMass P = new PointMass(x_+x*tile, y_+y*tile);
                    // Row-major order puts the left neighbour at Count - 1 and the one above at
                    // Count - M: for x = 2, y = 1, Count is 6, so the links go to indices 5 and 2.
                    if (x != 0) P.attatchTo(pointMasses[pointMasses.Count - 1]);
                    if (y != 0) P.attatchTo(pointMasses[pointMasses.Count - M]);
                    // If the grid starts at the origin, the corner pin is (0,0) and that particle
                    // is not held.
                    if (y == 0) P.pin = P.current;

                    pointMasses.Add(P);
                }
            }

            img = new MultiQuad(Game1.texture,16*tile,16*tile, new Vector2(M - 1, N - 1));
            addGraphic(img);
        }
        public override void update()
        {
            long deltaTime = ((long)Game1.elapsedTime) - ((long)this.previousTime);

            this.previousTime = Game1.elapsedTime;

            // With deltaTime 40 and no leftover, 40 / 16 gives 2 steps and leftover 40 - 32 = 8;
            // the fraction is truncated by the int cast.
            int timesWeHaveToExecute = (int)((deltaTime + this.leftOverDeltaTime) / this.fixedDeltaTime);
            timesWeHaveToExecute = Math.Min(timesWeHaveToExecute, 5); // cap this just in case
            this.leftOverDeltaTime = deltaTime - timesWeHaveToExecute * this.fixedDeltaTime;

            // The loop runs one pass more than the count, so physics advances at least once per
            // frame even when deltaTime is under 16.
            for (int i = 0; i <= timesWeHaveToExecute; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    foreach (PointMass P in pointMasses) P.solveConstraints();
                }

                // fixedDeltaTime is divided by 1000 to give the timestep in seconds.
                foreach (PointMass P in pointMasses) P.solve(fixedDeltaTime/1000f);
            }

            // Copies positions by index, so the MultiQuad points must follow the same row-major
            // order and be no more than the particles.
            for (int i = 0; i < img.Points.Length; ++i)
            {
                img.Points[i].X = pointMasses[i].x;
                img.Points[i].Y = pointMasses[i].y;
            }
            img.FillVertices();

            if (Input.pressed(Keys.H))
            {
                // Moving x and y without touching last makes the next solve read the jump as
                // velocity, so the particle keeps moving after the kick.
                Vector2 Pt = new Vector2(1, 1) * 256 * FP.choose(-1, 1);
                int r = FP.rand((uint)(pointMasses.Count-1));
                pointMasses[r].x += Pt.X;
                pointMasses[r].y += Pt.Y;


            }
        }

        public override void render(SpriteBatch spritebatch)
        {
            
            foreach (PointMass P in pointMasses)
            {
                // Each link is drawn once, from the particle that owns it, before base.render
                // draws the quad.
                foreach (Link l in P.constraints)                    
                    Primitives2D.DrawLine(spritebatch, l.A.current, l.B.current, Color.Red);
            }

            base.render(spritebatch);
        }
    }
}
