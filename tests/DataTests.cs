/*
 * Drives bundle files, the setting text and audio through the Frames harness. FileTests writes zip
 * bundles at hashed paths in the streaming and persistent folders, along with a list bundle named
 * by a Version resource. It then checks that InitList prefers persistent copies. AudioTests
 * follows music, pooled 2D and 3D sounds and the effect switch through the sources they leave in
 * the scene.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Module;
using UnityEngine;
using Xunit;

public class FileTests
{
  /// <summary>
  /// This is the hash of the list bundle itself; Version.asset names it in Base64 so that InitList
  /// can find it.
  /// </summary>
  static readonly byte[] listHash = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();

  static void Bundle(string folder, string path, string entry, byte[] content)
  {
    var file = System.IO.Path.Combine(folder, "files", path);
    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
    // ZipFile.Open in Create mode refuses a file that already exists, so any leftover copy is
    // deleted first.
    System.IO.File.Delete(file);
    using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
    using (var stream = zip.CreateEntry(entry).Open())
      stream.Write(content);
  }

  /// <summary>
  /// A list record is the 4-byte FNV hash of the name followed by the 16-byte content hash, 20
  /// bytes in all.
  /// </summary>
  static byte[] Record(string name, byte hash)
  {
    return BitConverter.GetBytes(Module.Path.FNV(name)).Concat(Enumerable.Repeat(hash, 16)).ToArray();
  }

  [Fact]
  public void BundlesFromThePersistentElseTheStreamingFolder()
  {
    Frames.Run();
    Assert.Equal(0xe40c292cu, Module.Path.FNV("a"));
    // The 3 trailing bytes are shorter than one 20-byte record and must not disturb the two whole
    // records.
    var list = Record("a", 0xaa).Concat(Record("b", 0xbb)).Concat(new byte[] { 1, 2, 3 }).ToArray();
    Bundle(Application.streamingAssetsPath, Module.Path.GetHashPath(listHash), "Assets/list.bytes", list);
    Bundle(Application.streamingAssetsPath, Module.Path.GetHashPath(Module.Path.FNV("a"), Enumerable.Repeat((byte)0xaa, 16).ToArray()), "Assets/a.bytes", "streaming a".ToBytes());
    // "a" exists in both folders, and the persistent copy wins; "b" exists only in the streaming
    // folder.
    Bundle(Application.persistentDataPath, Module.Path.GetHashPath(Module.Path.FNV("a"), Enumerable.Repeat((byte)0xaa, 16).ToArray()), "Assets/a.bytes", "persistent a".ToBytes());
    Bundle(Application.streamingAssetsPath, Module.Path.GetHashPath(Module.Path.FNV("b"), Enumerable.Repeat((byte)0xbb, 16).ToArray()), "Assets/b.bytes", "streaming b".ToBytes());
    Frames.Resource("Version.asset", "{\"version\":1,\"filelist\":\"" + Convert.ToBase64String(listHash) + "\"}");
    try
    {
      Module.File.InitList();
    }
    finally
    {
      // Version.asset is removed even on failure, so later tests do not load this list.
      System.IO.File.Delete(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets/Resources/Version.asset"));
    }

    Assert.True(Module.File.Exist("a"));
    Assert.False(Module.File.Exist("c"));
    Assert.Equal("persistent a", Module.File.Read("a").FromBytes());
    Assert.Equal("streaming b", Module.File.Read("b").FromBytes());
    Assert.Empty(Module.File.Read("c"));

    string first = null, second = null;
    byte[] unknown = null;
    Module.File.ReadAsync("b", bytes => first = bytes.FromBytes());
    Module.File.ReadAsync("b", bytes => second = bytes.FromBytes());
    // For an unlisted name the callback runs at once with empty bytes, before any frame.
    Module.File.ReadAsync("c", bytes => unknown = bytes);
    Assert.Empty(unknown);
    // Without a callback, ReadAsync gives an asyncable that must be executed; its Value fills in
    // once the read ends.
    var async = Module.File.ReadAsync("a");
    async.Execute();
    Frames.Until(() => second != null && async.Value != null);
    Assert.Equal("streaming b", first);
    Assert.Equal("streaming b", second);
    Assert.Equal("persistent a", async.Value.FromBytes());
  }

  [Fact]
  public void SettingFileIsTheSettingText()
  {
    Frames.Run();
    Assert.Equal(System.IO.File.ReadAllText("Assets/Resources/Setting.txt"), SettingFile.GetString());
  }
}

public class AudioTests
{
  /// <summary>
  /// Only playing sources on objects named "Sound" count, so the Music source is left out.
  /// </summary>
  static AudioSource[] Playing()
  {
    return UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.gameObject.name == "Sound").ToArray();
  }

  [Fact]
  public void Music()
  {
    Frames.Wav("Music/theme", 1);
    Frames.Run();
    Audio.enabledMusic = false;
    Audio.PlayMusic("Music/theme");
    var music = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.gameObject.name == "Music");
    Assert.True(music.mute);
    Audio.enabledMusic = true;
    Frames.Run(1, 5);
    Assert.True(music.isPlaying);
    Assert.Equal("theme", music.clip.name);

    Audio.enabledMusic = false;
    Assert.False(Audio.enabledMusic);
    Assert.True(music.mute);
    Audio.enabledMusic = true;
    Audio.StopMusic();
    Assert.False(music.isPlaying);
  }

  [Fact]
  public void SoundsAreRecycledAfterTheirClip()
  {
    Frames.Wav("Sounds/beep", 0.1);
    Frames.Run(1, 1);
    int sources = UnityEngine.Object.FindObjectsOfType<AudioSource>().Length;

    Audio.PlaySound("Sounds/beep");
    Audio.PlaySound(Resources.Load<AudioClip>("Sounds/beep"));
    // A clip given by path and a clip given as an object both play as 2D sounds, with spatialBlend
    // 0.
    Assert.Equal(2, Playing().Length);
    Assert.Equal(0, Playing()[0].spatialBlend);
    Frames.Run(1, 1);
    Assert.Empty(Playing());

    Audio.PlaySound("Sounds/beep");
    Audio.PlaySound("Sounds/beep");
    Assert.Equal(2, Playing().Length);
    // Later sounds reuse the freed sources, so at most two new sources appear.
    Assert.InRange(UnityEngine.Object.FindObjectsOfType<AudioSource>().Length, sources, sources + 2);
  }

  [Fact]
  public void PositionalSoundsPlayIn3D()
  {
    Frames.Wav("Sounds/beep", 0.1);
    Frames.Run(1, 1);
    // Sounds given a point or an entity play fully in 3D at that position.
    Audio.PlaySound("Sounds/beep", 1, 2, 3);
    var source = Playing().Single();
    Assert.Equal(1f, source.spatialBlend);
    Assert.Equal((1f, 2f, 3f), (source.transform.position.x, source.transform.position.y, source.transform.position.z));

    var entity = Effect.Play("none");
    entity.Position(4, 5, 6);
    Audio.PlaySound("Sounds/beep", entity);
    Assert.Equal(2, Playing().Length);
    Assert.Contains(Playing(), s => s.transform.position.z == 6);
    Frames.Run(1, 1);
  }

  [Fact]
  public void EffectsSwitchedOffPlayNothing()
  {
    Frames.Wav("Sounds/beep", 0.1);
    Frames.Run(1, 1);
    try
    {
      Audio.enabledEffect = false;
      Assert.True(Resources.Load<UnityEngine.Audio.AudioMixer>("Sounds").GetFloat("Volumn", out var volume));
      // Switching effects off sets the mixer's "Volumn" to -80 and mutes the UI stage; the finally
      // block restores both so other tests are not affected.
      Assert.Equal(-80, volume);
      Assert.False(FairyGUI.Stage.inst.soundEnabled);
      Audio.PlaySound("Sounds/beep");
      Audio.PlaySound("Sounds/beep", 1, 2, 3);
      Assert.Empty(Playing());
    }
    finally
    {
      Audio.enabledEffect = true;
    }
    Resources.Load<UnityEngine.Audio.AudioMixer>("Sounds").GetFloat("Volumn", out var restored);
    Assert.Equal(0, restored);
    Assert.True(FairyGUI.Stage.inst.soundEnabled);
  }
}
