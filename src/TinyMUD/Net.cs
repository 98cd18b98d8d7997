namespace TinyMUD
{
  using System;
  using System.Collections.Generic;
  using System.Net.Sockets;
  using System.Threading;
  using System.Threading.Tasks;

  public struct BufferSegment
  {
    public byte[] Bytes;
    public int Offset;
    public int Count;

    public static BufferSegment Make(byte[] bytes, int offset, int count)
    {
      return new BufferSegment { Bytes = bytes, Offset = offset, Count = count };
    }

    public static BufferSegment Make(byte value)
    {
      return Make(new[] { value }, 0, 1);
    }
  }

  /// <summary>
  /// Turns the bytes of a connection into packets, and a packet into bytes.
  /// </summary>
  public abstract class Codec
  {
    /// <summary>
    /// Takes bytes read from the connection; split(n) says that the packet ends after n of them.
    /// False closes the connection.
    /// </summary>
    protected abstract bool Read(byte[] bytes, int offset, int length, Func<int, bool> split);

    public abstract bool Write(NetHandler handler);

    public virtual void Reset() { }

    internal bool Decode(byte[] bytes, int offset, int length, Func<int, bool> split)
    {
      return Read(bytes, offset, length, split);
    }

    internal abstract void Dispatch(NetHandler handler);
  }

  /// <summary>
  /// A codec whose packet is Value; every finished packet goes to DefaultHandler.
  /// </summary>
  public abstract class Codec<T> : Codec
  {
    public static Action<NetHandler, T> DefaultHandler;

    public T Value;

    internal override void Dispatch(NetHandler handler)
    {
      if (DefaultHandler != null)
        DefaultHandler(handler, Value);
    }
  }

  /// <summary>
  /// TCP connections. Each connection reads into a codec from CreateCodec; a finished packet is
  /// handed on, its codec given back through ReleaseCodec and a new one taken. Every callback
  /// (connect, packet, close, exception) runs inside a Loop pass.
  /// </summary>
  public abstract class NetManager
  {
    public sealed class Settings
    {
      public readonly Events events = new Events();

      public sealed class Events
      {
        public Action<NetHandler> close;
        public Action<NetHandler, Exception> exception;
      }
    }

    readonly Settings settings;

    protected NetManager(Settings settings)
    {
      this.settings = settings;
    }

    protected abstract Codec CreateCodec();
    protected abstract void ReleaseCodec(Codec codec);

    /// <summary>
    /// hostport is "host:port".
    /// </summary>
    public void Connect(string hostport, int timeout, Action<NetHandler, Exception> callback)
    {
      int colon = hostport.LastIndexOf(':');
      Connect(hostport.Substring(0, colon), int.Parse(hostport.Substring(colon + 1)), timeout, callback);
    }

    /// <summary>
    /// callback gets the connection, or the exception when it could not be made within timeout
    /// ms; a failed connect raises no close.
    /// </summary>
    public void Connect(string host, int port, int timeout, Action<NetHandler, Exception> callback)
    {
      var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
      Task.Run(async () =>
      {
        try
        {
          using (var cancel = new CancellationTokenSource(timeout))
            await socket.ConnectAsync(host, port, cancel.Token);
        }
        catch (Exception e)
        {
          socket.Dispose();
          Loop.Idle(() => callback(null, e));
          return;
        }

        Loop.Idle(() =>
        {
          var handler = new NetHandler(this, socket, CreateCodec());
          callback(handler, null);
          Task.Run(handler.Receive);
        });
      });
    }

    internal void Feed(NetHandler handler, byte[] bytes)
    {
      int offset = 0;
      while (!handler.closed && offset < bytes.Length)
      {
        int used = 0;
        var codec = handler.codec;
        bool ok = codec.Decode(bytes, offset, bytes.Length - offset, n =>
        {
          used = n;
          codec.Dispatch(handler);
          ReleaseCodec(codec);
          handler.codec = CreateCodec();
          return true;
        });

        if (!ok)
        {
          handler.Close();
          return;
        }
        if (used == 0)
          return;
        offset += used;
      }
    }

    internal void Fail(NetHandler handler, Exception exception)
    {
      if (handler.closed)
        return;
      if (settings.events.exception != null)
        settings.events.exception(handler, exception);
      handler.Close();
    }

    internal void Closed(NetHandler handler)
    {
      ReleaseCodec(handler.codec);
      handler.codec = null;
      if (settings.events.close != null)
        settings.events.close(handler);
    }
  }

  /// <summary>
  /// One connection.
  /// </summary>
  public sealed class NetHandler
  {
    readonly NetManager manager;
    readonly Socket socket;
    internal Codec codec;
    internal volatile bool closed;

    internal NetHandler(NetManager manager, Socket socket, Codec codec)
    {
      this.manager = manager;
      this.socket = socket;
      this.codec = codec;
    }

    /// <summary>
    /// Sends the segments in order; false when the connection is closed or the send failed.
    /// </summary>
    public bool Send(params BufferSegment[] segments)
    {
      if (closed)
        return false;

      var buffers = new List<ArraySegment<byte>>();
      foreach (var segment in segments)
        buffers.Add(new ArraySegment<byte>(segment.Bytes, segment.Offset, segment.Count));

      try
      {
        socket.Send(buffers);
        return true;
      }
      catch (Exception e)
      {
        manager.Fail(this, e);
        return false;
      }
    }

    /// <summary>
    /// Closes the connection and raises the close event, once.
    /// </summary>
    public void Close()
    {
      if (closed)
        return;
      closed = true;
      try
      {
        socket.Shutdown(SocketShutdown.Both);
      }
      catch (SocketException) { }
      socket.Dispose();
      manager.Closed(this);
    }

    internal async Task Receive()
    {
      var buffer = new byte[8192];
      while (true)
      {
        int n;
        try
        {
          n = await socket.ReceiveAsync(buffer, SocketFlags.None);
        }
        catch (Exception e)
        {
          Loop.Idle(() => manager.Fail(this, e));
          return;
        }

        if (n == 0)
        {
          Loop.Idle(Close);
          return;
        }

        var bytes = new byte[n];
        Buffer.BlockCopy(buffer, 0, bytes, 0, n);
        Loop.Idle(() => manager.Feed(this, bytes));
      }
    }
  }
}
