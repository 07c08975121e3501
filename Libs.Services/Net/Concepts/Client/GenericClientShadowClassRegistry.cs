/*
 * Maps numeric class ids to shadow objects, combining a fixed core set of classes with classes
 * supplied by a project subclass. Each lookup (instance creation, array creation and proxy
 * retrieval) first asks the matching Ex hook and falls back to the core switch only when the hook
 * returns null, so a project can take over any id. GetClasses lists the core entries first and the
 * project entries after them. Ids handled neither by the hook nor by the core switch raise an
 * exception.
 */
using System;
using System.Collections.Generic;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Concepts.Client.Proxy;
using Libs.Services.Net.Concepts.Server;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Util;
using AwardInfoMgrProxy = Libs.Services.Net.Concepts.Client.Proxy.AwardInfoMgrProxy;

namespace Libs.Services.Net.Concepts.Client
{
    /*
     * This class is virtual. It combines both the shared class implementations, and the client/server proper class implementations.
     * The GameProject must have an own override.
     */
    public abstract class GenericClientShadowClassRegistry : IShadowClassFactory, IShadowRegistry, IShadowProxyRegistry
    {
        /// <summary>
        /// Static, so every registry instance and every GetProxyClassObject call for AwardInfoMgr
        /// returns this same object.
        /// </summary>
        private static AwardInfoMgrProxy m_awardInfoMgrProxy = new AwardInfoMgrProxy();
        #region abstract and virtual interface
        // Each project must implement all abstract methods.
        protected abstract ShadowRegistryEntry[] GetClassesEx();

        /// <summary>
        /// A null result from any of these hooks means the id is not handled there, and the base
        /// class then tries its core ids.
        /// </summary>
        protected abstract IShadowable NewInstanceEx(IShadowProxy proxy, int classId);
        protected abstract IShadowable NewArrayInstanceEx(IShadowProxy proxy, int contentClassId);
        protected abstract IShadowProxyServerObject GetProxyClassObjectEx(int classId);

        public abstract int ModelVersion { get; }
        // We cannot just assume 1+ because clashes may occur in case the array value is taken already.
        public abstract int ConnClassId { get; }
        #endregion

        #region IShadowClassFactory  & IShadowClassRegistry
        /// <summary>
        /// Builds a new list on each call, holding the six core entries in fixed order followed by
        /// whatever GetClassesEx returns; the core entries are built with dummy markers or null
        /// proxies rather than a real proxy.
        /// </summary>
        public List<ShadowRegistryEntry> GetClasses()
        {
            // The concept core must have all classes at Id numbers < 100
            ShadowRegistryEntry[] coreObjects =
            {
                new ShadowRegistryEntry( new DynamicIntArrayEx(ShadowConstructorOnly.DUMMY), (int)GenericSharedClassId.DynamicIntArray),
                new ShadowRegistryEntry( new DynamicIntArrayEx2(ShadowConstructorOnly.DUMMY), (int)GenericSharedClassId.DynamicIntArray2),
                new ShadowRegistryEntry( new AwardInfoMgrShadow(null), (int)GenericSharedClassId.AwardInfoMgr),
                new ShadowRegistryEntry( new AwardInfoShadow(), (int)GenericSharedClassId.AwardInfo),
                new ShadowRegistryEntry( new ConnectionRecordShadow(null), (int)GenericSharedClassId.ConnectionRecord),
                new ShadowRegistryEntry( new SyncLeaderboardShadow(null), (int)GenericSharedClassId.SyncLeaderboard),
            };

            // The project class registry must have all final classes at Id number >= 100
            ShadowRegistryEntry[] allObjects = GetClassesEx();

            List<ShadowRegistryEntry> ret = new List<ShadowRegistryEntry>();
            for (int i = 0; i < coreObjects.Length; ++i)
            {
                ret.Add(coreObjects[i]);
            }
            // GetClassesEx must return an array, even an empty one, because its Length is read
            // here.
            for (int i = 0; i < allObjects.Length; ++i)
            {
                ret.Add(allObjects[i]);
            }

            return ret;
        }

        /// <summary>
        /// Example: a project id handled by NewInstanceEx returns straight away, while
        /// GenericSharedClassId.AwardInfoMgr falls through to the switch and yields a new
        /// AwardInfoMgrShadow bound to the given proxy.
        /// </summary>
        public IShadowable NewInstance(IShadowProxy proxy, int classId)
        {
            // Try to alloc object..
            IShadowable retVal = NewInstanceEx(proxy, classId);
            if (retVal != null)
            {
                return retVal;
            }

            switch ((GenericSharedClassId)classId)
            {
                // The Null id is a valid request that yields null, unlike an unknown id, which
                // throws.
                case GenericSharedClassId.Null:
                    return null;
                // Here the core classes are created with their normal constructors and, where they
                // take one, the caller's proxy, unlike the prototype entries in GetClasses.
                case GenericSharedClassId.DynamicIntArray:
                    return new DynamicIntArrayEx();
                case GenericSharedClassId.DynamicIntArray2:
                    return new DynamicIntArrayEx2();
                case GenericSharedClassId.AwardInfoMgr:
                    return new AwardInfoMgrShadow(proxy);
                case GenericSharedClassId.AwardInfo:
                    return new AwardInfoShadow();
                case GenericSharedClassId.ConnectionRecord:
                    return new ConnectionRecordShadow(proxy);
                case GenericSharedClassId.SyncLeaderboard:
                    return new SyncLeaderboardShadow(proxy);
                default:
                    throw new System.Exception("Unknown object");
            }
        }

        /// <summary>
        /// contentClassId names the element type of the array, not the array class itself.
        /// </summary>
        public IShadowable NewArrayInstance(IShadowProxy proxy, int contentClassId)
        {
            // Try to alloc object..
            IShadowable retVal = NewArrayInstanceEx(proxy, contentClassId);
            if (retVal != null)
            {
                return retVal;
            }

            GenericSharedClassId tmpPrimClassId = (GenericSharedClassId)contentClassId;
            // Only AwardInfo, ConnectionRecord and IGenericPlayer elements have core array types;
            // any other element id must be handled by NewArrayInstanceEx or it throws.
            switch (tmpPrimClassId)
            {
                // Client classes
                case GenericSharedClassId.AwardInfo:
                    return new DynamicArrayEx<IAwardInfo>(4, ShadowConstructorOnly.DUMMY);
                case GenericSharedClassId.ConnectionRecord:
                    return new DynamicArrayEx<IConnectionRecord>(5, ShadowConstructorOnly.DUMMY);
                case GenericSharedClassId.IGenericPlayer:
                    return new DynamicArrayEx<IGenericPlayer>(128, ShadowConstructorOnly.DUMMY);
                default:
                    throw new System.Exception("Unknown object");
            }
        }

        // The proxy object needed for auth
        public IShadowProxyServerObject GetProxyClassObject(int classId)
        {
            // Try to alloc object..
            IShadowProxyServerObject retVal = GetProxyClassObjectEx(classId);
            if (retVal != null)
            {
                return retVal;
            }

            // AwardInfoMgr is the only core id with a proxy; every other id must come from
            // GetProxyClassObjectEx.
            switch ((GenericSharedClassId)classId)
            {
                case GenericSharedClassId.AwardInfoMgr:
                    return m_awardInfoMgrProxy;
                default:
                    throw new System.Exception("Unknown object");
            }
        }

        #endregion

    }
}
