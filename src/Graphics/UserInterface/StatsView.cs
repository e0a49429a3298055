using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SpaceFighter4.Managers;
using SpaceFighter4.Entities.Ships;
using Microsoft.Xna.Framework.Input;

namespace SpaceFighter4.Graphics.UserInterface
{
    class StatsView
    {
        SpriteFont mFont;
        /// <summary>
        /// Shadow offset of 1.5 pixels right and down, added to every text position.
        /// </summary>
        private Vector2 mShadowOffset = new Vector2(1.5f);

        TimeSpan elapsedGameTime;
        string mTime;
        float mScale;

        Rectangle mTitleSafe, mTextArea;
        Vector2 mKillsPos, mScorePos, mTimePos;
        Vector2 mTextCenter =  Vector2.Zero;

        public StatsView(ContentManager content)
        {
            mFont = content.Load<SpriteFont>("SpriteFonts\\TitleFont");

            // Calculate the bounds of the safe area and the message's
            // starting position.
            mTitleSafe = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
            // Bottom-left quarter of the title safe area; e.g. a 480x800 safe area gives a 120x200
            // box starting at Y = 600.
            mTextArea = new Rectangle(mTitleSafe.X,
                                           mTitleSafe.Bottom - mTitleSafe.Height / 4,
                                           mTitleSafe.Width / 4,
                                           mTitleSafe.Height / 4);

            // Shrink the text area a bit to provide a buffer
            mTextArea.Inflate(-mTitleSafe.Width / 32, -mTitleSafe.Width / 32);
            // Shrink it vertically a little more
            mTextArea.Inflate(0, -mTitleSafe.Width / 256);

            // Move the text area a bit to the left and down.  This will be the
            // default offset that all text is offset by, so owners of StatsView
            // can really use the full width of the screen.
            mTextArea.X -= mTextArea.Width / 16;
            mTextArea.Y += mTextArea.Width / 32;
            // Initialize text positions
            mKillsPos = new Vector2(mTextArea.X, mTextArea.Y);   
            mScorePos = new Vector2(mTextArea.X, mTextArea.Center.Y);
            // Kills, score and time sit at the top, middle and bottom of the text area, so the
            // time line straddles its bottom edge.
            mTimePos = new Vector2(mTextArea.X, mTextArea.Bottom);
            
            // Set the center of text strings to half the height of a character for this font.
            float yCenter = (mFont.MeasureString("I").Y / 2);
            // Origin at half a glyph height, so each position marks the vertical middle of its
            // line rather than its top.
            mTextCenter = new Vector2(0, yCenter);

            // Integer division on the height before dividing by the half-glyph height, so a half
            // glyph scales to about a quarter of the text area height and the three lines fit
            // inside it.
            mScale = (mTextArea.Height / 4) / yCenter;

            elapsedGameTime = TimeSpan.Zero;
            mTime = String.Format("Time: {0:00}:{1:00}:{2:00}", elapsedGameTime.Hours, elapsedGameTime.Minutes, elapsedGameTime.Seconds);
        }

        public void Update(GameTime gameTime)
        {
            elapsedGameTime += gameTime.ElapsedGameTime;
            // Only hours, minutes and seconds are shown; days are dropped, so past 24 hours the
            // display wraps.
            mTime = String.Format("Time: {0:00}:{1:00}:{2:00}", elapsedGameTime.Hours, elapsedGameTime.Minutes, elapsedGameTime.Seconds);

        }

        /// <summary>
        /// Kills and score come from the caller each frame; only the time is kept here.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int kills, int score)
        {
            // Draw shadows
            spriteBatch.DrawString(mFont, "Kills: " + kills.ToString(), mKillsPos + mShadowOffset, Color.Black,
                                    0, mTextCenter, mScale, SpriteEffects.None, 0);
            // All shadows are drawn before any white text so the white strings always land on top
            // of the offset black copies.
            spriteBatch.DrawString(mFont, "Score: " + score.ToString(), mScorePos + mShadowOffset, Color.Black, 
                                    0, mTextCenter, mScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(mFont, mTime, mTimePos + mShadowOffset, Color.Black, 
                                    0, mTextCenter, mScale, SpriteEffects.None, 0);


            spriteBatch.DrawString(mFont, "Kills: " + kills.ToString(), mKillsPos, Color.White, 
                                    0, mTextCenter, mScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(mFont, "Score: " + score.ToString(), mScorePos, Color.White, 
                                    0, mTextCenter, mScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(mFont, mTime, mTimePos, Color.White, 
                                    0, mTextCenter, mScale, SpriteEffects.None, 0);
        }
    }
}
