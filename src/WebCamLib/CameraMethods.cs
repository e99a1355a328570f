/*
 * Keeps the camera list and active camera state, and forwards captured frames to subscribers of
 * OnImageCapture. The constructor loads the camera list at once through RefreshCameraList. Cleanup
 * stops the camera, clears the camera info and frees the callback GCHandle. Dispose reaches
 * Cleanup through DisposeCore, while the finalizer path goes through FinalizeCore and runs Cleanup
 * only when Dispose has not.
 */
namespace WebCamLib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

public partial class CameraMethods : IDisposable
{
  private CaptureCallbackDelegate imageCaptureHandlers;
  private int count;
  private GCHandle ppCaptureCallback;
  private bool disposed;
  private int activeCameraIndex;

  public CameraMethods()
    :
    base()
  {
    this.disposed = false;
    this.RefreshCameraList();
  }

  public delegate void CaptureCallbackDelegate(int dwSize, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 0)] byte[] abData);

  public event CaptureCallbackDelegate OnImageCapture {
    // Synchronized locks on the instance, so concurrent subscribe and unsubscribe calls cannot
    // lose each other's updates.
    [MethodImpl(MethodImplOptions.Synchronized)]
    add {
      this.imageCaptureHandlers = (CaptureCallbackDelegate)Delegate.Combine(this.imageCaptureHandlers, value);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    remove {
      this.imageCaptureHandlers = (CaptureCallbackDelegate)Delegate.Remove(this.imageCaptureHandlers, value);
    }
  }

  [SpecialName]
  protected void raise_OnImageCapture(int dwSize, byte[] abData)
  {
    // Reading the delegate into a local first means a concurrent remove between the null check and
    // the call cannot leave a null delegate to invoke.
    CaptureCallbackDelegate t = this.imageCaptureHandlers;
    if (t != null) {
      t(dwSize, abData);
    }
  }

  public void Cleanup()
  {
    this.StopCamera();
    this.CleanupCameraInfo();
    // The IsAllocated check lets Cleanup run again, from Dispose or the finalizer path, without
    // freeing the handle twice.
    if (ppCaptureCallback.IsAllocated) {
      ppCaptureCallback.Free();
    }
  }

  public int Count {
    get {
      int t = count;
      return t;
    }
    set {
      count = value;
    }
  }

  public int ActiveCameraIndex {
    get {
      int t = activeCameraIndex;
      return t;
    }
  }
  private void DisposeCore()
  {
    this.Cleanup();
    this.disposed = true;
  }
  private void FinalizeCore()
  {
    if (this.disposed == false) {
      this.Cleanup();
    }
  }
  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
  {
    if (disposing) {
      DisposeCore();
    }
    else {
      FinalizeCore();
    }
  }
  public void Dispose()
  {
    Dispose(true);
    // After an explicit dispose the finalizer is not needed; even if it ran, disposed is already
    // set and FinalizeCore would skip Cleanup.
    GC.SuppressFinalize(this);
  }
}
