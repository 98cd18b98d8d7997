// Stand-in for the Unity engine's Resources, TextAsset, ScriptableObject, AssetBundle and their
// load requests. Resources are files in Assets/Resources below the current folder; an asset bundle
// is a zip file whose entries are the asset paths (Assets/list.bytes, ...).
namespace UnityEngine
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Text;
  using System.Text.Json;
  using System.Threading.Tasks;

  /// <summary>
  /// Loads Assets/Resources/{path}.{ext}: .txt and .bytes give a TextAsset, .wav an AudioClip,
  /// .mixer an AudioMixer (one exposed parameter a line), .asset a ScriptableObject of the asked
  /// type (JSON of its fields), .prefab a GameObject (one child path a line, optionally followed by
  /// "ParticleSystem seconds"). Null when there is no such file.
  /// </summary>
  public static class Resources
  {
    static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

    public static Object Load(string path) { return Load(path, typeof(Object)); }

    public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

    /// <summary>
    /// A path that loaded once gives the same object again, as in the engine.
    /// </summary>
    static Object Load(string path, Type type)
    {
      Object asset;
      if (loaded.TryGetValue(path, out asset))
        return asset;

      var full = System.IO.Path.Combine("Assets/Resources", path);
      var folder = System.IO.Path.GetDirectoryName(full);
      var file = Directory.Exists(folder) ? Directory.GetFiles(folder, System.IO.Path.GetFileName(full) + ".*").FirstOrDefault() : null;
      if (file == null)
        return null;

      switch (System.IO.Path.GetExtension(file))
      {
        case ".txt":
        case ".bytes": asset = new TextAsset(File.ReadAllBytes(file)); break;
        case ".wav": asset = AudioClip.FromWav(File.ReadAllBytes(file)); break;
        case ".mixer": asset = new Audio.AudioMixer(File.ReadAllLines(file)); break;
        case ".asset": asset = (Object)JsonSerializer.Deserialize(File.ReadAllText(file), type, new JsonSerializerOptions { IncludeFields = true }); break;
        case ".prefab": asset = Prefab(File.ReadAllLines(file)); break;
        default: return null;
      }
      asset.name = System.IO.Path.GetFileNameWithoutExtension(file);
      return loaded[path] = asset;
    }

    static GameObject Prefab(string[] lines)
    {
      var root = new GameObject(null, false);
      foreach (var words in lines.Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(words => words.Length != 0))
      {
        var node = root.transform;
        foreach (var name in words[0].Split('/'))
          node = node.Find(name) ?? new GameObject(name, false) { transform = { parent = node } }.transform;

        if (words.Length == 3 && words[1] == "ParticleSystem")
          node.gameObject.AddComponent<ParticleSystem>().duration = float.Parse(words[2], CultureInfo.InvariantCulture);
      }
      return root;
    }
  }

  public sealed class TextAsset : Object
  {
    internal TextAsset(byte[] bytes) { this.bytes = bytes; }

    public byte[] bytes { get; }
    public string text { get { return Encoding.UTF8.GetString(bytes); } }
  }

  public class ScriptableObject : Object { }

  public sealed class AssetBundle : Object
  {
    readonly ZipArchive zip;

    AssetBundle(ZipArchive zip) { this.zip = zip; }

    /// <summary>
    /// Null when there is no file at path.
    /// </summary>
    public static AssetBundle LoadFromFile(string path)
    {
      return File.Exists(path) ? new AssetBundle(ZipFile.OpenRead(path)) : null;
    }

    public static AssetBundleCreateRequest LoadFromFileAsync(string path)
    {
      var request = new AssetBundleCreateRequest();
      request.work = Task.Run(() => request.assetBundle = LoadFromFile(path));
      return request;
    }

    /// <summary>
    /// The entry name as a TextAsset; null when the bundle has no such entry.
    /// </summary>
    public T LoadAsset<T>(string name) where T : Object
    {
      var entry = zip.GetEntry(name);
      if (entry == null)
        return null;

      using (var stream = entry.Open())
      using (var bytes = new MemoryStream())
      {
        stream.CopyTo(bytes);
        return new TextAsset(bytes.ToArray()) as T;
      }
    }

    public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
    {
      var request = new AssetBundleRequest();
      request.work = Task.Run(() => request.asset = LoadAsset<T>(name));
      return request;
    }

    public void Unload(bool unloadAllLoadedObjects) { zip.Dispose(); }
  }

  /// <summary>
  /// Done once its work, run on another thread, has finished.
  /// </summary>
  public class AsyncOperation
  {
    internal Task work;

    public bool isDone { get { return work.IsCompleted; } }
  }

  public sealed class AssetBundleCreateRequest : AsyncOperation
  {
    public AssetBundle assetBundle { get; internal set; }
  }

  public sealed class AssetBundleRequest : AsyncOperation
  {
    public Object asset { get; internal set; }
  }
}
