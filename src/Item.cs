/*
 * Item asset holding its stack limit, type, description, title, icon and pickup prefab, all set in
 * the Inspector. The properties expose these values, and the collection title falls back to the
 * plain title.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Item", menuName = "Items/Item")]
public class Item : ScriptableObject
{
    [SerializeField] private int maxStackSize = 50;

    [SerializeField] private ItemType type;
    [SerializeField, TextArea] private string description;
    [SerializeField] private string title;

    /// <summary>Имя в задачах на сбор; если пусто, используется Title.</summary>
    [SerializeField] private string collectionObjectiveTitle;

    [SerializeField] private Sprite icon;

    [SerializeField] ItemPickup pickupPrefab;

    public string Title => title;
    public ItemType Type => type;
    public string Description => description;

    /// <summary>
    /// Whitespace-only text also counts as empty here, so tasks then show the ordinary title.
    /// </summary>
    public string CollectionObjectiveTitle =>
        string.IsNullOrWhiteSpace(collectionObjectiveTitle) ? title : collectionObjectiveTitle;

    public Sprite Icon => icon;

    /// <summary>
    /// The stack limit starts at 50 unless it is changed in the Inspector.
    /// </summary>
    public int MaxStackSize => maxStackSize;
}
