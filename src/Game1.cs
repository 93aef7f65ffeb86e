/*
 * Runs the game loop. It sets up a 320x180 native-resolution window scaled by an integer factor,
 * connects to the Steam API, and loads the shared effects and render targets. Each update polls
 * Steam callbacks, advances a fixed 1/60-second delta scaled by TimeScale, reads or replays input,
 * switches fullscreen mode when asked, retries audio, and then updates the camera and scene. Each
 * draw renders the scene, layers every world render target into the native-size backTarget through
 * the effects in the static Shader list, and scales backTarget onto the screen. Most state is
 * static, so other code reads input, timing, camera and batch through the class.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using NowherePatrol.Entities;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework.Audio;
using Steamworks;


namespace NowherePatrol
{

    /// <summary>
    /// Pairs an effect with a callback that runs on it before each composite in draw. exclude is
    /// indexed by render target, and a true entry draws that target without the effect.
    /// </summary>
    public struct ShaderArg
    {
        public string name;
        public Effect effect;
        public Func<Effect, object> function;
        public bool[] exclude;

        public ShaderArg(string name, Effect effect, Func<Effect, object> function, params bool[] exclude)
        {
            this.name = name;
            this.effect = effect;
            this.function = function;
            // An empty params array is stored as null, so a caller passing no flags gets the same
            // meaning as the other constructor's default. Draw treats null as excluding no target
            // other than index 3.
            this.exclude = exclude != null && exclude.Length == 0 ? null : exclude;
        }

        public ShaderArg(Effect effect, Func<Effect, object> function, bool[] exclude = null)
        {
            // This overload leaves the name empty, so the entry never matches the "timestop" check
            // in draw.
            name = "";
            this.effect = effect;
            this.function = function;
            this.exclude = exclude;
        }
    }
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Set in the constructor so static members such as ChangeScale can reach the running
        /// instance.
        /// </summary>
        public static Game1 Reference;

        VertexDeclaration vertexDeclaration;
        /// <summary>
        /// Native resolution. Every render target is this size, and the screen image is this times
        /// SCALE, so the default scale of 3 gives a 960x540 window.
        /// </summary>
        public static int WIDTH = 320, HEIGHT = 180;
        public static Vector2 RECT = new Vector2(WIDTH, HEIGHT);

        public static int OLDSCALE = 0;
        public static int OLDFULLSCREEN = 0;

        /// <summary>
        /// Integer upscaling factor for the window; ChangeScale and changeSize keep the back buffer
        /// in step with it.
        /// </summary>
        public static int scale = 3;
        static int _scale = 3;
        /// <summary>
        /// 1 requests fullscreen and 0 requests windowed mode. Update compares this with
        /// graphics.IsFullScreen every frame and switches mode when they differ.
        /// </summary>
        public static int FullScreen = 0;

        //View and perspective matrices
        public static Matrix Projection;

        public static Matrix PerspectiveProjection2D;
        public static Matrix PerspectiveProjection3D;

        public static GameWindow Win;

        protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

        public static SteamStatsAndAchievements cheevohandler;

        /// <summary>
        /// Integer division, so 320 gives 160 and 180 gives 90.
        /// </summary>
        public static int HALFWIDTH
        {
            get
            {
                return Game1.WIDTH / 2;
            }
        }

        public static int HALFHEIGHT
        {
            get
            {
                return Game1.HEIGHT / 2;
            }
        }

        public static int SCALE
        {
            get
            {
                return scale;
            }
            set { scale = value; }
        }

        static float _timescale = 1f;

        /// <summary>
        /// A fixed step of about 1/60 second scaled by TimeScale, not the measured frame time; at
        /// TimeScale 0.5 it is about 0.0083.
        /// </summary>
        public static float delta
        {
            get
            {
                return 0.016667f * TimeScale;
            }
        }

        /// <summary>
        /// Delta expressed in 60 Hz frames: 1 at full speed, 0.5 at half speed and 0 when paused.
        /// </summary>
        public static float dtfix
        {
            get
            {
                return delta * 60f;
            }
        }

        public static float TimeScale
        {
            get
            {
                return _timescale;
            }
            // Clamped to 0..1, so time can be slowed or stopped but never sped up; assigning 2
            // stores 1.
            set { _timescale = Engine.FP.clamp(value, 0f, 1f); }
        }

        /// <summary>
        /// Advanced once per update: a and replay directly, ticker by delta to drive TICK, and
        /// fixscreen and everyother as countdowns.
        /// </summary>
        Alarm a = new Alarm();
        Replay replay = new Replay();
        float ticker = 0f;
        int fixscreen = 0;
        int everyother = 0;
        Color DefColor = Color.Black;

        public Game1()
        {
            Reference = this;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";


            Engine.FP.width = WIDTH;
            Engine.FP.height = HEIGHT;

            // The back buffer starts at native size times SCALE; Initialize applies the same
            // values again.
            graphics.PreferredBackBufferWidth = WIDTH * SCALE;
            graphics.PreferredBackBufferHeight = HEIGHT * SCALE;
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.PreferMultiSampling = false;

            // Initialize switches this to true, so the loop runs at the fixed rate once it is
            // initialized.
            IsFixedTimeStep = false;

            graphics.ApplyChanges();
        }
        public static bool UseAudio = true;
        public static bool Writelogs = false;
        public static bool EditorMode = false;
        public static bool isSteamRunning = false;
        public static bool SteamOverlay = false;
        bool initcallback = true;

        private void Game1_Exiting(object sender, EventArgs e)
        {
            try
            {
                // A large countdown holds off the audio retry in update for 1000 updates while the
                // game shuts down.
                everyother = 1000;
                if (isSteamRunning) SteamAPI.Shutdown();
                isSteamRunning = false;
            }catch
            {

            }
        }

        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }

        /// <summary>
        /// The back buffer is resized only in windowed mode. The camera size is always taken from
        /// the current viewport, so it also follows fullscreen sizes.
        /// </summary>
        public void changeSize(int scale = 1)
        {
            if (FullScreen == 0)
            {
                graphics.PreferredBackBufferWidth = WIDTH * scale;
                graphics.PreferredBackBufferHeight = HEIGHT * scale;
                graphics.ApplyChanges();
            }
            cam.Width = this.GraphicsDevice.Viewport.Width;
            cam.Height = this.GraphicsDevice.Viewport.Height;
        }

        /// <summary>
        /// A nonzero m_bActive means the overlay has opened; the flag is cleared again when it
        /// closes.
        /// </summary>
        private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
        {

            if (pCallback.m_bActive != 0)
            {
                SteamOverlay = true;
            }
            else
            {
                SteamOverlay = false;
            }
        }


        /// <summary>
        /// If SoundEffect.Initialize throws, audio is switched off here and update keeps retrying
        /// every 180 updates.
        /// </summary>
        protected override void Initialize()
        {
            try
            {
                SoundEffect.Initialize();
            }catch
            {
                Console.WriteLine("NO AUDIO DEVICE DETECTED!");
                UseAudio = false;
            }


            IsMouseVisible = true;
            cheevohandler = new SteamStatsAndAchievements();
            cheevohandler.OnEnable();
            graphics.HardwareModeSwitch = false;
            graphics.PreferredBackBufferWidth = WIDTH * SCALE;
            graphics.PreferredBackBufferHeight = HEIGHT * SCALE;
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.GraphicsProfile = GraphicsProfile.HiDef;
     
            graphics.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            graphics.PreferMultiSampling = false;

            graphics.ApplyChanges();

            Window.Title = "Nowhere Patrol";

            int width = WIDTH; int height = HEIGHT;
            // Y runs upward in this projection; quadEffect gets its own y-down projection on every
            // update.
            Game1.Projection = Matrix.CreateOrthographicOffCenter(0, width, 0, height, 1, 1000);


            float width2 = 16;
            float height2 = 9;
            float size = 10;
            // At the near plane of 150 the frustum spans ±160 by ±90, the same 320x180 as the
            // native resolution.
            Game1.PerspectiveProjection2D = Matrix.CreatePerspectiveOffCenter(-width2* size, width2 * size,
              -height2 * size, height2 * size, 150, 10000);
     

            IsFixedTimeStep = true;
            Win = Window;
            base.Initialize();
            new SteamScript();
        }

        /// <summary>
        /// Each read of this property builds a new BasicEffect on gd, so every access allocates a
        /// separate effect.
        /// </summary>
        public static BasicEffect basicEffect
        {
            get
            {
                return new BasicEffect(gd);
            }
        }

        /// <summary>
        /// The world matrix maps (x, y, z) to (x, -y, -z), which turns the y-up Projection into a
        /// y-down space.
        /// </summary>
        public static BasicEffect initializeEffect(BasicEffect effect, Texture2D texture)
        {
            effect.World = Matrix.CreateWorld(new Vector3(0, 0, 0), Vector3.Backward, Vector3.Down);
            effect.Projection = Projection;
            effect.TextureEnabled = true;
            effect.Texture = texture;
            return effect;
        }

        public static Texture2D texture;
        public static GraphicsDevice gd;

      
        private static ContentManager _content;


        Quad quad;
        Image img;
        public static Texture2D BG;

        public static Effect ripple;
        public static Effect defaultEffect;
        public static Effect quadEffect;
        EffectParameter time;

        public static RenderTarget2D backTarget;
        public static RenderTarget2D foreTarget;

        FX fx;

        public static Global global;
      
        public static Image Dithertest;
        public static Image Dithertest2;

        public static Scene scene;

        public static KeyboardState Input;
        public static GamePadState GamePadInput;
        public static KeyboardState oldInput;
        public static GamePadState oldGamePadInput;
        public static Keys Key;

        /// <summary>
        /// Measured frame time in milliseconds and in seconds, written on each update; unlike
        /// delta, it is not scaled by TimeScale.
        /// </summary>
        public static double elapsedTimeMS;
        public static double elapsedTime;

        public static Camera cam;
        static SpriteBatch batch;

        /// <summary>
        /// True on updates where the accumulated scaled time has reached another 1/60-second step.
        /// </summary>
        public static bool TICK = false;
        public static bool BIGPICTURE = false;
        protected override void LoadContent()
        {
            try
            {
                // A failed init or a missing native library leaves isSteamRunning false. Update
                // then skips callback polling and overlay registration.
                if (!SteamAPI.Init()) Console.WriteLine("SteamAPI.Init() failed!"); else isSteamRunning = true;
            }
            catch (DllNotFoundException ex)
            {
                Console.WriteLine(ex);
            }
            // Game1_Exiting shuts the Steam API down if it was started.
            Exiting += new EventHandler<EventArgs>(Game1_Exiting);

            gd = GraphicsDevice;
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Request reads this field, so no content can be requested before LoadContent has run.
            _content = this.Content;

            defaultEffect = Request<Effect>("Default");
            quadEffect = Request<Effect>("Quad");
            ripple = Request<Effect>("Effect1");
            // Cached so that update can push the running time value into the ripple effect every
            // frame.
            time = ripple.Parameters["time"];

            Dithertest = new Image(Request<Texture2D>("graphics/shader/dither8x8"));
            Dithertest2 = new Image(Request<Texture2D>("graphics/shader/dither8x8_line"));


            // Both targets match the native resolution. backTarget keeps its contents when the
            // device switches targets, while foreTarget uses the platform default.
            backTarget = new RenderTarget2D(GraphicsDevice, WIDTH, HEIGHT, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
            foreTarget = new RenderTarget2D(GraphicsDevice, WIDTH, HEIGHT, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);

            quad = new Quad(texture, 64, 64, new Vector3());
            img = new Image(texture);
            // The null checks mean a repeated LoadContent keeps the existing camera, scene and
            // global state instead of replacing them.
            if (cam == null)
            {
                cam = new Camera(GraphicsDevice.Viewport);
                cam.Width = this.GraphicsDevice.Viewport.Width;
                cam.Height = this.GraphicsDevice.Viewport.Height;
                cam.LevelWidth = 1024;
                cam.LevelHeight = 720;
            }

            if (scene == null)
            {
                scene = new Scene();
                // The scene is also published as the engine's world.
                Engine.FP.world = scene;
                global = new Global();
            
                new FX();
            }
      
            dynamic test = new DynamicDictionary();
            test.test = null;
            new NowherePatrol.Engine.Sound();
        }


        public static Texture2D pixel;

        public static T Request<T>(string name)
        {
            return _content.Load<T>(name);
        }

        public static float t;


        /// <summary>
        /// Returns the scale actually applied. A value of 0 or less picks the largest factor that
        /// fits: the window width in fullscreen, the display width otherwise, e.g. 1920 / 320 = 6.
        /// A factor that is too wide falls back to 1; for example, 7 on a 1920 display would need
        /// 2240 pixels. Passing the current scale changes nothing.
        /// </summary>
        public static int ChangeScale(int newscale)
        {

            if (!(scale == newscale))
            {
                scale = newscale;
                if (scale <= 0)
                {
                    scale = FullScreen == 1 ? (int)Math.Floor(Reference.Window.ClientBounds.Width / (float)WIDTH) :
                        (int)Math.Floor(Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / (float)WIDTH);
                    Reference.changeSize(scale);
                }
                else
                {
                    if (WIDTH * scale > (FullScreen == 1 ? Reference.Window.ClientBounds.Width : Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width))
                    {
                        scale = 1;
                        Reference.changeSize(scale);
                    }
                    else
                        Reference.changeSize(scale);
                }
            }
            return scale;
        }

        public static bool INIT = false;

 

        protected void update(GameTime gameTime)
        {

            // The braces that follow form a plain block, not the body of this if, so
            // cheevohandler.Update runs whether or not Steam is running.
            if (isSteamRunning) Steamworks.SteamAPI.RunCallbacks();
            {

                if (isSteamRunning && initcallback)
                {
                    // Registered once, on the first update after Steam starts; initcallback then
                    // stays false.
                    m_GameOverlayActivated = Steamworks.Callback<Steamworks.GameOverlayActivated_t>.Create(OnGameOverlayActivated);
                    cheevohandler.OnEnable();

                    initcallback = false;
                }
                
              cheevohandler.Update();
            }
            
           
            base.Update(gameTime);
            // The camera size is reset from native size times SCALE on every update, overriding
            // the viewport size that changeSize set.
            cam.Width = Game1.WIDTH * Game1.SCALE;
            cam.Height = Game1.HEIGHT * Game1.SCALE;
            // Accumulates scaled time. Whenever it passes one 1/60 step, TICK is set and one step
            // is removed. At TimeScale 0.5, ticker gains about 0.0083 per frame, so TICK is true
            // about every second frame; at 0 it is never set again.
            ticker += Game1.delta;
            if (ticker < 0.016667f)
            {
                TICK = false;
              
              
            }
            else
            {
                ticker -= 0.016667f;
                TICK = true;
             
            }

            elapsedTimeMS = gameTime.ElapsedGameTime.TotalMilliseconds;
            elapsedTime = gameTime.ElapsedGameTime.TotalSeconds;
            a.update();
            Sound.Update();
            Input = Keyboard.GetState();
            GamePadInput = GamePad.GetState(PlayerIndex.One);
            // Records this frame's control keys, or plays the recorded ones back in their place.
            replay.update();
            // During playback the live keyboard state is replaced by the recorded keys, with
            // Keys.None entries dropped, so scene code sees only replayed keys. Gamepad state is
            // not replaced.
            if (Replay.Playing) Input = new KeyboardState(Array.FindAll(Replay.KeyData, k => k != Keys.None));
            Matrix cameraTransform = Matrix.CreateTranslation(-cam.UnCentered.X, -cam.UnCentered.Y, 0);
            // A top of 0 and a bottom of HEIGHT make y grow downward; the camera translation is
            // applied before the projection.
            Matrix orthographicprojection = Matrix.CreateOrthographicOffCenter(0, WIDTH, HEIGHT, 0, 0, 1000);
            quadEffect.Parameters["WorldViewProjection"].SetValue(cameraTransform * orthographicprojection);

            // Entering fullscreen sizes the back buffer to the display mode; draw then centers the
            // game image in it.
            if (FullScreen == 1 && !graphics.IsFullScreen)
            {
                graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
             
                graphics.IsFullScreen = true;
                graphics.ApplyChanges();
            }

            // Values above 1 count down to 1, and while fixscreen is nonzero the graphics settings
            // are reapplied on each update.
            if (fixscreen > 1)
                fixscreen -= 1;
            if (fixscreen != 0)
            {
                if (FullScreen == 1)
                {
                }
                graphics.ApplyChanges();
            }

            // Leaving fullscreen restores the scaled window size and sets fixscreen, so the
            // settings are applied again on the following updates.
            if (FullScreen == 0 && graphics.IsFullScreen)
            {

                graphics.IsFullScreen = false;
                changeSize(scale);
                fixscreen = 1;
            }

            
            cam.Update();
            // The scene updates before oldInput is overwritten below, so scene code can compare
            // Input with the previous frame's state in oldInput.
            scene.update(Game1.delta);
            scene.updateLists();


            gd = GraphicsDevice;
            // The first update copies the instance SpriteBatch into the static batch; after that
            // both refer to the same object. beginBatch and endbatch depend on this having
            // happened.
            if (batch == null) batch = spriteBatch; else spriteBatch = batch;
            IsMouseVisible = true;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            t += 0.1f;
            // t grows by 0.1 per update regardless of TimeScale.
            time.SetValue(t);

        

          
            oldInput = Input;
            oldGamePadInput = GamePadInput;

         
            // The countdown drops by one on each update. When audio is off and the countdown
            // reaches zero, initialization is tried again and the countdown is reset to 180.
            if (everyother > 0) everyother--;
              if (!UseAudio)
                if (everyother <= 0)
                {
                    try
                    {
                        everyother = 60 * 3;
                        SoundEffect.Initialize();
                        UseAudio = true;
                        Sound.InitializeSound();
                        MusicSound.RunSong();
                    }
                    catch
                    {
                        Console.WriteLine("NO AUDIO DEVICE DETECTED!");
                        UseAudio = false;
                    }
                }
        }

        
        /// <summary>
        /// When Writelogs is false, any exception from update is swallowed and the rest of that
        /// frame's update is skipped; when it is true, the exception propagates.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (!Writelogs)
            {
                try
                {
                    update(gameTime);
                }
                catch
                {

                }
            }
            else
            {
                update(gameTime);
            }
        }

        /// <summary>
        /// Fullscreen matches the display mode; windowed mode uses native size times scale.
        /// </summary>
        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            if (graphics.IsFullScreen)
            {
                graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            }
            else
            {
                graphics.PreferredBackBufferWidth = Game1.WIDTH * scale;
                graphics.PreferredBackBufferHeight = Game1.HEIGHT * scale;
            }
            graphics.ApplyChanges();
        }




        protected void draw(GameTime gameTime)
        {




            // The 1x1 white texture is created lazily on the first draw.
            if (pixel == null)
            {
                CreateThePixel(spriteBatch);
            }

            base.Draw(gameTime);
            GraphicsDevice.Clear(DefColor);
     

            cam.Update();
          
            scene.render(spriteBatch, cam.Transform);


            // These offsets center the scaled image on the display in fullscreen. For example,
            // 1920x1080 at SCALE 5 gives (960 - 800, 540 - 450) = (160, 90). Windowed mode draws
            // at the origin.
            int newx = (int)(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / 2f - (Game1.WIDTH * SCALE) / 2f);
            int newy = (int)(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height / 2f - (Game1.HEIGHT * SCALE) / 2f);

     

            if (!graphics.IsFullScreen)
                newx = newy = 0;

            GraphicsDevice.SetRenderTarget(backTarget);

            GraphicsDevice.Clear(DefColor);
            // Each world render target is drawn into backTarget in array order, so later targets
            // land on top.
            for(int i = 0; i < NowherePatrol.Engine.World.renderTargets.Length; i ++)
            {
                RenderTarget2D rt = NowherePatrol.Engine.World.renderTargets[i];
                // With shaders registered, the target is drawn once per entry, last entry first,
                // each time after that entry's function has run on its effect.
                if (Shader!= null && Shader.Count > 0)
                {
                    int j = Shader.Count;
                    while (j-- > 0)
                    {

                        ShaderArg _s = Shader[j];
                        _s.function(_s.effect);

                        // Target index 3, and any target flagged in exclude, is drawn with no
                        // effect.
                        bool cond = i == 3 || (_s.exclude != null && _s.exclude[i]);

                        batch.Begin(thing, BlendState.AlphaBlend, SamplerState.PointWrap, null, null, _s.name == "timestop" && i == 3 ? null : (cond) ? null : _s.effect);
                        spriteBatch.Draw(rt, new Rectangle(0, 0, WIDTH, HEIGHT), new Rectangle(0, 0, WIDTH, HEIGHT), Color.White);

                        batch.End();
                    }
                }else
                {

                    batch.Begin(thing, null, SamplerState.PointWrap, null, null, null);
                    spriteBatch.Draw(rt, new Rectangle(0, 0, WIDTH, HEIGHT), new Rectangle(0, 0, WIDTH, HEIGHT), Color.White);

                    batch.End();
                }
            }

            

            GraphicsDevice.SetRenderTarget(null);

            GraphicsDevice.Clear(DefColor);

            // The final pass upscales the native image by SCALE with point sampling, through the
            // LUT effect held by Scene.
            batch.Begin(thing, null, SamplerState.PointWrap, null, null, Scene.LUTS.effect);
            spriteBatch.Draw(backTarget, new Rectangle(newx, newy, WIDTH * SCALE, HEIGHT * SCALE), new Rectangle(0, 0, WIDTH, HEIGHT), Color.White);
          
            batch.End();
        }
        public static bool began = false;
        /// <summary>
        /// Deferred sorting, shared by every batch begun in this class.
        /// </summary>
        static SpriteSortMode thing = SpriteSortMode.Deferred;

        /// <summary>
        /// Draw applies the entries from the end of the list back to the start.
        /// </summary>
        public static List<ShaderArg> Shader = new List<ShaderArg>();


        protected override void Draw(GameTime gameTime)
        {
            if (!Writelogs)
            {
                try
                {
                    draw(gameTime);
                }
                catch
                {

                }
            }
            else
            {
                draw(gameTime);
            }
        }

        private static void CreateThePixel(SpriteBatch spriteBatch)
        {
            //Now we need to create a simple texture that we can draw as a "pixel".
            //We'll use the SpriteBatch object we have to handle this.
            //Create a texture that's 1 pixel big
            pixel = new Texture2D(spriteBatch.GraphicsDevice, 1, 1,
                false, SurfaceFormat.Color);
            // White lets a SpriteBatch tint color turn the pixel into any solid color.
            pixel.SetData<Color>(new Color[] { Color.White });
        }

        /// <summary>
        /// Callers must pair this with endbatch, and began reports whether a batch is open.
        /// Defaults are non-premultiplied blending and point clamping, with the camera transform
        /// applied.
        /// </summary>
        public static void beginBatch(DepthStencilState _state = null, Effect shader = null, BlendState bs = null)
        {
            if (bs == null) bs = BlendState.NonPremultiplied;
            batch.Begin(thing, bs, SamplerState.PointClamp, _state,null,shader, cam.Transform);
            began = true;
        }
        public static void endbatch()
        {
            began = false;
            batch.End();
        }
    }
}
