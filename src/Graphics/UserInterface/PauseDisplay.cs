/*
 * Draws the pause overlay: the pause texture stretched over the title-safe area, then text labels,
 * each drawn in black at a small offset as a shadow and then in white. Callers pass the screen
 * centres of HUD elements to the Initialize methods, which turn each centre into a label position
 * using fixed pixel margins and the label's measured size. The three tactical pod labels rotate:
 * Update reads ActivePodType, chooses which name sits in the centre, left and right slots, and
 * recomputes their X positions. Positions start at zero, so the Initialize methods must run before
 * Draw or labels sit near the origin.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Pods;

namespace SpaceFighter4.Graphics.UserInterface
{
    public class PauseDisplay
    {
        private const String PLAYER_HEALTH = "Player Shields";
        private const String ENEMY_HEALTH = "Enemy Shields";
        private const String FRONT_RADAR = "Forward Radar\nRed = Target\nYellow = Fighters\nBlue = Capital Ship\nWhite = Immobilized";
        private const String REAR_RADAR = "Rear Radar";
        private const String TACT_POD_COUNT = "Total Tactical Pods";
        private const String GRAVITY_POD = "Gravity Pods";
        private const String IMMOBILIZE_POD = "Immobilize Pods";
        private const String NUKE_POD = "Nuke Pods";
        private const String SHIELD_POD = "Shield Pods";
        private const String ENGINE_POD = "Engine Pods";
        private const String WEAPON_POD = "Weapon Pods";

        /// <summary>
        /// Right edge X of each tactical slot; a label's X is this value minus its text width, so
        /// every label ends at its slot's edge.
        /// </summary>
        private float mLeftTactPodOffset = 0.0f;
        private float mRightTactPodOffset = 0.0f;
        private float mCenterTactPodOffset = 0.0f;

        /// <summary>
        /// Widths of the three tactical names, measured once in the constructor so Update can
        /// realign labels without measuring again.
        /// </summary>
        private float mNukeWidth = 0.0f;
        private float mGravityWidth = 0.0f;
        private float mImmobilizeWidth = 0.0f;

        private String mCenterTactPod = NUKE_POD;
        private String mLeftTactPod = GRAVITY_POD;
        private String mRightTactPod = IMMOBILIZE_POD;

        private SpriteFont mFont;

        private Texture2D mPauseTexture;

        /// <summary>
        /// Selects the rotation Update applies; any value other than BIGBOMB, SLOW or GRAVITY
        /// leaves the slots as they were.
        /// </summary>
        public POD_TYPE ActivePodType = POD_TYPE.BIGBOMB;

        private Rectangle mTitleSafe;

        private Vector2 mPlayerHealthPos = Vector2.Zero;
        private Vector2 mEnemyHealthPos = Vector2.Zero;
        private Vector2 mFrontRadarPos = Vector2.Zero;
        private Vector2 mRearRadarPos = Vector2.Zero;
        private Vector2 mTactPodCountPos = Vector2.Zero;
        private Vector2 mLeftTactPodPos = Vector2.Zero;
        private Vector2 mRightTactPodPos = Vector2.Zero;
        private Vector2 mCenterTactPodPos = Vector2.Zero;
        private Vector2 mShieldPodPos = Vector2.Zero;
        private Vector2 mEnginePodPos = Vector2.Zero;
        private Vector2 mWeaponPodPos = Vector2.Zero;
        /// <summary>
        /// Added to each label's position for its black shadow copy, drawn before the white copy.
        /// </summary>
        private Vector2 mShadowOffset = new Vector2(1.5f);

        public PauseDisplay(ContentManager content)
        {
            mPauseTexture = content.Load<Texture2D>("HUD\\Pause");
            mFont = content.Load<SpriteFont>("SpriteFonts\\ControllerFont");

            // Read once at construction; a later viewport change does not move the background or
            // the weapon pod label.
            mTitleSafe = Globals.mGraphicsDevice.Viewport.TitleSafeArea;

            mNukeWidth = mFont.MeasureString(NUKE_POD).X;
            mGravityWidth = mFont.MeasureString(GRAVITY_POD).X;
            mImmobilizeWidth = mFont.MeasureString(IMMOBILIZE_POD).X;
        }

        public void InitializeShieldComponents(Vector2 shieldCenterPos, Vector2 enemyShieldCenterPos)
        {
            // Puts the label 150 pixels right of the shield centre and centres it vertically on
            // it; the enemy label uses a 120-pixel gap and takes its height from the PLAYER_HEALTH
            // string.
            mPlayerHealthPos = new Vector2(shieldCenterPos.X + 150, shieldCenterPos.Y - mFont.MeasureString(PLAYER_HEALTH).Y * 0.5f);
            mEnemyHealthPos = new Vector2(enemyShieldCenterPos.X + 120.0f, enemyShieldCenterPos.Y - mFont.MeasureString(PLAYER_HEALTH).Y * 0.5f);
        }

        public void InitializeRadarComponents(Vector2 frontRadarCenterPos, Vector2 rearRadarCenterPos) 
        {
            // Only the first line of the multi-line radar text is measured, so the title sits 150
            // pixels left of the radar centre and is vertically centred on it, while the legend
            // lines hang below.
            String title = FRONT_RADAR.Substring(0, FRONT_RADAR.IndexOf('\n'));
            mFrontRadarPos = new Vector2(frontRadarCenterPos.X - mFont.MeasureString(title).X - 150, frontRadarCenterPos.Y - mFont.MeasureString(title).Y * 0.5f);

            mRearRadarPos = new Vector2(rearRadarCenterPos.X - mFont.MeasureString(REAR_RADAR).X - 120.0f, rearRadarCenterPos.Y - mFont.MeasureString(REAR_RADAR).Y * 0.5f);
        }

        public void InitializeBasicPodComponents(Vector2 shieldPodCenterPos, Vector2 enginePodCenterPos, Vector2 weaponPodCenterPos) 
        {
            mShieldPodPos = new Vector2(shieldPodCenterPos.X - mFont.MeasureString(SHIELD_POD).X - 100, shieldPodCenterPos.Y - mFont.MeasureString(SHIELD_POD).Y * 0.5f);
            mEnginePodPos = new Vector2(enginePodCenterPos.X - mFont.MeasureString(ENGINE_POD).X - 210, enginePodCenterPos.Y - mFont.MeasureString(ENGINE_POD).Y * 0.5f);
            // The weapon label, unlike the other two, is right-aligned to the title-safe right
            // edge, and its bottom sits 140 pixels above the given centre Y.
            mWeaponPodPos = new Vector2(mTitleSafe.Right - mFont.MeasureString(WEAPON_POD).X, weaponPodCenterPos.Y - mFont.MeasureString(WEAPON_POD).Y - 140);
        }

        public void InitializeTactPodComponents(Vector2 tactPodCountCenterPos, Vector2 leftTactPodCenterPos, Vector2 rightTactPodCenterPos, Vector2 centerTactPodCenterPos)
        {
            // Each slot's right edge is its centre X minus that slot's own margin; for example, a
            // centre slot at X 400 gives 260, so the Nuke label starts at 260 minus its width.
            mCenterTactPodOffset = centerTactPodCenterPos.X - 140;
            mLeftTactPodOffset = leftTactPodCenterPos.X - 80;
            mRightTactPodOffset = rightTactPodCenterPos.X - 210;

            mTactPodCountPos = new Vector2(tactPodCountCenterPos.X - mFont.MeasureString(TACT_POD_COUNT).X - 140, tactPodCountCenterPos.Y - mFont.MeasureString(TACT_POD_COUNT).Y * 0.5f - 30);

            // The starting layout matches BIGBOMB and the field defaults (Nuke centre, Gravity
            // left, Immobilize right), and each slot has its own vertical shift of 55, 0 and 100
            // pixels above centred.
            mCenterTactPodPos = new Vector2(mCenterTactPodOffset - mFont.MeasureString(NUKE_POD).X, centerTactPodCenterPos.Y - mFont.MeasureString(NUKE_POD).Y * 0.5f - 55);

            mLeftTactPodPos = new Vector2(mLeftTactPodOffset - mFont.MeasureString(GRAVITY_POD).X, leftTactPodCenterPos.Y - mFont.MeasureString(GRAVITY_POD).Y * 0.5f);
            mRightTactPodPos = new Vector2(mRightTactPodOffset - mFont.MeasureString(IMMOBILIZE_POD).X, rightTactPodCenterPos.Y - mFont.MeasureString(IMMOBILIZE_POD).Y * 0.5f - 100);
        }

        public void Update() 
        {
            // Each case rotates the three names by one step and rewrites only X, so each slot
            // keeps the Y set during initialization while the stored widths keep labels
            // right-aligned.
            switch (ActivePodType)
            {
                case POD_TYPE.BIGBOMB:
                    mCenterTactPod = NUKE_POD;
                    mLeftTactPod = GRAVITY_POD;
                    mRightTactPod = IMMOBILIZE_POD;

                    mCenterTactPodPos.X = mCenterTactPodOffset - mNukeWidth;
                    mLeftTactPodPos.X = mLeftTactPodOffset - mGravityWidth;
                    mRightTactPodPos.X = mRightTactPodOffset - mImmobilizeWidth;
                    break;

                case POD_TYPE.SLOW:
                    mCenterTactPod = IMMOBILIZE_POD;
                    mLeftTactPod = NUKE_POD;
                    mRightTactPod = GRAVITY_POD;

                    mCenterTactPodPos.X = mCenterTactPodOffset - mImmobilizeWidth;
                    mLeftTactPodPos.X = mLeftTactPodOffset - mNukeWidth;
                    mRightTactPodPos.X = mRightTactPodOffset - mGravityWidth;
                    break;

                case POD_TYPE.GRAVITY:
                    mCenterTactPod = GRAVITY_POD;
                    mLeftTactPod = IMMOBILIZE_POD;
                    mRightTactPod = NUKE_POD;

                    mCenterTactPodPos.X = mCenterTactPodOffset - mGravityWidth;
                    mLeftTactPodPos.X = mLeftTactPodOffset - mImmobilizeWidth;
                    mRightTactPodPos.X = mRightTactPodOffset - mNukeWidth;
                    break;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(mPauseTexture, mTitleSafe, Color.White);
            
            // Shadow pass: every label in black, issued before the white pass so that, in call
            // order, the white text lies over its shadow.
            spriteBatch.DrawString(mFont, PLAYER_HEALTH, mPlayerHealthPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, ENEMY_HEALTH, mEnemyHealthPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, FRONT_RADAR, mFrontRadarPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, REAR_RADAR, mRearRadarPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, SHIELD_POD, mShieldPodPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, ENGINE_POD, mEnginePodPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, WEAPON_POD, mWeaponPodPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, TACT_POD_COUNT, mTactPodCountPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, mCenterTactPod, mCenterTactPodPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, mLeftTactPod, mLeftTactPodPos + mShadowOffset, Color.Black);
            spriteBatch.DrawString(mFont, mRightTactPod, mRightTactPodPos + mShadowOffset, Color.Black);

            spriteBatch.DrawString(mFont, PLAYER_HEALTH, mPlayerHealthPos, Color.White);
            spriteBatch.DrawString(mFont, ENEMY_HEALTH, mEnemyHealthPos, Color.White);
            spriteBatch.DrawString(mFont, FRONT_RADAR, mFrontRadarPos, Color.White);
            spriteBatch.DrawString(mFont, REAR_RADAR, mRearRadarPos, Color.White);
            spriteBatch.DrawString(mFont, SHIELD_POD, mShieldPodPos, Color.White);
            spriteBatch.DrawString(mFont, ENGINE_POD, mEnginePodPos, Color.White);
            spriteBatch.DrawString(mFont, WEAPON_POD, mWeaponPodPos, Color.White);
            spriteBatch.DrawString(mFont, TACT_POD_COUNT, mTactPodCountPos, Color.White);
            spriteBatch.DrawString(mFont, mCenterTactPod, mCenterTactPodPos, Color.White);
            spriteBatch.DrawString(mFont, mLeftTactPod, mLeftTactPodPos, Color.White);
            spriteBatch.DrawString(mFont, mRightTactPod, mRightTactPodPos, Color.White);
        }
    }
}
