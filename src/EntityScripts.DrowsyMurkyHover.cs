/*
 * Scripted foe behaviours are built from closures: Drowsy, Murky and Hover capture local state in
 * delegates added to the foe's per-frame update and render lists. Drowsy and Murky pause a
 * SceneEventHandler and pass it to TimedActions with a sequence of numbers and actions that move
 * the player, camera and foe through a scene. BreakTiles moves tiles that overlap an entity off
 * screen and then removes that entity. Warn emits warning markers and calls itself for side
 * markers. The two BulletwaveCollisionMithi methods chain Alarm callbacks that set the game's time
 * scale to zero, emit smoke bursts, restore the time scale and can remove the foe.
 */
using System;
using NowherePatrol.Entities;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Effect = Microsoft.Xna.Framework.Graphics.Effect;

namespace NowherePatrol
{
    public partial class EntityScripts : Script
    {
        /// <summary>
        /// All locals below are captured by the update, render and destroy delegates, so they keep
        /// their values from one frame to the next for this one foe.
        /// </summary>
        public static void Drowsy(ScriptFoe E)
        {
            float t = 0;
            Player p = Scene.player;
            // These flags gate the player's hurt state and the three particle streams in the
            // update delegate.
            bool doemit1 = true, doemit2 = true, doemit3 = true;
            SceneEventHandler se = new SceneEventHandler();

            Spritemap img = new Spritemap(Game1.Request<Texture2D>("img_drowsy"), 32, 32);
            Spritemap drowsy = new Spritemap(Game1.Request<Texture2D>("img_drowsy_msk.sprites"), 32, 32);
            drowsy.add("normal", new int[] { 0 });
            drowsy.play("normal");
            // Drowsy starts hidden and fully transparent; while it stays hidden, the spotlight in
            // the render delegate follows the player's x instead of drowsy.x.
            drowsy.alpha = 0f;
            drowsy.visible = false;
            bool rendermurky = false;

            Image body = new Image(Game1.Request<Texture2D>("img_DROWSYPATROL_body"));
            Spritemap mask = new Spritemap(Game1.Request<Texture2D>("img_DROWSYPATROL_mask"), 32, 32);
            Image wing = new Image(Game1.Request<Texture2D>("img_DROWSYPATROL_wing"));
            Image mouth = new Image(Game1.Request<Texture2D>("img_DROWSYPATROL_mouth"));
            ModelGraphic bodymodel = new ModelGraphic(Game1.Request<Model>("img_DROWSYPATROL_model"));

            // xdif and ydif hold E's movement during the last frame; xt and yt are phase counters
            // driven by that movement.
            var xdif = 0f;
            var ydif = 0f;
            var prevx = 0f;
            var prevy = 0f;
            var xt = 0f;
            var yt = 0f;
            var spotlight = new Image(Game1.Request<Texture2D>("graphics/effect/radialgradient"));
            var pausecheck = 0;

            // The CameraPanel entity sets the bounds that the camera is clamped to on every frame.
            Entity campos = FP.GetEntity("CameraPanel");
            // In LevelSelect mode a rank below 6/11 (about 0.545) for the current level counts as
            // a bad end; in other modes Level.BadEnd decides. The same value is worked out again
            // on each frame and in the first timed action.
            bool badend = Global.Mode == NowherePatrol.Entities.GameMode.LevelSelect ? Level.temp[Global.CurrentLevelIndex].GetRank(Global.CurrentLevelIndex) < 6f / 11 : Level.BadEnd();
            bool trackplayer = false;
            float particlet = 0;

            E.UpdateScripts.Add(delegate(Entity __E) {
                badend = Global.Mode == NowherePatrol.Entities.GameMode.LevelSelect ? Level.temp[Global.CurrentLevelIndex].GetRank(Global.CurrentLevelIndex) < 6f / 11 : Level.BadEnd();
                // pausecheck is a countdown that stops at zero; the unpause check below runs only
                // once it reaches zero.
                if(pausecheck > 0) pausecheck--;
                if(se.State == EventState.Paused)
                {
                    if(pausecheck <= 0)
                    {
                        var c = true;
                        // The scene stays paused while any entity in the update list has a label
                        // that contains "levelend" in any letter case. It is unpaused only when no
                        // such entity exists.
                        foreach(Entity e in FP.world._update)
                        {
                            if(e.label.ToLower().Contains("levelend")) c = false;
                        }

                        if(c)
                        {
                            Console.WriteLine("Unpause");
                            se.SetPause(false);
                            Global.LEVELENDING = false;
                            Button.Current = null;
                        }
                    }
                }

                // Each phase grows by a fixed step plus half of E's movement. For example, if E
                // moves 2 px to the right, xt grows by 0.033 + 1 = 1.033.
                xdif = E.x - prevx;
                xt += 33 / 1000f + xdif * 0.5f;

                ydif = E.y - prevy;
                yt += 100 / 1000f + ydif * 0.5f;

                // The previous position is stored only after both differences are taken, so the
                // next frame measures movement over a single frame.
                prevx = E.x;
                prevy = E.y;

                particlet += 15;

                img.x = E.x;
                img.y = E.y + 8f;

                // With tracking on, the camera eases halfway toward the player plus half a screen
                // on each frame. With tracking off, it is placed 1% of the way from the player
                // toward E, shifted by half a screen.
                if(trackplayer)
                {
                    p.SecondCenter = false;
                    Player.CamLerp = 0;
                    Game1.cam.Pos = FP.lerp(Game1.cam.Pos, p.Position + new Vector2(Game1.HALFWIDTH, Game1.HALFHEIGHT), 0.5f);
                }
                else
                {
                    Game1.cam.Pos = FP.lerp(p.Position, E.Position, 0.01f) + new Vector2(Game1.HALFWIDTH, Game1.HALFHEIGHT);
                }

                // Both clamp bounds have a y offset of zero, so y is pinned to the panel's y and x
                // stays between panel.x + WIDTH and panel.x + levelWidth. For example, a panel at
                // (100, 50) with WIDTH 320 and levelWidth 1000 gives x in [420, 1100] and y = 50.
                Game1.cam.Pos = Vector2.Clamp(Game1.cam.Pos, campos.Position + new Vector2(Game1.WIDTH, 0), campos.Position + new Vector2(campos.levelWidth, 0));

                Player.direction.X = FP.sign(E.x - p.x);

                // The player is held hurt only while doemit1 is set and doemit2 is clear;
                // otherwise a hurt player is put back to idle on each frame.
                if(doemit1 && !doemit2) p.state = Act.hurt;
                else if(p.state == Act.hurt) p.state = Act.idle;

                // Scene.t % 5 fires this emission on every fifth scene tick.
                if(doemit1 && Scene.t % 5 == 0)
                {
                    Scene.BackEmit.play(FX.Slash, FP.array(E.x, E.y), FX.StrangeMatterAnim);
                }

                if(doemit3 && Scene.t % 3 == 0)
                {
                    // d equals 128·t; for example, t = 0.5 gives 128 − 64 = 64.
                    var d = 128 - (int)((1 - t) * 128);

                    // Three emissions 120° apart form a ring. particlet grows by 15 on each frame,
                    // so the ring turns over time.
                    Scene.Emit.play(FX.ReverseShrink, FP.array(E.x, E.y, d, particlet, 15f, -1f), FX.StrangeMatterAnim);
                    Scene.Emit.play(FX.ReverseShrink, FP.array(E.x, E.y, d, particlet + 120, 15f, -1f), FX.StrangeMatterAnim);
                    Scene.Emit.play(FX.ReverseShrink, FP.array(E.x, E.y, d, particlet + 240, 15f, -1f), FX.StrangeMatterAnim);
                    
                    // d2 is never above zero: t = 0 gives min(0, 64 − 256) = −192, and t = 0.75
                    // gives 0.
                    var d2 = Math.Min(0f, 64 - (1 - t) * 256);

                    // This second ring turns at half the rate of the first, because it uses
                    // particlet / 2.
                    Scene.Emit.play(FX.ReverseShrink, FP.array(E.x, E.y, d2, particlet / 2f, 120f, 1f), FX.StrangeMatterAnim);
                    Scene.Emit.play(FX.ReverseShrink, FP.array(E.x, E.y, d2, particlet / 2f + 120f, 120f, 1f), FX.StrangeMatterAnim);
                    Scene.Emit.play(FX.ReverseShrink, FP.array(E.x, E.y, d2, particlet / 2f + 240f, 120f, 1f), FX.StrangeMatterAnim);
                }

                if(doemit2 && Scene.t % 5 == 0)
                {
                    Scene.BackEmit.play(FX.Slash, FP.array(p.x, p.y), FX.StrangeMatterAnim);
                }
            });

            // The scene is paused before the sequence starts; both the update delegate and the
            // EasyEvent below clear the pause again.
            se.SetPause(true);
            TimedActions(se, new object[] {
                1f,

                new Action(() => {
                    p.state = Act.hurt;
                    badend = Global.Mode == NowherePatrol.Entities.GameMode.LevelSelect ? Level.temp[Global.CurrentLevelIndex].GetRank(Global.CurrentLevelIndex) < 6f / 11 : Level.BadEnd();
                    Console.WriteLine("LEVELEND GONNA HAPPEN WHEN REL LEVELINDEX = " + (2 / 11f));
                }),

                2.5f,

                new Action(() => {
                    // The platform is built only when the ending is not bad. The first loop places
                    // 4 × 9 strips, each 64×7, at x = −64, 0, 64, 128 and y = −32 to 0 in steps of
                    // 4. The second loop places 4 × 2 blocks, each 64×32, at y = 32 and 64. Every
                    // piece collides as level.
                    if(!badend)
                    {
                        var metal = Game1.Request<Texture2D>("metal_movingplatform");

                        for (int i = 0; i < 4; i++)
                            for (int j = 0; j < 32/4 + 1; j++)
                                FP.world.add(new Entity(-64 + i*64, -32 + j*4, new Image(metal, new Rectangle(0, 0, 64, 7))) { type = CollideType.level, width = 64, height = 7 });
                        
                        for (int i = 0; i < 4; i++)
                            for (int j = 0; j < (32/32) + 1; j++)
                                FP.world.add(new Entity(-64 + i*64, 32 + j*32, new Image(metal, new Rectangle(0, 0, 64, 32))) { type = CollideType.level, width = 64, height = 32 });
                    }
                })
            });

            // This event does the same reset as the unpause path in the update delegate: it clears
            // the pause, LEVELENDING and the current button.
            se.Add(Events.EasyEvent(1, delegate() {
                se.SetPause(false);
                Global.LEVELENDING = false;
                Button.Current = null;
            }));

            // The render delegate sets the blend, alpha and scale again on every draw, so its
            // scaleY of 180/128 = 1.40625 is the one in use, not 240/128 = 1.875 from here.
            spotlight.blend = PSBlendState.Multiply;
            spotlight.color.A = (byte)32;
            spotlight.scaleY = (30 * 8) / 128f;

            // On each draw the drowsy sprite is drawn first, then the multiply-blended spotlight
            // over it.
            E.RenderScripts.Add((SpriteBatch T) => {
                float r = 32;
                rendermurky = false;

                if(rendermurky)
                {
                    E.x -= r;
                    E.y -= r;

                    body.shader = mask.shader = E.shader;
                    
                    Vector2 desired = E.Center - (E.Center - p.Center);
                    Vector2 mouthpos = FP.anchorTo(desired, E.Center, 5f);

                    int d = FP.sign(-xdif);
                    float Exdif = 5 * d;

                    wing.setpos(E.Center + new Vector2(4 + d * 5, 0));
                    wing.x -= 2;

                    float cosx = (float)Math.Cos(xt + yt);
                    float cosy = (float)Math.Cos(yt);

                    wing.scaleX = (0.75f * d == 1 ? 1 : 0.5f) + cosx * 0.5f;
                    wing.angle = cosy * 0.1f;
                    
                    wing.origin.X = 0;
                    wing.flip(1, 1);
                    wing.render(T);

                    wing.origin.X = 32;
                    wing.setpos(E.Center - new Vector2(4 - d * 5, 0));
                    wing.x -= 2;
                    wing.angle = cosy * -0.1f;

                    wing.flip(-1, 1);
                    wing.scaleX = (0.75f * d == -1 ? 1 : 0.5f) + cosx * 0.5f;
                    wing.render(T);

                    body.x = E.cX;
                    body.y = E.cY;
                    body.angle = -xdif * 2 * -0.017453292f;
                    body.Scale = 1f + (float)Math.Cos(Scene.t * 0.1f) * 0.05f;
                    body.flip(d, 1);

                    bodymodel.x = E.cX;
                    bodymodel.y = E.cY + 16;
                    bodymodel.scale = 0.75f;

                    bodymodel.model.Bones["Cylinder.001"].Transform *= Matrix.CreateRotationY(0.1f + (xdif * 0.1f));
                    bodymodel.Rotation.Z = 45f;
                    bodymodel.Rotation.Y = FP.lerp(bodymodel.Rotation.Y, Exdif * 10, 0.1f);

                    bodymodel.shader = E.shader == null ? Global.Outline : E.shader;
                    wing.shader = E.shader;

                    Global.Outline.Parameters["outlinecolor"].SetValue(new Vector4(FP.HSVtoRGB(Scene.t, 1f - E.HP / E.MAXHP * 0.99f, 1f), 1f));

                    bodymodel.render(T);

                    mouth.x = E.cX - Exdif * 2;
                    mouth.y = mouthpos.Y + 4;
                    mouth.shader = E.shader;
                    mouth.scaleY = 1f;

                    mask.flip(d, 1);

                    mouth.render(T);
                    mask.x = E.cX - Exdif * 2;
                    mask.y = mouthpos.Y + 4;
                    mask.flip(d, 1);
                    mask.frame = 0;
                    mask.color = Color.White;
                    mask.render(T);

                    E.x += r;
                    E.y += r;
                }

                drowsy.render(T);
                
                spotlight.blend = PSBlendState.Multiply;
                spotlight.color.A = 32;
                spotlight.scaleY = 30 * 6 / 128f;
                // The spotlight's x covers 20% of the remaining distance on each draw; moving from
                // 0 toward 100 gives 20, 36, 48.8 and so on.
                spotlight.x = FP.lerp(spotlight.x, drowsy.visible ? drowsy.x : p.x, 0.2f);
                spotlight.render(T);
            });

            #region Free Level End
            // On death, all scripts are stripped and HP is set to -1. A new entity then counts
            // ticks and marks E for removal at tick 180.
            E.destroyscript = (delegate() {
                // ew is a separate entity that keeps counting ticks after E's own update and
                // render lists have been emptied.
                var ew = new Entity();
                E.UpdateScripts.Clear();
                E.RenderScripts.Clear();
                E.HP = -1;

                var stt = 0f;

                ew.UpdateAction = delegate()
                {
                    stt++;

                    E.graphic = new Spritemap(Game1.Request<Texture2D>("img_enemies.sprites"), 32, 32);
                    (E.graphic as Spritemap).add("murky1", new int[] {0});
                    (E.graphic as Spritemap).play("murky1");

                    // The test uses ==, so canRemove is set only on the single tick where stt is
                    // exactly 180.
                    if(stt == 180)
                    {
                        E.canRemove = true;
                    }
                    
                    // ew destroys itself early only when E is fully left of x = 0, fewer than 180
                    // ticks have passed and the ending is not bad.
                    if(E.x < 0 - E.width && !(stt >= 180 || badend)) ew.destroy();
                };

                // The single UpdateScript is cleared as well as the lists, so none of E's own
                // update code runs after death.
                E.UpdateScript = null;

                FP.world.add(ew);
            });
            #endregion
        }

