/*
 * Builds a boss ring from RingSection pieces spread evenly around a full circle. It forwards
 * update, AI, spawn and draw calls to each section, but only while the ring is alive. The ring
 * starts dead, so nothing runs until SpawnAt revives it. The outer-ring AI gives plasma charging
 * to one living section at a time in turn, while the inner-ring AI runs every section's AI each
 * frame. The ring marks itself dead once the outer-ring search finds no living section.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.GameModes;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Entities.BossSpaceStation
{
    public class StationRing
    {
        public List<RingSection> Sections
        {
            get { return mSections; }
        }

        public bool Alive
        {
            get { return mAlive; }
            set { mAlive = value; }
        }

        private List<RingSection> mSections = new List<RingSection>();

        private bool mAlive;
        /// <summary>
        /// Index of the single section the outer-ring AI is driving; it is always wrapped back into
        /// 0..Count-1.
        /// </summary>
        private int mCurrentSectionChargingPlasmas;

        /// <summary>
        /// Each section gets its angle in radians: startAngle steps by 360/numSections degrees and
        /// is multiplied by Pi/180 when the section is created, so 4 sections sit at 0, 90, 180 and
        /// 270 degrees, or 0, Pi/2, Pi and 3Pi/2.
        /// </summary>
        public StationRing(int numSections, Model model, Texture2D texture, Texture2D normal, Texture2D glow, LargeType type, int maxHp)
        {
            float angle = 360.0f / (float)numSections;
            float startAngle = 0.0f;

            //Convert degrees to radinas
            float convert = MathHelper.Pi / 180.0f;

            for (int i = 0; i < numSections; ++i)
            {
                mSections.Add(new RingSection(startAngle * convert, model, texture, normal, glow, type, maxHp));
                startAngle += angle;
            }

            mCurrentSectionChargingPlasmas = 0;
            mAlive = false;
        }

        public void EnableWeakPoints()
        {
            for (int i = 0; i < mSections.Count; i++)
            {
                mSections[i].EnableWeakPoint();
            }
        }

        public void Update(GameTime gameTime, List<Player> playerList)
        {
            if (mAlive)
            {
                for (int i = 0; i < mSections.Count; ++i)
                {
                    mSections[i].Update(gameTime, playerList);
                }
            }
        }

        /// <summary>
        /// Runs AI for one section so only one charges plasma at a time. While the current section
        /// is alive and still charging, it keeps the turn. Once it stops charging, the turn passes
        /// to the next living section, wrapping from the last index to 0; with 3 sections, index 2
        /// moves to 0.
        /// </summary>
        public void UpdateOuterRingAi(GameTime gameTime, List<Player> playerList)
        {
            if (Alive)
            {
                //If charging begin and complete
                if (mSections[mCurrentSectionChargingPlasmas].Alive )
                {
                    if (mSections[mCurrentSectionChargingPlasmas].EnergyCharging)
                    {
                        mSections[mCurrentSectionChargingPlasmas].UpdateAi(gameTime, playerList);
                    }
                    else
                    {
                        //Change section if section is completed
                        mCurrentSectionChargingPlasmas = mCurrentSectionChargingPlasmas + 1 >= mSections.Count ? 0 : mCurrentSectionChargingPlasmas + 1;

                        // This loop cannot spin forever: the section just left is alive, so
                        // wrapping around reaches it again at worst.
                        while (!mSections[mCurrentSectionChargingPlasmas].Alive)
                        {
                            mCurrentSectionChargingPlasmas = mCurrentSectionChargingPlasmas + 1 >= mSections.Count ? 0 : mCurrentSectionChargingPlasmas + 1;
                        }

                        mSections[mCurrentSectionChargingPlasmas].UpdateAi(gameTime, playerList);
                    }
                }
                else
                {
                    //Find the next section alive
                    int sectionsChecked = 0;
                    mCurrentSectionChargingPlasmas = mCurrentSectionChargingPlasmas + 1 >= mSections.Count ? 0 : mCurrentSectionChargingPlasmas + 1;
                    while (!mSections[mCurrentSectionChargingPlasmas].Alive && sectionsChecked < mSections.Count)
                    {
                        mCurrentSectionChargingPlasmas = mCurrentSectionChargingPlasmas + 1 >= mSections.Count ? 0 : mCurrentSectionChargingPlasmas + 1;
                        ++sectionsChecked;
                    }

                    //Check to see if any sections are alive
                    if (sectionsChecked < mSections.Count)
                        mSections[mCurrentSectionChargingPlasmas].UpdateAi(gameTime, playerList);
                    else
                        Alive = false;
                }
            }
        }

        public void UpdateInnerRingAi(GameTime gameTime, List<Player> playerList)
        {
            if (mAlive)
            {
                for (int i = 0; i < mSections.Count; ++i)
                {
                    mSections[i].UpdateAi(gameTime, playerList);
                }
            }
        }

        /// <summary>
        /// Revives the ring and restarts the charge rotation at section 0, then respawns each
        /// section at the same position.
        /// </summary>
        public void SpawnAt(Vector3 pos, int difficulty, List<Player> playerlist)
        {
            mAlive = true;
            mCurrentSectionChargingPlasmas = 0;
            for (int i = 0; i < mSections.Count; ++i)
            {
                mSections[i].SpawnAt(pos, difficulty, playerlist);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (mAlive)
            {
                for (int i = 0; i < mSections.Count; ++i)
                {
                    mSections[i].Draw(spriteBatch);
                }
            }
        }

        public void DrawTurret(SpriteBatch spriteBatch)
        {
            if (mAlive)
            {
                for (int i = 0; i < mSections.Count; ++i)
                {
                    mSections[i].DrawTurret(spriteBatch);
                }
            }
        }
    }
}
