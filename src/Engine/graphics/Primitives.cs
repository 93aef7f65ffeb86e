/*
 * Builds two drawable shapes on the Quad base. Primitive triangulates an outline of 2D points with
 * Poly2Tri into a flat, magenta triangle list and draws it straight from that array with
 * DrawUserPrimitives. MultiQuad builds a grid with one more vertex than cells along each side,
 * texture coordinates spanning 0 to 1, and a 16-bit index buffer holding two triangles per cell.
 * FillVertices copies Points into the vertex positions, and drawQuad uploads the vertices to the
 * GPU on every call. removeIndex collapses the triangles in the index buffer that use a given
 * vertex, so parts of the grid stop drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using NowherePatrol;
using NowherePatrol.Engine.graphics;

using Poly2Tri;

namespace NowherePatrol.Engine.graphics
{
    public class Primitive : Quad
    {
        public VertexPositionColor[] Vertices;
        
        private Polygon filledPoly;

        public short[] Indexes;

        public Vector2[] Points;
        public ushort[] indices16Bit;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        float x;
        float y;
        

        public Primitive(Vector2[] Points, float x, float y)
        {
            this.x = x;
            this.y = y;
            // Vertex colours are turned on so the per-vertex colours set below are used when
            // drawing.
            effect = Game1.initializeEffect(Game1.basicEffect, texture);
            effect.VertexColorEnabled = true;


            // Must run before Vertices is sized, since the triangle count comes from filledPoly.
            vector2Polygon(Points);



            this.Points = new Vector2[Points.Length];
            Vertices = new VertexPositionColor[filledPoly.Triangles.Count * 3];

            for(int i = 0; i < Points.Length; i++)
            {
                this.Points[i] = Points[i];
            }

            // Each triangle gives three consecutive vertices: i / 3 picks the triangle and i % 3
            // picks its corner, so i = 7 reads corner 1 of triangle 2.
            for(int i = 0; i < Vertices.Length; i++)
            {
                PolygonPoint p = filledPoly.Triangles[i / 3].Points[i % 3];
                Vertices[i].Position = new Vector3((float)p.X, (float)p.Y, 0);
                Vertices[i].Color = Color.Magenta;
            }

            vertexBuffer = new DynamicVertexBuffer(Game1.gd, typeof(VertexPositionNormalTexture), Vertices.Length, BufferUsage.WriteOnly);
        }

        /// <summary>
        /// Copies the points into a Poly2Tri polygon, triangulates it in place and keeps it in
        /// filledPoly; the points are taken as one outline, in order.
        /// </summary>
        void vector2Polygon(Vector2[] poly)
        {
            PolygonPoint[] plist = new PolygonPoint[poly.Length];

            for(int i = 0; i < poly.Length; i++)
            {
                plist[i] = new PolygonPoint(poly[i].X, poly[i].Y);
            }   

            Polygon temp = new Polygon(plist);
            P2T.Triangulate(temp);

            filledPoly = temp;
        }

        public override void drawQuad(SpriteBatch target)
        {
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Shader passes are applied after the effect pass, so their state wins for the
                // draw that follows.
                if (shader != null)
                {
                    foreach (EffectPass passs in shader.CurrentTechnique.Passes)
                    {
                        passs.Apply();
                    }
                }
                VertexPositionColor[] vertices = new VertexPositionColor[3];
                // Draws from the managed Vertices array, one triangle per three entries, once per
                // effect pass.
                target.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, Vertices, 0, Vertices.Length / 3);

            }
        }
    }

    public class MultiQuad : Quad
    {

        private Vector2 squares;
        public ushort[] indices16Bit;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        
        public MultiQuad(Texture2D texture, float width, float height, Vector2 squares, Vector3 origin = new Vector3())
        {
            // One more vertex than cells along each axis: squares (2, 1) gives 3 × 2 = 6 vertices.
            int verticelength = (int)((squares.X+1)*(squares.Y+1));

            this.squares = squares;
            
            Size = new Vector3(width, height, 0);
            
            Vertices = new VertexPositionNormalTexture[verticelength];
            Points = new Vector3[verticelength];
            UVPoints = new Vector2[verticelength];
            
            effect = Game1.initializeEffect(Game1.basicEffect, texture);
            
            Origin = origin;
            
            Normal = Vector3.Backward;
            Up = Vector3.Down;
            Left = Vector3.Cross(Normal, Up);
            
            int iRow = 0;
            int iRow2 = (int)(squares.X+1);
            int index = 0;
			
   
            
            for (int y = 0; y < squares.Y + 1; y++)
            {
                for (int x = 0; x < squares.X + 1; x++)
                {
                    // Grid points sit 16 units apart and are shifted by (50, 300); width and
                    // height only feed Size and the texture coordinates.
                    Points[index] = new Vector3(x * 16, y * 16, 0);
                    
                    Points[index] += new Vector3(50, 300, 0);
                    
                    // Reduces to x / squares.X and y / squares.Y, so the UVs run from 0 to 1
                    // across the grid; with squares.X = 4, column 1 gets U = 0.25.
                    Vertices[index].TextureCoordinate = new Vector2((x * width / squares.X) / width, (y * height / squares.Y)/height);
                    
                    Vertices[index].Normal = Normal;
                    
                    index++;
                }
            }

            
            vertexBuffer = new DynamicVertexBuffer(Game1.gd, typeof(VertexPositionNormalTexture), Vertices.Length, BufferUsage.WriteOnly);
            
            int xx = (int)squares.X + 1;
            int yy = (int)squares.Y + 1;
            
            // Six indices per cell, two triangles of three.
            indices16Bit = new ushort[(int)(xx-1) * (int)(yy-1) * 6];

            
            
            SetUpIndexes();


            indexBuffer = new IndexBuffer(Game1.gd, IndexElementSize.SixteenBits, indices16Bit.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices16Bit);
        }
        /// <summary>
        /// Fills indices16Bit one row of cells at a time. For squares (2, 1) the row stride is 3,
        /// so the first cell has TL 0, TR 1, BL 3 and BR 4 and gives triangles (3, 1, 0) and (3, 4,
        /// 1). Vertex numbers are cast to ushort, so the grid must keep to 65536 vertices.
        /// </summary>
        void SetUpIndexes()
        {
            int x = (int)squares.X + 1;
            int y = (int)squares.Y + 1;

            int counter = 0;

            for(int iRow = 0; iRow < y-1; iRow++)
            {

                for(int i = 0; i < x-1; i++)
                {

                    ushort TL = (ushort)(i + iRow * (x));
                    ushort TR = (ushort)(i + 1 + iRow * (x));
                    ushort BL = (ushort)(i + (iRow+1) * (x));
                    ushort BR = (ushort)(i + 1 + (iRow+1) * (x));

                    indices16Bit[counter++] = BL;
                    indices16Bit[counter++] = TR;
                    indices16Bit[counter++] = TL;
                    indices16Bit[counter++] = BL;
                    indices16Bit[counter++] = BR;
                    indices16Bit[counter++] = TR; 
                }
            }
        }

        /// <summary>
        /// Copies Points into the vertex positions; the change reaches the GPU only on the next
        /// drawQuad.
        /// </summary>
        public override void FillVertices()
        {
            for(int i = 0; i < UVPoints.Length; i++)
            {
                Vertices[i].Position = Points[i];
                Vertices[i].Normal = Normal;
            }
        }

        public void removeIndex(int vertex)
        {
            // Every triangle that uses the vertex is blanked, because the loop carries on after
            // the first match. The index buffer is then updated from the array once.
            for (int i = 0; i < indices16Bit.Length; i++)
            {
                ushort tmp = indices16Bit[i];
                ushort z = 0;
                if (tmp == vertex)
                {
                    // Triangles start at multiples of three, so i % 3 gives the matched entry's
                    // place in its triangle. All three entries of that triangle are set to vertex
                    // 0, leaving a zero-area triangle that draws nothing.
                    switch (i % 3)
                    {
                        case 0:

                            indices16Bit[i] = z;
                            indices16Bit[i + 1] = z;
                            indices16Bit[i + 2] = z;
           
                        break;
                        case 1:

                            indices16Bit[i - 1] = z;
                            indices16Bit[i] = z;
                            indices16Bit[i + 1] = z;

                        break;
                        case 2:

                            indices16Bit[i - 1] = z;
                            indices16Bit[i - 2] = z;
                            indices16Bit[i] = z;
                        break;
                    }
                }
            }
            indexBuffer.SetData(indices16Bit);
        }
        

        public override void drawQuad(SpriteBatch target)
        {
            // Uploading here on every draw picks up any changes made by FillVertices.
            vertexBuffer.SetData(Vertices);


            target.GraphicsDevice.SetVertexBuffer(vertexBuffer);
            target.GraphicsDevice.Indices = indexBuffer;
            // Culling is off so the grid triangles show whichever way they are wound.
            target.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                if (shader != null)
                {
                    foreach (EffectPass passs in shader.CurrentTechnique.Passes)
                    {
                        passs.Apply();
                    }
                }
                target.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, Vertices.Length, 0, indices16Bit.Length / 3);
            }

            // Unbinding afterwards keeps these buffers from staying bound for later draws.
            target.GraphicsDevice.SetVertexBuffer(null);
            target.GraphicsDevice.Indices = null;
        }
    }
}
