/*
 * Builds scripted cutscene steps as SceneEvent objects by filling in their Time, Start, Update and
 * Dispose delegates. Each factory captures its own locals (start positions, progress values,
 * target points) in closures, so every returned event carries private state that lives until it
 * finishes. Update bodies advance the event through n.Tick(), some on every call and others only
 * when a condition holds, such as FP.world.TICK, landing on the ground or a Labeler reporting
 * done. Dispose delegates snap entities or the camera to their final state. The InjectBranch
 * factories read Textbox.Choice and splice follow-up events into a SceneEventHandler with
 * AddListBefore.
 */
using System;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;

namespace NowherePatrol.Entities
{
    public static class Events
    {
        #region Events
        /// <summary>
        /// Moves e linearly from the position it has when this factory is called, not when the
        /// event starts, to Pos over Seconds at an assumed 60 updates per second.
        /// </summary>
        public static SceneEvent MoveEvent(Entity e, Vector2 Pos, float Seconds = 1f)
        {
            var n = new SceneEvent();

            float frames = 60f;

            // A negative Seconds gives a negative product, which is clamped to zero; Seconds = 0.5
            // gives Time 30.
            n.Time = Math.Max(0, (int)(frames * Seconds));

            Vector2 start = e.Position;
            float t = 0f;

            n.Update = () =>
            {
                // Each update adds 1/(Seconds*60), so with Seconds = 0.5 the step is 1/30 and t
                // reaches 1 after 30 updates, matching Time.
                t += 1f / (Seconds * frames);
                e.Position = FP.lerp(start, Pos, t);
                n.Tick();
            };

            // Snaps exactly to Pos, since summed float steps may leave t slightly short of 1.
            n.Dispose = () =>
            {
                e.Position = Pos;
            };

            return n;
        }

        /// <summary>
        /// e must be a Player, because the cast below throws for any other SuperSolidEntity.
        /// </summary>
        public static SceneEvent PlayerWalkEvent(SuperSolidEntity e, Vector2 Pos)
        {
            var n = new SceneEvent();

            float seconds = 2f;
            float frames = 60f;

            var p = (Player)e;

            Vector2 pos = e.Position;

            float t = 0f;

            n.Start = () =>
            {
                // Time is measured at Start from the current distance, so the player's position
                // when the event runs matters: 120 pixels at maxSpd.X 3 gives 40 ticks, with any
                // fraction truncated.
                n.Time = (int)(Math.Abs(Pos.X - p.Position.X) / p.maxSpd.X);
            };

            n.Update = () =>
            {
                if (n.State == EventState.Running)
                {
                    t = p.maxSpd.X / (seconds*frames);
                    // Also writes the static Player.direction, so the player faces the way it
                    // walks; FP.sign of the remaining gap picks left or right each update.
                    e.spd.X = (Player.direction.X = FP.sign(Pos.X - e.x)) * p.maxSpd.X;

                    n.Tick();
                }
            };

            n.Dispose = () =>
            {
                // Only horizontal speed is cleared, so vertical motion is left to the player's own
                // physics.
                p.spd.X = 0;
            };

            return n;
        }
        
        public static SceneEvent PlayerJumpEvent(SuperSolidEntity e, Vector2 Pos)
        {
            var n = new SceneEvent();

            var p = (Player)e;

            n.Time = 5;

            Vector2 pos = e.Position;

            // The jump comes from the player's own DoJump; this event only steers x while
            // airborne.
            n.Start = () => p.DoJump();

            n.Update = () =>
            {
                if (p.onGround == false)
                    e.x = FP.lerp(e.x, Pos.X, 0.05f);

                // Ticks only on grounded updates, so the 5-tick budget is spent after landing, not
                // during flight.
                if (p.onGround)
                    n.Tick();
            };

            return n;
        }
        