        /// <summary>
        /// BreakTiles schedules four smoke bursts at delays of 0.06, 0.04, 0.02 and 0 s, hides
        /// every tile that overlaps m, plays an impact sound and removes m.
        /// </summary>
        public static void BreakTiles(Entity m)
        {
            var offset = 90;

            for(int a = 4; a-->0;)
            {
                Alarm.@add(() => {
                    // Each burst draws its own random offset from the centre of m's level
                    // rectangle.
                    float rx = FP.randrange(32u, false);
                    float ry = FP.randrange(16u, false);

                    for(int d = 5; d-->0;)
                    {
                        // Five puffs are placed 72° apart starting at 90°, so they cover a full
                        // circle; even indices use the slow smoke animation.
                        Scene.Emit.play(FX.Angular, FP.array<float>(m.x + m.levelWidth / 2 + rx, m.y + m.levelHeight / 2 + ry, 1.5f, offset + 72f * d, 45f), d % 2 == 0 ? FX.SmokeSlowAnim : FX.SmokeAnim, true);
                    }
                }, a * 0.02f);
            }

            foreach(Entity e in FP.world._update)
            {
                if(e is TileContainer)
                {
                    for(int i = 0; i < (e as TileContainer).tiles.Length; i++)
                    {
                        TileObject tile = (e as TileContainer).tiles[i];
                        Rectangle tileArea = new Rectangle(tile.X, tile.Y, tile.clipRect.Width, tile.clipRect.Height);
                        // The overlap test uses m.width and m.height, while the smoke is centred
                        // using levelWidth and levelHeight.
                        Rectangle area = new Rectangle((int)m.x, (int)m.y, m.width, m.height);

                        if(tileArea.Intersects(area) || tileArea.Contains(area))
                        {
                            // A tile is moved to minus its own size, so it lies fully above and
                            // left of the origin; for example, a 16×16 tile goes to (−16, −16).
                            tile.X = -tile.clipRect.Width;
                            tile.Y = -tile.clipRect.Height;
                        }
                    }
                }
            }

            Sound.impactheavy.Play();
            // m is removed only after the scan, so its position is still valid for the whole
            // overlap test.
            FP.world.remove(m);
        }

