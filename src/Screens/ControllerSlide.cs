/*
 * Builds a slide that shows a controller picture centred in the title-safe area, with a text label
 * next to each button, trigger, stick and the D-pad. The constructor fills in every label string
 * and works out every screen position once, from the picture's top-left corner. Draw then paints
 * the base slide, the picture, and the twelve labels at those stored positions.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SpaceFighter4.Screens
{
    /// <summary>
    /// Each assignment string is paired with a position field of the same button name.
    /// </summary>
    class ControllerSlide : Slide
    {
        private Texture2D mController;
        private SpriteFont mControllerFont;

        private String mAButtonAssignment;
        private String mBButtonAssignment;
        private String mXButtonAssignment;
        private String mYButtonAssignment;

        private String mLBButtonAssignment;
        private String mLTButtonAssignment;
        private String mRBButtonAssignment;
        private String mRTButtonAssignment;

        private String mDPadAssignment;

        private String mLJoystickAssignment;
        private String mRJoystickAssignment;

        private String mStartButtonAssignment;

        private Vector2 mLTPosition;
        private Vector2 mLBPosition;
        private Vector2 mRTPosition;
        private Vector2 mRBPosition;
        private Vector2 mYPosition;
        private Vector2 mXPosition;
        private Vector2 mBPosition;
        private Vector2 mAPosition;
        private Vector2 mDPadPosition;
        private Vector2 mLJoystickPosition;       
        private Vector2 mRJoystickPosition;       
        private Vector2 mStartButtonPosition;      
        private Vector2 mControllerGraphicPosition;

        /// <summary>
        /// Subtracted from every label's Y offset, so each label sits 18 pixels above its anchor
        /// point on the picture.
        /// </summary>
        private float mfontHeight;

        public ControllerSlide(Texture2D texture, Rectangle screenRect, SpriteFont font, Texture2D controller)
            : base(texture, screenRect)
        {
            this.mController = controller;
            this.mControllerFont = font;
            mfontHeight = 18;

            this.mLTButtonAssignment = "Brake";
            this.mLBButtonAssignment = "Barrel Roll";
            this.mRTButtonAssignment = "Fire Lasers";
            this.mRBButtonAssignment = "Barrel Roll";
            this.mYButtonAssignment = "Tactical Pod";
            this.mXButtonAssignment = "Shield Pod";
            this.mBButtonAssignment = "Missile Pod";
            this.mAButtonAssignment = "Engine Pod";
            // The embedded newlines make DrawString put this label on four lines, growing downward
            // from its position.
            this.mDPadAssignment = "Up/Down:\nCycle Target\nLeft/Right:\nCycle Tactical Pod";
            this.mLJoystickAssignment = "Yaw/Pitch\nClick: Target";
            this.mRJoystickAssignment = "Roll/Maneuvers\nClick: Switch Camera";
            this.mStartButtonAssignment = "Pause";

            // Centres the picture on the title-safe area. For example, a centre of (640, 360) and
            // an 800x450 picture give a top-left of (240, 135). Width / 2 uses integer division,
            // so odd sizes round down.
            this.mControllerGraphicPosition = new Vector2(
                Globals.mGraphicsDevice.Viewport.TitleSafeArea.Center.X - this.mController.Width / 2,
                Globals.mGraphicsDevice.Viewport.TitleSafeArea.Center.Y - this.mController.Height / 2);

            // Each offset is in pixels from the picture's top-left corner, so the labels stay
            // lined up with the picture wherever it is centred. Here LT ends up at (X + 100, Y +
            // 51 - 18) = (X + 100, Y + 33).
            this.mLTPosition = new Vector2(100 + this.mControllerGraphicPosition.X, 51 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mLBPosition = new Vector2(15 + this.mControllerGraphicPosition.X, 124 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mRTPosition = new Vector2(640 + this.mControllerGraphicPosition.X, 48 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mRBPosition = new Vector2(655 + this.mControllerGraphicPosition.X, 104 - mfontHeight + this.mControllerGraphicPosition.Y);
            // Y, X, B and A share the column x = 660, which stacks those labels vertically down
            // the right side.
            this.mYPosition = new Vector2(660 + this.mControllerGraphicPosition.X, 173 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mXPosition = new Vector2(660 + this.mControllerGraphicPosition.X, 240 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mBPosition = new Vector2(660 + this.mControllerGraphicPosition.X, 295 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mAPosition = new Vector2(660 + this.mControllerGraphicPosition.X, 338 - mfontHeight + this.mControllerGraphicPosition.Y);
            // The negative x offset places the multi-line D-pad label 25 pixels left of the
            // picture's edge.
            this.mDPadPosition = new Vector2(-25 + this.mControllerGraphicPosition.X, 375 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mLJoystickPosition = new Vector2(10 + this.mControllerGraphicPosition.X, 318 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mRJoystickPosition = new Vector2(660 + this.mControllerGraphicPosition.X, 395 - mfontHeight + this.mControllerGraphicPosition.Y);
            this.mStartButtonPosition = new Vector2(410 + this.mControllerGraphicPosition.X, 150 - mfontHeight + this.mControllerGraphicPosition.Y);
           
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The base slide is drawn first, and then the picture and labels are drawn after it in
            // the same batch.
            base.Draw(spriteBatch);
            spriteBatch.Draw(this.mController, this.mControllerGraphicPosition, Color.White);
            // Every label uses Globals.mPrimary, so changing that shared colour recolours all of
            // them.
            spriteBatch.DrawString(this.mControllerFont, this.mLTButtonAssignment, this.mLTPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mLBButtonAssignment, this.mLBPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mRTButtonAssignment, this.mRTPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mRBButtonAssignment, this.mRBPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mYButtonAssignment, this.mYPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mXButtonAssignment, this.mXPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mBButtonAssignment, this.mBPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mAButtonAssignment, this.mAPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mDPadAssignment, this.mDPadPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mLJoystickAssignment, this.mLJoystickPosition, Globals.mPrimary);
            spriteBatch.DrawString(this.mControllerFont, this.mRJoystickAssignment, this.mRJoystickPosition, Globals.mPrimary);  
            spriteBatch.DrawString(this.mControllerFont, this.mStartButtonAssignment, this.mStartButtonPosition, Globals.mPrimary);
 
        }
    
    }
}
