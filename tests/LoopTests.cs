/*
 * Checks the frame-driven loop: asyncable steps and sequences, awaiting them from tasks, idle
 * work, timers, and preferences that save on a pass. Frames.Run and Frames.Until pump the loop,
 * and the asserts between them show what runs at once and what waits for a pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Module;
using Xunit;

public class AsyncTests
{
  readonly List<string> log = new List<string>();

  /// <summary>
  /// Logs a, waits one idle pass, logs b, then runs work that either throws or finishes, and logs c
  /// only if the sequence goes on.
  /// </summary>
  IEnumerable<Asyncable> Steps(bool fail)
  {
    log.Add("a");
    yield return Idle.Wait();
    log.Add("b");
    yield return Asyncable.Create(work =>
    {
      if (fail)
        throw new InvalidOperationException("step");
      work();
    });
    log.Add("c");
  }

  [Fact]
  public void CreateRunsTheContinuationWhenTheWorkIsDone()
  {
    Work later = null;
    Exception error = new Exception("not ended");
    // ExecuteStep's callback waits for the work to finish, and a null exception means success;
    // error stays non-null until later() runs.
    Asyncable.Create(work => later = work).ExecuteStep(e => error = e);
    Assert.NotNull(error);
    later();
    Assert.Null(error);
  }

  [Fact]
  public void SequencesGoOnOrStopAtAFailure()
  {
    // Execute runs synchronously up to the first yield, so only "a" is logged before any frame
    // runs.
    Steps(false).Execute();
    Assert.Equal(new[] { "a" }, log);
    Frames.Run();
    Assert.Equal(new[] { "a", "b", "c" }, log);

    log.Clear();
    Exception error = null;
    // With true, the first failure ends the sequence and reaches the callback, so "c" is never
    // logged.
    Steps(true).ExecuteAsync(true).ExecuteStep(e => error = e);
    Frames.Run();
    Assert.Equal("step", error.Message);
    Assert.Equal(new[] { "a", "b" }, log);

    log.Clear();
    error = new Exception("not ended");
    // Without true, the failure is not reported and the sequence goes on to "c".
    Steps(true).ExecuteAsync().ExecuteStep(e => error = e);
    Frames.Run();
    Assert.Null(error);
    Assert.Equal(new[] { "a", "b", "c" }, log);
  }

  [Fact]
  public void AwaitResumesAfterTheStep()
  {
    var task = Awaited();
    Assert.False(task.IsCompleted);
    Frames.Until(() => task.IsCompleted);
    Assert.Equal(new[] { "before", "after" }, log);

    var failed = Failing();
    Frames.Until(() => failed.IsCompleted);
    // An awaited failure faults the task, whose AggregateException wraps the step's exception.
    Assert.Equal("step", failed.Exception.InnerException.Message);
  }

  async Task Awaited()
  {
    log.Add("before");
    await Timer.Sleep(0.01);
    log.Add("after");
  }

  async Task Failing()
  {
    await Steps(true).ExecuteAsync(true);
  }
}

public class IdleTests
{
  [Fact]
  public void AddRunsOnceOnTheNextPass()
  {
    int runs = 0;
    // Added work waits for a pass and then runs once, however many passes follow.
    Idle.Add(() => ++runs);
    Idle.Add(() => ++runs);
    Assert.Equal(0, runs);
    Frames.Run(3);
    Assert.Equal(2, runs);
  }
}

public class TimerTests
{
  [Fact]
  public void SleepWaitsItsSeconds()
  {
    var watch = Stopwatch.StartNew();
    bool done = false;
    Timer.Sleep(0.1).ExecuteStep(e => done = true);
    Frames.Until(() => done);
    Assert.InRange(watch.ElapsedMilliseconds, 100, 2000);
  }

  [Fact]
  public void OnceRunsOnceWithExpiredSet()
  {
    Timer seen = null;
    int runs = 0;
    var timer = Timer.Create(() =>
    {
      seen = Timer.Expired;
      ++runs;
    });
    // A timer made without an interval has NaN as its Time.
    Assert.True(double.IsNaN(timer.Time));
    timer.Start();
    Assert.True(timer.IsRunning);
    Frames.Until(() => runs == 1);
    Frames.Run(3);
    Assert.Equal(1, runs);
    Assert.Same(timer, seen);
    // Timer.Expired names the running timer only during its work and is null afterwards.
    Assert.Null(Timer.Expired);
    Assert.False(timer.IsRunning);
  }

  [Fact]
  public void WorkThatStartsItsTimerAgainRunsAgain()
  {
    int runs = 0;
    var timer = Timer.Create(() =>
    {
      // Starting Expired again from inside its own work schedules one more run, so this work runs
      // three times and then stops.
      if (++runs < 3)
        Timer.Expired.Start();
    });
    timer.Start();
    Frames.Until(() => runs == 3);
    Assert.False(timer.IsRunning);
  }

  [Fact]
  public void RepeatingRunsUntilStopped()
  {
    int runs = 0;
    var timer = Timer.Create(0.01, () => ++runs);
    Assert.Equal(0.01, timer.Time);
    timer.Start();
    Frames.Until(() => runs >= 3);
    Assert.True(timer.IsRunning);
    timer.Stop();
    Assert.False(timer.IsRunning);
    var before = runs;
    var watch = Stopwatch.StartNew();
    Frames.Until(() => watch.ElapsedMilliseconds > 100);
    Assert.Equal(before, runs);
  }

  [Fact]
  public void CreateAsyncRunsItsSteps()
  {
    var log = new List<string>();
    // A timer made by CreateAsync runs the whole step sequence, including the sequence's own
    // sleep.
    Timer.CreateAsync(() => Steps(log)).Start(0.01);
    Frames.Until(() => log.Count == 2);
    Assert.Equal(new[] { "first", "second" }, log);
  }

  static IEnumerable<Asyncable> Steps(List<string> log)
  {
    log.Add("first");
    yield return Timer.Sleep(0.01);
    log.Add("second");
  }
}

public class PreferencesTests
{
  [Fact]
  public void SetGetClearWithOneSaveAPass()
  {
    var file = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "PlayerPrefs.json");
    Preferences.Clear();
    Frames.Run();
    Preferences.Set("name", "zhang");
    // An empty string is stored as a value, distinct from a missing key, which reads as null.
    Preferences.Set("empty", "");
    Assert.True(Preferences.Has("name"));
    Assert.Equal("zhang", Preferences.Get("name"));
    Assert.Equal("", Preferences.Get("empty"));
    Assert.Null(Preferences.Get("none"));

    System.IO.File.Delete(file);
    Preferences.Set("empty", null);
    Assert.False(Preferences.Has("empty"));
    // Set does not write the file; it is written on the next pass, without removed keys.
    Assert.False(System.IO.File.Exists(file));
    Frames.Run();
    Assert.Contains("zhang", System.IO.File.ReadAllText(file));
    Assert.DoesNotContain("empty", System.IO.File.ReadAllText(file));

    System.IO.File.Delete(file);
    Frames.Run();
    Assert.False(System.IO.File.Exists(file));

    Preferences.Clear();
    Assert.False(Preferences.Has("name"));
  }
}
