using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Xbox360Game4.Tests
{
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>
    /// One Game1 for all tests, run on its own thread with the stand-in pad, as Program runs it, in a
    /// working directory of its own. The game stops in every Update, after its own input handling,
    /// until a test lets the next frame run, so tests read and set its fields between frames.
    /// </summary>
    public class GameFixture : IDisposable
    {
        private readonly SemaphoreSlim paused = new SemaphoreSlim(0);
        private readonly SemaphoreSlim go = new SemaphoreSlim(0);
        private Exception failure;
        private bool closing;

        public Game1 Game;
        public StandInPad Pad;
        /// <summary>
        /// The song grid, loop point, active pad and alert after the first frames.
        /// </summary>
        public readonly (int[,] Song, int SongEnd, int Pad, string Alert, string SubTitle) AtStart;

        public GameFixture()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            Thread thread = new Thread(() =>
            {
                try
                {
                    Game = new Game1();
                    Game.Components.Add(new Stepper(this));
                    Pad = new StandInPad(Game);
                    Game.Components.Add(Pad);
                    Game.Run();
                    failure = new InvalidOperationException("the game exited");
                }
                catch (Exception e)
                {
                    failure = e;
                }
                paused.Release();
            });
            thread.IsBackground = true;
            thread.Start();
            Paused();
            Frame();
            AtStart = ((int[,])Get<int[,]>("songData").Clone(), Get<int>("songEnd"), Get<int>("padselected"),
                Get<string>("AlertTitle"), Get<string>("AlertSubTitle"));
        }

        /// <summary>
        /// Runs one frame in which the game sees the stand-in pad with these buttons held.
        /// </summary>
        public void Frame(Buttons held = 0)
        {
            Pad.Held = held;
            go.Release();
            Paused();
        }

        public void Frames(int count, Buttons held = 0)
        {
            for (int i = 0; i < count; i++) { Frame(held); }
        }

        /// <summary>
        /// Presses the buttons for one frame and releases them on the next.
        /// </summary>
        public void Press(Buttons buttons)
        {
            Frame(buttons);
            Frame();
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most ten seconds.
        /// </summary>
        public void FramesUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "the condition did not come true");
                Frame();
            }
        }

        /// <summary>
        /// Pad 1 active, with help, menu and playback off, and a frame run with nothing held.
        /// </summary>
        public void Ready()
        {
            Set("padselected", 1);
            Set("helpDisplay", false);
            Set("menuDisplay", false);
            Set("currentMenu", 3);
            Set("playMode", false);
            Frame();
        }

        /// <summary>
        /// Opens the main menu with Back, with or without a storage device, and puts the highlight on
        /// an entry.
        /// </summary>
        public void Menu(int entry, StorageDevice storage)
        {
            Ready();
            Set("storage_device", storage);
            Press(Buttons.Back);
            Assert.True(Get<bool>("menuDisplay"));
            Set("currentMenuPos", entry);
        }

        public T Get<T>(string name) => (T)Field(name).GetValue(Game);

        public void Set(string name, object value) => Field(name).SetValue(Game, value);

        private static FieldInfo Field(string name) =>
            typeof(Game1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private void Paused()
        {
            Assert.True(paused.Wait(TimeSpan.FromSeconds(60)), "the game ran no frame");
            if (failure != null) { throw new Exception("the game stopped", failure); }
        }

        public void Dispose()
        {
            closing = true;
            go.Release();
        }

        private class Stepper : GameComponent
        {
            private readonly GameFixture fixture;

            public Stepper(GameFixture fixture) : base(fixture.Game) { this.fixture = fixture; }

            public override void Update(GameTime gameTime)
            {
                if (fixture.closing) { Game.Exit(); return; }
                fixture.paused.Release();
                fixture.go.Wait();
            }
        }
    }
}
