/*
 * Process-wide registry that maps a contract type to a lazily supplied service, reached through
 * the Instance singleton. Each registration stores a Lazy<object>. A service registered by type is
 * created by its parameterless constructor on the first Get, and that same instance is returned
 * afterwards.
 */
using System;
using System.Collections.Generic;

namespace GarlaVia
{
    public sealed class ServiceLocator
    {
        private readonly static Lazy<ServiceLocator> instance = new Lazy<ServiceLocator>(() => new ServiceLocator());
        public static ServiceLocator Instance => instance.Value;
        private readonly Dictionary<Type, Lazy<object>> registeredServices = new Dictionary<Type, Lazy<object>>();
        public void Register<TContract, TService>() where TService : class, TContract, new() 
        {
            Type contractType = typeof(TContract); 
            Type serviceType = typeof(TService); 

            // A contract can be registered only once; a second call for the same TContract throws.
            if (registeredServices.ContainsKey(contractType)) 
            { 
                throw new InvalidOperationException($"Service type already registered: {contractType}"); 
            } 

            registeredServices[contractType] = new Lazy<object>(() => Activator.CreateInstance(serviceType)); 
        }

        public void Register<TContract, TService>(TService service) where TService : class, TContract
        {
            Type contractType = typeof(TContract);

            if (registeredServices.ContainsKey(contractType))
            {
                throw new InvalidOperationException($"Service type already registered: {contractType}");
            }

            registeredServices[contractType] = new Lazy<object>(() => service);
        }

        public TService Get<TService>() where TService : class
        {
            // Lookup is by exact contract type, so Get must name TContract rather than the
            // implementation. An unregistered type returns null instead of throwing.
            if (registeredServices.TryGetValue(typeof(TService), out var service))
            {
                return (TService)service.Value;
            }

            return null;
        }
    }
}
