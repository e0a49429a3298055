/*
 * Runs the player's ship as a state machine. Each Update first lets the base ship update, then
 * hands control to the current State, which reads input and sets Yaw, Pitch, Roll and Thrust or
 * plays a scripted sequence, and finally moves the 3D audio listener onto the ship. States switch
 * only through ChangeState, which calls Exit on the old state and Enter on the new one. Each ship
 * creates its five state objects once, so timers and counters inside a state live on the ship and
 * are reset in Enter. The damage overrides force the death state once shields reach zero, whatever
 * state is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using ModelMeshPart = Microsoft.Xna.Framework.Graphics.ModelMeshPart;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Graphics;
using static SpaceFighter4.Graphics.AnimatedSprite;
using SpaceFighter4.Graphics.UserInterface;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Entities.Ships
{
    public class PlayerShip : Ship
    {
        private TargetLock mTargetLock;
        /// <summary>
        /// Always refers to one of the five state instances below. It starts as the normal state
        /// and changes only through ChangeState, so Exit and Enter stay paired.
        /// </summary>
        private State mCurrentState;
        private State mNormalState = new NormalState();
        private State mOutOfBoundsState = new OutOfBoundsState();
        private State mManeuveringState = new ManeuveringState();
        private State mDeathState = new DeathState();
        private State mCollidingState = new CollidedState();
        private bool mIsCollided;
        /// <summary>
        /// Controller vibration strength used during the death sequence. Explosions set it to 0.5
        /// or 1, and it then drops by 0.01 per update until it is no longer positive.
        /// </summary>
        public float Rumble;

        public TargetLock TargetLock
        {
            get { return mTargetLock; }
            set { mTargetLock = value; }
        }

        /// <summary>
        /// Sum of the three tactical pod types; for example 1 big bomb, 2 slow and 0 gravity pods
        /// gives 3.
        /// </summary>
        public int PodCountAllTactical
        {
            get { return podCount(POD_TYPE.BIGBOMB) + podCount(POD_TYPE.SLOW) + podCount(POD_TYPE.GRAVITY); }
        }

        public bool IsCollided
        {
            get { return mIsCollided; }
            set { mIsCollided = value; }
        }

        public bool IsManeuvering { get; set; }
        
        public ManeuveringState.Maneuver ShipManeuver { get; set; }
        
        public Vector3 CameraShake { get; set; }

        public bool Shot { get; set; }
        
        public Random Rand { get; set; }

        public int ShakeStrength { get; set; }

        public PlayerShip(int shipId, int shieldStrength, float rotationRate,
            float thrust, string texture, string normal, string glow, string modelName):
            base(shipId, shieldStrength, rotationRate, thrust, texture, normal, glow, modelName, true)
        {
            // The state objects already exist here because field initializers run before the
            // constructor body. mCurrentState is set after Reset, so the ship starts in the normal
            // state.
            Reset();
            CameraShake = Vector3.Zero;
            Rand = new Random();

            ShakeStrength = 5;
            mCurrentState = mNormalState;
            mEntityType = ENTITY_TYPE.PlayerShip;

            // Applies to every engine trail the base constructor set up.
            foreach (EngineTrail et in mEngineTrailList) { et.InitialWidth = 1.0f; }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Only the current state's Update runs here; if it calls ChangeState, the new state's
            // Update starts on the next call.
            mCurrentState.Update(this, gameTime);

            // Any hit-shake still pending is dropped when leaving normal flight, so it never
            // resumes after a maneuver or collision, and the next one starts from full strength.
            if (!(mCurrentState is NormalState)) { Shot = false; ShakeStrength = 5; }

            // Update the 3D sound listener to match the player
            Globals.mListenerWorld.Translation = Position;
            // The listener takes the ship's orientation as well as its position, so 3D sounds are
            // placed relative to the ship.
            Globals.mListenerWorld.Forward = Direction;
            Globals.mListenerWorld.Up = Up;
        }

        /// <summary>
        /// Sphere-against-sphere test only; no finer shape of either entity is consulted.
        /// </summary>
        public override bool CheckCollision(Entity otherEntity) { return mBoundingSphere.Intersects(otherEntity.BoundingSphere); }

        private void ChangeState(State nextState)
        {
            // A request for the current state is ignored, so repeated calls, such as further
            // damage while already dying, do not rerun Enter and reset that state's timers.
            if (mCurrentState == nextState) { return; }

            mCurrentState.Exit(this);
            mCurrentState = nextState;
            mCurrentState.Enter(this);
        }

        public virtual void FirePod(POD_TYPE pod)
        {
            // Uses the last pod of the requested type, and does nothing when there is none. The
            // pod is detached from the ship before being launched from it.
            BasePod lastPod = GetLastPod(pod);
            if (lastPod == null) { return; }

            lastPod.DetatchFromShip();
            lastPod.Launch(this);
        }

        public override void ApplyGeneralDamage(int dmg)
        {
            base.ApplyGeneralDamage(dmg);
            // This can interrupt any state; ChangeState ignores the call if the ship is already
            // dying.
            if (ShieldStrength <= 0) { ChangeState(mDeathState); }
        }

        public override void ApplyLaserDamage(ENTITY_TYPE type, ENTITY_TYPE shooter)
        {
            base.ApplyLaserDamage(type, shooter);

            // Each laser hit requests the "Maneuvers" help tip and sets tipPause, provided that
            // tip exists and help tips are enabled; the death state clears both every update.
            if (Globals.mTipDictionary.ContainsKey("Maneuvers") && Globals.mStorageManager.HelpTipsEnabled)
            {
                Globals.tipKey = "Maneuvers";
                Globals.tipPause = true;
            }

            if (ShieldStrength <= 0) { ChangeState(mDeathState); }
        }

        protected void SetActiveTacticalPod(POD_TYPE ptype)
        {
            mActiveTacticalType = ptype;
        }

        /// <summary>
        /// Linear scan of all pods that returns true as soon as any shield pod is being consumed.
        /// It blocks a second shield pod from starting and decides invincibility on leaving the
        /// out-of-bounds state.
        /// </summary>
        protected bool IsConsumingShield()
        {
            for (int i = 0; i < mPods.Count; i++)
            {
                if (mPods[i].PodType == POD_TYPE.SHIELD && mPods[i].BeingConsumed)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same scan as IsConsumingShield, but for engine pods.
        /// </summary>
        protected bool IsConsumingEngine()
        {
            for (int i = 0; i < mPods.Count; i++)
            {
                if (mPods[i].PodType == POD_TYPE.ENGINE && mPods[i].BeingConsumed)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Base for the ship's states. Every hook is empty by default, and ChangeState calls Exit
        /// on the old state before Enter on the new one.
        /// </summary>
        public abstract class State
        {
            public virtual void Enter(PlayerShip entity) { }
            public virtual void Update(PlayerShip entity, GameTime gameTime) { }
            public virtual void Exit(PlayerShip entity) { }
        }

        private class NormalState : State
        {
            public override void Update(PlayerShip ship, GameTime gameTime)
            {
                InputManager im = Globals.mInputManager;
                float dTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Input is scaled by the rotation rate here and again below together with dTime,
                // so the rate enters twice. For example, input 1, rate 2 and dTime 0.016 give 1*2
                // = 2, then 2*2*0.016 = 0.064.
                ship.Yaw = im.Yaw() * ship.mRotationRate;
                ship.Pitch = im.Pitch() * ship.mRotationRate;
                ship.Roll = im.Roll() * ship.mRotationRate;
                ship.Yaw = ship.Yaw * ship.mRotationRate * dTime;
                ship.Pitch = ship.Pitch * ship.mRotationRate * dTime;
                ship.Roll = ship.Roll * ship.mRotationRate * dTime;

                // While boosting, the field of view narrows by 0.1 degree per update down to about
                // 40 degrees; otherwise it widens back to about 45, roughly 50 updates each way.
                // The projection is rebuilt only on updates where the angle changes (16:9 aspect,
                // near 10, far 20000) and copied to the sprite effect so billboards use the same
                // projection.
                if (ship.SpeedBoost)
                {
                    if (Globals.mFieldOfView > MathHelper.ToRadians(40.0f))
                    {
                        Globals.mFieldOfView -= MathHelper.ToRadians(0.10f);
                        Globals.mProjection = Matrix.CreatePerspectiveFieldOfView(Globals.mFieldOfView,
                            1.77777777f, 10, 20000);
                        AnimatedSpriteManager.mSelf.SpriteEffect.Projection = Globals.mProjection;
                    }
                }
                else
                {
                    if (Globals.mFieldOfView < MathHelper.ToRadians(45.0f))
                    {
                        Globals.mFieldOfView += MathHelper.ToRadians(0.10f);
                        Globals.mProjection = Matrix.CreatePerspectiveFieldOfView(Globals.mFieldOfView,
                            1.77777777f, 10, 20000);
                        AnimatedSpriteManager.mSelf.SpriteEffect.Projection = Globals.mProjection;
                    }
                }

                ship.Thrust = im.Thrust() * ship.MaxThrust;

                // Each press consumes one engine pod if there is one. A shield pod is refused
                // while another is already being consumed.
                if (im.ConsumeEnginePod())
                {
                    BasePod ep = null;
                    ep = ship.GetLastPod(POD_TYPE.ENGINE);
                    if (ep != null) { ship.ConsumePod(ep); }
                }
                if (im.ConsumeShieldPod())
                {
                    BasePod sp = null;
                    sp = ship.GetLastPod(POD_TYPE.SHIELD);
                    if (sp != null && !ship.IsConsumingShield()) { ship.ConsumePod(sp); }
                }

                // Weapon pods need a target. The button is marked as pressed even when no weapon
                // pod is left.
                if(im.FireWeaponPod() && ship.mTargetLock.TargetShip != null)
                {
                    im.buttonPressed = true;
                    if (ship.PodCountWeapon > 0)
                    {
                        ship.FirePod(POD_TYPE.WEAPON);

                        // For non-turret targets, missiles already in flight count as 10 shield
                        // points each, and once they cover the target's shield the lock moves on.
                        // Shield 25 switches after the third missile, since 30 >= 25. Capital
                        // ships step the lock twice.
                        if (!(ship.TargetLock.TargetShip is Turret))
                        {
                            ship.TargetLock.TargetShip.mMisslesEnRoute++;
                            if (ship.TargetLock.TargetShip.ShieldStrength <=
                                ship.TargetLock.TargetShip.mMisslesEnRoute * 10)
                            {
                                ship.TargetLock.ToggleLockRight(ship.Position, ship.Direction);

                                if (ship.TargetLock.TargetShip is CapitalShips)
                                {
                                    ship.TargetLock.ToggleLockRight(ship.Position, ship.Direction);
                                }
                            }
                        }

                    }
                }
                // Tactical pods fire only when the target lock has snapped, and the type fired is
                // whichever one is currently selected.
                if(im.UseSpecialPod() && ship.mTargetLock.TargetShip != null && ship.mTargetLock.Snapped)
                {
                    ship.FirePod(ship.mActiveTacticalType);
                }

                // Right cycles big bomb, slow, gravity and back to big bomb; left runs the reverse
                // order. Right wins if both are reported, and any other active type is left
                // unchanged.
                if(im.ToggleTacticalPodRight())
                {
                    switch(ship.mActiveTacticalType)
                    {
                        case POD_TYPE.BIGBOMB:
                            ship.SetActiveTacticalPod(POD_TYPE.SLOW);
                            break;
                        case POD_TYPE.SLOW:
                            ship.SetActiveTacticalPod(POD_TYPE.GRAVITY);
                            break;
                        case POD_TYPE.GRAVITY:
                            ship.SetActiveTacticalPod(POD_TYPE.BIGBOMB);
                            break;
                    }
                }
                else if (im.ToggleTacticalPodLeft())
                {
                    switch (ship.mActiveTacticalType)
                    {
                        case POD_TYPE.BIGBOMB:
                            ship.SetActiveTacticalPod(POD_TYPE.GRAVITY);
                            break;
                        case POD_TYPE.SLOW:
                            ship.SetActiveTacticalPod(POD_TYPE.BIGBOMB);
                            break;
                        case POD_TYPE.GRAVITY:
                            ship.SetActiveTacticalPod(POD_TYPE.SLOW);
                            break;
                    }
                }

                if(im.TargetNearest())
                {
                    im.buttonPressed = true;
                    ship.TargetLock.TargetNearest(ship.Position, ship.Direction);
                }

                if(im.TargetToggleUp())
                {
                    im.buttonPressed = true;
                    ship.TargetLock.ToggleLockLeft(ship.Position, ship.Direction);
                }

                if (im.TargetToggleDown())
                {
                    im.buttonPressed = true;
                    ship.TargetLock.ToggleLockRight(ship.Position, ship.Direction);
                }

                // Held fire is throttled by the input manager's AllowUpdate with 100, and the
                // lasers aim along the target lock's crosshair vector.
                if(im.Fire())
                {
                    im.buttonPressed = true;
                    if(im.AllowUpdate(gameTime, 100))
                    {
                        ship.FireLasers(ENTITY_TYPE.PlayerShip, ship.mTargetLock.mCrosshairVector);
                    }
                }

                // mWorldLimit is compared with the squared distance from the origin. These three
                // checks run in order, and each ChangeState exits the previous state, so the last
                // true one wins. Out of bounds, collided and maneuvering together goes normal,
                // out-of-bounds, collided, maneuvering, and the collided Exit clears IsCollided on
                // the way.
                if(ship.Position.LengthSquared() > ship.mWorldLimit) { ship.ChangeState(ship.mOutOfBoundsState); }
                if(ship.IsCollided) { ship.ChangeState(ship.mCollidingState); }
                if(ship.IsManeuvering) { ship.ChangeState(ship.mManeuveringState); }

                // Each shot shakes for six updates at strengths 5, 4, 3, 2, 1 and 0. Random.Next
                // gives components in [-S, S), and the ship is pushed opposite the shake scaled by
                // S. The post-decrement ends the run when S was 0, which leaves CameraShake at
                // zero before the strength resets to 5.
                if (ship.Shot)
                {
                    ship.CameraShake = new Vector3(ship.Rand.Next(-ship.ShakeStrength, ship.ShakeStrength),
                        ship.Rand.Next(-ship.ShakeStrength, ship.ShakeStrength), 
                        ship.Rand.Next(-ship.ShakeStrength, ship.ShakeStrength));
                    ship.ApplyForce(-ship.CameraShake * ship.ShakeStrength);

                    if (ship.ShakeStrength-- <= 0)
                    {
                        ship.ShakeStrength = 5;
                        ship.Shot = false;
                    }
                }
            }
        }

        private class OutOfBoundsState : State
        {
            /// <summary>
            /// Hides the boundary, flags the player as out of bounds and makes the ship invincible
            /// while it is steered back.
            /// </summary>
            public override void Enter(PlayerShip entity)
            {
                LevelBoundary.IsDrawn = false;
                LevelBoundary.OutOfBounds = true;
                entity.IsInvincible = true;
            }

            public override void Update(PlayerShip ship, GameTime gameTime)
            {
                // Player control is replaced with full thrust, no yaw or roll, and a direction
                // that moves 5% of the way toward the origin each update before being
                // renormalized. Pitch is 0.05 only when the direction to the origin is exactly +Z.
                Vector3 toCenter = Vector3.Normalize(-ship.Position);
                float dot = Vector3.Dot(toCenter, Vector3.UnitZ);

                ship.Pitch = dot==1 ? 0.05f : 0.00f;
                ship.Yaw = 0f;
                ship.Roll = 0f;
                ship.Thrust = ship.MaxThrust;

                ship.Direction = Vector3.Normalize(Vector3.Lerp(ship.Direction, 
                    Vector3.Normalize(-ship.Position), 0.05f));

                // Returns to normal flight once the squared distance drops below WorldLimit.
                if(ship.Position.LengthSquared() < ship.WorldLimit) { ship.ChangeState(ship.mNormalState); }
            }

            public override void Exit(PlayerShip entity)
            {
                LevelBoundary.IsDrawn = true;
                LevelBoundary.OutOfBounds = false;
                // Invincibility stays on only if a shield pod is still being consumed.
                entity.IsInvincible = entity.IsConsumingShield();
            }
        }

        public class ManeuveringState : State
        {
            public enum Maneuver
            {
                ImmelmannDown,
                ImmelmannUp,
                RollLeft,
                RollRight
            };

            private Maneuver mManeuver;
            private Vector3 mRight;
            private Vector3 mLeft;
            /// <summary>
            /// Counts down by one per update, and the maneuver helpers switch phase on its current
            /// value.
            /// </summary>
            private int mManeuverDuration;

            public override void Enter(PlayerShip entity)
            {
                // The requested maneuver is copied, so later changes to ShipManeuver do not alter
                // one in progress. Immelmann turns start at 100 with a slow camera lerp, and rolls
                // start at 50 with a faster one. An unknown value gets 0 and returns to normal
                // flight on the first update.
                mManeuver = entity.ShipManeuver;
                switch(mManeuver)
                {
                    case Maneuver.ImmelmannDown:
                    case Maneuver.ImmelmannUp:
                        mManeuverDuration = 100;
                        Camera.mCamLerp = 0.01f;
                        break;
                    case Maneuver.RollLeft:
                    case Maneuver.RollRight:
                        mManeuverDuration = 50;
                        // The side vectors are captured once, so the sideways push keeps its
                        // starting direction while the ship rolls.
                        mLeft = entity.World.Left;
                        mRight = entity.World.Right;
                        Camera.mCamLerp = 0.1f;
                        break;
                    default:
                        mManeuverDuration = 0;
                        break;
                }
            }

            public override void Update(PlayerShip ship, GameTime gameTime)
            {
                InputManager im = Globals.mInputManager;

                switch (mManeuver)
                {
                    case Maneuver.ImmelmannDown:
                        {
                            ImmelmannDown(ship);
                            break;
                        }
                    case Maneuver.ImmelmannUp:
                        {
                            ImmelmannUp(ship);
                            break;
                        }
                    case Maneuver.RollLeft:
                        {
                            RollLeft(ship);
                            break;
                        }
                    case Maneuver.RollRight:
                        {
                            RollRight(ship);
                            break;
                        }
                }

                // Tactical selection and laser fire work here as in normal flight, but pods and
                // target changes do not.
                if (im.ToggleTacticalPodRight())
                {
                    switch (ship.mActiveTacticalType)
                    {
                        case POD_TYPE.BIGBOMB:
                            ship.SetActiveTacticalPod(POD_TYPE.SLOW);
                            break;
                        case POD_TYPE.SLOW:
                            ship.SetActiveTacticalPod(POD_TYPE.GRAVITY);
                            break;
                        case POD_TYPE.GRAVITY:
                            ship.SetActiveTacticalPod(POD_TYPE.BIGBOMB);
                            break;
                    }
                }
                else if (im.ToggleTacticalPodLeft())
                {
                    switch (ship.mActiveTacticalType)
                    {
                        case POD_TYPE.BIGBOMB:
                            ship.SetActiveTacticalPod(POD_TYPE.GRAVITY);
                            break;
                        case POD_TYPE.SLOW:
                            ship.SetActiveTacticalPod(POD_TYPE.BIGBOMB);
                            break;
                        case POD_TYPE.GRAVITY:
                            ship.SetActiveTacticalPod(POD_TYPE.SLOW);
                            break;
                    }
                }

                if (im.Fire())
                {
                    im.buttonPressed = true;
                    if (im.AllowUpdate(gameTime, 100))
                    {
                        ship.FireLasers(ENTITY_TYPE.PlayerShip, ship.mTargetLock.mCrosshairVector);
                    }
                }

                // Because of the post-decrement, the helpers see every value from the start count
                // down to 0 before the exit, so an Immelmann runs 101 updates and a roll 51.
                if (mManeuverDuration-- <= 0) { ship.ChangeState(ship.mNormalState); }
            }

            public override void Exit(PlayerShip entity)
            {
                // Clearing the flag is needed, or NormalState would see IsManeuvering and re-enter
                // this state on its next update. Rotation is zeroed so no spin carries over.
                entity.IsManeuvering = false;
                entity.Pitch = 0f;
                entity.Yaw = 0f;
                entity.Roll = 0f;
            }

            /// <summary>
            /// The first phase (duration 40 and above, 61 updates from 100) pitches down at 0.05,
            /// and the remaining 40 updates roll at -0.08 instead. Thrust stays at maximum
            /// throughout.
            /// </summary>
            private void ImmelmannDown(PlayerShip ship)
            {
                ship.Pitch = mManeuverDuration >= 40 ? -0.05f : 0f;
                ship.Yaw = 0f;
                ship.Roll = mManeuverDuration >= 40 ? 0f : -0.08f;
                ship.Thrust = ship.MaxThrust;
            }

            /// <summary>
            /// Mirror of ImmelmannDown with positive pitch and roll.
            /// </summary>
            private void ImmelmannUp(PlayerShip ship)
            {
                ship.Pitch = mManeuverDuration >= 40 ? 0.05f : 0f;
                ship.Yaw = 0f;
                ship.Roll = mManeuverDuration >= 40 ? 0f : 0.08f;
                ship.Thrust = ship.MaxThrust;
            }

            /// <summary>
            /// While the count is 25 or more (26 updates from 50), the ship rolls at -0.24 with
            /// thrust cut and is pushed along the captured left vector. After that it coasts with
            /// no roll.
            /// </summary>
            private void RollLeft(PlayerShip ship)
            {
                ship.Pitch = 0f;
                ship.Yaw = 0f;

                if (mManeuverDuration >= 25)
                {
                    ship.Roll = -0.24f;
                    ship.ApplyForce(mLeft * 10.0f);
                    ship.Thrust = 0f;
                }
                else
                {
                    ship.Roll = 0f;
                }
            }

            /// <summary>
            /// Mirror of RollLeft, pushing along the captured right vector.
            /// </summary>
            private void RollRight(PlayerShip ship)
            {
                ship.Pitch = 0f;
                ship.Yaw = 0f;

                if (mManeuverDuration >= 25)
                {
                    ship.Roll = 0.24f;
                    ship.ApplyForce(mRight * 10.0f);
                    ship.Thrust = 0f;
                }
                else
                {
                    ship.Roll = 0f;
                }
            }
        }

        private class DeathState : State
        {
            private const int explosionRate = 45;
            private const float smallExplosionSize = 0.03f;
            private const float largeExplosionSize = 0.4f;
            private long elapsedTime;
            /// <summary>
            /// Time advances a fixed 33 ms per update rather than real time, so the sequence is
            /// counted in updates. Reaching 8 s takes 243 updates (243*33 ms = 8.019 s).
            /// </summary>
            private long stride = TimeSpan.FromMilliseconds(33).Ticks;
            private long explodeTime = TimeSpan.FromSeconds(8).Ticks;
            private long explodeDelay;
            private Random rand = new Random();
            private bool exploded;
            private int step;
            
            public override void Enter(PlayerShip ship)
            {
                // All sequence fields are reset because this instance belongs to the ship and is
                // reused. A near-zero roll or pitch gets a random value within ±0.015, so neither
                // stays near zero.
                Globals.mInputManager.Rumble(0f);
                Globals.tipsDisabled = true;
                
                ship.IsDead = true;
                ship.Rumble = 0f;
                elapsedTime = 0;
                exploded = false;
                // The wreck stays visible five strides (165 ms) after the final explosion.
                explodeDelay = stride * 5;
                step = 0;

                Globals.mAudioManager.StopAlarms();

                if(Math.Abs(ship.Roll) < 0.001f) { ship.Roll = ((float)rand.NextDouble() - 0.5f) * smallExplosionSize; }
                if (Math.Abs(ship.Pitch) < 0.001f) { ship.Pitch = ((float)rand.NextDouble() - 0.5f) * smallExplosionSize; }
            }

            private Vector3 GetRandomLocator(PlayerShip ship)
            {
                // Picks one locator uniformly from the engine, shield, weapon and special lists
                // and moves it into world space with the ship's World matrix. At least one of the
                // lists must be non-empty.
                List<Matrix> matrices = new List<Matrix>();
                matrices.AddRange(ship.mPodsEngine);
                matrices.AddRange(ship.mPodsShield);
                matrices.AddRange(ship.mPodsWeapon);
                matrices.AddRange(ship.mPodsSpec);

                int index = rand.Next(matrices.Count);
                return (matrices[index] * ship.World).Translation;
            }

            public override void Update(PlayerShip ship, GameTime gameTime)
            {
                // Cleared every update so that a help tip requested during death, such as one from
                // a laser hit, never shows or pauses the game.
                Globals.tipKey = "";
                Globals.tipPause = false;

                elapsedTime += stride;
                float t = ((float)elapsedTime / explodeTime);

                // Small explosions fire on steps 0, 45, 90 and so on until the final one, each at
                // a random pod locator with rumble 0.5. Rumble falls 0.01 per update, so it would
                // take 50 updates to fade, but it is refreshed every 45.
                if (!exploded && step % explosionRate == 0)
                {
                    Vector3 pos = GetRandomLocator(ship);
                    Globals.mAudioManager.PlaySound("Explosion", pos);
                    AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(pos, AnimatedBillboard.EXPLOSION, smallExplosionSize, 1, 1);
                    ship.Rumble = 0.5f;
                }

                if (ship.Rumble > 0f) 
                { 
                    Globals.mInputManager.Rumble(ship.Rumble);
                    ship.Rumble -= 0.010f;
                }
                else
                {
                    Globals.mInputManager.Rumble(0f);
                }
                step++;

                // Thrust falls with the square root of elapsed time. At 2 s, t is 0.25 and its
                // root is 0.5, giving half of MaxThrust; from 8 s on it is 0.
                t = (float)Math.Pow(t, 0.5);
                t = Math.Min(1, t);
                ship.Thrust = MathHelper.Lerp(ship.MaxThrust, 0f, t);

                // This check runs before the final explosion below, so hiding happens on a later
                // update. The big explosion lands on update 243, and the ship disappears on update
                // 248, when 248*33 ms exceeds 8.165 s.
                if (exploded && (elapsedTime > explodeTime + explodeDelay)) { ship.IsDrawn = false; }
                if (!exploded && elapsedTime > explodeTime)
                {
                    Globals.mAudioManager.PlaySound("Explosion", ship.Position);
                    AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(ship.Position, AnimatedBillboard.EXPLOSION, largeExplosionSize,
                        1, 4);
                    exploded = true;
                    ship.Rumble = 1f;
                }
            }
        }

        private class CollidedState : State
        {
            private long elapsedTime;
            private long stride = TimeSpan.FromMilliseconds(33).Ticks;
            private long totalTime = TimeSpan.FromSeconds(1).Ticks;

            public override void Enter(PlayerShip entity)
            {
                entity.IsCollided = true;
                elapsedTime = 0;
            }

            public override void Update(PlayerShip ship, GameTime gameTime)
            {
                // As in the death state, time advances 33 ms per update, so the ship returns to
                // normal flight on the 31st update (31*33 ms = 1.023 s).
                elapsedTime += stride;
                if (elapsedTime > totalTime) { ship.ChangeState(ship.mNormalState); }
            }

            /// <summary>
            /// Clearing the flag is what stops NormalState from re-entering this state straight
            /// away.
            /// </summary>
            public override void Exit(PlayerShip entity) { entity.IsCollided = false; }
        }
    }
}
