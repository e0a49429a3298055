using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SpaceFighter4.Managers
{
    /// <summary>
    /// Reads the Xbox pad, as the controller legend in ControllerScreen maps it, and the PC
    /// keyboard. Presses (Select, pods, target and pod cycling, camera, pause) fire once per press;
    /// directions, Cancel, the sticks and the triggers read while held, and AllowUpdate gates how
    /// often a held input repeats.
    /// </summary>
    public class InputManager
    {
        #region Fields

        /// <summary>
        /// Default repeat delay of AllowUpdate, in milliseconds.
        /// </summary>
        public const int mRepeatDelay = 250;
        private const float mStickThreshold = 0.5f;

        // Screens set these: pressed while any of their inputs is held this frame, released once
        // a frame passes with none held.
        public bool buttonPressed;
        public bool buttonReleased = true;

        /// <summary>
        /// True while the player has paused the game.
        /// </summary>
        public bool paused;

        /// <summary>
        /// Pitch multiplier: -1 when inverted, 1 when not.
        /// </summary>
        public int yInvert = 1;

        private GamePadState[] mPads = new GamePadState[4];
        private GamePadState[] mLastPads = new GamePadState[4];
        private KeyboardState mKeys;
        private KeyboardState mLastKeys;
        private double mLastAllowedUpdate = double.MinValue;

        #endregion

        #region Properties

        /// <summary>
        /// The pad that chose the game on the menu; null until then.
        /// </summary>
        public PlayerIndex? ActivePlayer { get; private set; }

        /// <summary>
        /// Name given to new high scores; the high-score screen renames it.
        /// </summary>
        public string PlayerName { get; private set; }

        /// <summary>
        /// Strength the active pad is shaking at, from 0 to 1.
        /// </summary>
        public float CurrentRumble { get; private set; }

        private int Active
        {
            get { return (int)ActivePlayer.GetValueOrDefault(PlayerIndex.One); }
        }

        #endregion

        #region Constructor

        public InputManager()
        {
            PlayerName = "Player";
        }

        #endregion

        #region Update

        /// <summary>
        /// Reads the pads and the keyboard; called once per frame before the screens update.
        /// </summary>
        public void StartUpdate()
        {
            for (int i = 0; i < mPads.Length; i++)
            {
                mLastPads[i] = mPads[i];
                mPads[i] = GamePad.GetState((PlayerIndex)i);
            }
            mLastKeys = mKeys;
            mKeys = Keyboard.GetState();
        }

        /// <summary>
        /// Repeat gate: lets an action through at once after the inputs were released, and while
        /// they are held only once every delayMs milliseconds.
        /// </summary>
        public bool AllowUpdate(GameTime gameTime, int delayMs = mRepeatDelay)
        {
            double now = gameTime.TotalGameTime.TotalMilliseconds;
            if (buttonReleased || now - mLastAllowedUpdate >= delayMs)
            {
                mLastAllowedUpdate = now;
                buttonReleased = false;
                return true;
            }
            return false;
        }

        #endregion

        #region Helpers

        private bool Held(Buttons button, params Keys[] keys)
        {
            if (mPads[Active].IsButtonDown(button))
            {
                return true;
            }
            foreach (Keys key in keys)
            {
                if (mKeys.IsKeyDown(key))
                {
                    return true;
                }
            }
            return false;
        }

        private bool Pressed(Buttons button, params Keys[] keys)
        {
            return PressedOn(Active, button) || PressedKey(keys);
        }

        private bool PressedOn(int pad, Buttons button)
        {
            return mPads[pad].IsButtonDown(button) && mLastPads[pad].IsButtonUp(button);
        }

        private bool PressedKey(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                if (mKeys.IsKeyDown(key) && mLastKeys.IsKeyUp(key))
                {
                    return true;
                }
            }
            return false;
        }

        private float Axis(float stick, Keys negative, Keys positive)
        {
            float value = stick;
            if (mKeys.IsKeyDown(negative))
            {
                value -= 1f;
            }
            if (mKeys.IsKeyDown(positive))
            {
                value += 1f;
            }
            return MathHelper.Clamp(value, -1f, 1f);
        }

        #endregion

        #region Menu Input

        public bool Select()
        {
            return Pressed(Buttons.A, Keys.Enter, Keys.A);
        }

        /// <summary>
        /// Select on any pad; the pad that pressed it becomes the active player.
        /// </summary>
        public bool SelectActivePlayer()
        {
            for (int i = 0; i < mPads.Length; i++)
            {
                if (PressedOn(i, Buttons.A))
                {
                    ActivePlayer = (PlayerIndex)i;
                    return true;
                }
            }
            if (PressedKey(Keys.Enter, Keys.A))
            {
                ActivePlayer = PlayerIndex.One;
                return true;
            }
            return false;
        }

        public bool Cancel()
        {
            return Held(Buttons.B, Keys.Escape, Keys.B);
        }

        public bool Up()
        {
            return Held(Buttons.DPadUp, Keys.Up) || mPads[Active].ThumbSticks.Left.Y > mStickThreshold;
        }

        public bool Down()
        {
            return Held(Buttons.DPadDown, Keys.Down) || mPads[Active].ThumbSticks.Left.Y < -mStickThreshold;
        }

        public bool Left()
        {
            return Held(Buttons.DPadLeft, Keys.Left) || mPads[Active].ThumbSticks.Left.X < -mStickThreshold;
        }

        public bool Right()
        {
            return Held(Buttons.DPadRight, Keys.Right) || mPads[Active].ThumbSticks.Left.X > mStickThreshold;
        }

        public bool ToggleFullScreen()
        {
            return PressedKey(Keys.F11);
        }

        public void SetPlayerName(string name)
        {
            PlayerName = name;
        }

        #endregion

        #region Flight Input

        public float Yaw()
        {
            return -Axis(mPads[Active].ThumbSticks.Left.X, Keys.Left, Keys.Right);
        }

        public float Pitch()
        {
            return Axis(mPads[Active].ThumbSticks.Left.Y, Keys.Down, Keys.Up) * yInvert;
        }

        public float Roll()
        {
            return Axis(mPads[Active].ThumbSticks.Right.X, Keys.Q, Keys.E);
        }

        /// <summary>
        /// Full thrust unless the brake (left trigger) is held.
        /// </summary>
        public float Thrust()
        {
            float brake = mKeys.IsKeyDown(Keys.LeftShift) ? 1f : mPads[Active].Triggers.Left;
            return 1f - brake;
        }

        public bool Fire()
        {
            return mPads[Active].Triggers.Right > mStickThreshold || mKeys.IsKeyDown(Keys.Space);
        }

        public bool ConsumeEnginePod()
        {
            return Pressed(Buttons.A, Keys.A, Keys.D1);
        }

        public bool ConsumeShieldPod()
        {
            return Pressed(Buttons.X, Keys.X, Keys.D2);
        }

        public bool FireWeaponPod()
        {
            return Pressed(Buttons.B, Keys.B, Keys.D3);
        }

        public bool UseSpecialPod()
        {
            return Pressed(Buttons.Y, Keys.Y, Keys.D4);
        }

        public bool ToggleTacticalPodLeft()
        {
            return Pressed(Buttons.DPadLeft, Keys.N);
        }

        public bool ToggleTacticalPodRight()
        {
            return Pressed(Buttons.DPadRight, Keys.M);
        }

        public bool TargetNearest()
        {
            return Pressed(Buttons.LeftStick, Keys.T);
        }

        public bool TargetToggleUp()
        {
            return Pressed(Buttons.DPadUp, Keys.R);
        }

        public bool TargetToggleDown()
        {
            return Pressed(Buttons.DPadDown, Keys.F);
        }

        public bool BarrelRollLeft()
        {
            return Pressed(Buttons.LeftShoulder, Keys.Z);
        }

        public bool BarrelRollRight()
        {
            return Pressed(Buttons.RightShoulder, Keys.C);
        }

        /// <summary>
        /// Right stick flicked up, or W.
        /// </summary>
        public bool ImmelmannUp()
        {
            return (mPads[Active].ThumbSticks.Right.Y > mStickThreshold &&
                mLastPads[Active].ThumbSticks.Right.Y <= mStickThreshold) || PressedKey(Keys.W);
        }

        /// <summary>
        /// Right stick flicked down, or S.
        /// </summary>
        public bool ImmelmannDown()
        {
            return (mPads[Active].ThumbSticks.Right.Y < -mStickThreshold &&
                mLastPads[Active].ThumbSticks.Right.Y >= -mStickThreshold) || PressedKey(Keys.S);
        }

        public bool SwitchCamera()
        {
            return Pressed(Buttons.RightStick, Keys.V);
        }

        public bool Pause()
        {
            return Pressed(Buttons.Start, Keys.P);
        }

        /// <summary>
        /// Shakes the active pad, from 0 (still) to 1, while rumble is enabled in the options.
        /// </summary>
        public void Rumble(float amount)
        {
            if (!Globals.mStorageManager.RumbleEnabled)
            {
                amount = 0f;
            }
            if (amount != CurrentRumble)
            {
                CurrentRumble = amount;
                GamePad.SetVibration((PlayerIndex)Active, amount, amount);
            }
        }

        #endregion
    }
}
