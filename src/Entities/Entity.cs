#region File Description
//-----------------------------------------------------------------------------
// basic entity class, contains attribtes for entity id, position, velocity,
// acceleration, movement speed, max movement speed, rotation, rotation rate,
// model & texture to handle drawing, and a bounding box to handle collisions
//-----------------------------------------------------------------------------
#endregion

#region Using
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Managers;
using Microsoft.Xna.Framework.Input;
#endregion

namespace SpaceFighter4.Entities
{
    /// <summary>
    /// This is the base entity class, any entities in game should subclass this
    /// </summary>
    public abstract class Entity
    {
        //the entity id
        protected int mEntityID;
        /// <summary>
        /// Set by subclasses in their constructors and exposed read-only through EntityType;
        /// collide handlers switch on it to choose how to respond to the other entity.
        /// </summary>
        protected ENTITY_TYPE mEntityType;

        /// <summary>
        /// Both Draw and CheckCollision require this to be true, so a dead entity is neither
        /// rendered nor reported as colliding.
        /// </summary>
        protected bool mIsAlive;

        //world and position vectors
        protected Vector3 mPosition = Vector3.Zero;
        /// <summary>
        /// Velocity and acceleration are integrated by Move; outside code can set Velocity only on
        /// movable entities, but Acceleration on any.
        /// </summary>
        protected Vector3 mVelocity = Vector3.Zero;
        protected Vector3 mAcceleration = Vector3.Zero;

        //new rotation related stuff
        protected Quaternion mRotation;
        protected float mRotationRate;

        #region Direction Vectors
        //orientation attributes
        protected float mYaw;
        /// <summary>
        /// Angles in radians, fed to Quaternion.CreateFromAxisAngle by UpdateRotationVectors. The
        /// rotated axes are stored back on each call, so a nonzero angle turns the entity again on
        /// every call and acts as a per-update rate, not a fixed orientation.
        /// </summary>
        protected float mPitch;
        protected float mRoll;

        //direction vectors
        protected Vector3 mUp = Vector3.Up;
        /// <summary>
        /// Local axes of the entity; UpdateRotationVectors keeps them unit length and at right
        /// angles, and UpdateWorldMatrix copies them into the world matrix.
        /// </summary>
        protected Vector3 mDirection = Vector3.Forward;
        protected Vector3 mRight = Vector3.Right;
        #endregion

        protected float mThrust;
        protected float mMaxThrust;


        /// <summary>
        /// Fraction of velocity kept on each Move call, applied per call and not scaled by elapsed
        /// time. With no thrust, a speed of 100 becomes 97 after one call and about 74 after ten.
        /// </summary>
        protected float mDragForce = 0.97f;

        //attributes pertaining to drawing
        protected BoundingSphere mBoundingSphere;
        /// <summary>
        /// Fixed at construction; when false, the Position and Velocity setters ignore new values,
        /// though code that writes the fields directly is not stopped.
        /// </summary>
        protected bool mIsMovable;
        protected bool mIsDrawn = true;
        protected float mGlow = 1.0f;
        /// <summary>
        /// Looked up by name in each mesh effect's Techniques during Draw, so the effect must
        /// define a technique with this name.
        /// </summary>
        protected String mEffectTechnique = "NormalMappingTechnique";
        /// <summary>
        /// Applied in Draw between the bone transform and mWorld; mWorld itself carries no scale.
        /// </summary>
        protected Matrix mScale = Matrix.CreateScale(1f);

        //world matrix
        protected Matrix mWorld;

        //mesh and textures for the model
        protected Model mModel;
        /// <summary>
        /// Never null after Initialize, which loads a placeholder texture for any null or empty
        /// name.
        /// </summary>
        protected Texture2D mTexture;
        protected Texture2D mNormalsTexture;
        protected Texture2D mGlowTexture;

        //bone transformation matrices
        protected Matrix[] mBoneTransforms;

        #region Properties
        public int ID
        {
            set
            {
                this.mEntityID = value;
            }
            get
            {
                return this.mEntityID;
            }
        }

        public bool Alive
        {
            get
            {
                return mIsAlive;
            }
            set
            {
                mIsAlive = value;
            }
        }

        public float Thrust
        {
            set
            {
                this.mThrust = value;
            }

            get
            {
                return this.mThrust;
            }
        }

        public ENTITY_TYPE EntityType
        {
            get
            {
                return mEntityType;
            }
        }

        public Matrix Scale
        {
            set
            {
                this.mScale = value;
            }
            get
            {
                return this.mScale;
            }
        }

        /// <summary>
        /// Assignments are dropped silently when the entity is not movable.
        /// </summary>
        public Vector3 Position
        {
            set
            {
                if (mIsMovable)
                    this.mPosition = value;
            }
            get
            {
                return this.mPosition;
            }
        }

