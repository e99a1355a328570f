// Stand-in for DirectShow and the camera behind it (Windows and a device). A camera is a 24-bit
// BMP picture in the folder that WEBCAMLIB_CAMERAS names, and its frames are that picture's pixel
// rows as stored: bottom-up, each row padded to 4 bytes (RGB24).
namespace DirectShow;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

public static class DeviceEnumerator
{
  /// <summary>
  /// The video input devices' friendly names: each picture's file name without extension.
  /// </summary>
  public static List<string> VideoInputDeviceNames()
  {
    List<string> names = new List<string>();
    foreach (string picture in Pictures()) {
      names.Add(Path.GetFileNameWithoutExtension(picture));
    }
    return names;
  }

  internal static string[] Pictures()
  {
    string folder = Environment.GetEnvironmentVariable("WEBCAMLIB_CAMERAS");
    if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) {
      return new string[0];
    }
    string[] pictures = Directory.GetFiles(folder, "*.bmp");
    Array.Sort(pictures, StringComparer.Ordinal);
    return pictures;
  }
}

/// <summary>
/// A capture graph for one device: a sample grabber that hands each frame to the callback
/// object's BufferCB about 30 times a second while it runs.
/// </summary>
public unsafe class CaptureGraph
{
  public static readonly Guid IID_ISampleGrabberCB = new Guid("0579154A-2B53-4994-B0D0-E773148EFF85");

  private readonly byte[] frame;
  private readonly ManualResetEvent stopping = new ManualResetEvent(false);
  private void* callback;
  private Thread thread;

  public int Width { get; }
  public int Height { get; }

  public CaptureGraph(int device)
  {
    byte[] picture = File.ReadAllBytes(DeviceEnumerator.Pictures()[device]);
    if (picture.Length < 54 || picture[0] != 'B' || picture[1] != 'M' || BitConverter.ToUInt16(picture, 28) != 24) {
      throw new InvalidDataException("Device " + device + " is not a 24-bit BMP picture.");
    }
    Width = BitConverter.ToInt32(picture, 18);
    Height = BitConverter.ToInt32(picture, 22);
    frame = new byte[((Width * 3 + 3) & ~3) * Height];
    Array.Copy(picture, BitConverter.ToInt32(picture, 10), frame, 0, frame.Length);
  }

  /// <summary>
  /// Asks the object's QueryInterface (vtable slot 0) for ISampleGrabberCB and keeps the reference.
  /// </summary>
  public void SetCallback(void* callbackObject)
  {
    Guid iid = IID_ISampleGrabberCB;
    void* grabber;
    var queryInterface = (delegate*<void*, Guid*, void**, int>)(*(void***)callbackObject)[0];
    if (queryInterface(callbackObject, &iid, &grabber) != 0) {
      throw new InvalidCastException("The callback object is no ISampleGrabberCB.");
    }
    callback = grabber;
  }

  public void Run()
  {
    thread = new Thread(Deliver);
    thread.IsBackground = true;
    thread.Start();
  }

  private void Deliver()
  {
    var bufferCB = (delegate*<void*, double, byte*, int, int>)(*(void***)callback)[4];
    Stopwatch clock = Stopwatch.StartNew();
    fixed (byte* buffer = frame) {
      do {
        bufferCB(callback, clock.Elapsed.TotalSeconds, buffer, frame.Length);
      } while (!stopping.WaitOne(33));
    }
  }

  /// <summary>
  /// Ends and joins the frame thread, then releases the callback object (vtable slot 2).
  /// </summary>
  public void Stop()
  {
    stopping.Set();
    thread.Join();
    ((delegate*<void*, uint>)(*(void***)callback)[2])(callback);
  }
}
