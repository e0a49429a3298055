using Microsoft.Xna.Framework;
using SpaceFighter4.Graphics;

namespace SpaceFighter4.Entities
{
    /// <summary>
    /// General game camera that controls location and view
    /// </summary>
    public class Camera
    {
        #region Public vars and constants

        /// <summary>
        /// How fast to interpolate to the target
        /// </summary>
        public static float mCamLerp = 0.15f;  
        /// <summary>
        /// Upper bound for mCamLerp, and the fixed blend used when smoothing the look-at point in
        /// both camera modes.
        /// </summary>
        public const float CAM_LERP_MAX = 0.15f;

        #endregion

        #region Private vars
        //The properties of the objects the camera is following
        private Vector3 mChaseTargetPosition;
        private Vector3 mChaseTargetUp;
        private Vector3 mChaseTargetForward;
        private Vector3 mChaseTargetRight;

        /// <summary>
        /// Holds only rotation in third person; it trails the target orientation rather than
        /// copying it, so the chase view swings in behind the ship.
        /// </summary>
        private Matrix mWorld; //Camera as world (pos,rotation)
        private Vector3 mPosition; //Camera position
        private BoundingFrustum mBoundingFrustum;

        private Vector3 mDesiredPosition; //Where we want the camera
        private Vector3 mDesiredPositionOffset; // Offset for the desired position based on target
        private Vector3 mLookAtOffset; // Offset matrix where the look target is, should be fairly close to target
        private Vector3 mLookAt; // Where the camera is looking at
      

        #endregion
        
        #region Properties
        public BoundingFrustum BoundingFrustum
        {
            get { return mBoundingFrustum; }
            set { mBoundingFrustum = value; }
        }
        public Vector3 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public Vector3 DesiredPositionOffset
        {
            get { return mDesiredPositionOffset; }
        }

        public Vector3 LookAtOffset
        {
            get { return mLookAtOffset; }
            set { mLookAtOffset = value; }
        }

        public Vector3 LookAt
        {
            get
            {
                // Only Update advances the smoothing, once per call; reading LookAt does not.
                return mLookAt;
            }
        }

      
        private bool mThirdPerson=true;
         public bool ThirdPerson
        {
            get { return mThirdPerson; }
            set {mThirdPerson = value; }
        }

        public Matrix World
        {
            get { return mWorld; }
        }

        private bool mFreezeChase = false;

        public bool FreezeChase
        {
            get { return mFreezeChase; }
            set { mFreezeChase = value; }
        }

        public bool SwitchCam { get; set; }


        #endregion


        #region Constructor

        /// <summary>
        /// Creates a new instance of the Camera class.
        /// </summary>
        public Camera()
        {
            this.mDesiredPositionOffset = Globals.mThirdPersonDesiredPositionOffset;
            this.mLookAtOffset = Globals.mThirdPersonLookAtOffset;
            SwitchCam = false;
            // Reset needs both offsets set first, since it builds the desired position from them
            // and snaps the camera there.
            this.Reset();
        }

        #endregion

        public void Update(GameTime gameTime)
        {
            UpdateWorldPositions();
            UpdateMatrices(); 
        }
      
        /// <summary>
        /// Reset.
        /// </summary>
        public void Reset()
        { 
            mWorld = Matrix.Identity;
            UpdateWorldPositions();
            // Snaps straight to the desired point so the first frame does not glide in from the
            // origin.
            mPosition = mDesiredPosition;
            UpdateMatrices();
        }

         /// <summary>
        /// This help function will update the position
        /// and the off set of the LookAt and Actual position
        /// with respect to the Target's Position
        /// </summary>
        public void UpdateChaseTarget(Matrix world)
        {
            mChaseTargetPosition = world.Translation;

            // this keeps the cam following the ship side-to-side but seris of quick camera movements start to feel jolty, so this is only done when roll is not happening.
            if (!mFreezeChase)
            {
                // While chasing is frozen the old up vector is kept, so the view does not roll
                // with the ship.
                mChaseTargetUp = world.Up;
            }

            mChaseTargetForward = world.Forward;
            mChaseTargetRight = world.Right;
        }

        /// <summary>
        /// This function will update the position and LookAt vectors in
        /// accordance with the GameCameras rotation.
        /// </summary>
        private void UpdateWorldPositions()
        {
            //Construct a matrix to be used to rotate
            //around the object that is being chased.
            //This matrix will be used to correctly position
            //the chase camera
            Matrix preRotation = Matrix.Identity;
            // Builds a rotation-only matrix from the target's axes; translation stays zero and is
            // added back from mChaseTargetPosition.
            preRotation.Forward = mChaseTargetForward;
            preRotation.Up = mChaseTargetUp;
            preRotation.Right = mChaseTargetRight;

            if(mThirdPerson)
            {
                //Update the world rotation matrix to match 
                //the turning matrix.
                //Basically this matrix lets us keep track of
                //where the camera is in the world
                mWorld = Matrix.Lerp(mWorld, preRotation, 0.05f);

                //Determine where in the world the camera should be located
                mDesiredPosition = mChaseTargetPosition +
                                   Vector3.Transform(mDesiredPositionOffset, mWorld);

                //Figure out where the camera should be looking
                mLookAt = Vector3.SmoothStep(
                    mLookAt,
                     mChaseTargetPosition + Vector3.Transform(mLookAtOffset, mWorld), CAM_LERP_MAX);

                //Update the position of the camera via a smooth approach towards the desired position.
                mPosition = Vector3.SmoothStep(mPosition, 
                    mFreezeChase? mPosition : mDesiredPosition, mCamLerp);
            }
            else //first person=set camera to position of Ship
            {
                // First person takes the ship's rotation at once with no lag.
                mWorld = preRotation;
                mPosition = mChaseTargetPosition;
                mDesiredPosition = mPosition;

                // if the camera was just switched, snap the look target
                if (SwitchCam)
                {
                    SwitchCam = false;
                    // Snapping avoids a slow swing from the old third-person look point after a
                    // mode switch.
                    mLookAt = this.Position + this.mChaseTargetForward * 100;
                }
                else
                {
                    mLookAt = Vector3.SmoothStep(
                        mLookAt, mPosition + (this.mChaseTargetForward * 100), CAM_LERP_MAX);
                }

            }

            // Engine trails read this static, so it must be set on every path before returning.
            EngineTrail.CamPosition = mPosition;
        }

        /// <summary>
        /// This function will update the two important GameCamera matrices
        /// </summary>
        private void UpdateMatrices()
        {
            //Update the viewing matrix
            Globals.mView = Matrix.CreateLookAt(mPosition, this.LookAt, mWorld.Up);

             //Update the frustum
             if(mBoundingFrustum == null)
             { 
                 // The frustum is made once and then has its matrix replaced, so callers holding
                 // the BoundingFrustum instance see updates.
                 mBoundingFrustum = new BoundingFrustum(Globals.mView * Globals.mProjection);
             }
             else
             {           
                 mBoundingFrustum.Matrix = Globals.mView * Globals.mProjection;
             }
        
        }

    }
}
