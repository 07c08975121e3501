/*
 * Keeps a tree of window records under a hidden root window, indexed by window handle in
 * m_winDict, and drives their per-frame update, teardown and drawing. Mutating and query methods
 * work only while m_currentWin is set, which happens inside Update, the Secure* wrappers and each
 * window's own SYS_Update; elsewhere they throw InvalidOperationException. Update runs windows,
 * then their effects, then disposes windows marked closed, and a failure spreads up to the nearest
 * firewall record. Draw flattens visible windows into m_winPVS with occlusion culling, renders
 * effect windows into their own targets first, and then draws the list under per-window scissor
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Math2;

namespace Libs.Core.WindowManager
{
	public class WindowMgr : IDisposable, IWindowMgr
	{
		public WindowMgr(ICoreServices coreServices, bool bIntegrityGuardEnabled)
		{
			m_coreServices = coreServices;
			m_bIntegrityGuardEnabled = bIntegrityGuardEnabled;
			// The root record is registered in m_winDict like any other window, which is why Count
			// subtracts one; m_screenRect is captured from the viewport here and is not refreshed
			// later.
			m_rootPureWindow = new WindowMgrRootWindow(coreServices);
			m_rootWindow = new WindowRecord(m_bIntegrityGuardEnabled, m_rootPureWindow, true);
			m_winDict[m_rootPureWindow] = m_rootWindow;
			m_screenRect = new Rectangle(0, 0, m_coreServices.Device.Viewport.Width, m_coreServices.Device.Viewport.Height);
		}

		public void Dispose()
		{
			// Marks every window closed, then disposes the marked ones; the flag makes repeated
			// calls do nothing.
			if (!m_bIsDiposed) {
				SecureCloseAllChildren(m_rootPureWindow);
				SecureRecursiveCloseMarked(m_rootWindow);
				m_bIsDiposed = true;
			}
		}

		public bool SYS_DumpDebugInfo {
			set {
				// Enabling creates a fresh info object; Draw fills it and then clears the flag, so
				// one enable captures exactly one frame.
				if (value) {
					if (m_debugNameMgr == null) {
						m_debugNameMgr = new DebugWindowMgrRecNameMgr();
					}
					m_debugInfo = new DebugWindowMgrInfo();
				}
				m_bDumpDebugInfo = value;
			}

			get {
				return m_bDumpDebugInfo;
			}
		}

		public DebugWindowMgrInfo SYS_DebugInfo {
			get {
				DebugWindowMgrInfo debugInfo = null;

				// The info is handed out once, after the dump frame has finished, and then
				// released; while dumping is still pending this returns null.
				if (!m_bDumpDebugInfo) {
					debugInfo = m_debugInfo;
					m_debugInfo = null;
				}
				return debugInfo;
			}
		}

		public bool IsEmpty {
			get
			{
				return !m_rootWindow.HasChildren;
			}
		}

		public int Count {
			get
			{
				return m_winDict.Count - 1;
			}
		}

		/// <summary>
		/// Sets m_currentWin to the root so the guard checks inside the wrapped call pass, and the
		/// finally block resets it so calls made outside any guarded scope keep throwing.
		/// </summary>
		private void SecureCloseAllChildren(IWindow win)
		{
			m_currentWin = m_rootWindow;
			try {
				CloseAllChildren(win);
			} finally {
				m_currentWin = null;
			}
		}

		private void SecureRecursiveCloseMarked(IWindowRecord win)
		{
			m_currentWin = m_rootWindow;
			try {
				RecursiveCloseMarked(win);
			} finally {
				m_currentWin = null;
			}
		}

		public void SecureAdd(IWindow win)
		{
			SecureAddChild(null, win, false);
		}

		public void SecureAdd(IWindow win, bool bIsFirewalled)
		{
			SecureAddChild(null, win, bIsFirewalled);
		}

		public void SecureAddChild(IWindow parentWin, IWindow win)
		{
			SecureAddChild(parentWin, win, false);
		}

		public void SecureAddChild(IWindow parentWin, IWindow win, bool bIsFirewalled)
		{
			m_currentWin = m_rootWindow;
			try {
				AddChild(parentWin, win, bIsFirewalled);
			} finally {
				m_currentWin = null;
			}
		}

        public void SecureSetEffect(IWindow win, IWindowEffect effect)
		{
			m_currentWin = m_rootWindow;
			try {
				SetEffect(win, effect);
			} finally {
				m_currentWin = null;
			}
		}

		public void Update()
		{
			// Order matters: windows update before their effects read their rects, and closing
			// runs last so windows marked during this frame are disposed now. If
			// RecursiveCloseMarked reports a failure that no firewall contained, every root child
			// is torn down.
			m_currentWin = m_rootWindow;
			try {
				RecursiveUpdateVisibleWindows(m_rootWindow);
				UpdateEffects(m_rootWindow);
				if (!RecursiveCloseMarked(m_rootWindow)) {
					UnhandledRootChildCrashCleanup();
				}
			} finally {
				m_currentWin = null;
			}
		}

		public void Draw()
		{
			// Without a device nothing is drawn, and the debug flag stays set.
			if (m_coreServices.Device != null) {
				if (m_bDumpDebugInfo) {
					DEBUG_DumpWindowTree();
				}

				// The device viewport and scissor state are saved here and restored in the finally
				// block, because drawing effect targets and per-window scissor rectangles changes
				// them.
				Viewport origVP = m_coreServices.Device.Viewport;
				Rectangle origScissorRect = m_coreServices.Device.ScissorRectangle;
				bool origScissorEnable = m_coreServices.Device.RenderState.ScissorTestEnable;
				try {
					Rectangle rootWinScreenSpaceRect = m_rootWindow.Rect;
					// Entry 0 is the root, with its rect used as window rect, offset and both clip
					// rects; every other entry is appended by BuildPVSTree.
					m_winPVS[0] = new Visibility();
					m_winPVS[0].ParentIdx = -1;
					m_winPVS[0].Window = m_rootWindow;
					m_winPVS[0].ScreenSpaceWinRect = rootWinScreenSpaceRect;
					m_winPVS[0].ScreenSpaceWinOffset = new Point(rootWinScreenSpaceRect.X, rootWinScreenSpaceRect.Y);
					m_winPVS[0].ScreenSpaceClipRect = rootWinScreenSpaceRect;
					m_winPVS[0].ScreenSpaceClipRect2 = rootWinScreenSpaceRect;
					m_winPVSCount = 1;

					// Rebuilt every frame; holds m_winPVS indices of windows with an effect, the
					// root added here without checking the effect's status.
					m_effectWinIdxList.Clear();
					if (m_rootWindow.Effect != null) {
						m_effectWinIdxList.Add(0);
					}

					BuildPVSTree(0, ref m_winPVS[0]);

					if (m_bDumpDebugInfo) {
						DEBUG_DumpPVSTree();
					}

					DrawVisibleWindows(m_winPVS, m_winPVSCount, m_effectWinIdxList);
				} finally {
					m_coreServices.Device.Viewport = origVP;
					SetScissorRect(ref m_screenRect, origScissorRect);
					m_coreServices.Device.RenderState.ScissorTestEnable = origScissorEnable;
				}

				// Dumping covers a single frame; SYS_DebugInfo can hand out the result only after
				// this reset.
				m_bDumpDebugInfo = false;
			}
		}

		public void Add(IWindow win)
		{
			AddChild(null, win, false);
		}

		public void Add(IWindow win, bool bIsFirewall)
		{
			AddChild(null, win, bIsFirewall);
		}

		public void AddChild(IWindow parentWin, IWindow win)
		{
			AddChild(parentWin, win, false);
		}

		public void AddChild(IWindow parentWin, IWindow win, bool bIsFirewall)
		{
			// Throws InvalidOperationException outside a guarded scope, for a null window, for an
			// unknown parent (null means the root) or for a window already present. The child is
			// appended last among its siblings, which puts it on top in visibility.
			if (m_currentWin != null) {
				if (win != null) {
					parentWin = (parentWin != null ? parentWin : m_rootPureWindow);
					if (Exists(parentWin)) {
						if (!Exists(win)) {
							IWindowRecord parent = m_winDict[parentWin];
							IWindowRecord child = new WindowRecord(m_bIntegrityGuardEnabled, win, bIsFirewall);
							parent.AddChild(child);
							m_winDict[win] = child;

							Rectangle rect = child.Rect;
							// A window whose rect is all zero inherits its parent's rect
							// immediately, without any animated change.
							if (rect.X == 0 && rect.Y == 0 && rect.Width == 0 && rect.Height == 0) {
								child.Rect = parent.Rect;
                                (( IWindow )child).ForceInstantChange(WindowProperty.Rect);
							}
						} else {
							throw new InvalidOperationException();
						}
					} else {
						throw new InvalidOperationException();
					}
				} else {
					throw new InvalidOperationException();
				}
			} else {
				throw new InvalidOperationException();
			}
		}

        public void SetEffect(IWindow win, IWindowEffect effect)
		{
			if (m_currentWin != null) {
				if (win != null) {
					if (Exists(win)) {
						// An effect object may be attached to only one window at a time; passing
						// one already in m_effectDict throws, even for the window that already
						// owns it. Null detaches.
						if (effect == null || !m_effectDict.ContainsKey(effect)) {
							IWindowRecord record = m_winDict[win];

							WindowEffectRecord curEffect = record.Effect;
							// The old effect is removed from m_effectDict and disposed before the
							// new one is wrapped, so its record is never reused.
							if (curEffect != null) {
								m_effectDict.Remove(curEffect.Handle);
								curEffect.Dispose();
							}

							curEffect = null;
							if (effect != null) {
								curEffect = new WindowEffectRecord(m_bIntegrityGuardEnabled, m_coreServices.Device, effect);
								m_effectDict[effect] = curEffect;
							}

							record.Effect = curEffect;
						} else {
							throw new InvalidOperationException();
						}
					} else {
						throw new InvalidOperationException();
					}
				} else {
					throw new InvalidOperationException();
				}
			} else {
				throw new InvalidOperationException();
			}
		}

		public void Close(IWindow win)
		{
			// Only marks the record Closed; disposal happens in the next RecursiveCloseMarked
			// pass. Closing the root throws, and an unknown or null window is ignored.
			if (m_currentWin != null) {
				if (win != m_rootPureWindow) {
					if (win != null && Exists(win)) {
						m_winDict[win].Status = WindowStatus.Closed;
					}
				} else {
					throw new InvalidOperationException();
				}
			} else {
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Null means the root; every descendant is marked Closed, but parentWin itself is not.
		/// </summary>
		public void CloseAllChildren(IWindow parentWin)
		{
			if (m_currentWin != null) {
				parentWin = (parentWin != null ? parentWin : m_rootPureWindow);
				if (Exists(parentWin)) {
					RecursiveCloseChildren(m_winDict[parentWin]);
				}
			} else {
				throw new InvalidOperationException();
			}
		}

		public bool Exists(IWindow win)
		{
			if (m_currentWin != null) {
				return win != null && m_winDict.ContainsKey(win);
			} else {
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Resets the flags of the children, appends their visible entries after the current end of
		/// m_winPVS, stores that range as ChildrenIdx and ChildrenCount, then recurses into each
		/// new entry. Each window's children therefore sit in one contiguous block, always at
		/// higher indices than their parent.
		/// </summary>
		private void BuildPVSTree(int pvsParentIdx, ref Visibility vis)
		{
            List<IWindowRecord> children = vis.Window.Children;
			for(int i = 0; i < children.Count; ++i) {
				children[i].IsPVSFlagged = false;
			}

			int origChildrenIdx = m_winPVSCount;
			BuildChildPVS(pvsParentIdx, children, children.Count - 1, ref vis.ScreenSpaceWinOffset, ref vis.ScreenSpaceWinRect, ref vis.ScreenSpaceClipRect);

			int newChildrenIdx = m_winPVSCount;
			vis.ChildrenCount = newChildrenIdx - origChildrenIdx;
			vis.ChildrenIdx = origChildrenIdx;
			for (int i = origChildrenIdx; i < newChildrenIdx; ++i) {
				BuildPVSTree(i, ref m_winPVS[i]);
			}
		}

		/// <summary>
		/// Walks siblings from the last (topmost) child down to the first, carrying the region of
		/// the parent's clip area still left uncovered. Lower siblings are appended before higher
		/// ones because the recursion into them runs before the current child is stored.
		/// </summary>
		private void BuildChildPVS(int pvsParentIdx, List<IWindowRecord> children, int childIdx, ref Point parentWinOffset, ref Rectangle parentWinRect, ref Rectangle updateRect)
		{
			if (childIdx >= 0) {
				IWindowRecord child = children[childIdx];
				if (child.IsRunning) {
					Visibility vis = new Visibility();
					WindowEffectRecord effect = child.Effect;
					// An effect counts only while it is running; otherwise the window's own rect
					// is used.
					effect = ((effect != null && effect.Status == WindowStatus.Running) ? effect : null);

					Point hookPoint = child.HookPoint;
					Rectangle rect = child.Rect;
					// The visible bounds come from the effect rect, but the draw offset comes from
					// the window rect, so the content keeps its position while the effect may
					// cover a different area.
					vis.ScreenSpaceWinRect = (effect == null ? rect : effect.Rect);
					vis.ScreenSpaceWinRect.X += parentWinOffset.X + hookPoint.X;
					vis.ScreenSpaceWinRect.Y += parentWinOffset.Y + hookPoint.Y;
					vis.ScreenSpaceWinOffset.X = rect.X + parentWinOffset.X + hookPoint.X;
					vis.ScreenSpaceWinOffset.Y = rect.Y + parentWinOffset.Y + hookPoint.Y;

					Rectangle newUpdateRect = updateRect;
					// An effect can draw outside the region it was handed, so the region grows to
					// the bounding box of both; e.g. region (0,0,100,100) and effect rect
					// (50,50,100,100) give (0,0,150,150).
					if (effect != null && MathHelperEx.Intersects(ref newUpdateRect, ref vis.ScreenSpaceWinRect)) {
						if (newUpdateRect.Left > vis.ScreenSpaceWinRect.Left) {
							newUpdateRect.Width += (newUpdateRect.Left - vis.ScreenSpaceWinRect.Left);
							newUpdateRect.X = vis.ScreenSpaceWinRect.Left;
						}
						if (newUpdateRect.Top > vis.ScreenSpaceWinRect.Top) {
							newUpdateRect.Height += (newUpdateRect.Top - vis.ScreenSpaceWinRect.Top);
							newUpdateRect.Y = vis.ScreenSpaceWinRect.Top;
						}
						if (newUpdateRect.Right < vis.ScreenSpaceWinRect.Right) {
							newUpdateRect.Width += (vis.ScreenSpaceWinRect.Right - newUpdateRect.Right);
						}
						if (newUpdateRect.Bottom < vis.ScreenSpaceWinRect.Bottom) {
							newUpdateRect.Height += (vis.ScreenSpaceWinRect.Bottom - newUpdateRect.Bottom);
						}
					}

					MathHelperEx.ClipRect(ref newUpdateRect, ref vis.ScreenSpaceWinRect, out vis.ScreenSpaceClipRect);

					if (vis.ScreenSpaceClipRect.Width > 0 && vis.ScreenSpaceClipRect.Height > 0) {
						// Transparent and effect windows do not hide what lies below them, so
						// lower siblings get the whole region.
						if (effect != null || (child.Caps & WindowCaps.IS_TRANSPARENT) != 0) {
							BuildChildPVS(pvsParentIdx, children, childIdx - 1, ref parentWinOffset, ref parentWinRect, ref newUpdateRect);
						} else {
							Rectangle topRect, bottomRect, leftRect, rightRect;
							// An opaque window covers its clip rect, so lower siblings are tested
							// only against the up to four strips of the region around it, skipping
							// empty strips.
							MathHelperEx.SubdivideRect(ref newUpdateRect, ref vis.ScreenSpaceClipRect, out topRect, out bottomRect, out leftRect, out rightRect);

							if (topRect.Width != 0 && topRect.Height != 0) {
								BuildChildPVS(pvsParentIdx, children, childIdx - 1, ref parentWinOffset, ref parentWinRect, ref topRect);
							}
							if (bottomRect.Width != 0 && bottomRect.Height != 0) {
								BuildChildPVS(pvsParentIdx, children, childIdx - 1, ref parentWinOffset, ref parentWinRect, ref bottomRect);
							}
							if (leftRect.Width != 0 && leftRect.Height != 0) {
								BuildChildPVS(pvsParentIdx, children, childIdx - 1, ref parentWinOffset, ref parentWinRect, ref leftRect);
							}
							if (rightRect.Width != 0 && rightRect.Height != 0) {
								BuildChildPVS(pvsParentIdx, children, childIdx - 1, ref parentWinOffset, ref parentWinRect, ref rightRect);
							}
						}

						// A lower sibling can be reached through several strips; the flag stores
						// it once, with the clip rect of the first strip that reached it.
						if (!child.IsPVSFlagged) {
							child.IsPVSFlagged = true;

							if (effect != null) {
								m_effectWinIdxList.Add(m_winPVSCount);
							}

							vis.ParentIdx = pvsParentIdx;
							vis.Window = child;
							if (effect == null) {
								// The scissor rect of a plain window is its rect cut to the
								// parent's clip rect; an effect window uses its effect rect
								// unclipped.
								Rectangle.Intersect(ref m_winPVS[pvsParentIdx].ScreenSpaceClipRect, ref vis.ScreenSpaceWinRect, out vis.ScreenSpaceClipRect2);
							} else {
								vis.ScreenSpaceClipRect2 = effect.Rect;
							}
							m_winPVS[m_winPVSCount] = vis;
							++m_winPVSCount;
						}
					} else {
						// A fully clipped window hides nothing, so the same region passes down.
						BuildChildPVS(pvsParentIdx, children, childIdx - 1, ref parentWinOffset, ref parentWinRect, ref newUpdateRect);
					}
				} else {
					BuildChildPVS(pvsParentIdx, children, childIdx - 1, ref parentWinOffset, ref parentWinRect, ref updateRect);
				}
			}
		}

		private void RecursiveUpdateVisibleWindows(IWindowRecord window)
		{
			if (window.IsRunning) {
				IWindowRecord curWindow = m_currentWin;
				// While a window updates, m_currentWin points at it, so calls it makes on the
				// manager pass the guard; the previous value is restored afterwards. Children are
				// skipped if the window stopped running during its own update, and Count is
				// re-read so children added meanwhile are also updated.
				m_currentWin = window;
				(( IWindow )window).SYS_Update(this);
				m_currentWin = curWindow;

				if (window.IsRunning) {
					for (int i = 0; i < window.Children.Count; ++i) {
						RecursiveUpdateVisibleWindows(window.Children[i]);
					}
				}
			}
		}

		private void UpdateEffects(IWindowRecord window)
		{
			if (window.IsRunning) {
				WindowEffectRecord effect = window.Effect;
				if (effect != null && effect.Status == WindowStatus.Running) {
					// The effect gets the window's current rect, which was already updated this
					// frame.
					effect.Update(((IWindow)window).Rect);
				}

				if (window.IsRunning) {
					for (int i = 0; i < window.Children.Count; ++i) {
						UpdateEffects(window.Children[i]);
					}
				}
			}
		}

		private void DrawVisibleWindows(Visibility[] windowList, int length, List<int> effectWinIdxList)
		{
			Viewport origVP = m_coreServices.Device.Viewport;

			// Effect targets are rendered before anything reaches the back buffer. DrawCount is 0
			// for windows not yet drawn into an effect target, 1 for windows drawn there, and 2
			// for effect windows already drawn nested inside another effect's target.
			m_coreServices.Device.RenderState.ScissorTestEnable = true;

			BuildEffectTextures(windowList, length, effectWinIdxList);

			for (int i = 0; i < length; ++i) {
				if (windowList[i].Window.Effect == null || windowList[i].Window.Effect.Status != WindowStatus.Running) {
					if (windowList[i].DrawCount == 0) {
						Point offset = windowList[i].ScreenSpaceWinOffset;

						SetScissorRect(ref m_screenRect, windowList[i].ScreenSpaceClipRect2);
						((IWindow)windowList[i].Window).SYS_Draw(ref offset);
					}
				} else {
					// An effect window at 1 has only filled its own target, so its effect is still
					// drawn here; at 2 it is already part of an outer effect's image.
					if (windowList[i].DrawCount < 2) {
						Point offset = windowList[i].ScreenSpaceWinOffset;

						SetScissorRect(ref m_screenRect, windowList[i].ScreenSpaceClipRect2);
						windowList[i].Window.Effect.Draw(ref offset);
					}
				}
			}
		}

		private void BuildEffectTextures(Visibility[] windowList, int length, List<int> effectWinIdxList)
		{
            WindowEffectRecord effect;
            IWindowRecord window;
			int nodeIdx;
			// Iterates from the highest index down; children always have higher indices than their
			// parents, so nested effects fill their targets before an enclosing effect draws them.
			for (int i = effectWinIdxList.Count - 1; i >= 0; --i) {
				nodeIdx = effectWinIdxList[i];
				window = windowList[nodeIdx].Window;
				effect = window.Effect;
				effect.Begin();

				Viewport viewport = m_coreServices.Device.Viewport;
				DrawVisibleWindowsToRenderTarget(ref viewport, windowList, nodeIdx);

				effect.End();
			}
		}

		private void DrawVisibleWindowsToRenderTarget(ref Viewport viewport, Visibility[] windowList, int nodeIdx)
		{
			Point winOffset = windowList[nodeIdx].ScreenSpaceWinOffset;
			// Negating the window's screen offset moves the window's top-left corner to the
			// target's origin.
			Point origin = new Point(-winOffset.X, -winOffset.Y);

			Rectangle origClipRect = windowList[nodeIdx].ScreenSpaceClipRect2;
			Rectangle winRect = windowList[nodeIdx].Window.Rect;
			// The scissor rect is widened to the whole window for this pass, so content hidden on
			// screen still reaches the target, and restored afterwards.
			windowList[nodeIdx].ScreenSpaceClipRect2 = new Rectangle(winOffset.X, winOffset.Y, winRect.Width, winRect.Height);

			m_coreServices.Device.Clear(Color.TransparentBlack);

			Rectangle dstRect = new Rectangle(0, 0, winRect.Width, winRect.Height);
			DrawVisibleWindowsToRenderTarget(ref dstRect, ref viewport, windowList, nodeIdx, ref origin);

			windowList[nodeIdx].ScreenSpaceClipRect2 = origClipRect;
		}

		private void DrawVisibleWindowsToRenderTarget(ref Rectangle dstRect, ref Viewport viewport, Visibility[] windowList, int nodeIdx, ref Point offset)
		{
			Rectangle rect;
			Point point;
			// First visit: draws the window and all of its visible descendants into the current
			// target and marks them 1. A nested effect window already at 1 instead draws its
			// finished effect and becomes 2, without re-drawing its children.
			if (windowList[nodeIdx].DrawCount == 0) {
				point = windowList[nodeIdx].ScreenSpaceWinOffset;
				point.X += offset.X;
				point.Y += offset.Y;
				windowList[nodeIdx].DrawCount = 1;

				rect = windowList[nodeIdx].ScreenSpaceClipRect2;
				rect.X += offset.X;
				rect.Y += offset.Y;
				SetScissorRect(ref dstRect, rect);
				((IWindow)windowList[nodeIdx].Window).SYS_Draw(ref point);

				int childrenEndIdx = windowList[nodeIdx].ChildrenIdx + windowList[nodeIdx].ChildrenCount;
				for (int i = windowList[nodeIdx].ChildrenIdx; i < childrenEndIdx; ++i) {
					DrawVisibleWindowsToRenderTarget(ref dstRect, ref viewport, windowList, i, ref offset);
				}
			} else {
				point = windowList[nodeIdx].ScreenSpaceWinOffset;
				point.X += offset.X;
				point.Y += offset.Y;
				windowList[nodeIdx].DrawCount = 2;

				rect = windowList[nodeIdx].ScreenSpaceClipRect2;
				rect.X += offset.X;
				rect.Y += offset.Y;
				SetScissorRect(ref dstRect, rect);
				windowList[nodeIdx].Window.Effect.Draw(ref point);
			}
		}

		private void RecursiveCloseChildren(IWindowRecord parent)
		{
			// Marks descendants before the child itself.
			List<IWindowRecord> children = parent.Children;
			for (int i = 0; i < children.Count; ++i) {
				IWindowRecord child = children[i];

				RecursiveCloseChildren(child);
				Close(child.Handle);
			}
		}

		private bool RecursiveCloseMarked(IWindowRecord parent)
		{
			WindowStatus status;
			IWindowRecord child;

			List<IWindowRecord> children = parent.Children;
			// Runs backwards because disposal removes entries from this list during the loop. It
			// returns false when a failure in this subtree was not stopped by a firewall.
			for (int i = children.Count - 1; i >= 0; --i) {
				child = children[i];

				status = child.Status;
				if (status == WindowStatus.Closed || 
					status == WindowStatus.CrashClosed || 
					status == WindowStatus.Disposed) {
					if (!RecursiveDisposeChild(children, child)) {
						return false;
					}
				} else {
					// When a running child's subtree reports an uncontained failure, that child is
					// disposed too, and a firewall child stops the spread. The method returns at
					// once, so lower siblings are checked on a later pass.
					if (!RecursiveCloseMarked(child)) {
						RecursiveDisposeChild(children, child);
						return child.IsFirewall;
					}
				}
			}
			return true;
		}

		private bool RecursiveDisposeChild(List<IWindowRecord> children, IWindowRecord child)
		{
			// A failure inside a firewalled child is reported as success; the child is still
			// removed from both the list and the dictionary.
			bool hasCrashed = !RecursiveDispose(child);
			if (hasCrashed && child.IsFirewall) {
				hasCrashed = false;
			}

			children.Remove(child);
			m_winDict.Remove(child.Handle);
			return !hasCrashed;
		}

		private bool RecursiveDispose(IWindowRecord parent)
		{
			bool hasCrashed = false;
			if (parent.Status != WindowStatus.Disposed) {
				// CompletionStatus is checked before and after Dispose, so a failure during
				// disposal also counts. The effect is detached first through SetEffect, which
				// relies on m_currentWin being set by the caller.
				if (parent.CompletionStatus != WindowCompletionStatus.OK) {
					hasCrashed = true;
				}

				if (parent.Effect != null) {
					SetEffect(parent.Handle, null);
				}
				parent.Dispose();

				if (parent.CompletionStatus != WindowCompletionStatus.OK) {
					hasCrashed = true;
				}

				parent.Status = WindowStatus.Disposed;
			}

			// Descendants are disposed even when this record was already Disposed, and each one is
			// removed from m_winDict.
			List<IWindowRecord> children = parent.Children;
			for (int i = 0; i < children.Count; ++i) {
				if (!RecursiveDispose(children[i])) {
					hasCrashed = true;
				}
			}
			m_winDict.Remove(parent.Handle);
			return !hasCrashed;
		}

		private void UnhandledRootChildCrashCleanup()
		{
			// Called when a failure reaches the root: every top-level window and its subtree is
			// disposed, failures are ignored, and the root list is emptied.
			List<IWindowRecord> children = m_rootWindow.Children;
			for (int i = 0; i < children.Count; ++i) {
				RecursiveDispose(children[i]);
			}
			m_rootWindow.Children.Clear();
		}

		private void SetScissorRect(ref Rectangle dstSurface, Rectangle rect)
		{
			// Keeps the scissor inside the target surface; e.g. rect (-10,0,50,50) on an 800x600
			// surface becomes (0,0,40,50).
			Rectangle.Intersect(ref dstSurface, ref rect, out rect);
			m_coreServices.Device.ScissorRectangle = rect;
		}

		private bool DEBUG_IsCurrentOrChildOf(IWindow win)
		{
			if (win != null) {
				// The Dictionary indexer throws KeyNotFoundException for a window that is not
				// registered.
				IWindowRecord window = m_winDict[win];
				return DEBUG_IsCurrentOrChildOf(m_currentWin, window);
			} else {
				return false;
			}
		}

		/// <summary>
		/// Depth-first search for win in the subtree under node.
		/// </summary>
		private bool DEBUG_IsCurrentOrChildOf(IWindowRecord node, IWindowRecord win)
		{
			if (node != null) {
				if (node == win) {
					return true;
				}

				if (node.HasChildren) {
					for (int i = 0; i < node.Children.Count; ++i) {
						if (DEBUG_IsCurrentOrChildOf(node.Children[i], win)) {
							return true;
						}
					}
				}
			}

			return false;
		}

		private void DEBUG_DumpWindowTree()
		{
			StringBuilder builder = m_debugInfo.WindowTree;
			DEBUG_DumpWindowTree(builder, null, m_rootWindow);
		}

		private void DEBUG_DumpWindowTree(StringBuilder builder, IWindowRecord parent, IWindowRecord win)
		{
			if (win != null) {
				// Writes one "parent->child" line per record, with the name for a null parent on
				// the root's line.
				string str = string.Format("  {0}->{1}", m_debugNameMgr.GetName(parent), m_debugNameMgr.GetName(win));
				builder.AppendLine(str);

				for (int i = 0; i < win.Children.Count; ++i) {
					DEBUG_DumpWindowTree(builder, win, win.Children[i]);
				}
			}
		}

		private void DEBUG_DumpPVSTree()
		{
			StringBuilder builder = m_debugInfo.PVSTree;
			DEBUG_DumpPVSTree(builder, null, m_winPVS, 0, m_winPVSCount);
		}

		/// <summary>
		/// Follows the ChildrenIdx and ChildrenCount ranges, so lines appear in tree order rather
		/// than array order.
		/// </summary>
		private void DEBUG_DumpPVSTree(StringBuilder builder, IWindowRecord parent, Visibility[] windowList, int idx, int length)
		{
			int endIdx = idx + length;
			Visibility vis;
			for (int i = idx; i < endIdx; ++i) {
				vis = windowList[i];
				string str = string.Format("  {0}->{1}", m_debugNameMgr.GetName(parent), m_debugNameMgr.GetName(vis.Window));
				builder.AppendLine(str);

				DEBUG_DumpPVSTree(builder, vis.Window, windowList, vis.ChildrenIdx, vis.ChildrenCount);
			}
		}

		private bool DEBUG_IsValidScissorRect(Rectangle rect, ref Rectangle screenRect)
		{
			// True only when the rect lies fully inside a screen whose origin is (0,0).
			return rect.Left >= 0 &&
				rect.Top >= 0 &&
				rect.Width >= 0 &&
				rect.Height >= 0 &&
				rect.Right <= screenRect.Width &&
				rect.Bottom <= screenRect.Height;
		}

		/// <summary>
		/// One entry of m_winPVS. ScreenSpaceClipRect is the occlusion area handed down to
		/// children, ScreenSpaceClipRect2 is the scissor used when drawing, and DrawCount follows
		/// the 0/1/2 scheme used in DrawVisibleWindows.
		/// </summary>
		private struct Visibility {
			public IWindowRecord Window;
			public Point ScreenSpaceWinOffset;
			public Rectangle ScreenSpaceWinRect;
			public Rectangle ScreenSpaceClipRect;
			public Rectangle ScreenSpaceClipRect2;
			public int ParentIdx;
			public int ChildrenIdx;
			public int ChildrenCount;
			public int DrawCount;
		}

		private const int DEFAULT_WINDOW_CAPACITY = 512;
		private const int DEFAULT_EFFECT_CAPACITY = 32;
		private const int MAX_VISIBILITY_CHECK_CLIP_RECTS = 33;
		private Dictionary<IWindow, IWindowRecord> m_winDict = new Dictionary<IWindow, IWindowRecord>(DEFAULT_WINDOW_CAPACITY);
        private Dictionary<IWindowEffect, WindowEffectRecord> m_effectDict = new Dictionary<IWindowEffect, WindowEffectRecord>(DEFAULT_EFFECT_CAPACITY);
        private List<int> m_effectWinIdxList = new List<int>(DEFAULT_EFFECT_CAPACITY);
        /// <summary>
        /// Holds at most DEFAULT_WINDOW_CAPACITY visible entries per frame; nothing here grows the
        /// array.
        /// </summary>
        private WindowMgr.Visibility[] m_winPVS = new WindowMgr.Visibility[DEFAULT_WINDOW_CAPACITY];
        private WindowMgr.Visibility[] m_winVisible = new WindowMgr.Visibility[DEFAULT_WINDOW_CAPACITY];
		private ICoreServices m_coreServices;
		private bool m_bIntegrityGuardEnabled;
		private bool m_bIsDiposed;
		private bool m_bDumpDebugInfo;
		private DebugWindowMgrInfo m_debugInfo;
		private DebugWindowMgrRecNameMgr m_debugNameMgr;
		private Rectangle m_screenRect;
		/// <summary>
		/// Null outside guarded scopes; a non-null value is the only check the public methods make
		/// before acting.
		/// </summary>
		private IWindowRecord m_currentWin;
		private IWindowRecord m_rootWindow;
		private WindowMgrRootWindow m_rootPureWindow;
		private int m_winPVSCount;
	}
}