        public Vector3 Velocity
        {
            set
            {
                if (mIsMovable)
                    this.mVelocity = value;
            }
            get
            {
                return this.mVelocity;
            }
        }

        /// <summary>
        /// Clamps the magnitude to 50000 and keeps the direction: a value of (60000, 0, 0) is
        /// stored as (50000, 0, 0). A zero vector has length 0 and is stored as is, so Normalize is
        /// never called on it.
        /// </summary>
        public Vector3 Acceleration
        {
            set
            {
                this.mAcceleration = value.Length() > 50000 ?
                    50000 * Vector3.Normalize(value) : value;
            }

            get
            {
                return this.mAcceleration;
            }
        }

        public Quaternion Rotation
        {
            set
            {
                this.mRotation = value;
            }

            get
            {
                return this.mRotation;
            }
        }

        public float Pitch
        {
            set
            {
                this.mPitch = value;
            }

            get
            {
                return this.mPitch;
            }
        }

        public float Roll
        {
            set
            {
                this.mRoll = value;
            }

            get
            {
                return this.mRoll;
            }
        }

        public float Yaw
        {
            set
            {
                this.mYaw = value;
            }

            get
            {
                return this.mYaw;
            }
        }

        public Vector3 Up
        {
            set
            {
                this.mUp = value;
            }

            get
            {
                return this.mUp;
            }
        }

        public Vector3 Direction
        {
            set
            {
                this.mDirection = value;
            }

            get
            {
                return this.mDirection;
            }
        }

        public Vector3 Right
        {
            set
            {
                this.mRight = value;
            }

            get
            {
                return this.mRight;
            }
        }

        public bool IsDrawn
        {
            set
            {
                this.mIsDrawn = value;
            }

            get
            {
                return this.mIsDrawn;
            }
        }

        /// <summary>
        /// Read-only; movability can only be chosen through the constructors.
        /// </summary>
        public bool IsMovable
        {
            get
            {
                return this.mIsMovable;
            }
        }

        public Matrix World
        {
            set
            {
                this.mWorld = value;
            }

            get
            {
                return this.mWorld;
            }
        }

        /// <summary>
        /// BoundingSphere is a struct, so the getter returns a copy and changing its fields does
        /// not change the entity's sphere; assign a whole sphere through the setter instead.
        /// </summary>
        public BoundingSphere BoundingSphere
        {
            set
            {
                this.mBoundingSphere = value;
            }

            get
            {
                return this.mBoundingSphere;
            }
        }

        public Texture2D Texture
        {
            get
            {
                return this.mTexture;
            }
        }
        #endregion

        //for purely cosmetic entities
        public Entity(int id, float rotationRate, bool movable, bool isAlive,
            String texture, String normal, String glow, String model, bool customShader)
        {
            this.mEntityID = id;
            this.mRotationRate = rotationRate;
            this.mIsMovable = movable;
            this.mWorld = Matrix.Identity;
            this.mIsAlive = isAlive;

            // Initialize is virtual and called from the constructor, so a subclass override runs
            // before that subclass's constructor body.
            Initialize(texture, model, normal, glow, customShader);
        }

        //for entities that can move
        public Entity(int id, float yaw, float roll, float pitch, float rotationRate, bool movable, bool isAlive,
            String texture, String normal, String glow, String model, bool customShader)
        {
            this.mEntityID = id;

            // Parameters arrive as yaw, roll, pitch, so callers must pass them in that order.
            this.mYaw = yaw;
            this.mRoll = roll;
            this.mPitch = pitch;

            this.mRotationRate = rotationRate;
            this.mIsMovable = movable;
            this.mAcceleration = Vector3.Zero;
            this.mWorld = Matrix.Identity;
            this.mIsAlive = isAlive;

            Initialize(texture, model, normal, glow, customShader);
        }

