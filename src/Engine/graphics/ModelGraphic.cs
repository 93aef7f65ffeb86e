/*
 * Draws an XNA Model as a Graphic, placed by Position and Rotation and viewed through Game1.cam
 * with either an orthographic or a perspective projection. The constructor sets up the mesh
 * effects once, either textured and unlit or with fixed lighting. render closes the world's sprite
 * batch before the 3D draw and reopens it afterwards. When shader is set, the model is drawn into
 * an off-screen target, and that target is then drawn over the screen through the shader.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine.graphics
{
    public class ModelGraphic:Graphic
    {
        public Model model;
        public Effect shader = null;
        public float _scale = 1.0f;
        public Vector3 Scale = new Vector3(1, 1, 1);
        public Texture2D texture;
        public bool wireframe = false;
        public bool flipped = false;
        public bool Perspective = false;
        public BlendState blend = BlendState.NonPremultiplied;
        public DepthStencilState depthstate = DepthStencilState.Default;
        /// <summary>
        /// Uniform scale, applied on top of the per-axis Scale vector.
        /// </summary>
        public float scale { get { return _scale; } set { _scale = value; } }
        RenderTarget2D renderTarget;
        public ModelGraphic(Microsoft.Xna.Framework.Graphics.Model model, Microsoft.Xna.Framework.Graphics.Texture2D texture = null, BasicEffect nuEffect = null)
        {
            this.model = model;
            this.texture = texture;
            Position = new Vector3();
            Rotation = new Vector3();
            if (texture != null)
            {
                // With a texture, every mesh effect is cast to BasicEffect; when nuEffect is
                // given, it replaces the effect on every part of the mesh.
                foreach (ModelMesh mesh in model.Meshes)
                    for (int i = 0; i < mesh.Effects.Count; i++)
                    {
                        BasicEffect effect = mesh.Effects[i] as BasicEffect;
                        if (nuEffect == null)
                        {
                            effect.TextureEnabled = true;
                            effect.Texture = texture;
                            effect.EnableDefaultLighting();
                            effect.FogEnabled = false;
                            // EnableDefaultLighting is followed by LightingEnabled false, so the
                            // texture shows unlit.
                            effect.LightingEnabled = false;
                            effect.VertexColorEnabled = false;
                        }
                        else foreach (ModelMeshPart part in mesh.MeshParts) part.Effect = nuEffect;
                    }
            }
            else
            {
                // Without a texture, each effect gets a dim diffuse light, a green specular
                // highlight and a strong emissive 0.7, so the colours stay mostly flat and bright.
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.EnableDefaultLighting();
                        effect.DirectionalLight0.DiffuseColor = new Vector3(0.2f);
                        effect.DirectionalLight0.Direction = new Vector3(1, 0,-0.5f);
                        effect.DirectionalLight0.SpecularColor = new Vector3(0, 1, 0); // with green highlights
                        effect.AmbientLightColor = new Vector3(.2f, .2f, .2f);
                        effect.EmissiveColor = new Vector3(0.7f);
                        effect.Alpha = 1.0f;
                    }
                }
            }
            resetTarget();
        }
        public void resetTarget()
        {
            // Sized to the screen at the time of the call, with a depth-stencil buffer so the
            // model's depth test still works when it is drawn into this target.
            renderTarget = new RenderTarget2D(Game1.gd, Game1.WIDTH, Game1.HEIGHT, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
        }
        public override void render(SpriteBatch target)
        {
            if(!visible)return;
            // The 3D draw sets its own device states, so an open sprite batch is ended first; the
            // last line reopens it for the 2D drawing that follows.
            if(FP.world.began)FP.world.endbatch();
            if (shader != null)
            {
                target.GraphicsDevice.SetRenderTarget(renderTarget);
                target.GraphicsDevice.Clear(Color.Transparent);
            }
            target.GraphicsDevice.DepthStencilState = depthstate;
            target.GraphicsDevice.BlendState = blend;
            // Scale is applied before rotation. Rotation's components are in degrees and drive
            // swapped axes: Z turns about X, -Y about Y and -X about Z.
            Matrix transform = Matrix.CreateWorld(new Vector3(0,0,0), Vector3.Backward, Vector3.Up) 
                * Matrix.CreateScale(Scale) * Matrix.CreateScale(scale * 1f) 
                * Matrix.CreateRotationX(MathHelper.ToRadians(Rotation.Z)) * Matrix.CreateRotationY(MathHelper.ToRadians(-Rotation.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-Rotation.X));
            if (wireframe)
            {
                // Culling is off so back faces also show in wireframe.
                target.GraphicsDevice.RasterizerState = new RasterizerState() { FillMode = FillMode.WireFrame, CullMode = CullMode.None };
            }

            // Position goes into the view matrix with Y negated, because screen y grows downward.
            // In perspective, Z is negated and pushed back 50, so Position (10, 20, 5) becomes the
            // translation (10, -20, -55).
            model.Draw(transform,Perspective? Game1.cam.TransformPosReverse*Matrix.CreateTranslation(Position * new Vector3(1,-1,-1) + new Vector3(0, 0, -50)):Game1.cam.OrthoCam* Matrix.CreateTranslation(Position * new Vector3(1, -1, 0)),Perspective? Game1.PerspectiveProjection2D: Game1.Projection*2.0f);
            if (shader != null)
            {
                target.GraphicsDevice.SetRenderTarget(World.current);
            }
            if (shader!=null)
            {
                FP.world.beginBatch(null, shader, null);
                // Drawn at the camera's uncentered corner so the target covers exactly the visible
                // screen.
                target.Draw(renderTarget, new Rectangle((int)Game1.cam.UnCentered.X, (int)Game1.cam.UnCentered.Y, Game1.WIDTH, Game1.HEIGHT), Color.White);
                FP.world.endbatch();
            }
            if(!FP.world.began)FP.world.beginBatch();
        }

        /// <summary>
        /// Maps 2D x and y onto Position; Z is set only directly.
        /// </summary>
        public override float x
        {
            get
            {
                return Position.X;
            }
            set
            {
                Position.X = value;
            }
        }

        public override float y
        {
            get
            {
                return Position.Y;
            }
            set
            {
                Position.Y = value;
            }
        }
        
        public Vector3 Rotation;
        public Vector3 Position;
    }
}
