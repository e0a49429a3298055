// Stand-in for XNA's Xbox services (Microsoft.Xna.Framework.GamerServices): the Guide, with only the
// members the game calls. The store's answer is "trial"; keyboard input is text typed into the game window.
using System;
using System.Text;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static StandInAsyncResult mKeyboardResult;
        private static StringBuilder mTypedText;
        private static bool mFinished;
        private static string mResultText;

        static Guide()
        {
            SimulateTrialMode = true;
        }

        /// <summary>The store's answer: trial, unless a test's own call changes it.</summary>
        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>XNA's switch for trying the trial answer; only tests set it.</summary>
        public static bool SimulateTrialMode { get; set; }

        /// <summary>True while the keyboard input is open.</summary>
        public static bool IsVisible { get { return mKeyboardResult != null; } }

        internal static GameWindow Window { get; set; }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            if (IsVisible)
            {
                throw new InvalidOperationException("The keyboard input is already open.");
            }
            mTypedText = new StringBuilder(defaultText ?? string.Empty);
            mFinished = false;
            mKeyboardResult = new StandInAsyncResult(callback, state);
            if (Window != null)
            {
                Window.TextInput += OnTextInput;
            }
            return mKeyboardResult;
        }

        /// <summary>The text typed, or null when the player cancelled.</summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            result.AsyncWaitHandle.WaitOne();
            return (string)((StandInAsyncResult)result).Result;
        }

        /// <summary>
        /// Takes one character typed into the window: Enter completes, Escape cancels. The input
        /// completes in the component's Update, after the game's own update of that frame, so the
        /// Enter that closes it is not also a fresh press for the game.
        /// </summary>
        internal static void OnTextInput(object sender, TextInputEventArgs e)
        {
            if (mKeyboardResult == null || mFinished)
            {
                return;
            }
            if (e.Character == '\r' || e.Character == '\n')
            {
                Finish(mTypedText.ToString());
            }
            else if (e.Character == (char)27)
            {
                Finish(null);
            }
            else if (e.Character == '\b')
            {
                if (mTypedText.Length > 0)
                {
                    mTypedText.Length--;
                }
            }
            else if (!char.IsControl(e.Character))
            {
                mTypedText.Append(e.Character);
            }
        }

        private static void Finish(string text)
        {
            mFinished = true;
            mResultText = text;
        }

        internal static void Update()
        {
            if (!mFinished)
            {
                return;
            }
            StandInAsyncResult result = mKeyboardResult;
            mKeyboardResult = null;
            mFinished = false;
            if (Window != null)
            {
                Window.TextInput -= OnTextInput;
            }
            result.Complete(mResultText, false);
        }
    }
}
