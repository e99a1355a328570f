using System;
using System.IO;
using Xunit;

// The tests set WEBCAMLIB_CAMERAS, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebCamLib.Tests;

internal static class ShippedCameras
{
  /// <summary>
  /// Points the camera stand-in at the shipped pictures: Front (4 x 2, green), Rear (3 x 2, red).
  /// </summary>
  public static void Use()
  {
    Environment.SetEnvironmentVariable("WEBCAMLIB_CAMERAS", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cameras"));
  }
}
