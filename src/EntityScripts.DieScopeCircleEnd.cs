/*
 * Finishes a circle-in transition on a dying entity in one of two ways. The "yes" path flashes the
 * screen, fires a ring of shrink effects around the entity, plays an explosion and, when
 * multiplier exceeds 1, schedules staggered falling effects across the level. The "no" path
 * restores time scale at once and destroys the entity if remove is set.
 */
using System;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework;
using System.Linq;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol
{
    /// <summary>
    /// Entity Scripts and Cutscenes
    /// </summary>
    public partial class EntityScripts : Script
    {
        private sealed partial class DieScope
        {
        public void EndCircleIn_Yes()
        {
            // Time scale is restored through an alarm with delay 1 rather than immediately.
            Alarm.add(new Action(delegate() { Game1.TimeScale = 1f; }), 1);
            Global.WhiteFlash = new Vector2(1f, 0.02f);
            float dirstart = 90;
            float X = E.x + ox;
            float Y = E.y + oy;
            var ii = 16;
            // ii runs 15 down to 0, giving 16 directions 22.5 degrees apart starting at 90; for
            // example, ii = 4 gives 180.
            while (ii-- > 0)
            {
                if (ii % 2 == 0)
                    Scene.Emit.play(FX.Shrink, FP.array(X + w2, Y + h2, 3, dirstart + 360f / 16 * ii, 120), FX.FlashRepeatAnim, true);
                else
                    Scene.Emit.play(FX.Shrink, FP.array(X + w2, Y + h2, 3, dirstart + 360f / 16 * ii, 120), FX.FlashRepeatAnim, true);
            }
            NowherePatrol.Engine.Sound.explodebig.Play();

            if (multiplier > 1)
            {
                var M = E;
                float radvar = 0.5f;
                for (int ij = 0; ij < secamnt; ij++)
                {
                    var I = ij;
                    // The random offsets and index are captured per iteration, so each scheduled
                    // alarm keeps its own values.
                    var state2 = new
                    {
                        randxo = FP.randrange((uint)(M.levelWidth / 4), false),
                        randyo = FP.randrange((uint)(M.levelHeight / 4), false),
                        _i = I
                    };
                    Alarm.add(new Action(() =>
                    {
                        if (state2._i % 2 == 0)
                            radvar = Math.Max(0, radvar - 0.08f + FP.rand(100) * 0.01f);
                        Scene.Emit.play(falltest, FP.array(
                         M.x + M.levelWidth / 2 + state2.randxo + this.E.originX,
                         M.y + M.levelHeight / 2 + state2.randyo + this.E.originY,
                                radvar * 3f, 90f + ((FP.rand(90) * (state2._i % 2 == 0 ? 1 : -1)))
                                , 10f * 24f, 10f * 18f, 0.3f)
                            , FX.FlashRepeatAnim, true);
                    }), I * secamntdist);
                };
            }
        }

        public void EndCircleIn_No()
        {
            Game1.TimeScale = 1f;
            if(remove)
            {
                // canRemove is set before destroy is called.
                E.canRemove = true;
                E.destroy();
            }

        }
        }
    }
}
