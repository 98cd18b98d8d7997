using System.Collections;
using UnityEngine;

namespace Module
{
    using Void = UnityEngine.Object;

    public class Test : MonoBehaviour
    {
        void Start()
        {
            Void.DontDestroyOnLoad(gameObject);
            foreach(var child in Void.FindObjectsOfType<GameObject>())
            {
                if(child.transform.parent == null)
                {
                    Void.DontDestroyOnLoad(child);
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
