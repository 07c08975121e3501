/*
 * Supplies the server's shadow class table and proxy objects, combining a fixed set of shared
 * classes with classes provided by a derived class. GetClasses returns the six shared entries
 * followed by those from GetClassesEx, each entry pairing a dummy-constructed instance with its
 * class id. GetProxyClassObject asks the derived class first and falls back to the two shared
 * proxies the registry owns.
 */
using System.Collections.Generic;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Shadow;

namespace Libs.Services.Net.Concepts.Server
{
    public abstract class GenericServerShadowClassRegistry : IShadowRegistry, IShadowProxyRegistry
    {
        // Proxy Classes
        private AwardInfoMgrProxy m_awardInfoMgrProxy = new AwardInfoMgrProxy();
        /// <summary>
        /// Both proxies are created with the registry, and the same instances are returned on every
        /// lookup.
        /// </summary>
        private ConnectionRecordExProxy m_connectionRecordProxy = new ConnectionRecordExProxy();

        /// <summary>
        /// Class entries specific to the application, appended after the shared ones.
        /// </summary>
        protected abstract ShadowRegistryEntry[] GetClassesEx();
        /// <summary>
        /// Returning null for an id lets the shared proxies below answer it.
        /// </summary>
        protected abstract IShadowProxyServerObject GetProxyClassObjectEx(int classId);

        public abstract int ModelVersion { get; }

        /// <summary>
        /// Builds a new list on each call, sized exactly for the shared plus the application
        /// entries.
        /// </summary>
        public List<ShadowRegistryEntry> GetClasses()
        {
            //
            // Shared Classes
            //
            ShadowRegistryEntry[] shared = new ShadowRegistryEntry[]
            {
                new ShadowRegistryEntry(
                     new Concepts.Shared.DynamicIntArrayEx(ShadowConstructorOnly.DUMMY),
                     (int)GenericSharedClassId.DynamicIntArray),
                new ShadowRegistryEntry(
                     new Concepts.Shared.DynamicIntArrayEx2(ShadowConstructorOnly.DUMMY),
                     (int)GenericSharedClassId.DynamicIntArray2),
                new ShadowRegistryEntry(
                    new AwardInfoMgr(ShadowConstructorOnly.DUMMY),
                    (int)GenericSharedClassId.AwardInfoMgr),
                new ShadowRegistryEntry(
                    new AwardInfo(ShadowConstructorOnly.DUMMY),
                    (int)GenericSharedClassId.AwardInfo),
                new ShadowRegistryEntry(
                    new ConnectionRecordEx(ShadowConstructorOnly.DUMMY),
                    (int)GenericSharedClassId.ConnectionRecord),
                new ShadowRegistryEntry(
                    new SyncLeaderboardEx(ShadowConstructorOnly.DUMMY),
                    (int)GenericSharedClassId.SyncLeaderboard) 
            };

            //
            // App Classes
            //
            ShadowRegistryEntry[] app = GetClassesEx();

            //
            // Join them
            //
            List<ShadowRegistryEntry> list = new List<ShadowRegistryEntry>(shared.Length + app.Length);
            AddArray(list, shared);
            AddArray(list, app);
            return list;
        }

        public IShadowProxyServerObject GetProxyClassObject(int classId)
        {
             //
            // App Classes
            //
            IShadowProxyServerObject proxy = GetProxyClassObjectEx(classId);
            // A non-null application proxy takes precedence, even for a shared class id.
            if (proxy != null) return proxy;

            // Shared classes
            GenericSharedClassId id = (GenericSharedClassId)classId;
            switch (id)
            {
                case GenericSharedClassId.AwardInfoMgr: return m_awardInfoMgrProxy;
                case GenericSharedClassId.ConnectionRecord: return m_connectionRecordProxy;
            }

            // Other shared ids, such as DynamicIntArray or AwardInfo, have no proxy.
            return null;
        }

        //
        // Helper
        //
        private static void AddArray(List<ShadowRegistryEntry> list, ShadowRegistryEntry[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(array[i]);
            }
        }
    }
}
