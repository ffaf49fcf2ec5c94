/*
 * Drives the song grid of the shared game: each test calls Ready, places the cursor by writing
 * offset, cursX and cursY, presses pad buttons one frame at a time and reads fields back. The
 * arrays Get returns are the game's own, so edits to songData or currentPattern are seen on the
 * next frame. The cell under the cursor is songData[offset + cursX, cursY], so Cursor(40, 2, 4)
 * targets songData[42, 4].
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Xbox360Game4.Tests
{
    [Collection("game")]
    public class GridTests
    {
        private readonly GameFixture game;

        public GridTests(GameFixture game) { this.game = game; }

        private void Cursor(int offset, int cursX, int cursY)
        {
            game.Set("offset", offset);
            game.Set("cursX", cursX);
            game.Set("cursY", cursY);
        }

        /// <summary>
        /// Marks all 128 blocks of the 7 tracks empty (-1) in the live array.
        /// </summary>
        private int[,] EmptySong()
        {
            int[,] song = game.Get<int[,]>("songData");
            for (int block = 0; block <= 127; block++)
            {
                for (int track = 0; track <= 6; track++) { song[block, track] = -1; }
            }
            return song;
        }

        [Fact]
        public void CursorMovesOneCellAPressRepeatsWhenHeldAndScrollsTheView()
        {
            game.Ready();
            Cursor(0, 3, 2);
            game.Press(Buttons.DPadRight);
            Assert.Equal(4, game.Get<int>("cursX"));
            game.Press(Buttons.DPadDown);
            Assert.Equal(3, game.Get<int>("cursY"));
            // Holding for 20 frames moves only once; the 21st frame is the first repeat, taking
            // cursX from 3 to 2.
            game.Frames(20, Buttons.DPadLeft);
            Assert.Equal(3, game.Get<int>("cursX"));
            game.Frame(Buttons.DPadLeft);
            Assert.Equal(2, game.Get<int>("cursX"));
            game.Frame();

            // Rows 0 to 5 are the track rows, so pressing past either end leaves cursY unchanged.
            Cursor(0, 0, 5);
            game.Press(Buttons.DPadDown);
            Assert.Equal(5, game.Get<int>("cursY"));
            game.Set("cursY", 0);
            game.Press(Buttons.DPadUp);
            Assert.Equal(0, game.Get<int>("cursY"));

            // Right from column 15 scrolls the view. From block 127 (offset 112, column 15) it
            // wraps to block 0, and left from block 0 wraps back.
            Cursor(0, 15, 0);
            game.Press(Buttons.DPadRight);
            Assert.Equal((1, 15), (game.Get<int>("offset"), game.Get<int>("cursX")));
            Cursor(112, 15, 0);
            game.Press(Buttons.DPadRight);
            Assert.Equal((0, 0), (game.Get<int>("offset"), game.Get<int>("cursX")));
            game.Press(Buttons.DPadLeft);
            Assert.Equal((112, 15), (game.Get<int>("offset"), game.Get<int>("cursX")));

            // One trigger frame from offset 0, column 4 gives offset 10 on column 15. Eleven more
            // frames stop at 112, the largest offset, and the left trigger steps back 10 with the
            // cursor on column 0.
            Cursor(0, 4, 0);
            game.Frame(Buttons.RightTrigger);
            Assert.Equal((10, 15), (game.Get<int>("offset"), game.Get<int>("cursX")));
            game.Frames(11, Buttons.RightTrigger);
            Assert.Equal(112, game.Get<int>("offset"));
            game.Frame(Buttons.LeftTrigger);
            Assert.Equal((102, 0), (game.Get<int>("offset"), game.Get<int>("cursX")));
            game.Frame();
        }

        [Fact]
        public void BumpersStepTheCellAndAWritesTheBanksCurrentPattern()
        {
            game.Ready();
            int[,] song = EmptySong();
            int[] currentPattern = game.Get<int[]>("currentPattern");
            // The highest pattern for each row: the left bumper from empty (-1) wraps to it, and
            // the right bumper from it wraps to 0.
            int[] highest = { 22, 35, 35, 27, 27, 22 };
            for (int row = 0; row <= 5; row++)
            {
                Cursor(40, 0, row);
                game.Press(Buttons.LeftShoulder);
                Assert.Equal(highest[row], song[40, row]);
                game.Press(Buttons.RightShoulder);
                Assert.Equal(0, song[40, row]);
                game.Press(Buttons.LeftShoulder);
                Assert.Equal(highest[row], song[40, row]);
            }
            // Row 5 was stepped last and left its 22 in entry 3 of currentPattern. The presses
            // below show that rows 3 and 4 share entry 2.
            Assert.Equal(22, currentPattern[3]);
            Cursor(40, 1, 3);
            game.Press(Buttons.RightShoulder);
            Assert.Equal(0, song[41, 3]);
            game.Press(Buttons.RightShoulder);
            Assert.Equal((1, 1), (song[41, 3], currentPattern[2]));

            // A copies the bank's pattern into the cursor cell only. Row 4 gets the 1 stepped on
            // row 3, and a bank holding -1 writes an empty cell.
            Cursor(40, 2, 4);
            game.Press(Buttons.A);
            Assert.Equal(1, song[42, 4]);
            Assert.Equal(-1, song[42, 3]);
            currentPattern[0] = -1;
            Cursor(40, 0, 0);
            game.Press(Buttons.A);
            Assert.Equal(-1, song[40, 0]);

            // The song end follows the last block that holds a pattern, one frame after the
            // change: 55 after writing there, and back to 42 once B clears it.
            Cursor(40, 15, 1);
            game.Press(Buttons.A);
            game.Frame();
            Assert.Equal(55, game.Get<int>("songEnd"));
            game.Press(Buttons.B);
            Assert.Equal(-1, song[55, 1]);
            game.Frame();
            Assert.Equal(42, game.Get<int>("songEnd"));
        }

        [Fact]
        public void YAuditionsTheCellWhileHeld()
        {
            game.Ready();
            int[,] song = game.Get<int[,]>("songData");
            // Block 31 is empty, so Y there must start nothing; block 30 plays only while Y is
            // held.
            song[30, 1] = 35;
            song[31, 1] = -1;
            game.Set("currentlyPlayingAudition", null);
            Cursor(30, 1, 1);
            game.Press(Buttons.Y);
            Assert.Null(game.Get<SoundEffectInstance>("currentlyPlayingAudition"));
            game.Set("cursX", 0);
            game.Frame(Buttons.Y);
            SoundEffectInstance audition = game.Get<SoundEffectInstance>("currentlyPlayingAudition");
            Assert.Equal(SoundState.Playing, audition.State);
            game.Frame();
            Assert.Equal(SoundState.Stopped, audition.State);
        }

        [Fact]
        public void StartPlaysFromTheCursorBlockByBlockAndStartAgainStops()
        {
            game.Ready();
            int[,] song = EmptySong();
            song[14, 0] = 5;
            song[14, 1] = 35;
            song[14, 2] = 34;
            song[14, 3] = 27;
            song[14, 5] = 22;
            // Filling block 127 puts the song end there, so playback steps 126, 127 and then wraps
            // to 0. Row 4 is empty at block 14, so Basschan2 stays null.
            song[127, 0] = 1;
            string[] tracks = { "currentlyPlayingBreak", "currentlyPlayingLeadchan1", "currentlyPlayingLeadchan2",
                "currentlyPlayingBasschan1", "currentlyPlayingBasschan2", "currentlyPlayingAtmos" };
            foreach (string track in tracks) { game.Set(track, null); }
            Cursor(0, 14, 0);
            game.Press(Buttons.Start);
            Assert.Equal(14, game.Get<int>("currentPos"));
            foreach (string track in tracks)
            {
                SoundEffectInstance playing = game.Get<SoundEffectInstance>(track);
                if (track == "currentlyPlayingBasschan2") { Assert.Null(playing); }
                else { Assert.Equal(SoundState.Playing, playing.State); }
            }

            // A tiny interval advances one block per frame, and the view follows: offset 7 at
            // block 15 and 112 at block 127.
            game.Set("interval", 0.001f);
            game.Frame();
            Assert.Equal((15, 7), (game.Get<int>("currentPos"), game.Get<int>("offset")));
            game.Set("currentPos", 126);
            game.Frame();
            Assert.Equal((127, 112), (game.Get<int>("currentPos"), game.Get<int>("offset")));
            game.Frame();
            Assert.Equal((0, 0), (game.Get<int>("currentPos"), game.Get<int>("offset")));
            game.Set("interval", 7056f);

            // Stopping sets currentPos to -1 and must stop every track that started.
            game.Press(Buttons.Start);
            Assert.Equal(-1, game.Get<int>("currentPos"));
            foreach (string track in tracks)
            {
                SoundEffectInstance playing = game.Get<SoundEffectInstance>(track);
                if (playing != null) { Assert.Equal(SoundState.Stopped, playing.State); }
            }
        }

        [Fact]
        public void XShowsAndHidesTheHelpOncePerPress()
        {
            game.Ready();
            // Four held frames toggle help only once; a released frame is needed before the next
            // hold toggles it back.
            game.Frames(4, Buttons.X);
            Assert.True(game.Get<bool>("helpDisplay"));
            game.Frame();
            game.Frames(4, Buttons.X);
            Assert.False(game.Get<bool>("helpDisplay"));
            game.Frame();
        }
    }
}
