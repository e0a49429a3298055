/*
 * Runs survival mode. Each Update adds the frame's time to a running clock, and a wave spawns
 * whenever the spawn interval has passed or no enemies remain. For each wave it picks a random
 * point offset from GetSpawnCentre that stays within a radius of the origin, and spawns several
 * ships of one random type there. Elapsed-time thresholds unlock stronger enemy classes in stages,
 * and each stage is announced once by an on-screen message. Past the last threshold, every wave
 * raises the difficulty instead. Reset restores the spawn timing, wave size and message flags.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using SpaceFighter4.GameModes;
using SpaceFighter4.Managers;

namespace SpaceFighter4.GameModes
{
    public class Survival : GameMode
    {
        #region Declarations

        //Spawning
        private float mSpawnInterval = 5000f;
        /// <summary>
        /// Reset overwrites these initial values with its own: a 3000 ms interval, a previous spawn
        /// time of -25000 ms and 3 enemies per wave.
        /// </summary>
        private float mPrevSpawnTime = -3000f;
        private int mNumberEnemies = 4;

        //Spawn Times
        private double mEnemyFighterEligible = 100000d;
        private double mEnemyHeavyEligible = 200000d;
        private double mEnemyCommanderEligible = 300000d;
        /// <summary>
        /// The thresholds are milliseconds of accumulated game time, so 100000 unlocks fighters 100
        /// seconds in. The difficulty threshold has no property and is read directly in Update.
        /// </summary>
        private double mEnemyDifficultyEligible = 400000d;

        public double EnemyFighterEligible
        {
            get { return mEnemyFighterEligible; }
        }

        public double EnemyHeavyEligible
        {
            get { return mEnemyHeavyEligible; }
        }

        public double EnemyCommanderEligible
        {
            get { return mEnemyCommanderEligible; }
        }

        //Message Management
        private bool mEnemyScoutMsg = true;
        /// <summary>
        /// Each flag lets its arrival banner show once. Update clears the flag when it shows the
        /// message, and Reset sets all of them back.
        /// </summary>
        private bool mEnemyFighterMsg = true;
        private bool mEnemyHeavyMsg = true;
        private bool mEnemyCommandMsg = true;
        private bool mDifficultyMsg = true;

        #endregion

        #region Constructor

        public Survival(int numberPlayers, string skyBoxModel, string skyboxTexture)
            : base(numberPlayers, skyBoxModel, skyboxTexture)
        {
            //start bg music
            Globals.mAudioManager.PlaySong("SpaceIdea2", true);
        }
        #endregion

        public override void Reset()
        {
            // The base reset runs first, and then this mode's own spawn state is restored on top
            // of it.
            base.Reset();

            //reset to initial values
            mSpawnInterval = 3000f;
            // With -25000 the first check is 0 - (-25000) = 25000, which exceeds 3000, so a wave
            // spawns on the first Update after a reset.
            mPrevSpawnTime = -25000f;
            mNumberEnemies = 3;

            mEnemyScoutMsg = true;
            mEnemyFighterMsg = true;
            mEnemyHeavyMsg = true;
            mEnemyCommandMsg = true;
            mDifficultyMsg = true;


        }

        #region Draw & Update
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }

        public override void Update(GameTime gameTime)
        {
            //update game time
            elapsedGameTime += gameTime.ElapsedGameTime;

            // All stage and spawn timing compares against this running total of frame deltas.
            double elapsedMilliseconds = elapsedGameTime.TotalMilliseconds;

            // check if eligible to release new set of enemies
            if (elapsedMilliseconds - mPrevSpawnTime > mSpawnInterval ||
               mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Count == 0)
            {
                //Reroll until the spawn point lies inside the play area
                int randX, randY, randZ;
                Vector3 randVector;
                Vector3 centre = GetSpawnCentre();
                do
                {
                    // Each axis gets 500 to 999 units with a random sign, so a wave never spawns
                    // closer than 500 units per axis to the player (or to the
                    // nearest point of the play area when the player is beyond it).
                    randX = (mRandom.Next(500, 1000) * ((mRandom.NextDouble() < .5) ? -1 : 1));
                    randY = (mRandom.Next(500, 1000) * ((mRandom.NextDouble() < .5) ? -1 : 1));
                    randZ = (mRandom.Next(500, 1000) * ((mRandom.NextDouble() < .5) ? -1 : 1));

                    // The loop repeats while the point's squared length exceeds 2.2e7, meaning it
                    // lies more than about 4690 units from the world origin. Comparing squared
                    // lengths avoids a square root.
                    randVector = centre + new Vector3(randX, randY, randZ);
                } while (2.2e+07f < randVector.LengthSquared());


                // The time is recorded here, so the next wave waits a full interval from this one.
                // An empty enemy list still triggers an earlier wave.
                mPrevSpawnTime = (float)elapsedMilliseconds;

                // The branches run from the highest threshold down, so only the latest stage
                // reached applies; at 250000 ms, for example, the heavy branch fires. Past 400000
                // ms every wave adds 2 to mDifficulty and leaves mEligibleEnemyType as the earlier
                // stages last set it.
                if (elapsedMilliseconds > mEnemyDifficultyEligible)
                {
                    if (mDifficultyMsg)
                    {
                        mMessageManager.SpawnNewMessageBasic(new Vector2(Globals.mScreenCenterPos.X, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Bottom - 50),
                            "Difficulty Increase", Color.White, "increaseDifficult", 5000,0);
                        mDifficultyMsg = false;
                    }
                    mDifficulty += 2;
                    mMasterPool.EnemyShipPoolManager.UpdateDifficulty(mDifficulty);
                }
                else if (elapsedMilliseconds > EnemyCommanderEligible)
                {
                    if (mEnemyCommandMsg)
                    {
                        mMessageManager.SpawnNewMessageBasic(new Vector2(Globals.mScreenCenterPos.X, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Bottom - 50),
                            "Enemy Commanders Arriving", Color.White, "enemyCommander", 5000,0);
                        mEnemyCommandMsg = false;
                    }

                    mEligibleEnemyType = (int)Managers.EnemyClass.Commander + 1;
                }
                else if (elapsedMilliseconds > EnemyHeavyEligible)
                {
                    if (mEnemyHeavyMsg)
                    {
                        mMessageManager.SpawnNewMessageBasic(new Vector2(Globals.mScreenCenterPos.X, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Bottom - 50),
                            "Enemy Bombers Arriving", Color.White, "enemyHeavy", 5000,0);
                        mEnemyHeavyMsg = false;
                    }
                    mEligibleEnemyType = (int)Managers.EnemyClass.Heavy + 1;
                }
                else if (elapsedMilliseconds > EnemyFighterEligible)
                {
                    if (mEnemyFighterMsg)
                    {
                        mMessageManager.SpawnNewMessageBasic(new Vector2(Globals.mScreenCenterPos.X, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Bottom - 50),
                            "Enemy Interceptors Arriving", Color.White, "enemyFighter", 5000,0);
                        mEnemyFighterMsg = false;
                    }
                    mEligibleEnemyType = (int)Managers.EnemyClass.Fighter + 1;
                }
                else if (mEnemyScoutMsg)
                {
                    // Before 100000 ms this branch only shows the scout banner once.
                    // mEligibleEnemyType keeps whatever value it already had.
                    mMessageManager.SpawnNewMessageBasic(new Vector2(Globals.mScreenCenterPos.X, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Bottom - 50),
                            "Enemy Scouts Arriving", Color.White, "enemyScout", 5000,0);
                    mEnemyScoutMsg = false;
                }

                //generate random enemy type and spawn them; mEligibleEnemyType counts the classes
                //from Scout up that may come, since the upper bound of Next is exclusive
                Managers.EnemyClass mEnemyType = (Managers.EnemyClass)mRandom.Next(mEligibleEnemyType);

                // Every ship in the wave gets the same spawn point and the same enemy type.
                mMasterPool.SpawnEnemies(mNumberEnemies, randVector, mEnemyType);
            }
            // The base update runs every frame, whether or not a wave spawned.
            base.Update(gameTime);

        }

        #endregion
    }
}
