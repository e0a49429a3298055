/*
 * Drives an enemy ship each frame. Update aims it at the first player's ship and, while in the
 * Normal state, runs NormalAi. NormalAi picks one steering mode: arcade bug-out, return from the
 * world edge, break away at close range, steer around the capital ship, or a timed fly-by. It then
 * renormalizes the orientation and fires lasers and/or energy balls by class once the lead point
 * is lined up. LeadTarget supplies the intercept point used for fly-by steering, InSights and
 * every shot. Both damage overrides share one death path: release to the enemy pool, drop a pod,
 * and credit the first player's kills, score and arcade tallies.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Managers;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Graphics;
using SpaceFighter4.GameModes;
using SpaceFighter4.Screens;

namespace SpaceFighter4.Entities.Ships
{
    public class AiShip : Ship
    {
        #region Fields

        /// <summary>
        /// Only Normal has behaviour in Update. In Flee the AI step is skipped, but base.Update
        /// still runs, so the ship keeps moving with its last heading and thrust.
        /// </summary>
        protected AiState mCurrentGameState;
        public PlayerShip mCurrentTargetShip;
        protected float mAggroDistance = 4000;
        protected List<Ship> mCurrentShipsInRange = new List<Ship>();
        /// <summary>
        /// Counts NormalAi calls, not milliseconds. Each arcade call made inside the world limit
        /// takes one off, so bug-out starts after 2000 such frames. Bug-out completion and both
        /// death paths reset it to 3000.
        /// </summary>
        protected int mBugOutTime = 2000;

        /// <summary>
        /// Milliseconds between laser shots, drawn once per ship from 200 to 599 (Random.Next
        /// excludes the upper bound).
        /// </summary>
        protected int mLaserInterval;
        protected int mEnergyInterval;

        protected int mShipId;

        protected float mFlyByInterval = 7000;
        /// <summary>
        /// Starts at -7001 so that at game time 0 the gap is 7001, which is greater than 7000, and
        /// the fly-by branch is open from the first frame. Each close pass restamps it, holding
        /// fly-by off for the next 7000 ms.
        /// </summary>
        protected double mFlyByTime = -7001;

        protected double mLastLaserFired;
        protected double mLastEnergyBallFired;

        protected float mTurnSpeed;

        /// <summary>
        /// Both are derived from thrust in the constructor. For thrust 4: half is 2, double is 8,
        /// and the out-of-bounds return uses twice double, 16.
        /// </summary>
        protected float mDoubleSpeed;
        protected float mHalfSpeed;

        protected Random mRand = new Random();

        /// <summary>
        /// Escape heading chosen once when breaking off from the player or the capital ship.
        /// mDirectionSet keeps it fixed until the fly-by branch clears the flag, so the ship holds
        /// one turn instead of re-picking it every frame.
        /// </summary>
        protected Vector3 mTurnDirection;
        protected bool mDirectionSet;

        protected POD_TYPE mDropType;
        public POD_TYPE DropType
        {
            get
            {
                return mDropType;
            }
            set
            {
                mDropType = value;
            }
        }
        /// <summary>
        /// Set when a ship that has counted down its bug-out frames is found outside the world
        /// limit; cleared again on death.
        /// </summary>
        public bool BuggedOut { get; set; }

        #endregion Fields

        #region Constructor
        public EnemyClass Class { get; set; }

        public bool Disabled { get; set; }

        public AnimatedSprite DisabledSprite { get; set; }

        // Capital ships and station parts set their own model, textures and shields after this.
        public AiShip(int id)
            : this(id, 1, 0f, 0f, null, null, null, null)
        {
        }

        /// <summary>
        /// Fills the shield to the new maximum and keeps thrust both as the current thrust and as
        /// the base for the half and double speeds.
        /// </summary>
        public AiShip(int id, int shieldStrength, float rotationRate, float thrust, string texture, string normal, string glow, string model)
            : base (id, shieldStrength, rotationRate, thrust, texture, normal, glow, model, false)
        {
            mEntityType = ENTITY_TYPE.AIShip;
            mMaxShieldStrength = shieldStrength;
            ShieldStrength = MaxShieldStrength;
            mShipId = id;

            mTurnSpeed = rotationRate;

            mLaserInterval = mRand.Next(200, 600);
            mEnergyInterval = 2000;

            mThrust = thrust;

            mHalfSpeed = thrust / 2;
            mDoubleSpeed = 2 * thrust;

            mCurrentGameState = AiState.Normal;
            Disabled = false;
            DrawTrails = true;
        }

        #endregion Constructor

        #region Properties

        public int ShipId
        {
            get
            {
                return mShipId;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs only while alive; the movement in base.Update happens after the AI has set
        /// direction and thrust for this frame.
        /// </summary>
        public virtual void Update(GameTime gameTime, List<Player> playerList)
        {
            if (mIsAlive)
            {
                // Reassigned every call, so an AiShip only ever targets the first player's ship.
                mCurrentTargetShip = playerList[0].PlayerShip;

                switch (mCurrentGameState)
                {
                    case AiState.Normal:
                        NormalAi(gameTime);
                        break;
                    case AiState.Flee:
                        break;
            
                }

                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Only contact with the player's ship has an effect. The player takes 25, and this ship
        /// takes 1000 through its own override, which runs the death path once the shield falls to
        /// 0 or below.
        /// </summary>
        public override void collide(Entity en2)
        {
            ENTITY_TYPE type = en2.EntityType;

            switch (type)
            {
                case ENTITY_TYPE.PlayerShip:
                    //This is the player ship.
                    ((PlayerShip)en2).ApplyGeneralDamage(25);
                    this.ApplyGeneralDamage(1000);
                    break;
            }
        }

        /// <summary>
        /// Measures how far the lead point lies from the attacker's line of fire: sin(angle) times
        /// distance. For a lead point 500 units away at 0.04 rad, that is about 20, under 25, so
        /// true. Since sin is symmetric about 90 degrees, a point behind can also pass; callers
        /// pair this with TargetAhead. Math.Acos needs a unit Direction, which NormalAi restores
        /// each frame.
        /// </summary>
        protected bool InSights(Ship target, Ship attacker)
        {
            Vector3 toTarget = Vector3.Normalize(this.LeadTarget(target) - attacker.Position);
            float angle = (float)Math.Acos(Vector3.Dot(toTarget,
                                                       attacker.Direction));

            float distance = (float)Math.Sin(angle) *
                                     Vector3.Distance(this.LeadTarget(target),
                                                      attacker.Position);

            if (distance < 25)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Solves for the time t at which a shot moving at 1000 plus this ship's own speed meets
        /// the target moving at its current velocity. For a target slower than the shot, a is
        /// negative, the discriminant is positive and the roots have opposite signs. With b built
        /// from the shooter-minus-target vector, the chosen root comes out non-positive, and
        /// Math.Abs turns it into the positive intercept time. Example: a still target 1000 away
        /// from a still shooter gives a = -1e6, b = 0, c = 1e6, t = -1, so the aim is the target's
        /// own position.
        /// </summary>
        protected Vector3 LeadTarget(Entity target)
        {
            Vector3 toTarget = this.Position - target.Position;

            //Quadratic formula to find the time the bullet will meet the target

            Vector3 targetVelocity = target.Velocity;

            float a = targetVelocity.LengthSquared() -
                                  (1000 + Velocity.Length()) * (1000 + Velocity.Length());
            float b = 2 * Vector3.Dot(target.Velocity, toTarget);
            float c = toTarget.LengthSquared();
            float determinant = b * b - 4 * a * c;

            // If a is zero (target speed equals shot speed) or the discriminant is negative, no
            // intercept is computed and the normalized target position is returned instead.
            if ((a != 0)&& determinant >= 0)
            {
                float time = (float)(-b + Math.Sqrt(determinant)) / (2 * a);

                return target.Position + target.Velocity * Math.Abs(time);

            }
            else
                return Vector3.Normalize(target.Position);
        }

        /// <summary>
        /// True when a 10-unit step along Direction brings the ship closer to the target, i.e. the
        /// target lies roughly in the half-space ahead.
        /// </summary>
        protected bool TargetAhead(Ship target)
        {
            float currentDistance = Vector3.Distance(Position, target.Position);
            float futureDistance = Vector3.Distance(Position + Direction * 10, target.Position);

            if (currentDistance > futureDistance)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Branches are tried in order and at most one steers per frame: arcade bug-out, world
        /// boundary, close-range break-off, capital-ship avoidance, fly-by. If none applies (fly-by
        /// cooling down, player farther than minDistance, no capital ship near), heading and thrust
        /// stay as they were.
        /// </summary>
        protected virtual void NormalAi(GameTime gameTime)
        {

            CapitalShips cap = MasterPoolManager.mSelf.CapitalShip;
            double gameTotalTime = gameTime.TotalGameTime.TotalMilliseconds;
            float targetDist = Vector3.Distance(value1: Position, value2: mCurrentTargetShip.Position);
            // With no live capital ship this is 20000, and the avoidance branch also checks null
            // and Alive itself before using cap.
            float avoidDist = cap == null || cap.Alive == false ? 20000 : Vector3.Distance(Position, cap.Position);
            // Classes without a case below, such as Turret, keep 250.
            int minDistance = 250;

            //determine where it should stop chasing player
            switch (Class)
            {
                case EnemyClass.Scout:
                    minDistance = 250;
                    break;
                case EnemyClass.Heavy:
                    minDistance = 350;
                    break;
                case EnemyClass.Fighter:
                    minDistance = 300;
                    break;
                case EnemyClass.Commander:
                    minDistance = 250;
                    break;
            }


            //attack logic
            if (Globals.mCurrentGameState == GameState.Arcade)
            {
                //check round status with each ship type
                if (Arcade.mPhase == Arcade.ArcadePhase.Phase1 || Arcade.mPhase == Arcade.ArcadePhase.Phase2)
                {
                    // A class joins in once the current round's ordinal is at least the class's
                    // ordinal.
                    if ((int)Class <= (int)Arcade.mRound)
                    {
                        //activate ai
                        //first check if this ship should buggout due to it's proximity to the planet
                        Vector3 shipPos = this.Position;
                        // Compared with LengthSquared, so mWorldLimit acts as a squared radius
                        // around the origin.
                        if ((double)shipPos.LengthSquared() < mWorldLimit)
                        {
                            mBugOutTime--;
                            if (mBugOutTime <= 0)
                            {
                                // Normalize(Position) points away from the origin, so the ship
                                // heads outward at double thrust. The return skips boundary
                                // steering and firing for this frame.
                                Direction = Vector3.Lerp(Direction, Vector3.Normalize(Position), mTurnSpeed);

                                mThrust = mDoubleSpeed;

                                Direction = Vector3.Normalize(Direction);
                                Up = Vector3.Normalize(Up);
                                Right = Vector3.Normalize(Right);

                                return;
                            }
                        }
                        else if (mBugOutTime <= 0)
                        {
                            BuggedOut = true;
                            mBugOutTime = 3000;
                            return;
                        }
                    }
                }

            }

            //Boundary Checking
            if (Position.LengthSquared() > mWorldLimit)
            {
                // Steers back toward the origin at four times base thrust (double speed times 2).
                Direction = Vector3.Lerp(Direction, Vector3.Normalize(-Position), mTurnSpeed);

                mThrust = mDoubleSpeed * 2;
            }
            else if (targetDist < minDistance)
            {
                // Restamping on every close frame keeps the fly-by branch closed until 7000 ms
                // after the last close pass.
                mFlyByTime = gameTotalTime;
                //else seek towards player
                mThrust = mDoubleSpeed;

                if (TargetAhead(mCurrentTargetShip))
                {
                    if (!mDirectionSet)
                    {
                        mDirectionSet = true;
                        // The cross product is perpendicular to both this ship's heading and the
                        // player's heading, giving a sideways break-off.
                        mTurnDirection = Vector3.Normalize(Vector3.Cross(Direction, mCurrentTargetShip.Direction));
                    }

                    Direction = Vector3.Lerp(Direction, mTurnDirection, mTurnSpeed);
                }
                else
                {
                    // With the player already behind, the ship bends toward its own Up at a
                    // quarter of the turn rate.
                    Direction = Vector3.Lerp(Direction, Up, mTurnSpeed * 0.25f);
                }
            }
            else if (cap != null && cap.Alive && avoidDist < cap.AvoidDistance)
            {
                //nav away from other ship
                //if flyby path is intersecting it
                if (TargetAhead(cap))
                {
                    if (!mDirectionSet)
                    {
                        mDirectionSet = true;
                        // Uses the capital ship's Up, so the turn goes sideways relative to the
                        // capital ship's orientation.
                        mTurnDirection = Vector3.Normalize(Vector3.Cross(Direction, cap.Up));
                    }

                    Direction = Vector3.Lerp(Direction, mTurnDirection, mTurnSpeed);
                }
                else
                {
                    Direction = Vector3.Lerp(Direction, Up, mTurnSpeed * 0.25f);
                }
            }
            //else flyby player
            else if (gameTotalTime - mFlyByTime > mFlyByInterval)
            {
                // Clearing the flag lets the next break-off or avoidance choose a fresh escape
                // heading.
                mDirectionSet = false;

                // Full double thrust beyond 2000 units and half thrust closer in, so the ship
                // slows as it closes in for the pass.
                mThrust = targetDist > 2000 ? mDoubleSpeed : mHalfSpeed;
                //dumb towards player
                if (TargetAhead(mCurrentTargetShip))
                {
                    Direction = Vector3.Lerp(Direction, Vector3.Normalize(LeadTarget(mCurrentTargetShip) - Position), mTurnSpeed);
                }
                else
                {
                    Direction = Vector3.Lerp(Direction, Up, mTurnSpeed);
                }
                
            }

            // Lerp between unit vectors returns a shorter vector. Renormalizing keeps InSights'
            // Math.Acos input a true cosine and keeps the basis usable for the base update.
            Direction = Vector3.Normalize(Direction);
            Up = Vector3.Normalize(Up);
            Right = Vector3.Normalize(Right);

            
            //check firing solution
            if (InSights(mCurrentTargetShip, this) && TargetAhead(mCurrentTargetShip) && !mCurrentTargetShip.IsDead && !Disabled)
            {
                //fire
                switch (Class)
                {
                    // Each laser class has its own timer: mLastLaserFired for lasers and
                    // mLastEnergyBallFired for energy balls. Classes with no case here never fire.
                    case EnemyClass.Scout:
                    case EnemyClass.Fighter:
                        if ((gameTotalTime - mLastLaserFired) > mLaserInterval)
                        {
                            mLastLaserFired = gameTotalTime;

                            FireLasers(ENTITY_TYPE.AIShip, LeadTarget(mCurrentTargetShip));
                        }
                        break;
                    case EnemyClass.Heavy:

                        //fire ball
                        if ((gameTotalTime - mLastEnergyBallFired) > mEnergyInterval)
                        {
                            mLastEnergyBallFired = gameTotalTime;


                            FireEnergyBalls(LeadTarget(mCurrentTargetShip));
                        }
                        break;
                    // A Commander runs both timers independently, so it can fire a laser and an
                    // energy ball in the same frame.
                    case EnemyClass.Commander:

                        if ((gameTotalTime - mLastLaserFired) > mLaserInterval)
                        {
                            mLastLaserFired = gameTotalTime;

                            FireLasers(ENTITY_TYPE.AIShip, LeadTarget(mCurrentTargetShip));
                        }

                        if ((gameTotalTime - mLastEnergyBallFired) > mEnergyInterval)
                        {
                            mLastEnergyBallFired = gameTotalTime;
                            FireEnergyBalls(LeadTarget(mCurrentTargetShip));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fires from one cannon per call and does nothing if the model has no cannon locations.
        /// </summary>
        void FireEnergyBalls(Vector3 targetPos)
        {
            if (mCannonLocations.Count == 0)
                return;

            Matrix cannonLocation = mCannonLocations[0];
            
            // Moving the front matrix to the back cycles the cannons in turn, so consecutive balls
            // come from different mounts.
            mCannonLocations.Remove(cannonLocation);
            mCannonLocations.Add(cannonLocation);

            // The cannon's local matrix times the ship's World gives the muzzle's world position,
            // used for both the sound and the spawn.
            Vector3 cannonPos = (cannonLocation * World).Translation;

            Globals.mAudioManager.PlaySound("EnergyLaunch", cannonPos);

            // The shot direction runs from the muzzle to the lead point, and this ship's velocity
            // is passed along with the spawn.
            MasterPoolManager.mSelf.SpawnEnergyBall(cannonPos, this.EntityType, .25f, Vector3.Normalize(targetPos - cannonPos), this.Velocity);
        }

        /// <summary>
        /// Any general damage that drains the shield counts as a player kill here, with no check on
        /// who dealt it.
        /// </summary>
        public override void ApplyGeneralDamage(int dmg)
        {
            base.ApplyGeneralDamage(dmg);

            if (ShieldStrength <= 0)
            {
                // Resets missile, bug-out and alive state before the ship is released back to the
                // enemy pool by its ID.
                mMisslesEnRoute = 0;

                this.Alive = false;
                BuggedOut = false;
                mBugOutTime = 3000;

                //set drop rates
                POD_TYPE dropType = mDropType;

                EnemyShipPoolManager.Release(this.ID);

                // RANDOM spawns one random pod at the wreck. Any other type spawns exactly that
                // pod.
                if (dropType == POD_TYPE.RANDOM)
                    MasterPoolManager.mSelf.SpawnRandomPod(1, Position);
                else
                    MasterPoolManager.mSelf.SpawnPodType(dropType, Position);


                //make sure to increment kill count since player made the kill
                MasterPoolManager.mSelf.PlayerList[0].Kills++;

                // Score grows with the class ordinal: ordinal 0 gives 50 and ordinal 2 gives 150.
                MasterPoolManager.mSelf.PlayerList[0].Score += 50 + ((int)Class * 50);

                // During arcade Phase2, each round counts kills of one class only: Fighter in
                // Round1, Heavy in Round2, Commander in Round3.
                if(Globals.mCurrentGameState == GameState.Arcade)
                    if (Arcade.mPhase == Arcade.ArcadePhase.Phase2)
                    {
                        //track player's wave score
                        switch (Arcade.mRound)
                        {
                            case Arcade.ArcadeRound.Round1:

                                if (Class == EnemyClass.Fighter)
                                {
                                    MasterPoolManager.mSelf.PlayerList[0].KillTypeCount++;
                                }

                                break;
                            case Arcade.ArcadeRound.Round2:


                                if (Class == EnemyClass.Heavy)
                                {
                                    MasterPoolManager.mSelf.PlayerList[0].KillTypeCount++;
                                }

                                break;
                            case Arcade.ArcadeRound.Round3:


                                if (Class == EnemyClass.Commander)
                                {
                                    MasterPoolManager.mSelf.PlayerList[0].KillTypeCount++;
                                }

                                break;
                        }
                    }
            }
        }

        /// <summary>
        /// Same death path as general damage, except that kills, score and round tallies are
        /// credited only when the shooter is the player's ship. The pod drops whoever made the
        /// kill.
        /// </summary>
        public override void ApplyLaserDamage(ENTITY_TYPE type, ENTITY_TYPE shooter)
        {
            base.ApplyLaserDamage(type, shooter);

            if (ShieldStrength <= 0)
            {
                mMisslesEnRoute = 0;

                this.Alive = false;
                BuggedOut = false;
                mBugOutTime = 3000;

                //set drop rates
                POD_TYPE dropType = mDropType;

                EnemyShipPoolManager.Release(this.ID);

                if (dropType == POD_TYPE.RANDOM)
                    MasterPoolManager.mSelf.SpawnRandomPod(1, Position);
                else
                    MasterPoolManager.mSelf.SpawnPodType(dropType, Position);

                if (shooter == ENTITY_TYPE.PlayerShip)
                {
                    //make sure to increment kill count since player made the kill
                    MasterPoolManager.mSelf.PlayerList[0].Kills++;

                    MasterPoolManager.mSelf.PlayerList[0].Score += 50 + ((int)Class * 50);
                    if(Globals.mCurrentGameState == GameState.Arcade)
                        if (Arcade.mPhase == Arcade.ArcadePhase.Phase2)
                        {

                            //track player's wave score
                            switch (Arcade.mRound)
                            {
                                case Arcade.ArcadeRound.Round1:

                                    if (Class == EnemyClass.Fighter)
                                    {
                                        MasterPoolManager.mSelf.PlayerList[0].KillTypeCount++;
                                    }

                                    break;
                                case Arcade.ArcadeRound.Round2:


                                    if (Class == EnemyClass.Heavy)
                                    {
                                        MasterPoolManager.mSelf.PlayerList[0].KillTypeCount++;
                                    }

                                    break;
                                case Arcade.ArcadeRound.Round3:


                                    if (Class == EnemyClass.Commander)
                                    {
                                        MasterPoolManager.mSelf.PlayerList[0].KillTypeCount++;
                                    }

                                    break;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Writes mDirection directly using mRotationRate and does not renormalize, so a caller
        /// must normalize afterwards as NormalAi does.
        /// </summary>
        protected void TurnToFace(Vector3 targetPosition)
        {
            Vector3 toTarget = Vector3.Normalize(targetPosition - mPosition);

            //lerp the facing direction towards the target
            mDirection = Vector3.Lerp(Direction, toTarget, mRotationRate);


        }
        #endregion Methods
    }
}
