/*
 * Keeps a pool of AiShip objects so enemies are reused instead of being created during play. Ships
 * move between an inactive and an active dictionary keyed by entity ID. Spawning takes the ship at
 * mNextAvailable, sets it up with per-class stats and the shared model and textures loaded once in
 * the constructor, and moves it to active. The static Release moves a ship back and plays an
 * explosion or warp-out effect. The constructor stores itself in mSelf, which Release needs, and
 * Destruct clears it; the caller's ID counter is passed by reference so that pool growth keeps
 * issuing new IDs.
 */
#region Using Statements
using System;
#region Using SpaceFighter4 Statements
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Entities.Pods;
using static SpaceFighter4.Graphics.AnimatedSprite;
#endregion
#region Using Microsoft.Xna.Framework Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion
#region Using Collection Statements
using System.Linq;
using System.Collections.Generic;
#endregion
#endregion

namespace SpaceFighter4.Managers
{
    public class EnemyShipPoolManager
    {
        #region Declarations

        /// <summary>
        /// Set by the constructor so the static Release can reach the current pool.
        /// </summary>
        private static EnemyShipPoolManager mSelf;

        /// <summary>
        /// Scratch list that Update fills and empties again in the same call.
        /// </summary>
        private List<AiShip> mBuggedOut = new List<AiShip>();

        /// <summary>
        /// These lists hold four entries each, indexed 0 Scout, 1 Fighter, 2 Heavy, 3 Commander;
        /// the load order in the constructor must match the indices used in SpawnShip.
        /// </summary>
        private List<Model> mModels = new List<Model>();
        private List<Texture2D> mTextures = new List<Texture2D>();
        private List<Texture2D> mNormals = new List<Texture2D>();
        private List<Texture2D> mGlows = new List<Texture2D>();

        /// <summary>
        /// ID of the inactive ship the next spawn will take.
        /// </summary>
        private int mNextAvailable;
        private int mMaxEnemyUnits = 13;

        /// <summary>
        /// Per-class stats. The shield values are scaled at spawn by the difficulty that
        /// UpdateDifficulty sets.
        /// </summary>
        private int mDifficulty = 1;
        /// <summary>
        /// Speeds and turn speeds are passed to the ship unscaled; only the shield values are
        /// multiplied.
        /// </summary>
        private int mScoutMaxShieldStrength = 4;
        private float mScoutMaxTurnSpeed = 0.035f;
        private float mScoutMaxSpeed = 250;

        private int mFighterMaxShieldStrength = 8;
        private float mFighterMaxTurnSpeed = 0.05f;
        private float mFighterMaxSpeed = 300;

        private int mHeavyMaxShieldStrength = 16;
        private float mHeavyMaxTurnSpeed = 0.01f;
        private float mHeavyMaxSpeed = 100;

        private int mCommanderMaxShieldStrength = 12;
        private float mCommanderMaxTurnSpeed = 0.06f;
        private float mCommanderMaxSpeed = 400;

        //used for keeping track of our enemy ships to allow us to efficiently add/remove from our list
        Dictionary<int, AiShip> mActiveEnemyShipList;
        Dictionary<int, AiShip> mInactiveEnemyShipList;

        public Dictionary<int, AiShip> ActiveEnemyShipList
        {
            get { return mActiveEnemyShipList; }
        }

