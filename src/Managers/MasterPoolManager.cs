/*
 * Holds the gameplay entities of a match (players, enemy and laser pools, pods, energy balls,
 * asteroid debris, capital ships and the space station) and drives them each frame through Update,
 * Draw and Draw2D. The Spawn methods lay out enemy ships in randomized clusters and hand them to
 * the enemy pool. Entities draw ids from one shared counter, mNextAvailableId, which is also
 * passed by reference into the enemy pool. The constructor must run first: it sets the static
 * mSelf used by the static helpers and builds the effect SoftReset disposes. The capital ship list
 * is built only by CreateCapitalShip, which SoftReset calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Entities.BossSpaceStation;
using SpaceFighter4.Entities.SpaceDebris;
using static SpaceFighter4.Graphics.AnimatedSprite;

using SpaceFighter4.Screens;
using SpaceFighter4.GameModes;
using static SpaceFighter4.GameModes.Arcade;

namespace SpaceFighter4.Managers {
	public class MasterPoolManager {
		private LaserPoolManager mLaserPoolManager;
		private EnemyShipPoolManager mEnemyShipPoolManager;
        private AnimatedSpriteManager mAnimatedSpriteManager;
        /// <summary>
        /// One asset bundle per capital ship round, filled in Initialize in round order and read by
        /// index in CreateCapitalShip.
        /// </summary>
        private List<CapitalShipAssetInformation> mCapShipAssetInfoList;

		private List<Player> mPlayerList;
        private List<BasePod> mPodList;
        private List<EnergyBall> mEnergyList;
		private List<SpaceDebris> mDebrisList;
        /// <summary>
        /// Built by CreateCapitalShip with one prebuilt ship per arcade round; SpawnCapitalShip
        /// reuses these instances rather than creating new ones.
        /// </summary>
        private List<CapitalShips> mCapShipList;

		/// <summary>
		/// Effect with a world matrix that flips Y; SoftReset disposes and rebuilds it, so it must
		/// already exist, which Initialize guarantees.
		/// </summary>
		private BasicEffect m3DSpriteEffect;

        /// <summary>
        /// Null until SpawnCapitalShip runs, which is why Update and Draw test it before use.
        /// </summary>
        private CapitalShips mCapitalShip;
        private SpaceStation mSpaceStation;

		private CollisionManager mCollisionManager;
		private Random mRandom;
        
        /// <summary>
        /// Shared id counter: whatever takes an id reads the current value, and the counter is then
        /// advanced by one.
        /// </summary>
        private int mNextAvailableId;
		/// <summary>
		/// Number of debris pieces GenerateSpaceObjects places; it keeps looping until exactly this
		/// many are accepted.
		/// </summary>
		private int mNumSpaceDebris = 50;

        /// <summary>
        /// Set by Initialize to the most recently constructed instance; the static helpers read it.
        /// </summary>
        public static MasterPoolManager mSelf;
        /// <summary>
        /// Pod pool, created by each constructor call but not by SoftReset.
        /// </summary>
        public static PodPoolManager mPodManager;

        public SpaceStation SpaceStation { get { return mSpaceStation; } }
        public CapitalShips CapitalShip { get { return mCapitalShip; } }

        public List<Player> PlayerList { get { return mPlayerList; } }
        public List<BasePod> PodList { get { return mPodList; } }
        public List<EnergyBall> EnergyList { get { return mEnergyList; } }
        public LaserPoolManager LaserPoolManager { get { return mLaserPoolManager; } }
        public EnemyShipPoolManager EnemyShipPoolManager { get { return mEnemyShipPoolManager; } }
        public int NextAvailableId { get { return mNextAvailableId; } set { mNextAvailableId = value; } }


		/// <summary>
		/// Delegates all setup to Initialize, which also publishes this instance through mSelf.
		/// </summary>
		public MasterPoolManager(int numberPlayers) {
            Initialize(numberPlayers);
		}

        /// <summary>
        /// Rebuilds pools, lists, the player, debris, station and capital ships for a new run,
        /// while keeping the loaded capital ship assets, the pod pool and mSelf. The id counter
        /// restarts at zero before anything takes an id, so ids from the previous run are handed
        /// out again.
        /// </summary>
        public void SoftReset(int difficulty)
        {
            mNextAvailableId = 0;
            mRandom = new Random();

            // The enemy pool gets the counter by reference and may advance it while constructing;
            // the laser pool receives only the value the counter has after that.
            mEnemyShipPoolManager = new EnemyShipPoolManager(ref mNextAvailableId);
            mLaserPoolManager = new LaserPoolManager(mNextAvailableId);
            mAnimatedSpriteManager = new AnimatedSpriteManager();
            mPlayerList = new List<Player>();
            mPodList = new List<BasePod>();
            mEnergyList = new List<EnergyBall>();

            mPlayerList.Add(new Player(
                "Textures\\Ships\\PodFighterColor", 
                "Textures\\Normals\\PodFighterNormal",
                "Textures\\Glow\\PodFighterGlow",
                "Models\\fighter9", 1));

            mDebrisList = new List<SpaceDebris>();
            mSpaceStation = new SpaceStation();

            // CreateCapitalShip runs before GenerateSpaceObjects here, so the capital ships take
            // their ids before the debris does.
            CreateCapitalShip();
            GenerateSpaceObjects();

            mCollisionManager = new CollisionManager(80);

            // Relies on Initialize having created the effect; disposing it first releases the old
            // graphics resource before the replacement is made.
            m3DSpriteEffect.Dispose();
            m3DSpriteEffect = new BasicEffect(Globals.mGraphicsDevice)
            {
                TextureEnabled = true,
                VertexColorEnabled = true
            };
            m3DSpriteEffect.World = Matrix.CreateScale(1, -1, 1);
            m3DSpriteEffect.View = Matrix.Identity;
            m3DSpriteEffect.Projection = Globals.mProjection;
        }

        /// <summary>
        /// Reads through mSelf, so it is valid only after a MasterPoolManager has been constructed.
        /// </summary>
        public static int GetNextAvailableId()
        {
            return mSelf.mNextAvailableId;
        }

        /// <summary>
        /// Does nothing until an instance exists.
        /// </summary>
        public static void SetNextAvailableId(int val)
        {
            if (mSelf != null)
            {
                mSelf.mNextAvailableId = val;
            }
        }

		/// <summary>
		/// Checks the enemy cap once for the whole batch, not per ship. It then builds a list of
		/// positions: the squad anchor first, then one per extra ship, each offset on every axis by
		/// a random amount that grows with the ship's index. Every position goes to the enemy pool,
		/// which takes an id from the shared counter.
		/// </summary>
		public void SpawnEnemies(int numberEnemies, Vector3 positionOfSquad, EnemyClass enemyType) {
			if (mEnemyShipPoolManager.ActiveEnemyShipList.Count < EnemyShipPoolManager.MaxEnemyUnits) {
				int low = 50;
				int high = 100;

				// The first two enemy class values use half the spacing. For example, the third
				// ship (i = 2) of such a class is offset by 50 to 99 on each axis, against 100 to
				// 199 for other classes.
				if ((int)enemyType < 2) {
					low = 25;
					high = 50;
				}

				List<Vector3> positions = new List<Vector3>();
				positions.Add(positionOfSquad);
				// Adds -1, 0 or 1, since the upper bound is exclusive. If the result is 1 or less,
				// the loop below does not run and only the anchor ship spawns.
				numberEnemies += mRandom.Next(-1, 2);

				for (int i = 1; i < numberEnemies; i++) {
					// Offsets are always positive, so the squad trails away from the anchor toward
					// +x, +y and +z.
					float x = mRandom.Next(low * i, high * i);
					float y = mRandom.Next(low * i, high * i);
					float z = mRandom.Next(low * i, high * i);

					Vector3 shipSpawnPos = new Vector3(x, y, z);
					shipSpawnPos += positions[0];
					positions.Add(shipSpawnPos);
				}

                foreach (Vector3 spawnPosition in positions)
                {
                    mEnemyShipPoolManager.SpawnNext(spawnPosition, ref mNextAvailableId, enemyType);
				}
                // Played once per batch, not once per ship.
                Globals.mAudioManager.PlaySound("WarpIn");
			}
		}

        /// <summary>
        /// Uses the same cluster layout as SpawnEnemies, but anchored at the station's hangar and
        /// only while the station is alive. Ships come out with pods attached according to the
        /// rolls below.
        /// </summary>
        public void SpawnEnemiesFromSpaceStation(int numberEnemies, EnemyClass enemyType)
        {

            if (mSpaceStation.Alive && (mEnemyShipPoolManager.ActiveEnemyShipList.Count < EnemyShipPoolManager.MaxEnemyUnits))
            {
                int low = 50;
                int high = 100;

                if ((int)enemyType < 2)
                {
                    low = 25;
                    high = 50;
                }

                List<Vector3> positions = new List<Vector3>();
                positions.Add(mSpaceStation.GetHangarLocation());
                numberEnemies += mRandom.Next(-1, 2);

                for (int i = 1; i < numberEnemies; i++)
                {
                    float x = mRandom.Next(low * i, high * i);
                    float y = mRandom.Next(low * i, high * i);
                    float z = mRandom.Next(low * i, high * i);

                    Vector3 shipSpawnPos = new Vector3(x, y, z);
                    shipSpawnPos += positions[0];
                    positions.Add(shipSpawnPos);
                }

                for (int i = 0; i < positions.Count; i++)
                {
                    if (i == 0)
                    {
                        // The lead ship always carries the pod type the station currently
                        // designates.
                        mEnemyShipPoolManager.SpawnNextFromCapWithPodType(positions[i], ref mNextAvailableId, enemyType, mSpaceStation.SpawnPodType);
                    }
                    else
                    {
                        // Each follower gets a shield pod with chance 0.25. Otherwise, only in the
                        // Core phase, a second roll under 0.34 gives a big bomb. In Core that
                        // works out to about 0.255 big bomb and 0.495 plain per follower; outside
                        // Core it is 0.25 shield and 0.75 plain.
                        double roll = mRandom.NextDouble();
                        if (roll < 0.25)
                        {
                            mEnemyShipPoolManager.SpawnNextFromCapWithPodType(positions[i], ref mNextAvailableId, enemyType, POD_TYPE.SHIELD);
                        }
                        else
                        {
                            if ((mSpaceStation.CurrentPhase == SpaceStationPhase.Core) &&
                                (mRandom.NextDouble() < 0.34f))
                            {
                                mEnemyShipPoolManager.SpawnNextFromCapWithPodType(positions[i], ref mNextAvailableId, enemyType, POD_TYPE.BIGBOMB);
                            }
                            else
                            {
                                mEnemyShipPoolManager.SpawnNextFromCap(positions[i], ref mNextAvailableId, enemyType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like SpawnEnemies but anchored at the capital ship's hangar, with no random change to
        /// the count and no sound. It spawns numberEnemies ships, or one ship if numberEnemies is 1
        /// or less.
        /// </summary>
        public void SpawnEnemiesFromCapitalShip(int numberEnemies, EnemyClass enemyType)
        {

            if (mCapitalShip.Alive && (mEnemyShipPoolManager.ActiveEnemyShipList.Count < EnemyShipPoolManager.MaxEnemyUnits))
            {
                int low = 50;
                int high = 100;

                if ((int)enemyType < 2)
                {
                    low = 25;
                    high = 50;
                }

                List<Vector3> positions = new List<Vector3>();
                positions.Add(mCapitalShip.HangarLocation);

                for (int i = 1; i < numberEnemies; i++)
                {
                    float x = mRandom.Next(low * i, high * i);
                    float y = mRandom.Next(low * i, high * i);
                    float z = mRandom.Next(low * i, high * i);

                    Vector3 shipSpawnPos = new Vector3(x, y, z);
                    shipSpawnPos += positions[0];
                    positions.Add(shipSpawnPos);
                }

                foreach (Vector3 spawnPosition in positions)
                {
                    mEnemyShipPoolManager.SpawnNextFromCap(spawnPosition, ref mNextAvailableId, enemyType);
                }
            }
        }

        /// <summary>
        /// Puts the given pod on the lead ship. While the capital ship still has turrets, each
        /// follower also has a 0.25 chance of a shield pod.
        /// </summary>
        public void SpawnEnemiesFromCapitalShipWithPodType(int numberEnemies, EnemyClass enemyType, POD_TYPE podType)
        {

            if (mCapitalShip.Alive && (mEnemyShipPoolManager.ActiveEnemyShipList.Count < EnemyShipPoolManager.MaxEnemyUnits))
            {
                int low = 50;
                int high = 100;

                if ((int)enemyType < 2)
                {
                    low = 25;
                    high = 50;
                }

                List<Vector3> positions = new List<Vector3>();
                positions.Add(mCapitalShip.HangarLocation);

                for (int i = 1; i < numberEnemies; i++)
                {
                    float x = mRandom.Next(low * i, high * i);
                    float y = mRandom.Next(low * i, high * i);
                    float z = mRandom.Next(low * i, high * i);

                    Vector3 shipSpawnPos = new Vector3(x, y, z);
                    shipSpawnPos += positions[0];
                    positions.Add(shipSpawnPos);
                }

                for (int i = 0; i < positions.Count; i++)
                {
                    if (i == 0)
                    {
                        mEnemyShipPoolManager.SpawnNextFromCapWithPodType(positions[i], ref mNextAvailableId, enemyType, podType);
                    }
                    else
                    {
                        // If there are turrets, spawn one with a shield pod.
                        if ((mCapitalShip.TurretCount() > 0) && (mRandom.NextDouble() < 0.25))
                        {
                            mEnemyShipPoolManager.SpawnNextFromCapWithPodType(positions[i], ref mNextAvailableId, enemyType, POD_TYPE.SHIELD);
                        }
                        else
                        {
                            mEnemyShipPoolManager.SpawnNextFromCap(positions[i], ref mNextAvailableId, enemyType);
                        }

                    }
                }
            }
        }

		/// <summary>
		/// Each frame updates the capital ship and station, then players against a combined target
		/// set, then enemies, pods, energy balls, lasers and effects. Collisions run last, so they
		/// see this frame's positions.
		/// </summary>
		public void Update(GameTime gameTime) {
            // Copy of the active enemies, so the capital ship and station targets added below
            // reach the players without entering the pool's own dictionary.
            Dictionary<int, AiShip> enemyShips = new Dictionary<int, AiShip>(mEnemyShipPoolManager.ActiveEnemyShipList);

            if (mCapitalShip != null)
            {
                mCapitalShip.Update(gameTime, mPlayerList);
                if (mCapitalShip.WeakPointEnabled)
                {
                    // The capital ship is targetable only while its weak point is enabled.
                    // Dictionary.Add throws on a duplicate key, so its id must differ from every
                    // active enemy id.
                    enemyShips.Add(mCapitalShip.ShipId, mCapitalShip);
                }
            }
            if (mSpaceStation.Alive)
            {
                mSpaceStation.Update(gameTime, mPlayerList);
                mSpaceStation.AddTargets(enemyShips);
            }

			for (int i = 0; i < mPlayerList.Count; i++) {
				mPlayerList[i].Update(gameTime, enemyShips);
			}

			mEnemyShipPoolManager.Update(gameTime, mPlayerList);

			for (int i = 0; i < mPodList.Count; i++) {
                if (mPodList[i].Alive)
                {
                    mPodList[i].Update(gameTime);
                }
                else
                {
					// Removing shifts later items down, so i-- makes the next pass look at the
					// item that moved into this slot.
					mPodList.Remove(mPodList[i]);
					i--;
				}
			}

            for (int i = 0; i < mEnergyList.Count; i++)
            {
                if (mEnergyList[i].Alive)
                {
                    mEnergyList[i].Update(gameTime);
                }
                else
                {
                    // The sprite's drawn flag is cleared here because, once removed, the ball is
                    // no longer updated by this class.
                    mEnergyList[i].Sprite.IsDrawn = false;
                    mEnergyList.Remove(mEnergyList[i]);
                    i--;
                }
            }

			mLaserPoolManager.Update(gameTime);
			mAnimatedSpriteManager.Update(gameTime);
            // Prunes the pod pool itself; the loop above only drops mPodList's own references.
            mPodManager.RemoveDeadPods();

            // Both branches pass the same objects; only the last argument differs, telling the
            // collision pass whether the station is alive.
            if (mSpaceStation.Alive)
            {
                mCollisionManager.Update(mEnemyShipPoolManager, mPlayerList, mLaserPoolManager,
                                         mPodList, mDebrisList, mCapitalShip, EnergyList, mSpaceStation, true);
            }
            else { mCollisionManager.Update(mEnemyShipPoolManager, mPlayerList, mLaserPoolManager,
                                            mPodList, mDebrisList, mCapitalShip, EnergyList, mSpaceStation, false); }
		}

		/// <summary>
		/// Later calls draw after earlier ones: debris, enemies, capital ship, station, lasers,
		/// pods, players, then animated sprites last.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch) {
			for (int i = 0; i < mDebrisList.Count; i++) {
				mDebrisList[i].Draw(spriteBatch);
			}

			mEnemyShipPoolManager.Draw(spriteBatch);

            if (mCapitalShip != null)
            {
                mCapitalShip.Draw(spriteBatch);
            }

            mSpaceStation.Draw(spriteBatch);

			mLaserPoolManager.Draw(spriteBatch);

			for (int i = 0; i < mPodList.Count; i++) {
				mPodList[i].Draw(spriteBatch);
			}

			for (int i = 0; i < mPlayerList.Count; i++) {
				mPlayerList[i].Draw(spriteBatch);
			}

			mAnimatedSpriteManager.Draw(spriteBatch);
		}

		/// <summary>
		/// HUD pass per player. It receives only the pool's active enemies, not the capital ship or
		/// station targets added in Update.
		/// </summary>
		public void Draw2D(SpriteBatch spriteBatch) {
            for (int i = 0; i < mPlayerList.Count; i++) {
                mPlayerList[i].DrawHUD(spriteBatch, mEnemyShipPoolManager.ActiveEnemyShipList);
            }
		}

        /// <summary>
        /// Static; acts on mSelf's current capital ship, so SpawnCapitalShip must have run first.
        /// </summary>
        public static void ReleaseCapitalShip()
        {
            mSelf.mCapitalShip.Alive = false;
            mSelf.mCapitalShip.IsDrawn = false;
        }

        /// <summary>
        /// Picks the prebuilt ship for the round by its integer value, so CreateCapitalShip must
        /// have run and the round must be at most Round3. Spawning the same round twice reuses the
        /// same object, which is what the ResetCapShip methods restore.
        /// </summary>
        public void SpawnCapitalShip(Vector3 position, ArcadeRound round, int difficulty)
        {
            mCapitalShip = mCapShipList[(int)round];
            mCapitalShip.Position = position;
            mCapitalShip.UpdateDifficulty(difficulty);
            // A help tip is queued only when a tip for this key exists and the player has tips
            // enabled; the Globals flags are left for other code to act on.
            if (Globals.mTipDictionary.ContainsKey("Capital Ship") &&
                Globals.mStorageManager.HelpTipsEnabled)
            {
                Globals.tipKey = "Capital Ship";
                Globals.tipPause = true;
            }
            // Goes through the static AnimatedSpriteManager.mSelf, not the mAnimatedSpriteManager
            // field, to show a wormhole at the arrival point.
            AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(position, AnimatedBillboard.WORMHOLE,
                                                           3f, 1, 4);
        }

        public void SpawnSpaceStation(Vector3 spawnPos, int difficulty)
        {
            mSpaceStation.SpawnAt(spawnPos, difficulty, mPlayerList);
        }

        /// <summary>
        /// Builds one ship per arcade round, each with a consecutive id. The loop adds a base
        /// CapitalShips for every round below Round3 and then one CapitalShipRound3, so the last
        /// slot, index (int)Round3, holds the subclass. Each ship is then configured with its
        /// round's assets and its own stats.
        /// </summary>
        public void CreateCapitalShip()
        {
            mCapShipList = new List<CapitalShips>();

            // Fixed at 1, so the integers below pass through unchanged: 2000 * 1 converts to 2000.
            float modDifficulty = 1f;
            
            for( int i = 0; i < (int)ArcadeRound.Round3; ++i)
            {
                mCapShipList.Add(new CapitalShips(mNextAvailableId));
                mNextAvailableId += 1;
            }

            mCapShipList.Add(new CapitalShipRound3(mNextAvailableId));
            mNextAvailableId++;

            mCapShipList[0].CreateCapShip(
                Vector3.Zero, Convert.ToInt32(2000 * modDifficulty), 0.015f, 600, 
                mCapShipAssetInfoList[0].mTexture, mCapShipAssetInfoList[0].mNormal, mCapShipAssetInfoList[0].mGlow,
                mCapShipAssetInfoList[0].mModel, ArcadeRound.Round1, false, 30000);

            mCapShipList[1].CreateCapShip(
                Vector3.Zero, Convert.ToInt32(1000 * modDifficulty), 0.008f, 1000, 
                mCapShipAssetInfoList[1].mTexture, mCapShipAssetInfoList[1].mNormal, mCapShipAssetInfoList[1].mGlow,
                mCapShipAssetInfoList[1].mModel, ArcadeRound.Round2, false, 30000);


            mCapShipList[2].CreateCapShip(
                Vector3.Zero, Convert.ToInt32(5000 * modDifficulty), 0.015f, 600, 
                mCapShipAssetInfoList[2].mTexture, mCapShipAssetInfoList[2].mNormal, mCapShipAssetInfoList[2].mGlow,
                mCapShipAssetInfoList[2].mModel, ArcadeRound.Round3, false, 30000);
            // Advances the counter once more after all ships have ids, leaving one id unassigned.
            mNextAvailableId++;
        }

        /// <summary>
        /// Restores the first round's ship for another use, aimed at the first player's ship. It
        /// needs mCapShipList from CreateCapitalShip and at least one player.
        /// </summary>
        public void ResetCapShipOne(int difficulty)
        {
            mCapShipList[0].Reset(difficulty, mPlayerList[0].PlayerShip);
        }

        public void ResetCapShipTwo(int difficulty)
        {
            mCapShipList[1].Reset(difficulty, mPlayerList[0].PlayerShip);
        }

        public void ResetCapShipThree(int difficulty)
        {
            mCapShipList[2].Reset(difficulty, mPlayerList[0].PlayerShip);
        }

        /// <summary>
        /// One-time setup: publishes this instance, creates the pod pool and random source, loads
        /// capital ship assets, then builds the player, debris, collision manager and effect.
        /// mRandom is created before GenerateSpaceObjects, which depends on it. Capital ships are
        /// not built here; SoftReset does that.
        /// </summary>
        private void Initialize(int numberPlayers)
        {
            mSelf = this;
            mPodManager = new PodPoolManager();
            mRandom = new Random();

            mEnemyShipPoolManager = new EnemyShipPoolManager(ref mNextAvailableId);
            mLaserPoolManager = new LaserPoolManager(mNextAvailableId);
            mAnimatedSpriteManager = new AnimatedSpriteManager();

            mPlayerList = new List<Player>();
            mPodList = new List<BasePod>();
            mEnergyList = new List<EnergyBall>();

            // Filled in round order; CreateCapitalShip reads entries 0, 1 and 2 for Round1, Round2
            // and Round3.
            mCapShipAssetInfoList = new List<CapitalShipAssetInformation>();

            CapitalShipAssetInformation assetInfo = new CapitalShipAssetInformation();

            assetInfo.mModel = Globals.mContentManager.Load<Model>("Models\\mediumcapship2");
            assetInfo.mTexture = Globals.mContentManager.Load<Texture2D>("Textures\\Ships\\Cap1Color");
            assetInfo.mNormal = Globals.mContentManager.Load<Texture2D>("Textures\\Normals\\Cap1Normal");
            assetInfo.mGlow = Globals.mContentManager.Load<Texture2D>("Textures\\Glow\\Cap1Glow");
            mCapShipAssetInfoList.Add(assetInfo);

            assetInfo.mModel = Globals.mContentManager.Load<Model>("Models\\Ships\\capital2");
            assetInfo.mTexture = Globals.mContentManager.Load<Texture2D>("Textures\\Ships\\Cap2Color");
            assetInfo.mNormal = Globals.mContentManager.Load<Texture2D>("Textures\\Normals\\Cap2Normal");
            assetInfo.mGlow = Globals.mContentManager.Load<Texture2D>("Textures\\Glow\\Cap2Glow");
            mCapShipAssetInfoList.Add(assetInfo);

            assetInfo.mModel = Globals.mContentManager.Load<Model>("Models\\Ships\\capital3");
            assetInfo.mTexture = Globals.mContentManager.Load<Texture2D>("Textures\\Ships\\Cap3Color");
            assetInfo.mNormal = Globals.mContentManager.Load<Texture2D>("Textures\\Normals\\Cap3Normal");
            assetInfo.mGlow = Globals.mContentManager.Load<Texture2D>("Textures\\Glow\\Cap3Glow");
            mCapShipAssetInfoList.Add(assetInfo);

            // The player count goes to a single Player constructor rather than creating one Player
            // per player.
            mPlayerList.Add(new Player(
                "Textures\\Ships\\PodFighterColor", 
                "Textures\\Normals\\PodFighterNormal",
                "Textures\\Glow\\PodFighterGlow",
                "Models\\fighter9", numberPlayers));


            mDebrisList = new List<SpaceDebris>();
            mSpaceStation = new SpaceStation();

            GenerateSpaceObjects();

            mCollisionManager = new CollisionManager(80);

            m3DSpriteEffect = new BasicEffect(Globals.mGraphicsDevice)
            {
                TextureEnabled = true,
                VertexColorEnabled = true
            };
            m3DSpriteEffect.World = Matrix.CreateScale(1, -1, 1);
            m3DSpriteEffect.View = Matrix.Identity;
            m3DSpriteEffect.Projection = Globals.mProjection;
        }
        #region Farm Object Generation
        /// <summary>
        /// Places mNumSpaceDebris asteroids by rejection sampling. Each candidate gets a random
        /// model, texture, scale from 10 to 99, and a position with each axis from -10000 to 9999.
        /// A candidate is kept only if it overlaps no kept piece and lies outside the clear zone
        /// around the origin. Attempts are not capped, so the loop runs until enough candidates
        /// pass.
        /// </summary>
        private void GenerateSpaceObjects()
		{
			#region Generate Space Objects (Asteroids/Baseships)
			List<string> modelList = new List<string>();
			List<string> textureList = new List<string>();

			modelList.Add("Models\\Asteroids\\roid1");
			modelList.Add("Models\\Asteroids\\roid2");
			textureList.Add("Textures\\Asteroids\\IceAsteroidColor");
			textureList.Add("Textures\\Asteroids\\AsteroidColor");

			List<BoundingSphere> boundingSphereList = new List<BoundingSphere>();

            int x, y, z;
            float scale = 1f;

            Vector3 position = Vector3.Zero;
            int randomModel, randomTexture;

            SpaceDebris temp;
            bool intersection = true;

            int i = 0;

            while (i < mNumSpaceDebris)
            {
                randomModel = mRandom.Next(modelList.Count);
                randomTexture = mRandom.Next(textureList.Count);
                scale = (float)mRandom.Next(10, 100);

                x = mRandom.Next(-10000, 10000);
                y = mRandom.Next(-10000, 10000);
                z = mRandom.Next(-10000, 10000);

                position = new Vector3(x, y, z);

                // Candidates take the current id, but the counter advances only on acceptance, so
                // rejected candidates use up no ids.
                temp = new SpaceDebris(
                    mNextAvailableId,
                    modelList[randomModel],
                    textureList[randomTexture],
                    position,
                    scale);

                // Despite its name, true here means no overlap was found.
                intersection = true;
                // After this loop, a candidate is also rejected when its squared distance from the
                // origin is under 5e7, a radius of about 7071. For example, (4000, 4000, 4000)
                // gives 4.8e7 and is rejected, while (5000, 5000, 0) gives exactly 5e7 and is
                // kept.
                foreach (BoundingSphere bs in boundingSphereList)
                {
                    // Don't spawn overlapping another piece of debris
                    if (temp.BoundingSphere.Intersects(bs))
                    {
                        intersection = false;
                        break;
                    }
                }


                // VERY IMPORTANT IT IS LENGTH SQUARED!
                if ((5e7f > position.LengthSquared()) || (!intersection))
                    continue;

                // only increase next available id if it passes the collison test.
                mNextAvailableId++;

                // Random target direction with each component from 0 to 1, so debris only ever
                // tilts toward the positive octant.
                float tx = (float)mRandom.NextDouble();
                float ty = (float)mRandom.NextDouble();
                float tz = (float)mRandom.NextDouble();

                int c, k;
                // Runs between 0 and 19 steps. Each step moves the direction 1% toward the target
                // and renormalizes it, and the world matrix is rebuilt after every step.
                for (c = mRandom.Next(20), k = 0; k < c; k++)
                {
                    temp.Direction = Vector3.Normalize(Vector3.Lerp(temp.Direction, new Vector3(tx, ty, tz), 0.01f));
                    temp.UpdateWorld();
                }


                mDebrisList.Add(temp);
                // The kept sphere becomes part of the overlap test for all later candidates.
                boundingSphereList.Add(temp.BoundingSphere);
                intersection = true;

                i++;
            }
			#endregion
		}
		#endregion

        /// <summary>
        /// Returns true for an empty player list, and false as soon as one living ship is found.
        /// </summary>
        public bool AllPlayersDead()
        {
            foreach (Player player in PlayerList)
            {
                if (!player.PlayerShip.IsDead)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a pod of the given type, aimed at the first player's ship. The counter advances
        /// even though the pod pool is not given an id here.
        /// </summary>
        public void SpawnPodType(POD_TYPE type, Vector3 spawnPosition)
        {
            BasePod temp = mPodManager.SpawnNext(type, spawnPosition);
            PodList.Add(temp);
            NextAvailableId += 1;
            temp.SetTarget(mPlayerList[0].PlayerShip);
        }

        public void SpawnRandomPod(double chance, Vector3 spawnPosition)
        {
            // A value in [0, 1) is drawn and the pod spawns only when it is at most chance. So a
            // chance of 1 or more always spawns, and a negative chance never does.
            double rand = mRandom.NextDouble();

            if (rand <= chance)
            {
                BasePod newPod = null;

                // Arcade, lower chance at bigger bomb
                if (Globals.mCurrentGameState == GameState.Arcade)
                {
                    // In arcade, pod variety widens with the round until the game has looped,
                    // after which all nine choices stay open.
                    int maxChoice = 9;

                    if (!Globals.mArcadeLooped)
                    {
                        switch (Arcade.mRound)
                        {
                            case ArcadeRound.Round1:
                                maxChoice = 3;
                                break;
                            case ArcadeRound.Round2:
                                maxChoice = 6;
                                break;
                            case ArcadeRound.Round3:
                                maxChoice = 8;
                                break;
                        }
                    }

                    // Choices map to pods with repeats. Round1 (0 to 2) gives weapon, shield and
                    // engine at 1/3 each. Round2 (0 to 5) gives weapon 2/6, shield 2/6, engine 1/6
                    // and big bomb 1/6. Round3 (0 to 7) adds slow and a third shield slot, and the
                    // full nine add gravity at 1/9. Every value has a case, so newPod is always
                    // set.
                    switch (mRandom.Next(maxChoice))
                    {
                        case 0:
                        case 3:
                            newPod = mPodManager.SpawnNext(POD_TYPE.WEAPON, spawnPosition);
                            break;
                        case 1:
                        case 4:
                        case 6:
                            newPod = mPodManager.SpawnNext(POD_TYPE.SHIELD, spawnPosition);
                            break;
                        case 2:
                            newPod = mPodManager.SpawnNext(POD_TYPE.ENGINE, spawnPosition);
                            break;
                        case 5:
                            newPod = mPodManager.SpawnNext(POD_TYPE.BIGBOMB, spawnPosition);
                            break;
                        case 7:
                            newPod = mPodManager.SpawnNext(POD_TYPE.SLOW, spawnPosition);
                            break;
                        case 8:
                            newPod = mPodManager.SpawnNext(POD_TYPE.GRAVITY, spawnPosition);
                            break;
                    }
                }
                else
                {
                    // Outside arcade, each of the six pod types has an equal 1/6 chance.
                    switch (mRandom.Next(6))
                    {
                        case 0:
                            newPod = mPodManager.SpawnNext(POD_TYPE.WEAPON, spawnPosition);
                            break;
                        case 1:
                            newPod = mPodManager.SpawnNext(POD_TYPE.SHIELD, spawnPosition);
                            break;
                        case 2:
                            newPod = mPodManager.SpawnNext(POD_TYPE.ENGINE, spawnPosition);
                            break;
                        case 3:
                            newPod = mPodManager.SpawnNext(POD_TYPE.BIGBOMB, spawnPosition);
                            break;
                        case 4:
                            newPod = mPodManager.SpawnNext(POD_TYPE.SLOW, spawnPosition);
                            break;
                        case 5:
                            newPod = mPodManager.SpawnNext(POD_TYPE.GRAVITY, spawnPosition);
                            break;
                    }
                }

                // Every random pod is aimed at the first player only.
                PodList.Add(newPod);
                NextAvailableId += 1;
                newPod.SetTarget(mPlayerList[0].PlayerShip);
            }
        }

        /// <summary>
        /// Creates a new ball with the current id, fires it, then registers it and advances the
        /// counter. Alive is set after Fire, and the ball is returned so the caller can keep a
        /// reference.
        /// </summary>
        public EnergyBall SpawnEnergyBall(Vector3 spawnPosition, ENTITY_TYPE parentType, float scale,
                                          Vector3 direction, Vector3 parentVelocity)
        {
            EnergyBall temp = new EnergyBall(NextAvailableId, spawnPosition, parentType, scale);
            temp.Fire(spawnPosition, direction, parentVelocity);
            EnergyList.Add(temp);
            NextAvailableId += 1;
            temp.Alive = true;

            return temp;
        }

        /// <summary>
        /// Reuses a ball the caller already owns. It gets a fresh id, is marked alive before firing
        /// from its own current position, and joins the update list like a new ball.
        /// </summary>
        public void AddEnergyBallFromCapShip(EnergyBall ball, Vector3 direction, Vector3 parentVelocity)
        {
            ball.ID = NextAvailableId;
            ball.Alive = true;
            ball.Fire(ball.Position, direction, parentVelocity);
            EnergyList.Add(ball);
            NextAvailableId += 1;
        }

	}
}
