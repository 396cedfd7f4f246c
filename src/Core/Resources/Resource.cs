/*
 * Base for disposable objects; the finalizer and Dispose both feed a one-time overridable hook,
 * told whether to free managed state and, via AbleToDispose, unmanaged state.
 */
using System;

namespace MELDEREL.Core.Resources
{
    public abstract class Resource : IDisposable
    {
        public bool Disposed { get; private set; }

        ~Resource()
        {
            Dispose(false);
        }


        //IDisposable

        public void Dispose()
        {
            Dispose(true);            
        }

        public void Dispose(bool disposeManaged)
        {
            // Only the first call runs the hook; later calls just suppress finalization again.
            if (!Disposed)
            {
                Dispose(disposeManaged, AbleToDispose());
                Disposed = true;
            }

            GC.SuppressFinalize(this);
        }

        protected virtual bool AbleToDispose()
        {
            return true;
        }

        protected virtual void Dispose(bool disposeManaged, bool disposeUnmanaged) { }
    }
}