        //if the entity has a model, load it and initialize
        protected virtual void Initialize(String texture, String model, String normal, String glow, bool customShader)
        {
            // Null or empty names fall back to placeholder textures, so Draw always has a color,
            // normal and glow texture to bind.
            if (texture == null || texture == "")
            {
                mTexture = Globals.mContentManager.Load<Texture2D>("Textures\\NoColor");
            }
            else
            {
                mTexture = Globals.mContentManager.Load<Texture2D>(texture);
            }

            if (glow == null || glow == "")
            {
                mGlowTexture = Globals.mContentManager.Load<Texture2D>("Textures\\Glow\\NoGlow");
            }
            else
            {
                mGlowTexture = Globals.mContentManager.Load<Texture2D>(glow);
            }

            if (normal == null || normal == "")
            {
                mNormalsTexture = Globals.mContentManager.Load<Texture2D>("Textures\\Normals\\NoNormal");
            }
            else
            {
                mNormalsTexture = Globals.mContentManager.Load<Texture2D>(normal);
            }

            // Without a model, mModel, mBoneTransforms and the bounding sphere stay unset; Draw
            // and GenerateBoundingSpheres use mModel without a check, so such an entity must not
            // reach them.
            if (model != null)
            {

                mModel = Globals.mContentManager.Load<Model>(model);

                // Sized to the model's bone count and filled with each bone's transform relative
                // to the model root; Draw refreshes it before every draw.
                mBoneTransforms = new Matrix[mModel.Bones.Count];
                mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);

                // Builds the sphere in model space; subclasses may override this, and it runs
                // before their constructor bodies.
                GenerateBoundingSpheres();

                // Replaces the effect of each mesh part with the shared Globals.mEffect, whose
                // technique and named parameters Draw sets on each draw.
                if (customShader)
                {
                    foreach (ModelMesh mesh in mModel.Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            part.Effect = Globals.mEffect;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Basic drawing method - created so that all non player entities can use MODEL class for drawing
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {

            if (mIsAlive && mIsDrawn)
            {
                (mModel).CopyAbsoluteBoneTransformsTo(mBoneTransforms);

                // The effect can be shared by many meshes and entities, so every parameter is set
                // again for each mesh right before mesh.Draw, and one entity's values do not carry
                // into another's draw.
                foreach (ModelMesh mesh in (mModel).Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques[mEffectTechnique];

                        // XNA multiplies row vectors left to right, so vertices go through the
                        // bone transform first, are then scaled by mScale, and are then placed by
                        // mWorld.
                        effect.Parameters["World"].SetValue(mBoneTransforms[mesh.ParentBone.Index] * mScale * mWorld);
                        effect.Parameters["View"].SetValue(Globals.mView);
                        effect.Parameters["Projection"].SetValue(Globals.mProjection);

                        effect.Parameters["LightDirection"].SetValue(Globals.mLightDirection);
                        effect.Parameters["ColorTexture"].SetValue(mTexture);
                        effect.Parameters["NormalMap"].SetValue(mNormalsTexture);
                        effect.Parameters["GlowTexture"].SetValue(mGlowTexture);

                        effect.Parameters["GlowValue"].SetValue(mGlow);

                    }
                    mesh.Draw();
                }
            }
        }

        //By subclassing the update method, we can implement every object's individual update
        public abstract void Update(GameTime gameTime);

        //how to move around - should be overwritten for player were it should only follow a set path
        protected virtual void Move(GameTime dt)
        {
            // Goes through the Acceleration setter, so thrust is clamped to 50000. Velocity is
            // stepped first and position then moves by the new velocity: with thrust 10 and a
            // 0.016 s step from rest, velocity becomes 0.16 forward, 0.1552 after drag, and
            // position advances about 0.0025. Move does not check mIsMovable, and mWorld.Forward
            // is only current if UpdateWorld has run.
            Acceleration = mWorld.Forward * this.mThrust;

            this.mVelocity += mAcceleration * (float)dt.ElapsedGameTime.TotalSeconds;
            this.mVelocity *= mDragForce;
            this.mPosition += mVelocity * (float)dt.ElapsedGameTime.TotalSeconds;
        }

        //Rebuild the BoundingSphere(s) of the entity
        protected virtual void GenerateBoundingSpheres()
        {
            // Starts from the first mesh, so the model needs at least one mesh; merging that mesh
            // again in the loop leaves the sphere unchanged.
            this.mBoundingSphere = mModel.Meshes[0].BoundingSphere;
            foreach (ModelMesh mesh in mModel.Meshes)
            {

                // Each mesh's sphere is merged in, so the sphere encloses every mesh, in unscaled
                // model space.
                this.mBoundingSphere = BoundingSphere.CreateMerged(this.mBoundingSphere, mesh.BoundingSphere);

            }
        }

        //for checking collisions between entities
        public virtual bool CheckCollision(Entity otherEntity)
        {
            // Uses only the other entity's main sphere, and both entities must be alive.
            return mBoundingSphere.Intersects(otherEntity.BoundingSphere) && mIsAlive && otherEntity.mIsAlive;
        }

        /// <summary>
        /// move the position of the boundingspheres of the entity when it moves
        /// </summary>
        protected virtual void UpdateBoundingSpheres()
        {
            // Only the center follows the position; the radius set at load time is kept.
            mBoundingSphere.Center = mPosition;
        }

        /// <summary>
        /// Clears motion and restores the default axes and the identity world matrix; yaw, pitch,
        /// roll, thrust, the alive flag and the bounding sphere are left as they are.
        /// </summary>
        public virtual void Reset()
        {
            this.mPosition = Vector3.Zero;
            this.mVelocity = Vector3.Zero;
            this.mAcceleration = Vector3.Zero;
            this.mDirection = Vector3.Forward;
            this.mUp = Vector3.Up;
            this.mRight = Vector3.Right;
            this.mWorld = Matrix.Identity;
        }


        public virtual void UpdateWorld()
        {
            // Order matters: UpdateWorldMatrix copies the axes that UpdateRotationVectors has just
            // rebuilt.
            UpdateRotationVectors();
            UpdateWorldMatrix();
        }

        /// <summary>
        /// Updates the rotation and direction vectors of the entity
        /// </summary>
        protected void UpdateRotationVectors()
        {
            // CreateFromAxisAngle needs unit axes; mRight is not normalized here because the end
            // of the previous call, or its Vector3.Right default, leaves it at unit length.
            this.mDirection.Normalize();
            this.mUp.Normalize();

            // Each angle turns about the entity's own current axis, not a world axis.
            Quaternion pitch = Quaternion.CreateFromAxisAngle(this.mRight, this.mPitch);
            Quaternion yaw = Quaternion.CreateFromAxisAngle(this.mUp, this.mYaw);
            Quaternion roll = Quaternion.CreateFromAxisAngle(this.mDirection, this.mRoll);

            //normalize them all
            pitch.Normalize();
            yaw.Normalize();
            roll.Normalize();

            // Normalizing the product keeps rounding error from building up in the rotation.
            mRotation = pitch * yaw * roll;
            mRotation.Normalize();

            //update entity rotation
            mBoundingSphere.Center = Vector3.Transform(mBoundingSphere.Center, Matrix.CreateFromQuaternion(mRotation));
            // The rotated axes are written back into the fields, so the next call starts from
            // them.
            Direction = Vector3.TransformNormal(Direction, Matrix.CreateFromQuaternion(mRotation));
            Up = Vector3.TransformNormal(Up, Matrix.CreateFromQuaternion(mRotation));


            Vector3 newDirection = Direction;
            newDirection.Normalize();

            Vector3 newUp = Up;
            newUp.Normalize();

            // Rebuilds a right-handed set of axes at right angles. With Direction (0, 0, -1) and
            // Up (0, 1, 0), Right comes out as (1, 0, 0) and the new Up as (0, 1, 0), matching the
            // XNA defaults.
            mRight = Vector3.Cross(Direction, Up);
            mRight.Normalize();

            Up = Vector3.Cross(Right, Direction);
            Up.Normalize();
        }

        /// <summary>
        ///     Rebuild the world matrix using the tranformation vectors
        /// </summary>
        protected void UpdateWorldMatrix()
        {
            // Starting from identity clears any earlier translation and keeps the fourth column as
            // (0, 0, 0, 1); in XNA the Forward setter stores the negated vector in the third row.
            mWorld = Matrix.Identity;
            mWorld.Forward = Direction;
            mWorld.Up = Up;
            mWorld.Right = mRight;
            mWorld.Translation = Position;

        }

        /// <summary>
        /// Pushes two overlapping entities apart along the line joining their positions, each by
        /// half the overlap. With positions (0, 0, 0) and (3, 0, 0) and radii of 2, the overlap is
        /// 1, so en1 moves to (-0.5, 0, 0) and en2 to (3.5, 0, 0), exactly touching. Distances are
        /// measured from Position, not from the sphere centers.
        /// </summary>
        public static void bounceCollision(ref Entity en1, ref Entity en2)
        {
            float distance = Vector3.Distance(en1.Position, en2.Position);
            float sumRadii = en1.BoundingSphere.Radius + en2.BoundingSphere.Radius;
            float overlap = sumRadii - distance;
            
            Vector3 mtd1 = Vector3.Subtract(en1.Position, en2.Position);
            Vector3 mtd2 = Vector3.Subtract(en2.Position, en1.Position);

            mtd1.Normalize();
            mtd2.Normalize();

            mtd1 *= overlap * .5f;
            mtd2 *= overlap * .5f;

            // Each entity receives the vector pointing away from the other, and moves go through
            // Position, so an immovable entity stays put while the other still moves only half the
            // overlap.
            en1.Position += mtd1;
            en2.Position += mtd2;
            // Rebuilds both world matrices so their translations match the new positions; the
            // bounding spheres are not moved here.
            en2.UpdateWorldMatrix();
            en1.UpdateWorldMatrix();
        }

        /// <summary>
        ///     Handles a collision of this entity with another entity
        /// </summary>
        public virtual void collide(Entity en2) { }
    }
}
