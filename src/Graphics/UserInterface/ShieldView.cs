/*
 * Draws two circular shield gauges on the HUD: the player's near the top-left corner of the
 * title-safe area and, lower down, one for the currently locked enemy. The constructor loads the
 * textures, derives the radii, centers and scales from the viewport, and passes both centers to
 * the pause display. Update must run before Draw each frame. It copies the player's shield value
 * and invincibility flag, and it picks the enemy gauge texture from the locked ship's class or,
 * for capital ships, from the arcade round. Draw renders a ring backdrop, a tinted gauge and a
 * shadowed percentage label for each gauge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using SpaceFighter4.Entities.Ships;
using SpaceFighter4.GameModes;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Graphics.UserInterface
{
	class ShieldView
	{
		#region Declarations

		private Rectangle mTitleSafe;
		private Vector2 mShieldCenterPosition;
		private Vector2 mEnemyShieldCenterPosition;
		private Vector2 mImageCenter;
		/// <summary>
		/// Pixel offset of the black copy of each label. The black copy is drawn first, so the
		/// white text on top reads as having a drop shadow.
		/// </summary>
		private Vector2 mShadowOffset = new Vector2(1.5f);
		SpriteFont mFont;

		Texture2D mShieldShadow;
		Texture2D mShieldDisplay;
		Texture2D mEnemyShieldDisplay;

		Texture2D mScoutShieldDisplay;
		Texture2D mFighterShieldDisplay;
		Texture2D mHeavyShieldDisplay;
		Texture2D mCommanderShieldDisplay;
		Texture2D mTurretShieldDisplay;
		Texture2D mCap1ShieldDisplay;
		Texture2D mCap2ShieldDisplay;
		Texture2D mCap3ShieldDisplay;
		Texture2D mSpaceStationShieldDisplay;

		/// <summary>
		/// Draw treats these values as 0 to 1 fractions. "P1" multiplies by 100, so 0.756 prints as
		/// 75.6 percent, and the same value is the red-to-green blend amount.
		/// </summary>
		float mShieldPercentage = 100f;
		float mEnemyShieldPercentage = 100f;
		float mShieldRadius;
		float mEnemyShieldRadius;
		float mScale;
		float mEnemyScale;
		bool mEnemyTargeted;
		bool mIsInvincible;
		#endregion

		#region Constructor
		public ShieldView(ContentManager content, PauseDisplay pause)
		{
			mFont = content.Load<SpriteFont>(@"SpriteFonts\OptionsFont");

			mShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\PodFighterHealth");

			mScoutShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\ScoutHealth");
			mFighterShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\InterceptorHealth");
			mHeavyShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\BomberHealth");
			mCommanderShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\CommanderHealth");
			mTurretShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\TurretHealth");
			mCap1ShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\Cap1Health");
			mCap2ShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\Cap2Health");
			mCap3ShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\Cap3Health");
			mSpaceStationShieldDisplay = content.Load<Texture2D>(@"HUD\ShipHealth\SpaceStationHealth");

			mShieldShadow = content.Load<Texture2D>(@"HUD\Ring");

			mTitleSafe = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
			// Width / 64 is integer division before the float conversion. For a 1152x648
			// title-safe area at (64, 36), buffer is 18 and the player radius is 648 / 8 = 81.
			float buffer = mTitleSafe.Width / 64;
			mShieldRadius = mTitleSafe.Height / 8;
			mEnemyShieldRadius = mShieldRadius * 0.7f;
			mShieldCenterPosition = new Vector2(mTitleSafe.X + mShieldRadius + buffer, mTitleSafe.Y + mShieldRadius + buffer);
			// The enemy gauge ends just above the vertical middle of the safe area. With the
			// example above, the enemy radius is 56.7 and its center Y is 36 + 324 - 56.7 - 18 =
			// 285.3. The player center is (163, 135).
			mEnemyShieldCenterPosition = new Vector2(mTitleSafe.X + mEnemyShieldRadius + buffer, (mTitleSafe.Y + mTitleSafe.Height / 2) - mEnemyShieldRadius - buffer);
			// Every gauge is drawn with this origin and scale, which come from the ring texture. A
			// gauge image lines up with its ring only if it has the ring's dimensions.
			mImageCenter = new Vector2(mShieldShadow.Width / 2, mShieldShadow.Height / 2);
			// Scale maps the ring's half-height onto the radius. A 256-pixel-tall ring gives 81 /
			// 128, about 0.63, for the player gauge.
			mScale = mShieldRadius / (mShieldShadow.Height / 2);
			mEnemyScale = mEnemyShieldRadius / (mShieldShadow.Height / 2);

			pause.InitializeShieldComponents(mShieldCenterPosition, mEnemyShieldCenterPosition);
		}
		#endregion

		#region Methods
		/// <summary>
		/// A null target only hides the enemy gauge. mEnemyShieldPercentage and mEnemyShieldDisplay
		/// keep their last values until another ship is locked.
		/// </summary>
		public void Update(AiShip targetLockShip, float playerShield, bool isInvincible)
		{
			AiShip ship = targetLockShip;
			if (ship == null)
				mEnemyTargeted = false;
			else
			{
				mEnemyTargeted = true;
				mEnemyShieldPercentage = ship.GetShieldPercentage();

				// Capital ships are checked first, and their texture depends on Arcade.mRound
				// rather than on ship.Class. A round or class not listed in the switches leaves
				// the previous texture in place.
				if (ship is CapitalShips)
				{
					switch (Arcade.mRound)
					{
						case Arcade.ArcadeRound.Round1: mEnemyShieldDisplay = mCap1ShieldDisplay; break;
						case Arcade.ArcadeRound.Round2: mEnemyShieldDisplay = mCap2ShieldDisplay; break;
						case Arcade.ArcadeRound.Round3: mEnemyShieldDisplay = mCap3ShieldDisplay; break;
						case Arcade.ArcadeRound.Round4: mEnemyShieldDisplay = mSpaceStationShieldDisplay; break;
					}
				}
				else
					switch (ship.Class)
					{
						case EnemyClass.Scout: mEnemyShieldDisplay = mScoutShieldDisplay; break;
						case EnemyClass.Fighter: mEnemyShieldDisplay = mFighterShieldDisplay; break;
						case EnemyClass.Heavy: mEnemyShieldDisplay = mHeavyShieldDisplay; break;
						case EnemyClass.Commander: mEnemyShieldDisplay = mCommanderShieldDisplay; break;
						case EnemyClass.Turret: mEnemyShieldDisplay = mTurretShieldDisplay; break;
					}
			}

			// The player values are copied whether or not an enemy is locked.
			mShieldPercentage = playerShield;
			mIsInvincible = isInvincible;
		}
		public void Draw(SpriteBatch spriteBatch)
		{
			string percent = mShieldPercentage.ToString("P1");
			Vector2 textSize = mFont.MeasureString(percent);
			Vector2 textPosition = mShieldCenterPosition - textSize * 0.5f;
			// Invincibility overrides the shield tint with aqua. Otherwise 0 gives red, 1 gives
			// lime green, and 0.5 gives an even mix.
			Color healthColor = mIsInvincible ? Color.Aqua : Color.Lerp(Color.Red, Color.LimeGreen, mShieldPercentage);

			// Draw order gives the layering: ring, then tinted gauge, then shadow text, then white
			// text.
			spriteBatch.Draw(mShieldShadow, mShieldCenterPosition, null, Color.WhiteSmoke, 0, mImageCenter, mScale, SpriteEffects.None, 0);
			spriteBatch.Draw(mShieldDisplay, mShieldCenterPosition, null, healthColor, 0, mImageCenter, mScale, SpriteEffects.None, 0);
			spriteBatch.DrawString(mFont, percent, textPosition + mShadowOffset, Color.Black);
			spriteBatch.DrawString(mFont, percent, textPosition, Color.White);


			// The enemy ring backdrop is drawn even with no target, so the empty slot stays
			// visible.
			spriteBatch.Draw(mShieldShadow, mEnemyShieldCenterPosition, null, Color.WhiteSmoke, 0, mImageCenter, mEnemyScale, SpriteEffects.None, 0);

			if (mEnemyTargeted)
			{
				string enemyShieldPercent = mEnemyShieldPercentage.ToString("P1");
				Vector2 enemyTextSize = mFont.MeasureString(enemyShieldPercent);
				Vector2 enemyTextPosition = mEnemyShieldCenterPosition - enemyTextSize * 0.5f;

				// The enemy gauge has no invincibility case and is always tinted by its own shield
				// fraction.
				spriteBatch.Draw(mEnemyShieldDisplay, mEnemyShieldCenterPosition, null, Color.Lerp(Color.Red, Color.LimeGreen, mEnemyShieldPercentage), 0, mImageCenter, mEnemyScale, SpriteEffects.None, 0);
				spriteBatch.DrawString(mFont, enemyShieldPercent, enemyTextPosition + mShadowOffset, Color.Black);
				spriteBatch.DrawString(mFont, enemyShieldPercent, enemyTextPosition, Color.White);
			}

		}
		#endregion
	}
}
