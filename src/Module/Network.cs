/*
 * Manages network connections identified by small integer ids. Each successful connect stores the
 * NetHandler and its listener at the same slot of two parallel lists; the slot is taken from
 * freelist when one is free, and indexs maps the handler back to its slot. Messages are framed by
 * a zero byte: PackageCodec accumulates bytes in a MemoryStream up to the terminator, and the
 * default handler passes the stream to that slot's listener. On close the listener is notified,
 * the slot is cleared and its id is pushed to freelist. Codecs come from one shared stack used by
 * both the manager and Send.
 */
namespace Module
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using TinyMUD;

  /// <summary>
  /// 网络模块.
  /// </summary>
  [Export]
  public static class Network
  {
    /// <summary>
    /// The timeout is in seconds; every Connect converts it to milliseconds with rounding, so 3.0
    /// becomes 3000.
    /// </summary>
    public const double Timeout = 3.0;
    static readonly NetManager manager;
    static readonly List<NetHandler> handlers;
    static readonly List<Listen> listens;
    static readonly Dictionary<NetHandler, int> indexs;
    static readonly Stack<int> freelist;

    static readonly Stack<PackageCodec> codecs;

    static int? connection;
    static string error;

    public static int? Connection { get { return connection; } }
    public static string Error { get { return error; } }

    public static void Connect(string hostport, ConnectListen listen)
    {
      manager.Connect(hostport, (int)Math.Round(Timeout * 1000.0), CreateCallback(listen));
    }

    public static void Connect(string host, int port, ConnectListen listen)
    {
      manager.Connect(host, port, (int)Math.Round(Timeout * 1000.0), CreateCallback(listen));
    }

    public static Asyncable Connect(string hostport, Listen listen)
    {
      return new Asyncable(Async.Create(async_binder =>
      {
        manager.Connect(hostport, (int)Math.Round(Timeout * 1000.0), CreateCallback((id, errmsg) =>
        {
          // connection and error are set only while async_binder() runs, so code resumed by the
          // continuation can read them synchronously through Connection and Error. Afterwards both
          // reset to null.
          connection = id;
          error = errmsg;
          async_binder();
          connection = null;
          error = null;
        }, listen));
      }));
    }

    public static Asyncable Connect(string host, int port, Listen listen)
    {
      return new Asyncable(Async.Create(async_binder =>
      {
        manager.Connect(host, port, (int)Math.Round(Timeout * 1000.0), CreateCallback((id, errmsg) =>
        {
          connection = id;
          error = errmsg;
          async_binder();
          connection = null;
          error = null;
        }, listen));
      }));
    }

    private static Action<NetHandler, Exception> CreateCallback(ConnectListen listen)
    {
      return (handler, exception) =>
      {
        if (exception != null)
        {
          // On failure nothing is stored; the listener gets a null id and the exception's text.
          listen.Connect(null, exception + "");
          return;
        }

        // Slot reuse: with handlers [h0, null, h2] and 1 on freelist, the new connection gets id
        // 1. With freelist empty it gets handlers.Count and is appended.
        var id = freelist.Count == 0 ? handlers.Count : freelist.Pop();

        indexs.Add(handler, id);

        if (id == handlers.Count)
        {
          handlers.Add(handler);
          listens.Add(listen);
        }
        else
        {
          handlers[id] = handler;
          listens[id] = listen;
        }

        listen.Connect(id, null);
      };
    }

    private static Action<NetHandler, Exception> CreateCallback(Action<int?, string> callback, Listen listen)
    {
      return (handler, exception) =>
      {
        if (exception != null)
        {
          callback(null, exception + "");
          return;
        }

        var id = freelist.Count == 0 ? handlers.Count : freelist.Pop();

        indexs.Add(handler, id);

        if (id == handlers.Count)
        {
          handlers.Add(handler);
          listens.Add(listen);
        }
        else
        {
          handlers[id] = handler;
          listens[id] = listen;
        }

        callback(id, null);
      };
    }

    // 发送一个包.
    public static bool Send(int id, Stream stream)
    {
      if (id >= handlers.Count || handlers[id] == null)
        return false;

      // Borrows a codec and copies the whole stream, from its current position, into the codec's
      // MemoryStream. It then sends the copy, resets the codec and returns it to the pool.
      var codec = codecs.Count == 0 ? new PackageCodec() : codecs.Pop();

      stream.Read(codec.Value);

      bool ret = codec.Write(handlers[id]);

      codec.Reset();
      codecs.Push(codec);

      return ret;
    }

    // 关闭某个连接
    public static void Close(int id)
    {
      // This only calls Close on the handler; the slot is cleared in the settings.events.close
      // handler, not here.
      if (id < handlers.Count && handlers[id] != null)
        handlers[id].Close();
    }

    // NetManager的包裹&回收
    class PackageNetManager : NetManager
    {
      public PackageNetManager(Settings settings) : base(settings) { }

      protected override Codec CreateCodec()
      {
        return codecs.Count == 0 ? new PackageCodec() : codecs.Pop();
      }

      protected override void ReleaseCodec(Codec codec)
      {
        codec.Reset();
        codecs.Push((PackageCodec)codec);
      }
    }

    // 数据编解码器
    class PackageCodec : Codec<MemoryStream>
    {
      static PackageCodec()
      {
        DefaultHandler += (handler, stream) =>
        {
          int id;

          if (indexs.TryGetValue(handler, out id))
          {
            // Rewinds the stream so the listener reads the message from its start, since the
            // codec's writes leave the position at the end.
            stream.Position = 0;
            listens[id].Message(id, stream);
          }
        };
      }

      public PackageCodec()
      {
        Value = new MemoryStream();
      }

      /// <summary>
      /// Scans bytes[offset, offset + length) for the first zero. Without one, the whole chunk is
      /// appended and true is returned. With one, the bytes before it are appended and split
      /// receives that count plus one, so the terminator is counted: offset 10, length 5 and a zero
      /// at bytes[12] append 2 bytes and call split(3).
      /// </summary>
      protected override bool Read(byte[] bytes, int offset, int length, Func<int, bool> split)
      {
        int? zeroAfterIndex = null;

        for (int i = offset; i < length + offset; ++i)
        {
          if (bytes[i] == 0)
          {
            zeroAfterIndex = i - offset;
            break;
          }
        }

        if (!zeroAfterIndex.HasValue)
        {
          Value.Write(bytes, offset, length);
          return true;
        }

        Value.Write(bytes, offset, zeroAfterIndex.Value);

        return split(zeroAfterIndex.Value + 1);
      }

      public override bool Write(NetHandler handler)
      {
        // Sends only the first Length bytes of the buffer, because GetBuffer can return an array
        // longer than the data, followed by a single 0 terminator.
        if (!handler.Send(
          BufferSegment.Make(Value.GetBuffer(), 0, (int)Value.Length),
          BufferSegment.Make((byte)0)))
        {
          return false;
        }

        return true;
      }

      public override void Reset()
      {
        base.Reset();
        // SetLength(0) empties the stream for reuse and also brings Position back to 0.
        Value.SetLength(0);
      }
    }

    // 网包的数据监听器
    [Export]
    public interface Listen
    {
      void Message(int id, Stream stream);
      void Close(int id);
    }

    // 网包的连接监听器
    [Export]
    public interface ConnectListen : Listen
    {
      /// <summary>
      /// Success passes the new id with a null errmsg; failure passes a null id with the error
      /// text.
      /// </summary>
      void Connect(int? id, string errmsg);
    }

    static Network()
    {
      var settings = new NetManager.Settings();

      // The listener is notified before the slot is cleared, so during its Close call handlers[id]
      // is still set and indexs still holds the handler.
      settings.events.close = (handler) =>
      {
        var id = indexs[handler];

        listens[id].Close(id);

        indexs.Remove(handler);
        handlers[id] = null;
        listens[id] = null;
        freelist.Push(id);
      };

      settings.events.exception = (handler, exception) =>
      {
        Log.Exception(exception);
      };

      manager = new PackageNetManager(settings);
      handlers = new List<NetHandler>();
      listens = new List<Listen>();
      indexs = new Dictionary<NetHandler, int>();
      freelist = new Stack<int>();
      codecs = new Stack<PackageCodec>();
    }
  }
}
