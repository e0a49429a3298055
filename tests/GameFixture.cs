using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SpaceFighter4;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Every test that touches the game shares one Game1, in one collection, so there is only one GL context.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Runs one real Game1 (under Xvfb) on a thread of its own, since its GL context belongs to the
    /// thread that made it: every call that touches the game goes through Run. Keys are held by
    /// writing MonoGame's keyboard list, which RunOneFrame does not overwrite.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> mWork = new BlockingCollection<Action>();
        private readonly List<Keys> mKeys;

        public Game1 Game { get; private set; }
        public string StorageRoot { get; private set; }

        /// <summary>
        /// What startup saw: the title screen waiting with nothing loaded, then the menu once
        /// Enter had the storage load complete (J01).
        /// </summary>
        public bool TitleWaitedForStorage { get; private set; }
        public bool MenuAfterStorageLoad { get; private set; }

        public GameFixture()
        {
            StorageRoot = Path.Combine(Path.GetTempPath(), "sf4-game-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable(StorageDevice.RootVariable, StorageRoot);
            Guide.SimulateTrialMode = true;

            Thread thread = new Thread(() =>
            {
                foreach (Action action in mWork.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();

            Run(() =>
            {
                Game = new Game1();
                Game.RunOneFrame();
            });
            FieldInfo keys = typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);
            mKeys = (List<Keys>)keys.GetValue(null);

            Frames(2);
            TitleWaitedForStorage = Run(() => TopScreen is SplashScreen && !Globals.mStorageManager.HasLoadedData);
            Press(Keys.Enter);
            MenuAfterStorageLoad = Run(() => TopScreen is MenuScreen && Globals.mStorageManager.HasLoadedData);
        }

        public Screen TopScreen
        {
            get { return Globals.mScreenManager.GetScreens().Last(); }
        }

        /// <summary>
        /// Leaves whatever runs for the menu, as the high-score screen does.
        /// </summary>
        public void ShowMenu()
        {
            Run(() =>
            {
                foreach (Screen screen in Globals.mScreenManager.GetScreens())
                {
                    screen.ExitScreen();
                }
                Globals.mScreenManager.AddScreen(ScreenState.Menu);
            });
            Frames(1);
        }

        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                mWork.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                error.Throw();
            }
        }

        public T Run<T>(Func<T> function)
        {
            T result = default(T);
            Run(() => { result = function(); });
            return result;
        }

        /// <summary>
        /// Runs frames of one fixed 1/60 s update each, as the game runs at full speed: the timer is
        /// reset before each, so a slow software-rendered frame is not caught up with more updates
        /// (a key held for one frame would repeat). Without draw, frames go by faster.
        /// </summary>
        public void Frames(int count = 1, bool draw = true)
        {
            Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    Game.ResetElapsedTime();
                    if (!draw)
                    {
                        Game.SuppressDraw();
                    }
                    Game.RunOneFrame();
                }
            });
        }

        // The game thread only runs inside Run, so the key list can be written from here.
        public void Hold(params Keys[] keys)
        {
            mKeys.AddRange(keys);
        }

        public void Release(params Keys[] keys)
        {
            mKeys.RemoveAll(k => Array.IndexOf(keys, k) >= 0);
        }

        /// <summary>
        /// Holds the keys for one frame and lets go for the next.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            Hold(keys);
            Frames(1);
            Release(keys);
            Frames(1);
        }

        /// <summary>
        /// From the menu: moves down the given number of rows, picks the entry, and accepts the
        /// loading screen once the game has loaded.
        /// </summary>
        public void StartGame(int rowsDown)
        {
            ShowMenu();
            for (int i = 0; i < rowsDown; i++)
            {
                Press(Keys.Down);
            }
            Press(Keys.Enter);
            Assert.IsType<LoadingScreen>(Run(() => TopScreen));
            Frames(3);
            Press(Keys.Enter);
            Assert.IsType<GameScreen>(Run(() => TopScreen));
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            mWork.CompleteAdding();
            if (Directory.Exists(StorageRoot))
            {
                Directory.Delete(StorageRoot, true);
            }
        }
    }
}
