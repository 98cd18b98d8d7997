namespace Module
{
  public static class Time
  {
    /// <summary>
    /// Seconds of the engine's real time since start.
    /// </summary>
    public static double Local { get { return UnityEngine.Time.realtimeSinceStartup; } }

    /// <summary>
    /// The engine's smoothed frame time, in seconds.
    /// </summary>
    public static float SmoothDelta { get { return UnityEngine.Time.smoothDeltaTime; } }
  }
}
