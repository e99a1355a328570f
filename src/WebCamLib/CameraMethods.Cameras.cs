/*
 * Keeps the list of video input devices and the one running capture graph. RefreshCameraList
 * rebuilds the list from the device names, each entry's index being its position. StartCamera
 * builds a graph for the chosen index, stops any running capture, and gives the graph a native
 * callback object that calls raise_OnImageCapture through a function pointer. StopCamera stops and
 * drops the graph, and the finalizer routes to Dispose(false).
 */
namespace WebCamLib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public partial class CameraMethods
{
  private List<CameraInfo> cameras = new List<CameraInfo>();
  private DirectShow.CaptureGraph graph;

  ~CameraMethods()
  {
    Dispose(false);
  }

  public void RefreshCameraList()
  {
    this.CleanupCameraInfo();
    List<string> names = DirectShow.DeviceEnumerator.VideoInputDeviceNames();
    for (int i = 0; i < names.Count; i++) {
      CameraInfo info = new CameraInfo();
      info.index = i;
      info.name = names[i];
      this.cameras.Add(info);
    }
    this.count = this.cameras.Count;
  }

  public CameraInfo GetCameraInfo(int camera)
  {
    // The List indexer throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
    CameraInfo t = this.cameras[camera];
    return t;
  }

  private void CleanupCameraInfo()
  {
    this.cameras.Clear();
    this.count = 0;
  }

  public unsafe void StartCamera(int camera, out int width, out int height)
  {
    // The graph is built first, so a bad index throws before a running capture is touched.
    DirectShow.CaptureGraph t = new DirectShow.CaptureGraph(camera);
    this.StopCamera();
    // The delegate is made once and kept reachable by this handle, because native code holds only
    // its function pointer; later starts reuse it.
    if (!this.ppCaptureCallback.IsAllocated) {
      this.ppCaptureCallback = GCHandle.Alloc(new CaptureCallbackDelegate(this.raise_OnImageCapture));
    }
    SampleGrabberCB* callback = (SampleGrabberCB*)Module1.@new((uint)sizeof(SampleGrabberCB));
    Module1.InitSampleGrabberCB(callback, Marshal.GetFunctionPointerForDelegate((Delegate)this.ppCaptureCallback.Target));
    t.SetCallback(callback);
    width = t.Width;
    height = t.Height;
    t.Run();
    // The graph is stored only after Run returns, so a failure above leaves no graph and an index
    // of -1 from StopCamera.
    this.graph = t;
    this.activeCameraIndex = camera;
  }

  public void StopCamera()
  {
    // With no graph, a call only resets the index, so calling it twice does nothing more.
    if (this.graph != null) {
      this.graph.Stop();
      this.graph = null;
    }
    this.activeCameraIndex = -1;
  }
}
