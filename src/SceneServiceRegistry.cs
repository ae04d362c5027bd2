using System;
using System.Collections.Generic;

/// <summary>
/// The scene's service registry: one service per type.
/// </summary>
internal sealed class SceneServiceRegistry : SharpDX.IServiceRegistry
{
    private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

    public object GetService(Type serviceType)
    {
        object service;
        return services.TryGetValue(serviceType, out service) ? service : null;
    }

    public T GetService<T>()
    {
        object service;
        if (!services.TryGetValue(typeof(T), out service))
        {
            throw new InvalidOperationException(string.Format("No service of type {0} is registered.", typeof(T).FullName));
        }
        return (T)service;
    }

    public void AddService<T>(T service)
    {
        services.Add(typeof(T), service);
    }
}