        /// <summary>
        /// Murky runs a scene in steps: E follows a platform's path, the player is pulled to the
        /// level end, then both are pulled toward MURKY_MID while the camera scrolls, and finally E
        /// is replaced by a CORRUPTMURKY foe.
        /// </summary>
        public static void Murky(ScriptFoe E)
        {
            var se = new SceneEventHandler();
            var p = Scene.player;
            var t = 0f;
            var _t = 0f;
            var spawnpos = Vector2.Zero;
            var end = FP.GetEntity("LEVELEND_R");
            var mp = FP.GetEntity("MPLATFORM");
            var cam = FP.GetEntity("CAM");
            var mid = FP.GetEntity("MURKY_MID");
            var offset = cam.Position - cam.StartPosition;
            var index = 0;
            var doemit1 = false;
            var doemit2 = false;
            var followcam = false;
            var followcamp = false;
            var Eoff = Vector2.Zero;
            // A negative tt turns off the orbit offset in the update delegate; setting tt to 0
            // starts it.
            float tt = -1;

            se.SetPause(true);
            // E starts at the first node of the platform's path, and the first action places it
            // there again.
            E.StartPosition = E.Position = mp.Pathline.nodes[0];
            Player.spawned = true;

            cam.collidable = false;

            TimedActions(se, new object[] {
                1f,
                new Action(() => {
                    Player.spawned = true;
                    Scene.player.moved = true;
                    tt = -1;
                    doemit1 = true;
                    doemit2 = true;
                    t = _t = 0;
                    E.StartPosition = E.Position = mp.Pathline.nodes[0];
                }),
                2f,
                new Action(() => {
                    // index and t are passed by ref, so Tween can carry its progress from call to
                    // call. The platform's offset from its start position is added, so E moves
                    // along with the platform.
                    E.Position = PathLine.Tween(ref mp.Pathline, ref index, ref t, PathOption.None) + (mp.Position - mp.StartPosition);
                    t += World.Elapsed;
                }),
                1f,
                new Action(() => {
                    // From this point E orbits by Eoff and drifts with the ambient speed.
                    tt = 0;
                    followcam = true;
                }),
                3f,
                new Action(() => {
                    t = 0;
                    // The player's current position is saved as the starting point for the
                    // following ease toward the level end.
                    spawnpos = p.Position;
                }),
                new Action(() => {
                    t += World.Elapsed * c(120);
                    // backOut passes its end value and then settles back, so the player overshoots
                    // the end position before coming to rest there.
                    p.Position = FP.lerp(spawnpos, end.Position, Easing.backOut(t));
                }),
                0.75f,
                new Action(() => {
                    followcamp = true;
                }),
                new Action(() => {
                    t = 0;
                    _t = 0;
                    spawnpos = p.Position;
                    // Both start points are saved so the next step can ease the player and E from
                    // them.
                    E.StartPosition = E.Position;
                }),
                new Action(() => {
                    t += World.Elapsed * c(120);
                    // _t adds up the camera's horizontal speed. lerp(a, m − _t, e) + _t equals a(1
                    // − e) + m·e + _t(1 − e), so both arrive exactly at mid when e = 1. For
                    // example, a = 100, m = 300, _t = 20 and e = 0.5 give 50 + 150 + 10 = 210.
                    _t += (cam as CameraLock).speed.X;
                    followcam = false;
                    followcamp = false;
                    p.Position = FP.lerp(spawnpos, mid.Position - new Vector2(_t, 0), Easing.backIn(t)) + new Vector2(_t, 0);
                    E.Position = FP.lerp(E.StartPosition, mid.Position - new Vector2(_t, 0), Easing.backIn(t)) + new Vector2(_t, 0);
                    // The speed cap is raised here so the pull is not limited; an alarm sets it to
                    // 2 half a second after the swap.
                    p.maxSpd.X = 32;
                }),
                new Action(() => {
                    p.spd.X = -8;
                    Global.WhiteFlash = new Vector2(1, 0.1f);
                }),
                new Action(() => {
                    // E's position is read after it is removed from the world; the new foe is
                    // placed at E's position moved back by half its level size.
                    doemit1 = doemit2 = false;
                    FP.world.remove(E);
                    p._steptype = CollideType.level | CollideType.playeronly;
                    var newM = new ScriptFoe(E.x - E.levelWidth/2, E.y - E.levelHeight/2);
                    newM.label = "CORRUPTMURKY";
                    newM.levelWidth = 64;
                    newM.levelHeight = 64;
                    FP.world.add(newM);
                    Alarm.add(()=>p.maxSpd.X = 2, 0.5f);
                }),
                58f
            });

            se.Add(Events.EasyEvent(1, delegate() {
            }));
            
            E.UpdateScripts.Add(delegate(Entity __E) {
                if(tt >= 0)
                {
                    tt++;
                    // Eoff eases toward a point on a 16 px loop. The weight tt/120 is clamped to
                    // [0, 1], so at tt = 60 it covers half the distance and from tt = 120 on it
                    // snaps to the loop. Eoff only moves where E's particles appear.
                    Eoff = FP.lerp(Eoff, new Vector2((float)Math.Cos(tt*0.1f + 0.75f) * 16, (float)Math.Sin(tt*0.1f) * 16), FP.clamp((tt-0)/(120f), 0, 1));
                }

                offset = cam.Position - cam.StartPosition;

                // The camera is locked to the CAM entity plus one full screen size on every frame.
                Game1.cam.Pos = FP.GetEntity("CAM").Position + new Vector2(Game1.WIDTH, Game1.HEIGHT);
                
                Global.RenderHUD = false;
                
                Player.direction.X = FP.sign(E.x - p.x);

                // While these flags are set, E and the player drift to the right at the ambient
                // speed each frame.
                if(followcam) E.x += Global.AmbientSpeed;
                if(followcamp) {p.x += Global.AmbientSpeed;}

                if(doemit1 && Scene.t % 5 == 0)
                {
                    Scene.Emit.play(FX.Slash, FP.array(E.x + Eoff.X, E.y + Eoff.Y), FX.StrangeMatterAnim);
                }

                if(doemit2 && Scene.t % 5 == 0)
                {
                    Scene.Emit.play(FX.Slash, FP.array(p.x, p.y), FX.StrangeMatterAnim);
                }
            });
        }

