// Stand-in for Toolbox.Portable's service container (the package is not served here).
using System;
using System.Collections.Generic;

namespace Toolbox.Portable.Infrastructure
{
    public static class ServiceContainer
    {
        private static readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private static readonly Dictionary<Type, object>       _instances = new Dictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            lock (_factories)
            {
                _factories.Remove(typeof(T));
                _instances[typeof(T)] = instance;
            }
        }

        public static void Register<T>(Func<T> factory)
        {
            lock (_factories)
            {
                _instances.Remove(typeof(T));
                _factories[typeof(T)] = () => factory();
            }
        }

        public static T Resolve<T>(bool throwIfNotFound = true)
        {
            lock (_factories)
            {
                if (!_instances.TryGetValue(typeof(T), out var instance) && _factories.TryGetValue(typeof(T), out var factory))
                {
                    _instances[typeof(T)] = instance = factory();
                }
                if (instance == null && throwIfNotFound)
                    throw new InvalidOperationException($"No service registered for {typeof(T).Name}");
                return (T)instance;
            }
        }
    }
}
