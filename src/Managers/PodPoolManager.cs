/*
 * Keeps a pool of pod objects per type so pods are reused rather than created during play. Each
 * type has an inactive and an active dictionary keyed by id. SpawnNext moves the pod named by
 * mNextAvailable from inactive to active, Release only queues an id, and RemoveDeadPods later
 * moves the queued pods back to inactive. When a type's inactive set runs out, IncreaseSize
 * creates more pods whose ids come from MasterPoolManager's counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Entities;

namespace SpaceFighter4.Managers
{
    public class PodPoolManager
    {
        // DATA MEMBERS

        // Notes:
        //      Dictionaries instead of Lists for active/inactive
        //      (mActivePodList & mInactivePodList) to avoid
        //      indexing issues. When using Lists for those Dict, there
        //      were constant indexing issues when removing elements.
        //      Needed a quick, efficient swap of active to inactive
        //      pods. Int ID makes it easier and quicker to iterate
        //      through the list of dead pods.
        //
        public const int INITIAL_SIZE = 20, INCREASE = 5;

        /// <summary>
        /// Per type, the id of the inactive pod the next SpawnNext hands out; set by IncreaseSize,
        /// SpawnNext and RemoveDeadPods.
        /// </summary>
        private Dictionary<POD_TYPE, int> mNextAvailable;
        /// <summary>
        /// Per type, ids passed to Release that wait there until RemoveDeadPods moves their pods
        /// back to inactive.
        /// </summary>
        private Dictionary <POD_TYPE, List<int>> mToBeRemoved;
        /// <summary>
        /// A pod moves between its type's active and inactive dictionaries under the same id and is
        /// never re-created.
        /// </summary>
        private Dictionary <POD_TYPE, Dictionary<int, BasePod>> mActivePodList;
        private Dictionary <POD_TYPE, Dictionary<int, BasePod>> mInactivePodList;

        // CONSTRUCTION AND DECONSTRUCTION

        public PodPoolManager()
        {
            mNextAvailable = new Dictionary<POD_TYPE,int>();
            mToBeRemoved = new Dictionary<POD_TYPE, List<int>>();
            mActivePodList = new Dictionary <POD_TYPE, Dictionary<int, BasePod>>();
            mInactivePodList = new Dictionary<POD_TYPE, Dictionary<int, BasePod>>();


            // Only the six concrete types get entries, so UNDEFINED, and RANDOM which equals it,
            // throws KeyNotFoundException in every method that indexes these dictionaries.
            mToBeRemoved.Add(POD_TYPE.WEAPON, new List<int>());
            mToBeRemoved.Add(POD_TYPE.SHIELD, new List<int>());
            mToBeRemoved.Add(POD_TYPE.ENGINE, new List<int>());
            mToBeRemoved.Add(POD_TYPE.BIGBOMB, new List<int>());
            mToBeRemoved.Add(POD_TYPE.GRAVITY, new List<int>());
            mToBeRemoved.Add(POD_TYPE.SLOW, new List<int>());


            mActivePodList.Add(POD_TYPE.WEAPON, new Dictionary<int, BasePod>());
            mActivePodList.Add(POD_TYPE.SHIELD, new Dictionary<int, BasePod>());
            mActivePodList.Add(POD_TYPE.ENGINE, new Dictionary<int, BasePod>());
            mActivePodList.Add(POD_TYPE.BIGBOMB, new Dictionary<int, BasePod>());
            mActivePodList.Add(POD_TYPE.GRAVITY, new Dictionary<int, BasePod>());
            mActivePodList.Add(POD_TYPE.SLOW, new Dictionary<int, BasePod>());

            mInactivePodList.Add(POD_TYPE.WEAPON, new Dictionary<int, BasePod>());
            mInactivePodList.Add(POD_TYPE.SHIELD, new Dictionary<int, BasePod>());
            mInactivePodList.Add(POD_TYPE.ENGINE, new Dictionary<int, BasePod>());
            mInactivePodList.Add(POD_TYPE.BIGBOMB, new Dictionary<int, BasePod>());
            mInactivePodList.Add(POD_TYPE.GRAVITY, new Dictionary<int, BasePod>());
            mInactivePodList.Add(POD_TYPE.SLOW, new Dictionary<int, BasePod>());

            // SHIELD and WEAPON start with 20 pods each and the other four types with 10.
            // IncreaseSize also sets mNextAvailable for each type, which SpawnNext needs before
            // its first call.
            IncreaseSize(POD_TYPE.SHIELD, INITIAL_SIZE);
            IncreaseSize(POD_TYPE.WEAPON, INITIAL_SIZE);

            IncreaseSize(POD_TYPE.ENGINE, 10);
            IncreaseSize(POD_TYPE.BIGBOMB, 10);
            IncreaseSize(POD_TYPE.GRAVITY, 10);
            IncreaseSize(POD_TYPE.SLOW, 10);

        }

        // MANIPULATOR METHODS

        public BasePod SpawnNext(POD_TYPE type, Vector3 pos)
        {
            // mNextAvailable[type] must be a key in the inactive dictionary; the constructor,
            // IncreaseSize and the branch below set it that way.
            BasePod pod = mInactivePodList[type][mNextAvailable[type]];
            pod.Position = pos;
            pod.Alive = true;
            mInactivePodList[type].Remove(mNextAvailable[type]);
            mActivePodList[type].Add(mNextAvailable[type], pod);

            // Picks whichever inactive key First() returns as the next pod to spawn.
            if (mInactivePodList[type].Count > 0)
            {
                mNextAvailable[type] = mInactivePodList[type].First().Key;
            }
            else
            {
                // The inactive set is empty, so the pool grows by the current active count, which
                // doubles the type. For example, after 10 ENGINE spawns there are 10 active and 0
                // inactive, so 10 more are created.
                IncreaseSize(type, mActivePodList[type].Count);
            }

            return pod;
        }

        /// <summary>
        /// The pod stays active until RemoveDeadPods runs, and a repeat Release of the same id
        /// before then is ignored.
        /// </summary>
        public void Release(POD_TYPE type, int id)
        {
            if (!mToBeRemoved[type].Contains(id))
            {
                mToBeRemoved[type].Add(id);
            }
        }

        public void RemoveDeadPods()
        {
            int i, id;
            BasePod pod;

            foreach (POD_TYPE type in mToBeRemoved.Keys)
            {

                for (i = 0; i < mToBeRemoved[type].Count; i++)
                {
                    id = mToBeRemoved[type][i];
                    pod = mActivePodList[type][id];
                    mActivePodList[type].Remove(id);
                    mInactivePodList[type].Add(id, pod);
                    // The last id moved for a type becomes the next to spawn, so a just-released
                    // pod is reused first.
                    mNextAvailable[type] = id;
                }

                // Clearing after the loop, rather than removing inside it, keeps the index-based
                // loop valid.
                mToBeRemoved[type].Clear();
            }
        }

        public void Destruct()
        {
            // Only the two pod dictionaries are dropped; mNextAvailable and mToBeRemoved keep
            // their contents.
            mActivePodList = null;
            mInactivePodList = null;
        }

        /// <summary>
        /// Adds size new pods of the given type to its inactive dictionary.
        /// </summary>
        private void IncreaseSize(POD_TYPE type, int size)
        {
            // These bounds only decide how often each loop below runs, which is exactly size
            // times.
            int indexOfLastElement = mInactivePodList[type].Count;
            int indexOfNewLastElement = indexOfLastElement + size;
            // Ids are consecutive from MasterPoolManager's next available id. For example, a start
            // of 40 with size 10 gives ids 40 to 49 and writes back 50.
            int id = MasterPoolManager.GetNextAvailableId();

            switch(type)
            {
                case POD_TYPE.WEAPON:
                    for (int i = indexOfLastElement; i < indexOfNewLastElement; i++)
                    {
                        mInactivePodList[type].Add(id, new WeaponPod(id));
                        id++;
                    }
                    break;
                case POD_TYPE.SHIELD:
                    for (int i = indexOfLastElement; i < indexOfNewLastElement; i++)
                    {

                        mInactivePodList[type].Add(id, new ShieldPod(id));
                        id++;
                    }
                    break;
                case POD_TYPE.ENGINE:
                    for (int i = indexOfLastElement; i < indexOfNewLastElement; i++)
                    {

                        mInactivePodList[type].Add(id, new EnginePod(id));
                        id++;
                    }
                    break;
                case POD_TYPE.BIGBOMB:
                    for (int i = indexOfLastElement; i < indexOfNewLastElement; i++)
                    {

                        mInactivePodList[type].Add(id, new BigBombPod(id));
                        id++;
                    }
                    break;
                case POD_TYPE.GRAVITY:
                    for (int i = indexOfLastElement; i < indexOfNewLastElement; i++)
                    {

                        mInactivePodList[type].Add(id, new GravityPod(id));
                        id++;
                    }
                    break;
                case POD_TYPE.SLOW:
                    for (int i = indexOfLastElement; i < indexOfNewLastElement; i++)
                    {

                        mInactivePodList[type].Add(id, new SlowPod(id));
                        id++;
                    }
                    break;
            }

            // Resets the next spawn to the first inactive key, which may be an older pod rather
            // than one just created.
            mNextAvailable[type] = mInactivePodList[type].First().Key;
            // Stores the value after the last id used, so the next batch starts there.
            MasterPoolManager.SetNextAvailableId(id);
        }

    }
}
