// Stand-in for the Unity engine's objects: Object, GameObject, Component, MonoBehaviour and the
// live-object list. No rendering or physics; only the members that the project calls.
namespace UnityEngine
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;

  public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2 }

  public class Object
  {
    public string name { get; set; }
    public HideFlags hideFlags { get; set; }

    public static void DontDestroyOnLoad(Object target)
    {
      ((target as Component)?.gameObject ?? (GameObject)target).kept = true;
    }

    public static void DestroyImmediate(Object target)
    {
      if (target is Component component)
      {
        component.gameObject.components.Remove(component);
        return;
      }

      var gameObject = (GameObject)target;
      gameObject.transform.parent = null;
      gameObject.Drop();
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
      return GameObject.live.Where(o => o.activeInHierarchy)
        .SelectMany(o => o.components.Prepend<Object>(o)).OfType<T>().ToArray();
    }

    /// <summary>
    /// Copies a GameObject (a prefab or a live one) under parent, keeping its local placement.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
      var copy = ((GameObject)(Object)original).Copy(parent);
      copy.name += "(Clone)";
      return (T)(Object)copy;
    }
  }

  public sealed class GameObject : Object
  {
    internal static readonly List<GameObject> live = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();
    internal bool kept, alive;

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf { get; private set; } = true;

    public bool activeInHierarchy
    {
      get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    public GameObject(string name) : this(name, true) { }

    /// <summary>
    /// A GameObject that is not live stands for a prefab: it is in no scene and wakes nothing.
    /// </summary>
    internal GameObject(string name, bool alive)
    {
      this.name = name;
      this.alive = alive;
      if (alive)
        live.Add(this);
      transform = new Transform { gameObject = this };
      components.Add(transform);
    }

    /// <summary>
    /// Only the flag changes in this stub; Unity also sends OnEnable or OnDisable, and wakes
    /// components that were added while the object was inactive.
    /// </summary>
    public void SetActive(bool value) { activeSelf = value; }

    public T AddComponent<T>() where T : Component, new()
    {
      var component = new T { gameObject = this };
      components.Add(component);
      if (alive && activeInHierarchy)
        component.OnAdded();
      return component;
    }

    public T GetComponent<T>() where T : class
    {
      return components.OfType<T>().FirstOrDefault();
    }

    public T[] GetComponentsInChildren<T>() where T : class
    {
      // Unlike Unity, whose default leaves out inactive children, this stub also returns
      // components on inactive objects.
      return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    internal GameObject Copy(Transform parent)
    {
      var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
      copy.transform.parent = parent;
      copy.transform.localPosition = transform.localPosition;
      copy.transform.localEulerAngles = transform.localEulerAngles;
      copy.transform.localScale = transform.localScale;
      // Unity's Instantiate clones every component, but this stub copies only placement, layer,
      // active state and particle systems with their duration.
      foreach (var particle in components.OfType<ParticleSystem>())
        copy.AddComponent<ParticleSystem>().duration = particle.duration;
      foreach (var child in transform.children.ToArray())
        child.gameObject.Copy(copy.transform);
      return copy;
    }

    internal void Drop()
    {
      alive = false;
      live.Remove(this);
      foreach (var child in transform.children)
        child.gameObject.Drop();
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return gameObject.transform; } }

    internal virtual void OnAdded() { }
  }

  /// <summary>
  /// Awake when added, Start once before the first Update, then Update and its coroutines every
  /// frame; the messages are found by name, as the engine does.
  /// </summary>
  public class MonoBehaviour : Component
  {
    readonly List<IEnumerator> routines = new List<IEnumerator>();
    bool started;

    public void StartCoroutine(IEnumerator routine)
    {
      if (routine.MoveNext())
        routines.Add(routine);
    }

    internal override void OnAdded() { Send("Awake"); }

    internal void Step()
    {
      if (!started)
      {
        started = true;
        Send("Start");
      }
      Send("Update");
      // Every yielded value waits exactly one step here, whereas Unity honours what is yielded,
      // such as waiting for seconds or for the end of the frame.
      routines.RemoveAll(routine => !routine.MoveNext());
    }

    void Send(string message)
    {
      GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
        ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
  }

  public sealed class WaitForEndOfFrame { }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExecuteInEditMode : Attribute { }
}
