/*
 * Checks the camera list built from the shipped pictures. Names come from the file names in
 * ordinal order, with indices 0 and 1. A missing folder gives an empty list, and there index 0
 * throws.
 */
using System;
using Xunit;

namespace WebCamLib.Tests;

public class CameraListTests
{
  public CameraListTests()
  {
    ShippedCameras.Use();
  }

  [Fact]
  public void ListsEachCameraWithIndexAndName()
  {
    using CameraMethods cameras = new CameraMethods();

    Assert.Equal(2, cameras.Count);
    Assert.Equal(0, cameras.GetCameraInfo(0).index);
    Assert.Equal("Front", cameras.GetCameraInfo(0).name);
    Assert.Equal(1, cameras.GetCameraInfo(1).index);
    Assert.Equal("Rear", cameras.GetCameraInfo(1).name);
  }

  [Fact]
  public void RefreshWithoutCameraFolderGivesNoCameras()
  {
    using CameraMethods cameras = new CameraMethods();
    // The list is read again only on refresh, so this takes effect at the next line.
    Environment.SetEnvironmentVariable("WEBCAMLIB_CAMERAS", "/nonexistent/cameras");

    cameras.RefreshCameraList();

    Assert.Equal(0, cameras.Count);
    Assert.ThrowsAny<ArgumentException>(() => cameras.GetCameraInfo(0));
  }
}
