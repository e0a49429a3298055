/*
 * Builds and drives the in-game heads-up display. It lays out corner panels from the title-safe
 * area, draws a crosshair placed by the target lock, and runs the shield, radar, pod, stats,
 * objectives and pause sub-views. The constructor creates one PauseDisplay shared by the radar,
 * shield and pod views. It also hands the TargetLock to the player ship, so ship and HUD use the
 * same instance. Draw reads the orientation matrix and crosshair rectangle that Update last filled
 * in. Objectives are updated and drawn only in Arcade mode.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Screens;

namespace SpaceFighter4.Graphics.UserInterface
{
    class HUD
    {
        protected Texture2D mTopCorner, mBottomCorner;
        protected Texture2D mCrosshairTexture;
        protected Rectangle mCrosshairRect;

        protected SpriteFont mFont;
        // Top left portion
        protected Rectangle mTopLeftCornerRect;
        // Top Right Portion
        protected Rectangle mTopRightCornerRect;
        // Bottom left portion
        protected Rectangle mBottomLeftCornerRect;
        // Bottom right portion
        protected Rectangle mBottomRightCornerRect;
        protected Rectangle mTitleSafe;
        protected Matrix mRotation;
        protected Vector2 mCrosshairsCenter;

        protected Vector2 mShadowOffset = new Vector2(1.5f);

        protected ShieldView mShield;
        protected StatsView mStats;
        protected Objectives mObjectives;
        protected PodView mPodView;
        protected Radar mRadar;
        protected TargetLock mTargetLock;
        protected PauseDisplay mPauseDisplay;
        /// <summary>
        /// Holds the reciprocal of the ship's maximum shield, so Update turns a raw shield value
        /// into a fraction with one multiplication.
        /// </summary>
        protected float mMaxShield;
        public bool DrawCrosshairs = true;
        /// <summary>
        /// Crosshair spin in radians; it grows while the lock is snapped and is zeroed otherwise.
        /// </summary>
        protected float mCrosshairsRotation;

        public Radar Radar
        {
            get { return mRadar; }
            set { mRadar = value; }
        }

        public TargetLock TargetLock
        {
            get { return mTargetLock; }
            set { mTargetLock = value; }
        }


        public HUD(ContentManager content, Player player)
        {
            // Load font
            mFont = content.Load<SpriteFont>(@"SpriteFonts\OptionsFont");

            //Load crosshair texture
            mCrosshairTexture = content.Load<Texture2D>(@"HUD\Targeting\Crosshairs");

            //Load Corner Textures
            mTopCorner = content.Load<Texture2D>(@"HUD\TopPanel");
            mBottomCorner = content.Load<Texture2D>(@"HUD\BottomPanel");

            
            
            // Corner panels are sized from the title-safe area. For a 1280x720 area at the origin,
            // the top panels are 160x360 at x 0 and 1120. The bottom panels are 320x180 at y 540,
            // with x 0 and 960.
            mTitleSafe = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
            //Get top left corner rectangle
            mTopLeftCornerRect = new Rectangle(mTitleSafe.X, mTitleSafe.Y,
                mTitleSafe.Width / 8, mTitleSafe.Height / 2);
            // Get Top right rectangle
            mTopRightCornerRect = new Rectangle(mTitleSafe.Right - mTopLeftCornerRect.Width, mTopLeftCornerRect.Y, mTopLeftCornerRect.Width, mTopLeftCornerRect.Height);
            //Get bottom left rectangle
            mBottomLeftCornerRect = new Rectangle(mTitleSafe.X, mTitleSafe.Bottom - mTitleSafe.Height / 4, mTitleSafe.Width / 4, mTitleSafe.Height / 4);
            //Get bottom right rectangle
            mBottomRightCornerRect = new Rectangle(mTitleSafe.Right - mBottomLeftCornerRect.Width, mBottomLeftCornerRect.Y, mBottomLeftCornerRect.Width, mBottomLeftCornerRect.Height);
            // Get crosshairs center
            mCrosshairsCenter = new Vector2(mCrosshairTexture.Width, mCrosshairTexture.Height) / 2.0f;
            //Create radar
            mPauseDisplay = new PauseDisplay(content);
            // The pause display has to exist first because the radar, shield and pod views are
            // each given it.
            mRadar = new Radar(content, mPauseDisplay);
            // Create shield
            mShield = new ShieldView(content, mPauseDisplay);
            //Create Pod View
            mPodView = new PodView(content, player, mPauseDisplay);
            //Create stats
            mStats = new StatsView(content);
            //Create Target Lock
            TargetLock = new TargetLock(content);
            //Create Objectives
            mObjectives = new Objectives(content);
            //Pass target lock to player
            player.PlayerShip.TargetLock = mTargetLock;
            //Get max shield
            mMaxShield = 1.0f / player.PlayerShip.MaxShieldStrength;


        }

        /// <summary>
        /// Feeds the sub-views this frame's data. The shield view gets the shield as a fraction: 50
        /// of a 200 maximum gives 50 * 0.005 = 0.25. TargetLock.Update writes the crosshair
        /// rectangle through its out parameter.
        /// </summary>
        public void Update(GameTime gameTime, Dictionary<int, AiShip> enemyShipList, Matrix playerWorld, float playerShield, Vector3 playerPos, bool isInvincible )
        {
            AiShip target = TargetLock.TargetShip;
            //Update shield
            mShield.Update(target,playerShield * mMaxShield, isInvincible);
            //Update stats
            mStats.Update(gameTime);
            //Update Pod View
            mPodView.Update();
            //Update pause display
            mPauseDisplay.Update();
            if (Globals.mCurrentGameState == GameState.Arcade)
            {
                mObjectives.Update(gameTime);
            }
            // update rotation
            mRotation = Matrix.Identity;
            // Only the orientation axes are copied from the player's world matrix and the
            // translation stays zero. The result is a pure rotation, used by the target lock here
            // and by the radar in Draw.
            mRotation.Up = playerWorld.Up;
            mRotation.Forward = playerWorld.Forward;
            mRotation.Right = playerWorld.Right;
            //Update targetLock
            TargetLock.Update(enemyShipList,  mRotation, playerPos, out mCrosshairRect);
        }

        public void Draw(SpriteBatch spriteBatch, Vector3 playerPos, Vector3 playerVel, int kills,int score, Dictionary<int, AiShip> enemyshipList)
        {
            if (Globals.mCurrentGameState == GameState.Arcade)
            {
                mObjectives.Draw(spriteBatch);
            }
            //Draw crosshairs
            mCrosshairsRotation += TargetLock.Snapped ? 0.1f : -mCrosshairsRotation;
            // Adding -mCrosshairsRotation when not snapped zeroes the spin. The crosshair
            // therefore turns 0.1 rad per draw only while snapped and returns upright otherwise,
            // rotating about the texture center.
            if (DrawCrosshairs)
                spriteBatch.Draw(mCrosshairTexture, mCrosshairRect, null, Color.White, mCrosshairsRotation, mCrosshairsCenter, SpriteEffects.None, 0.0f);
            //Draw Target Lock
            TargetLock.Draw(spriteBatch, playerPos, playerVel);
            //Draw corner pieces
            spriteBatch.Draw(mTopCorner, mTopLeftCornerRect, Color.WhiteSmoke);
            // The right-hand panels reuse the left-hand textures, mirrored horizontally.
            spriteBatch.Draw(mTopCorner, mTopRightCornerRect, null, Color.WhiteSmoke, 0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.0f);
            spriteBatch.Draw(mBottomCorner, mBottomLeftCornerRect, Color.WhiteSmoke);
            spriteBatch.Draw(mBottomCorner, mBottomRightCornerRect, null, Color.WhiteSmoke, 0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.0f);
            //Draw Shield
            mShield.Draw(spriteBatch);
            // Draw Radar
            int targetId = TargetLock.TargetShip != null ? TargetLock.TargetShip.ShipId : -1;
            // The radar receives -1 as the target id when no ship is locked.
            mRadar.Draw(spriteBatch, playerPos, mRotation, targetId, enemyshipList);
            mStats.Draw(spriteBatch, kills,score);
            //Draw Pod View
            mPodView.Draw(spriteBatch);

            // The pause overlay is drawn only while input is paused and tipPause is not set.
            if (Globals.mInputManager.paused && !Globals.tipPause)
            {
                mPauseDisplay.Draw(spriteBatch);
            }

            // Leaves the device with default depth testing and opaque blending for whatever draws
            // after the HUD.
            spriteBatch.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            spriteBatch.GraphicsDevice.BlendState = BlendState.Opaque;
        }
    }
}