        /// <summary>
        /// Hover moves the foe sideways by one pixel per frame plus the camera's speed, and bobs it
        /// ±8 px around startY. It turns around when it leaves the camera's view on the side it is
        /// heading toward.
        /// </summary>
        public static void Hover(ScriptFoe E)
        {
            float deltat = 0;
            float tsign = 1;
            int dir = -1;

            E.UpdateScripts.Add(delegate(Entity __E)
            {
                deltat += tsign * World.Elapsed;
                // The direction of deltat flips only after deltat has gone past 0 or 1, so it goes
                // one step beyond the range before turning back; for example, 0.99 plus a 0.02
                // step gives 1.01, then it falls.
                if(deltat > 1 || deltat < 0) tsign *= -1;

                E.x += dir;
                E.x += (FP.GetEntity("CAM") as CameraLock).speed.X;
                E.stepmask = CollideType.none;
                E.ignore = CollideType.level;
                // circInOut eases deltat, so the foe slows at the top and bottom of each bob and
                // moves fastest in the middle.
                E.y = E.startY + FP.lerp(-8f, 8f, Easing.circInOut(deltat));

                // The turn test is tied to the current direction. Moving left, the foe turns once
                // it is a full width left of CAM.x; moving right, it turns past CAM.x + FP.width.
                if(E.x < FP.GetEntity("CAM").x - E.width && dir == -1 || E.x > FP.GetEntity("CAM").x + FP.width && dir == 1) dir *= -1;
            });
        }

