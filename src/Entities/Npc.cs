/*
 * A character whose look and behaviour come from a preset picked by a level metadata line; the
 * preset builders swap the sprite and push per-frame callbacks into updateVoid. Each update runs
 * those callbacks, and when the player overlaps it and presses Space it opens a textbox with the
 * first property value. Damage is passed on to the damagedVoid hooks, and render draws the image
 * at the entity's position before calling renderVoid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Steamworks;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework.Input;

namespace NowherePatrol.Entities
{
    public class Npc : Enemy
    {
        /// <summary>
        /// Stays null until a preset calls initialize, and update skips it while null; update
        /// ignores the object each callback returns.
        /// </summary>
        public List<Func<Npc, object>> updateVoid = null;
        public func renderVoid = null;
        public List<func> damagedVoid = new List<func>();
        public Spritemap image = null;
        public delegate void func(Npc npc);
        private bool init = false;
        public Npc(float x, float y) : base(x, y, 99999)
        {
            this.layer = -3;
            this.mask = Polygon.Square(16, 16);
            this.image = new Spritemap(Game1.Request<Texture2D>("graphics/entity/npc"), 16, 16, null);
            type = NowherePatrol.Engine.CollideType.none;
            debugDraw = false;
        }



        /// <summary>
        /// The first word picks a preset without regard to case, and garbanzo shares the halbirt
        /// builder; unknown words do nothing. A trigger line needs three words, because trigger hit
        /// &lt;text&gt; reads line[1] and line[2] and adds a hook that shows the text when
        /// damagedCheck is 0.
        /// </summary>
        public override void InputMeta(string[] line)
        {
            switch (line[0].ToLower()) {
                case "jar":
                    NPC_JAR(this);
                    break;
                case "halbirt":
                    NPC_Halbirt(this);
                    break;
                case "garbanzo":
                    NPC_Halbirt(this);
                    break;
                case "humphrey":
                    NPC_Humphrey(this);
                    break;
                case "lumpy":
                    NPC_Lumpy(this);
                    break;
                case "trigger":
                    switch(line[1].ToLower()) {
                        case "hit":
                            // The lambda keeps the parsed line, so the text is fixed when the
                            // metadata is read.
                            damagedVoid.Add((npc) => {
                                if(npc.damagedCheck == 0)
                                    FP.world.add(new Textbox(line[2]));
                            });
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        protected override void damaged(float dmg)
        {
            base.damaged(dmg);
            // Hooks run after the base damage handling, in the order they were added.
            foreach (var action in damagedVoid)
                action(this);
        }
        public override void render(SpriteBatch spritebatch)
        {
            base.render(spritebatch);
            if (image != null)
            {
                // The image is moved to the entity every frame, so presets only set its origin and
                // offset.
                image.x = this.x;
                image.y = this.y;
                image.render(spritebatch);
            }
            if (renderVoid != null)
                renderVoid(this);
        }
        public override void update()
        {
            base.update();
            if (!init) {
                init = true;
                Textbox tb;
                // First() throws when property is empty, so every Npc needs at least one property.
                FP.world.add(tb = new Textbox(property.First().Value, this));
                FP.world.remove(tb);
            }
            // With several Npcs, the marker ends up at whichever one updated last.
            Global.MARKER = new Vector2(x, y);
            if (collide(CollideType.player, x, y) != null)
            {
                if (Input.pressed(Keys.Space))
                {
                    FP.world.add(new Textbox(property.First().Value, this));
                }
            }
            if (updateVoid != null)
            {
                // Callbacks must not add to or remove from updateVoid, because the List enumerator
                // throws when the list changes during the loop.
                List<Func<Npc, object>>.Enumerator it = updateVoid.GetEnumerator();
                while (it.MoveNext())
                    it.Current(this);
            }
            
        }

        public static void NPC_Humphrey(Npc npc)
        {
            // initialize must come first: updateVoid is null until then, and Add would throw.
            initialize(npc);
            
            // Humphrey uses the 128×64 strip at y 128 of the npc sheet, cut into 64×64 frames.
            npc.image = new Spritemap(Game1.Request<Texture2D>("graphics/entity/npc"), new Rectangle(0, 128, 128, 64), 64, 64, null);
            npc.image.centerOrigin();
            npc.image.center00();
            npc.image.origin.Y = 48;
            npc.image.offset.X -= 16;
            npc.updateVoid.Add(BreatheAnimation);
            npc.image.Sprite = true;
            Console.WriteLine("Humph");
        }
        public static void NPC_Lumpy(Npc npc)
        {
            initialize(npc);

            // Lumpy takes the strip at y 192 and, unlike the other presets, sets no Sprite flag.
            npc.image = new Spritemap(Game1.Request<Texture2D>("graphics/entity/npc"), new Rectangle(0, 192, 128, 64), 64, 64, null);
            npc.image.centerOrigin();
            npc.image.center00();
            npc.image.origin.Y = 48;
            npc.image.offset.X -= 16;
            npc.updateVoid.Add(BreatheAnimation);
        }

        public static void NPC_JAR(Npc npc)
        {
            initialize(npc);
            npc.image = new Spritemap(Game1.Request<Texture2D>("graphics/entity/mob/mob_sheet_1"), new Rectangle(0, 32, 64, 64), 64, 64, null);
            // Jar gets a 32×32 mask with 0 and 12 as extra arguments. It is also shifted 8 px down
            // and given 500 HP, with frame 0 as idle and frame 1 as hurt.
            npc.mask = Polygon.Square(32, 32, 0, 12);
            npc.image.centerOrigin();
            npc.image.center00();
            npc.image.origin.Y = 48;
            npc.image.offset.X -= 16;
            npc.y += 8;
            npc.image.Sprite = false;
            npc.image.add("idle", FP.array(0), 1);
            npc.image.add("hurt", FP.array(1), 1);
            npc.image.play("idle");
            npc.HP = 500;
            Console.WriteLine("Banzo");
            npc.updateVoid.Add(BreatheAnimation);
            // While hit, the sprite shows the hurt frame and its scale switches between 1.2 and
            // 1.1 by blink parity. Otherwise it shows idle and FP.approach moves the scale toward
            // 1 with 0.025.
            npc.updateVoid.Add((_npc) =>
            {
                _npc.image.shader = _npc.shader;
                if (_npc.hit)
                {
                    _npc.image.play("hurt");
                    _npc.image.scale = _npc.blink % 2 == 0 ? 1.2f : 1.1f;
                    // Between 400 and 490 HP, and only while no damage hooks are set, each hit
                    // frame takes one more HP (490 becomes 489) and turns the sprite toward the
                    // player.
                    if(_npc.HP <= 490 && _npc.damagedVoid.Count == 0 && _npc.HP >= 400)
                    {
                        _npc.HP-=1;
                        _npc.image.effect = NowherePatrol.Entities.Npc.Sight(npc);
                    }

                    if (_npc.HP <= 398 && _npc.HP > 300)
                    {
                        Alarm.add(new alarmArg((15 + FP.rand(30))/60f, () =>
                        {
                        }));
                    }
                }
                else
                {
                    _npc.image.play("idle");
                    _npc.image.scale = FP.approach(_npc.image.scale, 1, 0.025f);
                }
                return _npc;
            });
        }

        /// <summary>
        /// Halbirt gets the strip at y 64 and a 32×32 mask, and unlike Jar it faces the player on
        /// every update.
        /// </summary>
        public static void NPC_Halbirt(Npc npc)
        {
            initialize(npc);

            npc.image = new Spritemap(Game1.Request<Texture2D>("graphics/entity/npc"), new Rectangle(0, 64, 128, 64), 64, 64, null);
            npc.mask = Polygon.Square(32, 32);
            npc.image.centerOrigin();
            npc.image.center00();
            npc.image.origin.Y = 48;
            npc.image.offset.X -= 16;
            npc.image.Sprite = true;
            npc.image.add("idle", FP.array(0), 1);
            npc.image.add("hurt", FP.array(1), 1);
            npc.image.play("idle");
            Console.WriteLine("Banzo");
            npc.updateVoid.Add(BreatheAnimation);
            npc.updateVoid.Add(_npc =>
            {
                _npc.image.shader = _npc.shader;
                _npc.image.effect = NowherePatrol.Entities.Npc.Sight(npc);
                if (_npc.hit)
                {
                    _npc.image.play("hurt");
                    _npc.image.scale = _npc.blink % 2 == 0 ? 1.2f : 1.1f;
                }
                else
                {
                    _npc.image.play("idle");
                    _npc.image.scale = FP.approach(_npc.image.scale, 1, 0.025f);
                }
                return _npc;
            });

        }

        /// <summary>
        /// Replaces the list, so callbacks from an earlier preset are dropped.
        /// </summary>
        static void initialize(Npc npc)
        {
            npc.updateVoid = new List<Func<Npc, object>>();
        }

        static object BreatheAnimation(Npc npc)
        {
            // scaleY follows the sine and scaleX the cosine of half Game1.t. Each stays between
            // 0.95 and 1.05, so the sprite squashes one way while it stretches the other.
            var t = Game1.t * 0.5f;
            npc.image.scaleY = (float)(Math.Sin(t % 180) / 20 + 1);
            npc.image.scaleX = (float)(Math.Cos(t % 180) / 20 + 1);
            return npc;
        }

        public static Microsoft.Xna.Framework.Graphics.SpriteEffects Sight(Entity npc)
        {
            // Unflipped only when the player is more than 16 px right of npc.x: with npc.x 100, a
            // player at 117 gives None and one at 116 gives FlipHorizontally.
            return Scene.player.x > npc.x + 16 ? Microsoft.Xna.Framework.Graphics.SpriteEffects.None : Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
        }
    }
}
