using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4
{
    /// <summary>
    /// The game: fills Globals in the order the managers and screens need, then runs the screens
    /// every frame.
    /// </summary>
    public class Game1 : Game
    {
        #region Fields

        private GraphicsDeviceManager mGraphics;
        private SpriteBatch mSpriteBatch;

        #endregion

        #region Constructor

        public Game1()
        {
            mGraphics = new GraphicsDeviceManager(this);
            mGraphics.PreferredBackBufferWidth = Globals.mScreenWidth;
            mGraphics.PreferredBackBufferHeight = Globals.mScreenHeight;
            Globals.mGraphicsDeviceManager = mGraphics;

            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));
        }

        #endregion

        #region Content

        /// <summary>
        /// The graphics device exists from here on. Storage comes before the audio manager and the
        /// screen manager, which subscribe to its load event; the screen manager comes last because
        /// it opens the title screen at once.
        /// </summary>
        protected override void LoadContent()
        {
            Globals.mGraphicsDevice = GraphicsDevice;
            Globals.mContentManager = Content;
            Globals.mInputManager = new InputManager();
            Globals.mStorageManager = new StorageManager();
            Globals.mAudioManager = new SimpleAudioManager(this);
            Components.Add(Globals.mAudioManager);
            Globals.mScreenCenterPos = new Vector2(Globals.mScreenWidth / 2f, Globals.mScreenHeight / 2f);

            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            Globals.mScreenManager = new ScreenManager(this);
        }

        protected override void UnloadContent()
        {
            Globals.mAudioManager.UnloadContent();
        }

        #endregion

        #region Update and Draw

        protected override void Update(GameTime gameTime)
        {
            // The storage load completes only here.
            Globals.mStorageManager.Update();
            Globals.mScreenManager.Update(gameTime);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            Globals.mScreenManager.Draw(mSpriteBatch);

            base.Draw(gameTime);
        }

        #endregion
    }
}
