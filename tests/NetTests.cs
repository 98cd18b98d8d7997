/*
 * Tests the socket and HTTP clients against real loopback servers. NetworkTests accepts one peer
 * on a TcpListener and uses a recording listener to check zero-terminated packets both ways,
 * closes from either side and refused connects. WWWTests runs a small HTTP server on background
 * tasks to check the three Get forms and the limit of three requests in flight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Module;
using Xunit;

public class NetworkTests : IDisposable
{
  /// <summary>
  /// Port 0 lets the system pick a free port, which is read back through Port.
  /// </summary>
  readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
  readonly Listener listener = new Listener();

  public NetworkTests() { server.Start(); }
  public void Dispose() { server.Stop(); }

  int Port { get { return ((IPEndPoint)server.LocalEndpoint).Port; } }

  class Listener : Network.ConnectListen
  {
    public int? Id;
    public string Error;
    public readonly List<string> Messages = new List<string>();
    public readonly List<int> Closed = new List<int>();

    /// <summary>
    /// A null error becomes "", so waiting for Error != null waits for either outcome.
    /// </summary>
    public void Connect(int? id, string errmsg) { Id = id; Error = errmsg ?? ""; }
    public void Message(int id, Stream stream) { Messages.Add(new StreamReader(stream).ReadToEnd()); }
    public void Close(int id) { Closed.Add(id); }
  }

  [Fact]
  public void PacketsBothWaysSplitOnZero()
  {
    Network.Connect("127.0.0.1:" + Port, listener);
    using (var peer = server.AcceptSocket())
    {
      Frames.Until(() => listener.Id != null);
      int id = listener.Id.Value;

      // Send appends a zero byte, so "hello" arrives as 6 bytes.
      Assert.True(Network.Send(id, new MemoryStream(Encoding.UTF8.GetBytes("hello"))));
      var received = new byte[6];
      for (int n = 0; n < 6;)
        n += peer.Receive(received, n, 6 - n, SocketFlags.None);
      Assert.Equal("hello\0", Encoding.UTF8.GetString(received));

      peer.Send(Encoding.UTF8.GetBytes("one\0two\0"));
      Frames.Until(() => listener.Messages.Count == 2);
      // "thr" has no terminator, so it stays buffered across frames until "ee\0" completes
      // "three".
      peer.Send(Encoding.UTF8.GetBytes("thr"));
      Thread.Sleep(50);
      Frames.Run(2);
      peer.Send(Encoding.UTF8.GetBytes("ee\0"));
      Frames.Until(() => listener.Messages.Count == 3);
      Assert.Equal(new[] { "one", "two", "three" }, listener.Messages);

      peer.Shutdown(SocketShutdown.Both);
      // A shutdown by the peer reports Close once, and later frames add no second report.
      Frames.Until(() => listener.Closed.Count == 1);
      Frames.Run(3);
      Assert.Equal(new[] { id }, listener.Closed);
      Assert.False(Network.Send(id, new MemoryStream(new byte[1])));
    }
  }

  [Fact]
  public void CloseByHostAndPort()
  {
    Network.Connect("127.0.0.1", Port, listener);
    using (var peer = server.AcceptSocket())
    {
      Frames.Until(() => listener.Id != null);
      Network.Close(listener.Id.Value);
      // Closing locally reports Close at once, and the peer reads 0 bytes, which marks the end of
      // the stream.
      Assert.Equal(new[] { listener.Id.Value }, listener.Closed);
      Assert.Equal(0, peer.Receive(new byte[1]));
      Frames.Run(3);
      Assert.Single(listener.Closed);
    }
  }

  [Fact]
  public void RefusedConnectGivesNoIdAndAnError()
  {
    int port = Port;
    server.Stop();
    // The listener was stopped, so the port refuses the connection: the callback gets no id and a
    // message, and Close is never reported.
    Network.Connect("127.0.0.1", port, listener);
    Frames.Until(() => listener.Error != null);
    Assert.Null(listener.Id);
    Assert.NotEqual("", listener.Error);
    Assert.Empty(listener.Closed);
  }

  [Fact]
  public void AwaitableConnectGivesConnectionOrError()
  {
    var connected = Connect("127.0.0.1:" + Port);
    using (var peer = server.AcceptSocket())
    {
      Frames.Until(() => connected.IsCompleted);
      Assert.NotNull(awaitedId);
      Assert.Null(awaitedError);
      // Network.Connection and Network.Error are read right after the await; outside it,
      // Connection reads as null.
      Assert.Null(Network.Connection);
    }

    int port = Port;
    server.Stop();
    var refused = Connect("127.0.0.1:" + port);
    Frames.Until(() => refused.IsCompleted);
    Assert.Null(awaitedId);
    Assert.NotNull(awaitedError);
  }

  int? awaitedId;
  string awaitedError;

  async Task Connect(string hostport)
  {
    // The cast picks the Network.Listen overload, which can be awaited.
    await Network.Connect(hostport, (Network.Listen)listener);
    awaitedId = Network.Connection;
    awaitedError = Network.Error;
  }
}

public class WWWTests : IDisposable
{
  readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
  readonly SemaphoreSlim slow = new SemaphoreSlim(0);
  int requests;

  public WWWTests()
  {
    server.Start();
    // The accept loop ends when Dispose stops the listener, which throws the SocketException
    // caught below.
    Task.Run(() =>
    {
      try
      {
        while (true)
        {
          var client = server.AcceptTcpClient();
          Task.Run(() => Serve(client));
        }
      }
      catch (SocketException) { }
    });
  }

  public void Dispose()
  {
    slow.Release(10);
    server.Stop();
  }

  void Serve(TcpClient client)
  {
    using (client)
    {
      var stream = client.GetStream();
      var reader = new StreamReader(stream);
      // The path is the second word of the request line, and the headers are skipped up to the
      // blank line.
      var path = reader.ReadLine().Split(' ')[1];
      while (!string.IsNullOrEmpty(reader.ReadLine())) { }
      Interlocked.Increment(ref requests);
      if (path == "/slow")
        slow.Wait();
      var status = path == "/missing" ? "404 Not Found" : "200 OK";
      // The body echoes the path and gives its length as Content-Length; only /missing gets a 404.
      var answer = "HTTP/1.1 " + status + "\r\nContent-Length: " + path.Length + "\r\nConnection: close\r\n\r\n" + path;
      stream.Write(Encoding.ASCII.GetBytes(answer));
    }
  }

  string Url(string path) { return "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + path; }

  [Fact]
  public void GetInThreeForms()
  {
    string text = null, error = "none";
    WWW.Get(Url("/a"), (bytes, errmsg) =>
    {
      text = Encoding.ASCII.GetString(bytes);
      error = errmsg;
    });
    Frames.Until(() => text != null);
    Assert.Equal("/a", text);
    Assert.Null(error);

    text = null;
    WWW.Get(Url("/missing"), () =>
    {
      text = Encoding.ASCII.GetString(WWW.Content);
      error = WWW.Error;
    });
    Frames.Until(() => text != null);
    Assert.StartsWith("404", error);
    Assert.Null(WWW.Content);

    bool done = false;
    WWW.Get(Url("/b")).ExecuteStep(e => done = true);
    Frames.Until(() => done);
  }

  [Fact]
  public void AFourthRequestWaitsForOneOfThree()
  {
    int finished = 0;
    string fourth = null;
    for (int i = 0; i < 3; ++i)
      WWW.Get(Url("/slow"), (bytes, errmsg) => ++finished);
    WWW.Get(Url("/fourth"), (bytes, errmsg) => fourth = Encoding.ASCII.GetString(bytes));

    // Three /slow requests stay open on the server, and after 300 ms and five frames the fourth
    // has still not been sent.
    Frames.Until(() => requests == 3);
    Thread.Sleep(300);
    Frames.Run(5);
    Assert.Equal(3, requests);
    Assert.Null(fourth);

    slow.Release();
    Frames.Until(() => fourth != null);
    Assert.Equal(1, finished);
    slow.Release(2);
    Frames.Until(() => finished == 3);
  }
}
