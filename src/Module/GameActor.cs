namespace Module
{
  using UnityEngine;

  /// <summary>
  /// An entity whose look is the model that its define names; pooled through Pool.
  /// </summary>
  public abstract class GameActor : Entity, Pool.Resetable
  {
    /// <summary>
    /// Gives the define of a resource id: the resource path of the actor's model.
    /// </summary>
    public delegate string DefineFind(int resid);

    protected string define;

    protected readonly Model Model = new Model();

    /// <summary>
    /// Loads the model of define under the actor.
    /// </summary>
    public void Load(int id)
    {
      Load(define);
    }

    protected override void Load(string path)
    {
      var prefab = Resources.Load<GameObject>(path);
      Model.Display = prefab == null ? null : Object.Instantiate(prefab, transform);
    }

    protected override void Load(string path, Work complete)
    {
      Load(path);
      complete();
    }

    /// <summary>
    /// Drops the model; the actor can always be reused.
    /// </summary>
    protected override bool Reset()
    {
      if (Model.Display != null)
        Object.DestroyImmediate(Model.Display);
      Model.Display = null;
      return true;
    }

    bool Pool.Resetable.Reset()
    {
      return Reset();
    }
  }
}
