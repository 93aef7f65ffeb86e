/*
 * Holds one particle for position-based Verlet integration: x and y are the current position, last
 * the previous one, and their difference is the velocity. Forces add to acc until solve consumes
 * them and resets it to zero. The particle owns the Link objects in constraints, and
 * solveConstraints relaxes only those links. The static grab is shared by every particle, so only
 * one at a time follows the mouse.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NowherePatrol.Entities
{
    public class PointMass
    {

        /// <summary>
        /// Set by interaction and never cleared there, so once a particle is grabbed no other can
        /// be.
        /// </summary>
        public static PointMass grab = null;

        public Vector2 current { get { return new Vector2(x, y); } set { x = value.X; y = value.Y; } }
        public Vector2 last = new Vector2();
        public List<Link> constraints = new List<Link>();

        /// <summary>
        /// A non-zero pin fixes the particle there after every solve; a pin of exactly (0,0) counts
        /// as unpinned.
        /// </summary>
        public Vector2 pin = new Vector2();

        public Vector2 acc = new Vector2();

        public float x = 0;
        public float y = 0;

        public float mass = 1.0f; 
        public float gravity = 980;
        public float friction = 0.0f;

        public PointMass(float x, float y)
        {
            current = new Vector2(x, y);
            last = current;
        }

        /// <summary>
        /// The first particle within 8 units of the mouse while the left button is down becomes
        /// grab, and afterwards jumps to the mouse position on each call.
        /// </summary>
        public void interaction()
        {
            if (grab == null && Scene.mouse.LeftButton == ButtonState.Pressed && Vector2.Distance(Scene.MousePos, current) < 8)
            {
                Scene.pressed = true;
                grab = this;
            }

            if (grab == this)
            {
                current += Scene.MousePos - current;
            }
        }

        public void Moveto(Vector2 vector)
        {
            this.current = vector;
        }

        //solve the physics by updating positions
        public void solve(float timestep)
        {
            // The force is mass times gravity and applyForce divides by mass, so acc gains the
            // full 980 downward whatever the mass.
            applyForce(0f, mass*gravity);

            Vector2 velocity = this.current - this.last;

            // Keeps 99% of the implied velocity each step as damping.
            velocity *= 0.99f;

            // With friction at its default of 0 this block leaves velocity unchanged.
            if (constraints.Count > 0)
            {
                Link link = constraints.Last();
                float angle = link.Angle; // angle
                float angle2 = angle + 90;
                Vector2 v = velocity * (float)Math.Cos(angle2 - angle);
                velocity += v * friction;
            }


            // Verlet step: with timestep 0.016 and acc.Y of 980, the gravity term adds 0.5 × 980 ×
            // 0.016² ≈ 0.125 units downward.
            Vector2 newPosition = ((this.current + velocity) + (0.5f * acc * (timestep * timestep)));
            this.last = this.current;
            this.current = newPosition;
            
            // Forces last for a single step, so they must be applied again before each solve.
            acc = Vector2.Zero;
                          
            if (pin != Vector2.Zero)
            {
                x = pin.X;
                y = pin.Y;
            }
        }

        //solve the constraints and update the positions
        public void solveConstraints()
        {
            for (int i = 0; i < this.constraints.Count; ++i)
            {
                constraints[i].solve();
            }
        }

        //remove a link and tear the constraint
        public void removeLink(Link link)
        {
            constraints.Remove(link);
        }

        public void attatchTo(PointMass P)
        {
            // Defaults to a resting distance of 2 and full stiffness, much shorter than the
            // spacing _Verlet places particles at, so such links pull their ends together.
            constraints.Add(new Link(this, P,2.0f,1.0f));
        }

        public void attatchTo(PointMass P, float restingDistance, float stiffness, float tearingDistance = 0.0f)
        {
            constraints.Add(new Link(this, P, restingDistance, stiffness, tearingDistance));
        }

        public void attatchTo(PointMass P, float restingDistance, float stiffness,Color c, float tearingDistance = 0.0f)
        {
            Link link = new Link(this, P, restingDistance, stiffness, tearingDistance);
            link.Color = c;
            constraints.Add(link);
        }

        public void applyForce(float fX, float fY)
        {
            acc.X += fX / mass;
            acc.Y += fY / mass;
        }

    }
}
