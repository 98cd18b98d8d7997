namespace Module
{
  using UnityEngine;

  /// <summary>
  /// The look of an actor.
  /// </summary>
  public sealed class Model
  {
    /// <summary>
    /// The loaded model object, under the actor; null when none is loaded.
    /// </summary>
    public GameObject Display { get; internal set; }
  }
}
