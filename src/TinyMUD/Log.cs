/*
 * Writes an exception's full text, stack trace included, to standard error.
 */
namespace TinyMUD
{
  using System;

  public static class Log
  {
    public static void Exception(Exception exception)
    {
      Console.Error.WriteLine(exception);
    }
  }
}
