/*
 * Downloads URLs with UnityEngine.WWW, at most three at a time; further requests wait in a FIFO
 * queue. Each download is checked on the ticks of a pooled Clock<CheckClock> with Time 200. When a
 * download is done, its clock is stopped and recycled, the next queued request starts, and then
 * the callback receives the bytes and the error text.
 */
namespace Module
{
	using System.Collections.Generic;
  using TinyMUD;
  using UnityEngine;

	[Export]
	public static class WWW
	{
    public delegate void Callback(byte[] bytes, string errmsg);

    static byte[] content;
    static string error;

    // 同时下载3个文件是较为理性的做法.
    struct CheckClock
    {
      public UnityEngine.WWW www;
      public Callback callbck;
    }

    readonly static Stack<Clock<CheckClock>> clocks = new Stack<Clock<CheckClock>>();

    public static void Get(string url, Callback callback)
    {
      if (running >= 3)
      {
        queue.Enqueue(new QueueParam { url = url, callback = callback });
        return;
      }

      ++running;

      var clock = clocks.Count == 0 ? new Clock<CheckClock>((c) =>
      {
        if (c.Value.www.isDone)
        {
          var callbck = c.Value.callbck;
          var bytes = c.Value.www.bytes;
          var errmsg = c.Value.www.error;

          // The bytes, error and callback are read out before Dispose, and the fields are cleared
          // so the pooled clock holds no references.
          c.Value.www.Dispose();
          c.Value.www = null;
          c.Value.callbck = null;
          c.Stop();
          clocks.Push(c);

          // The running count is decremented and the queue advances before the callback runs.
          if (--running < 3 && queue.Count != 0)
          {
            QueueParam queueParam = queue.Dequeue();
            Get(queueParam.url, queueParam.callback);
          }

          callbck(bytes, errmsg);
        }
      })
      { Time = 200 } : clocks.Pop();

      clock.Value.www = new UnityEngine.WWW(url);
      clock.Value.callbck = callback;
      clock.Start();
    }

    public static void Get(string url, Work work)
    {
      Get(url, (bytes, errmsg) =>
      {
        // Content and Error hold the result only while work runs, and are reset to null
        // afterwards.
        content = bytes;
        error = errmsg;
        work();
        content = null;
        error = null;
      });
    }

    public static Asyncable Get(string url)
    {
      return new Asyncable(Async.Create(callback =>
      {
        Get(url, () => callback());
      }));
    }

    struct QueueParam
    {
      public string url;
      public Callback callback;
    }

    readonly static Queue<QueueParam> queue = new Queue<QueueParam>();
    static int running = 0;

    public static byte[] Content { get { return content; } }
    public static string Error { get { return error; } }
  }
}
