/*
 * Fires a spinning, bouncing disc bullet from the player's position, or from a given point, and
 * adds it to the world. The action delegate runs its per-update physics: drift toward a
 * gravity-plus-bounce vertical speed, hits on enemies and wall probes one step ahead, ending the
 * bullet when its delay, bounce, speed or bounce count run low. OnHit reverses horizontal speed,
 * while OnWall flips vertical speed, decays the bounce values, boosts the first ricochet and may
 * spawn a second dial through a recursive call. RenderScript turns the sprite toward its velocity
 * and draws it with a white outline shader.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        #region Stellar Dialogue Bullet
        public static Bullet StellarDial(params float[] args)
        {
            // The closed dial is the first frame of the spray's disc on the items sheet.
            var img = new NowherePatrol.Engine.graphics.Image(Game1.Request<Texture2D>("graphics/entity/items_other"), new Rectangle(80, 216, 32, 32));
            img.centerOrigin();
            var dial = new Bullet(Scene.player.x, Scene.player.y, null) { type = CollideType.attack, mask = new NowherePatrol.Engine.masks.Circle(12, -12, -12) };
            img.scale = 0.75f;

            // Argument layout is args[0..1] direction, args[2] a flag whose negative sign sets HP
            // to 5, and args[3..4] a start position; any non-empty args must hold at least two
            // values.
            if (args.Length > 2)
            {
                if (FP.sign(args[2]) == -1) dial.HP = 5f;
            }

            if (args.Length > 4)
            {
                dial.x = args[3];
                dial.y = args[4];
            }

            var duplicate = args.Length > 2;
            // Without args, the aim is the component-wise product of Player.direction with a
            // vector chosen by the up and down inputs.
            var dir = args.Length > 0
                ? new Vector2(args[0], args[1])
                : (Player.direction *
                   new Vector2(Input.check(Controls.up) ? 0 : Input.check(Controls.down) ? 0 : 1,
                       Input.check(Controls.up) ? 1 : Input.check(Controls.down) ? -1 : 0));
            var angle = 0f;
            var secondangle = 0f;
            var delay = 16f;
            var spinspeed = 0.01f;

            float offsetangle = 0f;

            var didskip = false;
            bool bounceback = false;
            // Horizontal aim (1,0) gives (4, 0.2); vertical aims scale X by 16 and Y by 4.
            var defaultspeed = (dir.Y != 0
                ? new Vector2(dir.X * 4, dir.Y)
                : new Vector2(dir.X, 0.05f)) * 4;
            var bounce = 1.2f;
            var basegravity = -0.5f;
            var bouncecount = 5f;

            // Both are declared before the action lambda so it can call them; they are assigned
            // below, before the bullet is added to the world.
            System.Action OnHit = null, OnWall = null;
            dial.action = (bul) =>
            {
                offsetangle = Input.check(Controls.up) ? 90
                    : Input.check(Controls.down) ? 270
                    : 0;

                // -0.017453292 is -π/180, converting degrees to radians mirrored by facing.
                offsetangle *= -0.017453292f * Player.direction.X;
                delay--;

                // delay starts at 16, so the bullet lasts at most 16 updates; bouncecount reaches
                // 0 after five wall hits, before bounce (1.2 × 0.75⁵ ≈ 0.28) drops to 0.1.
                if (delay <= 0 || bounce <= 0.1f ||
                    Math.Abs(defaultspeed.X) <= 0.1f || bouncecount <= 0) bul.destroy();

                var enemy = (Entity)bul.collide(CollideType.hazard, bul.x, bul.y);

                if (enemy is NowherePatrol.Entities.Enemy && !(enemy as NowherePatrol.Entities.Enemy).IGNOREBULLETS)
                {
                    (enemy as NowherePatrol.Entities.Enemy).GetHit(bul);
                    OnHit();
                }
                // The wall check probes the next position (x + spd), so the bounce happens before
                // the bullet enters the wall.
                if (bul.collide(CollideType.level, bul.x + bul.spd.X, bul.y + bul.spd.Y) != null) OnWall();

                bul.priority -= 1;
                // Vertical speed moves by up to 0.5 per update toward basegravity + bounce, 0.7 at
                // first; horizontal speed eases toward a quarter of defaultspeed.X, such as 1 for
                // an X of 4.
                bul.spd.Y = FP.approach(bul.spd.Y, basegravity+bounce, 0.5f);
                bul.spd.X = FP.approach(bul.spd.X, defaultspeed.X/4, 0.05f);
                spinspeed = FP.approach(spinspeed, 0, 0.02f);
                angle -= spinspeed * -0.017453292f;
                secondangle -= spinspeed * 1.5f * -0.017453292f;
                img.scale = 0.75f;
                // The sprite stretches with speed, closing 10% of the gap to its target scale each
                // update.
                img.scaleY = FP.lerp(img.scaleY, 0.5f + Math.Abs(bul.spd.Y) * 0.1f, 0.1f);
                img.scaleX = FP.lerp(img.scaleX, 0.75f + Math.Abs(bul.spd.X) * 0.25f, 0.1f);
                img.visible = (true);
            };

            OnHit = () =>
            {
                img.visible = (false);
                if (Sound.slash.Playing == false)
                {
                    Sound.slash.Volume = Sound.VOLUMEVERYLOW;
                    Sound.slash.Play();
                }

                // Reversing horizontal speed makes the disc rebound off the enemy.
                dial.spd.X *= -1;

                Scene.Emit.play(FX.HitPuff, FP.array(new float[] { dial.x + FP.randrange(8), dial.y + FP.randrange(8) }), FX.HitPuffAnim, true);
                img.scaleY = 1f;
            };

            OnWall = () =>
            {
                img.visible = false;
                if (Sound.slash.Playing == false)
                {
                    Sound.slash.Volume = Sound.VOLUMEVERYLOW;
                    Sound.slash.Play();
                }

                img.scaleY = 1f;
                defaultspeed.X *= 0.8f;
                dial.spd.Y *= -1;
                bounce *= 0.75f;
                bouncecount -= 1;


                // Only a dial created with three or more args spawns one copy, at its first wall
                // hit; the copy's zero direction gives defaultspeed (0, 0.2), so its X meets the
                // destroy test on its first update.
                if (duplicate)
                {
                    duplicate = false;
                    StellarDial(0, 0, -1f, dial.x, dial.y);
                }

                // The first wall hit triples horizontal speed, or multiplies it by six when dir.Y
                // is -1, and makes gravity 1.5 times stronger.
                if (!didskip)
                {
                    didskip = true;

                    if (bounceback)
                    {
                        dial.spd.X *= -3 * (dir.Y != -1 ? 1 : 2);
                    }
                    else
                    {
                        dial.spd.X *= 3 * (dir.Y != -1 ? 1 : 2);
                    }
                    basegravity *= 1.5f;
                    dial.spd.Y *= 0.7f;
                    dial.HP = 5f;

                }
                Scene.Emit.play(FX.HitPuff, FP.array(new float[] { dial.x + FP.randrange(8), dial.y + FP.randrange(8) }), FX.HitPuffAnim,
                    true);
                Scene.Emit.play(FX.Slash, FP.array(new float[] { dial.x + FP.randrange(8), dial.y + FP.randrange(8) }), FX.SlashAnim,
                    true);
            };

            dial.RenderScript = (T) =>
            {
                // Atan2 of velocity turns the sprite to face its direction of travel.
                img.angle = (float) Math.Atan2(dial.spd.Y, dial.spd.X);
                img.shader = NowherePatrol.Entities.Global.Outline;
                NowherePatrol.Entities.Global.Outline.Parameters["outlinecolor"].SetValue(Color.White.ToVector4());
                img.render(T);
                img.x = dial.x;
                img.y = dial.y;
            };
            FP.world.add(dial);

            return dial;
        }
        #endregion
    }
}
