using System.Runtime.InteropServices;

// Native types from the Windows headers, each an opaque block of its 64-bit native size.

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IUnknown
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ISampleGrabberCB
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IMediaSample
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HWND__
{
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct tagVARIANT
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EXCEPTION_POINTERS
{
}
