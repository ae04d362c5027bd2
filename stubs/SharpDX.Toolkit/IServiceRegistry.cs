// Stand-in for SharpDX.IServiceRegistry (shipped with SharpDX.Toolkit, which is not served by any
// registry; SharpDX 4.0.1 no longer has it). Part of a plain stand-in renderer: no GPU, it records
// state and counts draws.
using System;

namespace SharpDX
{
    /// <summary>
    /// Services by type. <see cref="GetService{T}"/> throws when no service of that type is
    /// registered, while <see cref="IServiceProvider.GetService(Type)"/> returns null;
    /// <see cref="AddService{T}"/> throws when the type is already registered.
    /// </summary>
    public interface IServiceRegistry : IServiceProvider
    {
        T GetService<T>();

        void AddService<T>(T service);
    }
}
