/*
 * Lays out and draws the pod HUD in the lower-right quarter of the title-safe area. Four pod icons
 * form a diamond, the two inactive tactical pods flank the top icon, and a panel above shows the
 * total tactical count. Each icon has a centered, shadowed count label. The constructor fixes all
 * positions once and hands them to PauseDisplay so it can reuse the same spots. Update reads the
 * player's ship each frame, rotates the three tactical icons so the active one sits on top, and
 * rebuilds the labels and their positions; Draw only renders that state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using SpaceFighter4.Entities.Pods;

namespace SpaceFighter4.Graphics.UserInterface
{
    class PodView
    {
        private Texture2D mTacPodCountTexture;
        private Texture2D mBigBombTexture;
        private Texture2D mGravityTexture;
        private Texture2D mSlowDownTexture;
        private Texture2D mYButton;
        private Texture2D mXButton;
        private Texture2D mAButton;
        private Texture2D mBButton;
        private Texture2D mLeftY;
        private Texture2D mRightY;

        private string mTacPodCountDescription;
        private string mLeftYDescription;
        private string mRightYDescription;
        private string mYDescription;
        private string mXDescription;
        private string mADescription;
        private string mBDescription;

        private Rectangle mTitleSafe;
        private Rectangle mButtonRect;
        private Rectangle mTacPodCountRect;

        private Vector2 mTacPodCountPosition;
        private Vector2 mLeftYPosition;
        private Vector2 mRightYPosition;
        private Vector2 mYPosition;
        private Vector2 mXPosition;
        private Vector2 mAPosition;
        private Vector2 mBPosition;
        private Vector2 mTacPodCountDescriptionPosition;
        private Vector2 mLeftYDescriptionPosition;
        private Vector2 mRightYDescriptionPosition;
        private Vector2 mYDescriptionPosition;
        private Vector2 mXDescriptionPosition;
        private Vector2 mADescriptionPosition;
        private Vector2 mBDescriptionPosition;
        private Vector2 mTacPodCountCenter;
        private Vector2 mLeftYCenter;
        private Vector2 mRightYCenter;
        private Vector2 mYCenter;
        private Vector2 mXCenter;
        private Vector2 mACenter;
        private Vector2 mBCenter;

        private Vector2 mShadowOffset       = new Vector2(1.5f);

        private SpriteFont mFont;

        private Player mPlayer;
        private PauseDisplay mPauseDisplay;

        private float mButtonRadius;
        private float mButtonScale;

        public PodView(ContentManager content, Player player, PauseDisplay pause)
        {
            mPlayer = player;
            mPauseDisplay = pause;

            mFont                   = content.Load<SpriteFont>(@"SpriteFonts\OptionsFont");
            mBigBombTexture         = content.Load<Texture2D>(@"HUD\Icons\BigBombIcon");
            mGravityTexture         = content.Load<Texture2D>(@"HUD\Icons\GravityIcon");
            mSlowDownTexture        = content.Load<Texture2D>(@"HUD\Icons\SlowIcon");
            mTacPodCountTexture     = content.Load<Texture2D>(@"HUD\SquarePanel");

            mYButton                = mBigBombTexture;
            mXButton                = content.Load<Texture2D>(@"HUD\Icons\ShieldPodIcon");
            mAButton                = content.Load<Texture2D>(@"HUD\Icons\EnginePodIcon");
            mBButton                = content.Load<Texture2D>(@"HUD\Icons\MissilePodIcon");

            mTitleSafe              = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
            // This is the bottom-right quarter of the title-safe area. For example, a safe area at
            // (64,36) sized 1152x648 gives a rect at (928,522) sized 288x162.
            mButtonRect             = new Rectangle(mTitleSafe.Right - (mTitleSafe.Width/4), mTitleSafe.Bottom - mTitleSafe.Height/4, mTitleSafe.Width / 4, mTitleSafe.Height / 4);        
            // The integer division happens before the float store, so 162/4 gives 40. mButtonScale
            // then sizes the icons so the X texture's half height equals this radius: a 128-pixel
            // texture gives 40/64 = 0.625. All four icons share this scale.
            mButtonRadius           = mButtonRect.Height / 4;
            mButtonScale            = mButtonRadius / (mXButton.Height / 2);

            //reduce rect size to constrain indicators
            mButtonRect.Inflate(-(int)mButtonRadius, -(int)mButtonRadius);
            // Shrinking by the radius keeps each edge-centered icon inside the quarter, and then
            // both axes shift up-left by Width/32. In the example, the rect becomes (968,562)
            // sized 208x82, then moves to (962,556).
            mButtonRect.X           -= mButtonRect.Width/32;
            mButtonRect.Y           -= mButtonRect.Width/32;

            // Icons sit on the midpoints of the rect's edges: Y on top, X on the left, A at the
            // bottom, B on the right. In the example these are (1066,556), (962,597), (1066,638)
            // and (1170,597).
            mYPosition              = new Vector2(mButtonRect.Center.X, mButtonRect.Y);
            mXPosition              = new Vector2(mButtonRect.X, mButtonRect.Center.Y);
            mAPosition              = new Vector2(mButtonRect.Center.X, mButtonRect.Bottom);
            mBPosition              = new Vector2(mButtonRect.Right, mButtonRect.Center.Y);

            // Each origin is at its texture's center, so the positions above mark icon centers.
            mYCenter                = new Vector2(mYButton.Width, mYButton.Height) / 2;
            mXCenter                = new Vector2(mXButton.Width, mXButton.Height) / 2;
            mACenter                = new Vector2(mAButton.Width, mAButton.Height) / 2;
            mBCenter                = new Vector2(mBButton.Width, mBButton.Height) / 2;

            // The tactical count panel starts at the Y icon's center, rises 1.25 radii above it,
            // and is four radii wide. In the example that is (1066,506) sized 160x50. Its corner
            // also anchors the count text.
            mTacPodCountRect        = new Rectangle((int)mYPosition.X, (int)(mYPosition.Y - 1.25f * mButtonRadius), (int)(4f * mButtonRadius), (int)(1.25f * mButtonRadius));
            mTacPodCountPosition    = new Vector2(mTacPodCountRect.X, mTacPodCountRect.Y);

            // The inactive tactical icons sit 1.5 radii left and right of the Y icon and half a
            // radius higher, at (1006,536) and (1126,536) in the example.
            mLeftYPosition          = new Vector2(mYPosition.X - mButtonRadius * 1.5f, mYPosition.Y - mButtonRadius/2);
            mRightYPosition         = new Vector2(mYPosition.X + mButtonRadius * 1.5f, mYPosition.Y - mButtonRadius/2);

            // This is the origin used when the panel is drawn into mTacPodCountRect: half the
            // texture's width and a quarter of its height.
            mTacPodCountCenter      = new Vector2(mTacPodCountTexture.Width, mTacPodCountTexture.Height/2) / 2;
            mLeftYCenter            = new Vector2(mYButton.Width, mYButton.Height) / 2;
            mRightYCenter           = new Vector2(mYButton.Width, mYButton.Height) / 2;

            // Starts with the BIGBOMB layout, matching the first case in Update.
            mLeftY                  = mGravityTexture;
            mYButton                = mBigBombTexture;
            mRightY                 = mSlowDownTexture;

            // These are placeholder labels until the first Update replaces them. Their positions
            // stay at zero until then, so Update has to run before the first Draw.
            mTacPodCountDescription = "0/6";
            mLeftYDescription       = "0";
            mRightYDescription      = "0";
            mYDescription           = "0";
            mXDescription           = "0/4";
            mADescription           = "0/3";
            mBDescription           = "0/6";

            // PauseDisplay receives the same anchor points so its overlays line up with these
            // icons.
            pause.InitializeBasicPodComponents(mXPosition, mAPosition, mBPosition);
            pause.InitializeTactPodComponents(mTacPodCountPosition, mLeftYPosition, mRightYPosition, mYPosition);
        }

        public void Update()
        {
            // Copies the ship's active tactical pod into the pause display every frame.
            mPauseDisplay.ActivePodType = mPlayer.PlayerShip.ActivePodType;

            // Rotates the three tactical pods so the active one takes the centered Y slot and the
            // other two take its sides, each side showing its own remaining count. For any pod
            // type not listed here, the previous icons and side counts stay as they were.
            switch(mPlayer.PlayerShip.ActivePodType)
            {
                case POD_TYPE.BIGBOMB:
                    mLeftY                  = mGravityTexture;
                    mYButton                = mBigBombTexture;
                    mRightY                 = mSlowDownTexture;

                    mLeftYDescription       = mPlayer.PlayerShip.PodCountGravity.ToString();
                    mRightYDescription      = mPlayer.PlayerShip.PodCountSlow.ToString();
                break;

                case POD_TYPE.SLOW:
                    mLeftY                  = mBigBombTexture;
                    mYButton                = mSlowDownTexture;
                    mRightY                 = mGravityTexture;

                    mLeftYDescription       = mPlayer.PlayerShip.PodCountBigBomb.ToString();
                    mRightYDescription      = mPlayer.PlayerShip.PodCountGravity.ToString();
                break;

                case POD_TYPE.GRAVITY:
                    mLeftY                  = mSlowDownTexture;
                    mYButton                = mGravityTexture;
                    mRightY                 = mBigBombTexture;

                    mLeftYDescription       = mPlayer.PlayerShip.PodCountSlow.ToString();
                    mRightYDescription      = mPlayer.PlayerShip.PodCountBigBomb.ToString();
                break;
            }
            
            // The Y label shows only the active tactical pod's count, while the other labels show
            // current over maximum, such as 2/4 shields.
            mYDescription           = mPlayer.PlayerShip.PodCountActiveTactical.ToString();
            mXDescription           = mPlayer.PlayerShip.PodCountShield.ToString()                      + "/" + mPlayer.PlayerShip.MaxShieldPods;
            mADescription           = mPlayer.PlayerShip.PodCountEngine.ToString()                      + "/" + mPlayer.PlayerShip.MaxEnginePods;
            mBDescription           = mPlayer.PlayerShip.PodCountWeapon.ToString()                      + "/" + mPlayer.PlayerShip.MaxWeaponPods;
            mTacPodCountDescription = mPlayer.PlayerShip.PodCountAllTactical.ToString()                + "/" + mPlayer.PlayerShip.MaxTacticalPods;

            // Each label's top-left is its anchor minus half its measured size, which centers the
            // text on its icon. This is recomputed every frame because the strings, and so their
            // widths, change.
            mTacPodCountDescriptionPosition = mTacPodCountPosition - mFont.MeasureString(mTacPodCountDescription) * 0.5f;
            mLeftYDescriptionPosition       = mLeftYPosition - mFont.MeasureString(mLeftYDescription) * 0.5f;
            mRightYDescriptionPosition      = mRightYPosition - mFont.MeasureString(mRightYDescription) * 0.5f;
            mYDescriptionPosition           = mYPosition - mFont.MeasureString(mYDescription) * 0.5f;
            mXDescriptionPosition           = mXPosition - mFont.MeasureString(mXDescription) * 0.5f;
            mADescriptionPosition           = mAPosition - mFont.MeasureString(mADescription) * 0.5f;
            mBDescriptionPosition           = mBPosition - mFont.MeasureString(mBDescription) * 0.5f;
        }

        /// <summary>
        /// Draw calls neither Begin nor End, so the caller must already have begun the batch. Order
        /// matters here: icons come first, then black shadows offset 1.5 pixels down-right, then
        /// the light labels on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            //Draw textures
            spriteBatch.Draw(mTacPodCountTexture, mTacPodCountRect, null
            , Color.WhiteSmoke, 0, mTacPodCountCenter, SpriteEffects.None, 0);
            
            // The inactive tactical icons are drawn gray at half the button scale, so the active Y
            // icon stands out.
            spriteBatch.Draw(mLeftY, mLeftYPosition, null
            , Color.Gray, 0, mLeftYCenter, mButtonScale*0.5f, SpriteEffects.None, 0);

            spriteBatch.Draw(mYButton, mYPosition, null
            , Color.WhiteSmoke, 0, mYCenter, mButtonScale, SpriteEffects.None, 0);

            spriteBatch.Draw(mRightY, mRightYPosition, null
            , Color.Gray, 0, mRightYCenter, mButtonScale * 0.5f, SpriteEffects.None, 0);

            spriteBatch.Draw(mXButton, mXPosition, null
            , Color.WhiteSmoke, 0, mXCenter, mButtonScale, SpriteEffects.None, 0);

            spriteBatch.Draw(mAButton, mAPosition, null
            , Color.WhiteSmoke, 0, mACenter, mButtonScale, SpriteEffects.None, 0);

            spriteBatch.Draw(mBButton, mBPosition, null
            , Color.WhiteSmoke, 0, mBCenter, mButtonScale, SpriteEffects.None, 0);
            
            //Draw text shadows
            spriteBatch.DrawString(mFont, mTacPodCountDescription,  mTacPodCountDescriptionPosition + mShadowOffset,    Color.Black);
            spriteBatch.DrawString(mFont, mLeftYDescription,        mLeftYDescriptionPosition + mShadowOffset,          Color.Black);
            spriteBatch.DrawString(mFont, mRightYDescription,       mRightYDescriptionPosition + mShadowOffset,         Color.Black);
            spriteBatch.DrawString(mFont, mYDescription,            mYDescriptionPosition + mShadowOffset,              Color.Black);
            spriteBatch.DrawString(mFont, mXDescription,            mXDescriptionPosition + mShadowOffset,              Color.Black);
            spriteBatch.DrawString(mFont, mADescription,            mADescriptionPosition + mShadowOffset,              Color.Black);
            spriteBatch.DrawString(mFont, mBDescription,            mBDescriptionPosition + mShadowOffset,              Color.Black);

            //Draw button indicators
            spriteBatch.DrawString(mFont, mTacPodCountDescription,  mTacPodCountDescriptionPosition,                    Color.WhiteSmoke);
            spriteBatch.DrawString(mFont, mLeftYDescription,        mLeftYDescriptionPosition,                          Color.WhiteSmoke);
            spriteBatch.DrawString(mFont, mRightYDescription,       mRightYDescriptionPosition,                         Color.WhiteSmoke);
            spriteBatch.DrawString(mFont, mYDescription,            mYDescriptionPosition,                              Color.WhiteSmoke);
            spriteBatch.DrawString(mFont, mXDescription,            mXDescriptionPosition,                              Color.WhiteSmoke);
            spriteBatch.DrawString(mFont, mADescription,            mADescriptionPosition,                              Color.WhiteSmoke);
            spriteBatch.DrawString(mFont, mBDescription,            mBDescriptionPosition,                              Color.WhiteSmoke);
        }
    }
}
