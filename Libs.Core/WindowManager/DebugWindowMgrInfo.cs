using System.Text;

namespace Libs.Core.WindowManager
{
	/// <summary>
	/// What WindowMgr.Draw dumps while SYS_DumpDebugInfo is set: the window tree and the tree of visible windows.
	/// </summary>
	public class DebugWindowMgrInfo
	{
		/// <summary>
		/// Both builders are created once, and every get returns the same instance.
		/// </summary>
		public StringBuilder WindowTree {
			get
			{
				return m_windowTree;
			}
		}

		public StringBuilder PVSTree {
			get
			{
				return m_pvsTree;
			}
		}

		private StringBuilder m_windowTree = new StringBuilder();
		private StringBuilder m_pvsTree = new StringBuilder();
	}
}
