/*
 * Creates background services of type T for one ServiceId and carries an optional config object
 * alongside them. Alloc builds a new T through its parameterless constructor on every call and
 * does not hand the config to that instance.
 */
using System;

namespace Libs.Services.Framework
{
    public class GenericBackgroundServiceFactory<T> : IBackgroundServiceFactory where T : IBackgroundService, new()
    {
        private ServiceId m_serviceId;
        private Object m_config;

        public GenericBackgroundServiceFactory(ServiceId serviceId)
        {
            m_serviceId = serviceId;
            m_config = null;
        }

        public GenericBackgroundServiceFactory(ServiceId serviceId, Object config)
        {
            m_serviceId = serviceId;
            m_config = config;
        }

        public ServiceId ServiceId
        {
            get { return m_serviceId; }
        }

        public Object Config
        {
            get { return m_config; }
        }

        public IBackgroundService Alloc()
        {
            T tmpService = new T();
            return tmpService;
        }

    }
}
