/*
 * Runs the end-of-game sequence: nothing for five seconds, then a centred Game Over message until
 * eight seconds, then up to ten stored scores for the current game state. Load fetches the font
 * and button textures before Initialize lays out the header, footer and rows from the title-safe
 * area, since the layout measures them. Update advances the timer, refreshes the latest score from
 * storage, can open the on-screen keyboard to rename that score, and on Select either skips Game
 * Over or flushes scores and returns to the menu. ChangedName is the keyboard callback that cleans
 * the name and stores it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Screens
{

    public class HighScoreScreen : Screen
    {
        private enum HighScoreState { Hidden, GameOver, Scores };
        private const String mHeaderText = "High Scores";
        private const String mGameOverText = "Game Over";
        private const String mFooterLeftText = "Change Name";
        private const String mFooterRightText = "Main Menu";
        private const String mChangeNameTitle = "Change Name";
        private const String mChangeNameDesc = "Enter Your Name";
        private const int mMaxPlayerNameLength = 20;
        private const int mRowCount = 10;
        private const float mRowPercent = 0.6f;
        
        private SpriteFont mFont;
        private Texture2D mAButton, mYButton;

        private Rectangle mHeaderArea;
        private Rectangle mFooterArea;
        private Rectangle mScoresArea;
        private Rectangle mRowsArea;

        private float mTextHeight;
        private Vector2 mHeaderLocation;
        private Vector2 mChangeNameLocation;
        private Vector2 mMainMenuLocation;
        private Vector2 mMainMenuCentralLocation;

        private TimeSpan mTimeElapsed = TimeSpan.Zero;
    /// <summary>
    /// Until this much time has passed, Update returns before reading input and the state stays
    /// Hidden, as set at construction.
    /// </summary>
    private TimeSpan mDelayTime = TimeSpan.FromSeconds( 5 );
    /// <summary>
    /// Between the delay and this time the state is GameOver; Select skips straight past it.
    /// </summary>
    private TimeSpan mGameOverTime = TimeSpan.FromSeconds( 8 );

        /// <summary>
        /// Pending keyboard request; while it is unfinished, Update ignores all input, so no second
        /// prompt or menu exit can start.
        /// </summary>
        private IAsyncResult mKeyboardResult;
        /// <summary>
        /// Refreshed from storage on every Update; null hides the Change Name prompt and centres
        /// the Main Menu prompt.
        /// </summary>
        private PlayerScore mLastPlayerScore;
        private HighScoreState mState;

        public HighScoreScreen( ScreenManager screenManager )
            : base( screenManager )
        {
      mScreenState = ScreenState.HighScore;
            mState = HighScoreState.Hidden;
        }

        private void Initialize()
        {
            Rectangle titleSafe = ScreenManager.TitleSafeArea;
            // Height of one text line; the header and footer bands are two lines tall and rows
            // centre text by it.
            mTextHeight = mFont.MeasureString( "M" ).Y;

            mHeaderArea = new Rectangle( titleSafe.Left,
                                         titleSafe.Top,
                                         titleSafe.Width,
                                         (int)mTextHeight * 2 );

            mFooterArea = new Rectangle( titleSafe.Left,
                                         titleSafe.Bottom - (int)mTextHeight * 2,
                                         titleSafe.Width,
                                         (int)mTextHeight * 2 );

            mScoresArea = new Rectangle( titleSafe.Left,
                                         mHeaderArea.Bottom,
                                         titleSafe.Width,
                                         mFooterArea.Top - mHeaderArea.Bottom );

            // Rows take 60 percent of the scores width, centred: a width of 1000 gives rows 600
            // wide starting 200 in.
            int rowWidth = (int)( ( mScoresArea.Width ) * mRowPercent );
            int remainingWidth = mScoresArea.Width - rowWidth;
            int remainingWidthHalf = remainingWidth / 2;

            mRowsArea = new Rectangle( mScoresArea.Left + remainingWidthHalf,
                                       mScoresArea.Y,
                                       rowWidth,
                                       mScoresArea.Height );

            Vector2 size;

            Vector2 textSize = mFont.MeasureString( mHeaderText );
            size = new Vector2( mHeaderArea.Width, mHeaderArea.Height );
            mHeaderLocation = ( size - textSize ) / 2;
            mHeaderLocation += new Vector2( mHeaderArea.Left, mHeaderArea.Top );

            Rectangle leftArea = new Rectangle( mFooterArea.Left,
                                                mFooterArea.Top,
                                                mFooterArea.Width / 2,
                                                mFooterArea.Height
                                                );
            Rectangle rightArea = new Rectangle( mFooterArea.Left + mFooterArea.Width / 2,
                                                 mFooterArea.Top,
                                                 mFooterArea.Width / 2,
                                                 mFooterArea.Height );

            // Each footer prompt is centred within its half of the footer as text plus a full
            // button width.
            textSize = mFont.MeasureString( mFooterLeftText ) + new Vector2( mAButton.Width, 0 );
            size = new Vector2( leftArea.Width, leftArea.Height );
            mChangeNameLocation = ( size - textSize ) / 2;
            mChangeNameLocation += new Vector2( leftArea.Left, leftArea.Top );

            textSize = mFont.MeasureString( mFooterRightText ) + new Vector2( mYButton.Width, 0 );
            size = new Vector2( rightArea.Width, rightArea.Height );
            mMainMenuLocation = ( size - textSize ) / 2;
            mMainMenuLocation += new Vector2( rightArea.Left, rightArea.Top );

            // Centred across the whole footer using the Main Menu size, for use when there is no
            // score to rename.
            size = new Vector2( mFooterArea.Width, mFooterArea.Height );
            mMainMenuCentralLocation = ( size - textSize ) / 2;
            mMainMenuCentralLocation += new Vector2( mFooterArea.Left, mFooterArea.Top );
        }

        private Vector2 Row( int col, int row )
        {
            // Integer division happens before conversion: a height of 505 over 10 rows gives 50
            // per row, and the remainder is dropped.
            float CellHeight = mRowsArea.Height / mRowCount;
            float rowHeight = CellHeight * row;
            // Half the spare height in a row, so text is vertically centred; a row 50 high with
            // text 30 high gives 10.
            float halfMargin = ( CellHeight - mTextHeight ) / 2;

            // Column 0 gives the left edge for names and column 1 the right edge, where Draw
            // right-aligns scores.
            Vector2 pos = new Vector2( ( col == 0 ? mRowsArea.Left : mRowsArea.Right ), mRowsArea.Top + rowHeight + halfMargin );

            return pos;
        }

        private void ChangedName( IAsyncResult result )
        {
            // A null result means the keyboard was cancelled, so the stored name is kept.
            String name = Guide.EndShowKeyboardInput( result );
            if ( name == null )
            {
                return;
            }
            name = name.Trim();
            if ( name.Length > mMaxPlayerNameLength )
            {
                name = name.Substring( 0, mMaxPlayerNameLength );
            }
            // Characters the font has no glyph for become spaces; Replace swaps every occurrence
            // of that character, and the length is unchanged, so the loop index stays valid.
            for ( int i = 0; i < name.Length; i++ )
            {
                if ( !mFont.Characters.Contains( name[ i ] ) )
                {
                    name = name.Replace( name[ i ], ' ' );
                }
            }
            mLastPlayerScore.mPlayerName = name;
            Globals.mInputManager.SetPlayerName( name );
        }

        #region Screen Impl

        public override void Load( ContentManager content )
        {
            mFont = content.Load<SpriteFont>( "SpriteFonts\\TitleFont" );

            mAButton = content.Load<Texture2D>( "HUD\\Buttons\\aButton" );
            mYButton = content.Load<Texture2D>( "HUD\\Buttons\\yButton" );

            Loaded = true;
            // Initialize runs only after loading, because the layout measures the font and both
            // button textures.
            Initialize();
        }

        public override void Update( GameTime gameTime )
        {
            mTimeElapsed += gameTime.ElapsedGameTime;
            mLastPlayerScore = Globals.mStorageManager.LastHighScore;

            if( mTimeElapsed < mDelayTime )
                return;

            if( mTimeElapsed < mGameOverTime )
            {
       mState = HighScoreState.GameOver;
            }
            else
            {
                mState = HighScoreState.Scores;
            }

            if ( mKeyboardResult != null && !mKeyboardResult.IsCompleted )
            {
                return;
            }

            if (mLastPlayerScore != null)
            {
                // The special-pod input opens the rename keyboard, prefilled with the current
                // name, only when the guide is not already showing.
                if (Globals.mInputManager.UseSpecialPod() && !Guide.IsVisible)
                {
                    mKeyboardResult = Guide.BeginShowKeyboardInput(
                        Globals.mInputManager.ActivePlayer.GetValueOrDefault(),
                        mChangeNameTitle,
                        mChangeNameDesc,
                        mLastPlayerScore.mPlayerName,
                        ChangedName, null );
                }
            }
            if (Globals.mInputManager.Select())
            {
                // The first Select during Game Over sets the elapsed time to the Game Over limit,
                // so later Updates stay in Scores.
                if (mState == HighScoreState.GameOver)
                {
                    mState = HighScoreState.Scores;
                    mTimeElapsed = mGameOverTime;
                }
                else
                {
                    // Scores are flushed to storage before every screen exits and the menu screen
                    // is added.
                    Globals.mStorageManager.Flush();
                    Globals.mAudioManager.PlaySound("MenuSelect");

                    foreach (Screen screen in ScreenManager.GetScreens( ) )
                    {
                        screen.ExitScreen( );
                    }

                    ScreenManager.AddScreen(ScreenState.Menu);
                }
            }
        }

        public override void Draw( SpriteBatch spriteBatch )
        {
            if ( mState == HighScoreState.Hidden )
            {
                return;
            }
            if ( mState == HighScoreState.GameOver )
            {
                DrawGameOver( spriteBatch );
                return;
            }
            spriteBatch.Begin( );

            // Offsets for the half-scale button icons: on lowers an icon by a quarter of its
            // height, and ml starts the text three quarters of a button width to the right, just
            // past the icon.
            Vector2 on = new Vector2( 0, mAButton.Height * 0.25f );
            Vector2 ml = new Vector2( mAButton.Width * 0.75f, 0 );
            Vector2 ml2 = mMainMenuLocation;
            if ( mLastPlayerScore == null )
            {
                ml2 = mMainMenuCentralLocation;
            }

            spriteBatch.DrawString( mFont, mHeaderText, mHeaderLocation, Color.White );
            spriteBatch.Draw( mAButton, ml2 + on, null, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0 );
            spriteBatch.DrawString( mFont, mFooterRightText, ml2 + ml, Color.White );
            if ( mLastPlayerScore != null )
            {
                spriteBatch.Draw( mYButton, mChangeNameLocation + on, null, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0 );
                spriteBatch.DrawString( mFont, mFooterLeftText, mChangeNameLocation + ml, Color.White );
            }
            // Stops at the first missing score, so with fewer than ten stored scores the remaining
            // rows stay empty.
            for ( int i = 0; i < mRowCount; i++ )
            {
                PlayerScore playerScore = Globals.mStorageManager.GetScore( Globals.mCurrentGameState, i );
                if ( playerScore == null )
                {
                    break;
                }

                Color textColor = Color.White;
                // Reference comparison: a row is yellow only when it is the same object as the
                // latest score.
                if ( playerScore == mLastPlayerScore )
                {
                    textColor = Color.Yellow;
                }

                spriteBatch.DrawString( mFont, playerScore.mPlayerName, Row( 0, i ), textColor, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0 );

                // Using the text width as the origin, with Y zeroed, makes each score end at the
                // right edge of the column, so scores are right-aligned at 0.8 scale.
                Vector2 ml3 = mFont.MeasureString( playerScore.mScore.ToString( ) );
                ml3.Y = 0;

                spriteBatch.DrawString( mFont, playerScore.mScore.ToString( ), Row( 1, i ), textColor, 0, ml3, 0.8f, SpriteEffects.None, 0 );
            }

            spriteBatch.End( );
        }

        private void DrawGameOver( SpriteBatch spriteBatch )
        {
            Vector2 size;
            // Centred on the whole screen rectangle rather than on the title-safe area used for
            // the table.
            size = new Vector2( mScreenRect.Width, mScreenRect.Height );

            Vector2 textSize = mFont.MeasureString( mGameOverText );
            Vector2 textLoc = ( size - textSize ) * 0.5f;

            spriteBatch.Begin( );
            spriteBatch.DrawString( mFont, mGameOverText, textLoc, Color.White );
            spriteBatch.End( );
        }
        #endregion
    }
}
