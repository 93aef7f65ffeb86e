/*
 * Wraps a texture, or a clipped part of it, and draws it in one of two ways. When Sprite is set it
 * goes through the SpriteBatch, into a destination rectangle sized by width and height times
 * scaleX, scaleY and scale. When Sprite is cleared it is drawn as a textured Quad with its own
 * world, view and projection matrices. A shader or blend state forces the image into a batch of
 * its own: the world's open batch is ended, the image is drawn, and a default batch is reopened.
 * With UseTarget, the image is first drawn into the static Targ shared by every Image, and then
 * Targ is drawn back over the whole screen with the shader.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;

namespace NowherePatrol.Engine.graphics
{
    public class Image : Graphic
    {
        /// <summary>
        /// When non-null, the sprite path draws in a separate batch that uses this effect.
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Effect shader = null;
        public Texture2D texture;
        public Rectangle rect = new Rectangle();
        public int width, height;
        /// <summary>
        /// The source rectangle in texture pixels that the sprite path samples.
        /// </summary>
        public Rectangle clippingRect;
        /// <summary>
        /// Added to x and y when placing the destination rectangle, and applied as a translation in
        /// the quad path.
        /// </summary>
        public Vector2 offset = new Vector2();
        public Vector2 size = new Vector2();
        /// <summary>
        /// Created only when a texture is given, and used only by the non-Sprite path.
        /// </summary>
        private Quad quad;


        public Color color = Color.White;
        public float angle = 0;
        public Vector2 origin = new Vector2();
        /// <summary>
        /// The quad path turns these flip flags into sign changes in its world matrix.
        /// </summary>
        public SpriteEffects effect = 0;
        public BlendState blend = null;

        /// <summary>
        /// Draws into Targ first, then applies the shader to the whole screen-sized target instead
        /// of to this one draw.
        /// </summary>
        public bool UseTarget = false;

        //scale
        public float scale = 1;
        public override float Scale { get { return scale; } set { scale = value; } }
        /// <summary>
        /// Multiplied with scaleX or scaleY and with scale, so stretching one axis leaves the
        /// uniform scale untouched.
        /// </summary>
        public float scaleX = 1;
        public float scaleY = 1;
        /// <summary>
        /// Chooses the perspective projection and reversed camera transform in the quad path.
        /// </summary>
        public bool Perspective = false;
        /// <summary>
        /// Chooses between the SpriteBatch path and the Quad path in render.
        /// </summary>
        public bool Sprite = true;

        public void setpos(float x, float y)
        {
            this.x = x; this.y = y;
        }

        public void setpos(Vector2 pos)
        {
            setpos(pos.X, pos.Y);
        }

        /// <summary>
        /// Position lives in rect.X and rect.Y as ints, so setting 3.7 stores 3 and setting -3.7
        /// stores -3.
        /// </summary>
        public override float x { get { return rect.X; } set { rect.X = rect.X = (int)value; } }
        public override float y { get { return rect.Y; } set { rect.Y = rect.Y = (int)value; } }

        /// <summary>
        /// Static, so it is created once, sized to Game1.WIDTH by Game1.HEIGHT, and reused by every
        /// Image with UseTarget.
        /// </summary>
        public static RenderTarget2D Targ;

        public Image(Texture2D source, Rectangle? clippingRect = null)
        {
            if (Targ==null)
            Targ = new RenderTarget2D(Game1.gd, Game1.WIDTH, Game1.HEIGHT, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 2,
             RenderTargetUsage.PlatformContents);


            texture = source;
            if (texture != null)
            {
                // Starts at the full texture size; render overwrites Width and Height from the
                // scale factors each frame.
                rect = new Rectangle(0, 0, texture.Width, texture.Height);

                if (!clippingRect.HasValue)
                {
                    // With no clip the whole texture is sampled, and width and height are the
                    // texture's own size.
                    this.clippingRect = texture.Bounds;
                    width = source.Width;
                    height = source.Height;
                    quad = new Quad(source, source.Width, source.Height);
                }
                else
                {
                    this.clippingRect = clippingRect.Value;
                    width = clippingRect.Value.Width;
                    height = clippingRect.Value.Height;
                    quad = new Quad(source, width, height);
                    // The quad is sized to the clip, and its UVs are narrowed to that clip inside
                    // the full texture.
                    quad.UVPoints = Quad.PixelToUV(clippingRect.Value, source.Width, source.Height);
                }
            }
        }

        /// <summary>
        /// A solid rectangle: a width x height texture filled with the colour.
        /// </summary>
        public static Image createRect(int width, int height, Color color)
        {
            Texture2D tex = new Texture2D(Game1.gd, width, height);
            // One colour entry per pixel, width * height in all, so the whole texture is filled.
            Color[] data = new Color[width * height];
            for (int i = 0; i < data.Length; i++)
                data[i] = color;
            tex.SetData(data);
            return new Image(tex);
        }

        public void centerOrigin()
        {
            origin = new Vector2();
            // Integer division, so a 7-pixel-wide image gets origin X 3.
            origin.X += width / 2;
            origin.Y += height / 2;
        }

        public void center00()
        {
            // The draw places the origin point on the destination corner. Copying origin into
            // offset moves that corner by the same amount, so an unscaled image keeps its top-left
            // at x, y while it rotates about the origin.
            offset = origin;
        }

        public void centerAll()
        {
            centerOrigin();
            center00();
        }

        public void MoveTo(Vector2 v)
        {
            x = v.X; y = v.Y;
        }

        /// <summary>
        /// Only width, height and the sprite source change here; the quad's UVs follow only after
        /// ReMap is called.
        /// </summary>
        public void setClippingRect(Rectangle clippingRect)
        {
            this.clippingRect = clippingRect;
            width = clippingRect.Width;
            height = clippingRect.Height;
        }

        protected void ReMap()
        {
            // The sprite path reads clippingRect directly, so only the quad needs its UVs rebuilt.
            if (!Sprite)
                quad.UVPoints = Quad.PixelToUV(clippingRect, texture.Width, texture.Height);
        }

        /// <summary>
        /// Does the same sprite-path work as render(SpriteBatch) but draws the given texture; it
        /// does nothing when Sprite is false.
        /// </summary>
        public void render(SpriteBatch target, Texture2D tex)
        {
            if (!visible)
                return;


            if (Sprite)
            {

                // For example, width 7, scaleX 3 and scale 1 give a destination 21 pixels wide.
                rect.Width = (int)(width * scaleX * scale);
                rect.Height = (int)(height * scaleY * scale);
                Rectangle r = new Rectangle((int)(x + offset.X), (int)(y + offset.Y),
                    rect.Width, rect.Height);

                if (shader != null || blend != null)
                {

                    // A different effect or blend state needs its own Begin, so any batch the
                    // world has open is closed first.
                    if (FP.world.began)
                        FP.world.endbatch();


                    if (UseTarget)
                    {
                        // Clearing to transparent leaves only this image in the target for the
                        // shader pass that follows.
                        target.GraphicsDevice.SetRenderTarget(Targ);


                        target.GraphicsDevice.Clear(Color.Transparent);
                    }

                    FP.world.beginBatch(depth: null, effect: UseTarget ? null : shader, blend: blend);
                    target.Draw(tex, r, clippingRect, color, angle, origin, effect, 0f);

                    FP.world.endbatch();

                    if (UseTarget)
                    {
                        // Back on the world's target, Targ is stretched over a screen-sized
                        // rectangle at the camera's uncentred position, with the shader applied.
                        target.GraphicsDevice.SetRenderTarget(World.current);
                        FP.world.beginBatch(depth: null, effect: shader, blend: null);
                        target.Draw(Targ, new Rectangle((int)Game1.cam.UnCentered.X, (int)Game1.cam.UnCentered.Y,
                            Game1.WIDTH, Game1.HEIGHT), Color.White);
                        FP.world.endbatch();
                    }
                    // Reopens a default batch so later drawing in the frame has one open.
                    if (!FP.world.began)
                        FP.world.beginBatch();
                }
                else
                    target.Draw(tex, r, clippingRect, color, angle, origin, effect, 0f);

            }

        }

        public override void render(SpriteBatch target)
        {
            if (!visible)
                return;
            if (Sprite)
            {

                rect.Width = (int)(width * scaleX * scale);
                rect.Height = (int)(height * scaleY * scale);
                Rectangle r = new Rectangle((int)(x + offset.X), (int)(y + offset.Y), rect.Width, rect.Height);
                if (shader != null || blend != null)
                {
                    if (FP.world.began)
                        FP.world.endbatch();


                    if (UseTarget)
                    {
                        target.GraphicsDevice.SetRenderTarget(Targ);


                        target.GraphicsDevice.Clear(Color.Transparent);
                    }

                    FP.world.beginBatch(depth: null, effect: UseTarget ? null : shader, blend: blend);

                    // Point sampling with clamping is used for this draw.
                    target.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                    target.Draw(this.texture, r, clippingRect, color, angle, origin, effect, 0f);

                    FP.world.endbatch();

                    if (UseTarget)
                    {
                        target.GraphicsDevice.SetRenderTarget(World.current);
                        target.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                        FP.world.beginBatch(depth: null, effect: shader, blend: null);
                        target.Draw(Targ, new Rectangle((int)Game1.cam.UnCentered.X, (int)Game1.cam.UnCentered.Y,
                            Game1.WIDTH,Game1.HEIGHT), Color.White);
                        FP.world.endbatch();
                    }
                    if (!FP.world.began)
                        FP.world.beginBatch();
                }
                else
                    target.Draw(this.texture, r, clippingRect, color, angle, origin, effect, 0f);
            }
            else
            {
                // The quad draws outside the SpriteBatch, so the open batch is ended first and
                // reopened afterwards.
                if(FP.world.began)
                    FP.world.endbatch();

                quad.Child = true;

                quad.changeScale(new Vector2(scaleX,scaleY)*scale);

                quad.Child = true;

                quad.shader = shader;

                quad.texture = texture;

                // Each flip flag becomes -1 on its axis; s.X mirrors the rotation and the world
                // matrix's forward vector.
                Vector3 s =new Vector3( effect.HasFlag(SpriteEffects.FlipHorizontally) ? -1 : 1,
                    effect.HasFlag(SpriteEffects.FlipVertically) ? -1 : 1,1);

                // 57.29578 is 180/π, so radians become negated degrees; for example, 1.5708
                // becomes -90, or +90 when flipped horizontally.
                quad.angle = angle * -57.29578f*s.X;
                quad.ChangeOrigin(new Vector3(origin, 0));

                // Y is negated for both the position and the offset because the quad's space has Y
                // pointing up, while x, y are screen coordinates with Y pointing down.
                quad.effect.World = Matrix.CreateWorld(new Vector3(x, -y, 0), Vector3.Backward *s.X, Vector3.Down)*
                    Matrix.CreateTranslation(new Vector3(offset.X, -offset.Y, 0));

                quad.effect.Projection = Perspective ? Game1.PerspectiveProjection2D : Game1.Projection;
                quad.effect.View = Perspective ? Game1.cam.TransformPosReverse : Game1.cam.TransformNoZoom;
                // Vertices are rebuilt after scale, origin and angle change, before the quad
                // draws.
                quad.FillVertices();
                quad.render(target);
                if (!FP.world.began)
                    FP.world.beginBatch();
             }
        }

        /// <summary>
        /// Only -1 means flip on an axis; any other value leaves that axis unflipped. For example,
        /// flip(-1, 1) gives FlipHorizontally alone.
        /// </summary>
        public void flip(int horizontal, int vertical)
        {
            effect = (horizontal == -1 ? SpriteEffects.FlipHorizontally : SpriteEffects.None) |
                   (vertical == -1 ? SpriteEffects.FlipVertically : SpriteEffects.None);
        }
    }
}
