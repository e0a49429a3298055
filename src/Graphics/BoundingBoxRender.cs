using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Graphics
{
    /// <summary>
    /// Draws a BoundingBox as 12 line segments using a lazily created BasicEffect.
    /// </summary>
    public static class BoundingBoxRender
    {
        /// <summary>
        /// Vertex pairs for the 12 edges: near face 0-3, far face 4-7, then the four edges joining
        /// them. This relies on BoundingBox.GetCorners returning the near face first and the far
        /// face second, in matching order.
        /// </summary>
        private static int[] indices = {
											0, 1,
											1, 2,
											2, 3,
											3, 0,
											0, 4,
											1, 5,
											2, 6,
											3, 7,
											4, 5,
											5, 6,
											6, 7,
											7, 4,
										};

        private static VertexPositionColor[] verts;
        private static BasicEffect effect;
        private static VertexBuffer vertBuffer;

        public static void Render(BoundingBox box, GraphicsDevice graphicsDevice, Matrix view, Matrix projection, Color color)
        {
            // Creates the effect and vertex array on first use. Both are then reused for every
            // later call.
            if (vertBuffer == null || verts == null)
            {
                InitializeGraphics(graphicsDevice);
            }

            Vector3[] corners = box.GetCorners();
            for (int i = 0; i < 8; i++)
            {
                verts[i].Position = corners[i];
                verts[i].Color = color;
            }

            // The one VertexBuffer made in InitializeGraphics is refilled and bound on every call.
            // The draw below passes verts directly as user primitives and does not read from it.
            vertBuffer.SetData<VertexPositionColor>(verts);
            graphicsDevice.SetVertexBuffer(vertBuffer);

            // World stays at the BasicEffect default, identity, so the box corners must already be
            // in world space.
            effect.View = view;
            effect.Projection = projection;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // 24 indices / 2 = 12 line primitives.
                graphicsDevice.DrawUserIndexedPrimitives(
                PrimitiveType.LineList,
                verts,
                0,  // vertex buffer offset to add to each element of the index buffer
                8,  // number of vertices to draw
                indices,
                0,  // first index element to read
                indices.Length / 2  // number of primitives to draw
                );
            }
        }

        public static void InitializeGraphics(GraphicsDevice graphicsDevice) 
        {
            effect = new BasicEffect(graphicsDevice);
            effect.LightingEnabled = false;
            // Vertex colours are on, so the lines draw in the color argument written into verts.
            effect.VertexColorEnabled = true;

            verts = new VertexPositionColor[8];

            for (int i = 0; i < 8; i++)
            {
                verts[i] = new VertexPositionColor();
            }
            vertBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionColor), verts.Length, BufferUsage.None);
        }
    }
}
