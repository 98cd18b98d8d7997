namespace Module
{
  using System;
  using System.Text;
  using UnityEngine;

  /// <summary>
  /// Where the data lies. A bundle lies at GetHashPath below the files folder of the persistent or
  /// the streaming folder.
  /// </summary>
  public static class Path
  {
    public static readonly string Streaming = Application.streamingAssetsPath + "/";
    public static readonly string Persistent = Application.persistentDataPath + "/";

    /// <summary>
    /// The hash of the file list: the filelist of the Version asset in Resources, null without one.
    /// </summary>
    public static byte[] FileList
    {
      get
      {
        var version = Resources.Load<Version>("Version");
        return version == null ? null : version.filelist;
      }
    }

    /// <summary>
    /// 32-bit FNV-1a of the UTF-8 name.
    /// </summary>
    public static uint FNV(string name)
    {
      uint hash = 2166136261;
      foreach (var b in Encoding.UTF8.GetBytes(name))
      {
        hash ^= b;
        hash *= 16777619;
      }
      return hash;
    }

    /// <summary>
    /// "ab/abcd..." for the hash in lower-case hex: its first two digits name the folder.
    /// </summary>
    public static string GetHashPath(byte[] hash)
    {
      var hex = Convert.ToHexString(hash).ToLowerInvariant();
      return hex.Substring(0, 2) + "/" + hex;
    }

    /// <summary>
    /// "0123abcd/abcd..." for the name hash in eight hex digits and the content hash in hex.
    /// </summary>
    public static string GetHashPath(uint name, byte[] hash)
    {
      return name.ToString("x8") + "/" + Convert.ToHexString(hash).ToLowerInvariant();
    }
  }
}
