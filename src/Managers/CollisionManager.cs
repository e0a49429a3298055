/*
 * Finds collisions quickly by sorting entities into a spatial hash of uniform grid cells, then
 * running pairwise tests only among references that share a bucket. Update drives each pass on
 * alternate calls. UpdateGrids fills mDictionary from the live player ship, AI ships, lasers,
 * pods, energy balls and capital ship. CheckCollisions turns each bucket's references back into
 * entities through getEntity. CameraCulling then sets draw flags from the first player's frustum,
 * and the table is cleared. When requested, the space station is tested separately against a list
 * built from its broad-phase sphere rather than from the hash table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Entities.SpaceDebris;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Entities.BossSpaceStation;

namespace SpaceFighter4.Managers
{
    /// <summary>
    /// Grid Hashing Collision Detection.
    /// Details on the functions in this class :
    /// http://www.gamasutra.com/features/20040611/fung_02.shtml  section :
    /// 5.3	Hashing for a Uniform Grid
    /// </summary>
    public class CollisionManager
    {
        // the hash table containing all objects keyed by its center's hashkey
        private Dictionary<uint, List<EntityReference>> mDictionary;

        // size of bounding sphere
        private int mCubeSize;

        // Hash table size, enough to map 100x100x100 grid
        private uint mMaxSizeOfHashTable;

        // for optimitzation, product is stored instead of doing division in Hash function
        private float mCubeSizeInvert;

        // no need to update every frame, used to make every other frame run whatever is encapsulated in the if block within the update function
        private bool mUpdate = true;

        //Constructor
        public CollisionManager(int gridSize)
        {
            // gridSize is the edge length of one cell in world units, and it must be positive. It
            // is inverted here and divided into 10000 below, so zero would make every cell
            // computation infinite.
            mCubeSize = gridSize;
            mCubeSizeInvert = 1.0f / (float)mCubeSize;
            // The hashed world spans 10000 units per axis, from -5000 to 5000 as offset in
            // GetHashKey. With gridSize 100 this gives 100 cells per axis and a table modulus of
            // 100 * 100 * 100 = 1,000,000.
            uint maxSizeOfAxis = (uint)(10000f / mCubeSize);
            mMaxSizeOfHashTable = (maxSizeOfAxis * maxSizeOfAxis * maxSizeOfAxis);

            // Holds references only between UpdateGrids and the Clear at the end of the same pass.
            mDictionary = new Dictionary<uint, List<EntityReference>>();
        }

        /// <summary>
        /// playerList must have at least one entry, because the first player's ship and camera
        /// frustum are read unconditionally. capitalShip may be null. spaceStation is only read
        /// when includeSpaceStation is true.
        /// </summary>
        public void Update(EnemyShipPoolManager enemyPoolManager, List<Player> playerList, LaserPoolManager laserPoolManager, List<BasePod> podList, List<SpaceDebris> spaceDebrisList, CapitalShips capitalShip, List<EnergyBall> energyList, SpaceStation spaceStation, bool includeSpaceStation)
        {
            // mUpdate flips at the end of every call, so the body runs on the first call and then
            // on every second call after it.
            if (mUpdate)
            {
                UpdateGrids(enemyPoolManager.ActiveEnemyShipList, playerList, laserPoolManager.ActiveLaserList, podList, spaceDebrisList, capitalShip, energyList);
                CheckCollisions(enemyPoolManager, playerList, laserPoolManager, podList, spaceDebrisList, capitalShip, energyList);
                CameraCulling(enemyPoolManager.ActiveEnemyShipList, playerList, laserPoolManager.ActiveLaserList, spaceDebrisList, capitalShip, energyList);
                // Clearing after culling makes the next pass rebuild every bucket from current
                // positions. Without it, references from earlier passes would be paired and tested
                // again.
                mDictionary.Clear();

                // space station not updated every frame
                if (includeSpaceStation)
                {
                    // This sits inside the alternate-call gate, so the station is checked only on
                    // active passes where the caller also set includeSpaceStation. It does not
                    // read the hash table, which has just been cleared.
                    List<EntityReference> eligibleEnts = GenerateSpaceStationCollisionList(laserPoolManager.ActiveLaserList, playerList, podList, spaceStation);
                    CheckCollisionsSpaceStation(eligibleEnts, laserPoolManager, playerList, podList, spaceStation);
                }                    
            }
            mUpdate = !mUpdate;
        }

        private void UpdateGrids(Dictionary<int, AiShip> enemyShipList, List<Player> playerList, Dictionary<int, Laser> laserList,
            List<BasePod> podList, List<SpaceDebris> spaceDebrisList, CapitalShips capitalShip, List<EnergyBall> energyList)
        {
            // One reference object is reused for every registration. Each Register method
            // overwrites mType, and mId where needed, before adding it to a bucket.
            EntityReference entRef = new EntityReference();

            //Players
            if (playerList[0].PlayerShip.Alive)
                RegisterDictionaryEntity(playerList[0].PlayerShip, entRef);

            //AIShips
            foreach (var obj in enemyShipList)
            {
                // Only live AI ships are registered. Each is keyed by the cell holding its
                // position and identified by its pool ID for later lookup.
                if (obj.Value.Alive)
                    RegisterDictionaryEntity(obj.Value, entRef);
            }

            // project lasers
            foreach (var obj in laserList)
            {
                if (obj.Value.Alive)
                    RegisterDictionaryEntity(obj.Value, entRef);
            }

            // pods
            for (int i = 0; i < podList.Count; i++)
            {
                if (podList[i].Alive)
                {
                    // Pods are identified by their index in podList, not by an ID, so getEntity
                    // reads podList[mId]. The list must not be reordered between this registration
                    // and CheckCollisions.
                    entRef.mId = i;
                    RegisterListEntity(podList[i], entRef);
                }
            }

            // energy balls
            for (int i = 0; i < energyList.Count; i++)
            {
                if (energyList[i].Alive)
                {
                    // Energy balls use the same index scheme as pods, resolved through
                    // energyList[mId].
                    entRef.mId = i;
                    RegisterListEntity(energyList[i], entRef);
                }                
            }

            // capital ship
            if (capitalShip != null && capitalShip.Alive)
            {
                // The capital ship is registered once per part, so its parts can occupy several
                // cells at once.
                RegisterCapitalShip(capitalShip, entRef);
            }                
        }

        // function to add ship to its correct cell in grid
        private void RegisterDictionaryEntity(Entity ent, EntityReference entRef)
        {
            // Entities held in a pool dictionary carry their own ID, which getEntity passes to
            // GetShip or GetLaser.
            entRef.mType = ent.EntityType;
            entRef.mId = ent.ID;

            AddObjectToList(GetHashKey(ent.Position), entRef);
        }

        private void RegisterListEntity(Entity ent, EntityReference entRef)
        {
            // mId is left as the caller set it, which is the entity's list index.
            entRef.mType = ent.EntityType;

            AddObjectToList(GetHashKey(ent.Position), entRef);
        }

        private void RegisterDebris(SpaceDebris debris, EntityReference entRef)
        {
            // Adds one reference per bounding sphere, so a large piece occupies every cell that
            // one of its sphere centers falls in. mId is not changed here.
            entRef.mType = ENTITY_TYPE.SpaceDebris;
           
            foreach (BoundingSphere b in debris.BoundingSphereList)
            {
                AddObjectToList(GetHashKey(b.Center), entRef);                
            }
        }

        private void RegisterCapitalShip(CapitalShips capitalShip, EntityReference entRef)
        {
            entRef.mType = capitalShip.EntityType;
            // i numbers the parts in order: body spheres first, then live turrets, then the weak
            // point. With 3 spheres and 2 live turrets, the weak point gets mId 5. getEntity
            // returns the whole capital ship for any of these, whatever the mId.
            int i = 0;
            foreach (BoundingSphere b in capitalShip.BoundingSphereList)
            {
                entRef.mId = i;
                AddObjectToList(GetHashKey(b.Center), entRef);
                i++;
            }
            // adding turrets
            foreach (Turret t in capitalShip.TurretList)
            {
                if (t.Alive)
                {
                    entRef.mId = i;
                    AddObjectToList(GetHashKey(t.BoundingSphere.Center), entRef);
                    i++;
                }
            }
            // adding weak point
            entRef.mId = i;
            AddObjectToList(GetHashKey(capitalShip.WeakPoint.Center), entRef);
        }
        // hash function, maps the centerpoint coordinate to its grid cell
        private uint GetHashKey(Vector3 pos)
        {            
            // Each axis is shifted by 5000, scaled by the inverse cell size and truncated to a
            // cell index. With gridSize 100, the origin gives index 50 on every axis, and X = 149
            // gives (5149 * 0.01) = 51.
            uint xAxis = (uint)((pos.X + 5000f) * mCubeSizeInvert);
            uint yAxis = (uint)((pos.Y + 5000f) * mCubeSizeInvert);
            uint zAxis = (uint)((pos.Z + 5000f) * mCubeSizeInvert);
            // Multiplication binds tighter than ^, so each cell index is multiplied by its
            // constant before the three products are XORed together.
            uint hashKey = xAxis * 73856093 ^ yAxis * 19349663 ^ zAxis * 83492791;  // they are prime numbers, thats why we multiple them together
            // The modulus keeps keys in 0 to mMaxSizeOfHashTable - 1. Distinct cells can still
            // share a key, so CheckCollision on each pair makes the final decision.
            return (hashKey % mMaxSizeOfHashTable);
        }

        private List<EntityReference> GenerateSpaceStationCollisionList(Dictionary<int, Laser> laserList, List<Player> playerList,
             List<BasePod> podList, SpaceStation spaceStation)
        {
            List<EntityReference> eligibleEnts = new List<EntityReference>();
            // An entity qualifies only if its position lies inside this sphere with a result of
            // ContainmentType.Contains.
            BoundingSphere spaceStationSphere = spaceStation.BroadPhaseSphere;

            EntityReference entRef = new EntityReference();
            // project lasers
            foreach (var obj in laserList)
            {
                // Only live lasers whose ParentType is PlayerShip are collected. Lasers from other
                // sources never reach the station through this list.
                if (obj.Value != null && obj.Value.Alive && obj.Value.ParentType == ENTITY_TYPE.PlayerShip && spaceStationSphere.Contains(obj.Value.Position) == ContainmentType.Contains)
                {
                    entRef.mId = obj.Value.ID;
                    entRef.mType = obj.Value.EntityType;
                    eligibleEnts.Add(entRef);                    
                }
            }

            // player
            PlayerShip playerShip = playerList[0].PlayerShip;
            if (spaceStationSphere.Contains(playerShip.Position) == ContainmentType.Contains)
            {
                entRef.mId = playerShip.ID;
                entRef.mType = playerShip.EntityType;
                eligibleEnts.Add(entRef);
            }

            // pods
            for (int i = 0; i < podList.Count; i++)
            {
                // Pods qualify only while they are neither collectible nor attached to a ship.
                // They are identified by list index, as in UpdateGrids.
                if(!podList[i].IsCollectible && !podList[i].AttachedToShip() && spaceStationSphere.Contains(podList[i].Position) == ContainmentType.Contains)
                {
                    entRef.mId = i;
                    entRef.mType = podList[i].EntityType;
                    eligibleEnts.Add(entRef);
                }
            }

            return eligibleEnts;
        }

        //Function to add the Object to its Specific Grid
        private void AddObjectToList(uint key, EntityReference entRef)
        {
            //Checks for its designated location in the hashtable
            if (!mDictionary.ContainsKey(key))
            {
                // The first reference for a key creates its bucket, and later references with that
                // key append to it. A bucket can therefore mix entities from different cells whose
                // keys matched.
                mDictionary.Add(key, new List<EntityReference> { entRef });
            }
            //if it already exists, add it to the list/bucket
            else
            {
                mDictionary[key].Add(entRef);
            }
        }

        //Function to check for Collisions, does it in different areas
        private void CheckCollisions(EnemyShipPoolManager enemyPoolManager, List<Player> playerList, LaserPoolManager laserPoolManager, List<BasePod> podList, 
            List<SpaceDebris> spaceDebrisList, CapitalShips capitalShip, List<EnergyBall> energyList)
        {
            // Buckets holding a single reference have nothing to pair and are skipped by the Count
            // check.
            foreach (var itr in mDictionary)
            {
                List<EntityReference> items = itr.Value;

                //Checks if bucket contains more than one object instance, indiciating a potential collision
                if (items.Count > 1)
                {
                    //more than one instance within the slot
                    for (int i = 0; i < items.Count; i++)
                    {
                        // getEntity returns null for a capital-ship reference when capitalShip is
                        // null, and any null result is skipped rather than compared.
                        Entity a = getEntity(items[i], enemyPoolManager, playerList, laserPoolManager, podList, spaceDebrisList, capitalShip, energyList);
                        if (a != null) // double check just incase
                        { 
                            // j starts after i, so each unordered pair in a bucket is visited
                            // once. With 3 references this visits (0,1), (0,2) and (1,2).
                            for (int j = i + 1; j < items.Count; j++)
                            {
                                Entity b = getEntity(items[j], enemyPoolManager, playerList, laserPoolManager, podList, spaceDebrisList, capitalShip, energyList);                                
                                // The entity with the lower ENTITY_TYPE value runs CheckCollision
                                // and receives collide, so each mixed-type pair is handled from
                                // one side only. Pairs of the same type match neither branch and
                                // are never tested.
                                if (b != null)  // double check just incase
                                {
                                    // only compare based off of entity type: the smaller constant is always used as the first check, all that matters is the height of the object not the types compared against
                                    // Example: AIShip checking for collison against Player Ship is the same as Player Ship to AIShip
                                    if (a.EntityType < b.EntityType)
                                    {
                                        if (a.CheckCollision(b))
                                            a.collide(b);
                                    }
                                    else if (((int)a.EntityType > (int)b.EntityType))
                                    {
                                        if (b.CheckCollision(a))
                                            b.collide(a);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void CheckCollisionsSpaceStation(List<EntityReference> eligibleEnts, LaserPoolManager laserPoolManager, List<Player> playerList, List<BasePod> podList, SpaceStation spaceStation)
        {
            for (int i = 0; i < eligibleEnts.Count; i++)
            {
                // Nulls are passed for the AI ship pool, debris, capital ship and energy list. The
                // eligible list holds only lasers, the player ship and pods, and getEntity touches
                // only the argument for each reference's type.
                Entity entity = getEntity(eligibleEnts[i], null, playerList, laserPoolManager, podList, null, null, null);
                spaceStation.Collide(entity);
            }
        }

        // returns entity based off of entity reference
        private Entity getEntity(EntityReference er, EnemyShipPoolManager epm, List<Player> playerlist, LaserPoolManager laserPoolManager, 
            List<BasePod> podList, List<SpaceDebris> spaceDebrisList, CapitalShips capitalShip, List<EnergyBall> energyList)
        {
            // Pooled types are resolved by mId through their manager, and listed types by index.
            // The player ship always comes from the first player. Any type without a case throws
            // NotSupportedException.
            switch (er.mType)
            {
                case ENTITY_TYPE.AIShip:
                    return epm.GetShip(er.mId);
                case ENTITY_TYPE.PlayerShip:
                    return playerlist[0].PlayerShip;
                case ENTITY_TYPE.Laser:
                    return laserPoolManager.GetLaser(er.mId);
                case ENTITY_TYPE.Pod:
                    return podList[er.mId];
                case ENTITY_TYPE.CapitalShip:
                    if (capitalShip != null)
                        return capitalShip;
                    return null;
                case ENTITY_TYPE.Energy:                    
                    return energyList[er.mId];
                default:
                    throw new System.NotSupportedException();
            }            
        }

        //Culls all the entities if they are not within the cameras scope, allows for better performance in comparison to not culling the universe
        private void CameraCulling(Dictionary<int, AiShip> enemyShipList, List<Player> playerList, Dictionary<int, Laser> laserList, List<SpaceDebris> spaceDebrisList, CapitalShips capitalShip, List<EnergyBall> energyList)
        {
            // Only the first player's camera frustum is used. A live entity's IsDrawn becomes true
            // when its bounding sphere intersects the frustum and false otherwise. Entities that
            // are not alive keep their previous flag.
            BoundingFrustum frustum = playerList[0].CameraFrustum;

            // enemies
            foreach (var obj in enemyShipList)
            {
                Ship s = obj.Value;
                if (s.Alive)
                {
                    if (frustum.Intersects(s.BoundingSphere) == false)
                    {
                        s.IsDrawn = false;
                        continue;
                    }
                    else
                    {
                        s.IsDrawn = true;
                    }                    
                }
            }

            // lasers
            foreach (var obj in laserList)
            {
                Laser s = obj.Value;
                if (s.Alive)
                {
                    if (frustum.Intersects(s.BoundingSphere) == false)
                    {
                        s.IsDrawn = false;
                        continue;
                    }
                    else
                    {
                        s.IsDrawn = true;
                    }
                }
            }

            // space debris
            foreach (var s in spaceDebrisList)
            {
                if (s.Alive)
                {
                    if (frustum.Intersects(s.BoundingSphere) == false)
                    {
                        s.IsDrawn = false;
                        continue;
                    }
                    else
                    {
                        s.IsDrawn = true;
                    }
                }
            }

            // energy balls
            foreach (var s in energyList)
            {
                if (s.Alive)
                {
                    if (frustum.Intersects(s.BoundingSphere) == false)
                    {
                        s.IsDrawn = false;
                        continue;
                    }
                    else
                    {
                        s.IsDrawn = true;
                    }
                }
            }

            // capital ship
            if(capitalShip != null && capitalShip.Alive)
            {
                // The capital ship is culled by its single overall BoundingSphere, not by the part
                // spheres used for hashing.
                if (frustum.Intersects(capitalShip.BoundingSphere) == false)
                {
                    capitalShip.IsDrawn = false;
                    return;
                }
                else
                {
                    capitalShip.IsDrawn = true;
                }

            }
        }
    }
}
