/*
 * Typed wrappers over IServiceProvider.GetService: one casts the result, and the other throws
 * InvalidOperationException when the result is null.
 */
using System;

internal static class ServiceProviderExtensions
{
    public static T ResolveService<T>(this IServiceProvider serviceProvider)
    {
        T service = (T)serviceProvider.GetService(typeof(T));
        return service;
    }

    public static T ResolveRequiredService<T>(this IServiceProvider serviceProvider)
    {
        T service = serviceProvider.ResolveService<T>();
        if (service == null)
        {
            // The message is a format string from StringTable, filled with the requested type's
            // full name.
            throw new InvalidOperationException(string.Format(StringTable.Resolve(1922793449), typeof(T).FullName));
        }
        return service;
    }
}
