/*
 * Cycles through a list of slides, showing each for DisplayTime (10 seconds unless changed) before
 * it fades out while the next fades in, and wraps to the first slide after the last. Adding or
 * clearing slides marks the show uninitialized, so the next Update hides every slide and shows the
 * first one at once. Update must be called each frame to drive both the timer and the fades. Draw
 * draws every slide and relies on each slide's alpha to decide what is visible.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Screens
{
    class SlideShow
    {
        Rectangle mScreenRect;
        List<Slide> mSlides = new List<Slide>();
        TimeSpan mDisplayTime = TimeSpan.FromSeconds(10);
        TimeSpan mTimeUntilTransition;
        bool mInitialized;
        int mCurrentIndex;

        public TimeSpan DisplayTime
        {
            get { return mDisplayTime; }
            set { mDisplayTime = value; }
        }

        public SlideShow(Rectangle screenRect)
        {
            mScreenRect = screenRect;
        }

        public void Add(Texture2D texture)
        {
            mSlides.Add(new Slide(texture, mScreenRect));
            mInitialized = false;
        }

        public void Add(Slide slide)
        {
            mSlides.Add(slide);
            mInitialized = false;
        }

        public void Clear()
        {
            mSlides.Clear();
            mInitialized = false;
        }

        public void Update(TimeSpan elapsedTime)
        {
            // Initialization waits for Update, so every slide added after Clear is included. With
            // no slides, Initialize indexes an empty list and throws, so at least one slide must
            // be added before the first Update.
            if (!mInitialized)
                Initialize();

            mTimeUntilTransition -= elapsedTime;
            if (mTimeUntilTransition < TimeSpan.Zero)
            {
                Transition();
                mTimeUntilTransition = mDisplayTime;
            }

            foreach (var slide in mSlides)
            {
                slide.Update();
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (var slide in mSlides)
            {
                slide.Draw(spriteBatch);
            }
        }

        private void Initialize()
        {
            foreach (var slide in mSlides)
                slide.SetHidden();

            mCurrentIndex = 0;
            mSlides[mCurrentIndex].SetDrawn();
            mTimeUntilTransition = mDisplayTime;

            mInitialized = true;
        }

        private void Transition()
        {
            // A single slide is never faded out, but Update still restarts the timer.
            if (mSlides.Count == 1)
                return;

            mSlides[mCurrentIndex].BeginFadeOut();
            mCurrentIndex++;
            if (mCurrentIndex == mSlides.Count)
                mCurrentIndex = 0;
            mSlides[mCurrentIndex].BeginFadeIn();
        }
    }
}
