namespace Module
{
  using UnityEngine;

  /// <summary>
  /// A prefab played in the scene; it plays while any of its particle systems plays.
  /// </summary>
  public sealed class Motion
  {
    private readonly GameObject gameObject;

    private Motion(GameObject gameObject)
    {
      this.gameObject = gameObject;
    }

    /// <summary>
    /// The prefab at path instantiated under parent; null when there is none.
    /// </summary>
    public static Motion Load(string path, Transform parent)
    {
      var prefab = Resources.Load<GameObject>(path);
      return prefab == null ? null : new Motion(Object.Instantiate(prefab, parent));
    }

    /// <summary>
    /// Plays the motion on target.
    /// </summary>
    public void Start(GameObject target)
    {
      gameObject.transform.parent = target.transform;
      foreach (var particle in gameObject.GetComponentsInChildren<ParticleSystem>())
        particle.Play();
    }

    public bool IsPlaying()
    {
      foreach (var particle in gameObject.GetComponentsInChildren<ParticleSystem>())
      {
        if (particle.isPlaying)
          return true;
      }
      return false;
    }

    public void Stop()
    {
      foreach (var particle in gameObject.GetComponentsInChildren<ParticleSystem>())
        particle.Stop();
    }
  }
}
