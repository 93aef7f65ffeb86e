/*
 * Holds the text, position, visibility, opacity, offsets and index of one notification, and the
 * constructor makes it visible at the given position.
 */
using Microsoft.Xna.Framework;

namespace NowherePatrol.Entities
{
    public class Notification
    {
        public string Text;
        public bool visible;
        public float x, y;
        public int index = 0;
        public float alpha = 1, offsetx = 0, offsety = 0;

        public Notification(string Text, float x, float y)
        {
            this.Text = Text;
            this.x = x;
            this.y = y;
            visible = true;
        }
    }
}
