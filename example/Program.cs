/*
 * Lists every camera with its index and name, then, if there is one, runs camera 0 for about half
 * a second while counting the frames it delivers, and stops and disposes.
 */
using System;
using System.Threading;
using WebCamLib;

CameraMethods cameras = new CameraMethods();
Console.WriteLine(cameras.Count + " camera(s)");
for (int i = 0; i < cameras.Count; i++) {
  CameraInfo info = cameras.GetCameraInfo(i);
  Console.WriteLine(info.index + ": " + info.name);
}
if (cameras.Count > 0) {
  int frames = 0;
  // The handler runs on the capture's frame thread, so the counter is raised with Interlocked.
  cameras.OnImageCapture += (size, bytes) => Interlocked.Increment(ref frames);
  cameras.StartCamera(0, out int width, out int height);
  Console.WriteLine("Camera 0: " + width + " x " + height);
  Thread.Sleep(500);
  cameras.StopCamera();
  Console.WriteLine(frames + " frame(s) in about half a second");
}
cameras.Dispose();
