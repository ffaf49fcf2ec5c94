/*
 * Checks the state the shared game is in when it starts. Every loop sound bank, the background
 * texture and the font are loaded, the demo song is in place, and the game waits for a pad to be
 * claimed with X. The second test drives that claim and checks that it clears the help screen, the
 * menu and the alert.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Xbox360Game4.Tests
{
    [Collection("game")]
    public class StartTests
    {
        private readonly GameFixture game;

        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void StartsWithEveryAssetAndTheDemoSongAndWaitsForAPad()
        {
            foreach (string bank in new[] { "loopBreak", "loopLead", "loopBass", "loopAtmos" })
            {
                // Index 0 of each of the four banks must be loaded; the lines below also check the
                // highest index this test expects in each bank.
                Assert.NotNull(game.Get<SoundEffect[]>(bank)[0]);
            }
            Assert.NotNull(game.Get<SoundEffect[]>("loopLead")[35]);
            Assert.NotNull(game.Get<SoundEffect[]>("loopBass")[27]);
            Assert.NotNull(game.Get<SoundEffect[]>("loopAtmos")[22]);
            Assert.NotNull(game.Get<SoundEffect[]>("loopBreak")[22]);
            Assert.NotNull(game.Get<Texture2D>("bg"));
            Assert.NotNull(game.Get<SpriteFont>("smallerText"));
            // AtStart is read instead of the live values because other tests in the collection
            // change padselected and the alert.
            Assert.Equal(16, game.AtStart.Song[2, 0]);
            Assert.Equal(-1, game.AtStart.Song[0, 0]);
            Assert.Equal(13, game.AtStart.SongEnd);
            Assert.Equal(0, game.AtStart.Pad);
            Assert.Equal("Press X button", game.AtStart.Alert);
            Assert.Equal("to activate a pad", game.AtStart.SubTitle);
        }

        [Fact]
        public void XClaimsThePad()
        {
            // Help and menu are switched on so the test can see X turn both off, and padselected 0
            // brings back the Press X alert after one frame.
            game.Set("padselected", 0);
            game.Set("helpDisplay", true);
            game.Set("menuDisplay", true);
            game.Frame();
            Assert.Equal("Press X button", game.Get<string>("AlertTitle"));
            game.Press(Buttons.X);
            Assert.Equal(1, game.Get<int>("padselected"));
            Assert.False(game.Get<bool>("helpDisplay"));
            Assert.False(game.Get<bool>("menuDisplay"));
            Assert.Equal("", game.Get<string>("AlertTitle"));
        }
    }
}
