using UnityEngine;

namespace Core.Infrastructure.Foundation
{
    [DefaultExecutionOrder(-1000)]
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        [SerializeField] private bool dontDestroyOnLoad;

        public static T I { get; private set; }

        protected virtual void Awake()
        {
            // A second copy, such as one reloaded with a scene, destroys its whole GameObject and
            // keeps the first.
            if (I != null && I != this)
            {
                Destroy(gameObject);
                return;
            }

            I = (T)this;

            if (dontDestroyOnLoad)
                DontDestroyOnLoad(gameObject);
        }

        protected virtual void OnDestroy()
        {
            // Only the registered instance clears I; a destroyed duplicate leaves it intact.
            if (I == this)
                I = null;
        }
    }
}
