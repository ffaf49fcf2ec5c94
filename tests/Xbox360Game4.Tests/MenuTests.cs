using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Xbox360Game4.Tests
{
    [Collection("game")]
    public class MenuTests
    {
        private readonly GameFixture game;

        public MenuTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Chooses Save Song and types the name on the guide's keyboard, which is standard input.
        /// </summary>
        private void Save(string typed)
        {
            game.Menu(0, new StorageDevice());
            Console.SetIn(new StringReader(typed));
            game.Set("AlertTitle", "");
            game.Press(Buttons.A);
            game.FramesUntil(() => game.Get<string>("AlertTitle") != "");
        }

        [Fact]
        public void BackOpensAndClosesTheMenuAndWithoutStorageOnlyEntriesFromTwoAreReached()
        {
            // Entry 1 is Load, which cannot be reached without storage, so the next frame moves
            // the highlight to 6. Moving down from 6 wraps to entry 2, not 0.
            game.Menu(1, null);
            game.Frame();
            Assert.Equal(6, game.Get<int>("currentMenuPos"));
            game.Press(Buttons.DPadUp);
            Assert.Equal(5, game.Get<int>("currentMenuPos"));
            game.Press(Buttons.DPadDown);
            game.Press(Buttons.DPadDown);
            Assert.Equal(2, game.Get<int>("currentMenuPos"));
            Assert.Equal("Set storage", game.Get<string[]>("menuText")[2]);
            game.Press(Buttons.DPadUp);
            Assert.Equal(6, game.Get<int>("currentMenuPos"));
            game.Press(Buttons.Back);
            Assert.False(game.Get<bool>("menuDisplay"));
            game.Press(Buttons.Back);
            Assert.True(game.Get<bool>("menuDisplay"));
            game.Press(Buttons.B);
            Assert.False(game.Get<bool>("menuDisplay"));
        }

        [Fact]
        public void SetStorageChoosesTheDeviceAndSaveAndLoadBecomeReachable()
        {
            // Once a device is chosen, entries 0 and 1 become reachable and the wrap runs between
            // 6 and 0.
            game.Menu(2, null);
            game.Press(Buttons.A);
            Assert.Equal("Storage set", game.Get<string>("AlertTitle"));
            Assert.NotNull(game.Get<StorageDevice>("storage_device"));
            Assert.Equal("Change storage", game.Get<string[]>("menuText")[2]);
            game.Press(Buttons.DPadUp);
            game.Press(Buttons.DPadUp);
            Assert.Equal(0, game.Get<int>("currentMenuPos"));
            game.Press(Buttons.DPadUp);
            Assert.Equal(6, game.Get<int>("currentMenuPos"));
            game.Press(Buttons.DPadDown);
            Assert.Equal(0, game.Get<int>("currentMenuPos"));
        }

        [Fact]
        public void SaveSongWritesTheGridUnderTheFilteredName()
        {
            // The exclamation mark is dropped from the name. The file holds 896 lines, one value
            // per cell, track by track, so cell [block, track] is on line track * 128 + block.
            Save("my song!\n");
            Assert.Equal("Song saved", game.Get<string>("AlertTitle"));
            Assert.Equal("my song", game.Get<string>("songName"));
            string[] lines = File.ReadAllLines(Path.Combine("saves", "my song.EZF"));
            Assert.Equal(896, lines.Length);
            int[,] song = game.Get<int[,]>("songData");
            for (int track = 0; track <= 6; track++)
            {
                for (int block = 0; block <= 127; block++)
                {
                    Assert.Equal(song[block, track], int.Parse(lines[track * 128 + block]));
                }
            }
            int files = Directory.GetFiles("saves").Length;
            // Three exclamation marks filter to nothing, and empty input ends at once. Both must
            // raise the same alert and write no file.
            foreach (string typed in new[] { "!!!\n", "" })
            {
                Save(typed);
                Assert.Equal(("Could not save", "You need to have a filename"),
                    (game.Get<string>("AlertTitle"), game.Get<string>("AlertSubTitle")));
                Assert.Equal(files, Directory.GetFiles("saves").Length);
            }
        }

        [Fact]
        public void LoadSongReplacesTheGridInTheFullVersionAndOffersThePurchaseInTrial()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                // With no saves folder, Load finds nothing and leaves the main menu (3) open.
                if (Directory.Exists("saves")) { Directory.Delete("saves", true); }
                game.Menu(1, new StorageDevice());
                game.Press(Buttons.A);
                Assert.Equal(("No files found", "Save a track first!"),
                    (game.Get<string>("AlertTitle"), game.Get<string>("AlertSubTitle")));
                Assert.Equal(3, game.Get<int>("currentMenu"));
                Assert.True(game.Get<bool>("menuDisplay"));

                // A grid saved with a marked cell and then changed must come back exactly as saved
                // when the file is loaded.
                int[,] song = game.Get<int[,]>("songData");
                song[7, 6] = 3;
                int[,] saved = (int[,])song.Clone();
                Save("Loaded 2\n");
                song[7, 6] = -1;
                song[0, 0] = 9;
                game.Set("songName", "Untitled");
                game.Set("currentMenuPos", 1);
                game.Press(Buttons.A);
                // Load opens the file list (4); mxfiles is the last index, so it is 0 for one
                // file.
                Assert.Equal((4, 0), (game.Get<int>("currentMenu"), game.Get<int>("mxfiles")));
                game.Press(Buttons.A);
                Assert.Equal(saved.Cast<int>(), song.Cast<int>());
                Assert.Equal("Loaded 2", game.Get<string>("songName"));
                Assert.Equal(("Song loaded", "Loaded 2"), (game.Get<string>("AlertTitle"), game.Get<string>("AlertSubTitle")));
                Assert.False(game.Get<bool>("menuDisplay"));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            // In trial mode Load shows the purchase offer (1) instead, and B returns to the main
            // menu, closed.
            game.Menu(1, new StorageDevice());
            game.Press(Buttons.A);
            Assert.Equal(1, game.Get<int>("currentMenu"));
            game.Press(Buttons.B);
            Assert.Equal((3, false), (game.Get<int>("currentMenu"), game.Get<bool>("menuDisplay")));
        }

        /// <summary>
        /// Empties the storage folder, writes these files into it, and opens the file list.
        /// </summary>
        private void List(params string[] names)
        {
            // Deleting first leaves exactly these empty files. The tests that call this turn trial
            // mode off so that A reaches the list.
            if (Directory.Exists("saves")) { Directory.Delete("saves", true); }
            Directory.CreateDirectory("saves");
            foreach (string name in names) { File.WriteAllText(Path.Combine("saves", name + ".EZF"), ""); }
            game.Menu(1, new StorageDevice());
            game.Press(Buttons.A);
        }

        [Fact]
        public void AFailedLoadListingOrSaveClosesTheContainerSoStorageStillWorks()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                // Each failure below must dispose the container so that the next storage action
                // can open it again: a file removed after listing, a file that is not numbers, a
                // listing of 1025 files and a save onto a folder's name.
                List("Gone");
                File.Delete(Path.Combine("saves", "Gone.EZF"));
                game.Press(Buttons.A);
                Assert.Equal(("Failed to load", "File doesn't exist"),
                    (game.Get<string>("AlertTitle"), game.Get<string>("AlertSubTitle")));
                Assert.True(game.Get<StorageContainer>("container").IsDisposed);

                List("Bad");
                File.WriteAllText(Path.Combine("saves", "Bad.EZF"), "not a number\n");
                game.Press(Buttons.A);
                Assert.Equal("Song load failed", game.Get<string>("AlertTitle"));
                Assert.True(game.Get<StorageContainer>("container").IsDisposed);

                List(Enumerable.Range(0, 1025).Select(i => "Song " + i).ToArray());
                Assert.Equal("Access Error", game.Get<string>("AlertSubTitle"));
                Assert.True(game.Get<StorageContainer>("container").IsDisposed);

                // A folder named Folder.EZF stands where the save file would go, so writing fails,
                // yet the next save under another name still succeeds.
                Directory.CreateDirectory(Path.Combine("saves", "Folder.EZF"));
                Save("Folder\n");
                Assert.Equal("Container issue", game.Get<string>("AlertSubTitle"));
                Assert.True(game.Get<StorageContainer>("container").IsDisposed);
                Save("Kept\n");
                Assert.Equal("Song saved", game.Get<string>("AlertTitle"));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void HoldingTheDPadInTheFileListScrollsItAndKeepsTheHighlightOnTheList()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                // Files Song 10 to Song 29 give mxfiles 19. Holding down from 17 stops with
                // highlight plus fileoffset at 19, the last file, and holding up from the top
                // stays at 0.
                List(Enumerable.Range(10, 20).Select(i => "Song " + i).ToArray());
                Assert.Equal((4, 19), (game.Get<int>("currentMenu"), game.Get<int>("mxfiles")));
                game.Set("currentMenuPos", 17);
                game.Frames(40, Buttons.DPadDown);
                Assert.Equal((17, 2), (game.Get<int>("currentMenuPos"), game.Get<int>("fileoffset")));
                game.Frame();
                game.Set("currentMenuPos", 0);
                game.Set("fileoffset", 0);
                game.Frames(40, Buttons.DPadUp);
                Assert.Equal((0, 0), (game.Get<int>("currentMenuPos"), game.Get<int>("fileoffset")));
                // The list holds paths. Cutting the 6-character saves root with its separator and
                // the 4-character .EZF leaves the name, so a 17-character path yields 7
                // characters.
                string first = game.Get<string[]>("fileList")[0];
                game.Press(Buttons.A);
                Assert.Equal(("Song loaded", first.Substring(6, first.Length - 10)),
                    (game.Get<string>("AlertTitle"), game.Get<string>("AlertSubTitle")));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void ClearSongEmptiesEveryTrack()
        {
            // Clear song can be reached without storage, and every cell must be -1 afterwards,
            // including the one just set.
            game.Get<int[,]>("songData")[5, 6] = 2;
            game.Menu(3, null);
            game.Press(Buttons.A);
            Assert.All(game.Get<int[,]>("songData").Cast<int>().Take(128 * 7), cell => Assert.Equal(-1, cell));
            Assert.Equal("Song cleared", game.Get<string>("AlertTitle"));
        }
    }
}
