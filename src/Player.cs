using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Graphics.UserInterface;
using SpaceFighter4.Managers;

namespace SpaceFighter4
{
    /// <summary>
    /// A player: the ship, its chase camera and its HUD, with the player's kills and score. The
    /// player turns the maneuver, camera and rumble inputs into ship and camera state, and sounds
    /// the alarm while the shield is low.
    /// </summary>
    public class Player
    {
        #region Fields

        /// <summary>
        /// Shield, rotation rate and thrust of the pod fighter. A ram (25) takes a quarter of the
        /// shield, a laser (1) a hundredth; the fastest enemy, the Commander, has thrust 400.
        /// </summary>
        private const int mShieldStrength = 100;
        private const float mRotationRate = 2.0f;
        private const float mThrust = 1000.0f;

        /// <summary>
        /// The alarm sounds at or below this fraction of the maximum shield.
        /// </summary>
        private const float mLowShield = 0.25f;

        private Camera mCamera;
        private HUD mHUD;
        /// <summary>
        /// This frame's targets, with the capital ship and station parts, for the HUD to draw.
        /// </summary>
        private Dictionary<int, AiShip> mTargets = new Dictionary<int, AiShip>();

        #endregion

        #region Properties

        public PlayerShip PlayerShip { get; private set; }
        public Vector3 CameraPosition { get { return mCamera.Position; } }
        public BoundingFrustum CameraFrustum { get { return mCamera.BoundingFrustum; } }
        public int Kills { get; set; }
        public int Score { get; set; }
        public int KillTypeCount { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The ship comes first: the HUD hands the ship its target lock, and the camera starts
        /// behind the ship.
        /// </summary>
        public Player(string texture, string normal, string glow, string model, int numberPlayers)
        {
            PlayerShip = new PlayerShip(0, mShieldStrength, mRotationRate, mThrust, texture, normal, glow, model);

            mCamera = new Camera();
            mCamera.UpdateChaseTarget(PlayerShip.World);
            mCamera.Reset();

            mHUD = new HUD(Globals.mContentManager, this);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Input first, so a maneuver starts in this frame's ship update; the camera and the HUD
        /// follow the ship after it has moved. The HUD is updated here rather than in DrawHUD: only
        /// here are the frame time and this frame's copy of the targets (with the capital ship and
        /// station parts, to which the target lock adds turrets) at hand.
        /// </summary>
        public void Update(GameTime gameTime, Dictionary<int, AiShip> enemyShips)
        {
            InputManager im = Globals.mInputManager;

            if (im.SwitchCamera())
            {
                mCamera.ThirdPerson = !mCamera.ThirdPerson;
                mCamera.SwitchCam = true;
            }

            if (!PlayerShip.IsDead && !PlayerShip.IsManeuvering)
            {
                if (im.BarrelRollLeft()) { StartManeuver(PlayerShip.ManeuveringState.Maneuver.RollLeft); }
                else if (im.BarrelRollRight()) { StartManeuver(PlayerShip.ManeuveringState.Maneuver.RollRight); }
                else if (im.ImmelmannUp()) { StartManeuver(PlayerShip.ManeuveringState.Maneuver.ImmelmannUp); }
                else if (im.ImmelmannDown()) { StartManeuver(PlayerShip.ManeuveringState.Maneuver.ImmelmannDown); }
            }

            PlayerShip.Update(gameTime);

            // A maneuver slows the camera's follow on entry; it goes back to the usual rate once
            // the maneuver is over.
            if (!PlayerShip.IsManeuvering) { Camera.mCamLerp = Camera.CAM_LERP_MAX; }

            // First person sits at the cockpit locator; a hit shakes the chased point.
            Matrix chase = mCamera.ThirdPerson ? PlayerShip.World : PlayerShip.CockpitLocation * PlayerShip.World;
            if (PlayerShip.Shot) { chase.Translation += PlayerShip.CameraShake; }
            mCamera.UpdateChaseTarget(chase);
            mCamera.Update(gameTime);

            mTargets = enemyShips;
            mHUD.Update(gameTime, enemyShips, PlayerShip.World, PlayerShip.ShieldStrength,
                PlayerShip.Position, PlayerShip.IsInvincible);

            // The death state drives the rumble and stops the alarm itself.
            if (!PlayerShip.IsDead)
            {
                if (PlayerShip.Rumble > 0f)
                {
                    im.Rumble(PlayerShip.Rumble);
                    PlayerShip.Rumble -= 0.010f;
                }
                else
                {
                    im.Rumble(0f);
                }

                if (PlayerShip.GetShieldPercentage() <= mLowShield)
                {
                    Globals.mAudioManager.PlayAlarm(PlayerShip.ShieldStrength);
                }
                else
                {
                    Globals.mAudioManager.StopAlarms();
                }
            }
        }

        private void StartManeuver(PlayerShip.ManeuveringState.Maneuver maneuver)
        {
            PlayerShip.ShipManeuver = maneuver;
            PlayerShip.IsManeuvering = true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            PlayerShip.Draw(spriteBatch);
        }

        /// <summary>
        /// Drawn inside the game screen's sprite batch; the HUD was updated in Update. The pool's
        /// own enemy list holds no capital ship or station part, so the radar draws the targets
        /// of this frame's Update instead.
        /// </summary>
        public void DrawHUD(SpriteBatch spriteBatch, Dictionary<int, AiShip> enemyShips)
        {
            mHUD.Draw(spriteBatch, PlayerShip.Position, PlayerShip.Velocity, Kills, Score, mTargets);
        }

        #endregion
    }
}
