/*
 * Runs the arcade game mode as a per-frame state machine over rounds and phases. It decides when
 * enemy squads, capital ships and a space station spawn, and when play moves on. Update adds
 * elapsed time to the static phase and round timers and calls the current round's handler, which
 * picks a phase handler. It then compares round and phase with last frame's values to fire the
 * transition methods, and only after that runs the base update. In rounds 1 to 3, phase 1 spawns
 * timed squads until a time limit, phase 2 adds capital-ship launches up to a quota, and phase 3
 * lasts until the capital ship dies; round 4 lasts until the station dies, then a soft reset
 * restarts at round 1 with higher difficulty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Screens;

namespace SpaceFighter4.GameModes
{
    public class Arcade : GameMode
    {
        /// <summary>
        /// Squad spawn period, matched against the seconds component of the phase timer. With 30, a
        /// wave is due when that component is 0 or 30.
        /// </summary>
        public const int INTERVAL = 30;
        /// <summary>
        /// The start time the game mode.
        /// </summary>
        public static TimeSpan START_TIME = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Round and phase are static, so all instances share them; Initialize, Reset and SoftReset
        /// each put them back to Round1/Phase1.
        /// </summary>
        public static ArcadeRound mRound = ArcadeRound.Round1;
        public static ArcadePhase mPhase = ArcadePhase.Phase1;

        /// <summary>
        /// The phase timer starts at START_TIME (20 s) rather than zero. With the 30-second
        /// interval, the first wave therefore comes 10 s into a round, after a warning from 25 s.
        /// </summary>
        public static TimeSpan mPhaseTimer = START_TIME;
        /// <summary>
        /// The round timer is zeroed on each round change; no shown method reads it.
        /// </summary>
        public static TimeSpan mRoundTimer = TimeSpan.Zero;

        /// <summary>
        /// Phase 1 of round 1 ends once the phase timer passes 2:20. Because the timer starts at 20
        /// s, the phase lasts about 120 s of play; rounds 2 and 3 give 150 s and 180 s.
        /// </summary>
        static public TimeSpan mR1P1TimeLimit = new TimeSpan(0, 2, 20);
        /// <summary>
        /// Quota of enemies launched from the capital ship in round 1 phase 2. With batches of 3
        /// this means 4 launches; rounds 2 and 3 get 5 and 6 launches from 15 and 18.
        /// </summary>
        static public int mR1P2MaxSpawns = 12;
        /// <summary>
        /// Counts ships launched in this phase, in steps of mNumberEnemiesFromCap, and is zeroed
        /// when phase 3 begins.
        /// </summary>
        public int mR1P2SpawnCount = 0;

        static public TimeSpan mR2P1TimeLimit = new TimeSpan(0, 2, 50);
        static public int mR2P2MaxSpawns = 15;
        public int mR2P2SpawnCount = 0;

        static public TimeSpan mR3P1TimeLimit = new TimeSpan(0, 3, 20);
        static public int mR3P2MaxSpawns = 18;
        public int mR3P2SpawnCount = 0;

        public bool mSpawnIntervalChanged = true;
        int mSpawnInterval = INTERVAL;
        /// <summary>
        /// Capital-ship launch period in phase 2. With 20, launches fall when the timer's seconds
        /// component is 0, 20 or 40.
        /// </summary>
        int mP2SpawnInterval = 20;
        /// <summary>
        /// Ships per squad in SpawnEligibleShip.
        /// </summary>
        int mNumberEnemies = 5;
        /// <summary>
        /// Ships per capital-ship batch. In round 4 it is multiplied by mDifficulty for each
        /// station launch, so difficulty 2 gives 6.
        /// </summary>
        int mNumberEnemiesFromCap = 3;


        /// <summary>
        /// Round and phase as of the end of the previous Update; a mismatch with mRound/mPhase is
        /// what triggers the transition methods.
        /// </summary>
        public ArcadeRound mLastRound;
        public ArcadePhase mLastPhase;
        /// <summary>
        /// Phase-timer readings at the last capital-ship and squad spawns. A matching seconds value
        /// lasts many frames, so spawns require a gap from these readings and each window fires
        /// only once.
        /// </summary>
        public TimeSpan mLastCapSpawnTime = TimeSpan.Zero;
        public TimeSpan mLastSpawnTime = TimeSpan.Zero;

        /// <summary>
        /// Active-enemy ceilings: phase 2 squads stop at 15 active, and phase 3 launches from the
        /// capital ship happen only while fewer than 6 are active.
        /// </summary>
        private int mP2MaxEnemies = 15;
        private int mP3MaxEnemies = 6;

        /// <summary>
        /// Round4 runs the space station stage; Tutorial has no handler in Update.
        /// </summary>
        public enum ArcadeRound { Round1, Round2, Round3, Round4, Tutorial };
        /// <summary>
        /// SpaceStation is the phase set for round 4; Round4Update does not branch on phase.
        /// </summary>
        public enum ArcadePhase { Phase1, Phase2, Phase3, SpaceStation };

        /// <summary>
        /// Per-round active-enemy ceilings for phase 1 squad spawning.
        /// </summary>
        public int mR1P1MaxEnemies = 15;
        public int mR2P1MaxEnemies = 15;
        public int mR3P1MaxEnemies = 15;

        
        /// <summary>
        /// Builds the mode and immediately starts round 1 through Initialize.
        /// </summary>
        public Arcade(int numberPlayers, string skyBoxModel, string skyboxTexture)
            : base(numberPlayers, skyBoxModel, skyboxTexture) {

            Initialize();
        }

        /// <summary>
        /// First-time setup: creates the capital ship, starts the looping music, sets round, phase
        /// and timers, clears messages, and queues the round title followed later by the ready
        /// prompt.
        /// </summary>
        private void Initialize()
        {
            MasterPoolManager.mSelf.CreateCapitalShip();
            Globals.mAudioManager.PlaySong("Burning Ambition", true);
            mRound = ArcadeRound.Round1;
            mPhase = ArcadePhase.Phase1;
            mPhaseTimer = START_TIME;
            mRoundTimer = TimeSpan.Zero;
            mMessageManager.Reset();

            // Both messages share a duration; the larger delay of the second makes READY? appear
            // after ROUND 1.
            mMessageManager.SpawnNewMessageTitle(Globals.mScreenCenterPos, "ROUND 1", Color.Red,
                                                  "round", 2000, 500);
            mMessageManager.SpawnNewMessageTitle(Globals.mScreenCenterPos, "READY?", Color.Red,
                                                "ready", 2000, 2750);
        }

        private void ClearAllShips() {
        }

        /// <summary>
        /// Full restart to round 1 on top of the base reset. Unlike Initialize it creates no
        /// capital ship and shows no titles, and unlike SoftReset it leaves difficulty and the
        /// looped flag untouched.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            mRound = ArcadeRound.Round1;
            mPhase = ArcadePhase.Phase1;

            // Setting the last values equal to the current ones keeps the next Update from firing
            // phase or round transitions.
            mLastRound = ArcadeRound.Round1;
            mLastPhase = ArcadePhase.Phase1;

            mPhaseTimer = START_TIME;
            mRoundTimer = TimeSpan.Zero;
            mLastCapSpawnTime = TimeSpan.Zero;
            mLastSpawnTime = TimeSpan.Zero;
            mR1P2SpawnCount = 0;
            mR2P2SpawnCount = 0;
            mR3P2SpawnCount = 0;
        }

        /// <summary>
        /// Restarts at round 1 after the station falls while keeping the game running. Timers and
        /// counters are reset as in Reset, the new difficulty is pushed into the enemy pool and the
        /// first capital ship, and the loop flag is set.
        /// </summary>
        public void SoftReset(int difficulty) {

            mRound = ArcadeRound.Round1;
            mPhase = ArcadePhase.Phase1;

            // Matching last values suppress transitions in this frame's Update, so
            // GenericRoundTransition does not run; the timers are set here instead.
            mLastRound = ArcadeRound.Round1;
            mLastPhase = ArcadePhase.Phase1;

            mPhaseTimer = START_TIME;
            mRoundTimer = TimeSpan.Zero;
            mLastCapSpawnTime = TimeSpan.Zero;
            mLastSpawnTime = TimeSpan.Zero;
            mR1P2SpawnCount = 0;
            mR2P2SpawnCount = 0;
            mR3P2SpawnCount = 0;
            mMessageManager.Reset();
            mMasterPool.EnemyShipPoolManager.UpdateDifficulty(difficulty);
            mMasterPool.ResetCapShipOne(difficulty);
            mGameOver = false;
            // Once this is set, later round changes reset capital ships two and three for the
            // current difficulty and no longer widen mEligibleEnemyType.
            Globals.mArcadeLooped = true;

        }


        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
        

        public override void Update(GameTime gameTime)
        {

            elapsedGameTime += gameTime.ElapsedGameTime;
            // Both timers advance before any handler runs, so handlers see this frame's time.
            mPhaseTimer += gameTime.ElapsedGameTime;
            mRoundTimer += gameTime.ElapsedGameTime;

            // Tutorial matches no case, so for it only the timers and the base update run.
            switch (mRound)
            {
                case ArcadeRound.Round1:
                    Round1Update(gameTime);
                    break;

                case ArcadeRound.Round2:
                    Round2Update(gameTime);
                    break;

                case ArcadeRound.Round3:
                    Round3Update(gameTime);
                    break;

                case ArcadeRound.Round4:
                    Round4Update(gameTime);
                    break;
            }

            // Handlers assign mPhase/mRound directly; the change is picked up here within the same
            // frame.
            if (mPhase != mLastPhase)
            {
                // Arguments are passed as current phase, then previous phase.
                GenericPhaseTransition(mPhase, mLastPhase);
            }

            // The round check runs after the phase check. When a round ends both values change:
            // the phase transition sets the timer to 10 s, and the round transition then overrides
            // it with START_TIME.
            if (mRound != mLastRound)
            {
                GenericRoundTransition(mLastRound, mRound);
            }

            mLastPhase = mPhase;
            mLastRound = mRound;

            base.Update(gameTime);
        }

        /// <summary>
        /// Spawn a few enemies every few seconds until space station dies.
        /// </summary>
        /// <param name="gameTime"></param>
        private void Round4Update(GameTime gameTime)
        {
            // When the station is destroyed, every remaining enemy takes damage equal to its full
            // shield strength, the music restarts, and a soft reset raises difficulty by one.
            if(!mMasterPool.SpaceStation.Alive){

                //Pull all enemies into a list and damage each one
                List<AiShip> lArray = new List<AiShip>(mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Values);
                // The loop runs over a copied list of the active ships, so changes to the pool's
                // collection while damage is applied do not disturb the iteration.
                for (int i = 0; i < lArray.Count; ++i) {

                    AiShip lShip = lArray[i];
                    lShip.ApplyGeneralDamage(lShip.MaxShieldStrength);
                }


                Globals.mAudioManager.PlaySong("Burning Ambition", true);
                // The pre-increment passes the raised difficulty. SoftReset also sets the last
                // round and phase, so no transition fires after this return.
                SoftReset(++mDifficulty);
                return;
            }

            // A launch of mDifficulty × 3 ships of a random eligible class happens on every Update
            // in which the station signals spawning and the pool is below its unit ceiling.
            if (mMasterPool.SpaceStation.SpawnEnemies) {
                if (mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Count < mMasterPool.EnemyShipPoolManager.MaxEnemyUnits) {
                    // Random.Next(n) returns 0 to n−1, so mEligibleEnemyType bounds which
                    // EnemyClass values can be picked.
                    EnemyClass lRandomClass = (EnemyClass)mRandom.Next(mEligibleEnemyType);
                    mMasterPool.SpawnEnemiesFromSpaceStation(mDifficulty * mNumberEnemiesFromCap, lRandomClass);
                }
            }
            
        }

        /// <summary>
        /// Round 3 uses the shared phase 1 and phase 3 logic; only phase 2 differs, launching
        /// Commander ships.
        /// </summary>
        private void Round3Update(GameTime gameTime)
        {
            switch (mPhase)
            {
                case ArcadePhase.Phase1:
                    Phase1GenericUpdate(gameTime, mR3P1MaxEnemies);
                    break;

                case ArcadePhase.Phase2:
                    Round3Phase2Update(gameTime);
                    break;

                case ArcadePhase.Phase3:
                    Phase3GenericUpdate(gameTime);
                    break;
            }
        }

        /// <summary>
        /// The capital ship launches Commander batches every 20 s of phase time while squads keep
        /// arriving. Phase 3 follows once the quota is reached and the field is clear.
        /// </summary>
        private void Round3Phase2Update(GameTime gameTime)
        {
            if (mR3P2SpawnCount < mR3P2MaxSpawns)
            {
                // Seconds is the 0–59 component, not total seconds, so this holds for a whole
                // second at 0, 20 and 40.
                if (mPhaseTimer.Seconds % mP2SpawnInterval == 0)
                {
                    // The gap test admits one launch per matching second. At 0:20.00 with the last
                    // launch at 0:00, the gap is 20 s and the launch fires; a frame later the gap
                    // is under a second and is refused.
                    if (mPhaseTimer.Subtract(mLastCapSpawnTime).Seconds > 1)
                    {
                        mLastCapSpawnTime = mPhaseTimer;
                        mMasterPool.SpawnEnemiesFromCapitalShip(mNumberEnemiesFromCap, EnemyClass.Commander);
                        mR3P2SpawnCount += mNumberEnemiesFromCap;
                    }
                }

                // Squads stop at the same time as capital-ship launches, once the quota is met.
                SpawnEligibleShip(mP2MaxEnemies);
            }

            // Phase 3 needs both the quota met and no active enemies; the counter is zeroed for
            // the next pass.
            if (mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Count <= 0 &&
                mR3P2SpawnCount >= mR3P2MaxSpawns)
            {
                mPhase = ArcadePhase.Phase3;
                mR3P2SpawnCount = 0;
            }
        }

        /// <summary>
        /// Round 2 differs only in phase 2, which launches Heavy ships.
        /// </summary>
        private void Round2Update(GameTime gameTime)
        {
            switch (mPhase)
            {
                case ArcadePhase.Phase1:
                    Phase1GenericUpdate(gameTime, mR2P1MaxEnemies);
                    break;

                case ArcadePhase.Phase2:
                    Round2Phase2Update(gameTime);
                    break;

                case ArcadePhase.Phase3:
                    Phase3GenericUpdate(gameTime);
                    break;
            }
        }

        /// <summary>
        /// Same flow as round 3 phase 2, but with Heavy ships and a quota of 15.
        /// </summary>
        private void Round2Phase2Update(GameTime gameTime)
        {
            if (mR2P2SpawnCount < mR2P2MaxSpawns)
            {
                if (mPhaseTimer.Seconds % mP2SpawnInterval == 0)
                {
                    if (mPhaseTimer.Subtract(mLastCapSpawnTime).Seconds > 1)
                    {
                        mLastCapSpawnTime = mPhaseTimer;
                        mMasterPool.SpawnEnemiesFromCapitalShip(mNumberEnemiesFromCap, EnemyClass.Heavy);
                        mR2P2SpawnCount += mNumberEnemiesFromCap;
                    }
                }

                SpawnEligibleShip(mP2MaxEnemies);
            }

            if (mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Count <= 0 &&
                mR2P2SpawnCount >= mR2P2MaxSpawns)
            {
                mPhase = ArcadePhase.Phase3;
                mR2P2SpawnCount = 0;
            }
        }

        /// <summary>
        /// Round 1 differs only in phase 2, which launches Fighter ships.
        /// </summary>
        private void Round1Update(GameTime gameTime)
        {
            switch (mPhase)
            {
                case ArcadePhase.Phase1:
                    Phase1GenericUpdate(gameTime, mR1P1MaxEnemies);
                    break;

                case ArcadePhase.Phase2:
                    Round1Phase2Update(gameTime);
                    break;

                case ArcadePhase.Phase3:
                    Phase3GenericUpdate(gameTime);
                    break;
            }
        }

        /// <summary>
        /// Same flow with Fighter ships and a quota of 12, which is 4 launches.
        /// </summary>
        private void Round1Phase2Update(GameTime gameTime)
        {
            if (mR1P2SpawnCount < mR1P2MaxSpawns)
            {
                if (mPhaseTimer.Seconds % mP2SpawnInterval == 0)
                {
                    if (mPhaseTimer.Subtract(mLastCapSpawnTime).Seconds > 1)
                    {
                        mLastCapSpawnTime = mPhaseTimer;
                        mMasterPool.SpawnEnemiesFromCapitalShip(mNumberEnemiesFromCap, EnemyClass.Fighter);
                        mR1P2SpawnCount += mNumberEnemiesFromCap;
                    }
                }

                SpawnEligibleShip(mP2MaxEnemies);
            }

            if (mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Count <= 0 &&
                mR1P2SpawnCount >= mR1P2MaxSpawns)
            {
                mPhase = ArcadePhase.Phase3;
                mR1P2SpawnCount = 0;
            }
        }

        /// <summary>
        /// Picks a squad position near the spawn centre. Each axis gets an offset of 500 to 999
        /// with a random sign, retried until the point lies within sqrt(22,000,000) ≈ 4690 of the
        /// origin.
        /// </summary>
        private Vector3 GetLegalSquadPosition()
        {
            int lRandX; int lRandY; int lRandZ;
            Vector3 lNewPos;
            Vector3 lCentre = GetSpawnCentre();

            do
            {
                lRandX = mRandom.Next(500, 1000) * (mRandom.NextDouble() < 0.5 ? -1 : 1);
                lRandY = mRandom.Next(500, 1000) * (mRandom.NextDouble() < 0.5 ? -1 : 1);
                lRandZ = mRandom.Next(500, 1000) * (mRandom.NextDouble() < 0.5 ? -1 : 1);

                // For a centre of (4000,0,0), adding (900,600,−700) gives a squared length of
                // 24,860,000 and is retried. Adding (−800,600,−700) gives 11,090,000 and is kept.
                lNewPos = lCentre + new Vector3(lRandX, lRandY, lRandZ);
            } while (lNewPos.LengthSquared() > 22000000f);

            return lNewPos;
        }

        /// <summary>
        /// Places the capital ship with the same offset and distance rule as squads, spawns it for
        /// the current round and difficulty, and sets its avoid distance to 500.
        /// </summary>
        private void SpawnCapShip()
        {
            int lRandX; int lRandY; int lRandZ;
            Vector3 lNewPos;
            Vector3 lCentre = GetSpawnCentre();

            do
            {
                lRandX = mRandom.Next(500, 1000) * (mRandom.NextDouble() < 0.5 ? -1 : 1);
                lRandY = mRandom.Next(500, 1000) * (mRandom.NextDouble() < 0.5 ? -1 : 1);
                lRandZ = mRandom.Next(500, 1000) * (mRandom.NextDouble() < 0.5 ? -1 : 1);

                lNewPos = lCentre + new Vector3(lRandX, lRandY, lRandZ);
            } while (lNewPos.LengthSquared() > 22000000f);
            
            mMasterPool.SpawnCapitalShip(lNewPos, mRound, mDifficulty);
            mMasterPool.CapitalShip.AvoidDistance = 500;
        }

        /// <summary>
        /// When the space station spawns, it will sit motionless and start seeding random AI across the sector.
        /// </summary>
        private void SpawnSpaceStation()
        {
            // Offsets are 1000 to 1999 on X and Z only. The Y offset stays 0, so the station
            // shares the centre's height.
            Vector3 lNewPos = Vector3.Zero;
            int lRandX; int lRandZ; int lRandY = 0;
            // The station sits level with its centre: no spot in its area exists more than about 4580 units up or down.
            Vector3 lCentre = GetSpawnCentre();
            // With Y at ±4500 and X = Z = 0, the height uses 20,250,000 of the 23,000,000 budget.
            // The smallest X and Z offsets add 2,000,000, so a position can still be accepted.
            lCentre.Y = MathHelper.Clamp(lCentre.Y, -4500f, 4500f);
            do
            {
                lRandX = mRandom.Next(1000, 2000) * (mRandom.NextDouble() < 0.5 ? -1 : 1);
                lRandZ = mRandom.Next(1000, 2000) * (mRandom.NextDouble() < 0.5 ? -1 : 1);

                lNewPos = lCentre + new Vector3(lRandX, lRandY, lRandZ);
            } while (lNewPos.LengthSquared() > 23000000f);

            // Round4Update later reads this station's Alive and SpawnEnemies.
            mMasterPool.SpawnSpaceStation(lNewPos, mDifficulty);
        }

        /// <summary>
        /// Spawns one squad of mNumberEnemies at a legal position when the phase timer's seconds
        /// component is a multiple of mSpawnInterval and fewer than maxEnemies are active. In the
        /// five seconds before that, it shows an incoming-wave notice once.
        /// </summary>
        private void SpawnEligibleShip(int maxEnemies)
        {
            if (mPhaseTimer.Seconds % mSpawnInterval == 0)
            {
                // Requiring TotalSeconds above 1 since the last spawn lets only the first frame of
                // the matching second spawn a squad.
                if (mPhaseTimer.Subtract(mLastSpawnTime).TotalSeconds > 1 && mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Count < maxEnemies)
                {
                    mLastSpawnTime = mPhaseTimer;
                    EnemyClass lRandomClass = (EnemyClass)mRandom.Next(mEligibleEnemyType);
                    mMasterPool.SpawnEnemies(mNumberEnemies, GetLegalSquadPosition(), lRandomClass);
                }
            }
            else if (!mMessageManager.ContainsMessage("wave") &&
                     mPhaseTimer.Seconds % mSpawnInterval >= mSpawnInterval - 5 &&
                     mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Count < maxEnemies)
            {
                // With an interval of 30, seconds 25–29 and 55–59 fall in the warning window. The
                // "wave" key check keeps the notice from being queued again while one is shown.
                mMessageManager.SpawnNewMessageBasic(new Vector2(Globals.mScreenCenterPos.X, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Bottom - 50), "Incoming Wave", Color.White, "wave", 5000, -1);
            }
        }

        /// <summary>
        /// Spawns squads and moves to phase 2 once the phase timer passes the round's limit,
        /// however many enemies are still alive.
        /// </summary>
        private void Phase1GenericUpdate(GameTime gameTime, int maxEnemies)
        {
            SpawnEligibleShip(maxEnemies);

            // the round timer will override the fight.
            switch (mRound)
            {
                case ArcadeRound.Round1:
                    if (mPhaseTimer > mR1P1TimeLimit)
                    {
                        mPhase = ArcadePhase.Phase2;
                    }
                    break;

                case ArcadeRound.Round2:
                    if (mPhaseTimer > mR2P1TimeLimit)
                    {
                        mPhase = ArcadePhase.Phase2;
                    }
                    break;

                case ArcadeRound.Round3:
                    if (mPhaseTimer > mR3P1TimeLimit)
                    {
                        mPhase = ArcadePhase.Phase2;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the capital-ship tip, launches pod-carrying batches when the ship asks for them,
        /// and advances the round once the ship is dead.
        /// </summary>
        private void Phase3GenericUpdate(GameTime gameTime)
        {

            //////////////////////////////// TIP //////////////////////////////
            if (Globals.mStorageManager.HelpTipsEnabled)
            { 
                // The tip is requested only while the dictionary still holds the round's key.
                switch (mRound)
                {
                    case ArcadeRound.Round1:
                        if (Globals.mTipDictionary.ContainsKey("Capital Ship 1"))
                        {
                            Globals.tipKey = "Capital Ship 1";
                            Globals.tipPause = true;
                        }
                        break;
                    case ArcadeRound.Round2:
                        if (Globals.mTipDictionary.ContainsKey("Capital Ship 2"))
                        {
                            Globals.tipKey = "Capital Ship 2";
                            Globals.tipPause = true;
                        }
                        break;
                    case ArcadeRound.Round3:
                        if (Globals.mTipDictionary.ContainsKey("Capital Ship 3"))
                        {
                            Globals.tipKey = "Capital Ship 3";
                            Globals.tipPause = true;
                        }
                        break;
                }
                
            }
            ////////////////////////////// END TIP ////////////////////////////



            if (mMasterPool.CapitalShip != null && mMasterPool.CapitalShip.Alive &&
                mMasterPool.CapitalShip.SpawnEnemy && mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Count < mP3MaxEnemies)
            {
                // Each batch is 3 ships of the round's class with a round-specific pod type.
                // Clearing SpawnEnemy afterwards limits it to one batch per request from the
                // capital ship.
                switch (mRound)
                {
                    case ArcadeRound.Round1:
                        mMasterPool.SpawnEnemiesFromCapitalShipWithPodType(mNumberEnemiesFromCap, EnemyClass.Fighter, POD_TYPE.BIGBOMB);
                        break;
                    case ArcadeRound.Round2:
                        mMasterPool.SpawnEnemiesFromCapitalShipWithPodType(mNumberEnemiesFromCap, EnemyClass.Heavy, POD_TYPE.SLOW);
                        break;
                    case ArcadeRound.Round3:
                        mMasterPool.SpawnEnemiesFromCapitalShipWithPodType(mNumberEnemiesFromCap, EnemyClass.Commander, POD_TYPE.GRAVITY);
                        break;
                    case ArcadeRound.Round4:
                        break;

                    default:
                        throw new Exception("Phase3GenericUpdate-Arcade.c : this should never be called!");
                }

                mMasterPool.CapitalShip.SpawnEnemy = false;
            }

            /* Kill off all active enemyships if cap is dead */
            if (!mMasterPool.CapitalShip.Alive) {

                // Copied list as in Round4Update; each enemy takes damage equal to its full shield
                // strength.
                List<AiShip> lArray = new List<AiShip>(mMasterPool.EnemyShipPoolManager.ActiveEnemyShipList.Values);
                for (int i = 0; i < lArray.Count; ++i) {

                    AiShip lShip = lArray[i];
                    lShip.ApplyGeneralDamage(lShip.MaxShieldStrength);
                }
            }

            // Round advance: the titles are queued and round and phase are set, and Update then
            // runs both transitions in this same frame.
            if (mRound == ArcadeRound.Round1 && mMasterPool.CapitalShip.Alive == false)
            {

                mMessageManager.SpawnNewMessageTitle(Globals.mScreenCenterPos, "ROUND 2", Color.Red,
                                                "round", 2000, 500);
                mMessageManager.SpawnNewMessageTitle(Globals.mScreenCenterPos, "READY?", Color.Red,
                                                "ready", 2000, 2750);
                mRound = ArcadeRound.Round2;
                mPhase = ArcadePhase.Phase1;
                // On looped passes the next capital ship is reset for the current difficulty; on
                // the first pass the eligible enemy range grows by one instead.
                if (Globals.mArcadeLooped) mMasterPool.ResetCapShipTwo(mDifficulty);
                
                if (!Globals.mArcadeLooped) ++mEligibleEnemyType;
            }
            else if (mRound == ArcadeRound.Round2 && mMasterPool.CapitalShip.Alive == false)
            {
                mMessageManager.SpawnNewMessageTitle(Globals.mScreenCenterPos, "ROUND 3", Color.Red,
                                                "round", 2000, 500);
                mMessageManager.SpawnNewMessageTitle(Globals.mScreenCenterPos, "READY?", Color.Red,
                                                "ready", 2000, 2750);
                mRound = ArcadeRound.Round3;
                mPhase = ArcadePhase.Phase1;
                if (Globals.mArcadeLooped) mMasterPool.ResetCapShipThree(mDifficulty);

                if (!Globals.mArcadeLooped) ++mEligibleEnemyType;
            }
            else if (mRound == ArcadeRound.Round3 && mMasterPool.CapitalShip.Alive == false)
            {
                mMessageManager.SpawnNewMessageTitle(Globals.mScreenCenterPos, "ROUND 4", Color.Red,
                                                "round", 2000, 500);
                mMessageManager.SpawnNewMessageTitle(Globals.mScreenCenterPos, "READY?", Color.Red,
                                                "ready", 2000, 2750);
                // Round 4 goes straight to the SpaceStation phase with no capital-ship phases, and
                // the station spawns at once.
                mRound = ArcadeRound.Round4;
                mPhase = ArcadePhase.SpaceStation;
                if (!Globals.mArcadeLooped) ++mEligibleEnemyType;
                SpawnSpaceStation();

            }
        }

        /// <summary>
        /// Clears the last-spawn readings so the new phase's first spawns are not blocked, and
        /// starts the phase timer at 10 s. The first capital launch then comes at 20 s and the
        /// first squad at 30 s.
        /// </summary>
        private void GenericPhaseTransition(ArcadePhase Current, ArcadePhase Last)
        {
            mLastCapSpawnTime = TimeSpan.Zero;
            mLastSpawnTime = TimeSpan.Zero;
            mPhaseTimer = TimeSpan.FromSeconds(10);
            if (Current == ArcadePhase.Phase2)
            {
                // Entering phase 2 creates the capital ship that the phase 2 handlers launch from.
                SpawnCapShip();

            }
            else if (Current == ArcadePhase.Phase3)
            {
                // Entering phase 3 passes the phase to the capital ship and switches the music.
                mMasterPool.CapitalShip.Phase = ArcadePhase.Phase3;
                Globals.mAudioManager.PlaySong("SpaceIdea3", true);
            }
        }

        /// <summary>
        /// The parameter names hide the static fields of the same names, and neither parameter is
        /// read. The method zeroes the round timer and sets the phase timer back to START_TIME,
        /// overriding the 10 s set by GenericPhaseTransition.
        /// </summary>
        private void GenericRoundTransition(ArcadeRound mLastRound, ArcadeRound mRound)
        {
            mRoundTimer = TimeSpan.Zero;
            mPhaseTimer = START_TIME;
        }
    }
}
