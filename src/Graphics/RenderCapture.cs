/*
 * Wraps an off-screen render target whose size is fixed to the viewport at creation. Drawing done
 * between Begin and End lands in it, and GetTexture then returns that result as a texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Graphics
{
    public class RenderCapture
    {
        private RenderTarget2D mRenderTarget;

        public RenderCapture()
        {
            mRenderTarget = new RenderTarget2D(Globals.mGraphicsDevice,
                Globals.mGraphicsDevice.Viewport.Width,
                Globals.mGraphicsDevice.Viewport.Height, false,
                SurfaceFormat.Color, DepthFormat.Depth24);
        }

        public void Begin()
        {
            Globals.mGraphicsDevice.SetRenderTarget(mRenderTarget);
        }

        public void End()
        {
            // Null switches drawing back to the back buffer.
            Globals.mGraphicsDevice.SetRenderTarget(null);
        }

        public Texture2D GetTexture()
        {
            return mRenderTarget;
        }
    }
}