        public static void Warn(float x, float y, float angle, float life, bool large = false, bool surround = false, bool single = false)
        {
            // The main warning sits at (x, y) and uses the big animation when large is set.
            Scene.Emit.play(FX.Shrink, FP.array<float>(x, y, 0, 0, life), large ? FX.WarningBigAnim : FX.WarningSmallAnim, true);

            // A second small marker is placed 16 px away. If angle/2 has a fractional part, the
            // first formula is used: angle 45 gives cos and sin of 45°, about (11.3, 11.3). Even
            // whole angles such as 90 use the second formula.
            if(!large && !single)
            Scene.Emit.play(FX.Shrink, FP.array<float>(x +  (angle/2f!=Math.Floor(angle/2f) ? (float)Math.Cos((angle-90)*-FP.PI/180f) * (32/2) : (float)Math.Cos((angle*-FP.PI/180f)-67.5f)*(32/2)), y +  (angle/2f!=Math.Floor(angle/2f) ? (float)Math.Sin((angle-90)*-FP.PI/180f) * (32/2) : (float)Math.Sin((angle*-FP.PI/180f)-67.5f)*(32/2)), 0, 0, life), large ? FX.WarningBigAnim : FX.WarningSmallAnim, true);

            // Each side marker is 24 px out at ±90° from angle and pulled 8 px back along angle.
            // It uses a life of 2 and passes single = true and surround = false, so the nested
            // call draws only its own marker and does not call itself again.
            if(surround)
            {
                var privatee = true;
                Warn(x + ((float)Math.Cos((angle - 90)*-FP.PI/180f) * 24) - ((float)Math.Cos((angle*-FP.PI/180f)) * 8),
                     y + ((float)Math.Sin((angle - 90)*-FP.PI/180f) * 24) - ((float)Math.Sin((angle*-FP.PI/180f)) * 8),
                     angle, 2, false, false, privatee);
                
                privatee = true;
                Warn(x + ((float)Math.Cos((angle + 90)*-FP.PI/180f) * 24) - ((float)Math.Cos((angle*-FP.PI/180f)) * 8),
                     y + ((float)Math.Sin((angle + 90)*-FP.PI/180f) * 24) - ((float)Math.Sin((angle*-FP.PI/180f)) * 8),
                     angle, 2, false, false, privatee);
            }
        }

