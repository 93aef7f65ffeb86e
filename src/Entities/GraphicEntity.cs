/*
 * Wraps a Graphic in an entity at the origin on layer -10 unless a layer is given. A nonzero time
 * adds an alarm of time/60 that removes the entity from FP.world.
 */
using NowherePatrol.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Entities
{
    public class GraphicEntity: Entity
    {
        public GraphicEntity(Graphic graphic,int time=0,int layer=0):this(graphic,time)
        {
            this.layer = layer;
        }
        public GraphicEntity(Graphic graphic, int time = 0) : base(0, 0, graphic)
        {
            this.layer=-10;
            if(time!=0)
            {
                float milli = time / 60.0f; 
                Alarm.add(new alarmArg(milli,()=>FP.world.remove(this)));
            }
        }
    }
}
