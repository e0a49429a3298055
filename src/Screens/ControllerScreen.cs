/*
 * Shows a controller-layout help screen: a background, a centered controller image and a text
 * label next to each control. The constructor fills in the label strings and sets the screen
 * state. Load must run before Draw, because it loads the textures and fonts and computes every
 * label position relative to the controller image's top-left corner. Update only polls input, and
 * only while this screen is on top. Cancel plays a sound and exits the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Screens
{
	class ControllerScreen : Screen
	{
		#region variables

		Texture2D mBackground;
		Texture2D mController;

		SpriteFont mMenuFont;
		SpriteFont mControllerFont;

		string mAButtonAssignment;
		string mBButtonAssignment;
		string mXButtonAssignment;
		string mYButtonAssignment;
		string mLBButtonAssignment;
		string mLTButtonAssignment;
		string mRBButtonAssignment;
		string mRTButtonAssignment;
		string mDPadAssignment;
		string mLJoystickAssignment;
		string mRJoystickAssignment;
		string mStartButtonAssignment;

		Vector2 mLTPosition;
		Vector2 mLBPosition;
		Vector2 mRTPosition;
		Vector2 mRBPosition;
		Vector2 mYPosition;
		Vector2 mXPosition;
		Vector2 mBPosition;
		Vector2 mAPosition;
		Vector2 mDPadPosition;
		Vector2 mLJoystickPosition;
		Vector2 mRJoystickPosition;
		Vector2 mStartButtonPosition;
		Vector2 mControllerGraphicPosition;

		/// <summary>
		/// Subtracted from every label's Y offset, so each label sits 18 pixels above its anchor
		/// point on the image.
		/// </summary>
		float mfontHeight;

		#endregion

		#region constructor
		public ControllerScreen(ScreenManager screenManager)
			:
			base(screenManager)
		{
			mfontHeight = 18;
			mLTButtonAssignment = "Brake";
			mLBButtonAssignment = "Barrel Roll";
			mRTButtonAssignment = "Fire Lasers";
			mRBButtonAssignment = "Barrel Roll";
			mYButtonAssignment = "Tactical Pod";
			mXButtonAssignment = "Shield Pod";
			mBButtonAssignment = "Missile Pod";
			mAButtonAssignment = "Engine Pod";
			// Embedded newlines make these labels span several lines, growing downward from their
			// position.
			mDPadAssignment = "Up/Down:\nCycle Target\nLeft/Right:\nCycle Tactical Pod";
			mLJoystickAssignment = "Yaw/Pitch\nClick: Target";
			mRJoystickAssignment = "Roll/Maneuvers\nClick: Switch Camera";
			mStartButtonAssignment = "Pause";
			mScreenState = ScreenState.Controller;
		}
		#endregion

		#region public methods
		public override void Load(ContentManager Content)
		{
			mBackground = Content.Load<Texture2D>("Screens\\TitleBackground");
			mMenuFont = Content.Load<SpriteFont>(@"SpriteFonts\OptionsFont");
			mControllerFont = Content.Load<SpriteFont>(@"SpriteFonts\ControllerFont");
			mController = Content.Load<Texture2D>("Screens\\Controller");

			// Centers the image in the title-safe area using integer halves. For a safe-area
			// center of (640, 360) and an 800x500 image, the top-left is (240, 110).
			mControllerGraphicPosition = new Vector2(Globals.mGraphicsDevice.Viewport.TitleSafeArea.Center.X - mController.Width / 2, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Center.Y - mController.Height / 2);

			// The offsets are pixels within the controller image. With the image at (240, 110),
			// the LT label lands at (340, 143).
			mLTPosition = new Vector2(100.0f + mControllerGraphicPosition.X, 51.0f - mfontHeight + mControllerGraphicPosition.Y);
			mLBPosition = new Vector2(15.0f + mControllerGraphicPosition.X, 124.0f - mfontHeight + mControllerGraphicPosition.Y);

			mRTPosition = new Vector2(640.0f + mControllerGraphicPosition.X, 48.0f - mfontHeight + mControllerGraphicPosition.Y);
			mRBPosition = new Vector2(655.0f + mControllerGraphicPosition.X, 104.0f - mfontHeight + mControllerGraphicPosition.Y);

			mYPosition = new Vector2(660.0f + mControllerGraphicPosition.X, 173.0f - mfontHeight + mControllerGraphicPosition.Y);
			mXPosition = new Vector2(660.0f + mControllerGraphicPosition.X, 240.0f - mfontHeight + mControllerGraphicPosition.Y);
			mBPosition = new Vector2(660.0f + mControllerGraphicPosition.X, 295.0f - mfontHeight + mControllerGraphicPosition.Y);
			mAPosition = new Vector2(660.0f + mControllerGraphicPosition.X, 338.0f - mfontHeight + mControllerGraphicPosition.Y);

			// The negative X puts the D-pad label to the left of the image's edge.
			mDPadPosition = new Vector2(-25.0f + mControllerGraphicPosition.X, 375.0f - mfontHeight + mControllerGraphicPosition.Y);
			mLJoystickPosition = new Vector2(10.0f + mControllerGraphicPosition.X, 318.0f - mfontHeight + mControllerGraphicPosition.Y);
			mRJoystickPosition = new Vector2(660.0f + mControllerGraphicPosition.X, 395.0f - mfontHeight + mControllerGraphicPosition.Y);

			mStartButtonPosition = new Vector2(410.0f + mControllerGraphicPosition.X, 150.0f - mfontHeight + mControllerGraphicPosition.Y);

			// Set last, after every position has been computed.
			mLoaded = true;
		}
		public override void Update(GameTime gameTime)
		{
			HandleInput(gameTime, Globals.mInputManager);
		}
		public override void Draw(SpriteBatch spriteBatch)
		{

			// Draw opens and closes its own sprite batch, so it must not be called while another
			// Begin is still open on the same batch.
			spriteBatch.Begin();
			spriteBatch.Draw(mBackground, mScreenRect, Color.White);
			spriteBatch.Draw(mController, mControllerGraphicPosition, Color.White);
			spriteBatch.DrawString(mControllerFont, mLTButtonAssignment, mLTPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mLBButtonAssignment, mLBPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mRTButtonAssignment, mRTPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mRBButtonAssignment, mRBPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mYButtonAssignment, mYPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mXButtonAssignment, mXPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mBButtonAssignment, mBPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mAButtonAssignment, mAPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mDPadAssignment, mDPadPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mLJoystickAssignment, mLJoystickPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mRJoystickAssignment, mRJoystickPosition, Globals.mPrimary);
			spriteBatch.DrawString(mControllerFont, mStartButtonAssignment, mStartButtonPosition, Globals.mPrimary);
			spriteBatch.End();
		}
		private void HandleInput(GameTime gameTime, InputManager input)
		{
			// Screens underneath the top one ignore input.
			if (!IsTopScreen)
				return;
			// buttonPressed is cleared each frame and set only when Cancel is held. buttonReleased
			// is then its inverse, so it is true on every frame without Cancel.
			input.buttonPressed = false;

			if (input.Cancel())
			{
				input.buttonPressed = true;
				// The press is recorded even if AllowUpdate refuses. The sound and the exit happen
				// only when it returns true.
				if (input.AllowUpdate(gameTime))
				{
					Globals.mAudioManager.PlaySound("MenuCancel");
					ExitScreen();
				}
			}
			input.buttonReleased = !input.buttonPressed;
		}
		#endregion
	}
}
