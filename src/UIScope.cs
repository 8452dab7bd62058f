using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Finds the parts of a UI block by their object names, anywhere below it, so templates can be
/// filled in without a serialized field per part.
/// </summary>
[DisallowMultipleComponent]
public class UIScope : MonoBehaviour
{
    /// <summary>
    /// Found objects by name. Not serialized, so a clone of a template starts with an empty cache
    /// instead of pointing into the template.
    /// </summary>
    [NonSerialized] private Dictionary<string, GameObject> found;

    public Image Image(string childName) => Component<Image>(childName);

    public TMP_Text Text(string childName) => Component<TMP_Text>(childName);

    public Button Button(string childName) => Component<Button>(childName);

    /// <summary>
    /// The first object with this name below the scope, depth-first, inactive ones included;
    /// null if there is none.
    /// </summary>
    public GameObject Get(string childName)
    {
        found ??= new Dictionary<string, GameObject>();

        // A cached object that was destroyed since is looked up again.
        if (found.TryGetValue(childName, out GameObject cached) && cached != null)
            return cached;

        Transform child = FindBelow(transform, childName);
        GameObject result = child != null ? child.gameObject : null;

        if (result != null)
            found[childName] = result;
        else
            found.Remove(childName);

        return result;
    }

    private T Component<T>(string childName) where T : Component
    {
        GameObject child = Get(childName);
        return child != null ? child.GetComponent<T>() : null;
    }

    private static Transform FindBelow(Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);

            if (child.name == childName)
                return child;

            Transform deeper = FindBelow(child, childName);

            if (deeper != null)
                return deeper;
        }

        return null;
    }
}
