using System.Collections.Generic;

namespace Libs.Core.WindowManager
{
	/// <summary>
	/// Names the window records in the WindowMgr's debug dumps: the window's class and a number,
	/// the same name for the same record in every dump.
	/// </summary>
	internal class DebugWindowMgrRecNameMgr
	{
		public string GetName(IWindowRecord rec)
		{
			// A null record gets "null" and is not stored.
			if (rec == null) {
				return "null";
			}

			string name;
			if (!m_names.TryGetValue(rec, out name)) {
				// The number is the count of records named so far: the first is #0, and numbers
				// never repeat.
				name = string.Format("{0}#{1}", rec.Handle.GetType().Name, m_names.Count);
				m_names[rec] = name;
			}
			return name;
		}

		private Dictionary<IWindowRecord, string> m_names = new Dictionary<IWindowRecord, string>();
	}
}
