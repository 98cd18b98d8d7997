/*
 * On Start, keeps itself and every root object in the scene alive across scene loads. It then
 * subscribes to Game.OnSceneLoad, so each load starts Business, which waits until the end of the
 * frame.
 */
using System.Collections;
using UnityEngine;

namespace Module
{
    using Object = UnityEngine.Object;

    public class Test : MonoBehaviour
    {
        void Start()
        {
            Object.DontDestroyOnLoad(gameObject);
            // Only root objects are passed, since DontDestroyOnLoad acts on a root together with
            // its children.
            foreach(var child in Object.FindObjectsOfType<GameObject>())
            {
                if(child.transform.parent == null)
                {
                    Object.DontDestroyOnLoad(child);
                }
            }

            Game.OnSceneLoad += () =>
            {
                StartCoroutine(Business());
            };
        }

        IEnumerator Business()
        {
            yield return new WaitForEndOfFrame();
            
        }

        void OnGUI()
        {
        }
    }
}
