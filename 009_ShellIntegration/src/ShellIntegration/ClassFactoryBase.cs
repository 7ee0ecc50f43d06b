/*
 * Base for COM class factories: CreateInstance yields a null pointer unless a subclass overrides
 * it, and LockServer raises or lowers the host's lock count, then lets the host exit if it is now
 * idle.
 */
using System;
using System.Runtime.InteropServices;
using Renlenia.COMLocalServer;

namespace ShellIntegration
{
  internal abstract class ClassFactoryBase : IClassFactory
  {
    protected ClassFactoryBase()
    {
    }

    public virtual void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
    {
      ppvObject = IntPtr.Zero;
    }

    public void LockServer(bool bLock)
    {
      if (bLock)
      {
        ComServerHost.IncrementLockCount();
      }
      else
      {
        ComServerHost.DecrementLockCount();
      }

      ComServerHost.ExitIfIdle();
    }
  }
}
