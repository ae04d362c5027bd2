// Stand-in for SharpDX.Component (shipped with SharpDX.Toolkit, which is not served by any
// registry; SharpDX 4.0.1 no longer has it). Part of a plain stand-in renderer: no GPU, it
// records state and counts draws. Built on SharpDX 4.0.1's DisposeBase and DisposeCollector.
using System;

namespace SharpDX
{
    /// <summary>
    /// A disposable part that owns what it hands to <see cref="ToDispose{T}"/>: those objects are
    /// disposed with it, newest first.
    /// </summary>
    public abstract class Component : DisposeBase
    {
        private DisposeCollector disposeCollector;

        /// <summary>
        /// Ties <paramref name="toDisposeArg"/> to this component's disposal and returns it; null
        /// is returned as is.
        /// </summary>
        protected internal T ToDispose<T>(T toDisposeArg)
        {
            if (ReferenceEquals(toDisposeArg, null))
            {
                return toDisposeArg;
            }
            if (disposeCollector == null)
            {
                disposeCollector = new DisposeCollector();
            }
            return disposeCollector.Collect(toDisposeArg);
        }

        /// <summary>
        /// Disposes <paramref name="objectToDispose"/> now, takes it off the dispose list and sets
        /// the reference to null; a null reference is left alone.
        /// </summary>
        protected internal void RemoveAndDispose<T>(ref T objectToDispose)
        {
            if (ReferenceEquals(objectToDispose, null))
            {
                return;
            }
            if (disposeCollector != null)
            {
                disposeCollector.Remove(objectToDispose);
            }
            ((IDisposable)objectToDispose).Dispose();
            objectToDispose = default(T);
        }

        protected override void Dispose(bool disposeManagedResources)
        {
            if (disposeManagedResources && disposeCollector != null)
            {
                disposeCollector.Dispose();
                disposeCollector = null;
            }
        }
    }
}
