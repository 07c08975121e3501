/*
 * Runs a sliding-tile puzzle over a picture. The constructor cuts the image into gridWidth squared
 * minus one tiles, leaving one empty cell tracked by m_currentPos. Shuffle moves the state from
 * Idle to Shuffle. Update then makes one random slide every sixth call until RandomMove switches
 * to Playing, or InstantRandomize does all the moves at once. While Playing, Update checks each
 * tile's Home flag and sets Solved once all are home.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using BeltaRo;
using BeltaRo.Math2;

using PictureCollection.EngineBridge;
using Libs.Core.WindowManager;

using Libs.Services.Audio;

using Libs.Util.Xna;

namespace PictureCollection.Client.View.Game
{
    public class TileMgr
    {
        
        
        /// <summary>
        /// Each value names the direction a tile travels into the gap, so the gap moves the
        /// opposite way. For example, Down slides the tile above the gap downward.
        /// </summary>
        public enum Move
        {
            Left, Right, Up, Down
        };
        /// <summary>
        /// The flow is Idle, then Shuffle, then Playing, then Solved. The TileState setter lets
        /// callers force any state directly.
        /// </summary>
        public enum State
        {
            Idle, Shuffle, Playing, Solved
        };

        GameBaseServices m_baseServices;

        GraphicsDevice m_device;
        SpriteBatchEx m_spriteBatch;


        int m_gridWidth;
        int m_gridSize;

        Texture2D m_image;

        Tile[] m_tiles;
        int m_currentPos;
        State m_state;
        /// <summary>
        /// This counts Update calls between timed shuffle slides.
        /// </summary>
        int m_shuffleCount;
        /// <summary>
        /// This blocks RandomMove from immediately undoing the previous random move.
        /// </summary>
        Move m_lastRandomMove = Move.Up;
        /// <summary>
        /// This counts random moves since the last switch to Playing. Both the end-of-shuffle check
        /// and the 250-move cap in InstantRandomize use it.
        /// </summary>
        int m_randomMoves;

        MersenneTwister m_randomizer;

        AudioMgr m_audioMgr;
        GameSoundMgr m_gameSoundMgr;


        public TileMgr(GameBaseServices baseServices, 
                                AudioMgr audioMgr,GameSoundMgr gameSoundMgr,
                                    MersenneTwister randomizer,Texture2D image, int gridWidth)
        {
            m_baseServices = baseServices;
            m_audioMgr = audioMgr;
            m_gameSoundMgr = gameSoundMgr;
            m_randomizer = randomizer;

            m_image = image;
            m_gridWidth = gridWidth;

            // This is the tile count, one less than the number of cells. A width of 4 gives 15
            // tiles in 16 cells, and 15 is also the bottom-right cell where the gap starts.
            m_gridSize = m_gridWidth * m_gridWidth - 1;

            m_tiles = new Tile[m_gridSize];
            m_currentPos = m_gridSize;

            m_device = baseServices.Device;
            m_spriteBatch = baseServices.SpriteBatchEx;

            m_state = State.Idle;

            // This is the margin cropped from each side of the image: 270 × 0.8 = 216 pixels on
            // widescreen and 180 × 0.8 = 144 otherwise.
            int offset = (int)((baseServices.IsWideScreen ? 270 : 180) * 0.8f);

            // Only the central strip is split. For example, a 1280-wide image on widescreen leaves
            // 1280 − 432 = 848 pixels.
            int clippedWidth = image.Width - offset*2;
            int clippedHeight = image.Height;

            for (int i = 0; i < m_gridSize; ++i)
            {
                // Cells are numbered row by row. With width 4, cell 6 is column 2 of row 1.
                int x = i % m_gridWidth;
                int y = i / m_gridWidth;

                // Integer division drops remainders, so with an 848-pixel strip and width 3 each
                // tile is 282 wide and one pixel column goes unused.
                Rectangle part = new Rectangle(offset + (clippedWidth / m_gridWidth) * x,
                                               (clippedHeight / m_gridWidth) * y,
                                               (clippedWidth / m_gridWidth),
                                               (clippedHeight / m_gridWidth));

                m_tiles[i] = new Tile(baseServices, image, part, 800 / m_gridWidth, m_gridWidth, i);
            }
        }



        /// <summary>
        /// Shuffling can only start from Idle. Calls in any other state are ignored.
        /// </summary>
        public void Shuffle()
        {
            if (m_state == State.Idle)
            {
                m_state = State.Shuffle;
            }
        }

        public State TileState
        {
            get { return m_state; }
            set { m_state = value; }
        }
   

        /// <summary>
        /// The same offset is pushed to every tile, and the value is not stored here.
        /// </summary>
        public Vector2 Offset
        {
            set
            {
                for (int i = 0; i < m_gridSize; ++i)
                {
                    m_tiles[i].Offset = value;
                }
            }
        }

        public void MoveTile(Move move, bool bSoundfx)
        {
            if (m_state == State.Shuffle ||
                m_state == State.Playing)
            {
                if (move == Move.Down)
                {
                    // The gap must not be in the top row, because the moving tile comes from the
                    // cell above it.
                    if (m_currentPos / m_gridWidth > 0)
                    {
                        for (int i = 0; i < m_gridSize; ++i)
                        {
                            // This is a linear search for the tile in the target cell. The break
                            // ensures exactly one tile moves per call.
                            if (m_tiles[i].Position == m_currentPos - m_gridWidth)
                            {
                                m_tiles[i].Position = m_currentPos;
                                m_currentPos -= m_gridWidth;
                                if (bSoundfx)
                                {
                                    m_audioMgr.Play(m_gameSoundMgr.SlideSoundId);
                                }
                                break;
                            }
                        }
                    }
                }
                else if (move == Move.Up)
                {
                    // The gap must not be in the bottom row, because the tile below it slides up.
                    if (m_currentPos / m_gridWidth < m_gridWidth - 1)
                    {
                        for (int i = 0; i < m_gridSize; ++i)
                        {
                            if (m_tiles[i].Position == m_currentPos + m_gridWidth)
                            {
                                m_tiles[i].Position = m_currentPos;
                                m_currentPos += m_gridWidth;
                                if (bSoundfx)
                                {
                                    m_audioMgr.Play(m_gameSoundMgr.SlideSoundId);
                                }
                                break;
                            }
                        }
                    }
                }
                else if (move == Move.Left)
                {
                    // The gap must not be in the right column, because the tile to its right
                    // slides left.
                    if (m_currentPos % m_gridWidth < m_gridWidth - 1)
                    {
                        for (int i = 0; i < m_gridSize; ++i)
                        {
                            if (m_tiles[i].Position == m_currentPos + 1)
                            {
                                m_tiles[i].Position = m_currentPos;
                                m_currentPos += 1;
                                if (bSoundfx)
                                {
                                    m_audioMgr.Play(m_gameSoundMgr.SlideSoundId);
                                }
                                break;
                            }
                        }
                    }
                }
                else if (move == Move.Right)
                {
                    // The gap must not be in the left column, because the tile to its left slides
                    // right.
                    if (m_currentPos % m_gridWidth > 0)
                    {
                        for (int i = 0; i < m_gridSize; ++i)
                        {
                            if (m_tiles[i].Position == m_currentPos - 1)
                            {
                                m_tiles[i].Position = m_currentPos;
                                m_currentPos -= 1;
                                if (bSoundfx)
                                {
                                    m_audioMgr.Play(m_gameSoundMgr.SlideSoundId);
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This repeats MoveTile's bounds checks without moving anything. RandomMove uses it to
        /// reject moves that would push the gap off the board.
        /// </summary>
        private bool IsValidMove(Move move)
        {
            if (move == Move.Down)
            {
                if (m_currentPos / m_gridWidth > 0)
                {
                    return true;
                }
            }
            else if (move == Move.Up)
            {
                if (m_currentPos / m_gridWidth < m_gridWidth - 1)
                {
                    return true;
                }
            }
            else if (move == Move.Left)
            {
                if (m_currentPos % m_gridWidth < m_gridWidth - 1)
                {
                    return true;
                }
            }
            else if (move == Move.Right)
            {
                if (m_currentPos % m_gridWidth > 0)
                {
                    return true;
                }
            }

            return false;
        }
        public void Draw()
        {
            for (int i = 0; i < m_gridSize; ++i)
            {
                m_tiles[i].Draw();
            }
        }

        public void Update(IWindowMgr winMgr)
        {
            if (m_state == State.Shuffle)
            {
                ++m_shuffleCount;
                // The counter runs 1 to 6 before a slide and is reset only after a move is made,
                // so without a randomizer no slide ever happens.
                if (m_shuffleCount > 5)
                {
                    if (m_randomizer != null)
                    {
                        MoveTile(RandomMove(), true);
                        m_shuffleCount = 0;
                    }
                }
            }

            if (m_state == State.Playing)
            {
                // bSolved is overwritten with each tile's Home flag and the loop stops at the
                // first false, so the result is true only if every tile is home.
                bool bSolved = true;
                for (int i = 0; i < m_gridSize; ++i)
                {
                    bSolved = m_tiles[i].Home;
                    if (bSolved == false)
                        break;
                }

                if (bSolved)
                    m_state = State.Solved;
            }
            // Tiles are updated in every state, so their movement continues during shuffling and
            // after solving.
            for (int i = 0; i < m_gridSize; ++i)
            {


                m_tiles[i].Update(winMgr);
            }
        }
        /// <summary>
        /// This draws directions until one neither reverses the last random move nor is blocked by
        /// the board edge. Once more than 2 × m_gridSize moves have been made (30 for width 4) and
        /// the gap is at cell 0, it sets every tile's speed to 15, switches to Playing and returns
        /// Down.
        /// </summary>
        private Move RandomMove()
        {
            Move move = Move.Up;
            bool fOK = false;
            while (fOK == false)
            {
                // NumberToMove maps 0 to Left, 1 to Right, 2 to Up, and any other value to Down.
                int number = (int)m_randomizer.Random(0, 4);
                move = NumberToMove(number);
                if (move == Move.Up && m_lastRandomMove != Move.Down)
                {
                    fOK = true;
                }
                else if (move == Move.Down && m_lastRandomMove != Move.Up)
                {
                    fOK = true;
                }
                else if (move == Move.Left && m_lastRandomMove != Move.Right)
                {
                    fOK = true;
                }
                else if (move == Move.Right && m_lastRandomMove != Move.Left)
                {
                    fOK = true;
                }
                // The edge check runs only after the reversal check passes, and a failing draw
                // simply loops again.
                if (fOK == true) { fOK = IsValidMove(move); }
            }
            m_lastRandomMove = move;
            ++m_randomMoves;

            if (m_currentPos == 0 && m_randomMoves > m_gridSize*2)
            {
                // Slowdown moving at last moment
                for(int i=0;i<m_gridSize;++i)
                {
                    m_tiles[i].MoveSpeed = 15;
                }

                m_state = State.Playing;
                m_randomMoves = 0;
                move = Move.Down;
            }


            return move;
        }
        /// <summary>
        /// This shuffles synchronously without a sound per move. It stops when RandomMove reaches
        /// Playing or after 250 moves. If the cap was hit, it walks the gap back to cell 0 by
        /// alternating Down and Right. It then plays one slide sound and always ends in Playing,
        /// even when called outside Shuffle and no moves were made.
        /// </summary>
        public void InstantRandomize()
        {
            for (int i = 0; i < m_gridSize; ++i)
            {
                // This applies the same speed RandomMove sets at the end of a timed shuffle,
                // before any tile moves.
                m_tiles[i].MoveSpeed = 15;
            }
            while (m_state == State.Shuffle && m_randomMoves < 250)
            {
                MoveTile(RandomMove(),false);
            }

            if (m_randomMoves >= 250)
            {
                // if it cant solve fix it
                while (m_currentPos != 0)
                {
                    MoveTile(Move.Down, false);
                    MoveTile(Move.Right, false);
                }

                
            }

            m_audioMgr.Play(m_gameSoundMgr.SlideSoundId);

            m_state = State.Playing;
            // The counter is reset so that a later shuffle counts from zero again.
            m_randomMoves = 0;
        }
        private Move NumberToMove(int number)
        {
            if(number == 0)
            {
                return Move.Left;
            }
            else if(number == 1)
            {
                return Move.Right;
            }
            else if(number == 2)
            {
                return Move.Up;
            }
            return Move.Down;
        }
    }
}
