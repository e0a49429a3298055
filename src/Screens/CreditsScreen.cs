/*
 * Plays a credits sequence over a background image in three phases, then leaves the screen. First
 * it fades title and name pairs in and out one at a time at the centre of mTitleSafe. Next it
 * scrolls a "Team" heading and a list of names with their job lines upward. Last it fades in a
 * closing text block with two logos below it. The constructor fills parallel string lists, and
 * Load fetches textures and fonts before the Init methods measure those strings into positions.
 * Update advances mIndex, mLerp and the scroll offset, and Draw reads them to choose the phase and
 * the alpha; Cancel can exit at any time while this screen is on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace SpaceFighter4.Screens
{
    class CreditsScreen : Screen 
    {
        /// <summary>
        /// Seconds a fully visible title pair stays before it fades out; the closing block holds
        /// for twice this.
        /// </summary>
        private const float INTERVAL = 2.0f;
        private const int PADDING = 50;
        /// <summary>
        /// Pixels per second the team list scrolls up, also reused as the pixel gap between team
        /// entries, between the name column and the centre, and as extra margin off-screen.
        /// </summary>
        private const float SCROLL_SPEED = 50.0f;

        private Texture2D mBackground;
        private Texture2D mUteLogo;
        private Texture2D mVELVERENLogo;

        private SpriteFont mCreditsFont;
        private SpriteFont mCreditsTitleFont;
        private SpriteFont mTinyFont;

        private String mProjectLeadTitle;
        private String mProjectLeadNames;
        private String mLeadArtTitle;
        private String mLeadArtName;
        private String mLeadTechTitle;
        private String mLeadTechName;
        private String mTechProducerTitle;
        private String mTechProducerName;
        private String mArtProducerTitle;
        private String mArtProducerName;
        private String mGameDesignTitle;
        private String mGameDesignNames;
        private String mMusicTitle;
        private String mMusicName;

        private String mTeamMember1;
        private String mTeamMember2;
        private String mTeamMember3;
        private String mTeamMember4;
        private String mTeamMember5;
        private String mTeamMember6;
        private String mTeamMember7;
        private String mTeamMember8;
        private String mTeamMember9;
        private String mTeamMember10;
        private String mTeamMember11;
        private String mJob1;
        private String mJob2;
        private String mJob3;
        private String mJob4;
        private String mJob5;
        private String mJob6;
        private String mJob7;
        private String mJob8;
        private String mJob9;
        private String mJob10;
        private String mJob11;

        private String mUteString;

        private Vector2 mProjectLeadTitlePos;
        private Vector2 mProjectLeadNamesPos;
        private Vector2 mLeadArtTitlePos;
        private Vector2 mLeadArtNamePos;
        private Vector2 mLeadTechTitlePos;
        private Vector2 mLeadTechNamePos;
        private Vector2 mTechProducerTitlePos;
        private Vector2 mTechProducerNamePos;
        private Vector2 mArtProducerTitlePos;
        private Vector2 mArtProducerNamePos;
        private Vector2 mGameDesignTitlePos;
        private Vector2 mGameDesignNamesPos;
        private Vector2 mMusicTitlePos;
        private Vector2 mMusicNamePos;
        private Vector2 mUtePos;
        private Vector2 mUteLogoPos;
        private Vector2 mVELVERENLogoPos;

        /// <summary>
        /// Parallel lists: index i of mTitleList pairs with index i of mNameList, and the team
        /// names pair with mJobList the same way, so entries must always be added in step.
        /// </summary>
        private List<String> mTitleList;
        private List<String> mNameList;
        private List<String> mTeamNameList;
        private List<String> mJobList;

        /// <summary>
        /// Top-left draw positions for the lists above, by the same index, filled in by
        /// InitFadInTitles and InitScrollingTitles.
        /// </summary>
        private List<Vector2> mTitlePosList;
        private List<Vector2> mNamePosList;
        private List<Vector2> mTeamNamePosList;
        private List<Vector2> mJobPosList;

        /// <summary>
        /// Offset added to every scrolling element; only Y changes, falling by SCROLL_SPEED per
        /// second.
        /// </summary>
        private Vector2 mCreditScrollPos;
        private Vector2 mScreenCenter;
        private Vector2 mTeamTitlePos;
        /// <summary>
        /// Drop-shadow displacement: every string is first drawn in black at its position plus
        /// (1.5, 1.5), then drawn in white on top.
        /// </summary>
        private Vector2 mOffset;

        /// <summary>
        /// Which fade-in pair is showing; once it reaches mTitleList.Count, Update and Draw switch
        /// to the scrolling phase.
        /// </summary>
        private int mIndex;
        /// <summary>
        /// True while mLerp is falling, that is while the current item fades out.
        /// </summary>
        private bool mIncrement;
        private bool mDrawUte;
        /// <summary>
        /// Fade amount from 0 (invisible) to 1 (opaque), shared by the fade-in titles and the
        /// closing block.
        /// </summary>
        private float mLerp;
        /// <summary>
        /// Game time of the last frame on which mLerp was still below 1, so mCreditsTime -
        /// mLastUpdate measures how long it has been held at 1.
        /// </summary>
        private float mLastUpdate;
        private float mCreditsTime;
        /// <summary>
        /// Scroll Y at or below which the bottom of the last job block has passed above the top of
        /// the screen.
        /// </summary>
        private float mScrollCutoff;

        /// <summary>
        /// Add order sets display order; seven title/name pairs and eleven team entries are queued
        /// here.
        /// </summary>
        public CreditsScreen(SpaceFighter4.Managers.ScreenManager screenManager) : 
            base(screenManager)
        {
            mTitleList = new List<String>();
            mNameList = new List<String>();
            mTeamNameList = new List<String>();
            mJobList = new List<String>();

            mOffset = new Vector2(1.5f);

            mProjectLeadTitle = "Project Leads";
            // DrawString starts every line of a multi-line string at the same X, while
            // MeasureString gives the widest line, so leading spaces shift the later lines to sit
            // under the first.
            mProjectLeadNames = "Alex Morgan\n" +
                                "Sam Carter\n" +
                                "          Jo Reed";
            mTitleList.Add(mProjectLeadTitle);
            mNameList.Add(mProjectLeadNames);
            mLeadArtTitle = "Creative Director";
            mLeadArtName = "Sam Carter";
            mTitleList.Add(mLeadArtTitle);
            mNameList.Add(mLeadArtName);

            mLeadTechTitle = "Technical Director";
            mLeadTechName = "Alex Morgan";
            mTitleList.Add(mLeadTechTitle);
            mNameList.Add(mLeadTechName);

            mTechProducerTitle = "Executive Technical Producer";
            mTechProducerName = "Dana Whitfield, Ph.D.";
            mArtProducerTitle = "Executive Creative Producer";
            mArtProducerName = "Lee Hartman, M.A.";
            mTitleList.Add(mTechProducerTitle);
            mNameList.Add(mTechProducerName);
            mTitleList.Add(mArtProducerTitle);
            mNameList.Add(mArtProducerName);

            mGameDesignTitle = "Game Design";
            mGameDesignNames = "Sam Carter\n" +
                               "         Jo Reed\n" +
                               "        Kim Porter\n" +
                               "      R.T. Holloway\n" +
                               "      Nia Farrow";
            mTitleList.Add(mGameDesignTitle);
            mNameList.Add(mGameDesignNames);

            mMusicTitle = "Music By";
            mMusicName = "Tess Marlowe";
            mTitleList.Add(mMusicTitle);
            mNameList.Add(mMusicName);

            mTeamMember1 = "Owen Thatcher";
            mJob1        = "Combat Mechanics\n" +
                           "Heads Up Display\n" +
                           "Help System";
            mTeamNameList.Add(mTeamMember1);
            mJobList.Add(mJob1);
            mTeamMember2 = "Alex Morgan";
            mJob2        = "Visual Effects\n" +
                           "AI Engine\n" +
                           "Heads Up Display";
            mTeamNameList.Add(mTeamMember2);
            mJobList.Add(mJob2);
            mTeamMember3 = "R.T. Holloway";
            mJob3        = "Audio System\n" +
                           "Sound Effects";
            mTeamNameList.Add(mTeamMember3);
            mJobList.Add(mJob3);
            mTeamMember4 = "Jo Reed";
            mJob4        = "Collision System\n" +
                           "Physics Engine\n" +
                           "Space Station AI";
            mTeamNameList.Add(mTeamMember4);
            mJobList.Add(mJob4);
            mTeamMember5 = "Sam Carter";
            mJob5        = "3D Game Assets\n" +
                           "UV Maps\n" +
                           "Concept Art";
            mTeamNameList.Add(mTeamMember5);
            mJobList.Add(mJob5);
            mTeamMember6 = "Eli Navarro";
            mJob6        = "3D Game Assets\n" +
                           "Concept Art";
            mTeamNameList.Add(mTeamMember6);
            mJobList.Add(mJob6);
            mTeamMember7 = "Max Corbin";
            mJob7        = "User Interface\n" +
                           "Save/Load System\n" +
                           "Capital Ship AI";
            mTeamNameList.Add(mTeamMember7);
            mJobList.Add(mJob7);
            mTeamMember8 = "Ray Dunmore";
            mJob8        = "Technical Artist\n" +
                           "3D Game Assets\n" +
                           "UI Art";
            mTeamNameList.Add(mTeamMember8);
            mJobList.Add(mJob8);
            mTeamMember9 = "Kim Porter";
            mJob9        = "Gameplay Mechanics\n" +
                           "Physics Engine\n" +
                           "AI Weapon System";
            mTeamNameList.Add(mTeamMember9);
            mJobList.Add(mJob9);
            mTeamMember10 = "Ian Pryce";
            mJob10        = "AI Weapon System\n" +
                            "Menu System\n" +
                            "Heads Up Display";
            mTeamNameList.Add(mTeamMember10);
            mJobList.Add(mJob10);
            mTeamMember11 = "Cole Ashby";
            mJob11        = "Ship Texture Maps\n" +
                            "Ship Normal Maps";
            mTeamNameList.Add(mTeamMember11);
            mJobList.Add(mJob11);


            // Text for the closing block; its leading spaces line up the lines in the same way.
            mUteString = "       This game was initially created in partial fulfillment for graduation\n" +
                         "     from the Game Development Program at the Example University.\n" +
                         "                                                     http://www.gameprogram.example";
        }

        public override void Load(ContentManager Content)
        {
            mBackground = Content.Load<Texture2D>(@"Screens\TitleBackground");
            mUteLogo = Content.Load<Texture2D>(@"Screens\UteLogo");
            mVELVERENLogo = Content.Load<Texture2D>(@"Screens\VELVERENIconRounded");
            mCreditsFont = Content.Load<SpriteFont>(@"SpriteFonts\CreditsFont");
            mCreditsTitleFont = Content.Load<SpriteFont>(@"SpriteFonts\CreditsTitleFont");
            mTinyFont = Content.Load<SpriteFont>(@"SpriteFonts\TinyOptionsFont");

            // With mTeamTitlePos.Y equal to -(heading height) - SCROLL_SPEED, this start offset
            // puts the "Team" heading's top exactly at the back-buffer height, so the list enters
            // from just below the screen.
            mCreditScrollPos = new Vector2(0, Globals.mGraphicsDeviceManager.PreferredBackBufferHeight + 
                                           mCreditsTitleFont.MeasureString("Team").Y  + SCROLL_SPEED);
            mCreditsTime = 0.0f;

            // InitFadInTitles measures strings with the fonts and reads the logo width, so both
            // Init calls must follow the loads above.
            mLoaded = true;
            InitFadInTitles();
            // Must come after InitFadInTitles, which sets mScreenCenter used here.
            InitScrollingTitles();
        }

        public override void Update(GameTime gameTime)
        {
            // Input is checked first, so a cancel still exits on a frame where the sequence itself
            // would not.
            HandleInput(gameTime, Globals.mInputManager);

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            mCreditsTime += elapsed;

            // Fade-in phase: mLerp moves by elapsed seconds, so a fade in or out takes 1 s.
            if (mIndex < mTitleList.Count)
            {
                mLerp += (mIncrement) ? -elapsed : elapsed;

                // Because mLastUpdate is refreshed on every frame where mLerp is below 1, the
                // INTERVAL check counts only time spent fully visible: 1 s in, just over 2 s held,
                // 1 s out, about 4 s per pair, about 28 s for seven.
                if (mLerp >= 1.0f)
                {
                    mLerp = 1.0f;

                    if (mCreditsTime - mLastUpdate > INTERVAL)
                    {
                        mLastUpdate = mCreditsTime;
                        mIncrement = true;
                    }
                }
                else // if mLerp is < 1.0f
                {
                    mLastUpdate = mCreditsTime;
                }

                // Fully faded out: move to the next pair and fade it in from 0; on the seventh
                // pair mIndex reaches the count and scrolling starts.
                if (mLerp <= 0.0f)
                {
                    mLerp = 0.0f;
                    mIncrement = false;
                    mIndex++;
                }
            }
            else // all titles have been shown, begin scrolling titles
            {
                // Scrolling keeps going even after the cutoff, but by then the list is off-screen.
                mCreditScrollPos.Y -= SCROLL_SPEED * (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Cutoff test: the last job's bottom is at lastY + height + scrollY, which is at
                // most 0 once scrollY is at or below mScrollCutoff.
                if (mCreditScrollPos.Y <= mScrollCutoff)
                {
                    mDrawUte = true;

                    // mLerp is 0 and mIncrement false after the last pair, so the closing block
                    // fades in from invisible.
                    mLerp += (mIncrement) ? -elapsed : elapsed;

                    if (mLerp >= 1.0f)
                    {
                        mLerp = 1.0f;

                        // The closing block holds for 2 * INTERVAL, 4 s, before it fades out.
                        if (mCreditsTime - mLastUpdate > 2 * INTERVAL)
                        {
                            mLastUpdate = mCreditsTime;
                            mIncrement = true;
                        }
                    }
                    else // if mLerp is < 1.0f
                    {
                        mLastUpdate = mCreditsTime;
                    }

                    // After the closing fade-out the phase state is set back to its starting
                    // values before ExitScreen.
                    if (mLerp <= 0.0f)
                    {
                        mIndex = 0;
                        mLerp = 0.0f;
                        mCreditsTime = 0.0f;
                        mLastUpdate = 0.0f;
                        mIncrement = false;
                        mDrawUte = false;
                        ExitScreen();
                    }
                }
            }

        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(mBackground, mScreenRect, Color.White);
            // Same test as Update, so Draw shows the fade-in pair until mIndex passes the last
            // index and only then the scrolling list.
            if (mIndex < mTitleList.Count)
            {
                // Color.Lerp from Transparent toward the colour by mLerp makes the text invisible
                // at 0 and opaque at 1; the shadow goes first so the white copy covers it.
                spriteBatch.DrawString(mCreditsTitleFont, mTitleList[mIndex], mTitlePosList[mIndex] + mOffset, Color.Lerp(Color.Transparent, Color.Black, mLerp));
                spriteBatch.DrawString(mCreditsFont, mNameList[mIndex], mNamePosList[mIndex] + mOffset, Color.Lerp(Color.Transparent, Color.Black, mLerp));

                spriteBatch.DrawString(mCreditsTitleFont, mTitleList[mIndex], mTitlePosList[mIndex], Color.Lerp(Color.Transparent, Color.White, mLerp)); 
                spriteBatch.DrawString(mCreditsFont, mNameList[mIndex], mNamePosList[mIndex], Color.Lerp(Color.Transparent, Color.White, mLerp));
            }

            else // We are drawing the credits
            {
                // The heading and every team entry use mCreditScrollPos, so they move together.
                spriteBatch.DrawString(mCreditsTitleFont, "Team", mTeamTitlePos + mCreditScrollPos + mOffset,
                                       Color.Black);
                spriteBatch.DrawString(mCreditsTitleFont, "Team", mTeamTitlePos + mCreditScrollPos,
                                       Color.White);

                // Each entry draws its name right-aligned to the left of centre and its job lines
                // starting at the centre.
                for (int i = 0; i < mTeamNameList.Count; i++)
                {
                    spriteBatch.DrawString(mCreditsFont, mTeamNameList[i], mTeamNamePosList[i] + mCreditScrollPos + mOffset, Color.Black);
                    spriteBatch.DrawString(mCreditsFont, mJobList[i], mJobPosList[i] + mCreditScrollPos + mOffset, Color.Black);

                    spriteBatch.DrawString(mCreditsFont, mTeamNameList[i], mTeamNamePosList[i] + mCreditScrollPos, Color.White);
                    spriteBatch.DrawString(mCreditsFont, mJobList[i], mJobPosList[i] + mCreditScrollPos, Color.White);
                }

            }

            // Set only once the team list has scrolled past the cutoff, and cleared on exit.
            if (mDrawUte)
            {
                spriteBatch.DrawString(mTinyFont, mUteString, mUtePos + mOffset, Color.Lerp(Color.Transparent, Color.Black, mLerp));
                spriteBatch.DrawString(mTinyFont, mUteString, mUtePos, Color.Lerp(Color.Transparent, Color.White, mLerp));

                // The two logos sit side by side under the text block, one ending and one starting
                // at the centre X.
                spriteBatch.Draw(mUteLogo, mUteLogoPos, Color.Lerp(Color.Transparent, Color.White, mLerp));
                spriteBatch.Draw(mVELVERENLogo, mVELVERENLogoPos, Color.Lerp(Color.Transparent, Color.White, mLerp));
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Centres each name block on the screen centre, then raises its title by half the name
        /// height plus half the title height, so the title's bottom meets the names' top. Example:
        /// centre Y 360, names 60 high, title 40 high gives names from 330 and title from 290 to
        /// 330.
        /// </summary>
        private void InitFadInTitles()
        {
            mScreenCenter = new Vector2(mTitleSafe.Center.X, mTitleSafe.Center.Y);

            mUtePos = mScreenCenter - mTinyFont.MeasureString(mUteString) / 2;
            // The first logo's right edge is at centre X and both logos' tops sit at the text
            // block's bottom edge, centre Y plus half the text height.
            mUteLogoPos = mScreenCenter + new Vector2(-mUteLogo.Width, mTinyFont.MeasureString(mUteString).Y / 2);
            mVELVERENLogoPos = mScreenCenter + new Vector2(0, mTinyFont.MeasureString(mUteString).Y / 2);
            mTitlePosList = new List<Vector2>();
            mNamePosList = new List<Vector2>();

            mProjectLeadTitlePos = mScreenCenter - mCreditsTitleFont.MeasureString(mProjectLeadTitle) / 2;
            mProjectLeadNamesPos = mScreenCenter - mCreditsFont.MeasureString(mProjectLeadNames) / 2;
            mProjectLeadTitlePos.Y -= (mCreditsFont.MeasureString(mProjectLeadNames).Y / 2 + mCreditsTitleFont.MeasureString(mProjectLeadTitle).Y / 2);
            mTitlePosList.Add(mProjectLeadTitlePos);
            mNamePosList.Add(mProjectLeadNamesPos);

            mLeadArtTitlePos = mScreenCenter - mCreditsTitleFont.MeasureString(mLeadArtTitle) / 2;
            mLeadArtNamePos = mScreenCenter - mCreditsFont.MeasureString(mLeadArtName) / 2;
            mLeadArtTitlePos.Y -= (mCreditsFont.MeasureString(mLeadArtName).Y / 2 + mCreditsTitleFont.MeasureString(mLeadArtTitle).Y / 2);
            mTitlePosList.Add(mLeadArtTitlePos);
            mNamePosList.Add(mLeadArtNamePos);


            mLeadTechTitlePos = mScreenCenter - mCreditsTitleFont.MeasureString(mLeadTechTitle) / 2;
            mLeadTechNamePos = mScreenCenter - mCreditsFont.MeasureString(mLeadTechName) / 2; 
            mLeadTechTitlePos.Y -= (mCreditsFont.MeasureString(mLeadTechName).Y / 2 + mCreditsTitleFont.MeasureString(mLeadTechTitle).Y / 2);
            mTitlePosList.Add(mLeadTechTitlePos);
            mNamePosList.Add(mLeadTechNamePos);


            mTechProducerTitlePos = mScreenCenter - mCreditsTitleFont.MeasureString(mTechProducerTitle) / 2;
            mTechProducerNamePos = mScreenCenter - mCreditsFont.MeasureString(mTechProducerName) / 2;
            mTechProducerTitlePos.Y -= (mCreditsFont.MeasureString(mTechProducerName).Y / 2 + mCreditsTitleFont.MeasureString(mTechProducerTitle).Y / 2);
            mTitlePosList.Add(mTechProducerTitlePos);
            mNamePosList.Add(mTechProducerNamePos);


            mArtProducerTitlePos = mScreenCenter - mCreditsTitleFont.MeasureString(mArtProducerTitle) / 2;
            mArtProducerNamePos = mScreenCenter - mCreditsFont.MeasureString(mArtProducerName) / 2;
            mArtProducerTitlePos.Y -= (mCreditsFont.MeasureString(mArtProducerName).Y / 2 + mCreditsTitleFont.MeasureString(mArtProducerTitle).Y / 2);
            mTitlePosList.Add(mArtProducerTitlePos);
            mNamePosList.Add(mArtProducerNamePos);


            mGameDesignTitlePos = mScreenCenter - mCreditsTitleFont.MeasureString(mGameDesignTitle) / 2;
            mGameDesignNamesPos = mScreenCenter - mCreditsFont.MeasureString(mGameDesignNames) / 2;
            mGameDesignTitlePos.Y -= (mCreditsFont.MeasureString(mGameDesignNames).Y / 2 + mCreditsTitleFont.MeasureString(mGameDesignTitle).Y / 2);
            mTitlePosList.Add(mGameDesignTitlePos);
            mNamePosList.Add(mGameDesignNamesPos);


            mMusicTitlePos = mScreenCenter - mCreditsTitleFont.MeasureString(mMusicTitle) / 2;
            mMusicNamePos = mScreenCenter - mCreditsFont.MeasureString(mMusicName) / 2;
            mMusicTitlePos.Y -= (mCreditsFont.MeasureString(mMusicName).Y / 2 + mCreditsTitleFont.MeasureString(mMusicTitle).Y / 2);
            mTitlePosList.Add(mMusicTitlePos);
            mNamePosList.Add(mMusicNamePos);

            
        }

        /// <summary>
        /// Offsets here are relative to mCreditScrollPos and are stacked downward from Y 0 for the
        /// first entry.
        /// </summary>
        private void InitScrollingTitles()
        {
            mTeamNamePosList = new List<Vector2>();
            mJobPosList = new List<Vector2>();

            // The heading is centred horizontally and placed one heading height plus SCROLL_SPEED
            // above the first entry.
            mTeamTitlePos = new Vector2(mScreenCenter.X - mCreditsTitleFont.MeasureString("Team").X / 2, 
                                        -mCreditsTitleFont.MeasureString("Team").Y - SCROLL_SPEED);

            // Names end SCROLL_SPEED pixels left of centre; their Y is set in the loop below.
            // There must be one Add per team member, since the loop and Draw index this list by
            // mTeamNameList.Count.
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember1).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember2).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember3).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember4).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember5).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember6).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember7).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember8).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember9).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember10).X - SCROLL_SPEED, 0));
            mTeamNamePosList.Add(new Vector2(mScreenCenter.X - mCreditsFont.MeasureString(mTeamMember11).X - SCROLL_SPEED, 0));


            // The first job starts at relative Y 0, which is also the first name's Y.
            mJobPosList.Add(new Vector2(mScreenCenter.X, 0));
            for (int i = 1; i < mTeamNameList.Count; i++)
            {

                // Each job block starts below the previous block's height plus SCROLL_SPEED.
                // Example: a three-line previous block 90 high at Y 0 puts the next one at 140.
                mJobPosList.Add(new Vector2(mScreenCenter.X, mJobPosList[i - 1].Y + mCreditsFont.MeasureString(mJobList[i - 1]).Y + SCROLL_SPEED));

                // Vector2 is a struct and the list indexer returns a copy, so the name position is
                // copied, its Y set to match its job's first line, and the copy stored back.
                Vector2 temp = mTeamNamePosList[i];
                temp.Y = mJobPosList[i].Y;
                mTeamNamePosList[i] = temp;

            }
            // Negative of the last job block's bottom offset; see the cutoff test in Update.
            mScrollCutoff = -(mJobPosList[mJobPosList.Count - 1].Y + mCreditsFont.MeasureString(mJobList[mJobPosList.Count - 1]).Y);
            
        }

        private void HandleInput(GameTime gameTime, Managers.InputManager input)
        {
            // Input is ignored while another screen is on top of this one.
            if (!IsTopScreen)
            {
                return;
            }
            // buttonPressed is cleared every frame and set while Cancel is reported, whether or
            // not the exit goes ahead.
            input.buttonPressed = false;
            if (input.Cancel())
            {
                input.buttonPressed = true;
                // The cancel sound and exit happen only when input.AllowUpdate returns true for
                // this game time.
                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuCancel");
                    ExitScreen();
                }
            }
        }

    }
}
