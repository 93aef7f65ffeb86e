/*
 * Draws a textured rectangle as two triangles sent straight to the graphics device. Points hold
 * the corners as offsets around the center, rotate stores each corner's turn about Origin in
 * AnglePoints, and FillVertices sums corners, turns, position and half the size into Vertices.
 * Only the constructor and MoveBy call FillVertices, so after rotate, changeScale or MoveTo
 * callers refill. render sets device states and wraps the sprite batch around drawQuad.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol.Engine.graphics {
	public class Quad : Graphic {
		public Vector3 Origin,Normal,Up,Left,Size;
		/// <summary>
		/// Corner order here: 0 upper left, 1 upper right, 2 lower right, 3 lower left; AnglePoints
		/// and UVPoints share it.
		/// </summary>
		public Vector3[] Points = new Vector3[4];
		public Vector3[] AnglePoints = new Vector3[4];
		public Vector2[] UVPoints = new Vector2[4];
		/// <summary>
		/// Vertices use another order: 0 lower left, 1 upper left, 2 lower right, 3 upper right.
		/// </summary>
		public Vector3 UpperLeftVertex {
			get {
				return Vertices[1].Position;
			}
			set {
				Vertices[1].Position = value;
			}
		}
		public Vector3 LowerLeftVertex {
			get {
				return Vertices[0].Position;
			}
			set {
				Vertices[0].Position = value;
			}
		}

		public Vector3 UpperRightVertex {
			get {
				return Vertices[3].Position;
			}
			set {
				Vertices[3].Position = value;
			}
		}

		public Vector3 LowerRightVertex {
			get {
				return Vertices[2].Position;
			}
			set {
				Vertices[2].Position = value;
			}
		}

		public Vector3 UpperLeft {
			get {
				return Points[0];
			}
			set {
				Points[0] = value;
			}
		}
		public Vector3 LowerLeft {
			get {
				return Points[3];
			}
			set {
				Points[3] = value;
			}
		}

		public Vector3 UpperRight {
			get {
				return Points[1];
			}
			set {
				Points[1] = value;
			}
		}

		public Vector3 LowerRight {
			get {
				return Points[2];
			}
			set {
				Points[2] = value;
			}
		}

		private float width, height;

		public VertexPositionNormalTexture[] Vertices;
		public short[] Indexes;

		public BasicEffect effect = null;
		public Effect shader = Game1.quadEffect;

		public float z = 0;

		private float _x, _y, _angle = 0;
		/// <summary>
		/// Degrees; assigning the current value is skipped, any other value reruns rotate.
		/// </summary>
		public float angle {
			get { return _angle; }
			set {
				if (value == _angle)
					return;
				rotate(value);
			}
		}
		public override float y {
			get { return _y; }
			set { _y = value; }
		}
		public override float x {
			get { return _x; }
			set { _x = value; }
		}

		public Camera cam = null;
		public bool restartBatch = false;
		public Vector2 Scale = Vector2.One;
		public int primitiveCount = 2;
		public bool Child = false;
		public bool Cancel = false;
		public BlendState blend = BlendState.AlphaBlend;

		public Quad() {

		}

		public Quad(Texture2D texture) : this(texture, texture.Width, texture.Height, new Vector3()) { }
		/// <summary>
		/// Corners start centered on zero, so width 32 spans -16 to 16; UVs cover the whole
		/// texture.
		/// </summary>
		public Quad(Texture2D texture, float width, float height, Vector3 origin = new Vector3()) {
			for (int i = 0; i < 4; i++) {
				Points[i] = new Vector3();
				AnglePoints[i] = new Vector3();
			}
			UVPoints[0] = new Vector2(0, 0);
			UVPoints[1] = new Vector2(1, 0);
			UVPoints[3] = new Vector2(0, 1);
			UVPoints[2] = new Vector2(1, 1);
			this.width = width;
			this.height = height;
			Size.X = width;
			Size.Y = height;
			this.texture = texture;
			this.effect = Game1.initializeEffect(Game1.basicEffect, texture);
			Vertices = new VertexPositionNormalTexture[4];
			Indexes = new short[6];

			Origin = origin;

			UpperLeft = new Vector3(-width / 2, -height / 2, 0);
			UpperRight = new Vector3(width / 2, -height / 2, 0);
			LowerLeft = UpperLeft + new Vector3(0, height, 0);
			LowerRight = UpperRight + new Vector3(0, height, 0);
			FillVertices();
		}
		/// <summary>
		/// Takes an absolute angle in degrees, negated into radians. Each corner is shifted into
		/// the 0..width frame and turned about Origin times Scale; only the shift is kept. Example:
		/// 2 by 2 quad, zero Origin, 90 degrees: upper right (2,0) goes to (0,-2), so
		/// AnglePoints[1] is (-2,-2).
		/// </summary>
		public void rotate(float angleDelta) {
			_angle = angleDelta;
			angleDelta *= -0.017453292F;
			Vector3 v, t;
			Vector3 midPoint = new Vector3(width / 2, height / 2, 0);
			Vector3 temp = Origin;
			Origin *= new Vector3(Scale,0);
			for (int i = 0; i < Points.Length; i++) {
				t = new Vector3();
				v = Points[i] + midPoint;
				float cos = v.X - Origin.X;//x1 - x2;
				float sin = v.Y - Origin.Y;//y1 - y2;

				float angle = (float)Math.Atan2(sin, cos);
				float length = (float)Math.Sqrt((cos * cos) + (sin * sin));
				t.X = (float)Math.Cos(angle + angleDelta) * length + (float)(Origin.X);//Got these equations from http://stackoverflow.com/questions/11736279/rotating-a-rectangle-based-on-a-center/11742961#11742961
				t.Y = (float)Math.Sin(angle + angleDelta) * length + (float)(Origin.Y);
				t -= v;
				AnglePoints[i] = t;
			}
			Origin = temp;
		}
		/// <summary>
		/// Scale is absolute: width becomes Size.X times Scale.X, so 32 at scale 2 gives 64. rotate
		/// is called directly, past the angle setter's equality check, to redo the shifts for the
		/// new size.
		/// </summary>
		public void changeScale(Vector2 Scale) {
			if (this.Scale == Scale) return;
			this.Scale = Scale;
			Vector3 ow = (UpperLeft - new Vector3(width / 2, height / 2, 0));
			width = Size.X * Scale.X;
			height = Size.Y * Scale.Y;
			UpperLeft = new Vector3(-width / 2, -height / 2, 0);
			UpperRight = new Vector3(width / 2, -height / 2, 0);
			LowerLeft = UpperLeft + new Vector3(0, height, 0);
			LowerRight = UpperRight + new Vector3(0, height, 0);
			float temp = angle;
			rotate(0);
			rotate(temp);
		}
		public void centerOrigin() {
			throw new Exception("centerOrigin is not supported.");
		}
		/// <summary>
		/// Converts a pixel rectangle to texture coordinates in Points order; region (16,0,16,16)
		/// on a 64 by 32 texture gives (0.25,0), (0.5,0), (0.5,0.5), (0.25,0.5).
		/// </summary>
		public static Vector2[] PixelToUV(Rectangle region, float width, float height) {
			return new Vector2[]{
					new Vector2(region.X / width, region.Y / height),
					new Vector2((region.X + region.Width) / width, region.Y / height),
					new Vector2((region.X + region.Width)/ width, (region.Y + region.Height) / height),
					new Vector2(region.X / width, (region.Y + region.Height)/ height) };
		}
		public void MoveBy(Vector3 amount) {
			x += amount.X;
			y += amount.Y;
			z += amount.Z;
			FillVertices();
		}
		public void MoveTo(float x,float y,float z) {
			MoveTo(new Vector3(x, y, z));
		}
		/// <summary>
		/// Sets position only; unlike MoveBy, Vertices are not refilled.
		/// </summary>
		public void MoveTo(Vector3 position) {
			x = position.X;
			y = position.Y;
			z = position.Z;
		}
		/// <summary>
		/// An unrotated quad 32 wide at x = 100 spans 100 to 132, since half the size is added to
		/// the centered corners. Child quads also shift back by the scaled Origin.
		/// </summary>
		public virtual void FillVertices() {
			Vector2 uv1 = UVPoints[0];
			Vector2 uv2 = UVPoints[1];
			Vector2 uv3 = UVPoints[3];
			Vector2 uv4 = UVPoints[2];

			Vertices[0].Position = LowerLeft + AnglePoints[3];
			Vertices[0].TextureCoordinate = uv3;
			Vertices[1].Position = UpperLeft + AnglePoints[0];
			Vertices[1].TextureCoordinate = uv1;
			Vertices[2].Position = LowerRight + AnglePoints[2];
			Vertices[2].TextureCoordinate = uv4;
			Vertices[3].Position = UpperRight + AnglePoints[1];
			Vertices[3].TextureCoordinate = uv2;
			for (int i = 0; i < Vertices.Length; i++) {
				Vertices[i].Normal = Normal;
				if(Child) Vertices[i].Position -= Origin * new Vector3(Scale.X,Scale.Y,1);
				Vertices[i].Position += (Pos() + new Vector3(width / 2, height / 2, 0));
			}
			// Two triangles, (0,1,2) and (2,1,3), sharing the upper-left to lower-right edge.
			Indexes[0] = 0;
			Indexes[1] = 1;
			Indexes[2] = 2;
			Indexes[3] = 2;
			Indexes[4] = 1;
			Indexes[5] = 3;
		}
		public Vector3 Pos() {
			return new Vector3(x,y,z);
		}
		/// <summary>
		/// Setting angle to 0 then back forces rotate to use the new Origin; at angle 0 both
		/// assignments are skipped.
		/// </summary>
		public void ChangeOrigin(Vector3 newOrigin) {
			if (Origin == newOrigin) return;
			Origin = newOrigin;
			float temp = angle;
			angle = 0;
			angle = temp;
		}
		public virtual void drawQuad(SpriteBatch target) {
			Camera camera = Game1.cam;
			// Pixel-space projection, y down from the viewport top, offset by the camera's
			// UnCentered position; only Child quads include effect.World.
			Matrix view = Matrix.CreateTranslation(-camera.UnCentered.X, -camera.UnCentered.Y, 0);
			Matrix projection = Matrix.CreateOrthographicOffCenter(
					   0, target.GraphicsDevice.Viewport.Width, // left, right
					   target.GraphicsDevice.Viewport.Height, 0, // bottom, top
					   0, 1000); // zNearPlane, zFarplane
			if (Child)
				Game1.quadEffect.Parameters["WorldViewProjection"].SetValue(effect.World * view * projection);
			else
				Game1.quadEffect.Parameters["WorldViewProjection"].SetValue(view * projection);
			Game1.quadEffect.Parameters["TileTexture"].SetValue(texture);
			effect.Texture = texture;
			target.GraphicsDevice.Textures[0] = texture;
			// shader is reset every draw, so quadEffect's passes always apply after each
			// BasicEffect pass.
			shader = Game1.quadEffect;
			foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
				pass.Apply();
				if (shader != null)
					foreach (EffectPass pass2 in shader.CurrentTechnique.Passes)
						pass2.Apply();
				target.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Vertices, 0, Vertices.Length, Indexes, 0, primitiveCount);
			}
		}

		public override void render(SpriteBatch target) {
			// With restartBatch, an open world sprite batch is ended before the direct draw and
			// begun again after.
			if(FP.world.began && restartBatch) FP.world.endbatch();
			if (!Cancel) {
				// Non-child quads draw without depth testing in their blend state; child quads use
				// default depth testing; Cancel swaps in the null camera view.
				if (!Child) {
					effect.View = Game1.cam.TransformNoZoom;
					target.GraphicsDevice.DepthStencilState = DepthStencilState.None;
					target.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
					target.GraphicsDevice.BlendState = blend;
				}
				else {
					Game1.gd.DepthStencilState = DepthStencilState.Default;
					Game1.gd.RasterizerState = RasterizerState.CullNone;
				}
			} else {
				effect.View = Camera.NullCamera;
				target.GraphicsDevice.DepthStencilState = DepthStencilState.None;
				target.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
				target.GraphicsDevice.BlendState = blend;
			}
			drawQuad(target);
			if(!FP.world.began && restartBatch) FP.world.beginBatch();
		}
	}
}
