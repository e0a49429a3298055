/*
 * A capital-ship enemy is run as a small state machine (orbit, attack, fast and death) with
 * turrets, energy-ball cannons and a weak point. CreateCapShip reads the model's bones for hull
 * spheres, cannon and engine locators, turrets, the hangar and the weak point. Reset then rescales
 * the shield by difficulty and clears per-life state. Each Update moves these locators into world
 * space, updates turrets, grows or launches charging energy balls, and then runs the current
 * state. CheckCollision records which part was struck, and collide reads that marker to pick the
 * damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceFighter4.Managers;
using SpaceFighter4.Graphics;
using static SpaceFighter4.GameModes.Arcade;
using SpaceFighter4.Entities.Pods;

namespace SpaceFighter4.Entities.Ships
{
    public class CapitalShips : AiShip
    {
        /// <summary>
        /// Each ship owns its own state objects, so per-state fields such as AttackState.attack,
        /// the orbit clock and the death counters belong to this ship alone.
        /// </summary>
        protected State mAttackState = new AttackState();
        protected State mOrbitState = new OrbitState();
        protected State mDeathState = new DeathState();
        protected State mFastState = new FastState();

        /// <summary>
        /// Null means no state has been entered yet; Update enters the orbit state the first time
        /// it sees null, and Reset sets it back to null.
        /// </summary>
        protected State mCurrentState;

        protected List<Turret> mTurretList = new List<Turret>();

        /// <summary>
        /// Keyed by cannon index in mCannonLocations, so each cannon charges at most one ball at a
        /// time. While any entry exists, DisableWeakPoint leaves the weak point exposed.
        /// </summary>
        protected Dictionary<int, EnergyBall> mChargingEnergyBalls = new Dictionary<int, EnergyBall>();

        /// <summary>
        /// Chooses the Phase3 state, the half-speed factor and the Round1 charge top-up in
        /// AttackState.
        /// </summary>
        protected ArcadeRound mRound;

        /// <summary>
        /// The maximum shield at difficulty 1; each spawn scales it by the difficulty.
        /// </summary>
        protected int mMaxHp;

        /// <summary>
        /// Hull spheres in world space. They are rebuilt each Update from mOriginalLocations, which
        /// shares the same index.
        /// </summary>
        protected List<BoundingSphere> mBoundingSphereList = new List<BoundingSphere>();

        /// <summary>
        /// Index of the hull sphere matched by the last CheckCollision, or -1 if none. The
        /// player-ship push in collide reads it.
        /// </summary>
        protected int mSectionHit = -1;

        /// <summary>
        /// Model-space sphere centres, one per entry of mBoundingSphereList and in the same order.
        /// </summary>
        protected List<Vector3> mOriginalLocations = new List<Vector3>();

        protected float mAvoidDistance;

        /// <summary>
        /// Recomputed each Update as the hangar bone's offset times World.
        /// </summary>
        protected Vector3 mHangarLocation;
        protected Matrix mHangarOffset;

        /// <summary>
        /// Radius 40, set in GenerateBoundingSpheres. Its centre follows the ship each Update from
        /// mWeakPointOriginalPos.
        /// </summary>
        protected BoundingSphere mWeakPoint;
        protected AnimatedSprite mWeakPointSprite;
        protected Vector3 mWeakPointOriginalPos;
        /// <summary>
        /// Set by CheckCollision when the weak point is struck; collide clears it after handling
        /// the contact.
        /// </summary>
        protected bool mWeakPointHit = false;

        /// <summary>
        /// When true, weapon and big-bomb pods do no damage even with the weak point exposed.
        /// </summary>
        protected bool mInvulToPods;

        /// <summary>
        /// Only while this is true does CheckCollision test the weak point, and only then can pods
        /// hurt the ship.
        /// </summary>
        protected bool mWeakPointEnabled = false;

        /// <summary>
        /// Game time in milliseconds at FastState's last spawn request.
        /// </summary>
        protected float mPrevSpawnTime = 0;
        /// <summary>
        /// Raised by AttackState after an attack run and by FastState on its timer; Reset clears
        /// it.
        /// </summary>
        protected bool mSpawnEnemy;

        public bool SpawnEnemy
        {
            get { return mSpawnEnemy; }
            set { mSpawnEnemy = value; }
        }

        /// <summary>
        /// Milliseconds, compared in FastState with TotalGameTime.TotalMilliseconds; CreateCapShip
        /// replaces this default of 40000 (40 s).
        /// </summary>
        protected float mSpawnInterval = 40000;

        public float SpawnInterval { get { return mSpawnInterval; } }

        public float PrevSpawnTime { get { return mPrevSpawnTime; } set { mPrevSpawnTime = value; } }

        public bool WeakPointHit { get { return mWeakPointHit; } set { mWeakPointHit = value; } }
        public BoundingSphere WeakPoint { get { return mWeakPoint; } }
        public bool WeakPointEnabled { get { return mWeakPointEnabled; } }

        /// <summary>
        /// Index of the live turret matched by the last CheckCollision, or -1. A player laser
        /// consumes it in collide.
        /// </summary>
        protected int mTurretIndex = -1;

        public float AvoidDistance { get { return mAvoidDistance; } set { mAvoidDistance = value; } }

        public List<BoundingSphere> BoundingSphereList { get { return mBoundingSphereList; } }

        public List<Matrix> CannonLocations { get { return mCannonLocations; } }

        public List<Turret> TurretList { get { return mTurretList; } set { mTurretList = value; } }

        public Vector3 HangarLocation { get { return mHangarLocation; } }

        /// <summary>
        /// Phase2 enters the orbit state. Phase3 enters the attack state in rounds 1 and 3 and the
        /// fast state in round 2. Any other phase leaves the state as it is, and ChangeState
        /// ignores a switch to the current state.
        /// </summary>
        public ArcadePhase Phase
        {
            set
            {
                switch (value)
                {
                    case ArcadePhase.Phase2:
                        ChangeState(mOrbitState);
                        break;
                    case ArcadePhase.Phase3:
                        if (ArcadeRound.Round1 == mRound || ArcadeRound.Round3 == mRound)
                        {
                            ChangeState(mAttackState);
                        }
                        else if (mRound == ArcadeRound.Round2)
                        {
                            ChangeState(mFastState);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The ship stays hidden until CreateCapShip or Reset sets it to be drawn.
        /// </summary>
        public CapitalShips(int id)
            : base(id)
        {
            mEntityType = ENTITY_TYPE.CapitalShip;
            mIsDrawn = false;
        }

        public void Reset(int difficulty, PlayerShip target)
        {
            // The difficulty factor multiplies the ship's own maximum, so calls do not compound. A
            // difficulty of 0 makes the inverted value infinite.
            mMaxShieldStrength = mMaxHp * difficulty;
            // Example: mMaxHp 500 at difficulty 3 gives a full shield of 1500 and an inverted
            // value of 1/1500.
            mMaxShieldStrengthInverted = 1f / mMaxShieldStrength;
            mCurrentShieldStrength = mMaxShieldStrength;
            mSectionHit = -1;
            mIsAlive = true;
            IsDead = false;
            mIsDrawn = true;
            mCurrentTargetShip = target;
            // With no state, the next Update enters the orbit state, whose Enter recomputes the
            // orbit position from where the ship now is.
            mCurrentState = null;
            mThrust = mMaxThrust;
            // Clearing before DisableWeakPoint matters, because it only acts when no balls are
            // charging.
            mChargingEnergyBalls.Clear();
            mWeakPointHit = false;

            mSpawnEnemy = false;
            // This hides an enabled weak point's sprite; the next line forces the flag off in any
            // case.
            DisableWeakPoint();
            mWeakPointEnabled = false;

            for (int i = 0; i < mTurretList.Count; i++)
            {
                mTurretList[i].Reset();
            }
        }

        /// <summary>
        /// Returns the number of alive turrets.
        /// Used to determine is the weakpoint should be enabled in the 
        /// third round
        /// </summary>
        public int TurretCount()
        {
            // FastState calls this and exposes the weak point once the count reaches zero.
            int count = 0;
            for (int i = 0; i < mTurretList.Count; i++)
            {
                if (mTurretList[i].Alive)
                {
                    count++;
                }
            }

            return count;
        }

        public virtual void CreateCapShip(Vector3 position, int shieldStrength, float rotationRate, float thrust,
            Texture2D texture, Texture2D normal, Texture2D glow, Model model, ArcadeRound round, bool invul, float spawnInterval)
        {
            mInvulToPods = invul;

            mSectionHit = -1;
            mPosition = position;
            mMaxHp = shieldStrength;
            mMaxShieldStrength = shieldStrength;
            mMaxShieldStrengthInverted = 1f / mMaxShieldStrength;
            mCurrentShieldStrength = mMaxShieldStrength;
            mTurnSpeed = rotationRate;
            mRotationRate = rotationRate;
            mMaxThrust = thrust;
            // In round 2 half speed is half the thrust, and in other rounds a quarter; for
            // example, thrust 200 gives 100 or 50.
            mHalfSpeed = thrust * (round == ArcadeRound.Round2 ? .5f : .25f);
            mDoubleSpeed = 2 * thrust;
            mTexture = texture;
            mNormalsTexture = normal;
            mGlowTexture = glow;
            mModel = model;
            mBoneTransforms = new Matrix[mModel.Bones.Count];
            // Absolute bone transforms are kept for drawing. GenerateBoundingSpheres reads each
            // bone's own Transform instead.
            mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);

            foreach (ModelMesh mesh in mModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Every mesh part is drawn with the shared global effect.
                    meshPart.Effect = Globals.mEffect;
                }
            }

            mIsAlive = true;

            // The bone lists must be filled before the locator update. The world matrix is built
            // first so the spheres are placed with the starting position.
            GenerateBoundingSpheres();
            UpdateWorldMatrix();
            UpdateLocatorBoundingSpheres();
            UpdateBoundingSpheres();
            mIsDrawn = true;
            // AttackState waits at least 4000 ms between volleys.
            mEnergyInterval = 4000;
            mSpawnInterval = spawnInterval;
            mRound = round;
            DrawTrails = false;
        }

        public override void Update(GameTime gameTime, List<Player> playerList)
        {
            // A ship with no model, or one that is dead, does nothing.
            if (null != mModel && mIsAlive)
            {
                base.Update(gameTime);

                // The target is taken from the first player on every frame.
                mCurrentTargetShip = playerList[0].PlayerShip;

                mHangarLocation = (mHangarOffset * World).Translation;

                // mTargetPosition is set to the weak point's world centre.
                mWeakPoint.Center = Vector3.Transform(mWeakPointOriginalPos, mWorld);
                mTargetPosition = mWeakPoint.Center;

                for (int i = 0; i < mTurretList.Count; i++)
                {
                    mTurretList[i].Update(gameTime, playerList);
                }

                if (mWeakPointSprite != null)
                {
                    mWeakPointSprite.Update(gameTime, mWeakPoint.Center, -1);
                }
                
                // Hull spheres are rebuilt from mWorld as it stands after base.Update.
                UpdateLocatorBoundingSpheres();

                // Charging balls are moved and grown before the state runs, so a volley fired this
                // frame starts growing on the next call.
                UpdateChargingEnergyBalls(gameTime);

                if (null == mCurrentState)
                    ChangeState(mOrbitState);

                // The state runs last, after all locators reflect the current frame.
                mCurrentState.Update(this, gameTime);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (mIsAlive && mIsDrawn)
            {
                base.Draw(spriteBatch);
                // Turrets are drawn only when the ship itself is drawn.
                foreach (Turret turret in mTurretList)
                {
                    turret.Draw(spriteBatch);
                }
            }
        }

        public override bool CheckCollision(Entity otherEntity)
        {
            // The base test acts as a coarse gate. After it passes, parts are checked in priority
            // order: the exposed weak point, then hull spheres in list order, then live turrets.
            // The first match wins, and only its marker is set. Markers from earlier calls are not
            // cleared on other paths.
            if (base.CheckCollision(otherEntity))
            {
                if (mWeakPointEnabled && mWeakPoint.Intersects(otherEntity.BoundingSphere))
                {
                    mWeakPointHit = true;
                    return true;
                }

                for (int i = 0; i < mBoundingSphereList.Count; i++)
                {
                    BoundingSphere whichSphere = mBoundingSphereList[i];

                    if (whichSphere.Intersects(otherEntity.BoundingSphere))
                    {
                        mSectionHit = i;
                        return true;
                    }
                }

                for (int i = 0; i < mTurretList.Count; i++)
                {
                    if (mTurretList[i].Alive)
                    {
                        if (mTurretList[i].BoundingSphere.Intersects(otherEntity.BoundingSphere))
                        {
                            mTurretIndex = i;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the markers that CheckCollision left for this contact.
        /// </summary>
        public override void collide(Entity en2)
        {
            switch (en2.EntityType)
            {
                case ENTITY_TYPE.Laser:
                    Laser laser = (Laser)en2;
                    if (ENTITY_TYPE.PlayerShip == laser.ParentType)
                    {
                        // A player laser on the weak point does 1 damage. On a turret it goes to
                        // that turret, and the index is cleared. On the hull it does nothing.
                        if (WeakPointHit)
                            ApplyGeneralDamage(1);
                        else if (mTurretIndex >= 0 && mTurretIndex < mTurretList.Count)
                        {
                            mTurretList[mTurretIndex].ApplyLaserDamage(ENTITY_TYPE.Laser, ENTITY_TYPE.PlayerShip);
                            mTurretIndex = -1;
                        }
                    }
                    // Every laser is returned to its pool, whatever it hit.
                    WeakPointHit = false;
                    LaserPoolManager.Release(en2.ID);
                    break;
                case ENTITY_TYPE.PlayerShip:
                    PlayerShip pship = (PlayerShip)en2;

                    // Once IsCollided is set, further contacts with that player ship are ignored
                    // until the flag is cleared.
                    if (pship.IsCollided)
                    {
                        break;
                    }

                    pship.ApplyGeneralDamage(10);
                    pship.IsCollided = true;
                    // mSectionHit is set only by a hull-sphere hit in CheckCollision; before any
                    // such hit (the player touched the weak point or a turret) it is -1, and the
                    // push is away from the ship's centre.
                    Vector3 dir = (mSectionHit < 0 ? Position : mBoundingSphereList[mSectionHit].Center) - en2.Position;
                    // dir points from the player to the struck sphere and is scaled to length 500.
                    // Applying -dir pushes the player away from the ship.
                    dir = Vector3.Normalize(dir) * 500;
                    pship.ApplyForce(-dir);
                    break;
                case ENTITY_TYPE.Energy:
                    // Energy balls die on contact and do no damage here.
                    WeakPointHit = false;
                    en2.Alive = false;
                    break;
                case ENTITY_TYPE.Pod:
                    BasePod pod = (BasePod)en2;
                    // Pods attached to a ship are ignored.
                    if (pod.AttachedToShip())
                    {
                        WeakPointHit = false;
                        break;
                    }
                    switch (pod.PodType)
                    {
                        case POD_TYPE.WEAPON:
                            // A weapon pod does 90 damage only if it touched the exposed weak
                            // point and the ship is not pod-immune. It explodes at the weak point
                            // and self-destructs either way.
                            if (WeakPointHit && !mInvulToPods && mWeakPointEnabled)
                            {
                                ApplyGeneralDamage(90);
                            }
                            AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(mWeakPoint.Center, AnimatedSprite.AnimatedBillboard.EXPLOSION, 0.5f, 1, 4);
                            pod.SelfDestruct(true);
                            break;
                        case POD_TYPE.BIGBOMB:
                            // Both branches do the same thing. A big bomb does 440 damage whenever
                            // the weak point is exposed and the ship is not pod-immune, whether or
                            // not the weak-point sphere itself was touched. Any charging volley is
                            // cancelled. Otherwise the pod is left untouched.
                            if (WeakPointHit && !mInvulToPods && mWeakPointEnabled)
                            {
                                pod.collide(this);
                                ApplyGeneralDamage(440);
                                // Cancel energy blast
                                if (mChargingEnergyBalls.Count > 0)
                                {
                                    foreach (var kvp in mChargingEnergyBalls)
                                    {
                                        kvp.Value.Alive = false;
                                        kvp.Value.Sprite.IsDrawn = false;
                                    }
                                    mChargingEnergyBalls.Clear();
                                }
                            }
                            else if (!mInvulToPods && mWeakPointEnabled)
                            {
                                pod.collide(this);
                                ApplyGeneralDamage(440);
                                // Cancel energy blast
                                if (mChargingEnergyBalls.Count > 0)
                                {
                                    foreach (var kvp in mChargingEnergyBalls)
                                    {
                                        kvp.Value.Alive = false;
                                        kvp.Value.Sprite.IsDrawn = false;
                                    }
                                    mChargingEnergyBalls.Clear();
                                }
                            }
                            break;
                        case POD_TYPE.SLOW:
                            // A slow pod acts only while the weak point is exposed.
                            if (mWeakPointEnabled)
                            {
                                pod.collide(this);
                            }
                            break;
                        default:
                            // Any other pod type self-destructs without harming the ship.
                            pod.SelfDestruct(true);
                            break;
                    }
                    WeakPointHit = false;
                    break;
                case ENTITY_TYPE.SpaceDebris:
                    en2.Alive = false;
                    break;
            }
        }

        public override void ApplyGeneralDamage(int dmg)
        {
            ShieldStrength -= dmg;

            // Entering death is a no-op once the ship is already dying, so later hits don't
            // restart DeathState.Enter.
            if (ShieldStrength <= 0)
            {
                ChangeState(mDeathState);
            }
        }

        /// <summary>
        /// Does nothing, so lasers hurt this ship only through collide and ApplyGeneralDamage.
        /// </summary>
        public override void ApplyLaserDamage(ENTITY_TYPE type, ENTITY_TYPE shooter)
        {
        }

        /// <summary>
        /// Like the scaling in Reset, but it also refills the shield through the property and
        /// leaves all other state unchanged.
        /// </summary>
        public void UpdateDifficulty(int difficulty)
        {
            mMaxShieldStrength = mMaxHp * difficulty;
            ShieldStrength = mMaxShieldStrength;
            mMaxShieldStrengthInverted = 1f / mMaxShieldStrength;
        }

        /// <summary>
        /// Called by DeathState after the final explosion delay. From then on, Update and Draw skip
        /// the ship.
        /// </summary>
        public void Die()
        {
            mIsAlive = false;
            mIsDrawn = false;
            mSectionHit = -1;
        }

        /// <summary>
        /// Bone names choose the role. A "BS" prefix carries the radius before the first
        /// underscore: "BS120_x" gives Substring(2, 3) = "120", so radius 120. A BS name without an
        /// underscore makes the length negative, and Substring throws. Each bone's Transform is
        /// taken as it stands, which in XNA is relative to its parent bone.
        /// </summary>
        protected override void GenerateBoundingSpheres()
        {
            base.GenerateBoundingSpheres();

            BoundingSphere boundingSphere = new BoundingSphere();
            int idx;
            foreach (ModelBone bone in mModel.Bones)
            {
                if (bone.Name.StartsWith("BS"))
                {
                    Matrix transform = bone.Transform;
                    boundingSphere.Center = transform.Translation;
                    idx = bone.Name.IndexOf("_");
                    string sRadius = bone.Name.Substring(2, idx - 2);
                    boundingSphere.Radius = Convert.ToSingle(sRadius);
                    mBoundingSphereList.Add(boundingSphere);
                    mOriginalLocations.Add(boundingSphere.Center);
                }
                else if (bone.Name.StartsWith("hangar"))
                {
                    mHangarOffset = bone.Transform;
                }
                else if (bone.Name.StartsWith("loc_gun"))
                {
                    mCannonLocations.Add(bone.Transform);
                }
                else if (bone.Name.StartsWith("loc_turret"))
                {
                    // A turret needs a child bone for its second transform. Its id is taken from
                    // the pool's counter, which is then advanced.
                    if (bone.Children.Count > 0)
                    {
                        //Create Turret
                        int id = MasterPoolManager.mSelf.NextAvailableId;
                        Turret turret = new Turret(bone.Transform, bone.Children[0].Transform, this, id, mCurrentTargetShip);
                        mTurretList.Add(turret);
                        MasterPoolManager.mSelf.NextAvailableId += 1;
                    }
                }
                else if (bone.Name.StartsWith("loc_weakness"))
                {
                    mWeakPointOriginalPos = bone.Transform.Translation;
                    // The weak point's radius is fixed at 40, whatever the model.
                    mWeakPoint = new BoundingSphere(mWeakPointOriginalPos, 40);
                }
                else if (bone.Name.StartsWith("loc_eng"))
                {
                    mLocEngine.Add(bone.Transform);
                }
            }

            mChargingEnergyBalls.Clear();
        }

        private void UpdateLocatorBoundingSpheres()
        {
            // BoundingSphere is a struct, so each list slot must be reassigned with a rebuilt
            // copy.
            BoundingSphere i = new BoundingSphere();
            for (int j = 0; j < mBoundingSphereList.Count; j++)
            {
                i.Center = Vector3.Transform(mOriginalLocations[j], mWorld);
                i.Radius = mBoundingSphereList[j].Radius;
                mBoundingSphereList[j] = i;
            }
        }

        protected virtual void UpdateChargingEnergyBalls(GameTime gameTime)
        {
            List<int> tempCollection = new List<int>();

            // A full ball (scale ≥ 1) is launched toward the lead point if the target is ahead,
            // otherwise along the ship's heading, and carries the ship's velocity. Keys are
            // removed only after the loop, because a dictionary can't change during foreach.
            foreach (KeyValuePair<int, EnergyBall> pair in mChargingEnergyBalls)
            {
                EnergyBall energyBall = pair.Value;

                if (energyBall.EnergyScale >= 1f)
                {
                    Globals.mAudioManager.PlaySound("EnergyLaunch");
                    Vector3 energyDir = TargetAhead(mCurrentTargetShip) ? Vector3.Normalize(LeadTarget(mCurrentTargetShip) - energyBall.Position) : Direction;
                    MasterPoolManager.mSelf.AddEnergyBallFromCapShip(energyBall, energyDir, Velocity);
                    tempCollection.Add(pair.Key);
                }
                else
                {
                    // A charging ball stays pinned to its cannon and grows by 0.005 per Update, so
                    // a ball at 0.5 needs 100 more updates to launch.
                    energyBall.Position = Vector3.Transform(energyBall.ParentPosition, mWorld);

                    energyBall.EnergyScale += 0.005f;
                }

                energyBall.Update(gameTime);
            }

            for (int i = 0; i < tempCollection.Count; i++)
            {
                mChargingEnergyBalls.Remove(tempCollection[i]);
            }
        }

        protected virtual void FireEnergyBalls(Vector3 targetPos)
        {
            // The charge sound plays even when every cannon is already charging and no ball is
            // added.
            Globals.mAudioManager.PlaySound("EnergyCharge");

            for (int i = 0; i < mCannonLocations.Count; i++)
            {
                if (!mChargingEnergyBalls.ContainsKey(i))
                {
                    EnergyBall energyBall = new EnergyBall(0, mCannonLocations[i].Translation, EntityType);
                    mChargingEnergyBalls.Add(i, energyBall);
                }
            }
        }

        private void DisableWeakPoint()
        {
            // The weak point stays exposed while any volley is charging. Setting TotalFrames to 0
            // hides its sprite.
            if(WeakPointEnabled && mChargingEnergyBalls.Count == 0)
            {
                mWeakPointEnabled = false;
                mWeakPointSprite.TotalFrames = 0;
            }
        }

        

        private void EnableWeakPoint()
        {
            // The guard keeps a second sprite from spawning while one is showing.
            if (!mWeakPointEnabled)
            {
                mWeakPointEnabled = true;
                mWeakPointSprite = AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(mWeakPoint.Center, AnimatedSprite.AnimatedBillboard.WEAK_POINT, 0.25f, -1, 4);
            }
        }

        protected void ChangeState(State nextState)
        {
            // Re-entering the current state is ignored, so Enter never resets a running state.
            if (mCurrentState == nextState)
                return;
            if (null != mCurrentState)
                mCurrentState.Exit(this);

            mCurrentState = nextState;
            mCurrentState.Enter(this);
        }

        /// <summary>
        /// Enter, Update and Exit default to doing nothing, so a state overrides only the hooks it
        /// needs.
        /// </summary>
        protected abstract class State
        {
            /// <summary>
            /// Called when transitioning to this state
            /// </summary>
            public virtual void Enter(CapitalShips ship) { }

            /// <summary>
            /// Called to update the state
            /// </summary>
            public virtual void Update(CapitalShips ship, GameTime gameTime) { }

            /// <summary>
            /// Called when transitioning from this state
            /// </summary>
            public virtual void Exit(CapitalShips ship) { }
        }

        private class AttackState : State
        {
            public bool attack = false;

            public override void Update(CapitalShips ship, GameTime gameTime)
            {
                double totalTime = gameTime.TotalGameTime.TotalMilliseconds;
                float target = Vector3.Distance(ship.Position, ship.mCurrentTargetShip.Position);

                // Branches in priority order. Beyond the world limit (a squared distance), the
                // ship turns home at double speed. Within 1200 units of the target, it makes a
                // fast fly-by pass. If the fly-by interval has passed, it makes an attack run.
                // Otherwise it cruises fast after the pass.
                if (ship.Position.LengthSquared() > ship.mWorldLimit)
                {
                    ship.Direction = Vector3.Lerp(ship.Direction, Vector3.Normalize(-ship.Position), ship.mTurnSpeed);
                    ship.mThrust = ship.mDoubleSpeed;
                }
                else if (target < 1200f)
                {
                    // Refreshing the fly-by time every frame in range means the attack run waits a
                    // full interval after the ship leaves range.
                    ship.mFlyByTime = totalTime;
                    ship.mThrust = ship.mDoubleSpeed;
                    if (ship.TargetAhead(ship.mCurrentTargetShip))
                    {
                        if (!ship.mDirectionSet)
                        {
                            // The turn axis, perpendicular to both headings, is chosen once per
                            // pass and reset by the next attack run.
                            ship.mDirectionSet = true;

                            ship.mTurnDirection = Vector3.Normalize(Vector3.Cross(ship.Direction, ship.mCurrentTargetShip.Direction));

                            if (ArcadeRound.Round1 == ship.mRound)
                            {
                                foreach (var kvp in ship.mChargingEnergyBalls)
                                {
                                    // In round 1, balls past half charge are filled to 1, so they
                                    // launch on the next update as the ship passes the player.
                                    if (kvp.Value.EnergyScale > .5f)
                                    {
                                        kvp.Value.EnergyScale = 1f;
                                    }
                                }
                            }
                        }
                        
                        ship.Direction = Vector3.Lerp(ship.Direction, ship.mTurnDirection, ship.mTurnSpeed);
                    }
                    else
                    {
                        ship.Direction = Vector3.Lerp(ship.Direction, ship.Up, ship.mTurnSpeed * 0.25f);
                    }
                }
                else if (totalTime - ship.mFlyByTime > ship.mFlyByInterval)
                {
                    // Attack runs expose the weak point at half speed and fire a volley when the
                    // target is in sight and ahead and the energy interval has passed.
                    ship.EnableWeakPoint();
                    attack = true;
                    ship.mDirectionSet = false;
                    ship.mThrust = ship.mHalfSpeed;
                    if (ship.TargetAhead(ship.mCurrentTargetShip))
                    {
                        ship.Direction = Vector3.Lerp(ship.Direction, Vector3.Normalize(ship.LeadTarget(ship.mCurrentTargetShip) - ship.Position), ship.mTurnSpeed);
                    }
                    else
                    {
                        ship.Direction = Vector3.Lerp(ship.Direction, ship.Up, ship.mTurnSpeed);
                    }

                    if (ship.InSights(ship.mCurrentTargetShip, ship) && ship.TargetAhead(ship.mCurrentTargetShip))
                    {
                        if (totalTime - ship.mLastEnergyBallFired > ship.mEnergyInterval)
                        {
                            ship.mLastEnergyBallFired = totalTime;
                            if (!ship.mCurrentTargetShip.IsDead)
                            {
                                ship.FireEnergyBalls(ship.LeadTarget(ship.mCurrentTargetShip));
                            }
                        }
                    }
                }
                else
                {
                    ship.mThrust = ship.mDoubleSpeed;
                    // Only the first cruise frame after an attack run requests an enemy spawn, so
                    // each run and pass gives one spawn.
                    if(attack)
                    {
                        ship.SpawnEnemy = true;
                        attack = false;
                    }
                }
                // Lerp between unit vectors shortens them, so the axes are renormalised every
                // frame.
                ship.Direction = Vector3.Normalize(ship.Direction);
                ship.Up = Vector3.Normalize(ship.Up);
                ship.Right = Vector3.Normalize(ship.Right);
            }
        }

        private class FastState : State
        {
            private Vector3 mOrigin = Vector3.Zero;

            public override void Update(CapitalShips ship, GameTime gameTime)
            {
                // The weak point is exposed only once every turret is destroyed.
                if (!ship.WeakPointEnabled && ship.TurretCount() <= 0)
                {
                    ship.EnableWeakPoint();
                }

                // Double speed outside the world limit, full thrust once exposed, and half speed
                // otherwise.
                ship.mThrust = ship.Position.LengthSquared() > ship.mWorldLimit ? ship.mDoubleSpeed : ship.WeakPointEnabled ? ship.mMaxThrust : ship.mHalfSpeed;

                double totalTime = gameTime.TotalGameTime.TotalMilliseconds;

                // A spawn is requested every mSpawnInterval milliseconds, timed from
                // PrevSpawnTime.
                if (totalTime - ship.PrevSpawnTime > ship.mSpawnInterval)
                {
                    ship.SpawnEnemy = true;
                    ship.PrevSpawnTime = (float)totalTime;
                }

                // While closing on the origin, the ship keeps steering toward it. Past the origin
                // and heading out, it steers outward until it crosses the limit. There it turns
                // toward Up until it heads back in, so it sweeps back and forth across the origin.
                if (PositionAhead(ship, mOrigin))
                {
                    ship.Direction = Vector3.Lerp(ship.Direction, Vector3.Normalize(-ship.Position), ship.mTurnSpeed);
                }
                else if (ship.Position.LengthSquared() > ship.mWorldLimit)
                {
                    ship.Direction = Vector3.Lerp(ship.Direction, Vector3.Normalize(ship.Up), ship.mTurnSpeed);
                }
                else
                {
                    ship.Direction = Vector3.Lerp(ship.Direction, Vector3.Normalize(ship.Position), ship.mTurnSpeed);
                }

                ship.Direction = Vector3.Normalize(ship.Direction);
                ship.Up = Vector3.Normalize(ship.Up);
                ship.Right = Vector3.Normalize(ship.Right);
            }

            bool PositionAhead(CapitalShips ship, Vector3 position)
            {
                // True when a point 10 units ahead is nearer. At (100,0,0) heading (-1,0,0), 100 >
                // 90, so the origin is ahead.
                float myDistance = Vector3.Distance(ship.Position, position);
                float theirDistance = Vector3.Distance(ship.Position + (ship.Direction * 10), position);
                return myDistance > theirDistance;
            }
            
            public override void Exit(CapitalShips ship)
            {
                // Hides the weak point unless a volley is charging.
                ship.DisableWeakPoint();
            }
        }

        private class OrbitState : State
        {
            private TimeSpan mOrbitYear = TimeSpan.FromSeconds(600); // How quickly the ship orbits the player
            private TimeSpan mOrbitTime = TimeSpan.Zero;             // The current point in the ship's orbit
            private const int mOrbitRadius = 4000;                      // How far away from the player to orbit

            /// <summary>
            /// The orbit clock starts at the ship's angle around the target in the XY plane, as a
            /// fraction of the year. Directly above along +Y gives π/2, so 0.25, which is 150 s in;
            /// -π/2 wraps from -0.25 to 0.75.
            /// </summary>
            public override void Enter(CapitalShips ship)
            {
                //based on the initial position of the ship we will figure out at what point in the 
                //orbit the ship is in order to more evenly distribute the enemies.
                Vector3 targetToShip = ship.Position - ship.mCurrentTargetShip.Position;
                float startingAngle = (float)Math.Atan2(targetToShip.Y, targetToShip.X);
                float ourAngle = startingAngle / (float)(2.0 * Math.PI);
                if (ourAngle < 0)
                    ourAngle += 1;

                mOrbitTime = TimeSpan.FromMilliseconds(mOrbitYear.TotalMilliseconds * ourAngle);
            }

            public override void Update(CapitalShips ship, GameTime gameTime)
            {
                mOrbitTime = mOrbitTime + gameTime.ElapsedGameTime;
                // The clock wraps, so the orbit repeats every 600 s.
                if (mOrbitTime > mOrbitYear)
                {
                    mOrbitTime = mOrbitTime - mOrbitYear;
                }

                float orbitPercent = (float)(((float)mOrbitTime.Ticks) / ((float)mOrbitYear.Ticks));
                float orbitRadians = orbitPercent * 2.0f * (float)Math.PI;
                float X = (float)Math.Cos(orbitRadians) * mOrbitRadius;
                float Y = (float)Math.Sin(orbitRadians) * mOrbitRadius;
                // Y and Z share the sine, so the offset's length runs from 4000 to 4000√2 (about
                // 5657) around the path.
                float Z = (float)Math.Sin(orbitRadians) * mOrbitRadius;
                Vector3 oldPos = new Vector3(X, Y, Z);

                Vector3 newPos = ship.mCurrentTargetShip.Position + oldPos;

                //if we are close to a world boundary increment the orbit until it's no longer close
                if (newPos.LengthSquared() > ship.mWorldLimit)
                {
                    // Each frame the goal stays beyond the limit, the clock jumps a second (1/600
                    // of the orbit) ahead.
                    mOrbitTime = mOrbitTime + TimeSpan.FromSeconds(1);
                }

                ship.TurnToFace(newPos);

                ship.mDirection = Vector3.Normalize(ship.mDirection);
                ship.mUp = Vector3.Normalize(ship.mUp);
                ship.mRight = Vector3.Normalize(ship.mRight);

                float dist = Vector3.Distance(newPos, ship.mPosition);
                // Thrust is a third of the distance to the orbit point, capped at double speed;
                // 900 units away gives 300 unless the cap is lower.
                ship.mThrust = Math.Min(ship.mDoubleSpeed, dist / 3f);
            }
        }

        private class DeathState : State
        {
            private const int explosionRate = 45;
            /// <summary>
            /// Time advances a fixed 33 ms per Update, whatever the real frame time.
            /// </summary>
            private long stride = TimeSpan.FromMilliseconds(33).Ticks;
            private long explodeTime = TimeSpan.FromSeconds(8).Ticks;
            private const float smallExplosionSize = 0.75f;
            private const float largeExplosionSize = 4f;

            private long elapsedTime;
            private long explodeDelay;
            private bool exploded;
            private int step;

            private Random rand = new Random();

            /// <summary>
            /// Roll and pitch near zero get a small random value within ±0.005. Charging balls are
            /// cancelled first so DisableWeakPoint can hide the weak point. Every turret takes 1000
            /// damage, and the turret marker is cleared.
            /// </summary>
            public override void Enter(CapitalShips ship)
            {
                ship.IsDead = true;
                elapsedTime = 0;
                exploded = false;
                explodeDelay = stride * 10;
                step = 0;
                if (Math.Abs(ship.Roll) < 0.001f)
                    ship.Roll = ((float)rand.NextDouble() - 0.5f) * 0.01f;
                if (Math.Abs(ship.Pitch) < 0.001f)
                    ship.Pitch = ((float)rand.NextDouble() - 0.5f) * 0.01f;

                // Cancel energyball
                if (ship.mChargingEnergyBalls.Count > 0)
                {
                    foreach (var kvp in ship.mChargingEnergyBalls)
                    {
                        kvp.Value.Alive = false;
                        kvp.Value.Sprite.IsDrawn = false;
                    }
                    ship.mChargingEnergyBalls.Clear();
                }
                ship.DisableWeakPoint();

                foreach (Turret turret in ship.mTurretList)
                {
                    turret.ApplyGeneralDamage(1000);
                }
                ship.mTurretIndex = -1;
            }

            Vector3 GetRandomLocator(CapitalShips ship)
            {
                // Random.Next(0) returns 0, and with no hull spheres the ship's position is used
                // instead.
                int randLocator = rand.Next(ship.mBoundingSphereList.Count);

                if (ship.mBoundingSphereList.Count <= 0)
                    return ship.Position;
                else
                    return ship.mBoundingSphereList[randLocator].Center;
            }

            public override void Update(CapitalShips ship, GameTime gameTime)
            {
                elapsedTime += stride;
                // The 8 s explodeTime is 80,000,000 ticks and each stride is 330,000, so the final
                // blast fires on update 243.
                float scale = (float)elapsedTime / (float)explodeTime;

                if (!exploded)
                {
                    // A small explosion fires on the first update and every 45th one after it,
                    // until the final blast.
                    if (0 == step % explosionRate)
                    {
                        Vector3 pos = GetRandomLocator(ship);
                        Globals.mAudioManager.PlaySound("NukeHit", pos);
                        AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(pos,
                            AnimatedSprite.AnimatedBillboard.EXPLOSION, smallExplosionSize, 1, 2);
                    }
                }
                step++;

                // The square root makes thrust drop fast early. At half time the scale is about
                // 0.707, leaving about 29% of max thrust.
                scale = (float)Math.Pow(scale, 0.5f);
                scale = Math.Min(1f, scale);

                ship.Thrust = MathHelper.Lerp(ship.MaxThrust, 0, scale);

                // Checked before exploded is set, so Die waits ten more strides past the blast; at
                // 83,300,000 ticks that is update 253.
                if (exploded && elapsedTime > explodeTime + explodeDelay)
                    ship.Die();
                if (!exploded && elapsedTime > explodeTime)
                {
                    Globals.mAudioManager.PlaySound("NukeHit");

                    // The music change is skipped for CapitalShipRound3.
                    if (! (ship is CapitalShipRound3))
                        Globals.mAudioManager.PlaySong("Burning Ambition", true);

                    AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(ship.Position,
                        AnimatedSprite.AnimatedBillboard.EXPLOSION, largeExplosionSize, 1, 4);
                    exploded = true;
                    // Yaw, pitch and roll are cleared once the final blast has played.
                    ship.Yaw = 0;
                    ship.Pitch = 0;
                    ship.Roll = 0;
                }
            }
        }

    }
}
