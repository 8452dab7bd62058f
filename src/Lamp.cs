using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A lamp placed in the mine; its light lets the player dig without the lantern.
/// </summary>
public class Lamp : MonoBehaviour
{
    private static readonly List<Lamp> activeLamps = new List<Lamp>();

    [SerializeField, Min(0f)] private float radius = 3f;

    /// <summary>
    /// True when the position lies inside the light of any placed lamp.
    /// </summary>
    public static bool CheckIllumination(Vector3 position)
    {
        foreach (Lamp lamp in activeLamps)
        {
            if (((Vector2)(lamp.transform.position - position)).sqrMagnitude <= lamp.radius * lamp.radius)
                return true;
        }

        return false;
    }

    private void OnEnable()
    {
        activeLamps.Add(this);
    }

    private void OnDisable()
    {
        activeLamps.Remove(this);
    }
}