        public static SceneEvent EntJumpEvent(SolidEntity e, Vector2 Pos)
        {
            var n = new SceneEvent();

            n.Time = 5;

            Vector2 pos = e.Position;

            // Launch speed is 10% of the vertical gap; a target 50 pixels above (Pos.Y - e.y =
            // -50) gives spd.Y = -5.
            n.Start = () => e.spd.Y = (Pos.Y - e.y)*0.1f;
            
            n.Update = () =>
            {
                if (e.onGround == false)
                    e.x = FP.lerp(e.x, Pos.X, 0.05f);

                if (e.onGround)
                    n.Tick();
            };

            return n;
        } 
        
        public static SceneEvent EntHaltVeloEvent(SolidEntity e, int time)
        {
            var n = new SceneEvent();

            n.Time = time;

            // Velocity is zeroed on every update, including the ones that do not tick, so the
            // entity stays still for the whole duration.
            n.Update = () =>
            {
                e.spd = Vector2.Zero;
                if (FP.world.TICK)
                {
                    n.Tick();
                }
            };

            return n;
        }
        
        public static SceneEvent EntLerpEvent(SolidEntity e, Vector2 Pos)
        {
            var n = new SceneEvent();

            float seconds = 2f;
            float frames = 60f;

            n.Time = (int) frames;

            Vector2 start = e.Position;
            float t = 0;

            // Re-reads the position at Start so the ease begins where the entity stands when the
            // event runs, overriding the value captured at construction.
            n.Start = () => start = e.Position;
            
            n.Update = () =>
            {
                // t advances by Game1.delta and is eased with circOut, while completion is counted
                // separately through 60 ticks on FP.world.TICK.
                e.x = FP.lerp(start.X, Pos.X, Easing.circOut(t));
                e.y = FP.lerp(start.Y, Pos.Y, Easing.circOut(t));
                t += Game1.delta;
                
                if (FP.world.TICK)
                {
                    n.Tick();
                }
            };

            return n;
        }

        public static SceneEvent EntPathEvent(SolidEntity e, Labeler l)
        {
            var n = new SceneEvent();

            float seconds = 2f;
            float frames = 60f;

            n.Time = (int) (1); //indefinite till end

            Vector2 start = e.Position;
            
            // The Labeler is paused at Start; the entity then follows its x and y, closing half
            // the remaining gap each update.
            n.Start = () => l.pause();
            
            n.Update = () =>
            {
                e.x = FP.lerp(e.x, l.x, 0.5f);
                e.y = FP.lerp(e.y, l.y, 0.5f);
                
                // With Time 1, the first update that sees l.done ends the event.
                if (l.done)
                {
                    n.Tick();
                }
            };

            return n;
        }
        
        public static SceneEvent EntWalkEvent(SolidEntity e, Vector2 Pos, float speed)
        {
            var n = new SceneEvent();

            float seconds = 2f;
            float frames = 60f;

            var p = e;

            Vector2 pos = e.Position;

            float t = 0f;

            n.Start = () =>
            {
                // Like PlayerWalkEvent, but with an explicit speed and without touching
                // Player.direction: 100 pixels at speed 2 gives Time 50.
                n.Time = (int)(Math.Abs(Pos.X - p.Position.X) / speed);
            };

            n.Update = () =>
            {
                if (n.State == EventState.Running)
                {
                    t = speed / (seconds*frames);
                    e.spd.X = FP.sign(Pos.X - e.x) * speed;

                    if(FP.world.TICK) n.Tick();
                }
            };

            n.Dispose = () =>
            {
                p.spd.X = 0;
            };

            return n;
        }

        public static SceneEvent ToggleCam(CameraState state = CameraState.Default)
        {
            var n = new SceneEvent();

            n.Start = () =>
            {
                // CameraState.Default acts as a toggle between Free and FreeLocked; any other
                // value is applied directly.
                if (state == CameraState.Default) Game1.cam.state = Game1.cam.state == CameraState.Free ? CameraState.FreeLocked : CameraState.Free;
                else
                    Game1.cam.state = state;
            };
            
            // Ticked once at construction; no Update is assigned, and Start is left to apply the
            // camera change.
            n.Tick();
            return n;
        }
        
