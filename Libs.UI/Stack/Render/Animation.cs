/*
 * Plays an animation from a sheet of source rectangles and draws the current one into a
 * destination rectangle. Update is meant to run once per frame and counts 16 ms per call. It
 * advances at most one frame when the accumulated time reaches 1000 / fps, passing the step to
 * Forward or Back depending on direction. Draw reads the same current index, optionally remapped
 * through a custom play order, and opens and closes its own SpriteBatch pass. Replay and Reset
 * rewind this shared state, and the m_bFinished flag they set decides whether a plain forward pass
 * can advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.UI.Stack.Render
{
    public class Animation
    {
        #region Properties

        /// <summary>
        /// PlayType is the way in which the animation will repeat after reaching the end
        /// FirstToLastFrameOnce - Will play the animation once from first to last frame and then not repeat
        /// FirstToLastFrameThree - Will play the animation from first to last frame three times and then stop
        /// FirstToLastToFirstForever - Will play the animation from first to last frame, from last frame to first frame and then repeat indefinitely
        /// RepeatForever - Will play the animation from first to last frame and then after the last frame jump back to the first frame and repeat indefinitely 
        /// </summary>
        public enum PlayType
        {
            FirstToLastFrameOnce,
            FirstToLastFrameThree,
            FirstToLastToFirstForever,
            RepeatForever
        };

        /// <summary>
        /// Indicates where the frame is drawn relative to the position of the animation
        /// UpperLeft will place the frame's upper left corner at the position specified 
        /// Centered will place the center of the frame at the position specified
        /// </summary>
        public enum Origin
        {
            UpperLeft,
            Centered
        };

        #endregion

        #region private fields

        private const int m_MsPrSecond = 1000;

        // Rendering
        private GraphicsDevice m_device;
        private SpriteBatch m_spriteBatch;

        // Input
        private Texture2D m_inputImage;
        /// <summary>
        /// With Origin.Centered its X/Y is the center point; in both modes the frame is stretched
        /// to this Width and Height.
        /// </summary>
        Rectangle m_dstRect;                             // Destination rectangle
        private Rectangle[] m_frameRectArray;
        private Origin m_origin;
        /// <summary>
        /// Cell size, used only with UpperLeft to center smaller frames inside it; the first
        /// constructor leaves it at (0,0), which gives no offset.
        /// </summary>
        Point m_frameSize;
        private int m_fps;

        private PlayType m_playtype;

        private int m_numFrames;
        /// <summary>
        /// Index into m_frameRectArray, or into m_playOrder when a play order was given.
        /// </summary>
        private int m_currentFrame;
        /// <summary>
        /// Counts arrivals at the last frame for FirstToLastFrameThree; only Replay clears it.
        /// </summary>
        private int m_fullAnimationsPlayed;
        /// <summary>
        /// False while a FirstToLastToFirstForever animation is running backward.
        /// </summary>
        private bool m_bForwardDirection;
        /// <summary>
        /// Milliseconds accumulated toward the next step; the remainder is carried over rather than
        /// dropped.
        /// </summary>
        private int m_timeSinceLastUpdate;

        /// <summary>
        /// Starts true, so without a play order the frame cannot advance until Replay clears it or
        /// a looping play type restarts.
        /// </summary>
        private bool m_bFinished = true;

        // Custom playorder
        private int[] m_playOrder;

        #endregion

        #region constructors


        public Animation(GraphicsDevice device, SpriteBatch spriteBatch, Texture2D inputImage, Rectangle dstRect, Rectangle[] frameRectArray, Origin origin, int fps, PlayType playtype)
        {
            m_device = device;
            m_spriteBatch = spriteBatch;
            m_inputImage = inputImage;
            m_dstRect = dstRect;
            m_frameRectArray = frameRectArray;
            m_origin = origin;
            m_frameSize = new Point();
            m_fps = fps;
            m_playtype = playtype;
            Init();
        }

        public Animation(GraphicsDevice device, SpriteBatch spriteBatch, Texture2D inputImage, Rectangle dstRect, Rectangle[] frameRectArray, Origin origin, Point frameSize, int fps, PlayType playtype)
        {
            m_device = device;
            m_spriteBatch = spriteBatch;
            m_inputImage = inputImage;
            m_dstRect = dstRect;
            m_frameRectArray = frameRectArray;
            m_origin = origin;
            m_frameSize = frameSize;
            m_fps = fps;
            m_playtype = playtype;
            Init();
        }

        /// <summary>
        /// playOrder lists indices into frameRectArray; m_currentFrame then walks the play order,
        /// so each entry must be a valid frame index.
        /// </summary>
        public Animation(GraphicsDevice device, SpriteBatch spriteBatch, Texture2D inputImage, Rectangle dstRect, Rectangle[] frameRectArray, Origin origin, Point frameSize, int fps, PlayType playtype, int[] playOrder)
        {
            m_device = device;
            m_spriteBatch = spriteBatch;
            m_inputImage = inputImage;
            m_dstRect = dstRect;
            m_frameRectArray = frameRectArray;
            m_origin = origin;
            m_frameSize = frameSize;
            m_fps = fps;
            m_playtype = playtype;
            m_playOrder = playOrder;
            Init();
        }

        #endregion

        /// <summary>
        /// frameRectArray must not be null, because its Length is read here; the constructors never
        /// touch m_bFinished, so it keeps its initial true.
        /// </summary>
        private void Init()
        {
            // Set number of frames
            m_numFrames = m_frameRectArray.Length;

            //setup linear playback
            m_bForwardDirection = true;
        }

        /// <summary>
        /// Returns true only on a call where a step completed the animation, and false on calls
        /// that take no step. Example at 10 fps: the threshold is 100 ms, so the seventh call
        /// reaches 112 ms, takes one step and keeps 12 ms.
        /// </summary>
        public bool Update()
        {
            bool completed = false; //Animation has completed run

            int steps = 0;

            // An fps of zero or less stops playback and also avoids dividing by zero.
            if (m_fps > 0)
            {
                m_timeSinceLastUpdate = m_timeSinceLastUpdate + 16;

                // Integer division: 60 fps gives 16 ms, so every call steps; above 1000 fps the
                // threshold becomes 0 and every call steps as well.
                if (m_timeSinceLastUpdate >= (m_MsPrSecond / m_fps))
                {
                    m_timeSinceLastUpdate = (m_timeSinceLastUpdate - (m_MsPrSecond / m_fps));
                    steps = 1;
                }
            }

            // steps is only 0 or 1, so a long gap between calls still moves just one frame.
            for (int i = 0; i < steps; i++)
            {
                if (m_bForwardDirection)
                {
                    completed = Forward();
                }
                else
                {
                    completed = Back();
                }
            }

            return completed;
        }

        /// <summary>
        /// Begins and ends its own SpriteBatch pass, so it must not be called while the same
        /// SpriteBatch is already between Begin and End.
        /// </summary>
        public void Draw()
        {
            if (m_inputImage != null)
            {
                Rectangle drawRect = m_dstRect;
                // Shifts by half the destination size: a (100,100,50,40) rectangle is drawn at
                // (75,80).
                if (m_origin == Origin.Centered)
                {
                    drawRect.X -= drawRect.Width / 2;
                    drawRect.Y -= drawRect.Height / 2;
                }

                Rectangle curFrameRect;
                // A frame smaller than m_frameSize is offset to sit centered in that cell: a 64x64
                // cell and a 48x40 frame give +8 X and +12 Y. Max(0, ...) keeps larger frames from
                // getting a negative offset.
                if (m_origin == Origin.UpperLeft)
                {
                    curFrameRect = (m_playOrder == null) ? m_frameRectArray[m_currentFrame] : m_frameRectArray[m_playOrder[m_currentFrame]];
                    drawRect.X = drawRect.X + System.Math.Max(0, (m_frameSize.X - curFrameRect.Width) / 2);
                    drawRect.Y = drawRect.Y + System.Math.Max(0, (m_frameSize.Y - curFrameRect.Height) / 2);
                }

                // The lookup goes through m_playOrder when one exists, which is why Forward bounds
                // the index by the play order's length in that case.
                Rectangle drawFromRect = (m_playOrder == null) ? m_frameRectArray[m_currentFrame] : m_frameRectArray[m_playOrder[m_currentFrame]];
                //Draw the current frame
                m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_spriteBatch.Draw(m_inputImage, drawRect, drawFromRect, Color.White);
                m_spriteBatch.End();
            }
        }

        /// <summary>
        /// Same placement as Draw(), but tints white with alpha in the A channel and passes
        /// spriteEffect so the frame can be flipped; rotation is 0 around a zero origin at depth 0.
        /// </summary>
        public void Draw(SpriteEffects spriteEffect, float alpha)
        {
            if (m_inputImage != null)
            {
                Rectangle drawRect = m_dstRect;
                if (m_origin == Origin.Centered)
                {
                    drawRect.X -= drawRect.Width / 2;
                    drawRect.Y -= drawRect.Height / 2;
                }

                Rectangle curFrameRect;
                if (m_origin == Origin.UpperLeft)
                {
                    curFrameRect = (m_playOrder == null) ? m_frameRectArray[m_currentFrame] : m_frameRectArray[m_playOrder[m_currentFrame]];
                    drawRect.X = drawRect.X + System.Math.Max(0, (m_frameSize.X - curFrameRect.Width) / 2);
                    drawRect.Y = drawRect.Y + System.Math.Max(0, (m_frameSize.Y - curFrameRect.Height) / 2);
                }

                Rectangle drawFromRect = (m_playOrder == null) ? m_frameRectArray[m_currentFrame] : m_frameRectArray[m_playOrder[m_currentFrame]];
                //Draw the current frame
                m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_spriteBatch.Draw(m_inputImage, drawRect, drawFromRect, new Color(1.0f, 1.0f, 1.0f, alpha), 0.0f, new Vector2(), spriteEffect, 0.0f);
                m_spriteBatch.End();
            }
        }

        #region public interface

        //get and set the position of the current frame
        public Point Position
        {
            get
            {
                return new Point(m_dstRect.X, m_dstRect.Y);
            }
            // Moves only the destination's X/Y; width and height stay as constructed.
            set
            {
                m_dstRect.X = value.X;
                m_dstRect.Y = value.Y;
            }
        }

        //get and set fps
        public int Fps
        {
            get
            {
                return m_fps;
            }
            //set speed of animation
            set
            {
                m_fps = value;
            }
        }

        /// <summary>
        /// Clearing m_bFinished lets Forward advance again; this also rewinds the timer and the
        /// three-pass count, but not the play direction.
        /// </summary>
        public void Replay()
        {
            // Start animation from first frame
            m_currentFrame = 0;
            m_timeSinceLastUpdate = 0;
            m_fullAnimationsPlayed = 0;

            m_bFinished = false;
        }

        /// <summary>
        /// Marks the animation finished. A FirstToLastFrameOnce animation without a play order then
        /// stays on frame 0 and reports completion on every step. Unlike Replay, this keeps the
        /// pass count and direction.
        /// </summary>
        public void Reset()
        {
            m_currentFrame = 0;       // Start animation from first frame
            m_timeSinceLastUpdate = 0;

            m_bFinished = true;
        }

        #endregion

        #region private interface

        /// <summary>
        /// Advances while there is room; the play-order branch ignores m_bFinished, so a custom
        /// order always runs forward to its last entry. At the end the play type decides: stop,
        /// rewind for another pass, loop to 0, or turn around without moving on this step.
        /// </summary>
        private bool Forward()
        {
            bool completed = false;

            // Frame counter
            if ((!m_bFinished && m_playOrder == null && m_currentFrame < m_numFrames - 1) || (m_playOrder != null && m_currentFrame < m_playOrder.Length - 1))
            {
                m_currentFrame++;
            }
            else
            {
                switch (m_playtype)
                {
                    case PlayType.FirstToLastFrameOnce:
                        {
                            //Animation Playback has finished
                            completed = true;
                            break;
                        }
                    // The third arrival completes. Later steps keep counting and report completion
                    // again, because m_bFinished is then true and the end branch is taken every
                    // time.
                    case PlayType.FirstToLastFrameThree:
                        {
                            m_fullAnimationsPlayed++;
                            if (m_fullAnimationsPlayed < 3)
                            {
                                m_currentFrame = 0;
                            }
                            else
                            {
                                //Animation Playback has finished
                                completed = true;
                            }
                            break;
                        }
                    case PlayType.RepeatForever:
                        {
                            m_currentFrame = 0;
                            break;
                        }
                    // The frame stays on the last index for this step, and Back starts moving it
                    // down on the next one.
                    case PlayType.FirstToLastToFirstForever:
                        {
                            m_bForwardDirection = false;
                            break;
                        }
                }
            }
            // The flag mirrors this step's result, so any step that does not complete clears it;
            // that is how the looping types leave the initial finished state.
            m_bFinished = completed;

            return completed;
        }

        /// <summary>
        /// Steps toward frame 0, and at 0 only FirstToLastToFirstForever turns forward again; it
        /// never reports completion and leaves m_bFinished as it is.
        /// </summary>
        private bool Back()
        {
            bool completed = false;

            if (m_currentFrame > 0)
            {
                m_currentFrame--;
            }
            else
            {
                switch (m_playtype)
                {
                    case PlayType.FirstToLastToFirstForever:
                        {
                            m_bForwardDirection = true;
                            break;
                        }
                }
            }

            return completed;
        }

        #endregion
    }
}
