/*
 * Runs the real Game1 on the shipped content and drives it as a player does: key presses and
 * clicks through xdotool on the display (Xvfb in CI), read by the game's own InputManager. One
 * Game1 serves the whole test run, since MonoGame runs one game loop a process; each GameRun
 * starts it over at the BootScene, as a new start of the program does. The test thread waits for
 * the scene the game shows and reads its state; work that needs the game's thread runs through
 * OnUIThread between two frames.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace MireMex.Tests
{
    public sealed class GameRun : IDisposable
    {
        static readonly FieldInfo SceneManagerField = typeof(Game1).GetField("sceneManager", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo NowSceneField = typeof(SceneManager).GetField("nowScene", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly ConcurrentQueue<Action> Work = new ConcurrentQueue<Action>();
        static readonly object StartLock = new object();
        static Game1 game;
        static Exception failure;

        /// <summary>
        /// Runs queued work on the game's thread at the end of each Update.
        /// </summary>
        sealed class Driver : GameComponent
        {
            public Driver(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                Action action;
                while (Work.TryDequeue(out action))
                {
                    action();
                }
            }
        }

        static void EnsureStarted()
        {
            lock (StartLock)
            {
                if (game != null)
                {
                    return;
                }
                UseOutputFolder(true);
                var started = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    try
                    {
                        game = new Game1();
                        game.Components.Add(new Driver(game));
                        started.Set();
                        game.Run();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                        started.Set();
                    }
                });
                thread.IsBackground = true;
                thread.Start();
                started.Wait();
            }
        }

        /// <summary>
        /// Runs the action on the game's thread between two frames and waits for it, passing on
        /// what it throws.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            EnsureStarted();
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Enqueue(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                while (!done.Wait(100))
                {
                    if (failure != null)
                    {
                        throw new Exception("the game stopped", failure);
                    }
                }
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static GraphicsDevice Device
        {
            get
            {
                GraphicsDevice device = null;
                OnUIThread(() => device = game.GraphicsDevice);
                return device;
            }
        }

        /// <summary>
        /// Moves to the build output, where Application/Content lies, and clears Documents/ unless
        /// the test has written a save there for this run.
        /// </summary>
        public static void UseOutputFolder(bool keepSave = false)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Directory.CreateDirectory("Documents");
            if (!keepSave && File.Exists(SaveData.FileName))
            {
                File.Delete(SaveData.FileName);
            }
        }

        /// <summary>
        /// Writes a fresh save, changed as the test needs, through the game's own SaveData.
        /// </summary>
        public static void WriteSave(Action<SaveData> change)
        {
            OnUIThread(() =>
            {
                UseOutputFolder();
                AppData.Initialize(AppData.FileName);
                SaveData.CreateInitialSaveData();
                change(SaveData.Instance);
                SaveData.Instance.SaveXML(SaveData.FileName);
            });
        }

        /// <summary>
        /// Starts the game over at its BootScene, which loads the content and the save anew.
        /// </summary>
        public GameRun(bool keepSave = false)
        {
            OnUIThread(() =>
            {
                UseOutputFolder(keepSave);
                SaveErrorManager.SaveFailed = false;
                SaveErrorManager.SaveInitializeComplete = false;
                SaveErrorManager.SaveInitializeCancel = false;
                SaveErrorManager.SaveInitializeFailed = false;
                var manager = (SceneManager)SceneManagerField.GetValue(game);
                manager.ChangeScene(new BootScene(manager));
            });
            Xdotool("mousemove 5 5");
        }

        /// <summary>
        /// Sets a scene of the game's own on the game's thread, where a test starts from a point
        /// that keys can't reach quickly.
        /// </summary>
        public void Show(Func<SceneManager, SceneBase> makeScene)
        {
            OnUIThread(() =>
            {
                var manager = (SceneManager)SceneManagerField.GetValue(game);
                manager.ChangeScene(makeScene(manager));
            });
        }

        public SceneBase Scene
        {
            get { return (SceneBase)NowSceneField.GetValue(SceneManagerField.GetValue(game)); }
        }

        /// <summary>
        /// Waits until the game shows a T, loaded and not fading, for which the condition holds.
        /// </summary>
        public T WaitFor<T>(Func<T, bool> condition = null, int seconds = 60) where T : SceneBase
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (failure != null)
                {
                    throw new Exception("the game stopped", failure);
                }
                var scene = this.Scene as T;
                if (scene != null && scene.IsLoadCompleted && !scene.IsFadeEnabled && (condition == null || condition(scene)))
                {
                    Thread.Sleep(50);
                    return scene;
                }
                Thread.Sleep(20);
            }
            var shown = this.Scene;
            Assert.Fail(string.Format("waited for {0}, the game shows {1}", typeof(T).Name, shown != null ? shown.GetType().Name : "nothing"));
            return null;
        }

        /// <summary>
        /// Presses and releases a key (xdotool's names: x, z, a, s, Return, Up ...).
        /// </summary>
        public void Press(string key, int holdMilliseconds = 150)
        {
            Xdotool("keydown " + key);
            Thread.Sleep(holdMilliseconds);
            Xdotool("keyup " + key);
            Thread.Sleep(150);
        }

        /// <summary>
        /// Clicks the left button at a point of the game's screen (the game's full screen window
        /// takes the screen's origin for its own).
        /// </summary>
        public void Click(int x, int y)
        {
            Xdotool(string.Format("mousemove {0} {1} mousedown 1", x, y));
            Thread.Sleep(150);
            Xdotool("mouseup 1");
            Thread.Sleep(150);
        }

        /// <summary>
        /// Reads a private field of a scene, the way the test sees what the scene shows.
        /// </summary>
        public static TValue Field<TValue>(object owner, string name)
        {
            var field = owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            return (TValue)field.GetValue(owner);
        }

        public static void Xdotool(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Lets go of a key a test held, should it have stopped before letting go.
        /// </summary>
        public void Dispose()
        {
            Xdotool("keyup Right");
        }
    }
}
