/*
 * Plain holder pairing a camera's index with its name; both properties only read and write their
 * backing fields.
 */
namespace WebCamLib;

public class CameraInfo
{
  private int cameraIndex;
  private string cameraName;
  public int index {
    get {
      int t = cameraIndex;
      return t;
    }
    set {
      cameraIndex = value;
    }
  }
  public string name {
    get {
      string t = cameraName;
      return t;
    }
    set {
      cameraName = value;
    }
  }
}
