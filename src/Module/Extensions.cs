/*
 * Helpers exposed as extension methods, covering streams, Base64, UTF-8, Unity transforms, type
 * names and Asyncable sequences. Stream copying uses one lazily allocated 64 KiB buffer per
 * thread, and Write(Stream) forwards to Read(Stream), so both directions share the same copy loop.
 * ToBase64 strips padding and FromBase64 restores it, so the two round-trip with each other. The
 * GameObject overloads repeat the Transform ones through gameObject.transform. The Asyncable
 * sequence helpers present the items as plain Async values to the TinyMUD Execute and ExecuteAsync
 * calls and wrap any async result back in an Asyncable.
 */
namespace Module
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Reflection;
  using System.Text;
  using TinyMUD;
  using UnityEngine;
  using Object = UnityEngine.Object;

  [Export]
  public static class Extensions
  {
    /// <summary>
    /// ThreadStatic gives each thread its own buffer, so copies running on different threads never
    /// share it. Because such a field starts null on every thread, Read allocates it on first use
    /// instead of using an initializer.
    /// </summary>
    [ThreadStatic]
    private static byte[] buffer;

    // 读取stream流到output中.
    public static int Read(this Stream stream, Stream output)
    {
      if (buffer == null)
        buffer = new byte[65536];

      int size = 0;
      int num;

      // Copies until stream.Read returns 0 (end of stream), at most 65536 bytes per pass. A
      // 100000-byte source takes passes of 65536 and 34464 bytes, and the method returns 100000.
      while ((num = stream.Read(buffer, 0, buffer.Length)) != 0)
      {
        size += num;
        output.Write(buffer, 0, num);
      }

      return size;
    }

    // 将自己填充在bytes中
    public static int Read(this Stream stream, byte[] bytes)
    {
      // A single Read call, which may fill less than the whole array; the return value is the
      // count actually read.
      return stream.Read(bytes, 0, bytes.Length);
    }

    // 将input讲读取, 并写入stream中
    public static void Write(this Stream stream, Stream input)
    {
      // Data flows from input into stream, using the same buffered loop as Read(Stream).
      input.Read(stream);
    }

    // 将bytes写入stream中
    public static void Write(this Stream stream, byte[] bytes)
    {
      stream.Write(bytes, 0, bytes.Length);
    }

    // 将byte[]转化为Base64字符串
    public static string ToBase64(this byte[] bytes)
    {
      // Trailing '=' padding is removed: a 1-byte array encodes to 4 characters ending in "==" and
      // is returned as 2 characters.
      return Convert.ToBase64String(bytes).TrimEnd('=');
    }

    // 将byte[]转化为Base64字符串
    public static string ToBase64(this byte[] bytes, int offset, int length)
    {
      return Convert.ToBase64String(bytes, offset, length).TrimEnd('=');
    }

    // 将Base64编码字符串转化为byte[]类型.
    public static byte[] FromBase64(this string str)
    {
      // Pads the input back to a multiple of 4 from its length: a 6-character string (6 % 4 == 2)
      // gets "==" and becomes 8 characters.
      switch (str.Length % 4)
      {
        case 1: str += "==="; break;
        case 2: str += "=="; break;
        case 3: str += '='; break;
      }

      return Convert.FromBase64String(str);
    }

    // 将byte[]转化为UTF8编码的string字符串
    public static string FromBytes(this byte[] bytes)
    {
      return Encoding.UTF8.GetString(bytes);
    }

    // 将string字符串以转化为为UTF8编码的byte[]数组
    public static byte[] ToBytes(this string str)
    {
      return Encoding.UTF8.GetBytes(str);
    }

    /// <summary>
    /// Depth-first search. It first tries Transform.Find on this transform, which accepts a
    /// slash-separated path, then recurses into the children in index order. It returns the first
    /// match found, or null.
    /// </summary>
    public static Transform FindAll(this Transform transform, string name)
    {
      var find = transform.Find(name);

      if (find == null)
      {
        for (int i = 0; i < transform.childCount; ++i)
        {
          find = FindAll(transform.GetChild(i), name);

          if (find != null)
            break;
        }
      }

      return find;
    }

    public static void Position(this Transform transform, float x, float y, float z)
    {
      transform.position = new Vector3(x, y, z);
    }

    public static void Position(this Transform transform, out float x, out float y, out float z)
    {
      var vec = transform.position;
      x = vec.x;
      y = vec.y;
      z = vec.z;
    }

    public static void EulerAngles(this Transform transform, float x, float y, float z)
    {
      transform.eulerAngles = new Vector3(x, y, z);
    }

    public static void EulerAngles(this Transform transform, out float x, out float y, out float z)
    {
      var vec = transform.eulerAngles;
      x = vec.x;
      y = vec.y;
      z = vec.z;
    }

    public static void LocalPosition(this Transform transform, float x, float y, float z)
    {
      transform.localPosition = new Vector3(x, y, z);
    }

    public static void LocalPosition(this Transform transform, out float x, out float y, out float z)
    {
      var vec = transform.localPosition;
      x = vec.x;
      y = vec.y;
      z = vec.z;
    }

    public static void LocalEulerAngles(this Transform transform, float x, float y, float z)
    {
      transform.localEulerAngles = new Vector3(x, y, z);
    }

    public static void LocalEulerAngles(this Transform transform, out float x, out float y, out float z)
    {
      var vec = transform.localEulerAngles;
      x = vec.x;
      y = vec.y;
      z = vec.z;
    }

    public static void Scale(this Transform transform, float scale)
    {
      transform.localScale = new Vector3(scale, scale, scale);
    }

    public static float Scale(this Transform transform)
    {
      var scale = transform.localScale;
      // Returns the mean of the three local scale components, so a scale of (1, 2, 3) reads as 2.
      // The setter above writes one value to all three components.
      return (scale.x + scale.y + scale.z) / 3.0F;
    }

    public static void Position(this GameObject gameObject, float x, float y, float z)
    {
      gameObject.transform.position = new Vector3(x, y, z);
    }

    public static void Position(this GameObject gameObject, out float x, out float y, out float z)
    {
      var vec = gameObject.transform.position;
      x = vec.x;
      y = vec.y;
      z = vec.z;
    }

    public static void EulerAngles(this GameObject gameObject, float x, float y, float z)
    {
      gameObject.transform.eulerAngles = new Vector3(x, y, z);
    }

    public static void EulerAngles(this GameObject gameObject, out float x, out float y, out float z)
    {
      var vec = gameObject.transform.eulerAngles;
      x = vec.x;
      y = vec.y;
      z = vec.z;
    }

    public static void LocalPosition(this GameObject gameObject, float x, float y, float z)
    {
      gameObject.transform.localPosition = new Vector3(x, y, z);
    }

    public static void LocalPosition(this GameObject gameObject, out float x, out float y, out float z)
    {
      var vec = gameObject.transform.localPosition;
      x = vec.x;
      y = vec.y;
      z = vec.z;
    }

    public static void LocalEulerAngles(this GameObject gameObject, float x, float y, float z)
    {
      gameObject.transform.localEulerAngles = new Vector3(x, y, z);
    }

    public static void LocalEulerAngles(this GameObject gameObject, out float x, out float y, out float z)
    {
      var vec = gameObject.transform.localEulerAngles;
      x = vec.x;
      y = vec.y;
      z = vec.z;
    }

    public static void Scale(this GameObject gameObject, float scale)
    {
      gameObject.transform.localScale = new Vector3(scale, scale, scale);
    }

    public static float Scale(this GameObject gameObject)
    {
      var scale = gameObject.transform.localScale;
      return (scale.x + scale.y + scale.z) / 3F;
    }

    /// <summary>
    /// Builds a dotted name by recursing through declaring types: Listen, nested in Network in
    /// namespace Module, gives "Module.Network.Listen", whereas Type.FullName would use '+' before
    /// the nested name.
    /// </summary>
    internal static string NameOf(this Type type)
    {
      if (type.DeclaringType != null)
        return type.DeclaringType.NameOf() + "." + type.Name;

      if (string.IsNullOrEmpty(type.Namespace))
        return type.Name;

      return type.Namespace + "." + type.Name;
    }

    /// <summary>
    /// Returns the string unchanged.
    /// </summary>
    public static string i18n(this string s)
    {
      return s;
    }

    public static void Execute(this IEnumerable<Asyncable> async)
    {
      Yield(async).Execute();
    }

    public static Asyncable ExecuteAsync(this IEnumerable<Asyncable> async)
    {
      return new Asyncable(Yield(async).ExecuteAsync());
    }

    public static Asyncable ExecuteAsync(this IEnumerable<Asyncable> async, bool failOnError)
    {
      return new Asyncable(Yield(async).ExecuteAsync(failOnError));
    }

    /// <summary>
    /// An iterator that upcasts each Asyncable to Async lazily, while the caller enumerates, so the
    /// sequence can be used where IEnumerable&lt;Async&gt; is expected.
    /// </summary>
    private static IEnumerable<Async> Yield(IEnumerable<Asyncable> async)
    {
      foreach (var async_item in async)
        yield return async_item;
    }
  }
}
