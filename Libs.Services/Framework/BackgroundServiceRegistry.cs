/*
 * Collects background service factories in insertion order and exposes them by index and count
 * through the registry interface.
 */
using System.Collections.Generic;

namespace Libs.Services.Framework
{
    public class BackgroundServiceRegistry : IBackgroundServiceRegistry
    {
        private List<IBackgroundServiceFactory> m_list = new List<IBackgroundServiceFactory>();

        public void Add(IBackgroundServiceFactory factory)
        {
            m_list.Add(factory);
        }

        #region IBackgroundServiceRegistry Members

        public int Count
        {
            get { return m_list.Count; }
        }

        public IBackgroundServiceFactory this[int index]
        {
            // The index must lie in 0..Count-1; the list throws otherwise.
            get { return m_list[index]; }
        }

        #endregion
    }
}
