/*
 * Draws debug wireframes of bounding spheres as three circles, one in each of the XY, XZ and YZ
 * planes. All methods share one static vertex buffer and BasicEffect built by InitializeGraphics.
 * Render calls it with a resolution of 30 if nothing has been built yet. Each circle is stored
 * once at unit radius, and Render scales and moves it to the sphere through the effect's World
 * matrix. The list overloads draw each sphere in turn, so an empty list draws nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SpaceFighter4.Graphics {
    public static class BoundingSphereRenderer {
        static VertexBuffer vertBuffer;
        static BasicEffect effect;
        /// <summary>
        /// Number of line segments per circle; each circle stores one more vertex than this.
        /// </summary>
        static int sphereResolution; 

        public static void InitializeGraphics(GraphicsDevice graphicsDevice, int sphereResolution) {
            // Stored before building so the draw counts in Render match this buffer; calling again
            // replaces both the buffer and the effect.
            BoundingSphereRenderer.sphereResolution = sphereResolution;

            effect = new BasicEffect(graphicsDevice);
            effect.LightingEnabled = false;
            // Vertex colors are off, so the White stored in every vertex is ignored and the circle
            // color comes from DiffuseColor.
            effect.VertexColorEnabled = false;
            
            // Each circle gets sphereResolution + 1 vertices, with the last one at 2π landing on
            // the first so the strip closes. At 30 that is 93 vertices with 12-degree steps.
            VertexPositionColor[] verts = new VertexPositionColor[(sphereResolution + 1) * 3];

            int i = 0;
            float inc = MathHelper.TwoPi / sphereResolution;
            // The angle is counted in steps, not accumulated, so rounding never adds or drops a
            // vertex.
            for (int step = 0; step <= sphereResolution; step++) {
                float t = step * inc;
                verts[i++] = new VertexPositionColor(new Vector3((float)Math.Cos(t), (float)Math.Sin(t), 0.0f), Color.White);
            }
            for (int step = 0; step <= sphereResolution; step++) {
                float t = step * inc;
                verts[i++] = new VertexPositionColor(new Vector3((float)Math.Cos(t), 0.0f, (float)Math.Sin(t)), Color.White);
            }
            for (int step = 0; step <= sphereResolution; step++) {
                float t = step * inc;
                verts[i++] = new VertexPositionColor(new Vector3(0.0f, (float)Math.Cos(t), (float)Math.Sin(t)), Color.White);
            }

            vertBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionColor), verts.Length, BufferUsage.None);
            vertBuffer.SetData(verts);
        }

        public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice, Matrix view, Matrix projection, Color xyColor, Color xzColor, Color yzColor) {
            if (vertBuffer == null)
                InitializeGraphics(graphicsDevice, 30);

            graphicsDevice.SetVertexBuffer(vertBuffer);

            // Scaling before translation turns the unit circles into circles of the sphere's
            // radius around its center. A sphere of radius 5 at (10,0,0) gives x values from 5 to
            // 15.
            effect.World = Matrix.CreateScale(sphere.Radius) * Matrix.CreateTranslation(sphere.Center);

            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = xyColor.ToVector3();

            foreach (var effectPass in effect.CurrentTechnique.Passes) {
                effectPass.Apply();
                // A line strip of N segments uses N + 1 vertices, so the three circles start at 0,
                // N + 1 and 2(N + 1).
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, sphereResolution);

                // The pass is applied again after each color change so that the new DiffuseColor
                // takes effect for the next draw.
                effect.DiffuseColor = xzColor.ToVector3();
                effectPass.Apply();
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, sphereResolution + 1, sphereResolution);

                effect.DiffuseColor = yzColor.ToVector3();
                effectPass.Apply();
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, (sphereResolution + 1) * 2, sphereResolution);

                effectPass.Apply();
            }
        }

        public static void Render(List<BoundingSphere> spheres, GraphicsDevice graphicsDevice, Matrix view, Matrix projection, Color xyColor, Color xzColor, Color yzColor) {
            foreach (var sphere in spheres) {
                Render(sphere, graphicsDevice, view, projection, xyColor, xzColor, yzColor);
            }
        }

        public static void Render(List<BoundingSphere> spheres, GraphicsDevice graphicsDevice, Matrix view, Matrix projection, Color color) {
            foreach (var sphere in spheres) {
                Render(sphere, graphicsDevice, view, projection, color);
            }
        }

        public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice, Matrix view, Matrix projection, Color color) {
            if (vertBuffer == null)
                InitializeGraphics(graphicsDevice, 30);

            graphicsDevice.SetVertexBuffer(vertBuffer);

            effect.World = Matrix.CreateScale(sphere.Radius) * Matrix.CreateTranslation(sphere.Center);

            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = color.ToVector3();

            // All three circles share one color, so a single Apply per pass is enough.
            foreach (var effectPass in effect.CurrentTechnique.Passes) {
                effectPass.Apply();
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, sphereResolution);
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, sphereResolution + 1, sphereResolution);
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, (sphereResolution + 1) * 2, sphereResolution);
            }
        }
    }
}
