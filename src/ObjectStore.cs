using System;
using System.Collections.Generic;
 
public class ObjectStore
{
    private readonly IDictionary<Guid, object> awaitableResources = new Dictionary<Guid, object>();
 
    public T Get<T>(Guid key)
    {
        if (this.awaitableResources.TryGetValue(key, out var resource))
        {
            return (T)resource;
        }
 
        return default(T);
    }
 
    public void Set<T>(Guid key, T resource)
    {
        this.awaitableResources[key] = resource;
    }
}
