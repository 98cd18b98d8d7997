namespace TinyMUD
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;

  /// <summary>
  /// The main loop. Each pass runs, on the caller's thread: the Idle actions queued before it, the
  /// due clocks, the finished Waits, then every RunAlways entry in name order. A failing action is
  /// logged and the pass goes on.
  /// </summary>
  public static class Loop
  {
    static readonly SortedDictionary<string, Action> always = new SortedDictionary<string, Action>(StringComparer.Ordinal);
    static readonly List<KeyValuePair<AsyncOperation, Action>> waits = new List<KeyValuePair<AsyncOperation, Action>>();
    static readonly object sync = new object();
    static List<Action> idles = new List<Action>();
    static List<Action> running = new List<Action>();

    public static void RunAlways(string name, Action action)
    {
      always[name] = action;
    }

    /// <summary>
    /// Runs action once on the next pass; callable from any thread.
    /// </summary>
    public static void Idle(Action action)
    {
      lock (sync)
        idles.Add(action);
    }

    /// <summary>
    /// Runs action once, in the first pass that finds operation done.
    /// </summary>
    public static void Wait(AsyncOperation operation, Action action)
    {
      waits.Add(new KeyValuePair<AsyncOperation, Action>(operation, action));
    }

    /// <summary>
    /// One pass; the boot component calls it every frame.
    /// </summary>
    public static void Update()
    {
      lock (sync)
      {
        var queued = idles;
        idles = running;
        running = queued;
      }
      foreach (var action in running)
        Run(action);
      running.Clear();

      Clock.Tick();

      for (int i = 0; i < waits.Count; ++i)
      {
        if (waits[i].Key.isDone)
        {
          var action = waits[i].Value;
          waits.RemoveAt(i--);
          Run(action);
        }
      }

      foreach (var action in always.Values.ToArray())
        Run(action);
    }

    static void Run(Action action)
    {
      try
      {
        action();
      }
      catch (Exception e)
      {
        Log.Exception(e);
      }
    }
  }
}
