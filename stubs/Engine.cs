// Stand-in for the Unity engine's player loop, Time, Application, PlayerPrefs and SceneManager.
// Engine.Frame is the host's part: the host calls it once a frame with the time that passed.
namespace UnityEngine
{
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text.Json;

  /// <summary>
  /// The host's part: one frame of the engine.
  /// </summary>
  public static class Engine
  {
    /// <summary>
    /// Advances Time by deltaTime, then runs Start (once) and Update of every live MonoBehaviour,
    /// and steps their coroutines.
    /// </summary>
    public static void Frame(float deltaTime)
    {
      Time.time += deltaTime;
      Time.smoothDeltaTime = Time.smoothDeltaTime == 0 ? deltaTime : Time.smoothDeltaTime + (deltaTime - Time.smoothDeltaTime) * 0.2f;

      foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
      {
        if (behaviour.gameObject.alive && behaviour.gameObject.activeInHierarchy)
          behaviour.Step();
      }
    }
  }

  /// <summary>
  /// The engine's clock: the sum of the frames' times.
  /// </summary>
  public static class Time
  {
    public static float time { get; internal set; }
    public static float smoothDeltaTime { get; internal set; }
    public static float realtimeSinceStartup { get { return time; } }
  }

  /// <summary>
  /// The engine's folders, below the current folder.
  /// </summary>
  public static class Application
  {
    public static string streamingAssetsPath { get { return System.IO.Path.GetFullPath("Assets/StreamingAssets"); } }
    public static string persistentDataPath { get { return System.IO.Path.GetFullPath("Persistent"); } }
  }

  /// <summary>
  /// String preferences, kept as JSON in PlayerPrefs.json in the persistent folder on Save.
  /// </summary>
  public static class PlayerPrefs
  {
    static Dictionary<string, string> prefs;

    static string FilePath { get { return System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

    static Dictionary<string, string> Prefs
    {
      get
      {
        return prefs ?? (prefs = File.Exists(FilePath)
          ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
          : new Dictionary<string, string>());
      }
    }

    public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

    public static string GetString(string key, string defaultValue)
    {
      string value;
      return Prefs.TryGetValue(key, out value) ? value : defaultValue;
    }

    public static void SetString(string key, string value) { Prefs[key] = value; }
    public static void DeleteKey(string key) { Prefs.Remove(key); }
    public static void DeleteAll() { Prefs.Clear(); }

    public static void Save()
    {
      Directory.CreateDirectory(Application.persistentDataPath);
      File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
    }
  }
}

namespace UnityEngine.SceneManagement
{
  using System;
  using System.Linq;

  public struct Scene
  {
    public string name { get; internal set; }
  }

  public enum LoadSceneMode { Single, Additive }

  /// <summary>
  /// Scenes hold no content here: loading one destroys every root object not kept across scene
  /// loads, then reports the scene as loaded.
  /// </summary>
  public static class SceneManager
  {
    public static event Action<Scene, LoadSceneMode> sceneLoaded;

    public static void LoadScene(string sceneName)
    {
      foreach (var gameObject in GameObject.live.Where(o => o.transform.parent == null && !o.kept).ToArray())
        UnityEngine.Object.DestroyImmediate(gameObject);

      sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
  }
}
