/*
 * Pulses when triggered. On an update where Result differs from State, it triggers the parent and
 * writes every child's own State into that child's Result, and into NewResult for gates. It then
 * writes its own State back into its Result. It draws its child count as text, and NewResult
 * forwards a value to children as OrGate does.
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
    public class Resetter : CSwitch, ISwitch, IGate
    {
        bool _newresult;
        bool RepeaterResult = false;

        float Delay;
        float DefaultDelay;

        SpriteText Values;

        TimerType Type = TimerType.Reset;

        public bool NewResult { get { return _newresult; } set { _newresult = value;
            foreach (CSwitch e in children)
            {
                if (!(e is Signal))
                    e.Result = value;
            }
            foreach (IGate f in children.OfType<IGate>())
                f.NewResult = value;
        } }

        public Resetter(float x, float y) : base(x,y)
        {
        }

        public override void added()
        {
            base.added();
            Values = new SpriteText(Global.fontKaren2);
            addGraphic(Values);

            // Speed is clamped to at least 1, mapped from 0–100 onto 0.1–1, then scaled by 60;
            // Speed 50 gives 60 x 0.55 = 33.
            if (property.ContainsKey("Speed"))
                DefaultDelay = 60*Remap((float)Math.Max(Decimal.Parse(property["Speed"]),1),0,100,0.1f,1f);
        }

        public override void update()
        {
            base.update();
            if (Result != State)
            {
                if (parent != null)
                {
                    CSwitch c = (CSwitch)parent;
                    c.Result = !c.State;
                }
                foreach(CSwitch e in children)
                {
                    e.Result = e.State;
                    if (e is IGate)
                        ((IGate) e).NewResult = e.State;
                }
                // With State false this stores false, so the next update finds Result == State and
                // stays idle until triggered again.
                Result = (State);
            }
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            Values.x = x;
            Values.y = y;
            // Shows -1 when children is null.
            Values.text = children != null ? children.Count.ToString() : "-1";
        }

        private float Remap(float value, float inMin, float inMax, float outMin, float outMax)
        {
            // Linear map of value from [inMin, inMax] onto [outMin, outMax], with no clamping.
            return outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
        }
    }
}
