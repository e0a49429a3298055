using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceFighter4.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4.GameModes
{
    public abstract class GameMode
    {
        /// <summary>
        /// Static, so one message manager is shared by every game mode; Reset clears it between
        /// rounds.
        /// </summary>
        public static MessageManager mMessageManager = new MessageManager();

        /// <summary>
        /// The number of players in this game mode.
        /// </summary>
        protected int mNumberPlayers;
        protected SkyBox mSkyBox;
        protected LevelBoundary mBoundary;
        protected MasterPoolManager mMasterPool;
        protected bool mGameOver;
        protected Random mRandom = new Random();

        /// <summary>
        /// Starts at 1 and goes back to 1 on Reset, together with mDifficulty.
        /// </summary>
        protected int mEligibleEnemyType = 1; //determines which types of ships are eligible for the next wave
        public int mDifficulty = 1;
        protected TimeSpan elapsedGameTime;

        /// <summary>
        /// Constructor. All of the games inherit this class.
        /// 
        /// Each game sends this constructor the number of players in the
        /// game and the background skybox information.
        /// </summary>
        /// <param name="numberPlayers"></param>
        /// <param name="skyboxModel"></param>
        /// <param name="skyboxTexture"></param>
        public GameMode(int numberPlayers, string skyboxModel, string skyboxTexture)
        {
            mNumberPlayers = numberPlayers;
            elapsedGameTime = TimeSpan.Zero;
            // A static flag that outlives any single mode, so it is cleared here to stop the
            // previous round's state from carrying into this one.
            LevelBoundary.OutOfBounds = false;
            // Initialize is virtual and runs inside this constructor, so an override runs before
            // the derived constructor body.
            Initialize(skyboxModel, skyboxTexture);
            Globals.mAudioManager.Enabled = true;
        }

        /// <summary>
        /// Function that resets the game.
        /// </summary>
        public virtual void Reset()
        {
            mEligibleEnemyType = 1;
            mDifficulty = 1;
            mMasterPool = new MasterPoolManager(mNumberPlayers);
            mMessageManager.Reset();
            mGameOver = false;
            Globals.mAudioManager.Enabled = true;
        }

        /// <summary>
        /// Function that updates the gamemode every frame.
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime)
        {
            // mGameOver makes sure the high-score screen is added only once, not on every frame
            // after all players die.
            if (mMasterPool.AllPlayersDead() && !mGameOver)
            {
                Globals.mScreenManager.AddScreen(ScreenState.HighScore);
                mGameOver = true;
            }
            // Only the first player drives the skybox and the boundary check, so PlayerList must
            // never be empty.
            mSkyBox.Update(gameTime, mMasterPool.PlayerList[0].CameraPosition);
            mMasterPool.Update(gameTime);
            mBoundary.Update(mMasterPool.PlayerList[0].PlayerShip.Position);
            // After game over, boundary warnings stop and messages are no longer updated, though
            // the pool keeps updating.
            if (!mGameOver)
            {
                if (LevelBoundary.IsDrawn)
                {
                    // The boundary message is spawned once, then only shown or hidden through
                    // FlipBool afterwards, so it is never duplicated.
                    if (!mMessageManager.ContainsMessage("boundary"))
                        mMessageManager.SpawnNewMessageBasic(new Vector2(
                            Globals.mScreenCenterPos.X, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Bottom - 25),
                                                             "Boundary Proximity Alert", Color.Red, "boundary", -1, -1);
                    else if (!mMessageManager.IsDrawn("boundary"))
                        mMessageManager.FlipBool("boundary");
                }
                else
                {
                    if (mMessageManager.ContainsMessage("boundary") && mMessageManager.IsDrawn("boundary"))
                        mMessageManager.FlipBool("boundary");
                }
                mMessageManager.Update(gameTime);
            }
        }

        /// <summary>
        /// Function that draws the gamemode to the screen.
        /// </summary>
        /// <param name="spriteBatch"></param>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            mSkyBox.Draw(spriteBatch);
            mMasterPool.Draw(spriteBatch);
            mBoundary.Draw(spriteBatch);
        }

        /// <summary>
        /// Function that draws the 2D based gamemode elements to the screen.
        /// </summary>
        /// <param name="spriteBatch"></param>
        public virtual void Draw2D(SpriteBatch spriteBatch)
        {
            mMasterPool.Draw2D(spriteBatch);
            mMessageManager.Draw(spriteBatch);
        }

        public virtual void Dealloc()
        {
            mMasterPool = null;
        }

        /// <summary>
        /// The player's ship, or the nearest point of the play area when the ship is beyond it:
        /// spawns are placed around this, so a spot inside the area always exists.
        /// </summary>
        protected Vector3 GetSpawnCentre()
        {
            Vector3 lCentre = mMasterPool.PlayerList[0].PlayerShip.Position;
            if (lCentre.LengthSquared() > 22000000f)
            {
                lCentre = Vector3.Normalize(lCentre) * 4690f;
            }
            return lCentre;
        }

        /// <summary>
        /// Function that initializes the game.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="texture"></param>
        protected virtual void Initialize(string model, string texture)
        {
            // Must run before any AnimatedSpriteManager is created, since that manager copies the
            // projection when it is built. The aspect ratio is 16:9, and the near/far planes are
            // 10 and 20000.
            Globals.mProjection = Matrix.CreatePerspectiveFieldOfView(Globals.mFieldOfView,
                                                                      1.7777778f,
                                                                      10.0f, 20000.0f);
            Globals.mEffect = Globals.mContentManager.Load<Effect>("Effects\\UnunShader");
            Globals.tipsDisabled = false;
            mMasterPool = new MasterPoolManager(mNumberPlayers);
            mSkyBox = new SkyBox(model, texture);
            mBoundary = new LevelBoundary();
        }
    }
}