        public static SceneEvent MoveCamera(Vector2 Pos, float Seconds = 1f)
        {
            var n = new SceneEvent();

            float frames = 60f;

            // At least one tick, even for Seconds of zero or below.
            n.Time = Math.Max(1f, frames * Seconds);

            // The target is shifted by one screen size and by 32 pixels in X when the HUD is
            // rendered, so Pos is not used as a raw camera position.
            Pos += new Vector2(Game1.WIDTH, Game1.HEIGHT);
            Pos -= new Vector2(Global.RenderHUD ? 32 : 0, 0);
            
            Vector2 start = Vector2.Zero;
            float t = 0f;

            n.Start = () =>
            {
                start = Game1.cam.Pos;
            };
            
            n.Update = () =>
            {
                Game1.cam.Pos = FP.lerp(start, Pos, t);
                // Progress follows elapsed time rather than a fixed per-frame step.
                t += World.Elapsed / Seconds;
                n.Tick();
            };

            n.Dispose = () =>
            {
                Game1.cam.Pos = Pos;
            };

            return n;
        }
        
        public static SceneEvent Text(string text)
        {
            var n = new SceneEvent();

            n.Time = 1;

            var t = new Textbox(text);
            // The textbox's callback spends the single tick, so the event waits until the textbox
            // reports back.
            t.callBack = () =>
            {
                n.Tick();
            };

            n.Start = () =>
            {
                FP.world.add(t);
            };

            return n;
        }

        public static SceneEvent Wait(int Time)
        {
            var n = new SceneEvent();

            n.Time = Time;
            n.Update = () =>
            {
                n.Tick();
            };

            return n;
        }

        public static SceneEvent ToggleControls(ControlState state = ControlState.defaultstate)
        {
            var n = new SceneEvent();

            n.Time = 1;

            n.Start = () =>
            {
                // defaultstate flips Global.ENABLE between enabled and disabled; any other state
                // is assigned as given.
                Global.ENABLE = state == ControlState.defaultstate ? Global.ENABLE == ControlState.enabled ? ControlState.disabled : ControlState.enabled : state;
            };

            n.Update = () =>
            {
                Console.WriteLine(n.Time);
                n.Tick();
            };

            return n;
        }

        public static SceneEvent InjectBranch(SceneEventHandler se, SceneEvent[] yes = null, SceneEvent[] no = null, SceneEvent[] maybe = null)
        {
            var n = new SceneEvent();
            n.Time = 2;
            n.Start = () =>
            {
                SceneEvent[] list = null;
                // Choice is read at Start, so the dialog must already have set it; none or a
                // choice with a null list injects nothing.
                switch (Textbox.Choice)
                {
                    case DialogChoice.yes: list = yes; break;
                    case DialogChoice.no: list = no; break;
                    case DialogChoice.maybe: list = maybe; break;
                }

                // Choice is reset to none only after a branch is injected, so a later InjectBranch
                // can still read an unused choice.
                if (list != null)
                {
                    se.AddListBefore(list);
                    Textbox.Choice = DialogChoice.none;
                }
            };

            n.Update = () => n.Tick();

            return n;
        }

        public static SceneEvent InjectBranch(DialogChoice choice, SceneEventHandler se, SceneEvent[] branch)
        {
            var n = new SceneEvent();
            n.Time = 1;
            n.Start = () =>
            {
                // Injects only for the matching choice, so several of these can be chained, one
                // per answer.
                if (Textbox.Choice == choice)
                {
                    se.AddListBefore(branch);
                    Textbox.Choice = DialogChoice.none;
                }
            };

            return n;
        }

        public static SceneEvent EasyEvent(int time = 0, Action start = null, Action update = null, Action end = null, bool delta = false)
        {
            var n = new SceneEvent();

            n.Time = time;
            n.Start = start;
            n.Update = () =>
            {
                if (update != null) update();
                // Ticks only on Game1.TICK; with delta set, each tick spends delta*60, so delta
                // 1/30 spends 2 and delta 1/60 spends 1.
                if (Game1.TICK) n.Tick(delta ? 1f*Game1.delta*60 : 1f);
            };

            n.Dispose = end;

            return n;
        }
        #endregion
    }
}
