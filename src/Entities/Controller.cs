/*
 * Drives a group from one gate child. Each update it takes the first child that implements IGate
 * and copies that child's Result into itself and into every other child. It also relays the value
 * to the parent one update late. With Linear off, NewResult pushes a value into every child.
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
    public class Controller : CSwitch, IGate, ISwitch
    {
        private bool linear = false;
        bool doresult = false;
        public bool NewResult { get { return Result; } set { 
            if (!linear) {
            foreach (CSwitch e in children)
            {
                e.Result = value;
                if (e is IGate)
                    ((IGate)e).NewResult = value;
            }
            }
        } }

        public Controller(float x, float y) : base(x,y)
        {
        }

        public override void added()
        {
            base.added();
            if (property.ContainsKey("Linear"))
            {
                // Boolean.Parse accepts True or False in any case and throws on any other text.
                linear = Boolean.Parse(property["Linear"]);
            }
        }

        public override void update()
        {
            base.update();
            if (children == null || children.Count == 0)
                return;
            // First() needs at least one IGate child whenever children is non-empty.
            var c =(IGate) children.Where(e => e is IGate).ToList().First();
            Result = c.Result;
            if (parent != null)
            {
            // doresult is set at the end of one update and acted on at the start of the next, so
            // the parent is written one update after it drifts from c. The parent receives true
            // when c's Result differs from c's State, before the parent's own State inversion
            // applies.
            if (doresult)
            {
            (parent as CSwitch).Result = !(c.Result == (c as CSwitch).State);
            doresult = false;
            }
            }
            if (!doresult && parent != null && (parent as CSwitch).Result != c.Result)
                doresult = true;

            foreach(var e in children)
            {
                if (e != c)
                {
                    ISwitch f = (ISwitch)e;
                    f.Result = c.Result;
                }
            }
        }
    }
}
