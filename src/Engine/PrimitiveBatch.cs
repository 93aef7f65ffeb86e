using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine
{
    /// <summary>
    /// Collects coloured vertices in world pixels (y down) and draws them as a list of lines or
    /// triangles through the camera, outside any SpriteBatch.
    /// </summary>
    public class PrimitiveBatch
    {
        private const int DefaultBufferSize = 500;

        private readonly GraphicsDevice device;
        private readonly BasicEffect basicEffect;
        private VertexPositionColor[] vertices = new VertexPositionColor[DefaultBufferSize];
        private int positionInBuffer = 0;
        private PrimitiveType primitiveType;
        private bool hasBegun = false;

        public PrimitiveBatch(GraphicsDevice device)
        {
            this.device = device;
            basicEffect = new BasicEffect(device);
            basicEffect.VertexColorEnabled = true;
        }

        /// <summary>
        /// projection is a y-up orthographic projection (Game1.Projection) and the camera's
        /// TransformNoZoom the view, as for Image's quads; world y is negated to match, and z is
        /// pushed inside the near plane (1) so vertices at z 0 are kept.
        /// </summary>
        public void Begin(PrimitiveType primitiveType, Camera cam, Matrix projection)
        {
            if (hasBegun) throw new InvalidOperationException("End must be called before Begin can be called again.");
            this.primitiveType = primitiveType;
            basicEffect.World = Matrix.CreateScale(1f, -1f, -1f) * Matrix.CreateTranslation(0f, 0f, -2f);
            basicEffect.View = cam.TransformNoZoom;
            basicEffect.Projection = projection;
            hasBegun = true;
        }

        public void AddVertex(Vector2 position, Color color, float z = 0)
        {
            if (!hasBegun) throw new InvalidOperationException("Begin must be called before AddVertex can be called.");
            if (positionInBuffer == vertices.Length)
                Array.Resize(ref vertices, vertices.Length * 2);
            vertices[positionInBuffer].Position = new Vector3(position, z);
            vertices[positionInBuffer].Color = color;
            positionInBuffer++;
        }

        public void End()
        {
            if (!hasBegun) throw new InvalidOperationException("Begin must be called before End can be called.");
            Flush();
            hasBegun = false;
        }

        private void Flush()
        {
            int count = primitiveType == PrimitiveType.LineList ? positionInBuffer / 2
                : primitiveType == PrimitiveType.TriangleList ? positionInBuffer / 3
                : primitiveType == PrimitiveType.LineStrip ? positionInBuffer - 1
                : positionInBuffer - 2;
            if (count > 0)
            {
                foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    device.DrawUserPrimitives(primitiveType, vertices, 0, count);
                }
            }
            positionInBuffer = 0;
        }
    }
}
