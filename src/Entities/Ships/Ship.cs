/*
 * Holds the shared state and behaviour of every ship: shield strength, installed pods, mount and
 * gun positions read from model bones, engine trails and the death event. The constructor or
 * CreateShip reads the model's bones through SetLocators into lists of mount matrices. AddPod
 * places each pod on a free mount of its kind and records that mount in mTakenPositions until
 * RemovePod frees it. Update moves the ship and rebuilds its world matrix before the shield,
 * trails and target position are refreshed from it. Damage methods lower ShieldStrength, whose
 * setter clamps at zero and ignores changes while the ship is invincible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Managers;
using SpaceFighter4.Graphics;

namespace SpaceFighter4.Entities.Ships
{
    /// <summary>
    /// Derived ships inherit pod handling, damage and trail drawing; the base Entity supplies the
    /// position, velocity, model and world matrix used here.
    /// </summary>
    public abstract class Ship : Entity
    {
        public const int MAX_ENGINES = 10;

        #region Fields

        protected bool mIsTargeted;
        /// <summary>
        /// Only setting IsDead to true raises DeathEvent; writing this field directly skips the
        /// event.
        /// </summary>
        protected bool mIsDead = false;
        /// <summary>
        /// While true, the ShieldStrength setter ignores every assignment, so damage has no effect
        /// and the shield does not flash.
        /// </summary>
        protected bool mIsInvicible = false;
        protected int mCurrentShieldStrength;
        protected int mMaxShieldStrength;
        /// <summary>
        /// Cached reciprocal of mMaxShieldStrength, so GetShieldPercentage multiplies instead of
        /// dividing; every place that sets the maximum also refreshes it.
        /// </summary>
        protected float mMaxShieldStrengthInverted;
        protected int mWeaponPodDelay;

        protected float mWorldLimit = 25000000.0f;

        /// <summary>
        /// Installed pods in install order; podCount counts by type over this list and GetLastPod
        /// scans it from the end.
        /// </summary>
        protected List<BasePod> mPods = new List<BasePod>();

        /// <summary>
        /// Defaults to BIGBOMB; PodCountActiveTactical counts pods of whatever type is stored here.
        /// </summary>
        protected POD_TYPE mActiveTacticalType = POD_TYPE.BIGBOMB;

        //--------Sets of Position Matrices For Various Pods & Lasers on this Ship-------
        //Pod Locations
        protected List<Matrix> mPodsEngine = new List<Matrix>();
        /// <summary>
        /// Each of these lists holds the transform of a bone whose name begins with a given prefix;
        /// SetLocators appends to them and never clears them.
        /// </summary>
        protected List<Matrix> mPodsWeapon = new List<Matrix>();
        protected List<Matrix> mPodsSpec = new List<Matrix>();
        protected List<Matrix> mPodsShield = new List<Matrix>();
        /// <summary>
        /// Mount matrices already holding a pod, from all mount kinds together; List.Contains
        /// compares matrices by value, so two mounts with identical transforms count as one taken
        /// position.
        /// </summary>
        protected List<Matrix> mTakenPositions = new List<Matrix>();

        //Full
        protected List<Matrix> mLocLaser = new List<Matrix>();
        /// <summary>
        /// Filled from bones named with the loc_cannon prefix; nothing in this class reads it.
        /// </summary>
        protected List<Matrix> mCannonLocations = new List<Matrix>();
        /// <summary>
        /// One entry per engine bone; Update indexes mEngineTrailList by this count, so that list
        /// must hold at least as many trails while DrawTrails is set.
        /// </summary>
        protected List<Matrix> mLocEngine = new List<Matrix>();

        /// <summary>
        /// Created in the constructor with this ship as owner; CreateShip resizes it to 1.25 times
        /// ModelSize.
        /// </summary>
        protected Shield mShield;

        //If we want to draw them
        protected List<EngineTrail> mEngineTrailList = new List<EngineTrail>();

        //pre-init these to use later, so as to not cause a ton of GC
        protected List<EngineTrail> mCachedEngineTrails = new List<EngineTrail>();

        //Colors for the trails
        protected Vector3 mTrailColor = new Vector3(0.0f, 0.0f, 1.0f);
        protected Vector3 mBoostTrailColor = new Vector3(0.0f, 1.0f, 0.0f);

        /// <summary>
        /// Backing delegate for DeathEvent, kept private so only the IsDead setter can invoke it.
        /// </summary>
        private EventHandler<EventArgs> mDeathEvent;

        /// <summary>
        /// Stays the identity matrix unless the model has a bone named with the loc_cam prefix.
        /// </summary>
        protected Matrix mLocCockpit = Matrix.Identity;

        //Target stuff
        protected Vector3 mTargetPosition;
        public int mMisslesEnRoute = 0;

        public float ModelSize;

        public bool DrawTrails;

        #endregion

        #region Events

        /// <summary>
        /// Handlers run synchronously inside the IsDead setter, on each assignment of true, even
        /// when the ship was already dead.
        /// </summary>
        public event EventHandler<EventArgs> DeathEvent
        {
            add { mDeathEvent += value; }
            remove { mDeathEvent -= value; }
        }

        #endregion

        #region Properties

        public POD_TYPE ActivePodType { get { return mActiveTacticalType; } }

        public bool IsInvincible
        {
            get { return mIsInvicible; }
            set { mIsInvicible = value; }
        }

        public bool IsTargeted
        {
            get { return mIsTargeted; }
            set { mIsTargeted = value; }
        }

        public float MaxThrust
        {
            get { return mMaxThrust; }
            set { mMaxThrust = value; }
        }

        /// <summary>
        /// Get or set the <c>Ship's</c> current shield strength
        /// </summary>
        public int ShieldStrength
        {
            get { return mCurrentShieldStrength; }
            set
            {
                if (!mIsInvicible)
                {
                    if (value <= 0)
                    {
                        mCurrentShieldStrength = 0;
                    }
                    else
                    {
                        mCurrentShieldStrength = value;
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the <c>Ship's</c> maximum shield strength
        /// </summary>
        public int MaxShieldStrength
        {
            get { return mMaxShieldStrength; }
            // A maximum of 0 makes the cached reciprocal positive infinity instead of throwing,
            // because this is float division.
            set { mMaxShieldStrength = value; mMaxShieldStrengthInverted = 1.0f / mMaxShieldStrength; }
        }

        public bool IsDead
        {
            get { return mIsDead; }
            // Setting false, as Reset does, only clears the flag and raises nothing.
            set 
            { 
                mIsDead = value;

                if (mIsDead && mDeathEvent != null)
                {
                    mDeathEvent(this, EventArgs.Empty);

                }
            }
        }

        public Shield ShipShield 
        {
            get { return mShield; }
            set { mShield = value; }
        }

        public Matrix CockpitLocation { get { return mLocCockpit; } }

        public float WorldLimit { get { return mWorldLimit; } }

        public bool IsAlive { get { return mIsAlive; } }

        /// <summary>
        /// Returns a fraction rather than a percentage: 50 of a 200 maximum gives 50 × (1/200) =
        /// 0.25. It can exceed 1 when strength has been raised past the maximum.
        /// </summary>
        public float GetShieldPercentage()
        {
            return ShieldStrength * mMaxShieldStrengthInverted;
        }

        public Vector3 TargetPosition { get { return mTargetPosition; } }

        /// <summary>
        /// Each count property rescans mPods on every read, so its cost grows with the number of
        /// installed pods.
        /// </summary>
        public int PodCountEngine { get { return podCount(POD_TYPE.ENGINE); } }
        public int PodCountWeapon { get { return podCount(POD_TYPE.WEAPON); } }
        public int PodCountActiveTactical { get { return podCount(mActiveTacticalType); } }
        public int PodCountBigBomb { get { return podCount(POD_TYPE.BIGBOMB); } }
        public int PodCountGravity { get { return podCount(POD_TYPE.GRAVITY); } }
        public int PodCountSlow { get { return podCount(POD_TYPE.SLOW); } }
        public int PodCountShield { get { return podCount(POD_TYPE.SHIELD); } }

        /// <summary>
        /// Capacity comes from how many matching mount bones the model has, not from a fixed
        /// constant.
        /// </summary>
        public int MaxEnginePods { get { return mPodsEngine.Count; } }
        public int MaxShieldPods { get { return mPodsShield.Count; } }
        public int MaxTacticalPods { get { return mPodsSpec.Count; } }
        public int MaxWeaponPods { get { return mPodsWeapon.Count; } }

        public bool SpeedBoost { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Ship constructor
        /// </summary>
        /// <param name="shipId">The id of the <c>Ship</c></param>
        /// <param name="shieldStrength">The maximum shield strength of the <c>Ship</c></param>
        /// <param name="rotationRate">The <c>Ship's</c> rotation rate</param>
        /// <param name="thrust">The <c>Ship's</c> thrust rate</param>
        /// <param name="texture">The texture to be used for this <c>Ship</c></param>
        /// <param name="normal">The normal map to be used for this <c>Ship</c></param>
        /// <param name="glow">The glow texture to be used for this <c>Ship</c></param>
        /// <param name="model">The model to be used for this <c>Ship</c></param>
        /// <param name="isAlive">Whether the <c>Ship</c> starts alive</param>
        public Ship(int shipId, int shieldStrength, float rotationRate, float thrust, string texture, string normal, string glow,
            string model, bool isAlive)
            : base(shipId, rotationRate, true, isAlive, texture, normal, glow, model, true)
        {
            // ModelSize stays 0 when no model is loaded; otherwise it is the first mesh's bounding
            // radius times the X component of mScale, so a non-uniform scale is reduced to its X
            // axis.
            ModelSize = 0.0f;
            if (mModel != null)
            {
                Vector3 scale;
                Quaternion q;
                Vector3 a;

                mScale.Decompose(out scale, out q, out a);

                ModelSize = mModel.Meshes[0].BoundingSphere.Radius * scale.X;
            }

            // The shield must exist before ShieldStrength is set and before Update or Draw run,
            // since they call into it.
            mShield = new Shield(this);

            //setup shield
            mMaxShieldStrength = shieldStrength;
            // Both the maximum and its reciprocal are set here; going through the setter is
            // avoided only for the assignment itself, while the current strength below does use
            // the setter.
            mMaxShieldStrengthInverted = 1.0f / mMaxShieldStrength;
            // mIsInvicible is still false at this point, so the setter stores the full maximum.
            ShieldStrength = MaxShieldStrength;
            mMaxThrust = thrust;

            //Targeting info
            mIsTargeted = false;

            // Must run after the model is loaded, since it reads the model's bones to fill the
            // mount and engine lists used below.
            SetLocators();

            //populate our trail cache list, one trail for each engine and at least four
            for (int i = 0; i < Math.Max(4, mLocEngine.Count); ++i)
            {
                // Example: two engine bones give four cached trails, six engine bones give six, so
                // CreateShip can later reuse them for a model with more engines.
                mCachedEngineTrails.Add(new EngineTrail());
            }

            //setup trails if this is the player
            if (this is PlayerShip)
            {
                // Player ships get one trail per engine prepared here but start with trail drawing
                // off, so Update and Draw skip them until DrawTrails is set.
                DrawTrails = false;
                for (int i = 0; i < mLocEngine.Count; ++i)
                {
                    mEngineTrailList.Add(mCachedEngineTrails[i]);
                }
            }
        }

        #endregion

        #region Methods

        #region XNA Related Methods

        /// <summary>
        /// Update <c>Ship</c>
        /// </summary>
        /// <param name="gameTime">The current game tick (set by <c>GameHandler</c>)</param>
        public override void Update(GameTime gameTime)
        {
            // Dead ships are not moved and keep their last world matrix, shield state and target
            // position.
            if (mIsAlive)
            {
                // Order matters: the ship moves before the world matrix is rebuilt, and the
                // bounding spheres, trails and target position are then taken from that new world
                // matrix.
                UpdateRotationVectors();
                Move(gameTime);

                UpdateWorldMatrix();

                UpdateBoundingSpheres();

                mShield.Update();

                if (DrawTrails)
                {
                    for (int i = 0; i < mLocEngine.Count; ++i)
                    {
                        // Each engine bone is carried into world space by multiplying with World,
                        // and its translation becomes the newest point of that engine's trail.
                        mEngineTrailList[i].Update((mLocEngine[i] * World).Translation, mDirection);
                    }
                }

                // Refreshed once per update, so readers get the bounding sphere centre after this
                // frame's movement.
                mTargetPosition = BoundingSphere.Center;
            }
        }

        /// <summary>
        /// Draw <c>Ship</c>
        /// </summary>
        /// <param name="spriteBatch"></param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // The base draw runs first, whether or not the ship is alive; the shield and trails
            // are drawn after it.
            base.Draw(spriteBatch);

            // Turrets draw only through the base call, never their shield or trails.
            if (mIsAlive && mIsDrawn && !(this is Turret))
            {
                mShield.Draw(spriteBatch);

                if (DrawTrails)
                {
                    foreach (EngineTrail trail in mEngineTrailList)
                    {
                        // Every trail uses mTrailColor; the boost colour field is not applied
                        // here.
                        trail.Draw(spriteBatch, mTrailColor);
                    }
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            // The shield goes back to full through the setter, so an invincible ship keeps its
            // current value; IsDead is cleared without raising DeathEvent.
            ShieldStrength = MaxShieldStrength;
            IsDead = false;
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Initialize the properties of the <c>Ship</c>
        /// </summary>
        /// <param name="position">The position of the <c>Ship</c></param>
        /// <param name="shieldStrength"></param>
        /// <param name="rotationRate">The <c>Ship's</c> rotation rate</param>
        /// <param name="thrust">The <c>Ship's</c> thrust rate</param>
        /// <param name="texture">The texture to be used for this <c>Ship</c></param>
        /// <param name="normal">The normal map to be used for this <c>Ship</c></param>
        /// <param name="glow">The glow texture to be used for this <c>Ship</c></param>
        /// <param name="model">The model to be used for this <c>Ship</c></param>
        public virtual void CreateShip(Vector3 position, int shieldStrength, float rotationRate, float thrust,
            Texture2D texture, Texture2D normal, Texture2D glow, Model model)
        {
            mPosition = position;
            mMaxShieldStrength = shieldStrength;
            mMaxShieldStrengthInverted = 1.0f / mMaxShieldStrength;
            mCurrentShieldStrength = mMaxShieldStrength;
            mRotationRate = rotationRate;
            mMaxThrust = thrust;

            mIsAlive = true;

            mTexture = texture;
            mNormalsTexture = normal;
            mGlowTexture = glow;
            mModel = model;

            // The absolute bone transforms are cached once per model assignment rather than per
            // frame.
            mBoneTransforms = new Matrix[mModel.Bones.Count];
            mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);

            GenerateBoundingSpheres();

            Vector3 scale;
            Quaternion q;
            Vector3 a;

            mScale.Decompose(out scale, out q, out a);

            // Unlike the constructor, the size here comes from the bounding sphere built by
            // GenerateBoundingSpheres, again scaled only by the X component of mScale.
            ModelSize = mBoundingSphere.Radius * scale.X;

            // The shield is sized to 1.25 times the ship's radius, for example radius 8 gives a
            // shield scale of 10.
            mShield.Scale = Matrix.CreateScale(this.ModelSize * 1.25f);

            foreach (ModelMesh mesh in mModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Every mesh part of the model is switched to the shared global effect,
                    // replacing the effect it was loaded with.
                    part.Effect = Globals.mEffect;
                 }
            }

            UpdateWorldMatrix();

            // The pod mount, laser, cannon and engine lists are rebuilt so SetLocators does not
            // add a second copy of them.
            mPodsEngine = new List<Matrix>();
            mPodsWeapon = new List<Matrix>();
            mPodsShield = new List<Matrix>();
            mPodsSpec = new List<Matrix>();
            mLocLaser = new List<Matrix>();
            mCannonLocations = new List<Matrix>();
            mLocEngine = new List<Matrix>();

            SetLocators();

            //setup trails if they are drawn
            if (DrawTrails)
            {
                // Trails are rebuilt from the cache only when drawing is enabled; otherwise
                // mEngineTrailList keeps its earlier contents.
                mEngineTrailList.Clear();

                int count = mLocEngine.Count;
                // The cache grows to cover models with more engines than it was built for, and
                // never shrinks.
                while (mCachedEngineTrails.Count < count)
                {
                    mCachedEngineTrails.Add(new EngineTrail());
                }

                for (int i = 0; i < count; ++i)
                {
                    // Cleared before reuse so no trail points from the previous ship use appear at
                    // the new position.
                    mCachedEngineTrails[i].ClearTrails();
                    mEngineTrailList.Add(mCachedEngineTrails[i]);
                }
            }
        }

        /// <summary>
        /// Clear the trail
        /// </summary>
        public void ClearTrails()
        {
            // Clears only the trails in the active list; cached trails not in use are left alone.
            foreach (EngineTrail trail in mEngineTrailList)
            {
                trail.ClearTrails();
            }
        }

        /// <summary>
        /// Gets the number of installed pods of the requested type on the current ship.
        /// </summary>
        /// <param name="podType">
        /// The requested <c>POD_TYPE</c>.
        /// </param>
        /// <returns>
        /// The number of installed pods of the requested type on the current ship.
        /// </returns>
        protected int podCount(POD_TYPE podType)
        {
            int returnValue = 0;

            foreach (BasePod pod in mPods)
            {
                if (pod.PodType == podType)
                    returnValue++;
            }

            return returnValue;
        }

        /// <summary>
        /// Scans from the end so the most recently installed pod of the type is returned; null when
        /// none is installed.
        /// </summary>
        protected BasePod GetLastPod(POD_TYPE pt)
        {
            for (int i = mPods.Count - 1; i >= 0; --i)
            {
                if (mPods[i].PodType == pt)
                    return mPods[i];
            }

            return null;
        }

        /// <summary>
        /// Sets up the various collections of offsets in our model that we use for positioning pods/lasers
        /// </summary>
        protected void SetLocators()
        {
            // With no model every list stays as it was and the cockpit stays at its current
            // matrix.
            if (mModel != null)
            {
                // The checks are independent prefix tests, so a bone name matching several
                // prefixes lands in each matching list; the matrices are ModelBone.Transform
                // values, which XNA gives relative to the parent bone.
                foreach (ModelBone bone in mModel.Bones)
                {
                    if (bone.Name.StartsWith("pod_eng"))
                    {
                        mPodsEngine.Add(bone.Transform);
                    }
                    if (bone.Name.StartsWith("pod_wep"))
                    {
                        mPodsWeapon.Add(bone.Transform);
                    }
                    if (bone.Name.StartsWith("pod_shld"))
                    {
                        mPodsShield.Add(bone.Transform);
                    }
                    if (bone.Name.StartsWith("pod_spec"))
                    {
                        mPodsSpec.Add(bone.Transform);
                    }
                    if (bone.Name.StartsWith("loc_gun"))
                    {
                        mLocLaser.Add(bone.Transform);
                    }
                    if (bone.Name.StartsWith("loc_cannon"))
                    {
                        mCannonLocations.Add(bone.Transform);
                    }
                    if (bone.Name.StartsWith("loc_eng"))
                    {
                        mLocEngine.Add(bone.Transform);
                    }
                    if (bone.Name.StartsWith("loc_cam"))
                    {
                        // If several bones carry the camera prefix, the last one in bone order
                        // wins.
                        mLocCockpit = bone.Transform;
                    }
                }
            }
        }

        /// <summary>
        /// A tip key is chosen before the capacity check, so when the mounts are full the "Pods
        /// Full" tip, if present, overwrites it. A pod is stored only on the first free mount of
        /// its kind; the three tactical types share the spec mounts.
        /// </summary>
        public virtual void AddPod(BasePod pod)
        {
            switch (pod.PodType)
            {
                case POD_TYPE.ENGINE:
                    if (Globals.mTipDictionary.ContainsKey("Engine Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Engine Pod";
                        Globals.tipPause = true;
                    }
                    // Example: a model with three engine mounts and three engine pods fails this
                    // check and goes to the full-pods branch.
                    if (PodCountEngine < MaxEnginePods)
                    {
                        for (int i = 0; i < mPodsEngine.Count; ++i)
                        {
                            // The first mount not already in mTakenPositions is used; if every
                            // mount is taken even though the count is below capacity, the loop
                            // ends without storing the pod.
                            if (!mTakenPositions.Contains(mPodsEngine[i]))
                            {
                                mTakenPositions.Add(mPodsEngine[i]);
                                pod.Offset = mPodsEngine[i];
                                mPods.Add(pod);
                                break;
                            }
                        }
                    }
                    else if (Globals.mTipIMGDictionary.ContainsKey("Pods Full") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Pods Full";
                        Globals.tipPause = true;
                    }
                    break;
                case POD_TYPE.SHIELD:
                    if (Globals.mTipDictionary.ContainsKey("Shield Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Shield Pod";
                        Globals.tipPause = true;
                    }
                    if (PodCountShield < MaxShieldPods)
                    {
                        for (int i = 0; i < mPodsShield.Count; ++i)
                        {
                            if (!mTakenPositions.Contains(mPodsShield[i]))
                            {
                                mTakenPositions.Add(mPodsShield[i]);
                                pod.Offset = mPodsShield[i];
                                mPods.Add(pod);
                                break;
                            }
                        }
                    }
                    else if (Globals.mTipIMGDictionary.ContainsKey("Pods Full") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Pods Full";
                        Globals.tipPause = true;
                    }
                    break;
                case POD_TYPE.BIGBOMB:
                    if (Globals.mTipDictionary.ContainsKey("Nuke Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        // The type-specific tip takes precedence; the generic tactical tip is used
                        // only when the specific key is not in the dictionary.
                        Globals.tipKey = "Nuke Pod";
                        Globals.tipPause = true;
                    }
                    else if (Globals.mTipDictionary.ContainsKey("Tactical Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Tactical Pod";
                        Globals.tipPause = true;
                    }
                    // Capacity for all tactical types is checked against their combined count from
                    // the PlayerShip view of this ship, not the count of this one type.
                    if ((this as PlayerShip).PodCountAllTactical < MaxTacticalPods)
                    {
                        for (int i = 0; i < mPodsSpec.Count; ++i)
                        {
                            if (!mTakenPositions.Contains(mPodsSpec[i]))
                            {
                                mTakenPositions.Add(mPodsSpec[i]);
                                pod.Offset = mPodsSpec[i];
                                mPods.Add(pod);
                                break;
                            }
                        }
                    }
                    else if (Globals.mTipIMGDictionary.ContainsKey("Pods Full") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Pods Full";
                        Globals.tipPause = true;
                    }
                    break;
                case POD_TYPE.GRAVITY:
                    if (Globals.mTipDictionary.ContainsKey("Gravity Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Gravity Pod";
                        Globals.tipPause = true;
                    }
                    else if (Globals.mTipDictionary.ContainsKey("Tactical Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Tactical Pod";
                        Globals.tipPause = true;
                    }
                    if ((this as PlayerShip).PodCountAllTactical < MaxTacticalPods)
                    {
                        for (int i = 0; i < mPodsSpec.Count; ++i)
                        {
                            if (!mTakenPositions.Contains(mPodsSpec[i]))
                            {
                                mTakenPositions.Add(mPodsSpec[i]);
                                pod.Offset = mPodsSpec[i];
                                mPods.Add(pod);
                                break;
                            }
                        }
                    }
                    else if (Globals.mTipIMGDictionary.ContainsKey("Pods Full") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Pods Full";
                        Globals.tipPause = true;
                    }
                    break;
                case POD_TYPE.SLOW:
                    if (Globals.mTipDictionary.ContainsKey("Immobilize Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Immobilize Pod";
                        Globals.tipPause = true;
                    }
                    else if (Globals.mTipDictionary.ContainsKey("Tactical Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Tactical Pod";
                        Globals.tipPause = true;
                    }
                    if ((this as PlayerShip).PodCountAllTactical < MaxTacticalPods)
                    {
                        for (int i = 0; i < mPodsSpec.Count; ++i)
                        {
                            if (!mTakenPositions.Contains(mPodsSpec[i]))
                            {
                                mTakenPositions.Add(mPodsSpec[i]);
                                pod.Offset = mPodsSpec[i];
                                mPods.Add(pod);
                                break;
                            }
                        }
                    }
                    else if (Globals.mTipIMGDictionary.ContainsKey("Pods Full") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Pods Full";
                        Globals.tipPause = true;
                    }
                    break;
                case POD_TYPE.WEAPON:
                    if (Globals.mTipDictionary.ContainsKey("Weapon Pod") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Weapon Pod";
                        Globals.tipPause = true;
                    }
                    if (PodCountWeapon < MaxWeaponPods)
                    {
                        for (int i = 0; i < mPodsWeapon.Count; ++i)
                        {
                            if (!mTakenPositions.Contains(mPodsWeapon[i]))
                            {
                                mTakenPositions.Add(mPodsWeapon[i]);
                                pod.Offset = mPodsWeapon[i];
                                mPods.Add(pod);
                                break;
                            }
                        }
                    }
                    else if (Globals.mTipIMGDictionary.ContainsKey("Pods Full") && Globals.mStorageManager.HelpTipsEnabled)
                    {
                        Globals.tipKey = "Pods Full";
                        Globals.tipPause = true;
                    }
                    break;
                case POD_TYPE.UNDEFINED:
                default:
                    break;
            }

            // Runs whether or not a mount was found.
            pod.SetParent(this);

            // A pod that found no mount, or whose type is UNDEFINED or unknown, is not in mPods
            // and is told to self-destruct with the argument false.
            if (!mPods.Contains(pod))
            {
                pod.SelfDestruct(false);
            }
        }

        public virtual void RemovePod(BasePod pod)
        {
            // Frees the pod's mount so AddPod can give it to another pod; List.Remove drops only
            // the first equal matrix and does nothing if none matches.
            mTakenPositions.Remove(pod.Offset);
            mPods.Remove(pod);
        }

        /// <summary>
        /// Only engine and shield pods do anything here, passing 300 and 600 respectively to the
        /// pod's own ConsumePod; weapon and all other types are ignored.
        /// </summary>
        public virtual void ConsumePod(BasePod pod)
        {
            switch (pod.PodType)
            {
                case POD_TYPE.ENGINE:
                    {
                        pod.ConsumePod(this, 300);
                        break;
                    }
                case POD_TYPE.SHIELD:
                    {
                        pod.ConsumePod(this, 600);
                        break;
                    }
                case POD_TYPE.WEAPON:
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Spawn a laser from the next pool
        /// </summary>
        /// <param name="parentType">The type of shooter</param>
        public virtual void FireLasers(ENTITY_TYPE parentType, Vector3 targetPos)
        {
            // Ships without gun bones never fire.
            if (mLocLaser.Count > 0)
            {
                // The first mount is moved to the end so successive calls cycle through the guns.
                // Example: with mounts A, B, C a shot leaves from A and the order becomes B, C, A.
                Matrix m = mLocLaser[0];
                mLocLaser.Remove(m);
                mLocLaser.Add(m);

                // The shot is handed to the laser pool with the ship's world matrix, the gun
                // offset and the ship's velocity.
                LaserPoolManager.SpawnNext(World, m, parentType, targetPos, Velocity);
            }
        }

        public virtual void ApplyLaserDamage(ENTITY_TYPE type, ENTITY_TYPE shooter)
        {
            // Laser hits cost 1 and Energy hits cost 5; any other type costs nothing, yet the
            // shield still flashes below.
            if (type == ENTITY_TYPE.Laser)
                ShieldStrength -= 1;
            else if (type == ENTITY_TYPE.Energy)
                ShieldStrength -= 5;

            // The shield flash is set to full pulse on each hit unless the ship is invincible.
            if (!IsInvincible)
            {
                ShipShield.IsDrawn = true;
                ShipShield.Pulse = 1.0f;
            }
        }

        public virtual void ApplyGeneralDamage( int dmg )
        {
            // The setter clamps only at zero, so a negative dmg raises strength without a cap at
            // MaxShieldStrength.
            ShieldStrength -= dmg;

            if (!IsInvincible)
            {
                ShipShield.IsDrawn = true;
                ShipShield.Pulse = 1.0f;
            }
        }

        /// <summary>
        /// Applies a force to the ship. Usually used when a ship collides with a fixed entity.
        /// </summary>
        /// <param name="force">The amount of force to apply to the ship.</param>
        public void ApplyForce(Vector3 force)
        {
            // The force is added straight to the velocity, with no scaling by mass or elapsed
            // time.
            Velocity += force;
        }

        #endregion

        #endregion
    }
}
