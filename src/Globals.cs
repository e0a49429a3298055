/*
 * Holds process-wide shared state as static members of a single class: fixed rendering and
 * gameplay constants, and mutable slots for the graphics device, content manager, effect, camera
 * matrices, the four managers, shared textures, UI colours, game state and tip lookup tables.
 * Anything in the program can read or overwrite these fields directly. Nothing here initializes
 * the device, manager or texture references, so each stays null until assigned elsewhere.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;

namespace SpaceFighter4
{
    public class Globals
    {
        /// <summary>
        /// Works out to about 1.778 (16:9), the same ratio as the default 1280x720 screen size
        /// below.
        /// </summary>
        public const float mAspectRatio = 1280f / 720f;
        public const float mLaserSpeed = 1000.0f;
        public const float mLaserStrength = 2.0f;
        public const float mNearPlaneDistance = 10.0f;

        /// <summary>
        /// Together with the near plane of 10 this gives a depth range of 10 to 20000 for a
        /// projection built from these values.
        /// </summary>
        public const float mFarPlaneDistance = 20000;
        public const float mRadarRange = 2500.0f;
        public const float mRadarScreenRadius = 100.0f;
        public const float mWorldDimension = 10000.0f;

        public static GraphicsDevice mGraphicsDevice;
        public static GraphicsDeviceManager mGraphicsDeviceManager;
        public static ContentManager mContentManager;
        public static Effect mEffect;
        public static string mSkyBox;

        public static Matrix mView;
        public static Matrix mProjection;

        public static InputManager mInputManager;
        public static ScreenManager mScreenManager;
        public static StorageManager mStorageManager;
        public static SimpleAudioManager mAudioManager;

        public static Texture2D mEnemyImage;
        public static Texture2D mRadarImage;

        /// <summary>
        /// Mutable defaults; AspectRatio does not follow them if they change.
        /// </summary>
        public static int mScreenWidth = 1280;
        public static int mScreenHeight = 720;
        public static Color mPrimary = Color.White;
        public static Color mSecondary = Color.Yellow;
        public static Color mTertiary = Color.Red;
        public static Color mTrialColor = Color.Gray;         

        /// <summary>
        /// Starts at None until some other code assigns a real state.
        /// </summary>
        public static GameState mCurrentGameState = GameState.None;
        public static bool mArcadeLooped = false;

        public static Matrix mListenerWorld = Matrix.Identity;

        public static Vector3 mLightDirection = new Vector3(1.0f, 0.0f, 1.0f);
        public static Vector3 mThirdPersonDesiredPositionOffset = new Vector3(0, 15.0f, 100.0f);
        public static Vector3 mThirdPersonLookAtOffset = new Vector3(0, 15.0f, 0);

        public static Vector2 mScreenCenterPos;

        /// <summary>
        /// Stored in radians: 40 degrees converts to about 0.698.
        /// </summary>
        public static float mFieldOfView = MathHelper.ToRadians(40.0f);

        /// <summary>
        /// Returns the fixed constant, not mScreenWidth divided by mScreenHeight, so a changed
        /// resolution does not change it.
        /// </summary>
        public static float AspectRatio
        {
            get { return mAspectRatio; }
        }

        public static string tipKey;
        public static bool tipPause = false;
        public static bool tipsDisabled = false;
        /// <summary>
        /// Tip text keyed by string; tipKey presumably selects an entry, and the image dictionary
        /// uses the same kind of key.
        /// </summary>
        public static Dictionary<string, string> mTipDictionary =
                new Dictionary<string, string>();
        public static Dictionary<string, Texture2D> mTipIMGDictionary =
                new Dictionary<string, Texture2D>();

       
    }
}
