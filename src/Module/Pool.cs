namespace Module
{
  using System.Collections.Generic;

  /// <summary>
  /// Free lists, one a type. An object goes back to its list only when its Reset answers true.
  /// </summary>
  public static class Pool
  {
    public interface Resetable
    {
      bool Reset();
    }

    public abstract class Resetable<T> where T : Resetable<T>, new()
    {
      static readonly Stack<T> free = new Stack<T>();

      public static T Acquire()
      {
        return free.Count == 0 ? new T() : free.Pop();
      }

      public void Release()
      {
        if (Reset())
          free.Push((T)this);
      }

      protected abstract bool Reset();
    }

    public static T Acquire<T>() where T : class, Resetable, new()
    {
      return Free<T>.list.Count == 0 ? new T() : Free<T>.list.Pop();
    }

    public static void Release<T>(T item) where T : class, Resetable
    {
      if (item.Reset())
        Free<T>.list.Push(item);
    }

    static class Free<T>
    {
      public static readonly Stack<T> list = new Stack<T>();
    }
  }
}
