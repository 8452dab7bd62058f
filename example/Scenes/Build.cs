/*
 * Helpers the scene builders call to create objects and UI elements and to set component fields by
 * name. Go and Ui create objects, optionally parented; the others build on them. For example,
 * Button makes a Ui object, adds an Image and a Button, and puts a child text label under it.
 */
using System;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>Small helpers for the scene builders: what a scene file would hold, in code.</summary>
    public static class Build
    {
        public static GameObject Go(string name, Transform parent = null, Vector3 position = default)
        {
            var go = new GameObject(name);
            // With worldPositionStays false the object keeps its local values. The position set
            // next is therefore local to the parent, or the world position when there is no
            // parent.
            if (parent != null)
                go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        public static GameObject Ui(string name, Transform parent, Vector2 position = default)
        {
            // The object is created with a RectTransform, so the cast below holds, and
            // anchoredPosition places it relative to its anchors in the parent.
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
                go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).anchoredPosition = position;
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

        /// <summary>Adds a component and gives each component field it leaves empty a blank child.</summary>
        public static T Filled<T>(GameObject go) where T : Component => SceneBuilding.FillEmptyFields(go.AddComponent<T>());

        /// <summary>
        /// Returns the owner so calls can be nested, as in Set(Add&lt;Health&gt;(slime),
        /// "maxHealth", 2).
        /// </summary>
        public static T Set<T>(T owner, string field, object value)
        {
            SceneBuilding.Set(owner, field, value);
            return owner;
        }

        public static TMP_Text Text(Transform parent, string name, string text, Vector2 position = default)
        {
            var label = Ui(name, parent, position).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        public static Button Button(Transform parent, string name, string label, Vector2 position)
        {
            GameObject go = Ui(name, parent, position);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            // The label is a child named after the button plus "Label". Callers reach it with
            // GetComponentInChildren<TMP_Text>.
            Text(go.transform, name + "Label", label);
            return button;
        }

        public static Canvas Canvas(string name, Transform parent = null)
        {
            GameObject go = Ui(name, parent);
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            ((RectTransform)go.transform).sizeDelta = new Vector2(1920f, 1080f);
            return canvas;
        }
    }
}
