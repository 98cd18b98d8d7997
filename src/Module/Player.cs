/*
 * Manages player actors. Ordinary players come from a pool and live under a "Player" root that
 * survives scene loads; when released, they move under a hidden root and return to the pool. One
 * main player is built with new, tracked in Main, and holds the only AudioListener. GetDefine must
 * be assigned before Create or LoadMain, because both call it with resid to fill define. Named
 * effect objects under the display model are looked up once per player and cached until Release.
 */
using UnityEngine;
using TinyMUD;
using System.Collections.Generic;

namespace Module
{
    [Export(Export = Export.Sealed)]
    public class Player : GameActor
    {
        /// <summary>
        /// Create and LoadMain call this with resid and store the result in define, so it must be
        /// set before either runs.
        /// </summary>
        public static GameActor.DefineFind GetDefine = null;

        /// <summary>
        /// Zero means the layer has not been looked up yet; Layer fills it on first access.
        /// </summary>
        private static int layer = 0;
        private static Transform Actors = null;
        private static Transform FreeActors = null;
        /// <summary>
        /// Caches one name string per resid, so repeated Create calls reuse it: resid 7 gives
        /// "Player - 7".
        /// </summary>
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public int Define { get; private set; }

        /// <summary>
        /// Child objects of Model.Display, cached by name. Release clears them because a reused
        /// player may load a different model.
        /// </summary>
        private readonly Dictionary<string, GameObject> effects = new Dictionary<string, GameObject>();

        [NotExport]
        public Player()
        {
            // The first Player built creates the persistent root, and every later player is
            // parented under it.
            if(Actors == null)
            {
                var go = new GameObject("Player");
                GameObject.DontDestroyOnLoad(go);
                Actors = go.transform;
            }
            transform.parent = Actors;
            gameObject.layer = Layer;
        }

        private static Player main = null;

        public static Player Main { get { return main; } }

        /// <summary>
        /// Any existing main player is destroyed first, so main refers to at most one. The main
        /// player is built with new rather than taken from the pool.
        /// </summary>
        public static Player LoadMain(int id, int resid)
        {
            if(main != null)
            {
                main.Destroy();
            }

            main = new MainPlayer();
            main.Define = resid;
            main.define = GetDefine(resid);
            main.Load(id);
            main.gameObject.name = "MainPlayer";
            return main;
        }

        public static int Layer
        {
            get
            {
                // NameToLayer runs only once, and its result is kept for later reads.
                if (layer == 0)
                {
                    layer = LayerMask.NameToLayer("Player");
                }
                return layer;
            }
        }

        /// <summary>
        /// Its constructor destroys every AudioListener in the scene before adding its own, so this
        /// object ends up with the only listener.
        /// </summary>
        private class MainPlayer : Player
        {
            public MainPlayer()
            {
                var listeners = GameObject.FindObjectsOfType<AudioListener>();
                for (var i = 0; i < listeners.Length; ++i)
                {
                    GameObject.DestroyImmediate(listeners[i]);
                }

                gameObject.AddComponent<AudioListener>();
                gameObject.name = "Main";
            }

            /// <summary>
            /// Destroys the object outright instead of pooling it, and clears Main.
            /// </summary>
            protected override void Release()
            {
                GameObject.DestroyImmediate(gameObject);
                Player.main = null;
            }
        }
        
        /// <summary>
        /// On first use the object is found by name under Model.Display and cached, so later calls
        /// skip the search.
        /// </summary>
        public void Active(string name, bool active)
        {
            GameObject go;
            if(!effects.TryGetValue(name, out go))
            {
                go = Model.Display.transform.Find(name).gameObject;
                effects.Add(name, go);
            }
            go.SetActive(active);
        }

        /// <summary>
        /// Uses the same cached lookup as Active. Stop then Play restarts the particle system from
        /// the beginning even if it is already playing.
        /// </summary>
        public void PlayEffect(string name)
        {
            GameObject go;
            if(!effects.TryGetValue(name, out go))
            {
                go = Model.Display.transform.Find(name).gameObject;
                effects.Add(name, go);
            }
            go.SetActive(true);
           
            var e = go.GetComponent<ParticleSystem>();
            if(e != null)
            {
                e.Stop();
                e.Play();
            }
        }

        /// <summary>
        /// Reparents under Actors because a released player sits under the hidden FreeActors root.
        /// </summary>
        public static Player Create(int id, int resid)
        {
            var player = Pool.Acquire<Player>();
            player.transform.parent = Actors;
            player.Define = resid;
            player.define = GetDefine(resid);
            player.Load(id);

            string name;
            if(!names.TryGetValue(resid, out name))
            {
                name = "Player - " + resid;
                names.Add(resid, name);
            }
            player.gameObject.name = name;
            return player;
        }

        /// <summary>
        /// Parenting under an inactive root hides the player without destroying it. Then the effect
        /// cache is cleared and the player goes back to the pool.
        /// </summary>
        protected override void Release()
        {
            if(FreeActors == null)
            {
                var go = new GameObject("FreePlayer");
                GameObject.DontDestroyOnLoad(go);
                go.SetActive(false);
                FreeActors = go.transform;
            }
            transform.parent = FreeActors;

            effects.Clear();

            Pool.Release(this);
        }
    }
}
