/*
 * A door entity that moves the player to a linked position. When added, it reads its target level
 * and coordinates from the first link container; on each update, a Door whose parent is also a
 * Door points the pair at each other's positions. Pressing down while a grounded player overlaps
 * the door opens it: a target in the current room moves the player at once, and any other target
 * adds a Fader whose callback sets the Scene reset fields. TouchDoor opens on contact after a
 * delay instead of on a key press.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public class Door : Entity
    {
        String level = "";
        public int newX = 0, newY = 0;
        /// <summary>
        /// Static and shared by every door, so after any door opens, none can open again until down
        /// is released.
        /// </summary>
        public static bool opened = false;
        bool _added = false;
        public Door(float x, float y)
            : base(x, y)
        {
            Image i = new Image(Game1.Request<Texture2D>("graphics/entity/scene"), new Rectangle(0, 32,32,32));
            addGraphic(i);
            i.x = x; i.y = y;
            type = CollideType.door;
            opened = false;
            setHitbox(32 - 9, 32 - 0, 4, 0);
            layer = -2;
            debugDraw = false;
        }
        public override void added()
        {
            // With no link container, level stays empty and the new coordinates stay 0.
            if (LinkContainers.Count > 0)
            {
                level = LinkContainers[0].level;
                newX = int.Parse(LinkContainers[0].x);
                newY = int.Parse(LinkContainers[0].y);
            }
            base.added();
        }
        public override void update()
        {
            if(!_added)
            {
                _added = true;
                // Runs once, on the first update rather than when the door is added.
                PopulateFamily();
            }
            // Links paired doors both ways, so each one's target is the other's position.
            if (parent != null && parent is Door)
            {
                newX = (int)parent.x;
                newY = (int)parent.y ;
                var d = parent as Door;
                d.newX = (int)x;
                d.newY = (int)y;
            }
            Player p;
            if (collide(CollideType.player, x, y) != null)
                p = collide(CollideType.player, x, y) as Player;
            else p = null;

            if (Input.released(Controls.down)) opened = false;
            if (Input.pressed(Controls.down) && p != null && p.onGround && !opened && Global.ENABLE == ControlState.enabled)
            {
                open(p);
            }
        }
        protected void open(Player p = null)
        {
            // Compares the target level with the current room name to choose between moving the
            // player now and fading out to a reset.
            Func<object> m = level == Scene.LevelRoomName ? (Func<object>)sameLevel : resetLevel;
            opened = true;
            if (m == resetLevel) FP.world.add(new Fader(true, m, 15));
            else m();
        }
        object sameLevel()
        {
            // The player lands 16 pixels to the right of the target position.
            Scene.player.x = Convert.ToInt32(newX) + 16;
            Scene.player.y = Convert.ToInt32(newY);
            return null;
        }
        object resetLevel()
        {
            Console.WriteLine("test my penis");
            Scene.fadeOut = 3;
            Scene.reset = true;
            Scene.newLevel = level;
            Scene.newPosition = new Vector2((float)newX, (float)newY);
            // Reads the password from the first link container.
            Scene.levelID = LinkContainers[0].password;
            return null;
        }

    }

    public class TouchDoor : Door
    {
        /// <summary>
        /// Static and reset to 10 whenever a TouchDoor is built; every TouchDoor update steps it,
        /// so with two TouchDoors it falls by 2 per frame.
        /// </summary>
        public static float touchdelay;
        public TouchDoor(float x, float y) : base(x, y)
        {
            touchdelay = 10f;
        }

        /// <summary>
        /// Does not call Door.update, so it skips PopulateFamily and parent linking and uses the
        /// targets read in added.
        /// </summary>
        public override void update()
        {
            Player p;
            if (collide(CollideType.player, x, y) != null)
                p = collide(CollideType.player, x, y) as Player;
            else p = null;

            if (Input.released(Controls.down)) opened = false;
            // The countdown runs only while the player overlaps no door, so after going through
            // one the player must be clear of all doors before another opens.
            if (Scene.player.collide(CollideType.door, Scene.player.x, Scene.player.y) == null)
                touchdelay = FP.approach(touchdelay, 0, 1);
            if(touchdelay == 0)
            {
                opened = false;
            }
            if (touchdelay == 0 && p != null && !opened && Global.ENABLE == ControlState.enabled)
            {
                // Restarting the delay at 10 blocks any touch door from firing again at once.
                touchdelay = 10;
                open(p);
            }
        }
    }
}
