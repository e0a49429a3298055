/*
 * A full-screen image that fades in or out by changing its alpha by 0.05 on each Update while a
 * fade is under way. A caller such as SlideShow starts the fades and calls Update once per frame.
 * Draw always draws the texture tinted by the current alpha, so a hidden slide is drawn fully
 * transparent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Screens
{
    class Slide
    {
        enum State { Drawn, Hidden, FadeIn, FadeOut };

        Texture2D mBackground;
        State mState = State.Hidden;
        float mAlpha;
        /// <summary>
        /// Available to subclasses that override Draw, so they can draw in the same rectangle.
        /// </summary>
        protected Rectangle mScreenRect;
        
        public Slide(Texture2D texture, Rectangle screenRect)
        {
            mBackground = texture;
            mScreenRect = screenRect;
        }

        public void BeginFadeIn()
        {
            // A slide that is already fully drawn ignores a fade-in. A slide caught mid fade-out
            // fades back in from its current alpha.
            if (mState != State.Drawn)
                mState = State.FadeIn;
        }

        public void BeginFadeOut()
        {
            if (mState != State.Hidden)
                mState = State.FadeOut;
        }

        public void SetDrawn()
        {
            mState = State.Drawn;
            mAlpha = 1.0f;
        }

        public void SetHidden()
        {
            mState = State.Hidden;
            mAlpha = 0.0f;
        }

        public void Update()
        {
            switch (mState)
            {
                case State.FadeIn:
                    // Starting from 0, a fade-in needs 20 updates to reach 1.
                    mAlpha += 0.05f;
                    if(mAlpha >= 1.0f)
                        mState = State.Drawn;
                    break;
                case State.FadeOut:
                    mAlpha -= 0.05f;
                    if (mAlpha <= 0.0f)
                        mState = State.Hidden;
                    break;
            }
        }
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            // Multiplying the color by alpha gives the premultiplied tint that SpriteBatch blends
            // with by default, so alpha 0.5 draws the image at half strength.
            spriteBatch.Draw(mBackground, mScreenRect, Color.White * mAlpha);
        }
    }
}
