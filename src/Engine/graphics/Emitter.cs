/*
 * Steps and draws particles that play copies from template particles. play fills the copy's
 * property array, gives it its own animation and sheet, and puts it at one end of the list. update
 * runs each delegate, counts t, advances the animation and then drops particles flagged removed.
 * render copies position, scale, angle and colour onto each sheet and draws it, so later list
 * entries draw over earlier ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine.graphics
{
    /// <summary>
    /// Holds live particles in world coordinates; update runs their delegates and animations,
    /// render draws them in list order.
    /// </summary>
    public class Emitter : Graphic
    {
        public delegate void particleDelegate(Particle p);

        /// <summary>
        /// While set, no emitter updates its particles.
        /// </summary>
        public static bool PAUSE;

        private List<Particle> particles = new List<Particle>();

        public Emitter()
        {
        }

        /// <summary>
        /// Spawns a copy of type playing anim. args overwrite the type's defaults slot by slot. A
        /// front particle draws over the others, otherwise under them.
        /// </summary>
        public void play(Particle type, float[] args, Animation anim, bool front = false)
        {
            Particle p = type.copy();
            float[] d = type.defaults ?? new float[0];
            args = args ?? new float[0];
            // Example: defaults {1, 2, 3} with args {9} give property {9, 2, 3}; args longer than
            // defaults extend the array.
            p.property = new float[Math.Max(d.Length, args.Length)];
            Array.Copy(d, p.property, d.Length);
            Array.Copy(args, p.property, args.Length);
            p.t = 0;
            p.removed = false;

            // The played animation is cloned and rewound to its first frame, so playback starts
            // fresh whatever state the type's animation is in.
            Animation a = anim ?? type.animation;
            Spritemap sheet = a != null && a.parent != null ? a.parent : type.anim;
            if (a != null)
            {
                a = (Animation)a.Clone();
                a._index = 0;
                a._timer = 0;
                a.complete = false;
                a.reverse = false;
                a.frame = a.frames[0];
            }
            p.animation = a;
            if (sheet != null)
            {
                // The sheet copy is reset to draw from its top-left at the particle position,
                // unflipped, and sized to the animation's cells.
                p.anim = (Spritemap)sheet.Clone();
                p.anim.origin = Vector2.Zero;
                p.anim.offset = Vector2.Zero;
                p.anim.effect = SpriteEffects.None;
                if (a != null)
                {
                    p.anim.sheetOffset = a.SheetOffset;
                    p.anim.width = a.width;
                    p.anim.height = a.height;
                    p.anim.blend = a.blend;
                    p.anim.frame = a.frame;
                }
            }

            // render walks from index 0, so an appended front particle draws last, on top.
            if (front)
                particles.Add(p);
            else
                particles.Insert(0, p);
        }

        public override void update()
        {
            base.update();
            if (PAUSE)
                return;
            // A copy, since a particle's delegate may emit more particles.
            foreach (Particle p in particles.ToArray())
            {
                if (p.update != null)
                    p.update(p);
                p.t++;
                if (p.animation != null)
                {
                    p.animation.PlayOwn();
                    if (p.anim != null)
                        p.anim.frame = p.animation.frame;
                }
            }
            // Flagged particles are dropped only after all have run. Particles emitted by a
            // delegate during the loop missed the snapshot, so their first update comes on the
            // next call.
            particles.RemoveAll(p => p.removed);
        }

        public override void render(SpriteBatch target)
        {
            base.render(target);
            if (!visible)
                return;
            foreach (Particle p in particles)
            {
                Spritemap s = p.anim;
                if (s == null || p.removed)
                    continue;
                s.x = p.Position.X;
                s.y = p.Position.Y;
                s.scale = p.Scale;
                // Degrees to radians, negated to turn the y-up angle into screen rotation.
                s.angle = p.Angle * -0.017453292f;
                s.color = p.Color;
                s.render(target);
            }
        }
    }
}
