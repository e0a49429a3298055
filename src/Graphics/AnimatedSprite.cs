using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Graphics
{
    /// <summary>
    /// Plays a sheet laid out as an 8 by 4 grid of equal cells, one cell at a time, at a 3D
    /// position projected through the global view.
    /// </summary>
    public class AnimatedSprite
    {
        public enum AnimatedBillboard {
            EXPLOSION, BLACK_HOLE, WEAK_POINT, ENERGY_BALL, IMMOBILIZE, WORMHOLE
        }

        private Texture2D mTexture;
        private Vector2 mOrigin;
        private Vector3 mPosition;
        private Rectangle mSourceRect;

        // Matrix that flips the Y axis
        private Matrix mInvertY;

        private float mScale;

        // Determines the direction the rect will go after the first animation
        private int mReverse = 1;
        // Frame count since the sprite was spawned
        private int mFrames;

        // How many frames to wait before updating
        private int mFrameDelay = 4;

        // Total frames
        public int TotalFrames;
        // Is the sprite being displayed?
        public bool IsDrawn;

        public Vector3 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }
        public float Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        public AnimatedSprite(string texture) {
            mInvertY = Matrix.CreateScale(1.0f, -1.0f, 1.0f);
            Initialize(texture);
        }

        public void Update(GameTime gameTime, Vector3? position, float scale) {
            if (IsDrawn) {
                // Only update sprite frame every X amount of frames
                // This is done so the sprite does not update every single frame!
                if (mFrames++ >= TotalFrames && TotalFrames >= 0 && mSourceRect.X >= mTexture.Width && mSourceRect.Y >= mTexture.Height)
                {
                    mFrames = 0;
                    IsDrawn = false;
                    mSourceRect.X = 0;
                    mSourceRect.Y = 0;
                    return;
                }
                else if (mFrames % mFrameDelay == 0) {
                    UpdateSourceRect();
                }

                // If speficied update position / scale
                if (position != null)
                    mPosition = (Vector3)position;
                // A negative scale means keep the current scale.
                if (scale >= 0.0f)
                    mScale = scale;
            }
            else {
                mFrames = 0;
                mSourceRect.X = 0;
                mSourceRect.Y = 0;
            }
        }

        public void Draw(SpriteBatch spriteBatch) {
            if (IsDrawn) {
                // Only the view matrix is applied, with no projection, and Y is flipped to match
                // screen coordinates where Y grows downward. The view-space Z is passed as the
                // layer depth.
                Vector3 drawPos = Vector3.Transform( mPosition, Globals.mView * mInvertY );
                Vector2 pos = new Vector2( drawPos.X, drawPos.Y );

                spriteBatch.Draw( mTexture, pos, mSourceRect, Color.White, 0, mOrigin, mScale, SpriteEffects.None, drawPos.Z );
            }
        }

        /// <summary>
        /// Handles drawing the animation
        /// </summary>
        /// <param name="position">Position to draw</param>
        /// <param name="scale">Scale of the animation</param>
        /// <param name="frames">Total amount of frames to play</param>
        /// <param name="mFrameDelay">Amount of frames to wait between animation steps</param>
        /// <returns>This sprite</returns>
        public AnimatedSprite SpawnSprite(Vector3 position, float scale, int frames, int mFrameDelay) {
            mPosition = position;
            mScale = scale;

            IsDrawn = true;
            TotalFrames = frames;

            this.mFrameDelay = mFrameDelay;
            return this;
        }

        private void Initialize(string texture) {
            mTexture = Globals.mContentManager.Load<Texture2D>(texture);
            // The origin is the centre of one cell, so the sprite is centred on its position.
            mOrigin = new Vector2(mTexture.Width / 8, mTexture.Height / 4) * 0.5f;

            mSourceRect = new Rectangle(0, 0, mTexture.Width / 8, mTexture.Height / 4);
        }

        // Used internally to update the source rectangle, makes the sprite move when called
        private void UpdateSourceRect() {
            // mReverse steps the cell forward by one column when it is 1 and back by one when it
            // is -1.
            mSourceRect.X += mSourceRect.Width * mReverse;

            if (mSourceRect.X >= mTexture.Width) {
                mSourceRect.Y += mSourceRect.Height;
                // Past the last row, X is left beyond the width, which is the end state that
                // Update checks for.
                if (mSourceRect.Y < mTexture.Height){
                    mSourceRect.X = 0;
                }
            }
            else if (mSourceRect.X < 0) {
                mSourceRect.X = mTexture.Width - mSourceRect.Width;
                mSourceRect.Y -= mSourceRect.Height;
                if (mSourceRect.Y <= 0) {
                    mReverse = 1;
                }
            }
            
            if (mSourceRect.Y + mSourceRect.Height >= mTexture.Height)
            {
                // On the last row the animation reverses while more than 32 frames remain, or
                // always when TotalFrames is negative, so the playback loops back and forth.
                if (mFrames + 32 < TotalFrames || TotalFrames < 0) {
                    // Reverse the animation
                    mReverse = -1;
                }
            }
        }
    }
}