        /// <summary>
        /// An alarm at 0.33 s sets the time scale to 0 and schedules 13 smoke bursts 0.125 s apart.
        /// At 0.33 + 15·0.125 = 2.205 s come a flash, 16 flash particles and a sound. At 3.205 s
        /// the time scale is set back to 1 and the foe can be removed.
        /// </summary>
        public static void BulletwaveCollisionMithi(ScriptFoe E, float inc = 1, float hp = 5, float multiplier = 1, bool remove = true)
        {
            var bt = 0f;
            var falltest = FX.Shrink;
            int firstamnt = 15;
            float firstamntdist = 0.125f;
            
            // The value is truncated toward zero: a multiplier of 1.5 gives 22, and 0.01 gives
            // max(1, 0.15) = 1.
            int secamnt = (int)(Math.Max(1, firstamnt * multiplier));
            float secamntdist = 0.125f;
            var _bt = 0f;

            // E's position and size are copied when the method is called, so the bursts and the
            // per-frame smoke stay where E was then; the final shower reads E.x live.
            float x = E.x;
            float y = E.y;
            float w = E.width;
            float h = E.height;
            float w2 = E.levelWidth / 2f;
            float h2 = E.levelHeight / 2f;

            Alarm.@add(() => Game1.TimeScale = 0, 0.33f);
            Alarm.@add(
                () => {
                    float offset = 90;

                    // The loop starts at firstamnt − 2 = 13 and counts down, so j runs from 12 to
                    // 0: thirteen bursts.
                    for(int j = firstamnt - 2; j-->0;)
                    {
                        // Each closure gets its own copy of the index, so each burst keeps its own
                        // delay and angle.
                        var _j = j;

                        Alarm.@add(()=>{
                            float rw = FP.rand((uint)w);
                            float rh = FP.rand((uint)h);

                            var gg = FP.choose<float>(new float[] { 0.5f, 1f, 2f });
                            var hh = gg;

                            for(int i = 3; i-->0;)
                            {
                                // Each burst has three emitters 120° apart, and j turns the whole
                                // set by another 45°: for j = 1 and i = 0, fs = 135.
                                var fs = offset + (_j)*(45) + 120*i;
                                Scene.Emit.play(FX.AngleTwist, FP.array(x, y + rh, gg, hh, fs, fs + 90, 60), FX.SmokeMediumAnim);
                            }
                            
                            // Each impact has a random pitch between −0.25 and 0.
                            Sound.impactheavy.Pitch = -FP.random*0.25f;
                            Sound.impactheavy.Play();

                            E.blink = 15;
                        }, _j * firstamntdist);
                    }

                    bt = 0;
                }
            , 0.33f);

            E.UpdateScripts.Add(_ => {
                // The divisor is (60 · 1.875)/60 = 1.875, so bt reaches 1 once 1.875 s of Elapsed
                // have added up.
                bt += World.Elapsed / (60f * (firstamnt * firstamntdist)/60f);
                _bt++;

                // The emission interval shrinks as bt grows: 15 ticks at bt = 0, 10 at 0.5, and 5
                // at 1.
                if(_bt % Math.Floor(5 + 10f * (1 - bt)) == 0)
                {
                    float angle = 0;

                    angle = FP.rand(360);

                    float rw = FP.rand((uint)w);
                    float rh = FP.rand((uint)h);
                    
                    for(int i = 8; i-->0;)
                    {
                        // Eight puffs 45° apart start from a random angle at a random point inside
                        // the copied rectangle.
                        Scene.Emit.play(FX.Shrink, FP.array<float>(x+rw, y+rh, 2, angle + 45 * i, 60), FX.SmokeMediumAnim, true);
                    }
                }
            });

            // The climax fires after the pause and the whole burst schedule; its nested alarm sets
            // the time scale back to 1 one second later.
            Alarm.@add(() => {
                Alarm.@add(() => Game1.TimeScale = 1, 1f);
                Global.WhiteFlash = new Vector2(1, 0.02f);

                float offset = 90;

                for(int i = 16; i-->0;)
                {
                    // Sixteen flash particles 22.5° apart form a full ring around the copied
                    // centre.
                    Scene.Emit.play(FX.Shrink, FP.array<float>(x + w2, y + h2, 3, offset + 22.5f * i, 120), FX.FlashRepeatAnim, true);
                }

                Sound.explodebig.Play();

                // The extra shower of secamnt flashes runs only when multiplier is above 1, with
                // one flash every 0.125 s.
                if(multiplier > 1)
                {
                    var radvar = 0.5f;

                    for(int i = 0; i < secamnt; i++)
                    {
                        var randxo = FP.randrange((uint)(E.levelWidth / 4), false);
                        var randyo = FP.randrange((uint)(E.levelHeight / 4), false);
                        var _i = i;

                        Alarm.@add(delegate(){
                            // Only even indices change radvar, and it never drops below zero, so
                            // each odd flash reuses the radius of the flash before it.
                            if(_i %2==0) radvar = Math.Max(0f, radvar - 0.08f + FP.rand(100)*0.01f);
                            Scene.Emit.play(falltest, FP.array<float>(
                                E.x + E.levelWidth/2 + randxo,
                                E.y + E.levelHeight/2 + randyo,
                                radvar*3,
                                90f + (FP.rand(90) * (_i % 2) == 0 ? 1 : -1),
                                240,
                                180,
                                0.3f), FX.FlashRepeatAnim, true);}, i*secamntdist);
                    }
                }
            }, 0.33f + firstamnt * firstamntdist);

            // This final alarm sets the time scale to 1 again, one second after the climax, even
            // if the climax alarm has already done so.
            Alarm.@add(() => {
                Game1.TimeScale = 1;

                if(remove)
                {
                    E.canRemove = true;
                    E.destroy();
                }
            }, 0.33f + firstamnt * firstamntdist + 1f);
        }

