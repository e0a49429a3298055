/*
 * Shows a blinking warning sprite once the player drifts far from the world origin. Update runs
 * each frame with the player position. It measures how far out the player is and toggles the
 * static IsDrawn flag on a timer. Draw then places the texture along the player's direction,
 * projects it through a Y-flipped effect, and fades it by that distance.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4;

namespace SpaceFighter4.Graphics
{
    public class LevelBoundary
    {
        public static bool IsDrawn;

        public static bool OutOfBounds;
        private Texture2D mTexture;
        private Vector3 mPosition;
        private Vector3 mPlayerPos;
        private Matrix mScale;
        private BasicEffect mEffect;
        private Vector2 mSpriteOrigin;
        private float mDistance;
        private float mBeginDraw;
        private int mFrames = 60;

        public LevelBoundary()
        {
            Initialize(@"Textures\OutOfBounds");
        }

        public void Update(Vector3 playerPos)
        {
            mPlayerPos = playerPos;
            // The distance is scaled so that 10000 units gives 1. The same value is the sprite's
            // alpha in Draw, so 6000 units draws at 0.6.
            mBeginDraw = mPlayerPos.Length() / 10000f;

            // Past 4500 units, the flag flips each time the pre-increment count reaches 60, which
            // is every 61 updates. mFrames starts at 60, so the first update outside shows the
            // sprite at once. Coming back inside resets the count to 0, so a later exit waits 61
            // updates before the first flip.
            if (mBeginDraw > 0.45f)
            {
                if (mFrames++ >= 60)
                {
                    IsDrawn = !IsDrawn;
                    mFrames = 0;
                }
            }
            else
            {
                IsDrawn = false;
                mFrames = 0;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (IsDrawn)
            {
                // IsDrawn is true only beyond 4500 units, so the player vector is never zero when
                // it is normalized here.
                mPosition = Vector3.Normalize(mPlayerPos) * mDistance;
                mEffect.Alpha = mBeginDraw;

                Vector3 localPos = Vector3.Transform(mPosition, Globals.mView * mScale);
                Vector2 drawPos = new Vector2(localPos.X, localPos.Y);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, DepthStencilState.DepthRead, RasterizerState.CullNone, mEffect);
                spriteBatch.Draw(mTexture, drawPos, null, Color.White,
                    0, mSpriteOrigin, 2.5f, SpriteEffects.None, localPos.Z);
                spriteBatch.End();

                // Puts the device back to opaque, depth-writing, back-face-culled states for the
                // 3D drawing that follows.
                spriteBatch.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                spriteBatch.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                spriteBatch.GraphicsDevice.BlendState = BlendState.Opaque;
            }
        }

        private void Initialize(string texture)
        {
            mTexture = Globals.mContentManager.Load<Texture2D>(texture);
            mSpriteOrigin = new Vector2(mTexture.Width,mTexture.Height) * 0.5f;
            mScale = Matrix.CreateScale(1f, -1f, 1f);
            mDistance = 5000f;
            
            mEffect = new BasicEffect(Globals.mGraphicsDevice)
            {
                TextureEnabled = true,
                VertexColorEnabled = true
            };

            mEffect.World = mScale;
            mEffect.View = Matrix.Identity;
            mEffect.Projection = Globals.mProjection;
        }
    }
}
