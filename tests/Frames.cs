using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: the boot scene once, then frames. Resources that a test needs
/// are written below the test's folder, where the engine stand-in reads them.
/// </summary>
static class Frames
{
  static bool booted;

  public static void Boot()
  {
    if (booted)
      return;
    booted = true;
    Directory.SetCurrentDirectory(AppContext.BaseDirectory);
    new GameObject("Camera").AddComponent<Camera>();
    new GameObject("Main").AddComponent<Bridge.Main>();
  }

  public static void Run(int count = 1, float deltaTime = 0.02f)
  {
    Boot();
    for (int i = 0; i < count; ++i)
      Engine.Frame(deltaTime);
  }

  public static void Until(Func<bool> done)
  {
    Boot();
    var watch = Stopwatch.StartNew();
    while (!done())
    {
      Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
      Engine.Frame(0.02f);
      Thread.Sleep(1);
    }
  }

  public static bool Live(GameObject gameObject)
  {
    return Array.IndexOf(UnityEngine.Object.FindObjectsOfType<GameObject>(), gameObject) >= 0;
  }

  public static void Resource(string name, params string[] lines)
  {
    var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets/Resources", name);
    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
    System.IO.File.WriteAllLines(path, lines);
  }

  /// <summary>
  /// A silent 8 kHz 8-bit mono clip of the given seconds.
  /// </summary>
  public static void Wav(string name, double seconds)
  {
    int size = (int)(8000 * seconds);
    var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets/Resources", name + ".wav");
    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
    using (var w = new BinaryWriter(System.IO.File.Create(path)))
    {
      w.Write("RIFF".ToCharArray()); w.Write(36 + size); w.Write("WAVEfmt ".ToCharArray());
      w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
      w.Write("data".ToCharArray()); w.Write(size); w.Write(new byte[size]);
    }
  }
}
