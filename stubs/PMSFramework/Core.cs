// Stand-in for the vendor client framework core (PMSFramework.Core): bundles, bundle context and
// activators. The context holds a real service registry: services are registered under their
// contract type (and under a token given in the properties) and callers look them up again.
using System;
using System.Collections.Generic;
using PMSFramework.Service;

namespace PMSFramework.Core
{
    public interface IBundleActivator
    {
        void Start(IBundleContext context);
        void Stop(IBundleContext context);
    }

    public interface IBundle
    {
        IBundleContext GetBundleContext();
    }

    public interface IFramework : IBundle
    {
    }

    public interface IBundleContext
    {
        IServiceRegistration RegisterService<T>(T service, IDictionary<string, object> properties);
        IServiceReference GetServiceReference<T>();
        IServiceReference GetServiceReference(string serviceName);
        T GetService<T>(IServiceReference reference);
    }

    /// <summary>The registry shared by every bundle of one framework.</summary>
    public class BundleContext : IBundleContext
    {
        /// <summary>Property key under which a service may also be registered by token.</summary>
        public const string ServiceTokenKey = "ServiceToken";

        private readonly object _sync = new object();
        private readonly List<ServiceRegistration> _services = new List<ServiceRegistration>();

        public IServiceRegistration RegisterService<T>(T service, IDictionary<string, object> properties)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            object token = null;
            properties?.TryGetValue(ServiceTokenKey, out token);
            var registration = new ServiceRegistration(this, typeof(T), token as string, service, properties);
            lock (_sync) _services.Add(registration);
            return registration;
        }

        internal void Unregister(ServiceRegistration registration)
        {
            lock (_sync) _services.Remove(registration);
        }

        public IServiceReference GetServiceReference<T>()
        {
            lock (_sync)
            {
                // the newest registration under the contract wins
                for (int i = _services.Count - 1; i >= 0; i--)
                    if (_services[i].ServiceType == typeof(T)) return _services[i];
                for (int i = _services.Count - 1; i >= 0; i--)
                    if (typeof(T).IsInstanceOfType(_services[i].Service)) return _services[i];
            }
            return null;
        }

        public IServiceReference GetServiceReference(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName)) return null;
            lock (_sync)
            {
                for (int i = _services.Count - 1; i >= 0; i--)
                {
                    var r = _services[i];
                    if (string.Equals(r.Token, serviceName, StringComparison.Ordinal)
                        || r.ServiceType.FullName == serviceName || r.ServiceType.Name == serviceName)
                        return r;
                }
            }
            return null;
        }

        public T GetService<T>(IServiceReference reference)
        {
            var registration = reference as ServiceRegistration;
            if (registration == null || !registration.IsRegistered) return default(T);
            return registration.Service is T ? (T)registration.Service : default(T);
        }
    }

    internal class ServiceRegistration : IServiceRegistration, IServiceReference
    {
        private readonly BundleContext _owner;

        public ServiceRegistration(BundleContext owner, Type serviceType, string token, object service, IDictionary<string, object> properties)
        {
            _owner = owner;
            ServiceType = serviceType;
            Token = token;
            Service = service;
            Properties = properties ?? new Dictionary<string, object>();
            IsRegistered = true;
        }

        public Type ServiceType { get; }
        public string Token { get; }
        public object Service { get; }
        public IDictionary<string, object> Properties { get; }
        public bool IsRegistered { get; private set; }

        public IServiceReference GetReference() => this;

        public void Unregister()
        {
            if (!IsRegistered) return;
            IsRegistered = false;
            _owner.Unregister(this);
        }
    }
}

namespace PMSFramework.Core.Root
{
    public class FrameworkFactory
    {
        public IFramework CreateFramework()
        {
            return new Framework();
        }
    }

    /// <summary>The system bundle: owns the one context that every bundle activator is started with.</summary>
    public class Framework : IFramework
    {
        private readonly BundleContext _context = new BundleContext();

        public IBundleContext GetBundleContext() => _context;
    }
}

namespace PMSFramework.Service
{
    public interface IServiceReference
    {
    }

    public interface IServiceRegistration
    {
        void Unregister();
    }
}
