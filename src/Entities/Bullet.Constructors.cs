using System;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Entities
{
    public partial class Bullet
    {
        /// <summary>
        /// Opcodes of a bullet script line, as BulletScript.parse writes them. 0 (label) and 7
        /// ("{") have no case of their own in parse and just step to the next line.
        /// </summary>
        public enum Instructions
        {
            OPERATE = 1,    // set
            ARG__JUMP = 2,  // do, go
            WAIT = 3,       // wait
            ARG__WAIT = 4,  // waitfor
            ARG__LOOP = 5,  // for
            ENDLOOP = 6,    // repeat
            JUMP = 8,       // }
            NOP = 9,        // blank line or comment
            SPAWNB = 10,    // create
            HALT = 11,      // pause
            EXIT = 12,      // destroy
            OVERRIDE = 13,  // override
            ARG__FUNC = 14  // func
        }

        /// <summary>
        /// The field a "set" line writes, as BulletScript.parse marks it.
        /// </summary>
        public enum Foperations
        {
            Angle = -1337,
            Speed = -1338,
            Bullet = -1339,
            Health = -1340,
            n = -1341
        }

        /// <summary>
        /// A bullet driven by the script registered under that name with Global.AddScript, run
        /// from its first line. A name that was never registered gives a bullet that removes itself
        /// silently on its first update.
        /// </summary>
        public Bullet(float x, float y, Graphic img, string script)
            : this(x, y, img, (Action)null)
        {
            Script = script;
            this.script = Global.scripts.Find(s => s.name == script);
            if (this.script == null || this.script.block == null)
            {
                Console.WriteLine("Bullet script \"{0}\" is not loaded", script);
                remove = true;
                emit = false;
                return;
            }
            block = this.script.block;
            storage = new int[block.Length, 3];
            line = 0;
            action = RunScript;
        }

        /// <summary>
        /// The child a "create" line spawns: same script, started at the label line, of the given
        /// kind.
        /// </summary>
        public Bullet(float x, float y, Graphic img, string script, int startLine, int kind)
            : this(x, y, img, script)
        {
            line = startLine;
            if (this.script != null)
                parseType(kind);
        }

        /// <summary>
        /// A bullet with no script; the caller gives it behaviour with SetEvent. kind and flags go
        /// to btype and bflags, emit says whether destroying it shows the spark and sound.
        /// </summary>
        public Bullet(float x, float y, Graphic img, int kind = 0, int flags = 0, bool emit = true)
            : this(x, y, img, (Action)null)
        {
            btype = kind;
            bflags = flags;
            this.emit = emit;
        }

        /// <summary>
        /// Position at the start of the latest update.
        /// </summary>
        public Vector2 previous;

        /// <summary>
        /// The script's speed (radius), and the velocity components.
        /// </summary>
        public float speed { get { return radius; } set { radius = value; } }
        public float xspeed { get { return spd.X; } set { spd.X = value; } }
        public float yspeed { get { return spd.Y; } set { spd.Y = value; } }
        public Vector2 cV { get { return spd; } }

        /// <summary>
        /// Horizontal stretch of the handle sprite.
        /// </summary>
        public float xscale { get { return handle_scaleX; } set { handle_scaleX = value; } }

        public void move(float dx, float dy)
        {
            x += dx;
            y += dy;
        }

        public bool collideTypes(CollideType type, float x, float y)
        {
            return touch(type, x, y);
        }

        public Entity collideWithTypes(CollideType type, float x, float y)
        {
            return collide(type, x, y);
        }

        public void setHitboxTo(Mask m)
        {
            mask = m;
        }

        public void setFrame(int frame)
        {
            if (handle != null)
                handle.frame = frame;
            else if (graphic is Spritemap)
                (graphic as Spritemap).frame = frame;
        }

        public void die(object cause)
        {
            destroy();
        }

        public void MANUALKILL()
        {
            destroy();
        }

        /// <summary>
        /// Sets the per-frame behaviour, and the render hook of renderer (this bullet when null).
        /// </summary>
        public void SetEvent(Action update, Entity renderer = null, RENDER render = null)
        {
            action = update;
            if (render != null)
                (renderer ?? this).RenderScript = render;
        }
    }
}
