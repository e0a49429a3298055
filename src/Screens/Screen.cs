#region File Description
//-----------------------------------------------------------------------------
// Screen.cs
//
// The base clas for Screens
//-----------------------------------------------------------------------------
#endregion

#region Namespaces

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceFighter4.Managers;
#endregion

namespace SpaceFighter4.Screens
{
    public abstract class Screen
    {

        /// <summary>
        /// Full-screen rectangle taken from Globals; Refresh rebuilds it from the current Globals
        /// size.
        /// </summary>
        protected Rectangle mScreenRect;
        /// <summary>
        /// Captured once from the viewport at construction; Refresh does not update it.
        /// </summary>
        protected Rectangle mTitleSafe;
        protected bool mLoaded;
        protected bool mIsPopup;
        protected bool mCancelPressed;
        protected bool mSelectPressed;
        protected float mProgress;
        /// <summary>
        /// Starts as Unknown and is exposed read-only through State, so only subclasses change it.
        /// </summary>
        protected ScreenState mScreenState = ScreenState.Unknown;
        protected ScreenManager mScreenManager;


        /// <summary>
        /// Zero unless a subclass sets it.
        /// </summary>
        protected TimeSpan mExpectedLoadTime = TimeSpan.Zero;

        #region Properties
        public bool Loaded
        {
            get
            {
                return mLoaded;
            }
            set
            {
                mLoaded = value;
            }
        }
        public bool IsPopup
        {
            get
            {
                return mIsPopup;
            }
            set
            {
                mIsPopup = value;
            }
        }

        public bool IsTopScreen { get; set; }

        public ScreenManager ScreenManager
        {
            get
            {
                return mScreenManager;
            }
            set
            {
                mScreenManager = value;
            }
        }

        public ScreenState State
        {
            get
            {
                return mScreenState;
            }
        }
        public float Progress { get { return mProgress; } }

        /// <summary>
        /// Sets progress to 0.01 rather than to zero.
        /// </summary>
        public void ResetProgress()
        {
            mProgress = .01f;
        }

        public TimeSpan ExpectedLoadTime
        {
            get
            {
                return mExpectedLoadTime;
            }
        }

        #endregion

        /// <summary>
        /// Needs the Globals screen size and graphics device to be set before any screen is built.
        /// </summary>
        public Screen(ScreenManager screenManager)
        {
            mScreenRect = new Rectangle(0, 0, Globals.mScreenWidth, Globals.mScreenHeight);
            mTitleSafe = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
            mScreenManager = screenManager;
        }

        public abstract void Update(GameTime gameTime);

        public abstract void Draw(SpriteBatch spriteBatch);
        public abstract void Load(ContentManager Content);

        public virtual void Refresh()
        {
            mScreenRect = new Rectangle(0, 0, Globals.mScreenWidth, Globals.mScreenHeight);
        }

        /// <summary>
        /// Removal goes through the manager held in mScreenManager, so that manager must be
        /// assigned before this is called.
        /// </summary>
        public virtual void ExitScreen()
        {
            ScreenManager.RemoveScreen(this);
        }
    }
}
