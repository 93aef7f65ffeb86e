/*
 * Delays a trigger. While Result differs from State, it counts Delay down by one per update and
 * triggers the parent when Delay reaches zero. Whenever Result equals State, Delay is reset to
 * DefaultDelay. NewResult forwards a value to children and then sets its own Result. The count is
 * drawn as text.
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
    public class Timer : CSwitch, ISwitch, IGate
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
            Result = value;
        } }

        public Timer(float x, float y) : base(x,y)
        {
        }

        public override void added()
        {
            base.added();
            Values = new SpriteText(Global.fontKaren2);

            if (property.ContainsKey("Speed"))
            {
                // Speed 100 maps to 60; with a three-node Pathline that becomes 180.
                DefaultDelay = 60* Remap((float)Math.Max(Decimal.Parse(property["Speed"]),1),0,100,0.1f,1f);
                if (Pathline != null)
                    DefaultDelay *= Pathline.nodes.Length;
            }
        }

        public override void update()
        {
            base.update();
            if (Result != State)
            {
                // Without a parent, nothing counts down.
                if (parent != null)
                {
                    if (Delay>0)
                        Delay--;
                    // Floor lets a fractional delay fire: 6.54 reaches 0.54 after six decrements
                    // and fires then. The extra decrement below takes Delay under zero, where
                    // floor is -1, so it fires once per trigger.
                    if (Math.Floor(Delay) == 0)
                    {
                        CSwitch c = (CSwitch)parent;
                        c.Result = !c.State;
                        
                        Delay--;
                    }
                }
            }else{
                Delay = DefaultDelay;
            }
        }

        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            Values.text = Delay.ToString() + "/" + DefaultDelay.ToString();
            Values.x = x;
            Values.y = y;
            // Values isn't added as a graphic, so it is updated and drawn by hand here.
            Values.update();
            Values.render(spritebatch);
        }

        private float Remap(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
        }
    }
}
