namespace TinyMUD
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Runtime.ExceptionServices;

  /// <summary>
  /// An asynchronous step: ExecuteStep runs it and calls cont once it has ended, with the exception
  /// that failed it or null.
  /// </summary>
  public abstract class Async
  {
    public abstract void ExecuteStep(Action<Exception> cont);

    /// <summary>
    /// A step that runs action, which calls its argument when the work is done; a throwing action
    /// fails the step.
    /// </summary>
    public static Async Create(Action<Action> action)
    {
      return new Step(action);
    }

    public static Async<T> Create<T>(Action<Action<T>> action)
    {
      return new Async<T>(action);
    }

    /// <summary>
    /// Runs the step without waiting for it; a failure is logged.
    /// </summary>
    public void Execute()
    {
      ExecuteStep(e =>
      {
        if (e != null)
          Log.Exception(e);
      });
    }

    public Awaiter GetAwaiter()
    {
      return new Awaiter(this);
    }

    sealed class Step : Async
    {
      readonly Action<Action> action;

      public Step(Action<Action> action)
      {
        this.action = action;
      }

      public override void ExecuteStep(Action<Exception> cont)
      {
        bool done = false;
        try
        {
          action(() =>
          {
            done = true;
            cont(null);
          });
        }
        catch (Exception e)
        {
          // A failure in what runs after the step is not the step's.
          if (done)
            throw;
          cont(e);
        }
      }
    }

    /// <summary>
    /// Runs its steps one after another; a failed step ends the sequence with that failure when
    /// failOnError, else it is logged and the next step runs.
    /// </summary>
    internal sealed class Sequence : Async
    {
      readonly IEnumerable<Async> steps;
      readonly bool failOnError;

      public Sequence(IEnumerable<Async> steps, bool failOnError)
      {
        this.steps = steps;
        this.failOnError = failOnError;
      }

      public override void ExecuteStep(Action<Exception> cont)
      {
        Next(steps.GetEnumerator(), cont);
      }

      void Next(IEnumerator<Async> step, Action<Exception> cont)
      {
        bool more;
        try
        {
          more = step.MoveNext();
        }
        catch (Exception e)
        {
          cont(e);
          return;
        }

        if (!more)
        {
          cont(null);
          return;
        }

        step.Current.ExecuteStep(e =>
        {
          if (e != null)
          {
            if (failOnError)
            {
              cont(e);
              return;
            }
            Log.Exception(e);
          }
          Next(step, cont);
        });
      }
    }

    /// <summary>
    /// Lets C# await a step: the code after the await runs as its continuation.
    /// </summary>
    public sealed class Awaiter : INotifyCompletion
    {
      readonly Async async;
      Exception error;

      internal Awaiter(Async async)
      {
        this.async = async;
      }

      public bool IsCompleted { get { return false; } }

      public void OnCompleted(Action continuation)
      {
        async.ExecuteStep(e =>
        {
          error = e;
          continuation();
        });
      }

      public void GetResult()
      {
        if (error != null)
          ExceptionDispatchInfo.Capture(error).Throw();
      }
    }
  }

  /// <summary>
  /// A step that ends with a value, kept in Value.
  /// </summary>
  public sealed class Async<T> : Async
  {
    readonly Action<Action<T>> action;

    public T Value;

    internal Async(Action<Action<T>> action)
    {
      this.action = action;
    }

    public override void ExecuteStep(Action<Exception> cont)
    {
      Create(done => action(value =>
      {
        Value = value;
        done();
      })).ExecuteStep(cont);
    }
  }

  public static class AsyncExtensions
  {
    /// <summary>
    /// Starts the steps in sequence without waiting for them.
    /// </summary>
    public static void Execute(this IEnumerable<Async> steps)
    {
      steps.ExecuteAsync().Execute();
    }

    public static Async ExecuteAsync(this IEnumerable<Async> steps)
    {
      return steps.ExecuteAsync(false);
    }

    public static Async ExecuteAsync(this IEnumerable<Async> steps, bool failOnError)
    {
      return new Async.Sequence(steps, failOnError);
    }
  }
}
