/*
 * Builds the Bell boss as a scripted ScriptFoe whose whole state lives in local variables of Bell,
 * shared by the step, draw and state-machine closures. BellStep runs each tick. It drags two ropes
 * and the two weakness foes hanging from them, keeps the boss at a camera-relative target and,
 * while active, takes the next action code from a per-phase list. populate turns each code into a
 * batch of SceneEvents that move desiredX/desiredY, spawn bullets or flip the draw layer; a
 * trailing event clears QueuedState so the next code can be taken. populate is assigned only
 * inside the WhileThen factory, so BellStep needs that factory to have run before it dequeues an
 * action. BellDraw renders the light, mirrored wings, masked back, body, rope links and hands from
 * the same shared values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Image = NowherePatrol.Engine.graphics.Image;
using Poly2Tri;


namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        #region BELL
        /// <summary>
        /// Wraps the entity in a Step/WhileThen/Draw chain and passes it to Add. entity must be a
        /// ScriptFoe: the as-cast otherwise leaves E null, and every closure below dereferences E.
        /// </summary>
        bool Bell(Entity entity)
        {
            ScriptFoe E = entity as ScriptFoe;
            Player p = Scene.player;
            Image light = null;
            Spritemap body = null;
            Image back = null;
            Texture2D yaranaika = null;
            Texture2D yaranaika2 = null;
            Image link = null;
            Image wing = null;
            Spritemap hand = null;
            // Chooses which list BellStep loads once actions runs empty. -1 queues the transition
            // pair and steps to 0, 0 queues nothing, and 1 to 5 each have a list. populate raises
            // it on codes 0 and 17 and on the int.MinValue sentinel.
            int Phase = 0;
            // "moving" makes BellStep steer E toward desiredX/desiredY and speeds up the rope
            // welds. Dash codes set "other" so their own events steer E.x instead. An empty string
            // becomes "moving" on the next active step.
            string state = "";
            bool activated = false;
            bool started = false;
            // BellStep moves these back onto their anchors each active step: a and b onto the two
            // weakness foes, c onto the shot point. Each one is skipped once its remove flag is
            // set.
            Bullet a = null, b = null, c = null;
            // Offset from E.Position where the chain and attack bullets spawn and where ShotWarn
            // draws the charge warning.
            Vector2 ShotPoint = new Vector2(-16, -8);
            // Any nonzero value makes shotcharge build up through convert; 0 lets it decay by
            // World.Elapsed per step. Codes 14 and 12/13 reset it to 0, code 15 and the single-bit
            // codes set it to 1.
            int charge = 0;
            // Flips between 1 and -1 in the dash codes 32 to 34. At -1 the boss is drawn on layer
            // -2 at scale 1 and takes bullets; at 1 it is drawn on layer 3 at scale 0.75 and
            // ignores them.
            int layer = 1;
            float shotcharge = 0;
            float percent = 0, inversepercent = 0;

            // Camera-relative target. BellStep centres E horizontally on cam.x + desiredX, with a
            // ±16 cosine sway, and eases E.y toward cam.y + desiredY - 32 plus an 8-pixel bob.
            float desiredX = 0, desiredY = 0;
            // Step counters raised once per BellStep; t drives the slow cosine sway and the rope
            // weld orbit.
            float t = 0, bullett = 0;

            // deltat moves between 0 and 1 by World.Elapsed per step. tsign flips once deltat
            // leaves that range, so it overshoots by at most one step before turning back.
            float deltat = 0, tsign = 1;

            // Until this is true, the HP bar shows 0 and the whole attack block in BellStep stays
            // off, even when activated is set.
            bool updatehp = false;
            Func<int, SceneEvent[]> populate = null;
            // 0 lets BellStep hand out the next action code; any other value is the code being
            // played. -1 suspends the attack-queue block in BellStep and turns on the jump timer
            // in the WhileThen tick.
            int QueuedState = 0;
            SceneEventHandler se = null;

            // Pending action codes, consumed from the front. The Phase switch refills it only when
            // it is empty, so a list always plays to its end before the next phase's list loads.
            List<int> actions = null;

            float jumpdelayghost = 0;

            // amnt is set to 0 on every active step, so the jump thresholds built from it (60 *
            // amnt * 2 and similar) come out as 0.
            float dir = 0, jump = 0, jumpdelay = 0, amnt = 0, movespeed = 0;
            float xdif = 0, ydif = 0, prevx = 0, prevy = 0, xt = 0, yt = 0;
            // Shared easing clock. Each movement code resets it to 0, then its events add
            // World.Elapsed and feed it to an Easing curve, so two overlapping moves would both
            // advance and read the same bt.
            float bt = 0;
            List<ScriptFoe> weakness = null;
            ScriptFoe firstWeakness = null, secondWeakness = null;
            // Ropes hanging from the boss's left and right sides. Their WeldVector ends carry the
            // weakness foes while those have INDEX.Y == 1, and BellDraw draws a link sprite at
            // each point mass.
            Rope lefty = null, righty = null;
            // Looked up by the name "CAM" on the first active step and left null before that,
            // which is why the AmbientSpeed update below checks it.
            CameraLock cam = null;

            // Per-tick update. The order matters: weakness positions are set from the ropes before
            // bullets a and b copy them, and cam is fetched before Bullet.ambientspeed reads it.
            void BellStep(Entity _e)
            {
                // The boss takes 1.5 times damage in every phase except 5, where the multiplier
                // drops to 1.
                E.DMGMODIFIER = Phase == 5 ? 1f : 1.5f;
                if (updatehp) SetBossHP(E.HP, Phase, E.MAXHP);
                else SetBossHP(0, Phase, E.MAXHP);
                // xt grows by 0.125 plus 0.3 times the absolute horizontal move, and yt by 0.025
                // plus 0.25 times the signed vertical move. Moving 4 pixels right adds 0.125 + 1.2
                // = 1.325 to xt, so BellDraw's wing cosines cycle faster while the boss travels.
                xdif = E.x - prevx;
                xt += 0.125f + (float)Math.Abs(xdif * 0.3f);
                ydif = E.y - prevy;
                yt += 0.025f + ydif * 0.25f;
                prevx = E.x;
                prevy = E.y;
                if (cam != null) Global.AmbientSpeed = cam.speed.X;
                // Counts i = 1 then 0, so weakness must hold at least two foes.
                for (int i = 2; i-- > 0;)
                {
                    weakness[i].debugDraw = true;
                }
                // A weakness is pinned to its rope end only while INDEX.Y is 1. Code 27 clears
                // that flag to move a foe freely and sets it back to 1 afterwards.
                if (firstWeakness.INDEX.Y == 1)
                    firstWeakness.Position = lefty.WeldVector;
                if (secondWeakness.INDEX.Y == 1)
                    secondWeakness.Position = righty.WeldVector;
                // xx and yy are half the scaled level size. Each rope anchor moves halfway per
                // step toward the boss's left or right edge (E.x or E.x + 2 * xx) at mid height.
                float xx = (E.levelWidth / 2) * E.img.scale;
                float yy = (E.levelHeight / 2) * E.img.scale;
                lefty.x = FP.lerp(lefty.x, E.x, 0.5f);
                lefty.y = FP.lerp(lefty.y, E.y + (yy), 0.5f);
                righty.x = FP.lerp(righty.x, (E.x + (xx) * 2), 0.5f);
                righty.y = FP.lerp(righty.y, E.y + (yy), 0.5f);
                lefty.layer = righty.layer = E.layer - 1;
                // The loop runs over lefty's point masses and indexes righty with the same i, so
                // righty needs at least as many. The weld lerps sit inside the loop, so they run
                // once per point mass each step.
                for (int i = 0; i < lefty.pointMasses.Count; ++i)
                {
                    // A steady 0.3-per-step downward pull on every point mass, which makes the
                    // ropes sag.
                    lefty.pointMasses[i].y += 0.3f;
                    righty.pointMasses[i].y += 0.3f;
                    float dist = 0.05f;
                    // Weld ends follow their target three times faster (0.009 versus 0.003 per
                    // pass) while the boss is in the "moving" state.
                    float speed = state != "moving" ? 0.003f : 0.009f;
                    // The weld target circles the boss position with a radius of 5% of the half
                    // level size. The phase advances by 0.02 rad per step of t, and the left and
                    // right ropes use swapped sin/cos so they orbit out of step.
                    lefty.WeldVector = FP.lerp(lefty.WeldVector, new Vector2(E.x + (E.levelWidth / 2) * (float)Math.Cos(t * 0.02) * dist, (E.y + (E.levelHeight / 2) * (float)Math.Sin(t * 0.02) * dist)), speed);
                    righty.WeldVector = FP.lerp(righty.WeldVector, new Vector2(E.x + E.levelWidth * E.img.scale + (E.levelWidth) * (float)Math.Sin(t * 0.02) * dist, (E.y + (E.levelHeight / 2) * (float)Math.Cos(t * 0.02) * dist)), speed);
                }
                // The boss can only be hit while activated; the startup and inactive blocks below
                // set this again.
                E.collidable = activated;
                // percent is the fraction of HP lost and inversepercent the fraction left. At 30
                // of 120 HP, the ratio 0.25 gives percent 0.75 and inversepercent 0.25.
                percent = FP.lerp(1, 0, (float)E.HP / (float)E.MAXHP);
                inversepercent = FP.lerp(0, 1, (float)E.HP / (float)E.MAXHP);
                t++;
                bullett++;
                // The player camera blends toward a point 32 pixels on the far side of the boss
                // from the player, using dir from the previous step.
                p.SecondCenter = true;
                Player.SecondCameraPos = E.Position + new Vector2(-dir * 32, 0);
                // The attack logic runs only while the boss is alive, activated and showing its
                // HP.
                if (E.HP > 0 && activated && updatehp)
                {
                    // Below a quarter of max HP, the boss blinks every floor(10 + inversepercent *
                    // 20) scene ticks. At 20% HP that is floor(14), so it blinks every 14 ticks,
                    // and the interval shortens as HP drops.
                    if (E.HP < E.MAXHP / 4 && Scene.t % Math.Floor(10 + inversepercent * 20) == 0 && state != "dying")
                    {
                        E.blink = 2;
                    }

                    if (a != null && !a.remove)
                    {
                        a.x = firstWeakness.x;
                        a.y = firstWeakness.y;
                    }
                    if (b != null && !b.remove)
                    {
                        b.x = secondWeakness.x;
                        b.y = secondWeakness.y;
                    }
                    if (c != null && !c.remove)
                    {
                        c.x = E.x + ShotPoint.X;
                        c.y = E.y + ShotPoint.Y;
                    }
                    // Starts a 120-step jump count when the player's y plus 8 is less than E.y and
                    // no jump count is already running.
                    if (FP.sign(Scene.player.y + 8 - E.y) == -1 && jump == 0) jump = 120;
                    amnt = 0;
                    // Draw layer, scale and bullet immunity are derived from layer every step, so
                    // flipping layer in a dash event is enough to move the boss between foreground
                    // and background.
                    E.layer = layer == -1 ? -2 : 3;
                    E.img.scale = layer == 1 ? 0.75f : 1f;
                    // Fetched here rather than at setup. Every line below uses cam, so the "CAM"
                    // entity must exist by the first active step.
                    if (cam == null)
                        cam = FP.GetEntity("CAM") as CameraLock;
                    // Each active step, bullets take the camera's scroll speed, the camera's
                    // newspdx is set to 0.5, the player's own ambient drift is zeroed and the
                    // camera loops over the level.
                    Bullet.ambientspeed = cam.speed.X;
                    cam.newspdx = 0.5f;
                    p.ambientspeed = 0;
                    cam.loop = LoopType.Level;
                    E.ishazard = false;
                    E.IGNOREBULLETS = !(layer == -1);
                    // While QueuedState is -1, this block is skipped, so no movement or dequeuing
                    // happens and only the WhileThen tick acts.
                    if (QueuedState != -1)
                    {
                        jumpdelay = 0;
                        // With amnt at 0, the threshold is 0, so jumpdelayghost goes back to 0 on
                        // each pass through here.
                        if (jumpdelayghost >= 60 * amnt * 2)
                            jumpdelayghost = 0;
                        if (state == "") state = "moving";
                        if (state == "moving")
                        {
                            // deltat ping-pongs between 0 and 1, and circInOut maps it to a -8 to
                            // 8 vertical bob around the target height. E.y closes 10% of the
                            // remaining gap per step.
                            deltat += tsign * World.Elapsed;
                            if (deltat > 1 || deltat < 0) tsign *= -1;
                            E.y = FP.lerp(E.y, (cam.y + desiredY - 32 + FP.lerp(-8, 8, Easing.circInOut(deltat))), 0.1f);
                            // E.x moves toward the point that centres the boss on cam.x +
                            // desiredX. The step is limited to twice the camera speed, so a
                            // stopped camera also stops this follow.
                            E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, (cam.speed.X) * 2);
                            movespeed = E.spd.X;
                            // dir is -1, 0 or 1 depending on which side of the boss centre the
                            // player is on. Chain and phase bullets copy it into their index.
                            dir = FP.sign(p.x - (E.x + E.levelWidth / 2));
                        }

                        // Starts the next code only when nothing is playing. The events from
                        // populate go into se first, then the code is removed from the queue, and
                        // a final event queued after them sets QueuedState back to 0 so the
                        // following code is taken.
                        if (actions.Count > 0 && QueuedState == 0)
                        {
                            int act = actions.First();
                            QueuedState = act;
                            se.AddList(populate(QueuedState));
                            actions.RemoveAt(0);
                            se.Add(Events.EasyEvent(1, null, null, () => { QueuedState = 0; }));
                        }
                        else
                            if (actions.Count == 0)
                            switch (Phase)
                            {
                                // Transition list: code 14 fires a bullet, then the int.MinValue
                                // sentinel deactivates the boss and raises Phase again. The
                                // Phase++ here takes -1 to 0 right away.
                                case -1: //phase transition
                                    actions = new List<int> { 14, int.MinValue };
                                    Phase++;
                                    break;
                                case 0:
                                    break;
                                case 1:

                                    // Each entry is passed whole to populate. Only the exact
                                    // values listed there produce events, and any other value adds
                                    // just the delayed return to "moving".
                                    actions = new List<int> { 7, 1, 9216, 10240, 5,
                                                                3, 8, 9248, 67119104, 67118096,
                                                                3, 1, 6, 9248, 67119104, 67118096,
                                                                3, 2, 7, 1, 2106368,
                                                                3, 2107392, 5, 9248, 67119104, 67118096, 3, 9248, 2107392, 2106384,
                                                                5,
                                                                14};
                                    break;
                                case 2:
                                    // FP.choose is evaluated when the list is built, so each
                                    // refill of this phase picks one of the two codes for that
                                    // pass.
                                    actions = new List<int> {
                                        5242880, 5, 9248, 16787456, 16786448, 3,
                                        5242880, 5, 9248, 16787456, 16786448, 3,
                                        5242880, 5, 9248, 16787456, 16786448, 3,
                                        1, 1,
                                        2106368, 3, 2107392, 5, 9248, 67119104, 67118096, 3, 9248, 16787456, 16786448, 3,
                                        14,
                                     FP.choose(8, 6)
                                    };
                                    break;
                                case 3:
                                    actions = new List<int>
                                    {
                                        1, 1120, 1680, 1312, 2128, 2720, 2320, 8, 1, 2, 6, 7,
                                        2192, 1184, 2192, 1104, 2832, 1104, 2832, 3,
                                        14, 9248, 67119104, 67118096, 3, 9248, 16787456, 16786448, 5
                                    };
                                    break;
                                case 4:
                                    actions = new List<int> {
                                        9248, 536881152, 536880144, 3,
                                        1073751040, 3,
                                        1073752064,
                                        5,
                                        9248, 16787456, 16786448, 3,
                                        1073752064, 3, 1073751040,5,
                                        9248, 16787456, 16786448, 3,
                                        9248, 1073752064, 1073751056, 5,
                                        1,
                                         FP.choose(8, 6),
                                         2,
                                         1073751040, 3, 1073752064,5,
                                         9248, 16787456, 16786448, 3,
                                         1073752064, 3, 1073751040,5,
                                         1, 14

                                    };
                                    break;
                                // Final phase list. It is the only one that contains code 15,
                                // which sets charge to 1.
                                case 5:
                                    actions = new List<int>
                                    {
                                        9248, 10272,
                                        1, 1, 1,
                                        33563664, 33564688,
                                        15, 4
                                    };
                                    break;
                            }
                    }
                    // The jump count set above falls by 1 per active step until it reaches 0.
                    if (jump > 0)
                        jump = FP.approach(jump, 0, 1);
                }
                // Runs once, on the first step where activated is true: it primes the jump
                // counters at 1200 and starts the persistent event handler that plays the queued
                // events.
                if (activated && !started)
                {
                    E.collidable = true;
                    jumpdelay = 1200;
                    jumpdelayghost = 1200;
                    started = true;
                    se.Persistent = true;
                    se.Start();
                }
                // The jump counters advance only while the boss is in the "moving" state.
                if (state == "moving")
                {
                    jumpdelay++;
                    jumpdelayghost++;
                }
                // While inactive, the boss is drawn at alpha 128 of 255 on layer -2, has no speed
                // and cannot be hit.
                if (!activated)
                {
                    E.img.color.A = 128;
                    E.collidable = false;
                    E.spd = Vector2.Zero;
                    E.layer = -2;
                }
                // With no charge, shotcharge falls back to 0 by World.Elapsed per step; for
                // example, from 1 it takes about one second of elapsed time.
                if (charge == 0) shotcharge = FP.approach(shotcharge, 0, World.Elapsed);
                else
                    convert(ref shotcharge, chargemax);
                light.blend = PSBlendState.Lighten;
                float brightness = 0.75f + (E.HP / E.MAXHP) * 0.25f;
                // The glow is hidden while the boss uses the flash shader, so the light does not
                // cover the hit flash.
                light.visible = !(E.shader == Enemy.flash);
                light.color = new Color(brightness, brightness, brightness, 1);
            };
            // Draws in back-to-front order: glow, two wings, masked back, body with its damage
            // overlay, rope links, then the two hands and the shot warning. Several properties set
            // here only take effect on the next call.
            void BellDraw(SpriteBatch T)
            {
                light.x = E.cX;
                light.y = E.cY;
                light.scale = 0.5f;
                light.render(T);
                Vector2 hips = FP.anchorTo(E.Center - (E.Center - p.Center), E.Center, 5);
                int wingOffset = 0;
                var easedCharge = Easing.bounceInOut(shotcharge);
                float dist = E.Center.X - hips.X;
                // The wing sprite is drawn twice, mirrored. The origin is switched between the
                // copies (0, then 64) so each wing pivots from its own side.
                wing.setpos(E.Center + new Vector2((8 + wingOffset * 5), 0));
                wing.x -= 2;
                // Both curves depend on xt and yt from BellStep. scaleX ranges from 0.25 to 1.25
                // and the sway angle stays within ±0.1 rad, with the two wings tilting in opposite
                // directions.
                var wingStretch = (float)Math.Cos((double)(xt + yt));
                var wingSway = (float)Math.Cos((double)yt);
                wing.scaleX = 0.75f + wingStretch * 0.5f;
                wing.angle = wingSway * 0.1f;
                wing.origin.X = 0;
                wing.flip(-1, 1);
                wing.render(T);
                wing.origin.X = 64;
                wing.setpos(E.Center - new Vector2((4 - wingOffset * 5), 0));
                wing.x -= 2;
                wing.angle = wingSway * -0.1f;
                wing.flip(1, 1);
                wing.scaleX = 0.75f + wingStretch * 0.5f;
                wing.render(T);

                back.x = E.cX;
                back.y = E.cY;
                // Copies body.angle before body.angle is updated at the end of this method, so the
                // back and the body always share the angle from the previous frame.
                back.angle = body.angle;
                back.shader = Global.BlackMask;
                // The shader parameters must be set before back.render. While blinking, yaranaika
                // is used as the mask texture, otherwise yaranaika2, and the time vector scrolls
                // the distortion with xt and yt.
                Global.BlackMask.Parameters["MaskTexture"].SetValue((Texture)(E.blink != 0 ? yaranaika : yaranaika2 ));
                Global.BlackMask.Parameters["texdistort"].SetValue(new Vector2(0.15f, 0.15f));
                Global.BlackMask.Parameters["time"].SetValue(new Vector2(-xt * 0.1f, yt * 0.1f));
                back.render(T);
                body.x = E.cX;
                body.y = E.cY;
                body.frame = 0;
                body.color = Color.White;
                body.render(T);
                // Frame 1 is drawn over frame 0 with an alpha of 1 - HP / MAXHP.
                body.frame = 1;
                body.color = new Color(Color.White, (1 - E.HP / E.MAXHP));
                body.render(T);
                // Setting the angle after rendering means the slow ±0.05 rad rock takes effect on
                // the next frame, for both body and back.
                body.angle = (float)Math.Cos((double)(Scene.t * 0.01f)) * 0.05f;
                // One link sprite is drawn at each point mass, mirrored for the left rope and
                // unmirrored for the right one.
                foreach (PointMass h in lefty.pointMasses)
                {
                    link.x = h.x;
                    link.y = h.y;
                    link.flip(-1, 1);
                    link.render(T);
                }
                foreach (PointMass h in righty.pointMasses)
                {
                    link.x = h.x;
                    link.y = h.y;
                    link.flip(1, 1);
                    link.render(T);
                }
                // The hand frame follows Global.CharacterIndex. Each hand sits on a weakness foe.
                hand.frame = Global.CharacterIndex;
                hand.x = firstWeakness.x;
                hand.y = firstWeakness.y;
                hand.flip(-1, 1);
                // The angle comes from the direction between a rope's last two point masses, plus
                // 90 and ±20 degrees. Multiplying by -0.017453292 converts degrees to radians and
                // flips the sign.
                hand.angle = (FP.angle(righty.pointMasses.Last().current, righty.pointMasses[righty.pointMasses.Count - 2].current) + 90 + 20) * -0.017453292f;
                hand.render(T);
                hand.x = secondWeakness.x;
                hand.y = secondWeakness.y;
                hand.flip(1, 1);
                hand.angle = (FP.angle(lefty.pointMasses.Last().current, lefty.pointMasses[lefty.pointMasses.Count - 2].current) + 90 - 20) * -0.017453292f;
                hand.render(T);
                // Assigned after rendering, so the wings, body and hands pick up the boss's
                // current shader (for example, the hit flash) on the next frame.
                wing.shader = body.shader = hand.shader = E.shader;
                // Draws the charge warning at the shot point, driven by shotcharge.
                Scene.ShotWarn(E.Position + ShotPoint, shotcharge, 1.5f, T);
            };
            // Chains the step, the state-machine factory and the draw callback onto the attached
            // script and registers the result for E.
            return Add(E, Attach(this)
                .Step(BellStep)
                .WhileThen((_) => true, ()
                //state machine
                =>
                {
                    // Passes the list of attack names to DoPhase.
                    DoPhase(new List<string> { "alpha", "beta", "gamma1", "gamma2", "delta hand1",
                        "delta hand2", "delta2", "epsilon first1", "epsilon first2", "heart ring",
                        "heart ring2", "heart ring3", "epsilon second1", "epsilon second2",
                        "phase transition A", "unknown beginning", "unknown 1", "unknown 2",
                        "unknown third","delta hand third", "chain", "delta hand4", "delta hand5",
                        "flame loop", "flame hand", "expert delta", "unknown expert1", "unknown expert2", "unknown expert3", "epsilon 2", "epsilon 3" });
                    // Builds the SceneEvents for one action code and stores nothing in se itself;
                    // BellStep adds the result to se. Inserting at index 0 puts an event ahead of
                    // the delayed "moving" reset, while Add puts it after.
                    populate = (flags) =>
                    {
                        List<SceneEvent> HEY = new List<SceneEvent>();
                        // These random picks are made once per populate call, so every event built
                        // in this call sees the same reversedir and yy.
                        float rotateval = FP.choose(1f, -1f);
                        bool reversedir = FP.choose(true, false);
                        float xx = Game1.WIDTH * 0.25f * (reversedir ? 1 : 3);
                        float yy = FP.choose(96, 192);
                        // LINQ First throws on an empty sequence, so weakness must already hold at
                        // least one foe here.
                        ScriptFoe sf = weakness.First();
                        ScriptFoe leftorright = null;
                        int whichhand = 0;
                        int movemulti = 1;
                        // The outer switch only matches exact single-bit values. 2097152 sets
                        // desiredY to 144, and the higher ones set charge to 1; none of them add
                        // events, so these codes queue only the QueuedState reset.
                        switch (flags)
                        {
                            case 2097152: desiredY = 144; break;
                            case 4194304: charge = 1; break;
                            case 8388608: charge = 1; break;
                            case 16777216: charge = 1; break;
                            case 33554432: charge = 1; break;
                            case 67108864: charge = 1; break;
                            case 134217728: charge = 1; break;
                            case 268435456: charge = 1; break;
                            case 536870912: charge = 1; break;
                            case 1073741824: charge = 1; break;
                            // int.MinValue is the deactivation sentinel handled in the else branch
                            // below. Every other code gets the delayed return to "moving" plus
                            // whatever its inner case adds.
                            default:
                                if (flags != int.MinValue)
                                {
                                    HEY.Add(Events.EasyEvent(5, (_e) => { state = "moving"; }));
                                    switch (flags)
                                    {
                                        // Code 0 advances Phase after its delay; the "moving"
                                        // reset added above still runs before it.
                                        case 0: HEY.Add(Events.EasyEvent(60, (_e) => { Phase++; })); break;
                                        case 1:
                                            Func<float> xoff = () => cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16 - E.levelWidth / 2;
                                            // The hop to a quarter of the screen width: the start
                                            // callback resets bt, and the update eases desiredX
                                            // with backInOut while E.x closes 20% of the gap to
                                            // the follow point each step.
                                            HEY.Insert(0, Events.EasyEvent(5, null, (_e) => bt = 0, _e => { desiredX = FP.lerp(E.x, (float)Game1.WIDTH / 4, Easing.backInOut(bt)); bt += World.Elapsed; E.x = FP.lerp(E.x, xoff(), 0.2f); }, () => { jump = 120; }, () => jump == 0 && bt >= 1, () => E.x == xoff() && desiredX == Game1.WIDTH / 4, () => bt >= 3));
                                            break;
                                        case 3:
                                            // Spawns the chain bullet at the shot point facing dir
                                            // and halves the camera speed. The second event
                                            // doubles it back, so a speed of 2 goes to 1 and
                                            // returns to 2 if nothing else changes it in between.
                                            HEY.Insert(0, Events.EasyEvent(5, (_e) => { FP.world.add(c = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "chain")); c.index = (int)dir; c.PARENT = E; cam.speed.X *= 0.5f; }));
                                            HEY.Add(Events.EasyEvent(2, (_e) => { cam.speed.X *= 2; c.Toggle = false; }));
                                            break;
                                        case 5:
                                            // movemulti is captured by the lambda below. At 2, bt
                                            // gains half of World.Elapsed per step, so this move
                                            // to the centre takes twice as long as codes 6 and 7.
                                            movemulti = 2;
                                            HEY.Insert(0, Events.EasyEvent(1, (_e) =>
                                            {
                                                bt = 0;
                                                E.startX = desiredX;
                                            },_e =>
                                            {
                                                // E.x moves at most 10 per step toward the follow
                                                // point, while desiredX eases from the recorded
                                                // start toward half the screen width.
                                                bt += World.Elapsed / movemulti;
                                                E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                desiredX = FP.lerp(E.startX, Game1.WIDTH / 2, Easing.backInOut(bt));
                                            }));
                                            break;
                                        case 6:
                                            HEY.Insert(0, Events.EasyEvent(1, (_e) => {
                                                bt = 0;
                                                E.startX = desiredX;
                                            }, _e =>
                                            {
                                                bt += World.Elapsed / movemulti;
                                                E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                desiredX = FP.lerp(E.startX, Game1.WIDTH / 4, Easing.backInOut(bt));
                                            }));
                                            break;
                                        case 7:
                                            HEY.Insert(0, Events.EasyEvent(1, (_e) => {
                                                bt = 0;
                                                E.startX = desiredX;
                                            }, _e =>
                                            {
                                                bt += World.Elapsed / movemulti;
                                                E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                desiredX = FP.lerp(E.startX, Game1.WIDTH - Game1.WIDTH / 4, Easing.backInOut(bt));
                                            }));
                                            break;
                                        // Codes 8 and 9 only reset bt and record the current
                                        // desiredY as the start point; no vertical move is queued
                                        // with them.
                                        case 8:
                                            HEY.Insert(0, Events.EasyEvent(1, (_e) => {
                                                bt = 0;
                                                E.startY = desiredY;
                                            }));
                                            break;
                                        case 9:
                                            HEY.Insert(0, Events.EasyEvent(1, (_e) => {
                                                bt = 0;
                                                E.startY = desiredY;
                                            }));
                                            break;
                                        // Records the start point, then repositions leftorright to
                                        // the upper or lower quarter of the boss depending on
                                        // firstWeakness.position. It sets off an invisible blast
                                        // at the shot point and raises desiredY by 32, before
                                        // easing toward the screen centre at height 64.
                                        case 10:
                                            HEY.Insert(0, Events.EasyEvent(1, (_e) => {
                                                bt = 0;
                                                E.startX = E.x;
                                                E.startY = E.y;
                                            }));
                                            HEY.Add(Events.EasyEvent(1, (_e) =>
                                            {
                                                leftorright.y = E.y + (firstWeakness.position == 16 ? E.levelHeight / 4 : E.levelHeight * 3 / 4) * E.scale;
                                                leftorright.x = E.x + E.levelWidth / 2 * E.scale;
                                                Bullet blast = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "testbullet");
                                                blast.visible = false;
                                                FP.world.add(blast);
                                                blast.Splode();
                                                leftorright.INDEX.Z = 2;
                                                desiredY -= 32;
                                            }));
                                            HEY.Add(Events.EasyEvent(1, _e =>
                                            {
                                                bt += World.Elapsed / movemulti;
                                                E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                desiredX = FP.lerp(E.startX, Game1.WIDTH / 2, Easing.backInOut(bt));
                                                desiredY = FP.lerp(E.startY, 64, Easing.backInOut(bt));
                                            }));
                                            break;
                                        case 11: break;
                                        case 12: case 13:
                                        // Codes 12 and 13 fall through to 14. The bullet kind is
                                        // the first flag that matches in the ternary chain, with
                                        // "testbullet" when none does. Setting charge to 0 lets
                                        // the warning drain.
                                        case 14: if (!hasflag(flags, 32)) { bt = 0; ScriptFoe sg = weakness[0]; sg.INDEX.Z = 0; FP.world.add(c = new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, hasflag(flags, 2 << 21) ? "bell_flameloop" : hasflag(flags, 2 << 22) ? "bell_balloonspawn" : hasflag(flags, 2 << 23) ? "bell_heartwave" : hasflag(flags, 2 << 24) ? "bell_knifejuggle" : hasflag(flags, 2 << 25) ? "bell_knifeswirl" : hasflag(flags, 2 << 26) ? "bell_knifetrack" : hasflag(flags, 2 << 27) ? "bell_trackerflame" : hasflag(flags, 2 << 28) ? "bell_spiral" : "testbullet")); c.PARENT = E; c.index = (int)dir; charge = 0; } break;
                                        // Starts a charge: shotcharge builds in BellStep until a
                                        // later code sets charge back to 0.
                                        case 15: bt = 0; charge = 1; break;
                                        // This code, and the other codes whose only event adds
                                        // cam.speed.X to E.x, shift the boss by one step of camera
                                        // scroll.
                                        case 16: HEY.Add(Events.EasyEvent(1, _e =>
                                        {
                                            E.x += cam.speed.X;
                                        })); break;
                                        case 17: HEY.Add(Events.EasyEvent(10, e => { state = "moving"; Phase++; }));
                                            break;
                                        case 18: HEY.Add(Events.EasyEvent(5, e => { state = "moving"; })); break;
                                        case 19:
                                            break;
                                        case 20: HEY.Add(Events.EasyEvent(5, e => { state = "moving"; })); break;
                                        case 21: HEY.Add(Events.EasyEvent(1, _e =>
                                            {
                                                E.x += cam.speed.X;
                                            })); break;
                                        case 22: HEY.Add(Events.EasyEvent(5, e => { state = "moving"; })); break;
                                        case 23: HEY.Add(Events.EasyEvent(5, e => { state = "moving"; })); break;
                                        case 24: HEY.Add(Events.EasyEvent(1, _e =>
                                        {
                                            E.x += cam.speed.X;
                                        })); break;
                                        // Spawns a shot at leftorright and stores it in a or b, so
                                        // BellStep keeps moving it to that weakness foe. whichhand
                                        // picks the slot, and index is whichhand * 2 - 1, which is
                                        // -1 for 0 and 1 for 1.
                                        case 25:
                                        bt = 0; leftorright.INDEX.Z = 1;
                                            if (!hasflag(flags, 32))
                                            {
                                                Bullet shot = whichhand == 0 ? a : b;
                                                FP.world.add(shot = new Bullet(leftorright.x, leftorright.y, null, hasflag(flags, 2 << 20) ? "climber_heartring" : hasflag(flags, 2 << 21) ? "bell_flameloop" : hasflag(flags, 2 << 22) ? "bell_balloonspawn" : hasflag(flags, 2 << 23) ? "bell_heartwave" : hasflag(flags, 2 << 24) ? "bell_knifejuggle" : hasflag(flags, 2 << 25) ? "bell_knifeswirl" : hasflag(flags, 2 << 26) ? "bell_knifetrack" : hasflag(flags, 2 << 27) ? "bell_trackerflame" : hasflag(flags, 2 << 28) ? "bell_spiral" : hasflag(flags, 2 << 29) ? "bell_indirect" : "bell_flap"));
                                                shot.PARENT = leftorright;
                                                shot.index = whichhand * 2 - 1;

                                                if (whichhand == 0)
                                                    a = shot;
                                                else
                                                    b = shot;
                                                leftorright.INDEX.Z = 0;
                                            }
                                            break;
                                        case 26:
                                            bt = 0;

                                            break;
                                        case 27:
                                            {
                                                // vec packs two targets: (X, Y) sits three quarters
                                                // across the screen at height yy, and (W, Z) one
                                                // quarter across. reversedir chooses between them,
                                                // and both are offset by the camera.
                                                Vector4 vec = new Vector4(Game1.WIDTH * 0.75f, yy, yy, Game1.WIDTH * 0.25f);
                                                float startx = 0, starty = 0;
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    bt = 0;
                                                    startx = leftorright.x;
                                                    starty = leftorright.y;
                                                    // Clearing INDEX.Y stops BellStep from pinning this
                                                    // foe to its rope end while it flies. bt advances at
                                                    // twice World.Elapsed, so the cubeIn move finishes
                                                    // in half the time.
                                                    leftorright.INDEX.Y = 0;
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed * 2;
                                                    leftorright.x = FP.lerp(startx, (reversedir ? vec.W : vec.X) + cam.x, Easing.cubeIn(bt));
                                                    leftorright.y = FP.lerp(starty, (reversedir ? vec.Z : vec.Y) + cam.y, Easing.cubeIn(bt));
                                                }));
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    // Pins the foe back to its rope end once the throw
                                                    // is over.
                                                    leftorright.INDEX.Y = 1;
                                                }));
                                            }
                                            break;
                                        case 28:

                                            break;
                                        case 29:

                                            break;
                                        case 30:

                                            break;
                                        case 31:

                                            break;
                                        // Dash: the boss runs off past the right edge, flips layer
                                        // while out of view, then returns. oldx is fixed when the
                                        // code is populated, at 3/8 of the screen width beyond
                                        // cam.x + desiredX.
                                        case 32:
                                            {
                                                bt = 0;
                                                float oldx = cam.x + desiredX + Game1.WIDTH / 4 + Game1.WIDTH / 8;
                                                float startx = 0;
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    // "other" stops BellStep's "moving" follow, so only
                                                    // these events steer E.x during the dash.
                                                    state = "other";
                                                    bt = 0;
                                                    E.startX = E.x;
                                                    startx = desiredX;
                                                    Global.TestEnt.Proxy(0);
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed;
                                                    E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                    desiredX = FP.lerp(startx, Game1.WIDTH + E.levelWidth * 4, Easing.cubeIn(bt));
                                                }));
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    // Flipping layer changes the boss's draw layer,
                                                    // scale and bullet immunity on the next active step.
                                                    layer *= -1;
                                                    bt = 0;
                                                    E.startX = E.x;
                                                    startx = desiredX;
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed;
                                                    E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                    desiredX = FP.lerp(startx, oldx, Easing.cubeOut(bt));
                                                }));
                                            }
                                            break;
                                        case 33:
                                            {
                                                bt = 0;
                                                float oldx = cam.x + desiredX + Game1.WIDTH / 4;
                                                float startx = 0;
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    state = "other";
                                                    bt = 0;
                                                    E.startX = E.x;
                                                    startx = desiredX;
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed;
                                                    E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                    // Same dash as code 32, leaving past the left edge
                                                    // instead and returning to a quarter width beyond
                                                    // the starting point.
                                                    desiredX = FP.lerp(startx, -E.levelWidth * 4, Easing.cubeIn(bt));
                                                }));
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    layer *= -1;
                                                    bt = 0;
                                                    E.startX = E.x;
                                                    startx = desiredX;
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed;
                                                    E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                    desiredX = FP.lerp(startx, oldx, Easing.cubeOut(bt));
                                                }));
                                            }
                                            break;
                                        case 34:
                                            {
                                                bt = 0;
                                                // Like code 32 but returning to a quarter width
                                                // short of the starting point.
                                                float oldx = cam.x + desiredX - Game1.WIDTH / 4;
                                                float startx = 0;
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    state = "other";
                                                    bt = 0;
                                                    E.startX = E.x;
                                                    startx = desiredX;
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed;
                                                    E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                    desiredX = FP.lerp(startx, Game1.WIDTH + E.levelWidth * 4, Easing.cubeIn(bt));
                                                }));
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    layer *= -1;
                                                    bt = 0;
                                                    E.startX = E.x;
                                                    startx = desiredX;
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed;
                                                    E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                    desiredX = FP.lerp(startx, oldx, Easing.cubeOut(bt));
                                                }));
                                            }
                                            break;
                                        // Codes 35 and 48 bounce desiredY from its current value
                                        // to 192 or to 64, respectively.
                                        case 35:
                                            {
                                                float nextY = 192;
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    bt = 0;
                                                    E.startY = desiredY;
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed;
                                                    desiredY = FP.lerp(E.startY, nextY, Easing.bounceInOut(bt));
                                                }));
                                            }
                                            break;
                                        case 48:
                                            {
                                                float nextY = 64;
                                                HEY.Add(Events.EasyEvent(1, _e =>
                                                {
                                                    bt = 0;
                                                    E.startY = desiredY;
                                                }, _e =>
                                                {
                                                    bt += World.Elapsed;
                                                    desiredY = FP.lerp(E.startY, nextY, Easing.bounceInOut(bt));
                                                }));
                                            }
                                            break;
                                        // Eases desiredX and desiredY together to the screen
                                        // centre, 16 pixels above mid height.
                                        case 36:
                                            HEY.Insert(0, Events.EasyEvent(1, (_e) =>
                                            {
                                                bt = 0;
                                                E.startX = desiredX;
                                                E.startY = desiredY;
                                            }, _e =>
                                            {
                                                bt += World.Elapsed / movemulti;
                                                E.x = FP.approach(E.x, (cam.x + desiredX + (float)Math.Cos((double)(t * 0.005f)) * 16) - E.levelWidth / 2, 10);
                                                desiredX = FP.lerp(E.startX, Game1.WIDTH / 2, Easing.backInOut(bt));
                                                desiredY = FP.lerp(E.startY, Game1.HEIGHT / 2 - 16, Easing.backInOut(bt));
                                            }));
                                            break;
                                        case 37:
                                            // Shifts the boss by one step of camera scroll, then
                                            // returns it to "moving" after a longer delay.
                                            HEY.Add(Events.EasyEvent(1, _e =>
                                            {
                                                E.x += cam.speed.X;
                                            }));
                                            HEY.Add(Events.EasyEvent(10, e => state = "moving"));
                                            break;
                                        case 38:
                                            HEY.Add(Events.EasyEvent(10, e => state = "moving"));
                                            break;
                                        case 39:
                                            HEY.Add(Events.EasyEvent(10, e => state = "moving"));
                                            break;
                                        case 40:
                                            HEY.Add(Events.EasyEvent(1, _e =>
                                            {
                                                E.x += cam.speed.X;
                                            }));
                                            break;
                                        case 41:
                                            HEY.Add(Events.EasyEvent(10, e => state = "moving"));
                                            break;
                                        case 42:
                                            HEY.Add(Events.EasyEvent(1, _e =>
                                            {
                                                E.x += cam.speed.X;
                                            }));
                                            break;
                                        case 43:
                                            HEY.Add(Events.EasyEvent(10, e => state = "moving"));
                                            break;
                                        case 44:
                                            HEY.Add(Events.EasyEvent(10, e => state = "moving"));
                                            break;
                                        case 45:
                                            HEY.Add(Events.EasyEvent(1, _e =>
                                            {
                                                E.x += cam.speed.X;
                                            }));
                                            break;
                                        case 46:
                                            HEY.Add(Events.EasyEvent(1, _e =>
                                            {
                                                E.x += cam.speed.X;
                                            }));
                                            break;
                                        case 47:
                                            break;
                                    }
                                }
                                else
                                {
                                    // The sentinel lowers the target to 160 and raises Phase after
                                    // a 1.9 delay. activated is cleared right away, when populate
                                    // runs, not when the event fires.
                                    desiredY = 160;
                                    HEY.Add(Events.EasyEvent(1.9f, (_e) => { Phase++; }));
                                    activated = false;
                                }
                                break;
                        }
                        return HEY.ToArray();
                    };
                    // Tick run by WhileThen. While QueuedState is -1, it picks a jump of 10 or 120
                    // once jumpdelay reaches amnt * 120, and resets jumpdelay once it reaches amnt
                    // * 135. With amnt at 0, both thresholds are 0.
                    return me =>
                    {
                        if (QueuedState == -1)
                        {
                            if (jumpdelay >= amnt * 60 * 2) jump = FP.choose(10, 120);
                            if (jumpdelay >= 60 * amnt * 2.25f) jumpdelay = 0;
                        }
                        return false;
                    };
                }).Draw((T) =>
                {
                    BellDraw(T);
                }));
        }

        #endregion
    }
}
