/*
 * OR over child switches in which the most recent input wins. The output is on when any child's
 * Result differs from this gate's State. When several children are on, the older ones are written
 * back to State.
 */
using System;
using System.Linq;

using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine.graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace NowherePatrol.Entities
{
    public class OrGate : CSwitch, IGate, ISwitch
    {
        public bool NewResult { get { return this.Result; } set {
            foreach (CSwitch e in children)
            {
                if (!(e is Signal))
                    e.Result = value;
            }
            foreach (IGate f in children.OfType<IGate>())
                f.NewResult = value;
        } }

        public OrGate(float x, float y) : base(x,y)
        {
        }

        public override void update()
        {
            base.update();

            var c = children.Where(e => ((CSwitch)e).Result != State).ToList();
            // The setter's State inversion cancels here, so tx ends up true exactly when some
            // child is active. With State true, Result = false stores !false = true.
            if (c.Count > 0)
                Result = !State;
            else
                Result = State;

            if (c.Count > 1)
            {
                float _t = 0;
                foreach(var e in c)
                {
                    CSwitch x = ((CSwitch)e);
                    _t = Math.Max(_t,x.t);
                }

                var signals = c.Where(v => {
                    CSwitch x = (CSwitch)v;
                    return x.t == _t;
                });

                // With A active at t=5 and B at t=9, only A is reset, yet every active gate child,
                // B included, still gets NewResult = State.
                foreach(var e in c)
                {
                    CSwitch x = ((CSwitch)e);
                    if (x.t != _t)
                    {
                        x.Result = this.State;
                    }
                    if (x is IGate)
                        ((IGate)x).NewResult = this.State;
                }
            }
        }
    }
}
