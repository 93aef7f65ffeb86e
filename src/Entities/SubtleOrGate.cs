/*
 * OR over child switches: the output is on when any child's Result differs from this gate's State.
 * Unlike OrGate, it leaves every active input as it is. NewResult pushes a value into non-Signal
 * children and into all gate children.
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
    public class SubtleOrGate : CSwitch, IGate, ISwitch
    {
        public bool NewResult { get { return Result; } set {
            foreach (CSwitch e in children)
            {
                if (!(e is Signal))
                    e.Result = value;
            }
            foreach (IGate f in children.OfType<IGate>())
                f.NewResult = value;
        } }

        public SubtleOrGate(float x, float y) : base(x,y)
        {
        }

        public override void update()
        {
            base.update();

            var c = children.Where(e => ((CSwitch)e).Result != State).ToList();
            // As in OrGate, the setter's inversion cancels, so tx is true exactly when c is
            // non-empty; an empty children list gives false.
            if (c.Count > 0)
                Result = !State;
            else
                Result = State;

            if (c.Count > 1)
            {
                float _t = 0;
                foreach(var e in c)
                {
                    _t = Math.Max(_t,((CSwitch)e).t);
                }
            }
        }
    }
}
