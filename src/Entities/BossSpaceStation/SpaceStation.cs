/*
 * Runs a multi-part boss station made of an outer ring, an inner ring and two pillars, fought in
 * the order OuterRing, InnerRing, Core. The constructor loads the shared content and builds the
 * four parts, and SpawnAt then places them and builds the bounding volumes that Collide uses to
 * pick which part to test. Each Update raises a one-frame enemy-spawn pulse on a timer and runs
 * the AI of the current phase. Collide sends each hit to one part and moves to the next phase once
 * no section of the current ring is alive. AddTargets and Draw expose only the parts that matter
 * in the current phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Entities;

namespace SpaceFighter4.Entities.BossSpaceStation
{
    public class SpaceStation
    {
        /// <summary>
        /// Weight of the lower pillar's shield in GetShieldPercentage; at 1 it counts the same as
        /// one ring section.
        /// </summary>
        private const int PILAR_HEALTH_RATIO = 1;
        private bool mSpawnEnemies;
        private bool mAlive;
        /// <summary>
        /// Holds 1 / (1 + outer sections + inner sections), set in Initialize, where the 1 stands
        /// for the lower pillar. GetShieldPercentage multiplies by it instead of dividing on every
        /// call.
        /// </summary>
        private float mInvertedNumberPieces;
        /// <summary>
        /// Milliseconds of game time between enemy-spawn pulses, so 20000 gives one pulse about
        /// every 20 seconds.
        /// </summary>
        private float mSpawnInterval = 20000;
        /// <summary>
        /// Game time gathered since SpawnAt. Update adds to it only on frames when the spawn flag
        /// was off.
        /// </summary>
        private TimeSpan mCurrentElapsedTime = TimeSpan.Zero;
        private SpaceStationPhase mCurrentPhase;
        private StationRing mOuterRing;
        private StationRing mInnerRing;
        private StationPillar mUpperPillar;
        private StationPillar mLowerPillar;
        private POD_TYPE mSpawnPodType;
        /// <summary>
        /// Millisecond value of mCurrentElapsedTime at the last pulse. The next pulse fires once
        /// the gap reaches mSpawnInterval.
        /// </summary>
        private float mPrevSpawnTime;

        private Model mOuterRingModel;
        private Model mInnerRingModel;
        private Model mUpperPillarModel;
        private Model mLowerPillarModel;

        private Texture2D mOuterRingTexture;
        private Texture2D mInnerRingTexture;
        private Texture2D mUpperPillarTexture;
        private Texture2D mLowerPillarTexture;

        private Texture2D mOuterRingNormal;
        private Texture2D mInnerRingNormal;
        private Texture2D mUpperPillarNormal;
        private Texture2D mLowerPillarNormal;

        private Texture2D mOuterRingGlow;
        private Texture2D mInnerRingGlow;
        private Texture2D mUpperPillarGlow;
        private Texture2D mLowerPillarGlow;

        /// <summary>
        /// Initialize loads content, so Globals.mContentManager must be ready before a station is
        /// built. The station stays inactive until SpawnAt is called.
        /// </summary>
        public SpaceStation()
        {
            mCurrentPhase = SpaceStationPhase.NONE;
            mSpawnPodType = POD_TYPE.GRAVITY;
            mAlive = false;
            mSpawnEnemies = false;
            Initialize();
        }

        /// <summary>
        /// Reads the upper pillar's spawn point, so the hangar follows wherever that pillar was
        /// placed.
        /// </summary>
        public Vector3 GetHangarLocation()
        {
            return mUpperPillar.SpawnLocations;
        }

        /// <summary>
        /// Sphere of radius 1300 around the spawn position, built in SpawnAt; before the first
        /// spawn it is the default value.
        /// </summary>
        public BoundingSphere BroadPhaseSphere
        {
            get { return mBroadPhaseSphere; }
        }

        public POD_TYPE SpawnPodType
        {
            get { return mSpawnPodType; }
        }

        /// <summary>
        /// Stays true for a single Update after each pulse, so a caller that polls once per frame
        /// sees a one-shot trigger.
        /// </summary>
        public bool SpawnEnemies
        {
            get { return mSpawnEnemies; }
        }

        public bool Alive
        {
            get { return mAlive; }
        }

        private BoundingSphere mBroadPhaseSphere;
        /// <summary>
        /// Axis-aligned boxes, built in SpawnAt, that Collide uses to choose which ring's sections
        /// to test against an entity.
        /// </summary>
        private BoundingBox mOuterBox;
        private BoundingBox mInnerBox;

        public SpaceStationPhase CurrentPhase
        {
            get { return mCurrentPhase; }
        }

        /// <summary>
        /// Adds up the shields of living ring sections and of the lower pillar, then scales by
        /// mInvertedNumberPieces. Dead pieces still count in the divisor, so they pull the result
        /// down as zeros. The upper pillar is not counted. Example: with 7 pieces in total and
        /// three alive at 0.5 each, the result is 1.5 / 7 ≈ 0.214.
        /// </summary>
        public float GetShieldPercentage()
        {
            float shieldPercentage = 0.0f;
            foreach (RingSection pieces in mOuterRing.Sections)
            {
                if (pieces.IsAlive)
                {
                    shieldPercentage += pieces.GetShieldPercentage();
                }
            }

            foreach (RingSection pieces in mInnerRing.Sections)
            {
                if (pieces.IsAlive)
                {
                    shieldPercentage += pieces.GetShieldPercentage();
                }
            }

            if (mLowerPillar.IsAlive)
            {
                shieldPercentage += mLowerPillar.GetShieldPercentage() * PILAR_HEALTH_RATIO;
            }

            return (shieldPercentage * mInvertedNumberPieces);
        }

        /// <summary>
        /// Clears only the station-level state. Ring, pillar, timer and bounding data stay as they
        /// are until the next SpawnAt sets them again.
        /// </summary>
        public void Reset()
        {
            mSpawnEnemies = false;
            mAlive = false;
            mCurrentPhase = SpaceStationPhase.NONE;
            mSpawnPodType = POD_TYPE.GRAVITY;
        }

        /// <summary>
        /// Only clears mAlive and leaves the phase as it is. Draw tests mAlive before the phase, so
        /// it will not throw here.
        /// </summary>
        public void ReleaseSpaceStation()
        {
            mAlive = false;
        }

        /// <summary>
        /// Adds only the parts that can be attacked in the current phase. OuterRing adds living
        /// outer sections. InnerRing adds living inner sections and their turrets. Core adds the
        /// lower pillar and the upper pillar's turrets, but not the upper pillar itself. NONE adds
        /// nothing. Dictionary.Add throws if an id is already a key, so the caller must not add the
        /// same station twice into one dictionary.
        /// </summary>
        public void AddTargets(Dictionary<int, AiShip> targetList)
        {
            switch (mCurrentPhase)
            {
                case SpaceStationPhase.OuterRing:
                    foreach (RingSection pieces in mOuterRing.Sections)
                    {
                        if (pieces.IsAlive)
                        {
                            targetList.Add(pieces.ShipId, pieces);
                        }
                    }

                    break;

                case SpaceStationPhase.InnerRing:
                    foreach (RingSection pieces in mInnerRing.Sections)
                    {
                        if (pieces.IsAlive)
                        {
                            targetList.Add(pieces.ShipId, pieces);

                            // Turrets are added only for sections that are still alive, so a
                            // destroyed section's turrets stop being targets.
                            List<Turret> turrets = pieces.GetSpaceStationTurrets();
                            for (int i = 0; i < turrets.Count; ++i)
                            {
                                targetList.Add(turrets[i].ID, turrets[i]);
                            }
                        }
                    }

                    break;

                case SpaceStationPhase.Core:
                    if (mLowerPillar.IsAlive)
                    {
                        targetList.Add(mLowerPillar.ShipId, mLowerPillar);
                    }

                    if (mUpperPillar.IsAlive)
                    {
                        List<Turret> turrets = mUpperPillar.GetSpaceStationTurrets();
                        for (int i = 0; i < turrets.Count; ++i)
                        {
                            targetList.Add(turrets[i].ID, turrets[i]);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Picks the same parts as the dictionary overload. A list allows duplicates, so repeated
        /// calls add the parts again.
        /// </summary>
        public void AddTargets(List<AiShip> targetList)
        {
            switch (mCurrentPhase)
            {
                case SpaceStationPhase.OuterRing:
                    foreach (RingSection pieces in mOuterRing.Sections)
                    {
                        if (pieces.IsAlive)
                        {
                            targetList.Add(pieces);
                        }
                    }

                    break;
                case SpaceStationPhase.InnerRing:
                    foreach (RingSection pieces in mInnerRing.Sections)
                    {
                        if (pieces.IsAlive)
                        {
                            targetList.Add(pieces);

                            List<Turret> turrets = pieces.GetSpaceStationTurrets();
                            for (int i = 0; i < turrets.Count; ++i)
                            {
                                targetList.Add(turrets[i]);
                            }
                        }
                    }

                    break;
                case SpaceStationPhase.Core:
                    if (mLowerPillar.IsAlive)
                    {
                        targetList.Add(mLowerPillar);
                    }

                    if (mUpperPillar.IsAlive)
                    {
                        List<Turret> turrets = mUpperPillar.GetSpaceStationTurrets();
                        for (int i = 0; i < turrets.Count; ++i)
                        {
                            targetList.Add(turrets[i]);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The station starts in the OuterRing phase, and only the outer ring's weak points are
        /// enabled here. The inner ring's weak points are enabled later, when its phase begins.
        /// mSpawnEnemies starts true, so one pulse fires at spawn; the first Update clears it, and
        /// timed pulses then follow.
        /// </summary>
        public void SpawnAt(Vector3 pos, int difficulty, List<Player> playerList)
        {
            mAlive = true;
            mSpawnEnemies = true;
            mCurrentPhase = SpaceStationPhase.OuterRing;
            mSpawnPodType = POD_TYPE.GRAVITY;

            mOuterRing.SpawnAt(pos, difficulty, playerList);
            mOuterRing.EnableWeakPoints();
            
            mInnerRing.SpawnAt(pos, difficulty, playerList);
            mUpperPillar.SpawnAt(pos, difficulty);
            mLowerPillar.SpawnAt(pos, difficulty);

            // The sphere and both boxes are centred on pos. The outer box spans ±1100 in X and Z
            // and the inner box ±600, both from -100 to +200 in Y. The inner box lies inside the
            // outer one.
            mBroadPhaseSphere = new BoundingSphere(pos, 1300.0f);
            mOuterBox = new BoundingBox(new Vector3(pos.X - 1100.0f, pos.Y - 100.0f, pos.Z - 1100.0f), new Vector3(pos.X + 1100.0f, pos.Y + 200.0f, pos.Z + 1100.0f));
            mInnerBox = new BoundingBox(new Vector3(pos.X - 600.0f, pos.Y - 100.0f, pos.Z - 600.0f), new Vector3(pos.X + 600.0f, pos.Y + 200.0f, pos.Z + 600.0f));

            // Restart the pulse timer so the first timed pulse comes one full interval after
            // spawning.
            mCurrentElapsedTime = TimeSpan.Zero;
            mPrevSpawnTime = 0.0f; 
        }

        public void Update(GameTime gameTime, List<Player> playerList)
        {
            if (mAlive)
            {
                // Time builds up only while the flag is off. When the gap reaches 20000 ms the
                // flag turns on, and the next frame turns it off without adding that frame's time.
                // Example: the pulse fires on the frame elapsed time reaches 20000, and the next
                // fires once it reaches 40000.
                if (!mSpawnEnemies)
                {
                    mCurrentElapsedTime += gameTime.ElapsedGameTime;
                    float currentElapsedTime = (float)mCurrentElapsedTime.TotalMilliseconds;
                    if (currentElapsedTime - mPrevSpawnTime >= mSpawnInterval)
                    {
                        mSpawnEnemies = true;
                        mPrevSpawnTime = (float)currentElapsedTime;
                    }
                }
                else
                {
                    mSpawnEnemies = false;
                }

                switch (mCurrentPhase)
                {
                    case SpaceStationPhase.NONE:
                        break;

                    case SpaceStationPhase.OuterRing:
                        if (mOuterRing.Alive)
                        {
                            mOuterRing.UpdateOuterRingAi(gameTime, playerList);
                        }
                        else
                        {
                            // Moves to InnerRing, which relies on SpaceStationPhase having
                            // InnerRing right after OuterRing. This branch also covers an outer
                            // ring that died without a weak-point hit handled in Collide.
                            mCurrentPhase += 1;
                            mInnerRing.EnableWeakPoints();
                            mSpawnPodType = POD_TYPE.BIGBOMB;

                            // Clears weak-point flags left on outer sections so they have no
                            // effect once the outer ring is gone.
                            for (int i = 0; i < mOuterRing.Sections.Count; ++i)
                            {
                                mOuterRing.Sections[i].WeakPointHit = false;
                            }
                        }

                        break;

                    // Leaving InnerRing for Core happens only in Collide, when the last inner
                    // section falls.
                    case SpaceStationPhase.InnerRing:
                        mInnerRing.UpdateInnerRingAi(gameTime, playerList);

                        break;

                    case SpaceStationPhase.Core:
                        mLowerPillar.Update(gameTime, playerList);
                        mUpperPillar.Update(gameTime, playerList);

                        break;
                }
            }
        }

        /// <summary>
        /// Each phase draws only what is still standing: OuterRing draws every part, InnerRing
        /// drops the outer ring, and Core draws only the pillars. The goto lets InnerRing share
        /// Core's pillar and turret drawing.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (mAlive)
            {
                switch (mCurrentPhase)
                {
                    case SpaceStationPhase.OuterRing:
                        mOuterRing.Draw(spriteBatch);
                        mInnerRing.Draw(spriteBatch);
                        mInnerRing.DrawTurret(spriteBatch);
                        mUpperPillar.Draw(spriteBatch);
                        mLowerPillar.Draw(spriteBatch);

                        break;

                    case SpaceStationPhase.InnerRing:
                        mInnerRing.Draw(spriteBatch);
                        mInnerRing.DrawTurret(spriteBatch);

                        goto case SpaceStationPhase.Core;

                    case SpaceStationPhase.Core:
                        mUpperPillar.Draw(spriteBatch);
                        mUpperPillar.DrawTurret(spriteBatch);
                        mLowerPillar.Draw(spriteBatch);

                        break;

                    case SpaceStationPhase.NONE:
                        // A live station must always be in a real phase; SpawnAt sets OuterRing
                        // before mAlive can be true.
                        throw new Exception("Space station cannot be alive and have SpaceStationPhase.NONE");
                }
            }

        }

        /// <summary>
        /// Tests the pillars first, then the inner box before the outer box. Because the inner box
        /// lies inside the outer one, an entity inside it is never tested against outer sections.
        /// Only the first section that reports a collision takes the hit, because the loops break.
        /// </summary>
        public void Collide(Entity entity)
        {
            if (entity != null && entity.Alive && mAlive)
            {
                switch (mCurrentPhase)
                {
                    case SpaceStationPhase.OuterRing:
                        if (mUpperPillar.CheckCollision(entity))
                        {
                            mUpperPillar.Collide(entity);
                        }
                        else if (mLowerPillar.CheckCollision(entity))
                        {
                            mLowerPillar.Collide(entity);
                        }
                        else if(mInnerBox.Contains(entity.Position) == ContainmentType.Contains)
                        {
                            for (int i = 0; i < mInnerRing.Sections.Count; ++i)
                            {
                                if (mInnerRing.Sections[i].CheckCollision(entity))
                                {
                                    mInnerRing.Sections[i].Collide(entity);
                                    break;
                                }
                            }
                        }
                        else if (mOuterBox.Contains(entity.Position) == ContainmentType.Contains)
                        {
                            for (int i = 0; i < mOuterRing.Sections.Count; ++i)
                            {
                                if (mOuterRing.Sections[i].CheckCollision(entity))
                                {
                                    mOuterRing.Sections[i].Collide(entity);

                                    // After a weak-point hit, scan every outer section. The scan
                                    // stops at the first one still alive, so aliveWeaknesses ends
                                    // false only when none are alive. Example: one living section
                                    // keeps the phase. Resetting WeakPointHit afterwards lets the
                                    // next weak-point hit run the check again.
                                    if (mOuterRing.Sections[i].WeakPointHit)
                                    {
                                        bool aliveWeaknesses = false;
                                        for (int j = 0; j < mOuterRing.Sections.Count; ++j)
                                        {
                                            aliveWeaknesses = mOuterRing.Sections[j].Alive;
                                            if (aliveWeaknesses)
                                            {
                                                break;
                                            }
                                        }

                                        if (!aliveWeaknesses)
                                        {
                                            // Marking the ring dead here keeps Update from running
                                            // its own outer-ring change, because the phase has
                                            // already moved to InnerRing.
                                            mOuterRing.Alive = false;
                                            mCurrentPhase += 1;
                                            mInnerRing.EnableWeakPoints();
                                            mSpawnPodType = POD_TYPE.BIGBOMB;
                                        }

                                        mOuterRing.Sections[i].WeakPointHit = false;
                                    }

                                    break;
                                }
                            }
                        }

                        break;

                    case SpaceStationPhase.InnerRing:
                        if (mUpperPillar.CheckCollision(entity))
                        {
                            mUpperPillar.Collide(entity);
                        }
                        else if (mLowerPillar.CheckCollision(entity))
                        {
                            mLowerPillar.Collide(entity);
                        }
                        else if (mInnerBox.Contains(entity.Position) == ContainmentType.Contains)
                        {
                            for (int i = 0; i < mInnerRing.Sections.Count; ++i)
                            {
                                if (mInnerRing.Sections[i].CheckCollision(entity))
                                {
                                    mInnerRing.Sections[i].Collide(entity);     

                                    if (mInnerRing.Sections[i].WeakPointHit)
                                    {
                                        bool aliveWeaknesses = false;
                                        for (int j = 0; j < mInnerRing.Sections.Count; ++j)
                                        {
                                            aliveWeaknesses = mInnerRing.Sections[j].Alive;
                                            if (aliveWeaknesses)
                                            {
                                                break;
                                            }
                                        }

                                        if (!aliveWeaknesses)
                                        {
                                            mInnerRing.Alive = false;
                                            mCurrentPhase += 1;
                                            // Entering Core opens the lower pillar's weak point
                                            // and moves the pillar, and the pods change to SLOW.
                                            mLowerPillar.EnableWeakPoint();
                                            mLowerPillar.MovePillar(1.0f, 150.0f);
                                            mSpawnPodType = POD_TYPE.SLOW;
                                        }

                                        mInnerRing.Sections[i].WeakPointHit = false;
                                    }

                                    break;
                                }
                            }
                        }

                        break;

                    case SpaceStationPhase.Core:
                        if (mUpperPillar.CheckCollision(entity))
                        {
                            mUpperPillar.Collide(entity);
                        }
                        else if (mLowerPillar.CheckCollision(entity))
                        {
                            mLowerPillar.Collide(entity);

                            // The station dies only when the lower pillar is no longer alive and
                            // its weak point was hit. The upper pillar is then destroyed with it,
                            // and Update, Draw, Collide and AddTargets-driven play all stop acting
                            // on the station.
                            if (mLowerPillar.WeakPointHit && !mLowerPillar.Alive)
                            {
                                mUpperPillar.Destroy();
                                mAlive = false;
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Each part is given its own fields, but all four use the same hull, normal and glow asset
        /// names. The ContentManager returns its cached object for a repeated name rather than
        /// loading it again.
        /// </summary>
        private void Initialize()
        {
            mOuterRingModel = Globals.mContentManager.Load<Model>(@"Models\SpaceStation\SSOuterRingSection");
            mInnerRingModel = Globals.mContentManager.Load<Model>(@"Models\SpaceStation\SSInnerRingSection1");
            mUpperPillarModel = Globals.mContentManager.Load<Model>(@"Models\SpaceStation\SSCentralShaft");
            mLowerPillarModel = Globals.mContentManager.Load<Model>(@"Models\SpaceStation\SSExtension");

            mOuterRingTexture = Globals.mContentManager.Load<Texture2D>(@"Screens\Hull");
            mInnerRingTexture = Globals.mContentManager.Load<Texture2D>(@"Screens\Hull");
            mUpperPillarTexture = Globals.mContentManager.Load<Texture2D>(@"Screens\Hull");
            mLowerPillarTexture = Globals.mContentManager.Load<Texture2D>(@"Screens\Hull");

            mOuterRingNormal = Globals.mContentManager.Load<Texture2D>(@"Textures\Normals\NoNormal");
            mInnerRingNormal = Globals.mContentManager.Load<Texture2D>(@"Textures\Normals\NoNormal");
            mUpperPillarNormal = Globals.mContentManager.Load<Texture2D>(@"Textures\Normals\NoNormal");
            mLowerPillarNormal = Globals.mContentManager.Load<Texture2D>(@"Textures\Normals\NoNormal");

            mOuterRingGlow = Globals.mContentManager.Load<Texture2D>(@"Textures\Glow\SSGlow");
            mInnerRingGlow = Globals.mContentManager.Load<Texture2D>(@"Textures\Glow\SSGlow");
            mUpperPillarGlow = Globals.mContentManager.Load<Texture2D>(@"Textures\Glow\SSGlow");
            mLowerPillarGlow = Globals.mContentManager.Load<Texture2D>(@"Textures\Glow\SSGlow");

            // The parts are built only after their models and textures are loaded, because the
            // constructors take them as arguments.
            mOuterRing = new StationRing(3, mOuterRingModel, mOuterRingTexture, mOuterRingNormal, mOuterRingGlow, LargeType.OuterRing, 3000);
            mInnerRing = new StationRing(2, mInnerRingModel, mInnerRingTexture, mInnerRingNormal, mInnerRingGlow, LargeType.InnerRing, 3000);
            mUpperPillar = new StationPillar(mUpperPillarModel, mUpperPillarTexture, mUpperPillarNormal, mUpperPillarGlow, LargeType.UpperPillar, 1000);
            mLowerPillar = new StationPillar(mLowerPillarModel, mLowerPillarTexture, mLowerPillarNormal, mLowerPillarGlow, LargeType.LowerPillar, 3000);

            // Example: with 4 outer and 2 inner sections, the divisor is 1 + 4 + 2 = 7, so the
            // stored factor is 1/7.
            mInvertedNumberPieces = 1.0f;
            mInvertedNumberPieces += mOuterRing.Sections.Count;
            mInvertedNumberPieces += mInnerRing.Sections.Count;
            mInvertedNumberPieces = 1.0f / mInvertedNumberPieces;
        }
    }
}
