/*
 * Each test gets a CameraMethods over the shipped pictures and a handler that keeps the last
 * frame's size and bytes and counts frames. The tests start captures and wait for frames with
 * WaitForFrameAfter. Dispose disposes the cameras after each test.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace WebCamLib.Tests;

public class CaptureTests : IDisposable
{
  private readonly CameraMethods cameras;
  private int frames;
  private int lastSize;
  private byte[] lastFrame;

  public CaptureTests()
  {
    ShippedCameras.Use();
    cameras = new CameraMethods();
    cameras.OnImageCapture += (size, bytes) => {
      lastSize = size;
      lastFrame = bytes;
      Interlocked.Increment(ref frames);
    };
  }

  public void Dispose()
  {
    cameras.Dispose();
  }

  /// <summary>
  /// Polls every 10 ms until the count passes seen and fails after 5 seconds; Volatile.Read sees
  /// the frame thread's writes.
  /// </summary>
  private void WaitForFrameAfter(int seen)
  {
    Stopwatch clock = Stopwatch.StartNew();
    while (Volatile.Read(ref frames) <= seen) {
      Assert.True(clock.ElapsedMilliseconds < 5000, "no frame arrived");
      Thread.Sleep(10);
    }
  }

  [Fact]
  public void StartCameraGivesPictureSizeAndItsPixelRows()
  {
    cameras.StartCamera(1, out int width, out int height);
    WaitForFrameAfter(0);

    Assert.Equal(3, width);
    Assert.Equal(2, height);
    // Rear is 3 x 2: three pixels stored as blue, green, red (0, 0, 255) make 9 bytes, padded to
    // (9 + 3) & ~3 = 12. Two rows make 24 bytes.
    byte[] row = { 0, 0, 255, 0, 0, 255, 0, 0, 255, 0, 0, 0 };
    Assert.Equal(new[] { row, row }.SelectMany(r => r), lastFrame);
    Assert.Equal(lastFrame.Length, lastSize);
    Assert.Equal(1, cameras.ActiveCameraIndex);
  }

  [Fact]
  public void NoFrameArrivesAfterStopCamera()
  {
    cameras.StartCamera(0, out _, out _);
    WaitForFrameAfter(0);

    cameras.StopCamera();
    int stopped = Volatile.Read(ref frames);
    // The sleep spans several 33 ms frame periods, so a frame thread still running would raise the
    // count.
    Thread.Sleep(150);

    Assert.Equal(stopped, Volatile.Read(ref frames));
    Assert.Equal(-1, cameras.ActiveCameraIndex);
  }

  [Fact]
  public void BadIndexLeavesRunningCaptureAsItWas()
  {
    cameras.StartCamera(1, out _, out _);

    // There is no third picture, so the graph constructor throws before StopCamera and capture 1
    // keeps running.
    Assert.ThrowsAny<Exception>(() => cameras.StartCamera(2, out _, out _));

    Assert.Equal(1, cameras.ActiveCameraIndex);
    WaitForFrameAfter(Volatile.Read(ref frames));
  }

  [Fact]
  public void DisposeStopsCameraAndEmptiesListAndASecondDoesNothing()
  {
    cameras.StartCamera(0, out _, out _);

    cameras.Dispose();
    int stopped = Volatile.Read(ref frames);
    // A second Dispose must neither throw nor restart anything.
    cameras.Dispose();
    Thread.Sleep(100);

    Assert.Equal(-1, cameras.ActiveCameraIndex);
    Assert.Equal(0, cameras.Count);
    Assert.Equal(stopped, Volatile.Read(ref frames));
  }
}
