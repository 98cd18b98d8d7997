namespace Module
{
  public static class Resource
  {
    public delegate void Callback(UnityEngine.Object asset);

    /// <summary>
    /// The engine's resource at name, or null.
    /// </summary>
    public static UnityEngine.Object Load(string name)
    {
      return UnityEngine.Resources.Load(name);
    }
  }
}
