/*
 * An enemy whose behaviour is filled in by a scene initializer chosen from its label, with
 * delegate fields as hooks for updates, rendering, damage, destruction, wall hits and phase
 * changes. Each update handles removal and pausing, waits until the initializer exists, detects HP
 * changes for PhaseChange and runs the base update. It then counts down an on-camera delay, steps
 * with stepmask and runs the scripts. The label must not be empty when the foe is added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace NowherePatrol.Entities {
    public class ScriptFoe : Enemy {
        /// <summary>
        /// The labels manual and event skip the initializer lookup.
        /// </summary>
        public const string MANUAL = "manual";
        public Image img;
        public object[] varProxy;
        public List<Entity.UPDATE> UpdateScripts = null;
        public Entity.UPDATE UpdateScript = null;
        public Action<float> damagedscript = null;
        public Action destroyscript = null;
        public Action HorizontalCollideScript = null;
        public Action VerticalCollideScript = null;
        /// <summary>
        /// HP at the last phase change, rounded; update measures HP changes against it.
        /// </summary>
        public float OLDHP = 0;
        public bool Changed = false;
        public Action PhaseChange = null;
        public List<Entity.RENDER> RenderScripts = null;
        public bool INITIALIZED = false;
        public int directionX = 1;
        public int delay = 10;
        /// <summary>
        /// True with the first constructor, where added sizes the mask and image to the level box.
        /// The mask constructor leaves img null, so alpha works only with the first constructor.
        /// </summary>
        bool newmask = true;
        public bool offset = true;
        public int Phase = 0;
        public int? QueuedState = null;
        public int index = 0;
        public float angle = 0;
        /// <summary>
        /// Position at the start of the last update, before this frame's step.
        /// </summary>
        public Vector2 prev;
        /// <summary>
        /// Set to take the foe out of the world on its next update.
        /// </summary>
        public bool removenextframe = false;
        /// <summary>
        /// While set, the foe skips its whole update and stays frozen.
        /// </summary>
        public bool PAUSE = false;
        public bool alive { get { return HP > 0 && world != null; } }
        public float alpha {
            get { return img.color.A / 255f; }
            // Clamped, then truncated by the byte cast: 1.5 gives 255, -0.2 gives 0 and 0.5 gives
            // 127.
            set { img.color.A = (byte)MathHelper.Clamp(value * 255f, 0, 255); }
        }
        public CollideType stepmask = CollideType.none;
        public ScriptFoe(float x, float y) : base(x, y, 100) {
            img = new Image(Game1.Request<Texture2D>("graphics/entity/mob/placeholder_chan"), new Rectangle(0, 0, 32, 32));
            graphic = img;
            offset = false;
            DEBUGDRAWOVERRIDE = false;
        }
        public ScriptFoe(float x, float y, Mask mask) : base(x, y, 100) {
            newmask = false;
            this.mask = mask;
            offset = false;
            DEBUGDRAWOVERRIDE = false;
        }
        public override void added() {
            if (label == "")
                throw new Exception("ScriptFoe can not have an empty label.\n\nThe label is used for the scripts.\nTry setting the label to `manual` if it's not from the level editor, baka.");
            // base.added runs only on this path. A 64-wide box with the 32-wide placeholder gives
            // scaleX 2.
            if(newmask) {
                base.added();
                mask = Polygon.Square(levelWidth, levelHeight);
                img.scaleX = (float)levelWidth / img.width;
                img.scaleY = (float)levelHeight / img.height;
            }
            // render and update read these lists, so added must run before either of them.
            UpdateScripts = new List<Entity.UPDATE>();
            RenderScripts = new List<Entity.RENDER>();
        }

        protected override void damaged(float dmg) {
            base.damaged(dmg);
            if (damagedscript != null)
                damagedscript(dmg);
        }

        public void setSpeed(float x, float y) {
            spd.X = x;
            spd.Y = y;
        }

        public override void render(SpriteBatch spritebatch) {
            base.render(spritebatch);
            if(RenderScripts.Count > 0)
                RenderScripts.ForEach(r => r(spritebatch));
        }

        protected override void horizontal() {
            // A script replaces the base collision response rather than adding to it.
            if (HorizontalCollideScript != null)
                HorizontalCollideScript();
            else
                base.horizontal();
        }

        protected override void vertical() {
            if (VerticalCollideScript != null)
                VerticalCollideScript();
            else
                base.vertical();
        }
        public override void destroy() {
            if (destroyscript != null)
                destroyscript();
            base.destroy();
        }
        public override void update() {
            // Checked before PAUSE, so a paused foe can still be removed.
            if (removenextframe) {
                FP.world.remove(this);
                return;
            }
            if (PAUSE)
                return;
            prev = Position;
            // The key is the text after the first $ as written, or else the lowercased label.
            // Bat$Swoop looks up SWOOP, passes Swoop to GetCreate and keeps the label Bat. With no
            // initializer yet, the update returns and tries again next frame.
            if(!INITIALIZED && label != "event" && label != MANUAL && label != "") {
                var lCase = label.Contains("$") ? label.Split('$')[1] : label.ToLower();
                if (Scene.Initializers != null && Scene.Initializers.ContainsKey(lCase.ToUpper())) {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    Scene.GetCreate(this, lCase);
                    label = label.Split('$')[0];
                    System.Console.WriteLine("{0} {1}", lCase, sw.Elapsed);
                } else return;
                INITIALIZED = true;
            }
            float dh = OLDHP - HP;
            // With OLDHP 100, HP 99.5 gives dh 0.5 and no change, while HP 99 gives 1 and sets
            // Changed; HP at or below 0 sets it too.
            if ((dh >= 1 || dh <= -1 || HP <= 0) && !Changed) {
                Changed = true;
            }
            if (Changed && PhaseChange != null) {
                PhaseChange();
                // Resetting OLDHP makes later changes count from this phase.
                OLDHP = (float)Math.Round(HP);
            }
            base.update();
            if ((dh <= 1 || dh >= -1 || HP == 0) && Changed)
                Changed = false;
            if (newmask) {
                img.shader = shader;
                img.x = x;
                img.y = y;
            }
            // The delay counts down only while the foe is on camera, so it sits idle until it has
            // been seen for that many updates.
            if (onCamera(0) && delay > 0)
                delay--;
            if (delay > 0)
                return;
            step(stepmask);
            if (UpdateScript != null)
                UpdateScript(this);
            // interupted holds back only the listed scripts, and an exception from one is caught
            // so the rest still run.
            if (UpdateScripts.Count > 0 && interupted <= 0)
                UpdateScripts.ForEach(u => {
                    try {
                        if (u != null)
                            u(this);
                    } catch {
                    }
                });
        }
    }
}
