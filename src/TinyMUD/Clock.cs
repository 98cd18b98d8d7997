namespace TinyMUD
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;

  /// <summary>
  /// A timer that fires inside a loop pass once it is due. Time is the repeat interval in ms; a
  /// negative Time fires once, and the clock stops before its Timeout runs.
  /// </summary>
  public class Clock
  {
    static readonly Stopwatch watch = Stopwatch.StartNew();
    static readonly List<Clock> clocks = new List<Clock>();
    long due;

    public int Time = -1;

    public bool IsRunning { get; private set; }

    /// <summary>
    /// Fires after Time ms.
    /// </summary>
    public void Start()
    {
      Start(Time);
    }

    /// <summary>
    /// Fires after ms; a running clock is moved to the new time.
    /// </summary>
    public void Start(int ms)
    {
      due = watch.ElapsedMilliseconds + ms;
      if (!IsRunning)
      {
        IsRunning = true;
        clocks.Add(this);
      }
    }

    public void Stop()
    {
      if (IsRunning)
      {
        IsRunning = false;
        clocks.Remove(this);
      }
    }

    protected virtual void Timeout() { }

    internal static void Tick()
    {
      long now = watch.ElapsedMilliseconds;
      foreach (var clock in clocks.ToArray())
      {
        if (!clock.IsRunning || clock.due > now)
          continue;

        if (clock.Time < 0)
          clock.Stop();
        else
          clock.due = now + clock.Time;

        try
        {
          clock.Timeout();
        }
        catch (Exception e)
        {
          Log.Exception(e);
        }
      }
    }
  }

  public class Clock<T> : Clock
  {
    readonly Action<Clock<T>> callback;

    public T Value;

    public Clock(Action<Clock<T>> callback)
    {
      this.callback = callback;
    }

    protected override void Timeout()
    {
      callback(this);
    }
  }
}
