/*
 * Wraps one IWindowEffect for the window manager and owns a render target plus a status that, once
 * Closed, can only move on to CrashClosed or Disposed. Each frame, Update stores the window
 * rectangle and forwards it to the effect. Begin then rebuilds the render target if needed and
 * binds it, End unbinds it, and Draw hands the target's texture to the effect. Begin sizes the
 * target from the rectangle stored by the latest Update, so Update should come first. With the
 * integrity guard on, any exception from the effect is logged and marks the record CrashClosed,
 * after which Rect, Update and Draw do nothing. With the guard off, effect exceptions propagate to
 * the caller.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Libs.Util.DebugEx;
using BeltaRo.Math2;

namespace Libs.Core.WindowManager
{
    internal class WindowEffectRecord
    {
        private WindowStatus m_status;
        private IWindowEffect m_effect;
        /// <summary>
        /// Latest window rectangle from Update; EnsureRenderTargetCapacity sizes the render target
        /// from it.
        /// </summary>
        private Rectangle m_winRect;
        /// <summary>
        /// Created lazily by Begin; it is null before the first Begin, after Dispose, and whenever
        /// the effect is null.
        /// </summary>
        private RenderTarget2D m_renderTarget = null;
        private GraphicsDevice m_device;
        /// <summary>
        /// Stays at its default, OK, unless the status reaches CrashClosed or the effect throws
        /// during Dispose.
        /// </summary>
        private WindowCompletionStatus m_completionStatus;
        /// <summary>
        /// When true, every call into the effect is wrapped in try/catch. When false, effect
        /// exceptions reach the caller.
        /// </summary>
        private bool m_bIntegrityGuardEnabled;

        /// <summary>
        /// CTOR
        /// </summary>
        public WindowEffectRecord(bool bIntegrityGuardEnabled,
                                  GraphicsDevice device,
                                  IWindowEffect effect)
        {
            m_bIntegrityGuardEnabled = bIntegrityGuardEnabled;
            m_effect = effect;
            m_device = device;
            // Starts Running, so IsValidState is true from construction.
            m_status = WindowStatus.Running;
        }

        /// <summary>
        /// Indicates a WIP state, or an ended state
        /// </summary>
        public bool IsValidState
        {
            get
            {
                // Closed still counts as valid, so a closed record keeps updating and drawing
                // until it is disposed; Closing, CrashClosed and Disposed are not valid.
                return  m_status == WindowStatus.Running ||
                        m_status == WindowStatus.Suspended ||
                        m_status == WindowStatus.Closed;
            }
        }

        public WindowCompletionStatus CompletionStatus
        {
            get { return m_completionStatus; }
        }
        /// <summary>
        /// State reflecting whether the window is suspended, running, or disposed.
        ///
        /// NOTE:
        ///     Functions on a strict incremental state machine.
        /// </summary>
        public WindowStatus Status
        {
            get
            {
                return m_status;
            }
            set
            {
                // Running and Suspended accept any new value. Closed accepts only Disposed or
                // CrashClosed, CrashClosed accepts only Disposed, and Disposed accepts nothing. A
                // current status of Closing matches no case, so every assignment from it is
                // ignored.
                switch (m_status)
                {
                    case WindowStatus.Running:
                    case WindowStatus.Suspended:
                        m_status = value;
                        break;

                    case WindowStatus.Closed:
                        if (value == WindowStatus.Disposed ||
                            value == WindowStatus.CrashClosed)
                        {
                            m_status = value;
                        }
                        break;

                    case WindowStatus.CrashClosed:
                        if (value == WindowStatus.Disposed)
                        {
                            m_status = value;
                        }
                        break;

                    case WindowStatus.Disposed:
                        break;
                }

                // Completion status
                if (m_status == WindowStatus.CrashClosed)
                {
                    m_completionStatus = WindowCompletionStatus.Crashed;
                }
            }
        }

        public IWindowEffect Handle
        {
            get { return m_effect; }
        }

        /// <summary>
        /// If sizing fails, EnsureRenderTargetCapacity has already crash-closed the record, and the
        /// target bound here may be null.
        /// </summary>
        public void Begin()
        {
            EnsureRenderTargetCapacity();
            {
                m_device.SetRenderTarget(0, m_renderTarget);
            }
        }
        /// <summary>
        /// Unbinding slot 0 returns drawing to the back buffer; pair each Begin with this call.
        /// </summary>
        public void End()
        {
            m_device.SetRenderTarget(0, null);
        }

        public Rectangle Rect
        {
            get
            {
                // Returns Rectangle.Empty when the state is invalid or the guarded call throws;
                // that throw also crash-closes the record.
                if (IsValidState)
                {
                    if (m_bIntegrityGuardEnabled == false)
                    {
                        return m_effect.Rect;
                    }
                    else
                    {
                        try
                        {
                            return m_effect.Rect;
                        }
                        catch (Exception ex)
                        {
                            Status = WindowStatus.CrashClosed;
                            ExceptionLog.Add(LogEntryType.MIN, ex);
                        }
                    }
                }

                return Rectangle.Empty;
            }
        }

        public void Update(Rectangle winRect)
        {
            if (IsValidState)
            {
                // Stored before the effect is called, so a later Begin still sizes the target for
                // it even if the guarded call below throws.
                m_winRect = winRect;

                if (m_bIntegrityGuardEnabled == false)
                {
                    m_effect.Update(winRect);
                }
                else
                {
                    try
                    {
                        m_effect.Update(winRect);
                    }
                    catch (Exception ex)
                    {
                        Status = WindowStatus.CrashClosed;
                        ExceptionLog.Add(LogEntryType.MIN, ex);
                    }
                }
            }
        }
        public void Draw(ref Point winOffset)
        {
            // NOTE: Check valid state first to short circuit trap the render target
            if (IsValidState && m_renderTarget != null)
            {
                // The effect receives the whole render-target texture, which can be larger than
                // the window rectangle because the target is only ever grown.
                Texture2D texGfxLib = m_renderTarget.GetTexture();

                if (m_bIntegrityGuardEnabled == false)
                {
                    m_effect.Draw(ref winOffset, texGfxLib);
                }
                else
                {
                    try
                    {
                        m_effect.Draw(ref winOffset, texGfxLib);
                    }
                    catch (Exception ex)
                    {
                        Status = WindowStatus.CrashClosed;
                        ExceptionLog.Add(LogEntryType.MIN, ex);
                    }
                }
            }
        }
        public void Dispose()
        {
            // Skipped once the status is Disposed. The render target is released before the
            // effect, so a throwing effect cannot leave the target allocated.
            if (Status != WindowStatus.Disposed)
            {
                if (m_renderTarget != null)
                {
                    m_renderTarget.Dispose();
                    m_renderTarget = null;
                }

                // Set before the effect is disposed, so a throw below is recorded directly as
                // CrashedDuringDispose rather than through the CrashClosed path of the Status
                // setter.
                Status = WindowStatus.Disposed;

                if (m_bIntegrityGuardEnabled == false)
                {
                    m_effect.Dispose();
                }
                else
                {
                    try
                    {
                        m_effect.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Written directly, so it overrides an earlier Crashed value.
                        m_completionStatus = WindowCompletionStatus.CrashedDuringDispose;
                        ExceptionLog.Add(LogEntryType.MIN, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one render target that only grows. With no effect, the target is released instead.
        /// Any failure inside is caught here whatever the guard setting.
        /// </summary>
        private void EnsureRenderTargetCapacity()
        {
            try
            {
                if (m_effect != null)
                {
                    if (m_renderTarget != null)
                    {
                        // Exceeding either side forces a rebuild. For example, a 512x256 target is
                        // kept for a 300x200 window but replaced for a 600x200 one, because 600
                        // exceeds 512.
                        if (m_winRect.Width > m_renderTarget.Width ||
                            m_winRect.Height > m_renderTarget.Height)
                        {
                            m_renderTarget.Dispose();
                            m_renderTarget = null;
                        }
                    }

                    if (m_renderTarget == null)
                    {
                        int iPowTwoWidth = MathHelperEx.NextPowerOfTwo(m_winRect.Width);
                        int iPowTwoHeight = MathHelperEx.NextPowerOfTwo(m_winRect.Height);

                        // The new target copies the back buffer's surface format, multisample
                        // count and depth-stencil format.
                        SurfaceFormat bbufferFmt = m_device.PresentationParameters.BackBufferFormat;
                        int ms = m_device.PresentationParameters.MultiSampleCount;
                        DepthFormat depthFmt = m_device.PresentationParameters.DepthStencilFormat;

                        // The depth buffer belongs to the render target (XNA 4.0)
                        m_renderTarget = new RenderTarget2D( m_device,
                                                             iPowTwoWidth,
                                                             iPowTwoHeight,
                                                             false,
                                                             bbufferFmt,
                                                             depthFmt,
                                                             ms,
                                                             RenderTargetUsage.DiscardContents);
                    }
                }
                else
                {
                    // With no effect attached, any existing target is released and none is
                    // created.
                    if (m_renderTarget != null)
                    {
                        m_renderTarget.Dispose();
                        m_renderTarget = null;
                    }
                }
            }
            catch (Exception e)
            {
                // Creation or disposal failures are logged and crash-close the record, so no
                // exception leaves this method even with the integrity guard off.
                Status = WindowStatus.CrashClosed;
                ExceptionLog.Add(LogEntryType.MIN, e);
            }
        }
    }
}
