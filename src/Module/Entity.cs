/*
 * Base for scene objects that each own a GameObject with a hidden SelfImpl component pointing back
 * to the Entity, so code holding only the GameObject can reach it through Self. Entity<T> adds a
 * cache per type, keyed by load path. Create pops a cached instance and moves it, or constructs a
 * new T and calls Load. Release, reached through Destroy, asks Reset whether to park the instance
 * under an inactive persistent holder and push it to the cache, or to destroy its GameObject. A
 * scene load discards that type's holder and cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Module
{
	[Export]
	public abstract class Entity {
		
		[NotExport]
		public Transform transform{get;private set;}
		[NotExport]
		public GameObject gameObject{get;private set;}
		
		public float Scale{
			get {
				Vector3 scale = transform.localScale;
				// Averages the three axes: after the setter it equals the set value, and a
				// non-uniform (1, 2, 3) reads as 2.
				return (scale.x + scale.y + scale.z) / 3f;
			}
			set{
				transform.localScale = new Vector3(value, value, value);
			}
		}
		
		public void Position(float x, float y, float z)
		{
			// Local, relative to the parent, while Create sets world position.
			transform.localPosition = new Vector3(x, y, z);
		}
		
		public void Position(out float x, out float y, out float z)
		{
			Vector3 position = transform.localPosition;
			x = position.x;
			y = position.y;
			z = position.z;
		}

		public void EulerAngles(float x,float y,float z)
		{
			transform.localEulerAngles = new Vector3(x, y, z);
		}

		public void EulerAngles(out float x, out float y, out float z)
		{
			// Unity reports angles in [0, 360), so a value set as -90 reads back as 270.
			Vector3 rotation = transform.localEulerAngles;
			x = rotation.x;
			y = rotation.y;
			z = rotation.z;
		}
		
		public void Destroy()
		{
			// May pool the object rather than destroy it, depending on Reset.
			Release();
		}

		protected static GameObject FreeList = null;

		protected abstract void Load(string path);
		protected abstract void Load(string path, Work complete);
		protected abstract bool Reset();
		protected abstract void Release();

		/// <summary>
		/// Runs before the object initializer in Create, so the transform exists when Create sets
		/// path and position.
		/// </summary>
		protected Entity() {
			gameObject = new GameObject("Entity");
			transform = gameObject.transform;
			SelfImpl self = gameObject.AddComponent<SelfImpl>();
			self.hideFlags |= HideFlags.HideInInspector;
			self._Entity = this;
		}

		public abstract class Self : MonoBehaviour {
			public abstract Entity Entity{
				get;
			}
		}


		private class SelfImpl : Self {
			public Entity _Entity;
			public override Entity Entity {
				get {
					return _Entity;
				}
			}
		}

		/// <summary>
		/// Pooled wrapper whose action delegate is built once per instance; running it calls work
		/// and then releases the wrapper, so each acquisition should be queued only once.
		/// </summary>
		protected class WorkAction : Pool.Resetable<WorkAction> {
			public Work work;
			public readonly Action action;
			public WorkAction() {
				this.action = () => {
					work();
					Release();
				};
			}
			protected override bool Reset() {
				work = null;
				return true;
			}
		}
	}

	public abstract class Entity<T> : Entity where T:Entity<T>,new() {

		/// <summary>
		/// A static constructor runs once for each closed type T, so each entity type subscribes
		/// its own scene-load cleanup.
		/// </summary>
		static Entity() {
			Game.OnSceneLoad += () => {
				if(hide != null) {
					// Destroying the holder also destroys every cached child, and clearing dict
					// drops references to them.
					UnityEngine.Object.DestroyImmediate(hide);
					hide = null;
					dict.Clear();
				}
			};
		}

		public static readonly Dictionary<string, Stack<T>> dict = new Dictionary<string, Stack<T>>();
		private static GameObject hide = null;
		[NotExport]
		public static T Create(string path, Vector3 position, Quaternion roration) {
			Stack<T> cache;
			// An empty stack is treated the same as a missing entry.
			if(dict.TryGetValue(path, out cache) && cache.Count != 0) {
				T e = cache.Pop();
				e.transform.position = position;
				e.transform.rotation = roration;
				
				// Setting parent keeps world position, and leaving the inactive holder makes the
				// object active in the hierarchy again.
				e.transform.parent = null;
				
				return e;
				
			} else {
				// The nested initializer sets position and rotation on the transform created by
				// the constructor.
				T e = new T {
					path = path,
					transform = {
						position = position,
						rotation = roration
					}
				};
				e.Load(path);
				return e;
			}
		}
		[NotExport]
		public static T Create(string path, Vector3 position, Quaternion roration, Work complete) {
			Stack<T> cache;
			if(dict.TryGetValue(path, out cache) && cache.Count != 0) {
				T e = cache.Pop();
				e.transform.position = position;
				e.transform.rotation = roration;

				e.transform.parent = null;

				if(complete != null) {
					WorkAction work = WorkAction.Acquire();
					work.work = complete;
					TinyMUD.Loop.Idle(work.action);
				}

				return e;

			} else {
				T e = new T {
					path = path,
					transform = {
						position = position,
						rotation = roration
					}
				};
				e.Load(path, complete);
				return e;
			}
		}

		private string path;
		protected override void Release() {
			// Reset chooses reuse: true caches the instance under its path, false destroys its
			// GameObject.
			if(Reset()){
				if(hide == null) {
					// Being inactive stops cached objects from rendering, and DontDestroyOnLoad
					// keeps them until the OnSceneLoad handler clears the cache.
					hide = new GameObject("Free" + typeof(T).Name);
					UnityEngine.Object.DontDestroyOnLoad(hide);
					hide.SetActive(false);
				}
				
				this.transform.parent = hide.transform;
				
				Stack<T> cache;
				if(!dict.TryGetValue(path, out cache)) {
					cache = new Stack<T>();
					dict.Add(path, cache);
				}
				cache.Push((T)this);
			} else {
				UnityEngine.Object.DestroyImmediate(gameObject);
			}
		}
	}
}
