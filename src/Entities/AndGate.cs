/*
 * AND over child switches: the output tx is true when every child's Result equals the opposite of
 * this gate's State. NewResult pushes a value into every child and every nested gate, then solves
 * again.
 */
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
    public class AndGate : CSwitch, IGate, ISwitch
    {
        public bool NewResult { get { return Result; } set {
            foreach (var e in children)
                {
                    CSwitch x = (CSwitch)e;
                    x.Result = value;
                    if (x is IGate)
                    {
                        ((IGate)x).NewResult = value;
                    }
                }
            tx = solve();
        } }
        public override bool Result { get { return base.Result; } set {
            base.Result = value;
        } }

        public AndGate(float x, float y) : base(x,y)
        {
        }

        private bool solve()
        {
            // With State false and children true, true, both match and 2 == 2 gives true; with no
            // children, 0 == 0 is also true.
            var c = children.Where(e => ((CSwitch)e).Result == !State).ToList();
            return c.Count == children.Count;
        }

        public override void update()
        {
            base.update();

            var c = children.Where(e => ((CSwitch)e).Result == !State).ToList();
            // Writes tx directly, so the setter's State inversion and timestamp are skipped.
            tx = solve();
        }
    }
}
