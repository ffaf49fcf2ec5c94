/*
 * Drives the shared game through its session menu entries and checks pad release, exit, trial
 * purchase and full-version handling. Each test opens a menu item with Menu, feeds buttons with
 * Press or Frame, and reads the game's named values with Get. All tests in the "game" collection
 * share one running game, so tests that change process-wide state (the Exiting handler,
 * Console.Out and Guide.SimulateTrialMode) put it back in finally blocks.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Xbox360Game4.Tests
{
    [Collection("game")]
    public class SessionTests
    {
        private readonly GameFixture game;

        public SessionTests(GameFixture game) { this.game = game; }

        [Fact]
        public void ChangeGamepadReleasesThePadAndItsStorage()
        {
            game.Menu(4, new StorageDevice());
            game.Press(Buttons.A);
            // Pressing A on item 4 releases the pad: padselected drops to 0 and the storage device
            // is dropped with it.
            Assert.Equal(0, game.Get<int>("padselected"));
            Assert.Null(game.Get<StorageDevice>("storage_device"));
            // The prompt to claim a pad only shows after one more frame, and pressing X then sets
            // padselected to 1 again.
            game.Frame();
            Assert.Equal("Press X button", game.Get<string>("AlertTitle"));
            game.Press(Buttons.X);
            Assert.Equal(1, game.Get<int>("padselected"));
        }

        [Fact]
        public void BackToDashExitsTheGame()
        {
            bool exiting = false;
            EventHandler<ExitingEventArgs> cancel = (sender, args) =>
            {
                exiting = true;
                // Cancelling keeps the shared game open for the tests that run after this one, and
                // quitGame is reset to false.
                args.Cancel = true;
                game.Set("quitGame", false);
            };
            game.Game.Exiting += cancel;
            try
            {
                game.Menu(5, null);
                game.Press(Buttons.A);
                // The test fails unless the A press on item 5 leads to Exiting being raised within
                // the frames that FramesUntil runs.
                game.FramesUntil(() => exiting);
            }
            finally
            {
                game.Game.Exiting -= cancel;
            }
        }

        [Fact]
        public void TrialOffersThePurchaseWhichSellsNothingAndTheFullVersionDoesNot()
        {
            StringWriter console = new StringWriter();
            TextWriter standardOutput = Console.Out;
            Console.SetOut(console);
            try
            {
                game.Menu(6, new StorageDevice());
                Assert.Equal(6, game.Get<int>("mxmenu"));
                game.Press(Buttons.A);
                Assert.Contains("No marketplace", console.ToString());
                Assert.True(Guide.IsTrialMode);

                game.Set("padselected", 0);
                game.Frame(Buttons.Y);
                Assert.Equal((1, true), (game.Get<int>("padselected"), game.Get<bool>("purchaseRequested")));
                // The captured output is cleared so the next check only sees what the frame after
                // the purchase request printed.
                console.GetStringBuilder().Clear();
                game.Frame();
                Assert.False(game.Get<bool>("purchaseRequested"));
                Assert.Contains("No marketplace", console.ToString());
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave console output captured
                // for later tests.
                Console.SetOut(standardOutput);
            }

            Guide.SimulateTrialMode = false;
            try
            {
                game.Menu(5, new StorageDevice());
                Assert.Equal(5, game.Get<int>("mxmenu"));
                game.Press(Buttons.DPadDown);
                Assert.Equal(0, game.Get<int>("currentMenuPos"));
            }
            finally
            {
                // Guide's trial setting is static, so it is switched back on for the other tests
                // that share it.
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void StrToByteArrayGivesOneAsciiByteACharacter()
        {
            // é lies outside ASCII and is expected as 63, the question mark, while A, space and ~
            // keep their codes 65, 32 and 126.
            Assert.Equal(new byte[] { 65, 32, 63, 126 }, Game1.StrToByteArray("A é~"));
        }
    }
}
