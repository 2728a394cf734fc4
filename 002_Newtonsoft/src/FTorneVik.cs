using TorneVik;

/** Major global interface for platform agnostic IXTENORCore functions */
public class FTorneVik
{
  public static string GetVersionString()
  {
    string version = "release";
    version += " BUILD_FINAL";
    return "0.0.0 (" + version + ")";
  }
}
