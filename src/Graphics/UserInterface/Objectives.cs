/*
 * Shows the current arcade objective on a board that slides in from above the title-safe top edge.
 * Phase 1 shows a capital-ship countdown, phase 2 a kill count toward the spawn limit, phase 3
 * turrets and then the capital ship's shield, and the station phase the station's shield. Update
 * picks a routine from Arcade's static phase and round; those routines mostly set flags, and
 * MoveBox shifts the board one pixel per call. When the board leaves the top, ChangeShipGraphic
 * picks the next icon, and mTransition decides whether the board comes back down or stays hidden.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.GameModes;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;

namespace SpaceFighter4.Graphics.UserInterface
{
    class Objectives
    {
        private Texture2D mMessageBoard;
        
        /// <summary>
        /// Icon for each objective graphic. Scout has no entry; Draw shows countdown text for it
        /// instead of looking it up.
        /// </summary>
        private Dictionary<ShipGraphic, Texture2D> mTargetShips;
        private ShipGraphic mCurrentTargetShip;

        private SpriteFont mFont;

        private Rectangle mTitleSafe;
        private Rectangle mShipRect;
        private Rectangle mMessageBoardRect;

        private Vector2 mCapMessagePos;
        private Vector2 mCapMessageCenter;
        private Vector2 mTimerPos;
        private Vector2 mTimerCenter;
        private Vector2 mKillPos;

        /// <summary>
        /// Time left before the capital ship arrives: the phase-1 limit minus phase time already
        /// elapsed, then reduced by frame time.
        /// </summary>
        private TimeSpan mCapCountdown;
        private TimeSpan mRoundOffset;

        private int mShipCount;
        private int mShipTotal;

        private float mCapHealth;

        private String mCapShipMessage;
        private String mTime;

        /// <summary>
        /// Marks that the current phase-1 countdown has been set up. It is cleared when the capital
        /// ship dies, so the next phase 1 starts afresh.
        /// </summary>
        private bool mStart;
        /// <summary>
        /// When a slide-up finishes, true brings the board back down with a new graphic and false
        /// hides it. mMoving asks MoveBox to run on each Update, mMoveDown gives the direction and
        /// mDraw the visibility.
        /// </summary>
        private bool mTransition;
        private bool mMoveDown;
        private bool mMoving;
        private bool mDraw;

        public Objectives(ContentManager content)
        {
            mTargetShips = new Dictionary<ShipGraphic, Texture2D>();
            mTargetShips.Add(ShipGraphic.Fighter, content.Load<Texture2D>(@"HUD\ShipHealth\InterceptorHealth"));
            mTargetShips.Add(ShipGraphic.Heavy, content.Load<Texture2D>(@"HUD\ShipHealth\BomberHealth"));
            mTargetShips.Add(ShipGraphic.Commander, content.Load<Texture2D>(@"HUD\ShipHealth\CommanderHealth"));
            mTargetShips.Add(ShipGraphic.Cap1, content.Load<Texture2D>(@"HUD\ShipHealth\Cap1Health"));
            mTargetShips.Add(ShipGraphic.Cap2, content.Load<Texture2D>(@"HUD\ShipHealth\Cap2Health"));
            mTargetShips.Add(ShipGraphic.Cap3, content.Load<Texture2D>(@"HUD\ShipHealth\Cap3Health"));
            mTargetShips.Add(ShipGraphic.Turret, content.Load<Texture2D>(@"HUD\ShipHealth\TurretHealth"));
            mTargetShips.Add(ShipGraphic.Station, content.Load<Texture2D>(@"HUD\ShipHealth\SpaceStationHealth"));

            mMessageBoard = content.Load<Texture2D>(@"HUD\SquarePanel");

            mFont = content.Load<SpriteFont>(@"SpriteFonts\OptionsFont");

            mTitleSafe = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
            mShipRect = new Rectangle(0, 0, 64, 64);
            // The board is sized for a 64-pixel icon plus the measured width of the kill-counter
            // text " 88/88", and it starts above the screen.
            Vector2 size = new Vector2(mShipRect.Width + mFont.MeasureString(" 88/88").X, mShipRect.Height);
            mMessageBoardRect = new Rectangle(mTitleSafe.Center.X - (int)size.X / 2, -(int)size.Y, (int)size.X, (int)size.Y);
            // Inflate adds 100 pixels on each side and 20 above and below. A 64-tall board becomes
            // 104 tall and its top moves from -64 to -84, then to -94 after the extra shift.
            mMessageBoardRect.Inflate(100, 20);
            mMessageBoardRect.Y -= 10;
            // The icon's right edge lands on the board's center line, leaving the right half for
            // the counter text; the icon is centered vertically.
            mShipRect.X = mMessageBoardRect.X + mMessageBoardRect.Width / 2 - mShipRect.Width;
            mShipRect.Y = mMessageBoardRect.Y + mMessageBoardRect.Height / 2 - mShipRect.Height / 2;

            mCapShipMessage = "Capital Ship Arrives";
            mCapMessageCenter = mFont.MeasureString(mCapShipMessage) / 2.0f;
            mTimerCenter = mFont.MeasureString("88:88:88") / 2.0f;

            // The arrival message sits just above the board's center and the timer just below it;
            // both use their measured centers as the draw origin.
            mCapMessagePos = new Vector2(mMessageBoardRect.Center.X, (float)mMessageBoardRect.Center.Y - mCapMessageCenter.Y);
            mTimerPos = new Vector2(mMessageBoardRect.Center.X, (float)mMessageBoardRect.Center.Y + mTimerCenter.Y);
            mKillPos = new Vector2(mMessageBoardRect.Center.X, (float)mMessageBoardRect.Center.Y - mFont.MeasureString(" 88/88").Y / 2.0f);

            // The countdown starts as the round-1 limit minus time already on the phase timer;
            // Phase1Update rebuilds it for the actual round.
            mRoundOffset = new TimeSpan(Arcade.mPhaseTimer.Ticks);
            mCapCountdown = new TimeSpan(Arcade.mR1P1TimeLimit.Ticks) - mRoundOffset;
            mShipCount = Arcade.mR1P2MaxSpawns;
        }

        public void Update(GameTime gameTime)
        {
            // Phase1Update keeps running after the phase changes until the countdown reaches zero,
            // so the later phase routines wait for it.
            if (Arcade.mPhase == Arcade.ArcadePhase.Phase1 || mCapCountdown.TotalMilliseconds > 0.0f)
            {
                Phase1Update(gameTime);
            }
            else if (Arcade.mPhase == Arcade.ArcadePhase.Phase2)
            {
                Phase2Update();
            }
            else if (Arcade.mPhase == Arcade.ArcadePhase.Phase3)
            {
                Phase3Update();
            }
            else if (Arcade.mPhase == Arcade.ArcadePhase.SpaceStation)
            {
                StationUpdate();
            }

            // MoveBox runs after the phase routine, so a slide requested this frame begins at
            // once.
            if (mMoving)
                MoveBox();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (mDraw)
            {
                spriteBatch.Draw(mMessageBoard, mMessageBoardRect, Color.White);
                // Scout means the countdown view and is checked first because it has no icon in
                // mTargetShips.
                if (mCurrentTargetShip == ShipGraphic.Scout)
                {
                    spriteBatch.DrawString(mFont, mCapShipMessage, mCapMessagePos, Color.White, 0.0f, mCapMessageCenter, 1.0f, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(mFont, mTime, mTimerPos, Color.White, 0.0f, mTimerCenter, 1.0f, SpriteEffects.None, 0.0f);
                }
                else
                {
                    spriteBatch.Draw(mTargetShips[mCurrentTargetShip], mShipRect, Color.White);
                    // This relies on ShipGraphic's numeric order. Graphics below Cap1 show a count
                    // such as 3/10; the rest show the shield as a percentage with one decimal, so
                    // 0.256 appears as 25.6 percent.
                    if (mCurrentTargetShip < ShipGraphic.Cap1)
                    {
                        spriteBatch.DrawString(mFont, " " + mShipCount + "/" + mShipTotal, mKillPos, Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(mFont, mCapHealth.ToString("P1"), mKillPos, Color.White);
                    }
                }

            }
        }

        /// <summary>
        /// On the first call of a phase 1, a hidden board slides in showing the countdown. A
        /// visible board slides up and returns, with ChangeShipGraphic picking Scout. The player's
        /// kill counter is reset and the countdown is rebuilt from the current round's limit. Every
        /// call then subtracts frame time and formats hours, minutes and seconds.
        /// </summary>
        private void Phase1Update(GameTime gameTime)
        {
            if (!mStart)
            {
                if (!mDraw)
                {
                    mMoveDown = true;
                    mCurrentTargetShip = ShipGraphic.Scout;
                }
                mStart = true;
                mMoving = true;
                mTransition = true;
                mDraw = true;
                MasterPoolManager.mSelf.PlayerList[0].KillTypeCount = 0;
                mRoundOffset = new TimeSpan(Arcade.mPhaseTimer.Ticks);
                switch (Arcade.mRound)
                {
                    case Arcade.ArcadeRound.Round1:
                        mCapCountdown = new TimeSpan(Arcade.mR1P1TimeLimit.Ticks) - mRoundOffset;
                        break;
                    case Arcade.ArcadeRound.Round2:
                        mCapCountdown = new TimeSpan(Arcade.mR2P1TimeLimit.Ticks) - mRoundOffset;
                        break;
                    case Arcade.ArcadeRound.Round3:
                        mCapCountdown = new TimeSpan(Arcade.mR3P1TimeLimit.Ticks) - mRoundOffset;
                        break;
                }
            }
            
            mCapCountdown -= gameTime.ElapsedGameTime;
            mTime = String.Format("{0:00}:{1:00}:{2:00}", mCapCountdown.Hours, mCapCountdown.Minutes, mCapCountdown.Seconds);
        }

        private void Phase2Update()
        {
            // The swap away from the countdown starts only when the board is at rest; the round
            // sets the spawn total shown after the slash.
            if (mCurrentTargetShip == ShipGraphic.Scout && !mMoving)
            {
                mMoving = true;
                mTransition = true;
                switch (Arcade.mRound)
                {
                    case Arcade.ArcadeRound.Round1:
                        mShipTotal = Arcade.mR1P2MaxSpawns;
                        break;
                    case Arcade.ArcadeRound.Round2:
                        mShipTotal = Arcade.mR2P2MaxSpawns;
                        break;
                    case Arcade.ArcadeRound.Round3:
                        mShipTotal = Arcade.mR3P2MaxSpawns;
                        break;
                }
            }
            // Read every frame so the shown count tracks kills as they happen.
            mShipCount = MasterPoolManager.mSelf.PlayerList[0].KillTypeCount;
        }

        private void Phase3Update()
        {
            //Draw cap ship
            if (mCurrentTargetShip < ShipGraphic.Turret && !mMoving)
            {
                mMoving = true;
                mTransition = true;

                mShipTotal = 0;
                mShipCount = 0;
            }
            //Draw turret
            else if (mCurrentTargetShip == ShipGraphic.Turret)
            {
                // beginning
                if (mShipTotal <= 0)
                {
                    mShipTotal = MasterPoolManager.mSelf.CapitalShip.TurretList.Count;
                }
                mShipCount = mShipTotal - MasterPoolManager.mSelf.CapitalShip.TurretCount();
                if (mShipCount >= mShipTotal)
                {
                    mMoving = true;
                    mTransition = true;
                }
            }
            else
            {
                // Shows the capital ship's shield. When the ship dies, mStart is cleared and the
                // board slides away without returning.
                if (mStart)
                {
                    mCapHealth = MasterPoolManager.mSelf.CapitalShip.GetShieldPercentage();
                    if (!MasterPoolManager.mSelf.CapitalShip.IsAlive)
                    {
                        mStart = false;
                        mMoving = true;
                        mTransition = false;
                    }
                }
            }
        }

        /// <summary>
        /// A hidden board slides in with the station icon. If an earlier graphic is still shown,
        /// setting mTransition makes its finished slide-up come back down with the station icon.
        /// The board leaves for good once the station's shield reaches zero.
        /// </summary>
        private void StationUpdate()
        {
            //Draw cap ship
            if (!mDraw)
            {
                mMoveDown = true;
                mMoving = true;
                mDraw = true;
                mCurrentTargetShip = ShipGraphic.Station;
            }
            else if (mCurrentTargetShip < ShipGraphic.Station && !mTransition)
            {
                mTransition = true;
            }
            else if (mCurrentTargetShip == ShipGraphic.Station)
            {
                mCapHealth = MasterPoolManager.mSelf.SpaceStation.GetShieldPercentage();
                if(mCapHealth <= 0.0f)
                {
                    mMoving = true;
                    mTransition = false;
                }
            }
        }

        /// <summary>
        /// Moves the board and every text and icon position together by one pixel. Going down, it
        /// stops when the top reaches the title-safe top; from -94 to a top of 0 takes 94 calls.
        /// Going up, it stops once the bottom is at or above 0, then resets the direction to down
        /// and copies mTransition into mMoving and mDraw.
        /// </summary>
        private void MoveBox()
        {
            if (mMoveDown)
            {
                ++mMessageBoardRect.Y;
                ++mCapMessagePos.Y;
                ++mTimerPos.Y;
                ++mKillPos.Y;
                ++mShipRect.Y;
                if (mMessageBoardRect.Top >= mTitleSafe.Top)
                {
                    mMoveDown = false;
                    mMoving = false;
                    mTransition = false;
                }
            }
            else
            {
                --mMessageBoardRect.Y;
                --mCapMessagePos.Y;
                --mTimerPos.Y;
                --mKillPos.Y;
                --mShipRect.Y;
                if (mMessageBoardRect.Bottom <= 0)
                {
                    mMoveDown = true;
                    mMoving = mTransition;
                    mDraw = mTransition;
                    ChangeShipGraphic();
                }
            }
        }

        private void ChangeShipGraphic()
        {
            switch (Arcade.mPhase)
            {
                case Arcade.ArcadePhase.Phase1:
                    mCurrentTargetShip = ShipGraphic.Scout;
                    break;
                case Arcade.ArcadePhase.Phase2:
                    switch(Arcade.mRound)
                    {
                        case Arcade.ArcadeRound.Round1:
                            mCurrentTargetShip = ShipGraphic.Fighter;
                            break;
                        case Arcade.ArcadeRound.Round2:
                            mCurrentTargetShip = ShipGraphic.Heavy;
                            break;
                        case Arcade.ArcadeRound.Round3:
                            mCurrentTargetShip = ShipGraphic.Commander;
                            break;
                    }
                    break;
                case Arcade.ArcadePhase.Phase3:
                    // Turrets come first while any remain; this break leaves the Phase3 case
                    // before the capital-ship choice.
                    if (MasterPoolManager.mSelf.CapitalShip.TurretCount() > 0)
                    {
                        mCurrentTargetShip = ShipGraphic.Turret;
                        break;
                    }
                    switch (Arcade.mRound)
                    {
                        case Arcade.ArcadeRound.Round1:
                            mCurrentTargetShip = ShipGraphic.Cap1;
                            break;
                        case Arcade.ArcadeRound.Round2:
                            mCurrentTargetShip = ShipGraphic.Cap2;
                            break;
                        case Arcade.ArcadeRound.Round3:
                            mCurrentTargetShip = ShipGraphic.Cap3;
                            break;
                    }
                    break;
                case Arcade.ArcadePhase.SpaceStation:
                    mCurrentTargetShip = ShipGraphic.Station;
                    break;
            }
        }
    }
}