        /// <summary>
        /// Mithi2 uses the same freeze and the same 13 bursts, but with a fixed scale of 0.5 and
        /// positions read from E on each call. The time scale returns to 1 at 1.33 s, and nothing
        /// here removes the foe.
        /// </summary>
        public static void BulletwaveCollisionMithi2(ScriptFoe E, float inc = 1, float hp = 5, float multiplier = 1, bool remove = true)
        {
            var bt = 0f;
            int firstamnt = 15;
            float firstamntdist = 0.125f;
            
            int secamnt = (int)(Math.Max(1, firstamnt * multiplier));
            float secamntdist = 0.125f;
            var _bt = 0f;

            float w = E.width;
            float h = E.height;
            // ox moves the smoke to the horizontal centre of E's level rectangle; oy = 0 keeps it
            // at E's top edge.
            float ox = E.levelWidth / 2;
            float oy = 0;

            Alarm.@add(() => Game1.TimeScale = 0, 0.33f);
            Alarm.@add(
                () => {
                    float offset = 90;

                    for(int j = firstamnt - 2; j-->0;)
                    {
                        var _j = j;

                        Alarm.@add(()=>{
                            float rw = FP.rand((uint)w);
                            float rh = FP.rand((uint)h);

                            // Every burst uses the same scale here, where Mithi picks 0.5, 1 or 2
                            // at random.
                            var gg = 0.5f; var hh = gg;

                            for(int i = 3; i-->0;)
                            {
                                var fs = offset + (_j)*(45) + 120*i;
                                Scene.Emit.play(FX.AngleTwist, FP.array(E.x + E.levelWidth/2, E.y + rh, gg, hh, fs, fs + 90, 60), FX.SmokeMediumAnim);
                            }
                            
                            Sound.impactheavy.Pitch = -FP.random*0.25f;
                            Sound.impactheavy.Play();

                            E.blink = 15;
                        }, _j * firstamntdist);
                    }

                    bt = 0;
                }
            , 0.33f);

            // The 1.33 s delay is shorter than 0.33 s plus the largest burst delay of 1.5 s.
            Alarm.@add(() => Game1.TimeScale = 1, 1.33f);

            E.UpdateScripts.Add(_ => {
                bt += World.Elapsed / (60f * (firstamnt * firstamntdist)/60f);
                _bt++;
                
                if(_bt % Math.Floor(5 + 10f * (1 - bt)) == 0)
                {
                    // The centre is read from E on each hit, so the smoke follows E if it moves.
                    float cx = E.x + ox;
                    float cy = E.y + oy;
                    float angle = 0;

                    angle = FP.rand(360);

                    float rw = FP.rand((uint)w);
                    float rh = FP.rand((uint)h);
                    
                    for(int i = 8; i-->0;)
                    {
                        Scene.Emit.play(FX.Shrink, FP.array<float>(cx + rw, cy + rh, 2, angle + 45 * i, 60), FX.SmokeMediumAnim, true);
                    }
                }
            });
        }
    }
}
