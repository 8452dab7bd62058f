// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity 6 engine API): the
// life-cycle state the engine stand-in drives, coroutines and the destroy cancellation token.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject _gameObject;

        /// <summary>Life-cycle state the engine stand-in keeps: Awake ran, Start ran, OnEnable ran last.</summary>
        internal bool Awoken;
        internal bool Started;
        internal bool EnabledState;
        internal int Sequence;

        internal virtual bool IsEnabledFlag => true;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        internal virtual void Attach(GameObject owner) => _gameObject = owner;

        internal override string GetName() => _gameObject != null ? _gameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (_gameObject != null)
                _gameObject.name = value;
            else
                base.SetName(value);
        }

        public bool CompareTag(string value) => _gameObject.CompareTag(value);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);

        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
            => _gameObject.GetComponentsInChildren(includeInactive, results);

        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        internal override bool IsEnabledFlag => _enabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                Engine.OnEnabledChanged(this);
            }
        }

        internal void SetEnabledSilently(bool value) => _enabled = value;

        public bool isActiveAndEnabled => EnabledState;
    }

    public class MonoBehaviour : Behaviour
    {
        CancellationTokenSource _destroyCancellation;

        /// <summary>Cancelled when this behaviour is destroyed.</summary>
        public CancellationToken destroyCancellationToken
        {
            get
            {
                if (_destroyCancellation == null)
                {
                    _destroyCancellation = new CancellationTokenSource();
                    // A token asked for after destroy comes back already cancelled in this stub,
                    // whereas Unity throws a MissingReferenceException when the token is first
                    // asked for after the behaviour is destroyed.
                    if (IsDestroyed)
                        _destroyCancellation.Cancel();
                }
                return _destroyCancellation.Token;
            }
        }

        internal void CancelDestroyToken() => _destroyCancellation?.Cancel();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException(nameof(routine));
            if (!gameObject.IsLive)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                Coroutines.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);

        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public static void print(object message) => Debug.Log(message);
    }
}
