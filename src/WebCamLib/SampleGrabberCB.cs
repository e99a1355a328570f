namespace WebCamLib;
using System.Runtime.InteropServices;

/// <summary>
/// The native sample grabber callback object: vtable pointer, reference count, then the capture
/// callback pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct SampleGrabberCB
{
}
