/*
 * Builds a COM-style callback object by hand. One static five-slot table of function pointers is
 * shared by every object, and InitSampleGrabberCB writes that table, a zero reference count and
 * the caller's frame callback into the object's three pointer-sized fields. The capture graph
 * calls BufferCB through slot 4, which forwards each frame to the stored callback.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
  /// <summary>
  /// The callback object's vtable: QueryInterface, AddRef, Release, SampleCB, BufferCB.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void** sampleGrabberCBVtable = CreateSampleGrabberCBVtable();

  internal static unsafe void** CreateSampleGrabberCBVtable() {
    // The slot order must match the interface layout: callers index slot 0 for QueryInterface, 2
    // for Release and 4 for BufferCB.
    void** t = (void**)Marshal.AllocHGlobal(5 * IntPtr.Size);
    t[0] = (delegate*<WebCamLib.SampleGrabberCB*, _GUID*, void**, int>)&QueryInterface;
    t[1] = (delegate*<WebCamLib.SampleGrabberCB*, uint>)&AddRef;
    t[2] = (delegate*<WebCamLib.SampleGrabberCB*, uint>)&Release;
    t[3] = (delegate*<WebCamLib.SampleGrabberCB*, double, IMediaSample*, int>)&SampleCB;
    t[4] = (delegate*<WebCamLib.SampleGrabberCB*, double, byte*, int, int>)&BufferCB;
    return t;
  }
  /// <summary>
  /// Sets the vtable, a reference count of 0 and the capture callback, which BufferCB calls.
  /// </summary>
  internal static unsafe WebCamLib.SampleGrabberCB* InitSampleGrabberCB(WebCamLib.SampleGrabberCB* t, IntPtr callback) {
    InitSampleGrabberCallback((ISampleGrabberCB*)t);
    *(void***)t = sampleGrabberCBVtable;
    *(int*)((nint)t + IntPtr.Size) = 0;
    *(IntPtr*)((nint)t + 2 * IntPtr.Size) = callback;
    return t;
  }
  internal static unsafe int BufferCB(WebCamLib.SampleGrabberCB* t, double SampleTime, byte* pBuffer, int BufferLen) {
    // On 64-bit the callback sits at offset 16, the last 8 bytes of the 24-byte object.
    delegate* unmanaged[Stdcall]<int, byte*, void> callback = (delegate* unmanaged[Stdcall]<int, byte*, void>)*(IntPtr*)((nint)t + 2 * IntPtr.Size);
    // The length comes first, then the buffer pointer.
    callback(BufferLen, pBuffer);
    // Returns 0 once the callback has returned.
    int result = 0;
    return result;
  }
}
