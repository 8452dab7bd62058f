using System;
using UnityEngine;

/// <summary>
/// One entry of a ChoiceAction menu: its label, whether it can be chosen, and what choosing it
/// does.
/// </summary>
[Serializable]
public class ChoiceActionOption
{
    [SerializeField] private string label;
    [SerializeField] private bool available = true;
    [NonSerialized] private Func<bool> availability;

    public ChoiceActionOption(string label, bool available)
    {
        this.label = label;
        this.available = available;
    }

    /// <summary>
    /// Used by the serializer, which fills the fields afterwards.
    /// </summary>
    private ChoiceActionOption()
    {
    }

    public event Action Selected;

    public string Label => label;

    /// <summary>
    /// When set, decides availability at the moment it is asked instead of the serialized flag.
    /// </summary>
    public Func<bool> Availability
    {
        set => availability = value;
    }

    public bool IsAvailable => availability != null ? availability() : available;

    public void Invoke()
    {
        Selected?.Invoke();
    }
}