        public int MaxEnemyUnits
        {
            get { return mMaxEnemyUnits; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// nextAvailableId is the caller's counter, and it comes back advanced by 20.
        /// </summary>
        public EnemyShipPoolManager(ref int nextAvailableId)
        {
            mSelf = this;
            mInactiveEnemyShipList = new Dictionary<int, AiShip>();
            mActiveEnemyShipList = new Dictionary<int, AiShip>();

            #region shared resource initialization

            

            //models - main mesh
            mModels.Add(Globals.mContentManager.Load<Model>("Models\\enemyfighter2"));
            mModels.Add(Globals.mContentManager.Load<Model>(@"Models\Ships\interceptor"));
            mModels.Add(Globals.mContentManager.Load<Model>(@"Models\Ships\bomber"));
            mModels.Add(Globals.mContentManager.Load<Model>(@"Models\Ships\commander2"));

            //textures
            mTextures.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Ships\ScoutColor"));
            mTextures.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Ships\FighterColor"));
            mTextures.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Ships\HeavyColor"));
            mTextures.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Ships\CommanderColor"));

            //normal maps
            mNormals.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Normals\ScoutNormal"));
            mNormals.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Normals\FighterNormal"));
            mNormals.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Normals\HeavyNormal"));
            mNormals.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Normals\CommanderNormal"));

            //glow maps
            mGlows.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Glow\ScoutGlow"));
            mGlows.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Glow\FighterGlow"));
            mGlows.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Glow\BomberGlow"));
            mGlows.Add(Globals.mContentManager.Load<Texture2D>(@"Textures\Glow\CommanderGlow"));

            #endregion

            //initialize 20 ships
            IncreaseSize(20, ref nextAvailableId);
        }
        #endregion

        #region Methods

        public void Update(GameTime gameTime, List<Player> playerList)
        {
            foreach (KeyValuePair<int, AiShip> item in mActiveEnemyShipList)
            {
                //do stuff
                item.Value.Update(gameTime, playerList);
                // Bugged-out ships are only collected here, because Release removes entries from
                // the active dictionary and doing that inside this foreach would throw.
                if (item.Value.BuggedOut)
                {
                    mBuggedOut.Add(item.Value);
                }
            }

            // Each pass releases and removes the first entry and then steps i back, so the loop
            // always works on index 0 and ends with the list empty.
            for (int i = 0; i < mBuggedOut.Count; ++i)
            {
                Release(mBuggedOut[i].ID);
                mBuggedOut.Remove(mBuggedOut[i]);
                --i;
            }

        }

        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (var item in mActiveEnemyShipList)
            {
                item.Value.Draw(spriteBatch);
            }
        }

        public void SpawnNext(Vector3 pos, ref int nextAvailableId, EnemyClass enemyType)
        {            
            SpawnShip(pos, ref nextAvailableId, enemyType);

            // Only this spawn path shows a wormhole; the cap-ship variants below do not.
            AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(pos, AnimatedBillboard.WORMHOLE, 0.25f, 1, 4);

            #region Check and Handle Tips

            // Pauses for the targeting tip when that tip is still listed and help tips are on.
            if (Globals.mTipDictionary.ContainsKey("Targeting") && Globals.mStorageManager.HelpTipsEnabled)
            {
                Globals.tipKey = "Targeting";
                Globals.tipPause = true;
            }

            #endregion
        }

        public void SpawnNextFromCap(Vector3 pos, ref int nextAvailableId, EnemyClass enemyType)
        {
            SpawnShip(pos, ref nextAvailableId, enemyType);
        }

        public void SpawnNextFromCapWithPodType(Vector3 pos, ref int nextAvailableId, 
            EnemyClass enemyType, POD_TYPE dropType)
        {
            AiShip nextShip = SpawnShip(pos, ref nextAvailableId, enemyType);

            // Release resets this to UNDEFINED when the ship returns to the pool.
            nextShip.DropType = dropType;
        }

        /// <summary>
        /// Sets the factor for the classes' own values, so calls do not compound. Two calls with 2
        /// leave a Scout at 8, and 0 leaves every class at 0. Only ships spawned afterwards get the
        /// new values.
        /// </summary>
        public void UpdateDifficulty(int difficulty)
        {
            mDifficulty = difficulty;
        }

        public AiShip GetShip(int id)
        {
            if (mActiveEnemyShipList.ContainsKey(id))
            {
                return mActiveEnemyShipList[id];
            }
            // Returns null for inactive or unknown IDs, including ships already released.
            return null;
        }

        /// <summary>
        /// Needs a constructed manager, since it works through mSelf; an ID that is not active is
        /// ignored, so releasing the same ship twice does nothing.
        /// </summary>
        public static void Release(int id)
        {
            EnemyShipPoolManager eSM = mSelf;

            if (eSM.ActiveEnemyShipList.ContainsKey(id))
            {
                AiShip currShip = eSM.ActiveEnemyShipList[id];
                
                currShip.Alive = false;
                currShip.DropType = POD_TYPE.UNDEFINED;

                // A bugged-out ship leaves through a wormhole with a warp sound and no explosion;
                // the flag is cleared so the ship starts clean when reused.
                if (currShip.BuggedOut)
                {
                    currShip.BuggedOut = false;
                    AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(
                        currShip.Position,
                        AnimatedBillboard.WORMHOLE, 0.25f, 1, 4);

                    Globals.mAudioManager.PlaySound("WarpIn");
                }
                else
                {
                    Globals.mAudioManager.PlaySound("Explosion",
                           currShip.Position);

                    AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(
                           currShip.Position,
                           AnimatedBillboard.EXPLOSION, 0.25f, 1, 4);
                }
                
                eSM.ActiveEnemyShipList.Remove(id);

                // The released ship becomes the next one spawned, ahead of the other inactive
                // ships.
                eSM.mNextAvailable = id;

                eSM.mInactiveEnemyShipList.Add(id, currShip);
            }
            mSelf = eSM;
        }

        public void Destruct()
        {
            // After this, Release and every method that touches the pool dictionaries throw
            // NullReferenceException.
            mActiveEnemyShipList = null;
            mInactiveEnemyShipList = null;
            mSelf = null;
        }

        private void IncreaseSize(int size, ref int id)
        {
            // Adds exactly size ships with IDs counting up from id, which is left one past the
            // last ID used.
            int numberToAdd = mActiveEnemyShipList.Count;

            numberToAdd += size;

            for (int i = mActiveEnemyShipList.Count;
                i < numberToAdd; i++)
            {
                // Each new ship starts inactive; SpawnShip sets it up through CreateShip before
                // use.
                mInactiveEnemyShipList.Add(id, new AiShip(id, 1, 0.05f, 300, null, null, null, null));

                id++;
            }

            // Points the next spawn at the first key the inactive dictionary enumerates.
            mNextAvailable = mInactiveEnemyShipList.First().Key;
        }

        private AiShip SpawnShip(Vector3 pos, ref int nextAvailableId, EnemyClass enemyType)
        {
            // Relies on mNextAvailable being inactive; the growth step below leaves at least one
            // inactive ship after every spawn.
            AiShip temp = mInactiveEnemyShipList[mNextAvailable];

            temp.Class = enemyType;

            temp.Alive = true;

            // Shield strength is the class value times mDifficulty; a Heavy at difficulty 3 gets
            // 48.
            switch (enemyType)
            {
                case EnemyClass.Scout:
                    temp.CreateShip(pos,
                                    mScoutMaxShieldStrength * mDifficulty,
                                    mScoutMaxTurnSpeed,
                                    mScoutMaxSpeed,
                                    mTextures[0],
                                    mNormals[0],
                                    mGlows[0],
                                    mModels[0]);
                    break;
                case EnemyClass.Fighter:
                    temp.CreateShip(pos,
                                     mFighterMaxShieldStrength * mDifficulty,
                                     mFighterMaxTurnSpeed,
                                     mFighterMaxSpeed,
                                     mTextures[1],
                                     mNormals[1],
                                     mGlows[1],
                                     mModels[1]);
                    break;
                case EnemyClass.Heavy:
                    temp.CreateShip(pos,
                                     mHeavyMaxShieldStrength * mDifficulty,
                                     mHeavyMaxTurnSpeed,
                                     mHeavyMaxSpeed,
                                     mTextures[2],
                                     mNormals[2],
                                     mGlows[2],
                                     mModels[2]);
                    break;
                case EnemyClass.Commander:
                    temp.CreateShip(pos,
                                     mCommanderMaxShieldStrength * mDifficulty,
                                     mCommanderMaxTurnSpeed,
                                     mCommanderMaxSpeed,
                                     mTextures[3],
                                     mNormals[3],
                                     mGlows[3],
                                     mModels[3]);
                    break;
                // An unlisted class still becomes active and alive but skips CreateShip.
                default:
                    break;
            }

            mInactiveEnemyShipList.Remove(mNextAvailable);
            mActiveEnemyShipList.Add(mNextAvailable, temp);

            if (mInactiveEnemyShipList.Count > 0)
            {
                mNextAvailable = mInactiveEnemyShipList.First().Key;
            }
            else
            {
                // With no inactive ships left the pool grows by the active count, doubling it: 20
                // active ships add 20 more, with new IDs from nextAvailableId, and IncreaseSize
                // picks the next ship to spawn.
                IncreaseSize(mActiveEnemyShipList.Count, ref nextAvailableId);
            }

            return temp;
        }
        #endregion
    }
}
