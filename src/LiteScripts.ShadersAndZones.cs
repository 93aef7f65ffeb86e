using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;

namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        public static void DEMOSTART(Entity _E)
        {
            Entities.LiteEntity E = (Entities.LiteEntity)_E;

            E.type = CollideType.reactor;
            // The reactor mask covers the whole placed area of the level object.
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
            E.debugDraw = false;

            // The string holds backslash-n pairs rather than real newlines. Bracketed tags such as
            // [wave] mark styled spans of the text.
            string text = "Welcome to the [wave,rainbow]Nowhere Patrol[/] demo. \\n\\nIt's basically the full game without art, sound, and some other stuff[wave]...[/]\\n\\nJust go right. [size=2,wave]--------->[/]";

            SpriteText ren = new SpriteText(Entities.Global.fontPixelEmulator);
            ren.text = text;
            ren.alignment = Align.center;
            // This is the wrap width. Lines longer than it break, and each line is centred.
            ren.maxLineWidth = 320;

            // Update is empty, so the text is static and only drawn.
            E.Update = (o) => { };

            E.Render = new DemoStartText { ren = ren }.RenderText;
        }

        public static void DEMOEND(Entity _E)
        {
            Entities.LiteEntity E = (Entities.LiteEntity)_E;

            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
            E.debugDraw = false;

            string text = "Hello! You finished the Nowhere Patrol demo! Thanks for playing. The content is mostly done. So there's not much I'll be adding beyond this point. I'm aware lots of things are janky, and a lot of things need art. I will work on those in due time. With that in mind, I'm [wave,wiggle]only[/] curious about bugs and thoughts on gameplay. \\n\\n[color=red]If someone other than the developer gave you this demo, report them to me with proof so that I will kill them.[/]" ;

            SpriteText ren = new SpriteText(Entities.Global.fontPixelEmulator);
            ren.text = text;
            ren.alignment = Align.center;
            ren.maxLineWidth = 300;

            var state = new DemoEndText { ren = ren };
            E.Update = state.UpdateText;

            E.Render = state.RenderText;
        }

        public static void PLAYERONLY(Entity _E)
        {
            Entities.LiteEntity E = (Entities.LiteEntity)_E;
            // This zone collides with the player only. It has nothing to draw.
            E.type = CollideType.playeronly;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
            (E.mask as Polygon).angle = E.levelAngle*-57.29578f;
            E.debugDraw = false;

            E.Render = (T) =>
            {

            };
        }

        public static void INITFINALE(Entity _E)
        {
            Entities.LiteEntity E = (Entities.LiteEntity)_E;
            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            E.Update = new FinaleHoverTrigger { E = E }.StartHover;

            E.debugDraw = false;

            E.Render = (T) =>
            {

            };
        }

        public static void SOLID(Entity _E)
        {
            Entities.LiteEntity E = (Entities.LiteEntity)_E;

            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            Entities.Ground g = null;

            E.Update = (o) =>
            {
               
            };

            E.debugDraw = false;

            E.Render = (T) =>
            {

            };
        }

        public static void EXSHADER(Entity _E)
        {
            var E = (Entities.LiteEntity)_E;
            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float baseamount = 0;

            var graphic   = new Entities.GraphicEntity(null, layer: -13);
            
            ModelGraphic cylinder = new ModelGraphic(Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/scene/cylinderbg"), Game1.Request<Texture2D>("graphics/scene/glitterspace"));

            Entities.Player p = Scene.player;
            float effectt = 0;
            float baset = 0;

            bool spawned = false;

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Update = (o) =>
            {
                if (!spawned)
                {

                }

            };
#endif

            E.layer = 2;

            E.debugDraw = false;

            int width = 64;
            int height = 64;

            var cam = FP.GetEntity("CAM");

            float bs = 0;

            Texture2D tex = Game1.Request<Texture2D>("graphics/scene/diamonds");

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            graphic.RenderScript = (e) =>
            {

            };

            E.Render = (T) =>
            {
                cylinder.FaceCenter = true;

                Engine.graphics.Texture currentMap = (Engine.graphics.Texture)cam.Graphic;

                // The camera frame is dithered into the default camera's dither target, and that
                // target is then used as the cylinder texture. The Dither object is disposed when
                // the block ends, but the target keeps the result.
                using (Dither dither = new Dither())
                {

                    dither.Apply(currentMap, Engine.FP.camera.defaultCam.ditherTarget, 2);
                    currentMap = Engine.FP.camera.defaultCam.ditherTarget;
                }
                cylinder.texture = currentMap;
                // The offset subtracts the camera position so the cylinder stays fixed in the
                // world instead of moving with the view.
                cylinder.Render(new Vector3(E.x, E.y, 0), new Microsoft.Xna.Framework.Matrix(), position - new Vector3(FP.camera.Position.X, FP.camera.Position.Y, 0), 0, Vector2.Zero, Vector2.One);
            };
#endif
            var state = new ExShaderBackground { baseamount = baseamount, cylinder = cylinder, effectt = effectt, baset = baset, spawned = spawned, cam = cam, bs = bs, tex = tex };
            E.Update = state.UpdateBackground;
            graphic.RenderScript = state.RenderDiamondLayer;
            FP.world.add(graphic);
            E.Render = state.RenderBackground;

        }

        public static void CUTSCENESHADER(Entity _E)
        {
            var E = (Entities.LiteEntity)_E;
            // vars[0] and vars[2] start non-zero, so the background choice below starts on the
            // third texture.
            E.vars = new float[] {5,0,9,0};
            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float baseamount = 0;

            ModelGraphic cylinder = new ModelGraphic(Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/scene/cylinderbg"), Game1.Request<Texture2D>("graphics/scene/glitterstretch"));

            Texture2D bg1 = Game1.Request<Texture2D>("graphics/scene/bonusbg");
            Texture2D bg2 = Game1.Request<Texture2D>("graphics/scene/glitterspace");
            Texture2D bg3 = Game1.Request<Texture2D>("graphics/scene/glitterstretch");

            Entities.Player p = Scene.player;
            float effectt = 0;
            float baset = 0;

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Update = (o) =>
            {
            };
#endif

            E.layer = -8;

            E.debugDraw = false;
            int width = 64;
            int height = 64;

            var cam = FP.GetEntity("CAM");
            float bs = 0;

            Texture2D tex = Game1.Request<Texture2D>("graphics/scene/diamonds");
            // This is evaluated once, when the script is created. Changing character or room
            // afterwards does not change it.
            bool murky = Entities.Global.CharacterIndex == 2 && Scene.LevelRoomName != "menus";

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Render = (T) =>
            {
                // The effect is applied only while the cylinder draws, then cleared so later layer
                // draws are unaffected.
                Game1.DEBUGLAYER.Effect = murky ? LiteScripts.effect : null;
                // The cylinder is textured with the current rendered frame, so it mirrors the
                // scene behind it.
                cylinder.texture = FP.ForegroundTexture((Engine.graphics.Texture)cam.Graphic);
                cylinder.FaceCenter = true;
                cylinder.Render(new Vector3(E.x, E.y, 0), position - new Vector3(FP.camera.Position.X, FP.camera.Position.Y, 0), Vector2.Zero, Vector2.One);
                Game1.DEBUGLAYER.Effect = null;

                // vars[0] = 0 picks the first background. Otherwise vars[2] = 0 picks the second,
                // and any other value the third.
                Texture2D currentMap = E.vars[0] == 0 ? bg1 : (E.vars[2] == 0 ? bg2 : bg3);
            };
#endif
            var state = new CutsceneBackground { E = E, baseamount = baseamount, cylinder = cylinder, bg1 = bg1, bg2 = bg2, bg3 = bg3, effectt = effectt, baset = baset, bs = bs, murky = murky };
            E.Update = state.UpdateBackground;
            E.Render = state.RenderBackground;

        }

        public static void SHADER(Entity _E)
        {
            // The effect is static and shared by every script that uses it. It is built on the
            // first SHADER only and reused afterwards.
            if(effect == null)
                effect = Game1.initializeEffect(Game1.basicEffect, null);

            var E = (Entities.LiteEntity)_E;
            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            var charge = new Engine.graphics.Image(Game1.Request<Texture2D>("graphics/effect/charge"));
            charge.centerOrigin();
            var chargeeffect = Game1.Request<Effect>("graphics/shader/Threshold");

            charge.shader = chargeeffect;

            float baseamount = 0;

            ModelGraphic cylinder = new ModelGraphic(Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/scene/cylinderbg"), Game1.Request<Texture2D>("graphics/scene/bonusbg"));

            // The quads take 48x48 cells from a 256x256 sheet and are pivoted on their centre (24,
            // 24).
            Quad q = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            Image i = new Image(q.texture, new Rectangle(112, 120, 48, 48));
            i.centerOrigin();
            q.UVPoints = Quad.PixelToUV(new Rectangle(160, 120, 48, 48), 256, 256);

            Quad q1 = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            q1.UVPoints = Quad.PixelToUV(new Rectangle(160, 120, 48, 48), 256, 256);

            Quad q2 = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            q2.UVPoints = Quad.PixelToUV(new Rectangle(112, 168, 48, 48), 256, 256);

            Entities.Player p = Scene.player;
            // The trail starts at the player's position when the script is created.
            Entities.TrailGraphicEntity trail = new Entities.TrailGraphicEntity(p.x, p.y,q,q1,q2);
            trail.wormCount = 3;
            trail.mergeQuads = false;

            ModelGraphic plane = new ModelGraphic(Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/entity/mob/plane"), Game1.Request<Texture2D>("graphics/entity/mob/butterflywing"));
    
            float effectt = 0;
            float baset = 0;

            float prevx = 0;
            float prevy = 0;

            float xdif = 0;
            float ydif = 0;

            float x = -32;

            float t0 = 0;
            float t = 0;
            float t1 = 0;
            float t2 = 0;
            float t3 = 0;

            bool retract = false;

            var img = new Animation(Entities.Global.items_large, FP.array<int>(new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }), 1f, new Rectangle(0, 0, 390, 390), 130, 130);
            
            img.centerOrigin();

            var doorframe = new Image(Entities.Global.items_other.texture, new Rectangle(170, 8, 34, 48));

            var door = new Image(Entities.Global.items_other.texture, new Rectangle(208, 8, 34, 48));
            var doormask = new Image(Entities.Global.items_other.texture, new Rectangle(136, 8, 34, 48));
            var backs = new int[] { 4, 6, 8 };

            // The origin sits at the horizontal middle of the 34-pixel-wide pieces and at their
            // top edge.
            doormask.origin = doorframe.origin = new Vector2(17, 0);

            // The door is shifted 13 pixels left of the shared origin so it lines up inside the
            // frame.
            door.offset.X -= 13;

            var fronts = new int[] { 1,2,3,4,5,7 };

            // A random entry is picked from each small table once, when the script is created.
            var frontchoice = backs[FP.rand((uint)backs.Length - 1)];
            var backchoice = fronts[FP.rand((uint)fronts.Length - 1)];

            E.Update = (o) =>
            {
            };

            E.debugDraw = false;

            int width = 64;
            int height = 64;

            var cam = FP.GetEntity("CAM");

            Microsoft.Xna.Framework.Matrix planeTransform = plane.model.Bones["Plane"].Transform;

            // The shared effect is set up for untextured, unlit, vertex-coloured drawing. This
            // affects every later user of it.
            effect.TextureEnabled = false;
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = true;
            effect.FogEnabled = false;

            Vector3 start = new Vector3(E.x + 8, E.y + 8, 0);
            Vector3 end = default(Vector3);

            img.shader = Entities.Global.Outline;

            Image face = new Image(Entities.Global.items_large.texture, new Rectangle(0, 512, 378, 378));
            face.centerOrigin();

            E.layer = -4;

            float y = 0;

            E.Render = (T) =>
            {
            };

        }

        public static void SPAWNER(Entity _E)
        {
            var E = (Entities.LiteEntity)_E;

            Entities.Player p = Scene.player;

            float x = -32;

            float t0 = 0;
            float t = 0;
            float t1 = 0;
            float t2 = 0;
            float t3 = 0;

            bool retract = false;

            var img = new Animation(Entities.Global.items_large, FP.array<int>(new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }), 1f, new Rectangle(0, 0, 390, 390), 130, 130);

            img.centerOrigin();

            var doorframe = new Image(Entities.Global.items_other.texture, new Rectangle(170, 8, 34, 48));

            var door = new Image(Entities.Global.items_other.texture, new Rectangle(208, 8, 34, 48));
            var doormask = new Image(Entities.Global.items_other.texture, new Rectangle(136, 8, 34, 48));
            var backs = new int[] { 4, 6, 8 };

            doormask.origin = doorframe.origin = new Vector2(17, 0);

            door.offset.X -= 13;

            var fronts = new int[] { 1,2,3,4,5,7 };

            var frontchoice = backs[FP.rand((uint)backs.Length - 1)];
            var backchoice = fronts[FP.rand((uint)fronts.Length - 1)];

            // Facing is forced to the right before the door offsets, which multiply by this
            // direction.
            Entities.Player.direction.X = 1;
            var cam = FP.GetEntity("CAM");

            int started = 0;

            // In endurance mode the value left over from a failed run becomes the current value.
            // It is then zeroed so a later spawner does not apply it again.
            if (Entities.Global.Mode == Entities.GameMode.Endurance)
            {
                Entities.Global.current = Entities.Global.failedcurrent;
                Entities.Global.failedcurrent = 0;
            }

            bool soundplayed = false;
#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Update = (o) =>
            {
                // levelPos is divided by the level length (tile size times block count), so the
                // music starts once the player is past 70% of the level. For example, with
                // 32-pixel tiles and 100 blocks it starts past 2240. The soundplayed flag keeps it
                // from restarting every frame.
                if(FP.levelPos/(FP.SquareTileSize*FP.allblocks.Count) > .7f && !soundplayed)
                {
                    FX.Play("sound/music/grooveinthedark (loop)", volume:.3f, loop:true);
                    soundplayed = true;
                }

            };
#endif

            E.debugDraw = false;

            E.layer = -4;

            img.shader = Entities.Global.Outline;

            Image face = new Image(Entities.Global.items_large.texture, new Rectangle(0, 512, 378, 378));
            face.centerOrigin();

            // Position -1 sets the draw order of this graphic relative to the level.
            Entities.GraphicEntity graphic = new Entities.GraphicEntity(null, layer: -1);

            float y = 0;
            float _y = 0;

            var state = new PlayerEntrance {
                E = E, p = p, x = x, t0 = t0, t = t, t1 = t1, t2 = t2, t3 = t3, retract = retract, img = img,
                doorframe = doorframe, door = door, doormask = doormask, frontchoice = frontchoice, backchoice = backchoice,
                cam = cam, started = started, soundplayed = soundplayed, face = face, y = y, _y = _y
            };
            E.Update = state.UpdateEntrance;

            // The door-and-portrait graphic exists only for character 0. Only then is it added to
            // the world.
            if(Entities.Global.CharacterIndex == 0)
            {
#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
                graphic.RenderScript = (e) =>
                {
                    // The door pieces slide along the facing direction by t2 widths. The mask
                    // takes the full 18-pixel t3 offset and the door only half of it, so the two
                    // separate as they move.
                    doormask.Render(new Vector2(x, y) + Entities.Player.direction * (t2 * doormask.Width + t3*(18)));
                    doorframe.Render(new Vector2(x, y) + Entities.Player.direction * t2 * doorframe.Width);

                    door.Render(new Vector2(x, y) + Entities.Player.direction * (t2 * door.Width + t3 * (18 / 2)));

                    // The portrait moves left by t2 times 48 plus half its width, clearing the
                    // door as it opens.
                    img.Render(new Vector2(x - t2 * (48 + img.Width / 2), y));
                };
#endif
                graphic.RenderScript = state.RenderDoorMask;

                FP.world.add(graphic);
            }

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Render = (T) =>
            {
                float mult = 3;

                t = 1;
                t0 = 1 - t2 * 1;
                // The fade only begins once t2 passes 2.1 and is complete at 3.1. For example, t2
                // = 2.6 gives t1 = 0.5.
                t1 = FP.Clamp(t2 - 2.1f, 0, 1);

                // The shared effect is set on the layer only for this draw and cleared afterwards,
                // so other layers render without it.
                Game1.DEBUGLAYER.Effect = effect;

                Game1.device.BlendState = BlendState.AlphaBlend;
                Game1.device.DepthStencilState = DepthStencilState.Default;

                var current = FP.ForegroundTexture((cam.Graphic as Engine.graphics.Texture));

                Texture2D currentMap = current;

                Game1.device.SamplerStates[0] = SamplerState.PointClamp;
                Game1.spriteBatch.Begin(sortMode: SpriteSortMode.Deferred, samplerState: SamplerState.PointClamp, blendState: Engine.FP.AlphaBlend, depthStencilState: DepthStencilState.None, rasterizerState: Engine.graphics.Texture.RasterizerState);

                var yf = 0f;
                // The transition has two phases. Below t1 = 0.7 the strip grows in height; from
                // 0.7 to 1.0 it slides downward instead.
                var i1 = t1 < .7f;
                if(!i1)
                    yf = MathHelper.Lerp(0, Game1.height/1.5f, (t1-.7f)/.3f);

                // Each phase is mapped back to 0..1 and then into 0.04..0.64 of the texture
                // height. For example, t1 = 0.35 gives 0.34, and so does t1 = 0.85, because the
                // second phase restarts the ramp.
                var interp = FP.Clamp(t1 < .7f ? (t1 / .7f) : (t1 - .7f) / .3f, 0, 1) *.6f + .04f;
                var y1 = Game1.height;

                var f = -y + Game1.cam.UnCentered.Y;

                for (int _ = 0; _ < 1; _++)
                {
                    Rectangle rect = new Rectangle(0, 0, currentMap.Width, (int)(currentMap.Height* interp));
                    // These strips fade in with t1 while the plain frame drawn below fades out
                    // with 1 - t1, giving a crossfade.
                    Game1.spriteBatch.Draw(currentMap, new Vector2(0, yf + f ), rect, Color.White*t1);
                    // A second copy sits one screen height lower so the slide never exposes an
                    // empty band.
                    Game1.spriteBatch.Draw(currentMap, new Vector2(0,yf+ y1 + f), rect, Color.White*t1);
                }
                // The batch is reset before the plain frame is drawn, so that draw does not reuse
                // the point-clamp, no-depth state begun above.
                Engine.FP.resetSpriteBatch();
                Game1.device.SamplerStates[0] = SamplerState.LinearWrap;
                Game1.spriteBatch.Draw(current, Vector2.Zero, Color.White* (1-t1));

                Game1.DEBUGLAYER.Effect = null;

                Game1.DEBUGLAYER.Effect = null;
            };
#endif
            E.Render = state.RenderEntrance;

        }


        public static void GIANTSHADER(Entity _E)
        {
            var E = (Entities.LiteEntity)_E;
            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            var charge = new Engine.graphics.Image(Game1.Request<Texture2D>("graphics/effect/charge"));
            charge.centerOrigin();
            var chargeeffect = Game1.Request<Effect>("graphics/shader/Threshold");

            charge.shader = chargeeffect;

            float baseamount = 0;

            ModelGraphic cylinder = new ModelGraphic(Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/scene/cylinderbghd"), Game1.Request<Texture2D>("graphics/scene/cylindertest"));

            Quad q = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            Image i = new Image(q.texture, new Rectangle(112, 120, 48, 48));
            i.centerOrigin();
            q.UVPoints = Quad.PixelToUV(new Rectangle(160, 120, 48, 48), 256, 256);

            Quad q1 = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            q1.UVPoints = Quad.PixelToUV(new Rectangle(160, 120, 48, 48), 256, 256);

            Quad q2 = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            q2.UVPoints = Quad.PixelToUV(new Rectangle(112, 168, 48, 48), 256, 256);


            Entities.Player p = Scene.player;
            Entities.TrailGraphicEntity trail = new Entities.TrailGraphicEntity(p.x, p.y,q,q1,q2);
            trail.wormCount = 3;
            trail.mergeQuads = false;

            float effectt = 0;
            float baset = 0;

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Update = (o) =>
            {
            };
#endif

            E.layer = 2;

            E.debugDraw = false;

            int width = 64;
            int height = 64;

            var cam = FP.GetEntity("CAM");

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Render = (T) =>
            {
                // The cylinder is retextured from the camera frame every draw, so it always shows
                // the latest scene.
                RenderTarget2D currentMap = FP.ForegroundTexture(cam.Graphic as Engine.graphics.Texture);

                cylinder.texture = currentMap;
                cylinder.Render(new Vector3(E.x, E.y, 0), new Microsoft.Xna.Framework.Matrix(), position - new Vector3(FP.camera.Position.X, FP.camera.Position.Y, 0), 0, Vector2.Zero, Vector2.One);
            };
#endif
            var state = new GiantBackground { charge = charge, baseamount = baseamount, cylinder = cylinder, p = p, effectt = effectt, baset = baset, cam = cam };
            E.Update = state.UpdateBackground;
            E.Render = state.RenderBackground;

        }

        public static void BGBILLBOARD(Entity _E)
        {
            var E = (Entities.LiteEntity)_E;
            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            var charge = new Engine.graphics.Image(Game1.Request<Texture2D>("graphics/effect/charge"));
            charge.centerOrigin();
            var chargeeffect = Game1.Request<Effect>("graphics/shader/Threshold");

            charge.shader = chargeeffect;

            float baseamount = 0;

            ModelGraphic cylinder = new ModelGraphic(Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/scene/cylinderbghd"), Game1.Request<Texture2D>("graphics/scene/billboardtest"));

            Quad q = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            Image i = new Image(q.texture, new Rectangle(112, 120, 48, 48));
            i.centerOrigin();
            q.UVPoints = Quad.PixelToUV(new Rectangle(160, 120, 48, 48), 256, 256);

            Quad q1 = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            q1.UVPoints = Quad.PixelToUV(new Rectangle(160, 120, 48, 48), 256, 256);

            Quad q2 = new Quad(Game1.Request<Texture2D>("graphics/entity/items_other"), 48, 48, new Vector3(24, 24, 0));
            q2.UVPoints = Quad.PixelToUV(new Rectangle(112, 168, 48, 48), 256, 256);


            Entities.Player p = Scene.player;
            Entities.TrailGraphicEntity trail = new Entities.TrailGraphicEntity(p.x, p.y,q,q1,q2);
            trail.wormCount = 3;
            trail.mergeQuads = false;

            float effectt = 0;
            float baset = 0;

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Update = (o) =>
            {
            };
#endif

            E.layer = 2;

            E.debugDraw = false;

            int width = 64;
            int height = 64;

            var cam = FP.GetEntity("CAM");

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Render = (T) =>
            {
                RenderTarget2D currentMap = FP.ForegroundTexture(cam.Graphic as Engine.graphics.Texture);

                cylinder.texture = currentMap;
                cylinder.Render(new Vector3(E.x, E.y, 0), new Microsoft.Xna.Framework.Matrix(), position - new Vector3(FP.camera.Position.X, FP.camera.Position.Y, 0), 0, Vector2.Zero, Vector2.One);
            };
#endif
            var state = new BillboardBackground { charge = charge, baseamount = baseamount, cylinder = cylinder, p = p, effectt = effectt, baset = baset, cam = cam };
            E.Update = state.UpdateBackground;
            E.Render = state.RenderBackground;

        }

        public static void SHIPSHADER(Entity _E)
        {
            var E = (Entities.LiteEntity)_E;
            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);

            float baseamount = 0;

            ModelGraphic cylinder = new ModelGraphic(Game1.Request<Microsoft.Xna.Framework.Graphics.Model>("graphics/scene/cylinderbg"), Game1.Request<Texture2D>("graphics/scene/bgex2"));

            Entities.Player p = Scene.player;
            float effectt = 0;
            float baset = 0;

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Update = (o) =>
            {
            };
#endif

            E.layer = -13;

            E.debugDraw = false;

            int width = 64;
            int height = 64;

            // The vertical start is captured once at creation, so this background does not follow
            // later camera moves vertically.
            float starty = Game1.cam.UnCentered.Y+65;

#if OTHER_ENGINE_API // written against another engine API; the closure below is this tree's version
            E.Render = (T) =>
            {
                // The texture is taken from the current tile's graphic rather than the camera
                // entity.
                cylinder.texture = FP.ForegroundTexture(FP.camera.defaultCam.currentTile.cw.Graphic) as RenderTarget2D;
                // Unlike the other cylinders, this one is not turned to face the centre.
                cylinder.FaceCenter = false;

                cylinder.Render(new Vector3(E.x, E.y, 0), position - new Vector3(FP.camera.Position.X, FP.camera.Position.Y, 0), new Vector2(0, starty - cylinder.Height / 2), Vector2.One);
            };
#endif
            var state = new ShipBackground { baseamount = baseamount, cylinder = cylinder, effectt = effectt, baset = baset, starty = starty };
            E.Update = state.UpdateBackground;
            E.Render = state.RenderBackground;

        }
    }
}
