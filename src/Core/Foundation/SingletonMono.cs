using UnityEngine;

namespace Core.Foundation
{
    public abstract class SingletonMono<T> : MonoBehaviour where T : SingletonMono<T>
    {
        /// <summary>
        /// When this is ticked in the inspector, the claiming instance survives scene loads.
        /// </summary>
        [SerializeField] private bool dontDestroyOnLoad;

        public static T I { get; private set; }

        protected virtual void Awake()
        {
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
            if (I == this)
                I = null;
        }
    }
}
