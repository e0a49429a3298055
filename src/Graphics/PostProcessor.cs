/*
 * Draws a whole texture to the screen through a shader effect, then puts the device back into
 * 3D-ready state. InputTexture must be set before Draw is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Graphics
{
    public class PostProcessor
    {
        public Effect PostEffect { get; set; }
        public Texture2D InputTexture { get; set; }

        public PostProcessor(Effect effect)
        {
            PostEffect = effect;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Shaded Scene
            spriteBatch.Begin(
                SpriteSortMode.Immediate,
                 BlendState.AlphaBlend);
            // Immediate mode sends each draw straight away, so a pass applied after Begin is still
            // active for the Draw that follows.
            PostEffect.CurrentTechnique.Passes[0].Apply();
            spriteBatch.Draw(InputTexture, Vector2.Zero, Color.White);
            spriteBatch.End();
            // Reset
            spriteBatch.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            spriteBatch.GraphicsDevice.BlendState = BlendState.Opaque;
        }
    }
}
