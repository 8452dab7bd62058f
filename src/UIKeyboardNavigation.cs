using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// A stack of keyboard and gamepad focus scopes, one per open window, keyed by the window that
/// opened it. Only the top scope takes Cancel; closing a scope gives focus back to the one below.
/// </summary>
public static class UIKeyboardNavigation
{
    private sealed class Scope
    {
        public Object Owner;
        public GameObject Root;
        public Action OnCancel;
        public Selectable Selected;
        public bool KeepFocusInside;
        public GameObject PreviousSelection;
    }

    private static readonly List<Scope> scopes = new List<Scope>();
    private static Runner runner;

    public static bool HasOpenScope
    {
        get
        {
            RemoveDeadScopes();
            return scopes.Count > 0;
        }
    }

    /// <summary>
    /// Opening again for the same owner replaces its scope and moves it to the top.
    /// </summary>
    /// <param name="keepFocusInside">While on top, a selection lost or moved outside the root
    /// returns to the scope's selected element.</param>
    public static void Open(Object owner, GameObject root, Action onCancel, Selectable first = null, bool keepFocusInside = false)
    {
        if (owner == null)
            return;

        Scope previous = Find(owner);
        if (previous != null)
            scopes.Remove(previous);

        scopes.Add(new Scope
        {
            Owner = owner,
            Root = root,
            OnCancel = onCancel,
            Selected = first,
            KeepFocusInside = keepFocusInside,
            PreviousSelection = previous != null ? previous.PreviousSelection : EventSystem.current?.currentSelectedGameObject
        });
        Select(first);
        EnsureRunner();
    }

    public static void Close(Object owner)
    {
        Scope scope = FindByReference(owner);
        if (scope == null)
            return;

        bool wasTop = scopes[scopes.Count - 1] == scope;
        scopes.Remove(scope);
        if (!wasTop)
            return;

        RemoveDeadScopes();
        if (scopes.Count > 0)
            Select(scopes[scopes.Count - 1].Selected);
        else if (scope.PreviousSelection != null && scope.PreviousSelection.activeInHierarchy)
            EventSystem.current?.SetSelectedGameObject(scope.PreviousSelection);
        else
            EventSystem.current?.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Changes the element the owner's scope keeps focus on; null clears the focus.
    /// </summary>
    public static void Refresh(Object owner, Selectable selected)
    {
        Scope scope = Find(owner);
        if (scope == null)
            return;

        scope.Selected = selected;
        if (IsTopScope(owner))
            Select(selected);
    }

    public static bool IsTopScope(Object owner)
    {
        RemoveDeadScopes();
        return owner != null && scopes.Count > 0 && scopes[scopes.Count - 1].Owner == owner;
    }

    private static Scope Find(Object owner)
    {
        return owner == null ? null : FindByReference(owner);
    }

    /// <summary>
    /// Matches by reference so a destroyed owner can still close its own scope.
    /// </summary>
    private static Scope FindByReference(Object owner)
    {
        return scopes.Find(scope => ReferenceEquals(scope.Owner, owner));
    }

    private static void RemoveDeadScopes()
    {
        scopes.RemoveAll(scope => scope.Owner == null || scope.Root == null);
    }

    private static void Select(Selectable selectable)
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
            return;

        eventSystem.SetSelectedGameObject(selectable != null && selectable.gameObject.activeInHierarchy ? selectable.gameObject : null);
    }

    private static void EnsureRunner()
    {
        if (runner != null)
            return;

        var go = new GameObject(nameof(UIKeyboardNavigation));
        Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<Runner>();
    }

    /// <summary>
    /// Hands the Cancel press to the top scope and keeps its focus.
    /// </summary>
    private sealed class Runner : MonoBehaviour
    {
        private void Update()
        {
            RemoveDeadScopes();
            if (scopes.Count == 0)
                return;

            Scope top = scopes[scopes.Count - 1];
            if (top.KeepFocusInside)
                KeepFocus(top);

            if (InputS.ConsumeCancelPressed())
                top.OnCancel?.Invoke();
        }

        private static void KeepFocus(Scope scope)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || scope.Selected == null || !scope.Selected.gameObject.activeInHierarchy)
                return;

            GameObject current = eventSystem.currentSelectedGameObject;
            if (current == null || !current.activeInHierarchy || !current.transform.IsChildOf(scope.Root.transform))
                eventSystem.SetSelectedGameObject(scope.Selected.gameObject);
        }
    }
}
