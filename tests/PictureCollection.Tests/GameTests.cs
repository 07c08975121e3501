/*
 * Tests the game's parts and its whole run. GameServicesFixture runs a device game for one frame,
 * points the save folder at a new temporary one and builds the game's services and storage over
 * it; xUnit shares one fixture across the TileMgrTests, which build boards from those services and
 * read their private state by reflection through GameTests.Field. GameTests plays the program from
 * its start through GameRun scripts and reads windows and fields of the running game the same way.
 * Tests that leave the trial set Guide's trial mode back to true in a finally block, so the others
 * still start in the trial.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Libs.Core;
using Libs.Services.Storage;
using Libs.UI.Stack;
using Libs.UI.Stack.View;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using PictureCollection.Client;
using PictureCollection.Client.Profile.DB;
using PictureCollection.Client.View.Game;
using PictureCollection.EngineBridge;
using Xunit;
using PadButton = PictureCollection.Tests.SdlInput.PadButton;

namespace PictureCollection.Tests
{
    /// <summary>
    /// The game's services as EngineLoader and EngineGameFactory make them, on a real GraphicsDevice (under Xvfb),
    /// over a storage of their own on a save folder of their own
    /// </summary>
    public sealed class GameServicesFixture : IDisposable
    {
        private readonly TestDeviceGame m_game = new TestDeviceGame();

        public GameServicesFixture()
        {
            // The frame runs before m_game.GraphicsDevice and m_game.Services are read below; in
            // an XNA-style game the device exists only once the game has started running.
            m_game.RunOneFrame();
            SaveDir = GameRun.NewSaveDir();
            // This is the variable GameRun.Play sets for the game's save folder, and it is set
            // before the StorageMgr is made, so this fixture's saves go under SaveDir, which
            // Dispose deletes.
            Environment.SetEnvironmentVariable("PICTURECOLLECTION_SAVE_DIR", SaveDir);

            EngineGameFactory factory = new EngineGameFactory();
            EngineBaseServices coreServices = new EngineBaseServices(m_game.Services, m_game.GraphicsDevice, factory.Config.VirtualScreenType, false);
            StorageMgr = new StorageMgr("15Puzzle", new ProfileTableRegistry());
            // Alloc returns the whole EngineGame, but only its BaseServices are kept; the
            // TileMgrTests take audio, sound effects, the randomizer and the textures from them.
            Services = (GameBaseServices)((EngineGame)factory.Alloc(coreServices, StorageMgr)).BaseServices;
        }

        public string SaveDir { get; private set; }
        public StorageMgr StorageMgr { get; private set; }
        public GameBaseServices Services { get; private set; }

        public void Dispose()
        {
            StorageMgr.Dispose();
            m_game.Dispose();
            // The folder is deleted only after the storage and the game are disposed, and the
            // Exists check matters because Directory.Delete throws when the folder was never made,
            // as happens when nothing was saved.
            if (Directory.Exists(SaveDir))
                Directory.Delete(SaveDir, true);
        }
    }

    /// <summary>The board of the puzzle, as GameWindow drives it</summary>
    public class TileMgrTests : IClassFixture<GameServicesFixture>
    {
        private readonly GameBaseServices m_services;

        /// <summary>
        /// xUnit hands every test of this class the same fixture instance, so all boards share one
        /// set of services.
        /// </summary>
        public TileMgrTests(GameServicesFixture fixture)
        {
            m_services = fixture.Services;
        }

        private TileMgr NewBoard(int gridWidth)
        {
            // Builds a square board gridWidth tiles wide over picture 0's texture.
            return new TileMgr(m_services, m_services.AudioMgr, m_services.SoundEffects, m_services.Randomizer, m_services.TexMgr.Image(0), gridWidth);
        }

        // the tile at each place of the board, the gap as the last tile (gridWidth * gridWidth - 1)
        private static int[] Board(TileMgr tileMgr, int gridWidth)
        {
            Tile[] tiles = GameTests.Field<Tile[]>(tileMgr, "m_tiles");
            int[] board = new int[gridWidth * gridWidth];
            // m_tiles holds every tile but the gap, each at its Position; the gap's place,
            // m_currentPos, gets tiles.Length. For a 3 x 3 board that is 8, the same number
            // IsSolvable and the asserts look for.
            board[GameTests.Field<int>(tileMgr, "m_currentPos")] = tiles.Length;
            for (int i = 0; i < tiles.Length; i++)
                board[tiles[i].Position] = i;
            return board;
        }

        // a board can be played home when the parity of its permutation is that of the gap's distance from its home
        private static bool IsSolvable(int[] board, int gridWidth)
        {
            int inversions = 0;
            for (int i = 0; i < board.Length; i++)
                for (int j = i + 1; j < board.Length; j++)
                    if (board[i] > board[j])
                        inversions++;
            int gap = Array.IndexOf(board, board.Length - 1);
            // Sliding a tile swaps it with the gap: the inversion count changes parity, and the
            // gap's distance from its bottom-right home changes by one. The two parities therefore
            // stay equal or unequal, and a solved board has 0 and 0. Example: a 4 x 4 gap at place
            // 0 is 3 + 3 = 6 from home, so the count must be even.
            int distance = (gridWidth - 1 - gap % gridWidth) + (gridWidth - 1 - gap / gridWidth);
            return inversions % 2 == distance % 2;
        }

        [Fact]
        public void ShuffleAndItsInstantSkipLeaveASolvableBoardWithTheGapTopLeft()
        {
            TileMgr animated = NewBoard(4);
            animated.Shuffle();
            // Each Update is one frame of the animated shuffle; the cap of 10000 frames fails the
            // test rather than hanging it when the state never leaves Shuffle.
            for (int frames = 0; animated.TileState == TileMgr.State.Shuffle; frames++)
            {
                Assert.True(frames < 10000, "the shuffle did not end");
                animated.Update(null);
            }
            animated.Update(null);

            // The 7 x 7 board starts its shuffle, gets one frame, then InstantRandomize skips the
            // rest; both boards get one more Update before being checked.
            TileMgr skipped = NewBoard(7);
            skipped.Shuffle();
            skipped.Update(null);
            skipped.InstantRandomize();
            skipped.Update(null);

            foreach ((TileMgr tileMgr, int width) in new[] { (animated, 4), (skipped, 7) })
            {
                int[] board = Board(tileMgr, width);
                Assert.Equal(TileMgr.State.Playing, tileMgr.TileState);
                // board.Length - 1 at place 0 is the gap top-left, for example 15 on the 4 x 4
                // board.
                Assert.Equal(board.Length - 1, board[0]);
                Assert.True(IsSolvable(board, width));
            }
        }

        [Fact]
        public void MovesSlideATileIntoTheGapButNotRoundTheEdgesAndTheBoardBackHomeIsSolved()
        {
            TileMgr tileMgr = NewBoard(3);
            // Set straight to Playing without a shuffle, so the board starts home: tile i at place
            // i and the gap at place 8, bottom right.
            tileMgr.TileState = TileMgr.State.Playing;

            // the gap on the right edge: no tile on its right to move left (the next row's first is not);
            // on the left edge: none on its left to move right
            foreach (TileMgr.Move move in new[] { TileMgr.Move.Down, TileMgr.Move.Left, TileMgr.Move.Right, TileMgr.Move.Right, TileMgr.Move.Right })
                tileMgr.MoveTile(move, false);
            tileMgr.Update(null);
            // Traced from home: Down brings tile 5 down and the gap goes to 5. Left is refused,
            // since 5 is on the right edge. Right twice brings tiles 4 and 3 right, putting the
            // gap at 3. The last Right is refused on the left edge, because place 2 is in the row
            // above.
            Assert.Equal(new[] { 0, 1, 2, 8, 3, 4, 6, 7, 5 }, Board(tileMgr, 3));
            Assert.Equal(TileMgr.State.Playing, tileMgr.TileState);

            // Left, Left and Up undo the three moves that happened, bringing tiles 3, 4 and 5 back
            // and the gap to place 8, so the state turns Solved.
            foreach (TileMgr.Move move in new[] { TileMgr.Move.Left, TileMgr.Move.Left, TileMgr.Move.Up })
                tileMgr.MoveTile(move, false);
            tileMgr.Update(null);
            Assert.Equal(TileMgr.State.Solved, tileMgr.TileState);
        }
    }

    /// <summary>
    /// The program from its start (GameRun: Game1, one frame at a time)
    /// played with the virtual pad: which screen each button opens and closes.
    /// </summary>
    public class GameTests
    {
        internal static T Field<T>(object obj, string name)
        {
            // Only a private field declared on obj's own runtime type is found; otherwise GetField
            // gives null and GetValue throws. A wrong T throws InvalidCastException.
            return (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        private static MainWin MainWinOf(GameRun run)
        {
            // The cast needs ImageShow on top, so this is used only after StartSlideshow.
            return Field<MainWin>((ImageShow)run.ActiveView, "m_mainWin");
        }

        internal static ImageWin ImageWinOf(GameRun run)
        {
            // Internal because GameFlowTests reaches the slideshow's ImageWin through it too.
            return Field<ImageWin>(MainWinOf(run), "m_winImage");
        }

        [Fact]
        public void TheProgramStartsOnPressStartOverTheMenuBackground()
        {
            string[] views = null;
            int stacked = 0;
            bool bBackgroundVisible = false;
            GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.Until(() => run.Top == "PressStartView");
                yield return run.Frames(30);
                // Views gains a name only when the top changes, and the early frames with no view
                // add nothing because Top is null then. One entry therefore means PressStartView
                // was the first and only view on top.
                views = run.Views.ToArray();
                stacked = run.ViewMgr.Count;
                bBackgroundVisible = Field<MenuBackgroundImage>(run.Game, "m_menuBackgroundImage").IsVisible;
            }

            // on MainMenuEmpty, on MenuBackgroundImage
            Assert.Equal(new[] { "PressStartView" }, views);
            Assert.Equal(3, stacked);
            Assert.True(bBackgroundVisible);
        }

        [Fact]
        public void XOnTheTitleShowsTheCreditsUntilStart()
        {
            IView title = null, back = null;
            GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.Until(() => run.Top == "PressStartView");
                yield return run.Frames(30);
                title = run.ActiveView;
                yield return run.Press(pad, PadButton.X);
                yield return run.Until(() => run.Top == "CreditsView");
                yield return run.Frames(30);
                yield return run.Press(pad, PadButton.Start);
                yield return run.Until(() => run.Top == "PressStartView");
                back = run.ActiveView;
            }

            // Same, not equal: the title after the credits is the very PressStartView instance
            // shown before X, not a new one.
            Assert.Same(title, back);
        }

        // in the trial the odd pictures are off: next, previous and the timed advance step over them
        [Fact]
        public void SlideshowBrowsesAndAdvancesOverTheDisabledPicturesAndUpDownMoveTheHelpBar()
        {
            GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                ImageWin imageWin = ImageWinOf(run);
                BarWindow bar = Field<BarWindow>(imageWin, "m_barWindow");
                Assert.Equal(0, imageWin.CurrentImageId);
                // From 0, right skips the locked 1 to reach 2 and left returns to 0. Left again
                // wraps round to 26, the last picture that is on.
                foreach ((PadButton button, int picture) in new[] { (PadButton.DPadRight, 2), (PadButton.DPadLeft, 0), (PadButton.DPadLeft, 26) })
                {
                    yield return run.Press(pad, button);
                    yield return run.Until(() => imageWin.CurrentImageId == picture && imageWin.IsIdle);
                }

                yield return run.Press(pad, PadButton.DPadDown);
                // Down takes the help bar away and Up brings it back; each Press already gives the
                // bar two frames after the release.
                Assert.False(bar.Active);
                yield return run.Press(pad, PadButton.DPadUp);
                Assert.True(bar.Active);

                // an unlimited delay (OptionsMenu's last) stops the timed advance; right and left still browse
                Field<IGameOptions>(imageWin, "m_options").PictureDelay = -1;
                foreach ((PadButton button, int picture) in new[] { (PadButton.DPadRight, 0), (PadButton.DPadLeft, 26) })
                {
                    yield return run.Press(pad, button);
                    yield return run.Until(() => imageWin.CurrentImageId == picture);
                    // The texture shown is the one TexMgr gives for that picture's id.
                    Assert.Same(run.Services.TexMgr.Image(picture), Field<Texture2D>(imageWin, "m_texture"));
                }

                // With a delay of 1 the timed advance runs again, and from 26 its next step wraps
                // round to 0.
                Field<IGameOptions>(imageWin, "m_options").PictureDelay = 1;
                yield return run.Until(() => imageWin.CurrentImageId == 0 && imageWin.IsIdle);
            }
        }

        // Y: the film strip; down skips the locked picture 1, A picks picture 2 for the slideshow
        [Fact]
        public void YOpensThePictureChooserWhoseAPicksThePictureShown()
        {
            GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                ImageWin imageWin = ImageWinOf(run);
                WinOptionsPics chooser = Field<WinOptionsPics>(MainWinOf(run), "m_winImageSelect");
                yield return run.Press(pad, PadButton.Y);
                // The presses wait until the chooser is visible and its inner window is Running,
                // so they reach a chooser that takes input.
                yield return run.Until(() => chooser.Visible && Field<WinOptionsPics2>(chooser, "m_win") != null &&
                                             Field<object>(Field<WinOptionsPics2>(chooser, "m_win"), "m_state").ToString() == "Running");
                // While the chooser is open, the slideshow's ImageWin is under external control;
                // closing the chooser hands control back.
                Assert.True(imageWin.IsInExternalControl);
                yield return run.Press(pad, PadButton.DPadDown);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => !chooser.Visible && imageWin.IsIdle && !imageWin.IsInExternalControl);
                Assert.Equal(2, imageWin.CurrentImageId);
            }
        }

        // A: the level menu on 15; left three times wraps round to Expert, down confirms: a 7 x 7 board
        [Fact]
        public void ALevelMenuSizeIsConfirmedWithDown()
        {
            MenuWindow menu = null;
            GameWindow puzzle = null;
            GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                ImageWin imageWin = ImageWinOf(run);
                yield return run.Press(pad, PadButton.A);
                menu = Field<MenuWindow>(imageWin, "m_menuWindow");
                for (int i = 0; i < 3; i++)
                    yield return run.Press(pad, PadButton.DPadLeft);
                // No GameWindow exists while the level menu is open; only the Down below creates
                // it.
                Assert.Null(Field<GameWindow>(imageWin, "m_gameWindow"));
                yield return run.Press(pad, PadButton.DPadDown);
                puzzle = Field<GameWindow>(imageWin, "m_gameWindow");
            }

            Assert.Equal(7, menu.Result);
            // The menu's Result and the new GameWindow's m_level both hold 7, so the chosen value
            // reaches the puzzle as it is.
            Assert.Equal(7, Field<int>(puzzle, "m_level"));
        }

        // Back in the puzzle: "are you sure"; Start says no and the puzzle goes on, A says yes: the slideshow again
        [Fact]
        public void BackLeavesThePuzzleOnlyWhenTheAnswerIsYes()
        {
            GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartPuzzle(pad, 0);
                ImageWin imageWin = ImageWinOf(run);
                GameWindow puzzle = Field<GameWindow>(imageWin, "m_gameWindow");
                AreYouSureWindow sure = Field<AreYouSureWindow>(imageWin, "m_areYouSureWindow");

                yield return run.Press(pad, PadButton.Back);
                Assert.True(sure.Active);
                yield return run.Press(pad, PadButton.Start);
                yield return run.Frames(10);
                Assert.False(sure.Active);
                // No: the same GameWindow instance is still in place, so the puzzle goes on rather
                // than restarting.
                Assert.Same(puzzle, Field<GameWindow>(imageWin, "m_gameWindow"));

                yield return run.Press(pad, PadButton.Back);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => imageWin.IsInSlideshow);
                Assert.Null(Field<GameWindow>(imageWin, "m_gameWindow"));
                // Yes disposes the puzzle as well as clearing the field.
                Assert.True(puzzle.IsDisposed);
            }
        }

        // the 3 puzzle (a 2 x 2 board): the gap taken round the board until the tiles are home; A closes the win
        [Fact]
        public void SolvingThePuzzleShowsTheFireworksAndTheSolvedPolaroidWithTheTime()
        {
            GameRun.Play(Script);

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                // Three rights from 15 lead to the 3 puzzle.
                yield return run.StartPuzzle(pad, 3);
                ImageWin imageWin = ImageWinOf(run);
                GameWindow puzzle = Field<GameWindow>(imageWin, "m_gameWindow");
                yield return run.Press(pad, PadButton.A);
                Assert.Equal(GameWindow.State.Playing, puzzle.GameState);

                PadButton[] round = { PadButton.DPadLeft, PadButton.DPadUp, PadButton.DPadRight, PadButton.DPadDown };
                for (int i = 0; puzzle.GameState == GameWindow.State.Playing; i++)
                {
                    // A 2 x 2 board has 12 solvable arrangements, each one gap step apart around
                    // its single loop, so going round with these buttons needs at most 12 presses;
                    // the cap fails the test instead of looping forever.
                    Assert.True(i < 12, "the tiles did not come home");
                    yield return run.Press(pad, round[i % 4]);
                }
                Assert.Equal(GameWindow.State.Solved, puzzle.GameState);
                Assert.True(puzzle.GameTime > TimeSpan.Zero);
                // The sixty frames let the win move on to ShowHighScore, with the rockets running
                // and the highscore window alive.
                yield return run.Frames(60);
                Assert.Equal("ShowHighScore", Field<object>(imageWin, "m_state").ToString());
                Assert.True(Field<bool>(Field<RocketWindow>(imageWin, "m_rocketWindow"), "m_bActive"));
                Assert.False(Field<HighscoreWindow>(imageWin, "m_highscoreWindow").IsDisposed);

                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => imageWin.IsInSlideshow);
                Assert.True(puzzle.IsDisposed);
            }
        }

        // B is Cancel and CrossAlt: in the trial the banner's Buy Now takes it first; in the full version it leaves
        // the slideshow for the title
        [Fact]
        public void BInTheFullVersionsSlideshowGoesBackToTheTitle()
        {
            int shown = -1;
            string[] views = null;
            // The full version for this run only; finally puts the trial back so the other tests
            // start in it.
            Guide.SYS_SetTrialMode(false);
            try
            {
                GameRun.Play(Script);
            }
            finally
            {
                Guide.SYS_SetTrialMode(true);
            }

            IEnumerable Script(SdlInput input, GameRun run, int pad)
            {
                yield return run.StartSlideshow(pad);
                yield return run.Press(pad, PadButton.B);
                yield return run.Until(() => run.Top == "PressStartView");
                yield return run.Frames(30);
                yield return run.Press(pad, PadButton.A);
                yield return run.Until(() => run.Top == "ImageShow");
                // IndexOf finds the first ImageShow, so the range runs from the first slideshow
                // through B's return to the title and the slideshow that A starts again.
                shown = run.Views.IndexOf("ImageShow");
                views = run.Views.GetRange(shown, run.Views.Count - shown).ToArray();
            }

            // and A on the title starts the slideshow again
            Assert.Equal(new[] { "ImageShow", "MainMenuEmpty", "PressStartView", "MainMenuEmpty", "ImageShow" }, views);
        }
    }
}
