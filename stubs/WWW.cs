// Stand-in for the Unity engine's WWW: a real HTTP GET, run on another thread.
namespace UnityEngine
{
  using System;
  using System.Net.Http;
  using System.Threading.Tasks;

  public sealed class WWW : IDisposable
  {
    static readonly HttpClient http = new HttpClient();
    readonly Task request;

    public WWW(string url)
    {
      request = Task.Run(async () =>
      {
        try
        {
          using (var response = await http.GetAsync(url))
          {
            bytes = await response.Content.ReadAsByteArrayAsync();
            if (!response.IsSuccessStatusCode)
              error = (int)response.StatusCode + " " + response.ReasonPhrase;
          }
        }
        catch (Exception e)
        {
          error = e.Message;
        }
      });
    }

    public bool isDone { get { return request.IsCompleted; } }

    /// <summary>
    /// The body; null when no answer came.
    /// </summary>
    public byte[] bytes { get; private set; }

    /// <summary>
    /// Null on success, else the HTTP status or what failed.
    /// </summary>
    public string error { get; private set; }

    public void Dispose() { }
  }
}
