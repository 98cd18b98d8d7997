/*
 * Exposes the persistent writable path and forwards startup by name to Main.
 */
namespace Module
{
  using Bridge;

  [Export]
  public static class GameExt
  {
    public static readonly string WriteablePath = Path.Persistent;

    public static void Startup(string name)
    {
      Main.Startup(name);
    }
  }
}
