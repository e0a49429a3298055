using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities;

namespace SpaceFighter4.Managers 
{
    /// <summary>
    /// Use pools to preload large amounts of laser objects and
    /// reference them instead of reloading. This will increase performance and avoid lag spikes.
    /// </summary>
    public class LaserPoolManager
    {
        /// <summary>
        /// Key of the inactive laser that SpawnNext hands out next; it must always be a key present
        /// in mInActiveLaserList.
        /// </summary>
        private int mNextAvailable;
        private Dictionary<int, Laser> mActiveLaserList;
        private Dictionary<int, Laser> mInActiveLaserList;
        private List<int> mToBeRemoved;
        public Dictionary<int, Laser> ActiveLaserList
        {
            get { return mActiveLaserList; }
        }

        /// <summary>
        /// Static handle so SpawnNext and Release can be called without an instance; only the most
        /// recently built manager is reachable.
        /// </summary>
        private static LaserPoolManager mSelf;
        
        public LaserPoolManager(int nextAvailableId)
        {
            mSelf = this;

            mActiveLaserList = new Dictionary<int, Laser>();
            mInActiveLaserList = new Dictionary<int, Laser>();
            mToBeRemoved = new List<int>();

            // Starts with 100 lasers keyed from nextAvailableId upward, for example ids 500 to 599
            // when given 500.
            IncreaseSize(100, nextAvailableId);
        }

        public static void SpawnNext(Matrix shipWorld, Matrix localTransform, ENTITY_TYPE parentType, Vector3 targetPos, Vector3 parentVelocity)
        {
            LaserPoolManager temp = mSelf;

            // grab a laser from the pool
            Laser laser = temp.mInActiveLaserList[temp.mNextAvailable];
            laser.Alive = true; 
            laser.Fire(shipWorld, localTransform, targetPos, parentVelocity);
            laser.ParentType = parentType;
            if (parentType == ENTITY_TYPE.PlayerShip)
            {
                laser.LaserColor = new Vector3(0f, 1f, 0f);
            }
            else
            {
                laser.LaserColor = new Vector3(1f, 0f, 0f);
            }
            
            // move the laser from the inactive list to the active list with the same key
            temp.mInActiveLaserList.Remove(temp.mNextAvailable);
            // A laser keeps its id for life, moving between the two dictionaries under the same
            // key.
            temp.mActiveLaserList.Add(temp.mNextAvailable, laser);

            // if there are still some left in the inactive list, use them instead of making new ones
            if (temp.mInActiveLaserList.Count > 0)
            {
                temp.mNextAvailable = temp.mInActiveLaserList.First().Key;
            }
            // if not, extend the lists by a bunch, and then reference the first one
            else
            {
                // When the pool is empty it grows by the number now active, doubling the total;
                // 100 in use adds 100 more under fresh ids.
                temp.IncreaseSize(temp.mActiveLaserList.Count, MasterPoolManager.GetNextAvailableId());
            }

            mSelf = temp;
            if (laser.ParentType == ENTITY_TYPE.PlayerShip)
            {
                Globals.mAudioManager.PlaySound("ScaryLaser");
            }
            else
            {
                Globals.mAudioManager.PlaySound("ScaryLaser",laser.Position);
            }
        }

        public void Update(GameTime gameTime)
        {
            foreach (KeyValuePair<int, Laser> entry in mActiveLaserList)
            {
                entry.Value.Update(gameTime);
            }

            // Released lasers are only queued during updates and moved here afterwards, because
            // changing a dictionary while enumerating it throws.
            RemoveDeadLasers(); 
        }

        public void Draw(SpriteBatch spriteBatch)
        { 
            foreach (KeyValuePair<int, Laser> entry in mActiveLaserList)
            {
                Laser laser = entry.Value;
                laser.Draw(spriteBatch);
            
            }
        }

        // returns the laser object to the pool. id is its key in the active dictionary.
        public static void Release(int id)
        {
            LaserPoolManager temp = mSelf;
           
            // Throws KeyNotFoundException if id is not active, including a laser already returned
            // to the pool.
            temp.mActiveLaserList[id].Alive = false;
            // setting its life time to 0 kills the trail effect being built up. important when player dies
            temp.mActiveLaserList[id].Lifetime = 0;

            // -returning the lasers-
            // queues the laser to be moved from the active list back to the pool
            if(!temp.mToBeRemoved.Contains(id))
            {
                temp.mToBeRemoved.Add(id);
            }

            mSelf = temp;
        }
        
        private void RemoveDeadLasers()
        { 
            for (int i = 0; i < this.mToBeRemoved.Count; ++i)
            {
                // -copy value-
                // grab the key we need
                int iKey = mToBeRemoved[i];

                // -return laser-
                // it is about to be removed. this adds it back to the pool to not be called until it is fired again.
                Laser laser = mActiveLaserList[iKey];
                // Restores the lifetime that Release set to zero, ready for the next firing.
                laser.Lifetime = 3f;
                this.mInActiveLaserList.Add(iKey, laser);

                // -remove-
                // removes the element and its key from the active list
                this.mActiveLaserList.Remove(iKey);

                // -reassign mNextAvailable-
                // set the next available key to be used, starting at the front
                // in this case the value gets set to the removed laser's key. This allows assigning its spot in memory to the next usable laser.
                this.mNextAvailable = iKey;
            }

            // clear the toRemove list
            this.mToBeRemoved.Clear();
        }

        /// <summary>
        /// includes clearing out some list values so references can fall out of scope and eventually get cleaned up by garbage collection
        /// </summary>
        public void Destruct()
        {
            mInActiveLaserList = null;
            mActiveLaserList = null;
            mSelf = null;
        }

        public Laser GetLaser(int id)
        {
            // first check that this laser was in the active list
            if (mActiveLaserList.ContainsKey(id) && mActiveLaserList[id].Alive)
            {
                return mActiveLaserList[id];
            }
            else // return null if the laser is inactive
            {
                return null;
            }

        }

        /// <summary>
        /// adds more laser objects to the object pool
        /// </summary>
        private void IncreaseSize(int size, int id)
        {
            // get the proper amount to loop for
            int oldCount = this.mInActiveLaserList.Count; 
            int newSize = oldCount + size;

            // init key name
            int newIndex = id;

            // create some new lasers and throw them into the inactive list. this is the primary storage for pooling
            for (int i = oldCount; i < newSize; ++i)
            {
                this.mInActiveLaserList.Add(newIndex, new Laser(newIndex));
                ++newIndex;
            }

            // queue up the next laser to use
            this.mNextAvailable = mInActiveLaserList.First().Key;
            // Reports the first unused id so later pools or growth never reuse a key.
            MasterPoolManager.SetNextAvailableId(newIndex);
        }

    }
}
